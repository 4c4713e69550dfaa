/*
 * Shows the rewards for one tier of the active VIP event as a row of item icons. After opening,
 * the caller passes a tier index to PopulateItems. PopulateItems orders the event's tiers, clones
 * the consumable template under itemsPivot for each shown reward, and hands each clone to
 * SetConsumableTexture to fill its image and count. The OK button, wired in Start, only closes the
 * popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ConsumableGivenPopUp : NUIPopup
{
    public UILabel mTitle;
    public UIMainButton mButton;

    public GameObject consumable;
    public GameObject itemsPivot;
    
    public bool UseAnimation { get; set; }

    private BundleHandle mBundleHandle;

    private List<ImageData> mAllItemImages = null;

    public static ConsumableGivenPopUp Open()
    {

        return NUIWindow.Open<ConsumableGivenPopUp>();
    }

    public override bool IsCached()
    {
        return false;
    }

    void Awake()
    {

    }

    void Start()
    {
        mButton.onClick = OnOkButtonPressed;
    }

    protected override void OnActivate()
    {

        base.OnActivate(); 
        mTitle.text = Singleton<HdLocalizationManager>.Instance.Localize ("loc_consumable_earned");
        if (Zenmetor.SoundManager.SoundManager.Instance != null) {
            Zenmetor.SoundManager.ISoundEffect popupSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect ("loc_option_notifications");
            if (popupSound != null) {
                popupSound.Play ();
                (popupSound as System.IDisposable).Dispose ();
            }
        }
    }

    public void PopulateItems(int level)
    {
        VIPEventData eventData = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
        List<TierSpenderData> levels = eventData.GetAllRewards().Values.ToList();
        // Tiers are sorted by targetHC ascending, so level indexes them from the lowest threshold
        // up; level must be a valid index into this sorted list.
        levels.Sort((x,y) => x.targetHC.CompareTo(y.targetHC));
        TierSpenderData data = levels[level];

        if (data == null)
            return;
        Dictionary<string, int> rewards = data.GetRewards();

        GameObject item = null;
        Vector3 pos = Vector3.zero;
        float width = 0;

        // width stays 0 until the first item is placed, so skipped entries before it leave x at 0.
        // From then on, every entry other than "mysteryBoxSpin" advances x by 230, whether or not
        // it was shown. For example, potion, weapon, potion places the two potions at x 0 and 460.
        foreach (var items in rewards) {
            if (items.Key == "mysteryBoxSpin")
                continue;
            CommonShopItem newItem = Main.Instance.ShopData.GetStoreItem (items.Key) as CommonShopItem;
            // Weapon shop items, and keys with no CommonShopItem, get no icon.
            if (newItem != null && !(newItem is WeaponShopItem)) {
                item = Instantiate (consumable) as GameObject;
                width = 230;
                item.SetActive (true);
                item.transform.parent = itemsPivot.transform;
                item.transform.localPosition = pos;
                item.transform.localScale = Vector3.one;
                SetConsumableTexture (item, newItem, items.Value);
            }

            pos.x += width;
        } 
    }

    /// <summary>
    /// Sets the item texture
    /// </summary>
    /// <param name="go">The GameObject that contains the item's UITexture and count label.</param>
    /// <param name="item">Item.</param>
    /// <param name="count">Count.</param>
    public void SetConsumableTexture(GameObject go, BaseShopItem item, int count)
    {
        if(mAllItemImages == null)
        {
            mAllItemImages = new List<ImageData>();
        }

        // The entry is recorded even when there is no image path, so mAllItemImages lists every
        // item passed in.
        mAllItemImages.Add(new ImageData(go, item.imageTexturePath, count, item));
        
        //If we have no image path, return
        if(string.IsNullOrEmpty(item.imageTexturePath))
        {
            return;
        }

        UITexture itemTexture = go.GetComponentInChildren<UITexture>();
        UILabel countLabel = go.GetComponentInChildren<UILabel>();
        ItemTextureDownload.SetTexture (item, itemTexture, Util.GetParent(itemTexture.gameObject), true, string.Empty);
        if (countLabel != null) {
            // A count of 0 or less shows no text; a count of 3 shows "x3".
            countLabel.text = count <= 0 ? string.Empty : string.Format("x{0}", count);
        }
    }

    protected void OnOkButtonPressed()
    {
        Close();
    }

}
