/*
 * Shows one day's card in the daily bonus week and remembers what that card rewards. Init fetches
 * the day's DailyBonusData from DailyBonusManager and resets the optional widgets with ClearUI.
 * SetCardUI then writes the day label, calls SetItemInfo to pick a setter for the reward type, and
 * applies the claimed, active or inactive look based on the manager's current day. Each setter
 * turns on its own info group and fills _rewardText1 and _rewardText2. OnItemRewarded later passes
 * those captions, the item texture and the data to the reward popup.
 */
using UnityEngine;
using System;

public class DailyBonusItemCommonUI : MonoBehaviour
{
    [SerializeField] UISprite mBgStrip;
    [SerializeField] UILabel mDay;
    [SerializeField] GameObject mTick;
    [SerializeField] UISprite mOverlay;
    [SerializeField] UITexture mItemTexture;
    [SerializeField] GameObject mTextureItemParent;
    [SerializeField] UITexture mHightlightTexture;

    [SerializeField] GameObject mCurrencyInfo;
    [SerializeField] UILabel mCurrencyIcon;
    [SerializeField] UILabel mCurrencyAmount;
    [SerializeField] UILabel mCurrencyText;

    [SerializeField] GameObject mConsumableInfo;
    [SerializeField] UILabel mConsumableAmount;
    [SerializeField] UILabel mConsumableText;

    [SerializeField] GameObject mWeaponInfo;
    [SerializeField] UILabel mWeaponNameText;

    /// <summary>
    /// mInactiveColor and mActiveColor colour the day label; mInactiveBgColor recolours the
    /// background strip of days already claimed.
    /// </summary>
    [SerializeField] UnityEngine.Color mInactiveColor;
    [SerializeField] UnityEngine.Color mActiveColor;
    [SerializeField] UnityEngine.Color mInactiveBgColor;

    [SerializeField] GameObject mPartsRoot;
    [SerializeField] UISprite mPartIcon;
    [SerializeField] UILabel mPartsCount;

    /// <summary>
    /// These are the two caption lines for the reward popup, written by the reward setters: the
    /// first carries the amount or parts text, and the second carries the item name when there is
    /// one (empty for currency and consumables).
    /// </summary>
    public string _rewardText1;
    public string _rewardText2;
    public DailyBonusData data;
    /// <summary>
    /// This is the day this card shows. It stays 0 until Init runs, and Refresh treats 0 as a card
    /// with nothing to show.
    /// </summary>
    public int mRewardItemDay;

    public void Init(int day)
    {
        // Only the first caption is reset here; the reward setters below write both captions
        // again.
        _rewardText1 = String.Empty;
        data = DailyBonusManager.Instance.GetDailyBonusReward(day);
        mRewardItemDay = day;
        // ClearUI must run before SetCardUI because each setter only switches on the widgets it
        // needs. Without the reset, a card re-initialised with another reward type would keep the
        // old type's info group, tick, highlight or parts count visible.
        ClearUI();
        SetCardUI(data, mRewardItemDay);
    }

