/*
 * Daily login bonus window that shows seven reward cards for the current week, a claim button and,
 * when nothing is claimable, a countdown. On activation it records whether the shop overlay was
 * visible, hides it, sets the texts and builds the cards; on deactivation it reopens the overlay
 * unless it had been found hidden. PopulateDailyBonus reuses a slot's card when the reward id is
 * unchanged, and otherwise clones a prefab chosen by reward type. Update, throttled by
 * Util.DoRarely, switches the button between claim and close. Claiming opens the card's popup and
 * then grants the reward through DailyBonusManager.
 */
using UnityEngine;

public sealed class DailyBonusScreen : BaseHomeScreen
{
	/// <summary>
	/// These are the prefabs that GetRewardItemType clones for each card. Each is expected to carry
	/// a DailyBonusItemCommonUI; without one, the slot caches no card.
	/// </summary>
	[SerializeField] GameObject HC_ITEM_ELEMENT;
	[SerializeField] GameObject SC_ITEM_ELEMENT;
	[SerializeField] GameObject RP_ITEM_ELEMENT;
	[SerializeField] GameObject WEAPON_ITEM_ELEMENT;
	[SerializeField] GameObject CONSUMABLE_ITEM_ELEMENT;
	[SerializeField] GameObject MYSTERYBOX_SPIN_ITEM_ELEMENT;
	[SerializeField] GameObject ARMOR_ITEM_ELEMENT;
	[SerializeField] GameObject HELMET_ITEM_ELEMENT;
	[SerializeField] GameObject COMMON_ITEM_ELEMENT;

    [SerializeField] UILabel mTitle;
    [SerializeField] UILabel mTip;
    [SerializeField] UIMainButton mClaimButton;
    [SerializeField] GameObject mGrid;
    /// <summary>
    /// There are seven slot parents, indexed by offset from the week's first day; a null slot is
    /// skipped everywhere.
    /// </summary>
    [SerializeField] GameObject[] mDailyBonusItem;
    [SerializeField] GameObject mTimerRoot;
    [SerializeField] UILabel mTimer;
    [SerializeField] UnityEngine.Color mHighlightColor;

    /// <summary>
    /// This card cache runs parallel to mDailyBonusItem and is kept across activations, so
    /// unchanged cards are re-initialised rather than rebuilt.
    /// </summary>
    DailyBonusItemCommonUI[] _RewardCardUI;
    /// <summary>
    /// This flag is set while the claim state is shown, so that Update does not call
    /// ActivateRewardCard(true) again on every tick.
    /// </summary>
    bool isRewardItemActivated = false;
    bool _ShowShopOverlayAfterClose = true;

    protected override bool IsWithHomeOverlay()
    {
        return false;
    }

    public static DailyBonusScreen Open()
    {
        return NUIWindow.Open<DailyBonusScreen>();
    }

    void Awake()
    {
        mClaimButton.onClick = GiveCurrentDayReward;
        // The cache is sized 7 to match the loop in PopulateDailyBonus and the offset check in
        // GetRewardCardUIForDay. mDailyBonusItem therefore needs at least 7 entries, or the loop
        // indexes past its end.
        _RewardCardUI = new DailyBonusItemCommonUI[7];
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        DailyBonusManager.Instance.CheckAllRewards();

        ShopOverlay shopOverlay = Main.Instance.Nui.ShopOverlayScreen;
        // This is reset on every activation and becomes false only when an overlay exists and is
        // inactive. A missing overlay therefore counts as shown, and OpenShopOverlay is still
        // called on close.
        _ShowShopOverlayAfterClose = true;
        if(shopOverlay != null && !shopOverlay.gameObject.activeSelf)
        {
            _ShowShopOverlayAfterClose = false;
        }
        Main.Instance.Nui.CloseShopOverlay();

		mTitle.text = Singleton<HdLocalizationManager>.Instance.Localize ("loc_daily_login_bonus_title");
        mTip.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_daily_login_bonus_tip", UIUtil.ToNGUIString(mHighlightColor), "[-]");
        mClaimButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_mysterybox_button_claim"));
        Init();
        // The polling step runs once here so the button and timer are set during activation,
        // though the call is still subject to the DoRarely throttle.
        Update();
		App.Instance.PlayArnoldUIVoice ("DailyBonusPopup", App.VOPlayMethod.Normal);
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();

        if(_ShowShopOverlayAfterClose)
        {
            Main.Instance.Nui.OpenShopOverlay();
        }
    }

