/*
 * Shows a reward window for either a VIP tier promotion or a PVE event reward, which is either a
 * milestone or a leaderboard placing. Open stores its flags in static fields, and OnActivate reads
 * them to choose one of two activation paths. Each path sets the labels, plays a sting and builds
 * a horizontal row of reward tiles under itemsPivot by cloning one of several template objects per
 * reward. Shop-item tiles are recorded in mAllItemImages. Their textures are then loaded, and
 * OnAssetLoaded finds the matching tile again by texture path to apply the texture and the amount
 * text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenmetor.SoundManager;

public class TierSpenderLevelUp : PlayerLevelUp
{
    private TierSpenderData mVIPData;
    public UnityEngine.GameObject itemsPivot;
    public UnityEngine.GameObject consumable;
    public UnityEngine.GameObject weapon;
    public UnityEngine.GameObject weaponParts;
    public UnityEngine.GameObject currency;
    public UnityEngine.GameObject mysteryBoxSpin;
    GlobalAssaultEventData mPVEData;
    BundleHandle mBundleHandle;
    List<ImageData> mAllItemImages;

#region create
    /// <summary>
    /// These statics carry the options from Open to OnActivate. They outlive the window, but Open
    /// overwrites all three on every call, with VIP as the default.
    /// </summary>
    private static bool _isVIP = true;
    private static bool _isLeaderboardReward = false;
    private static bool _isConsolationPrize = false;
    public static TierSpenderLevelUp Open(bool isVIP = true, bool isLeaderboardReward = false, bool isConsolationPrize = false)
    {
        _isVIP = isVIP;
        _isLeaderboardReward = isLeaderboardReward;
        _isConsolationPrize = isConsolationPrize;
        // The flags are assigned before the window is opened, so that OnActivate sees this call's
        // values and not those of an earlier opening.
        TierSpenderLevelUp window = NUIWindow.Open<TierSpenderLevelUp> ();
        return window;
    }
#endregion

    void Start ()
    {
        // The OK button only closes the window. Both activation paths hide the button as their
        // first step.
        mOkButton.onClick = OnOkButtonPressed;
    }

    protected override void OnActivate()
    {
        AddScalingEffects ();
        // A false VIP flag selects the PVE path for both milestone and leaderboard rewards.
        if (!_isVIP) {
            OnActivate_PVE();
        } else {
            OnActivate_VIP ();
        }
    }

    private void OnActivate_PVE() {
        // The list is created lazily here because PopulatePVERewards clears it and
        // SetTextureAndAmount adds to it.
        if (mAllItemImages == null) {
            mAllItemImages = new List<ImageData> ();
        }

        mOkButton.gameObject.SetActive (false);
        StartCoroutine (LevelUpAnimation ());
        mTitleLabel.text = HdLocalizationManager.Instance.Localize ("loc_pve_milestone_reward_text1");
        mMessage.text = HdLocalizationManager.Instance.Localize ("loc_pve_milestone_reward_text2");
        // For leaderboard rewards, the title and message set just above are replaced by the
        // leaderboard texts.
        if (_isLeaderboardReward) {
            mTitleLabel.text = HdLocalizationManager.Instance.Localize ("loc_pve_leaderboard_reward_text1");
            mMessage.text = HdLocalizationManager.Instance.Localize ("loc_pve_leaderboard_reward_text2");
        }

        mRewardLabel.text = HdLocalizationManager.Instance.Localize ("loc_reward");
        mButtonText.text = HdLocalizationManager.Instance.Localize ("loc_continue");
        mMessage.color = Main.Instance.Nui.colors.fontHighlight;
        mRank.color = Main.Instance.Nui.colors.fontNegative;

        if (_isLeaderboardReward) {
            mPVEData = MissionManager.Instance.GetCurrentActiveGlobalAssaultEventData ();

            // The displayed rank is the stats value plus one, so a returned 0 shows as "1". The
            // unshifted value is the one passed to the reward lookup.
            mRank.text = (Main.Instance.PlayerInfo.stats.GetGlobalAssaultRank () + 1).ToString ();
        } else {
            mPVEData = MissionManager.Instance.GetCurrentActiveGlobalAssaultEventData ();
            // Milestone rewards display the previous earned level minus one; for example, a stored
            // 5 shows as "4".
            mRank.text = (Main.Instance.PlayerInfo.stats.earnedVPLevel_Prev - 1).ToString ();
        }

        // The sound is started and then disposed at once. A missing effect is skipped silently.
        ISoundEffect sound = SoundManager.Instance.GetEffect ("STING_levelup");
        if (sound != null) {
            sound.Play ();
            sound.Dispose ();
        }
        PopulatePVERewards ();
    }

    public void PopulatePVERewards(){
        // Without active event data the method returns before clearing anything, so any tiles from
        // an earlier population stay in place.
        if (mPVEData == null) {
            return;
        }

        PVERewardData vipdata = null;
        if (_isLeaderboardReward) {
            // A consolation prize looks up the reward table with rank -1 instead of the player's
            // own rank.
            if (_isConsolationPrize) {
                vipdata = MissionManager.Instance.GetPVERewardInfoFromRank (-1, Main.Instance.PlayerInfo.stats.PveEventName);
            } else {
                vipdata = MissionManager.Instance.GetPVERewardInfoFromRank (Main.Instance.PlayerInfo.stats.GetGlobalAssaultRank (), Main.Instance.PlayerInfo.stats.PveEventName);
            }
        } else {
            vipdata = MissionManager.Instance.GetCurrentPVERewardInfoFromLevel (Main.Instance.PlayerInfo.stats.earnedVPLevel_Prev);
        }
        // Keys are shop item ids or currency keys, and values are amounts. The special
        // "mysteryBoxSpin" key holds a count that is used only by owned weapon rewards.
        Dictionary<string, int> rewards = vipdata.GetRewards();
        Vector3 rewardPosition = Vector3.zero;
        float moveDistance = 0.0f;
        // Clearing the list keeps texture lookups limited to tiles created in this pass.
        mAllItemImages.Clear();

        // Each child is detached before Destroy because Destroy is deferred to the end of the
        // frame. Without the detach, childCount would never drop and this loop would not end.
        while (this.itemsPivot.transform.childCount > 0)
        {
            UnityEngine.Transform child = this.itemsPivot.transform.GetChild(0);
            child.parent = null;
            UnityEngine.Object.Destroy(child.gameObject);
        }

        UnityEngine.GameObject currentObject = null;
        foreach (KeyValuePair<string, int> reward in rewards) {
            // The spin entry is never drawn as its own tile; it is read only when a weapon reward
            // turns into a spin tile.
            if (reward.Key == "mysteryBoxSpin") {
                continue;
            }
            CommonShopItem item = Main.Instance.ShopData.GetStoreItem(reward.Key) as CommonShopItem;
            // A key with no CommonShopItem in the shop is treated as currency. The "icon" label
            // gets the currency glyph, the "Name" label gets the amount, and the tile advances the
            // row by 350.
            if (item == null) {
                currentObject = UnityEngine.Object.Instantiate (this.currency) as UnityEngine.GameObject;
                moveDistance = 350.0f;
                currentObject.SetActive (true);
                UnityEngine.GameObject currentGameObject = HdGameObjectUtils.FindChildRecursively(currentObject, "icon");
                if (currentGameObject != null)
                {
                    UILabel title = currentGameObject.GetComponentInChildren<UILabel>();
                    if (title != null)
                    {
                        title.text = UIUtil.FormatCurrencyIconFromFont (reward.Key);
                    }
                }
                UnityEngine.GameObject amountGameObject = HdGameObjectUtils.FindChildRecursively(currentObject, "Name");
                if (amountGameObject != null)
                {
                    UILabel title = amountGameObject.GetComponentInChildren<UILabel>();
                    if (title != null)
                    {
                        title.text = reward.Value.ToString ();
                    }
                }
                currentObject.SetActive(true);
                currentObject.transform.parent = this.itemsPivot.transform;
                currentObject.transform.localPosition = rewardPosition;
                currentObject.transform.localScale = UnityEngine.Vector3.one;
            }

            // Only spin tiles clear this flag, because their text is filled in here rather than by
            // SetTextureAndAmount.
            bool setTexture = true;
            if (item != null) {
                currentObject = null;
                if (item is WeaponShopItem) {
                    // A weapon that is already bought or fully collected becomes a spin tile; for
                    // example, a spin value of 3 gives "x3 " followed by the localized spin text.
                    // Without a spin entry, an error is logged, no tile is made, and the row still
                    // advances by the previous reward's spacing.
                    if (item.IsBought () || item.IsAllPartsCollected ()) {
                        if (rewards.ContainsKey("mysteryBoxSpin")) {
                            currentObject = UnityEngine.Object.Instantiate (this.mysteryBoxSpin) as UnityEngine.GameObject;
                            moveDistance = 600.0f;
                            setTexture = false;
                            currentObject.SetActive (true);
                            UnityEngine.GameObject currentGameObject = HdGameObjectUtils.FindChildRecursively(currentObject, "Name");
                            if (currentGameObject != null)
                            {
                                UILabel title = currentGameObject.GetComponent<UILabel>();
                                title.text = string.Format("x{0} {1}", rewards["mysteryBoxSpin"].ToString(), HdLocalizationManager.Instance.Localize("loc_mystery_box_spin"));
                            }
                        } else {
                            Debug.LogError ("MysteryBoxSpin is not setup in the xml for : " + reward.Key);
                        }
                    }else if (reward.Value == 0) {
                        currentObject = UnityEngine.Object.Instantiate (this.weapon) as UnityEngine.GameObject;
                        moveDistance = 600.0f;
                    } else if (reward.Value > 0) {
                        currentObject = UnityEngine.Object.Instantiate (this.weaponParts) as UnityEngine.GameObject;
                        moveDistance = 600.0f;
                    }
                } else {
                    // Any non-weapon shop item uses the consumable template with a narrower
                    // spacing of 190.
                    currentObject = UnityEngine.Object.Instantiate (this.consumable) as UnityEngine.GameObject;
                    moveDistance = 190.0f;
                }

                // The tile is parented under the pivot, placed at the running offset and given
                // unit scale, since the template's own scale is not used.
                if (currentObject != null) {
                    currentObject.SetActive (true);
                    currentObject.transform.parent = this.itemsPivot.transform;
                    currentObject.transform.localPosition = rewardPosition;
                    currentObject.transform.localScale = UnityEngine.Vector3.one;
                    if(setTexture) {
                        // Event rewards pass the reward value as the amount, so the count shown
                        // matches the reward value.
                        SetTextureAndAmount(currentObject, item, reward.Value);
                    }
                }
            }

            // The offset grows by the spacing of the tile just placed. For example, a currency
            // tile then a consumable gives x = 0 and x = 350, and the next tile goes at 540.
            rewardPosition.x += moveDistance;
        }
    }

    private void OnActivate_VIP()
    {
        if (mAllItemImages == null) {
            mAllItemImages = new List<ImageData> ();
        }

        mOkButton.gameObject.SetActive (false);
        StartCoroutine (LevelUpAnimation ());
        mTitleLabel.text = HdLocalizationManager.Instance.Localize ("you_have_been");
        mMessage.text = HdLocalizationManager.Instance.Localize ("promoted_to_tier_spender_level");
        mMessage.color = Main.Instance.Nui.colors.fontHighlight;
        mRank.color = Main.Instance.Nui.colors.fontNegative;
        mRewardLabel.text = HdLocalizationManager.Instance.Localize ("loc_reward");
        mButtonText.text = HdLocalizationManager.Instance.Localize ("loc_continue");

        // Tier rewards are sorted by ascending targetHC so that the saved previous tier level can
        // index them; a saved level of 2 picks the third-lowest target.
        VIPEventData vipdata = MissionManager.Instance.GetCurrentActiveVIPEventData ();
        List<TierSpenderData> allRewards = vipdata.GetAllRewards ().Values.ToList ();
        allRewards.Sort((x, y) => x.targetHC.CompareTo(y.targetHC));
        // An out-of-range level asserts and schedules a close on the next frame instead of closing
        // in the middle of activation.
        if (Main.Instance.PlayerInfo.stats.savedPrevTierSpenderLevel < allRewards.Count) {
            mVIPData = allRewards[Main.Instance.PlayerInfo.stats.savedPrevTierSpenderLevel];
        } else {
            HdDebug.Assert (false, "TierSpenderLevelUp::OnActivate_VIP tierspender count " + Main.Instance.PlayerInfo.stats.savedPrevTierSpenderLevel + " is greater than array size " + allRewards.Count);
            StartCoroutine (WaitForAFrameAndClose());
            return;
        }

        // The rank label shows the event's modified level, which is built from the tier level and
        // the numeric rewardID. int.Parse throws if rewardID is not an integer.
        mRank.text = "" + vipdata.GetModifiedLevel (mVIPData.level, int.Parse (mVIPData.rewardID));
        ISoundEffect sound = SoundManager.Instance.GetEffect ("STING_levelup");
        if (sound != null) {
            sound.Play ();
            sound.Dispose ();
        }
        PopulateVIPRewards ();

        int currentLevel = vipdata.GetModifiedLevel (mVIPData.level, int.Parse (mVIPData.rewardID));
        int maxRewardCount = vipdata.GetMaxRewardCount ();
        // At or beyond the maximum reward count, a free reward index is generated and the method
        // returns before the claimed reward is recorded.
        if (currentLevel >= maxRewardCount) {
            vipdata.GenerateFreeRewardIndex ();
            return;
        }

        //set the claimed rewardid
        if (mVIPData.lastReward) {
            // Only entries flagged lastReward add their rewardID to the player's VIP event reward
            // list, and only when below the maximum count.
            Main.Instance.PlayerInfo.stats.AddToVIPEventRewardList (mVIPData.rewardID);
        }
    }

    IEnumerator WaitForAFrameAndClose()
    {
        // Yielding null delays Close by one frame.
        yield return null;
        Close ();
    }

    protected void OnOkButtonPressed()
    {
        Close ();
    }

    /// <summary>
    /// Lets a caller read or set the tier data directly, but OnActivate_VIP replaces it with the
    /// entry chosen from the sorted list.
    /// </summary>
    public TierSpenderData Data {
        get {
            return mVIPData;
        }
        set {
            mVIPData = value;
        }
    }

    /// <summary>
    /// Builds the row the same way as PopulatePVERewards but from mVIPData. An owned weapon without
    /// a spin entry is skipped here without logging an error.
    /// </summary>
    public void PopulateVIPRewards(){
        if (mVIPData == null) {
            return;
        }

        Dictionary<string, int> rewards = mVIPData.GetRewards();
        Vector3 rewardPosition = Vector3.zero;
        float moveDistance = 0.0f;
        mAllItemImages.Clear();

        while (this.itemsPivot.transform.childCount > 0)
        {
            UnityEngine.Transform child = this.itemsPivot.transform.GetChild(0);
            child.parent = null;
            UnityEngine.Object.Destroy(child.gameObject);
        }

        UnityEngine.GameObject currentObject = null;
        foreach (KeyValuePair<string, int> reward in rewards) {
            if (reward.Key == "mysteryBoxSpin") {
                continue;
            }
            CommonShopItem item = Main.Instance.ShopData.GetStoreItem(reward.Key) as CommonShopItem;
            if (item == null) {
                currentObject = UnityEngine.Object.Instantiate (this.currency) as UnityEngine.GameObject;
                moveDistance = 350.0f;
                currentObject.SetActive (true);
                UnityEngine.GameObject currentGameObject = HdGameObjectUtils.FindChildRecursively(currentObject, "icon");
                if (currentGameObject != null)
                {
                    UILabel title = currentGameObject.GetComponentInChildren<UILabel>();
                    if (title != null)
                    {
                        title.text = UIUtil.FormatCurrencyIconFromFont (reward.Key);
                    }
                }
                UnityEngine.GameObject amountGameObject = HdGameObjectUtils.FindChildRecursively(currentObject, "Name");
                if (amountGameObject != null)
                {
                    UILabel title = amountGameObject.GetComponentInChildren<UILabel>();
                    if (title != null)
                    {
                        title.text = reward.Value.ToString ();
                    }
                }
                currentObject.SetActive(true);
                currentObject.transform.parent = this.itemsPivot.transform;
                currentObject.transform.localPosition = rewardPosition;
                currentObject.transform.localScale = UnityEngine.Vector3.one;
            }

            bool setTexture = true;
            if (item != null) {
                currentObject = null;
                if (item is WeaponShopItem) {
                    if (item.IsBought () || item.IsAllPartsCollected ()) {
                        if (rewards.ContainsKey("mysteryBoxSpin")) {
                            currentObject = UnityEngine.Object.Instantiate (this.mysteryBoxSpin) as UnityEngine.GameObject;
                            moveDistance = 600.0f;
                            setTexture = false;
                            currentObject.SetActive (true);
                            UnityEngine.GameObject currentGameObject = HdGameObjectUtils.FindChildRecursively(currentObject, "Name");
                            if (currentGameObject != null)
                            {
                                UILabel title = currentGameObject.GetComponent<UILabel>();
                                title.text = string.Format("x{0} {1}", rewards["mysteryBoxSpin"].ToString(), HdLocalizationManager.Instance.Localize("loc_mystery_box_spin"));
                            }
                        }
                    }else if (reward.Value == 0) {
                        currentObject = UnityEngine.Object.Instantiate (this.weapon) as UnityEngine.GameObject;
                        moveDistance = 600.0f;
                    } else if (reward.Value > 0) {
                        currentObject = UnityEngine.Object.Instantiate (this.weaponParts) as UnityEngine.GameObject;
                        moveDistance = 600.0f;
                    }
                } else {
                    currentObject = UnityEngine.Object.Instantiate (this.consumable) as UnityEngine.GameObject;
                    moveDistance = 190.0f;
                }

                if (currentObject != null) {
                    currentObject.SetActive (true);
                    currentObject.transform.parent = this.itemsPivot.transform;
                    currentObject.transform.localPosition = rewardPosition;
                    currentObject.transform.localScale = UnityEngine.Vector3.one;
                    if(setTexture) {
                        SetTextureAndAmount(currentObject, item, reward.Value);
                    }
                }
            }

            rewardPosition.x += moveDistance;
        }
    }

    /// <summary>
    /// Records the tile first, so an entry exists even when the item has no texture path. It then
    /// releases any held bundle handle.
    /// </summary>
    void SetTextureAndAmount(UnityEngine.GameObject go, BaseShopItem item, int amount)
    {
        mAllItemImages.Add (new ImageData (go, item.imageTexturePath, amount, item));
        if (mBundleHandle != null)
        {
            mBundleHandle.Release();
            mBundleHandle = null;
        }
        if (string.IsNullOrEmpty(item.imageTexturePath))
        {
            return;
        }
        // The match is a substring test, so a stored path "a/b" also matches "a/b2". Find returns
        // the earliest such entry in the list.
        ImageData foundImageData = mAllItemImages.Find (delegate (ImageData m) {
            return !string.IsNullOrEmpty(m.imagePath) && item.imageTexturePath.Contains(m.imagePath);
        });

        if (foundImageData != null) {
            UITexture background = foundImageData.currentGameObject.GetComponentInChildren<UITexture> ();
            if (background != null) {

                // Weapon textures come through ItemTextureDownload, which calls OnAssetLoaded when
                // done. Other items load synchronously from Resources and call it directly with
                // their own path.
                if (item is WeaponShopItem)
                {
                    ItemTextureDownload itemTexture = ItemTextureDownload.SetTexture(item, background, Util.GetParent(background.gameObject), true, string.Empty);
                    itemTexture.SetCallBack(OnAssetLoaded);
                }else{
                    OnAssetLoaded(UnityEngine.Resources.Load(item.imageTexturePath) as UnityEngine.Object, item.imageTexturePath);
                }
            }
        }
    }

    /// <summary>
    /// Applies a loaded texture to the tile whose stored path occurs in filePath. It sets the tint
    /// to white, sizes the texture pixel-perfect, and then writes the amount label.
    /// </summary>
    void OnAssetLoaded(UnityEngine.Object asset, string filePath)
    {
        HdDebug.Assert(asset != null, string.Format("Cannot load object {0}", filePath));
        ImageData foundImageData = mAllItemImages.Find (delegate (ImageData m) {
            return !string.IsNullOrEmpty(m.imagePath) && filePath.Contains(m.imagePath);
        });

        if (foundImageData != null && foundImageData.currentGameObject != null) {
            UITexture background = foundImageData.currentGameObject.GetComponentInChildren<UITexture> ();
            if (background != null) {
                UIUtil.SetTexture (background, asset as UnityEngine.Texture);
                background.color = UnityEngine.Color.white;
                background.MakePixelPerfect();

                if(foundImageData.baseShopItem is WeaponShopItem)
                {
                    // After MakePixelPerfect the widget's width and height are its natural size.
                    // The tween shrinks it from double that size to the natural size over one
                    // second with a bounce, and it ignores the time scale.
                    UnityEngine.Vector3 full = new UnityEngine.Vector3(UIUtil.GetWidth(background), UIUtil.GetHeight(background), 1.0f);
                    TweenScale tween = TweenScale.Begin (background.gameObject, 1.0f, full);
                    tween.to = full;
                    tween.from = new UnityEngine.Vector3(UIUtil.GetWidth(background) * 2.0f, UIUtil.GetHeight(background) * 2.0f, 1.0f);
                    tween.method = UITweener.Method.BounceIn;
                    tween.ignoreTimeScale = true;
                }
            }

            // The first child label gets "x" plus the amount; for example, 5 shows "x5". A zero
            // amount, such as a whole weapon, leaves the label empty.
            UILabel amount = foundImageData.currentGameObject.GetComponentInChildren<UILabel> ();

            if (foundImageData.amount > 0) {
                amount.text = string.Format ("x{0}", foundImageData.amount);
            } else {
                amount.text = string.Empty;
            }
        }
    }
}