    public void Refresh()
    {
        // Init is re-run so the card picks up the manager's current day and claim state, for
        // example once the bonus becomes claimable. A card that was never initialised (day 0) is
        // hidden instead.
        if(mRewardItemDay != 0)
        {
            Init(mRewardItemDay);
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void OnItemRewarded()
    {
        // This only opens the popup, passing this card's texture widget, data, both captions, and
        // OpenHomeScreen as the popup's callback. The reward itself is granted by DailyBonusScreen
        // right after this call.
        DailyBonusRewardPopup ritem = DailyBonusRewardPopup.Open();
        ritem.Init(mItemTexture, data, _rewardText1, _rewardText2, Main.Instance.Nui.OpenHomeScreen);
    }

    private void ClearUI()
    {
        mTick.SetActive(false);
        UIUtil.SetActive(mOverlay, false);

        mDay.color = mInactiveColor;
        mCurrencyInfo.SetActive(false);
        mConsumableInfo.SetActive(false);
        mWeaponInfo.SetActive(false);
        UIUtil.SetActive(mHightlightTexture, false);

        // The parts root is optional here. Only the weapon, costume and helmet setters switch it
        // on, and only when the reward count is positive.
        if (mPartsRoot != null)
        {
            mPartsRoot.SetActive(false);
        }
    }
    private void SetCardUI(DailyBonusData rewardData, int day)
    {
        // For example, day 3 shows the localised "loc_day" text followed by 3.
        mDay.text = String.Format("{0} {1}", Singleton<HdLocalizationManager>.Instance.Localize("loc_day"), day.ToString());

        int currentdDay = DailyBonusManager.Instance.GetCurrentDay();

        SetItemInfo(rewardData);
        SetRewardState(currentdDay, day);
    }

    private void SetItemInfo(DailyBonusData rewardData)
    {
        // The store item's runtime type picks the setter, and a reward id with no store item is
        // shown as currency if the data says it is one. BoxShopItem is tested inside the
        // consumable branch, so boxes reached there use SetMysteryBoxReward instead of the plain
        // consumable layout.
        CommonShopItem shopItem = Main.Instance.ShopData.GetStoreItem(rewardData.rewardId) as CommonShopItem;

        if (shopItem == null)
        {
            if (rewardData.IsRewardCurrency())
            {
                SetCurrencyReward(rewardData);
            }
            else
            {
                HdDebug.Warning("Unrecognised reward type");
            }
        }
        else if (shopItem is ConsumableShopItem)
        {
            if (shopItem is BoxShopItem)
            {
                SetMysteryBoxReward(rewardData);
            }
            else
            {
                SetConsumableReward(rewardData);
            }
        }
        else if (shopItem is WeaponShopItem)
        {
            SetWeaponReward(rewardData);
        }
        else if (shopItem is CostumeShopItem)
        {
            SetCostumeReward(rewardData);
        }
        else if (shopItem is HelmetShopItem)
        {
            SetHelmetReward(rewardData);
        }
        else
        {
            HdDebug.Warning("Unrecognised reward type");
        }
    }

    /// <summary>
    /// For example, with current day 5: day 3 is shown as awarded, and day 6 is inactive. Day 5 is
    /// active only while CheckForDailyBonus returns true, and inactive otherwise.
    /// </summary>
    private void SetRewardState(int currentDay, int rewardItemDay)
    {
        if (rewardItemDay < currentDay)
        {
            SetAwarded();
        }
        else if(rewardItemDay == currentDay)
        {
            if (DailyBonusManager.Instance.CheckForDailyBonus())
            {
                SetActive();
            }
            else
            {
                SetInactive();
            }
        }
        else
        {
            SetInactive();
        }
    }

    private void SetCurrencyReward(DailyBonusData rewardData)
    {
        mCurrencyInfo.SetActive(true);
        mCurrencyAmount.text = rewardData.rewardCount.ToString();
        mCurrencyIcon.text = UIUtil.FormatCurrencyIconFromFont(rewardData.rewardId);
        // Ids "hard" and "hc" use loc_hc and "rp" uses loc_plasma_cel. Any other id falls back to
        // loc_cash, so "sc" also gets the cash name.
        mCurrencyText.text = Singleton<HdLocalizationManager>.Instance.Localize((rewardData.rewardId == "hard" || rewardData.rewardId == "hc") ? "loc_hc" : (rewardData.rewardId == "rp") ? "loc_plasma_cel" : "loc_cash");
             
        // Builds the caption from the label texts: the amount and the currency's name.
        _rewardText1 = mCurrencyAmount.text + " " + mCurrencyText.text;
        _rewardText2 = String.Empty;
    }
    private void SetConsumableReward(DailyBonusData rewardData)
    {
        mConsumableInfo.SetActive(true);

        StoreConfigItem item = Main.Instance.ShopData.storeConfig.FindItemById(rewardData.rewardId);
        // If the id does not resolve to a ConsumableShopItem, the name label and texture keep
        // whatever they held before, but the amount and the captions are still written.
        if(item is ConsumableShopItem)
        {
            ConsumableShopItem shopItem = item as ConsumableShopItem;
        
            mConsumableText.text = Singleton<HdLocalizationManager>.Instance.Localize(shopItem.consumable);
            
            SetItemTexture(item, mItemTexture, mTextureItemParent);
        }
        mConsumableAmount.text = rewardData.rewardCount.ToString();

        _rewardText1 = mConsumableAmount.text + " " + mConsumableText.text;
        _rewardText2 = String.Empty;
    }
    private void SetWeaponReward(DailyBonusData rewardData)
    {
        mWeaponInfo.SetActive(true);

        StoreConfigItem item = Main.Instance.ShopData.storeConfig.FindItemById(rewardData.rewardId);
        if(item is WeaponShopItem)
        {
            WeaponShopItem shopItem = item as WeaponShopItem;

            // The weapon's nameId is shown without going through Localize, unlike costume and
            // helmet names, and the same text becomes the popup's second caption.
            mWeaponNameText.text = shopItem.nameId;
            
            SetItemTexture(item, mItemTexture, mTextureItemParent);

            // A positive count is shown as parts: the parts root displays "x" plus the count, so a
            // count of 3 gives "x3".
            if (rewardData.rewardCount > 0)
            {
                mPartsRoot.SetActive(true);
                mPartsCount.text = "x" + rewardData.rewardCount.ToString();
            }
        }

        // The captions are built after the type check, so when the lookup is not a weapon, the
        // second caption repeats whatever the name label held before.
        _rewardText1 = PartsCaption(rewardData.rewardCount);
        _rewardText2 = mWeaponNameText.text;
    }

    // A positive count is used in the caption, for example "3 <parts of>", with the item's name as
    // the second line. A zero count grants the whole item, so only the name is shown.
    private static string PartsCaption(int count)
    {
        return count > 0 ? String.Format("{0} {1}", count.ToString(), Singleton<HdLocalizationManager>.Instance.Localize("loc_parts_of")) : String.Empty;
    }

    private void SetCostumeReward(DailyBonusData rewardData)
    {
        mConsumableInfo.SetActive(true);
        StoreConfigItem item = Main.Instance.ShopData.storeConfig.FindItemById(rewardData.rewardId);

        if (item is CostumeShopItem)
        {
            CostumeShopItem shopItem = item as CostumeShopItem;
           
            mConsumableText.text = Singleton<HdLocalizationManager>.Instance.Localize(shopItem.name);
            
            SetItemTexture(item, mItemTexture, mTextureItemParent);

            if (rewardData.rewardCount > 0)
            {
                mPartsRoot.SetActive(true);
                mPartsCount.text = "x" + rewardData.rewardCount.ToString();
            }
        }

        _rewardText1 = PartsCaption(rewardData.rewardCount);
        _rewardText2 = mConsumableText.text;
        // The amount label is cleared because, for costumes, the number appears only in the parts
        // count.
        mConsumableAmount.text = String.Empty;
    }
    private void SetHelmetReward(DailyBonusData rewardData)
    {
        mConsumableInfo.SetActive(true);
        StoreConfigItem item = Main.Instance.ShopData.storeConfig.FindItemById(rewardData.rewardId);

        if (item is HelmetShopItem)
        {
            HelmetShopItem shopItem = item as HelmetShopItem;

            mConsumableText.text = Singleton<HdLocalizationManager>.Instance.Localize(shopItem.name);

            SetItemTexture(item, mItemTexture, mTextureItemParent);

            if (rewardData.rewardCount > 0)
            {
                mPartsRoot.SetActive(true);
                mPartsCount.text = "x" + rewardData.rewardCount.ToString();
            }
        }
        // Helmets use the same layout as costumes: the name goes to the consumable label and any
        // count appears only as parts.
        _rewardText1 = PartsCaption(rewardData.rewardCount);
        _rewardText2 = mConsumableText.text;
        mConsumableAmount.text = String.Empty;
    }
    private void SetMysteryBoxReward(DailyBonusData rewardData)
    {
        mConsumableInfo.SetActive(true);
        StoreConfigItem item = Main.Instance.ShopData.storeConfig.FindItemById(rewardData.rewardId);

        if (item is BoxShopItem)
        {
            BoxShopItem shopItem = item as BoxShopItem;

            mConsumableText.text = Singleton<HdLocalizationManager>.Instance.Localize(shopItem.name);
            SetItemTexture(item, mItemTexture, mTextureItemParent);
        }

        // Both the card and the popup show the count with a spins word: a count of 3 gives "3 "
        // plus loc_spins on the card and "3 " plus loc_spins_of as the first caption. The box name
        // is the second caption, and these lines are written even when the lookup fails.
        mConsumableAmount.text = string.Format("{0} {1}", rewardData.rewardCount, Singleton<HdLocalizationManager>.Instance.Localize("loc_spins"));

        _rewardText1 = String.Format("{0} {1}", rewardData.rewardCount.ToString(), Singleton<HdLocalizationManager>.Instance.Localize("loc_spins_of"));
        _rewardText2 = mConsumableText.text;
    }
    private void SetBaseItemReward(DailyBonusData rewardData)
    {
        mConsumableInfo.SetActive(true);

        StoreConfigItem item = Main.Instance.ShopData.storeConfig.FindItemById(rewardData.rewardId);
        if(item is BaseShopItem)
        {
            BaseShopItem shopItem = item as ConsumableShopItem;
        
            mConsumableText.text = Singleton<HdLocalizationManager>.Instance.Localize(shopItem.name);
            
            SetItemTexture(shopItem, mItemTexture, mTextureItemParent);
        }
        mConsumableAmount.text = rewardData.rewardCount.ToString();

        _rewardText1 = mConsumableAmount.text + " " + mConsumableText.text;
    }

    /// <summary>
    /// Item images are loaded through ItemTextureDownload into mItemTexture under
    /// mTextureItemParent. OnItemRewarded later hands this same texture widget to the popup.
    /// </summary>
    private void SetItemTexture(BaseShopItem item, UITexture texture, GameObject parentObject)
    {
        ItemTextureDownload.SetTexture(item, texture, parentObject, true,string.Empty);
    }

    /// <summary>
    /// This is today's claimable card. The overlay stays hidden from ClearUI with alpha 0, while
    /// the highlight texture and the active day colour mark the card.
    /// </summary>
    private void SetActive()
    {
        mOverlay.alpha = 0;
        UIUtil.SetActive(mHightlightTexture, true);
        mDay.color = mActiveColor;
    }
    /// <summary>
    /// A claimed day turns on the tick and a denser overlay (alpha 0.784) than inactive cards use
    /// (0.394), and switches the background strip to the inactive colour.
    /// </summary>
    private void SetAwarded()
    {
        mTick.SetActive(true);
        UIUtil.SetActive(mOverlay, true);
        mBgStrip.color = mInactiveBgColor;
        mOverlay.alpha = 0.784f;
    }
    /// <summary>
    /// This covers later days, and today while CheckForDailyBonus returns false. They get a lighter
    /// overlay with no tick and no highlight.
    /// </summary>
    private void SetInactive()
    {
        UIUtil.SetActive(mOverlay, true);
        mOverlay.alpha = 0.394f;
    }
}