    public void Init()
    {
        // For example, if GetStartOfWeek maps current day 10 to 8, slots 0 to 6 are filled with
        // days 8 to 14.
        int startOfWeek = DailyBonusManager.Instance.GetStartOfWeek(DailyBonusManager.Instance.GetCurrentDay());
        PopulateDailyBonus(startOfWeek);
    }

    void PopulateDailyBonus(int startOfWeek)
    {
        for(int iCtr = 0; iCtr < 7; iCtr++)
        {
            GameObject dailyBonusItem = mDailyBonusItem[iCtr];
            if (dailyBonusItem != null)
            {
                dailyBonusItem.SetActive(true);
                DailyBonusItemCommonUI itemCommon = _RewardCardUI[iCtr];
                DailyBonusData riData = DailyBonusManager.Instance.GetDailyBonusReward(startOfWeek + iCtr);
                // A day with no data hides its slot but leaves any cached card in _RewardCardUI
                // untouched.
                if(riData == null)
                {
                    dailyBonusItem.SetActive(false);
                    continue;
                }
                if(itemCommon != null)
                {
                    // If the reward id is the same, the existing card is re-initialised in place.
                    // If it differs, the old card is destroyed so that a prefab of the right type
                    // can replace it.
                    if(itemCommon.data.id == riData.id)
                    {
                        itemCommon.Init(startOfWeek + iCtr);
                        continue;
                    }
                    else
                    {
                        Destroy(itemCommon.gameObject);
                        itemCommon = null;
                    }
                }
                // If no prefab matches, or the clone has no card component, null is cached for the
                // slot and no card shows, although the slot parent stays active.
                GameObject riElement = GetRewardItemType(riData);
                if (riElement != null)
                {
                    Util.SetParentAndReset(riElement, dailyBonusItem);
                    riElement.SetActive(true);
                    itemCommon = riElement.GetComponent<DailyBonusItemCommonUI>();
                    if(itemCommon != null)
                    {
                        itemCommon.Init(startOfWeek + iCtr);
                    }
                }
                _RewardCardUI[iCtr] = itemCommon;
            }
        }
    }

    void GiveCurrentDayReward()
    {
        // The popup is opened from the card before GiveDailyReward, using the data and captions
        // the card already holds. When there is no claimable bonus or no card for today, the
        // button just returns home, which matches its close label.
        if(DailyBonusManager.Instance.CheckForDailyBonus())
        {
            int currentDay = DailyBonusManager.Instance.GetCurrentDay();
            DailyBonusItemCommonUI riCommon = GetRewardCardUIForDay(currentDay);
            if (riCommon != null)
            {
                riCommon.OnItemRewarded();
                DailyBonusManager.Instance.GiveDailyReward();
            }
            else
            {
                Main.Instance.Nui.OpenHomeScreen();
            }
        }
        else
        {
            Main.Instance.Nui.OpenHomeScreen();
        }
    }

    DailyBonusItemCommonUI GetRewardCardUIForCurrentDay()
    {
        int currentDay = DailyBonusManager.Instance.GetCurrentDay();
        return GetRewardCardUIForDay(currentDay);
    }

    DailyBonusItemCommonUI GetRewardCardUIForDay(int day)
    {
        int startOfWeek = DailyBonusManager.Instance.GetStartOfWeek(day);
        // For example, day 10 with week start 8 gives offset 2. Offsets outside 0 to 6, or a null
        // slot, give null.
        int offset = day - startOfWeek;
        DailyBonusItemCommonUI riCommon = null;
        if(offset >= 0 && offset < 7 && mDailyBonusItem[offset] != null)
        {
            riCommon = _RewardCardUI[offset];
        }

        return riCommon;
    }

