/*
 * Reward plate used by both event screens. Awake finds its child widgets by name and stores the
 * image's starting scale, and Init fills them from a MissionReward. Item rewards show the item
 * texture and name, with attack power and a tier icon for weapons, while currency rewards show a
 * formatted amount with a fixed image. Init first resets the scale, crop, info text and tier icon,
 * so a plate can be initialised again.
 */
using UnityEngine;

public class EventMissionRewardPlate : NUIElement
{
    UISprite _back;
    UITexture _image;
    UILabel _nameLabel;
    UILabel _infoLabel;
    UISprite _tierIcon;

    /// <summary>
    /// This is captured once in Awake so that every Init starts from the image's original scale.
    /// </summary>
    Vector3 _imageSizeOriginal;

    public static EventMissionRewardPlate Create()
    {
        return NUIElement.Create<EventMissionRewardPlate>();
    }

    void Awake()
    {
        GetComponent<UISprite>(ref _back, "Back");
        GetComponent<UITexture>(ref _image, "Image");
        GetComponent<UILabel>(ref _nameLabel, "Name");
        GetComponent<UILabel>(ref _infoLabel, "Info");
        GetComponent<UISprite>(ref _tierIcon, "TierIcon");
        _imageSizeOriginal = _image.cachedTransform.localScale;
    }

    public void Init(MissionReward reward, bool glow)
    {
        _image.cachedTransform.localScale = _imageSizeOriginal;
        UIUtil.SetCrop(_image, 1, 1);

        _infoLabel.text = string.Empty;
        UIUtil.SetActive(_tierIcon, false);
        if(reward.item != null)
        {
            // Item images are lowered to local y -16, while currency images sit at 0.
            Util.SetLocalY(_image.cachedTransform, -16);
            UIUtil.SetTexture(_image, reward.item.imageTexture);
            _nameLabel.text = reward.item.name;
            if(reward.item is WeaponShopItem)
            {
                _infoLabel.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Power: {0}", UIUtil.FpSymbol + (reward.item as WeaponShopItem).attackPower);
                UIUtil.SetActive(_tierIcon, true);
                UIUtil.SetupTierIcon(_tierIcon, (reward.item as WeaponShopItem).tier);
            }
            else if (reward.item is CostumeShopItem)
            {
                // Costumes get SetCrop(1, .7f) in place of the (1, 1) reset applied at the start
                // of Init.
                UIUtil.SetCrop(_image, 1, .7f);
            }
        }
        else
        {
            Util.SetLocalY(_image.cachedTransform, 0);
            // Only the first positive amount is shown, checked in the order sc, then rp, then hc.
            // If none is positive, the name label and image keep their earlier contents.
            if(reward.sc > 0)
            {
                _nameLabel.text = UIUtil.FormatScCurrencyString(reward.sc, true);
                UIUtil.SetTexture(_image, Resources.Load("IAPs/cash_mistery_box") as Texture2D);
            }
            else if(reward.rp > 0)
            {
                _nameLabel.text = UIUtil.FormatRpCurrencyString(reward.rp, true);
                UIUtil.SetTexture(_image, Resources.Load("IAPs/rp_mistery_box") as Texture2D);
            }
            else if(reward.hc > 0)
            {
                _nameLabel.text = UIUtil.FormatHcCurrencyString(reward.hc, true);
                UIUtil.SetTexture(_image, Resources.Load("IAPs/gold_01") as Texture2D);
            }
        }

        // With the tier icon visible, the name is left-aligned at x -117 beside it; otherwise it
        // is centred at x 0.
        _nameLabel.pivot = UIUtil.IsActive(_tierIcon) ? UIWidget.Pivot.Left : UIWidget.Pivot.Center;
        Util.SetLocalX(_nameLabel.cachedTransform, !UIUtil.IsActive(_tierIcon) ? 0 : -117);

        UIUtil.SetGlowOutline(_image, glow, Util.ColorFromBytes(101, 179, 255, 255), 3.5f);
    }
}
