/*
 * Shows a daily bonus reward. Init copies the reward's texture, scales it by reward type, fills
 * the text labels, wires the OK button and plays the reward animation. ClearUI runs first in each
 * Init, so the scale, parts info and animation start from the same state when the popup is shown
 * again.
 */
using UnityEngine;

public class DailyBonusRewardPopup : NUIPopup
{
    [SerializeField] private UILabel mText1;
    [SerializeField] private UILabel mText2;
    [SerializeField] private UILabel mText3;
    [SerializeField] private UIMainButton mOkButton;

    [SerializeField] private UITexture itemTexture;
    [SerializeField] private GameObject partsInfo;
    [SerializeField] private UISprite partsIcon; 
    [SerializeField] private UILabel partsCount;
    [SerializeField] private UIAnimation rewardAnim;
    [SerializeField] private GameObject itemTextureParent;

    public static DailyBonusRewardPopup Open()
    {
        return NUIWindow.Open<DailyBonusRewardPopup>();
    }

    void ClearUI()
    {
        Util.SetScale(itemTextureParent.transform, 2.0f, 2.0f, 1f);
        partsInfo.SetActive(false);
        if(rewardAnim != null && rewardAnim.isPlaying)
            rewardAnim.Stop();
    }

    public void Init(UITexture texture, DailyBonusData rewardData, string text1, string text2, System.Action action)
    {
        string quantity = string.Empty;
        ClearUI();

        itemTexture.mainTexture = texture.mainTexture;
        itemTexture.MakePixelPerfect();
        quantity = Singleton<HdLocalizationManager>.Instance.Localize("loc_you_got");

        if (rewardData.IsRewardHaveParts())
        {
            partsInfo.SetActive(true);
            partsCount.text = "x" + rewardData.rewardCount.ToString();                
        }
        // Scale defaults to 2 from ClearUI; armor shrinks it to 0.9 and weapon to 1.5. Because the
        // weapon check runs last, it wins if both tests pass.
        if(rewardData.IsRewardArmor())
        {
            Util.SetScale(itemTextureParent.transform, 0.9f, 0.9f, 1f);
        }

        if(rewardData.IsRewardWeapon())
        {
            Util.SetScale(itemTextureParent.transform, 1.5f, 1.5f, 1f);
        }
		// The localized "you got" text takes the first slot, so text2 decides which layout SetText
		// uses.
		SetText(quantity, text1, text2);

        AddAction(action);

        rewardAnim.Play();

    }

    public void SetText(string text1, string text2, string text3)
    {
        // With no third text, the two lines move down into mText2 and mText3 and mText1 is
        // blanked; otherwise all three labels are filled in order.
        if (string.IsNullOrEmpty(text3))
        {
            mText2.text = text1;
            UIUtil.SetSize(mText2, 60, 60);

            mText3.text = text2;
            UIUtil.SetSize(mText3, 80, 80);

            mText1.text = string.Empty;
        }
        else
        {
            mText1.text = text1;
            UIUtil.SetSize(mText1, 60, 60);

            mText2.text = text2;
            UIUtil.SetSize(mText2, 80, 80);

            mText3.text = text3;
        }
    }

    public void AddAction(System.Action action)
    {
        // Assignment replaces any earlier handlers, so the button always closes first and then
        // runs only the latest action, if one is given.
        mOkButton.onClick = Close;
        if (action != null)
            mOkButton.onClick += action;
    }
}