    GameObject GetRewardItemType(DailyBonusData riData)
    {
        // The prefab is chosen with the same type tests as DailyBonusItemCommonUI.SetItemInfo,
        // with costumes using the armor element. Ids without a store item map by value:
        // "hard"/"hc" to HC, "soft"/"sc" to SC, "rp" to RP, and mystery box rewards to the spin
        // element. Anything else returns null.
        CommonShopItem item = Main.Instance.ShopData.GetStoreItem(riData.rewardId) as CommonShopItem;
        if (item == null)
        {
            if (riData.rewardId == "hard" || riData.rewardId == "hc")
                return Instantiate (HC_ITEM_ELEMENT) as GameObject;
            else if (riData.rewardId == "soft" || riData.rewardId == "sc")
                return Instantiate (SC_ITEM_ELEMENT) as GameObject;
			else if (riData.rewardId == "rp")
                return Instantiate (RP_ITEM_ELEMENT) as GameObject;
			else if (riData.IsRewardMysteryBox())
                return Instantiate (MYSTERYBOX_SPIN_ITEM_ELEMENT) as GameObject;
        }
        else if (item != null)
        {
            if (item is ConsumableShopItem)
            {
                if (item is BoxShopItem)
                {
                    return Instantiate (MYSTERYBOX_SPIN_ITEM_ELEMENT) as GameObject;
                }
                else
                {
                    return Instantiate (CONSUMABLE_ITEM_ELEMENT) as GameObject;
                }
            }
            else if (item is WeaponShopItem)
            {
                return Instantiate (WEAPON_ITEM_ELEMENT) as GameObject;
            }
            else if (item is CostumeShopItem)
            {
                return Instantiate (ARMOR_ITEM_ELEMENT) as GameObject;
            }
            else if (item is HelmetShopItem)
            {
                return Instantiate (HELMET_ITEM_ELEMENT) as GameObject;
            }
        }
        return null;
    }

    void ActivateRewardCard(bool isRewardActive)
    {
        if(isRewardActive)
        {
            // In the claimable state, the flag stops repeats, and today's card is refreshed so it
            // switches to its active look.
            mClaimButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_mysterybox_button_claim"));
            mClaimButton.SetStyle(UIMainButton.Style.Positive);
            mTimerRoot.SetActive(false);
            isRewardItemActivated = true;
            DailyBonusItemCommonUI riCommon = GetRewardCardUIForCurrentDay();
            if (riCommon != null)
            {
                riCommon.Refresh();
            }
        }
        else
        {
            mClaimButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_close"));
            mClaimButton.SetStyle(UIMainButton.Style.Negative);
            mTimerRoot.SetActive(true);
            StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
            System.DateTime currentDate = Util.ReliableUtcNow;
            System.DateTime lastRewaredDate = stats.DailyBonusLastRewardedAt;
            int dailyBonustTimeIntervalInMinutes = Main.Instance.Settings.GetInt("dailyBonusTimeIntervalInMinutes").Value;
            System.TimeSpan addThisTime = new System.TimeSpan(0, dailyBonustTimeIntervalInMinutes, 0);
            // The next claim time is the last reward time plus the configured interval. For
            // example, an interval of 1440 minutes, a last reward at 10:00 and a current time of
            // 22:30 the same day leave 11:30:00. Because TotalHours is used, spans longer than a
            // day read like "25:00:00".
            System.DateTime expiryDate = lastRewaredDate + addThisTime;
            System.TimeSpan remainingRewardTime = expiryDate - currentDate;
            string timerText;
            // The remaining time is formatted as total hours:minutes:seconds, and a negative
            // span is shown as zero.
            if (remainingRewardTime < System.TimeSpan.Zero)
                remainingRewardTime = System.TimeSpan.Zero;
            timerText = string.Format("{0}:{1:00}:{2:00}", (int)remainingRewardTime.TotalHours, remainingRewardTime.Minutes, remainingRewardTime.Seconds);
            mTimer.text = timerText;
            
            // The flag is cleared so the claim state is applied again once the bonus becomes
            // claimable. This branch runs on every throttled tick, which keeps the countdown
            // moving.
            isRewardItemActivated = false;
        }
    }

    void Update()
    {
        // Without server time, the button and timer are left as they are.
        if(Util.IsServerTimeAvailable() && Util.DoRarely(this, "daily_bonus_time_update", 1))
        {
            if (DailyBonusManager.Instance.CheckForDailyBonus())
            {
                if (!isRewardItemActivated)
                    ActivateRewardCard(true);
            }
            else
            {
                ActivateRewardCard(false);
            }
        }
    }
}
