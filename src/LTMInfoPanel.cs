/*
 * Drives the limited-time mission panel: one Rare and two Challenge tabs for the current tier, the
 * selected mission's objective, requirement and reward display, and a countdown to new missions.
 * Init reads the player's completions to fill each tab and its finished flag, picks a class
 * through SetCurrentMission, then renders with SetObjectiveInfo, SetReward and SetMissionTypeInfo.
 * OnPressTab repeats that render for a tapped tab. Every render method reads mSelectedMission, so
 * SetCurrentMission must run first, and the rare label colors switch between normal and lock tints
 * across these methods. Refresh and reset spend hard currency, restock missions, save and re-run
 * Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The public references below are assigned outside this class; nothing here creates or assigns
/// them.
/// </summary>
public class LTMInfoPanel : MonoBehaviour
{
    /// <summary>
    /// Receives either the mission's Objective2 text through SetDifficultyTitle or a "requirement
    /// not met" message, prefixed with UIUtil.ToNGUIString of a color to pick its tint.
    /// </summary>
    public UILabel objectiveTitle;

    /// <summary>
    /// Container whose child UILabelCustom shows the localized Objective1, or "requires" plus the
    /// weapon name when the mission's weapon is not valid.
    /// </summary>
    public GameObject objectiveDesc1;

    /// <summary>
    /// Container whose child UILabelCustom gets the first text of SetRequirementInfo; the value
    /// text goes to a sibling named "Text" under the same parent.
    /// </summary>
    public GameObject objectiveDesc2;

    public UISprite underlineSprite;

    public UILabel rewardTitle;

    /// <summary>
    /// First reward slot: XP if the mission gives any, otherwise RP, hidden when neither parses
    /// above zero.
    /// </summary>
    public UILabel rewardInfo1;

    /// <summary>
    /// Second reward slot: soft currency, else hard currency, replaced by "xN" when the mission
    /// rewards N weapon parts.
    /// </summary>
    public UILabel rewardInfo2;

    /// <summary>
    /// Reward item icon; SetReward toggles its grandparent object to show or hide the whole item
    /// block.
    /// </summary>
    public UITexture weaponTexture;

    public UISprite weaponPartImage;

    public UISprite mapIcon;

    public UILabel typeInfo;

    public UILandingGlowButton refreshButton;

    public UILandingGlowButton playButton;

    /// <summary>
    /// Hidden at Start; SetObjectiveInfo shows it for locked missions and, for the ammo lock,
    /// rebinds its onClick to equip or upgrade.
    /// </summary>
    public UILandingGlowButton weaponButton;

    public UIImageButton rareMissionTab;

    public UIImageButton challengeMissionTab1;

    public UIImageButton challengeMissionTab2;

    /// <summary>
    /// Each tab has an info label (mission type) and a count label (completed/total);
    /// SetCurrentMission shows the count only on the selected tab and the info on the others.
    /// </summary>
    public UILabel rareMissionInfo;

    public UILabel rareMissionCount;

    public UILabel challengeMissionInfo1;

    public UILabel challengeMissionInfo2;

    public UILabel challengeMissionCount1;

    public UILabel challengeMissionCount2;

    /// <summary>
    /// Tab status sprites: "check_mark" when the class is done, "mission_arrow_w" when playable,
    /// "mission_warning_w" when locked.
    /// </summary>
    public UISprite rareMissionArrow;

    public UISprite challengeMissionArrow1;

    public UISprite challengeMissionArrow2;

    public UILabel refreshTimerLabel;

    /// <summary>
    /// Hard-currency price of a refresh, read from the "cost_to_reset_timer" setting.
    /// </summary>
    public UILabel refreshTimerPrice;

    public UILabel playButtonLabel;

    /// <summary>
    /// ltmMissionPanel and noMissionRoot are shown one at a time by the two Activate methods.
    /// </summary>
    public GameObject ltmMissionPanel;

    public GameObject noMissionRoot;

    public UILabel noMissionTitle;

    public UILabel noMissionObjetiveTitle;

    public UILabel noMissionObjetive1;

    public UILabel noMissionObjetive2;

    /// <summary>
    /// Countdown text written by SetNoMissionAvailable and again every frame by Update.
    /// </summary>
    public UILabel noMissionTimer;

    public UILabel noMissionCostForReset;

    public UILandingGlowButton noMissionResetButton;

    /// <summary>
    /// Normal layout roots; SetObjectiveInfo hides objectiveRootNode, rewardRootNode and
    /// missionAndTypeInfo and shows upgradeRequiredNode while an ammo upgrade is missing.
    /// </summary>
    public GameObject objectiveRootNode;

    public GameObject rewardRootNode;

    /// <summary>
    /// Reward block shown instead of rewardRootNode for a Rare mission locked behind an ammo
    /// upgrade; InitLockedRarePanel fills it.
    /// </summary>
    public GameObject rewardRootNode_rareLocked;

    public GameObject missionAndTypeInfo;

    public GameObject upgradeRequiredNode;

    public UILabel upgradeRequiredData;

    public UITexture upgradeRequiredWeaponTexture;

    public UILabel upgradeRequiredBottomText;

    public UISprite backgroundImage;

    /// <summary>
    /// Hidden by Init, by SetCurrentMission and whenever ShowPlayButton shows the play button.
    /// </summary>
    public UILandingDownloadGlowButton downloadButton;

    private UITexture _assetTexture;

    /// <summary>
    /// Mission shown by the panel, set only in SetCurrentMission to the first uncompleted mission
    /// of a class or, if all are completed, the last one.
    /// </summary>
    private MissionData mSelectedMission;

    private UIBaseButton mPreviousButton;

    /// <summary>
    /// Tab last selected through OnPressTab; pressing that same tab again is ignored while it is
    /// set, and Reset and OnEquipWeapon clear it so the next press redraws.
    /// </summary>
    private UIImageButton mPreviousTab;

    /// <summary>
    /// When present and not in the Active state, both press handlers ignore taps.
    /// </summary>
    private ControlStateController controlStateController;

    public UISprite sniperIcon;

    public UISprite secondaryAmmoIcon;

    public StarRatingScript starRatingScript;

    /// <summary>
    /// Attack and max power of the weapon-part reward item, shown in the rare-locked reward block.
    /// </summary>
    public UILabel weaponPower1;

    public UILabel weaponPower2;

    public UILabel weaponPartCount;

    public UITexture weaponPartTexture;

    public UILabel rareLockedReward_data1;

    /// <summary>
    /// True while a class has no uncompleted mission in the current tier; Init recomputes all three
    /// and UpdateButtonClickEvents unbinds the tabs of finished classes.
    /// </summary>
    private bool _rareFinished = true;

    private bool _challenge1Finished = true;

    private bool _challenge2Finished = true;

    /// <summary>
    /// Tint for the "requirement met" text.
    /// </summary>
    private Color mSkyBlueColor = new Color(0.3f, 1f, 0.733f, 1f);

    /// <summary>
    /// Rare tab tints; the unselected one is the same color at half alpha. Init, SetObjectiveInfo
    /// and OnEquipWeapon overwrite both with either the rare mission color or the lock color.
    /// </summary>
    private Color mSelectedRareButtonLabelColor = new Color(0.95686275f, 0.74509805f, 0f, 1f);

    private Color mUnselectedRareButtonLabelColor = new Color(0.95686275f, 0.74509805f, 0f, 0.5f);

    /// <summary>
    /// Tint for locked states such as warning arrows and "requires" text; its half-alpha copy
    /// becomes the unselected rare tint when the Rare class is locked.
    /// </summary>
    public Color mLockColor = new Color(0f, 0f, 0f, 1f);

    /// <summary>
    /// Challenge tab tints; unlike the rare pair, nothing in this class reassigns them.
    /// </summary>
    private Color mSelectedChallButtonLabelColor = new Color(0.7019608f, 0.35686275f, 1f, 1f);

    private Color mUnselectedChallButtonLabelColor = new Color(0.7019608f, 0.35686275f, 1f, 0.5f);

    /// <summary>
    /// Read-only access to the mission the panel currently shows; null until SetCurrentMission has
    /// run.
    /// </summary>
    public MissionData SelectedMission
    {
        get
        {
            return mSelectedMission;
        }
    }

    /// <summary>
    /// Binds the button and tab handlers, resets tab selection and stretches the background on tall
    /// screens.
    /// </summary>
    private void Start()
    {
        // Each button registers its GameObject name as the click id and OnPressButton switches on
        // that id, so the objects must be named "PlayButton", "RefreshButton" and "ResetButton"
        // for those cases to run.
        playButton.SetDelegateForButtonClicked(OnPressButton, playButton.gameObject.name);
        refreshButton.SetDelegateForButtonClicked(OnPressButton, refreshButton.gameObject.name);
        noMissionResetButton.SetDelegateForButtonClicked(OnPressButton, noMissionResetButton.gameObject.name);
        // All tabs are bound here; UpdateButtonClickEvents later unbinds tabs whose class is
        // finished.
        rareMissionTab.SetDelegateForButtonClicked(OnPressTab, rareMissionTab.gameObject.name);
        challengeMissionTab1.SetDelegateForButtonClicked(OnPressTab, challengeMissionTab1.gameObject.name);
        challengeMissionTab2.SetDelegateForButtonClicked(OnPressTab, challengeMissionTab2.gameObject.name);
        weaponButton.gameObject.SetActive(false);
        // Reset runs before Init, so mPreviousTab starts empty and the first tab press always applies.
        Reset();
        // Screen height in inches: for example 1920 pixels at 480 dpi gives 4, above 2.7, so the
        // background's y scale is set to 1271.
        float num = (float)Screen.height / Screen.dpi;
        if (num > 2.7f)
        {
            Vector3 localScale = backgroundImage.transform.localScale;
            localScale.y = 1271f;
            backgroundImage.transform.localScale = localScale;
        }
        // Default reward title; the Rare tab swaps it for "loc_chance_rewards" and the Challenge
        // tabs restore it.
        rewardTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_rewards");
    }

    private void OnEnable()
    {
        // Caches the optional ControlStateController used to gate taps; Init looks it up again
        // too.
        controlStateController = GetComponent<ControlStateController>();
    }

    /// <summary>
    /// Rebuilds the whole panel from save data. When isByClick is true, SetCurrentMission stores
    /// the chosen mission in MissionManager, which the next Init reads to restore the same class.
    /// </summary>
    public void Init(bool isByClick = false)
    {
        if (downloadButton != null)
        {
            downloadButton.gameObject.SetActive(false);
        }
        controlStateController = GetComponent<ControlStateController>();
        int currentTier = MissionsScreen.CurrentTier;
        // Rare missions of the tier and the subset already completed; the count label shows
        // completed/total, e.g. "2/5" with 2 of 5 done.
        List<MissionsSave.Completion> currentLTMMissions = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier, MissionData.MissionClass.Rare);
        List<MissionsSave.Completion> list = currentLTMMissions.Where((MissionsSave.Completion m) => Main.Instance.PlayerInfo.missions.IsMissionCompleted(m.id)).ToList();
        _rareFinished = true;
        _challenge1Finished = true;
        _challenge2Finished = true;
        // Starts as a check mark with the class finished; the loop switches to an arrow and clears
        // the flag at the first uncompleted mission, whose type names the tab.
        rareMissionArrow.spriteName = "check_mark";
        for (int i = 0; i < currentLTMMissions.Count; i++)
        {
            if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(currentLTMMissions[i].id))
            {
                rareMissionInfo.text = Singleton<HdLocalizationManager>.Instance.Localize(currentLTMMissions[i].data.missionType) + " " + Singleton<HdLocalizationManager>.Instance.Localize("loc_mission");
                rareMissionCount.text = list.Count + "/" + currentLTMMissions.Count;
                rareMissionArrow.spriteName = "mission_arrow_w";
                _rareFinished = false;
                break;
            }
        }
        // Finds the Rare mission SetCurrentMission would pick: first uncompleted, else the last.
        // An empty Rare list would index -1 and throw here, so each tier needs Rare missions.
        List<MissionsSave.Completion> currentLTMMissions2 = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier, MissionData.MissionClass.Rare);
        MissionData missionData = null;
        for (int j = 0; j < currentLTMMissions2.Count; j++)
        {
            if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(currentLTMMissions2[j].id))
            {
                missionData = currentLTMMissions2[j].data;
                break;
            }
        }
        if (missionData == null)
        {
            missionData = currentLTMMissions2[currentLTMMissions2.Count - 1].data;
        }
        // flag marks the Rare class as locked: an ammo upgrade is missing outside the tutorial, or
        // a requirement is specified but not fulfilled, or a recommendation is specified while
        // IsRequirementFullfilled returns false.
        bool flag = false;
        if (!Tutorial.IsRunning() && missionData.IsAmmoUpgradeSpecified() && !missionData.IsAmmoUpgradeFullfilled())
        {
            flag = true;
        }
        if (missionData.IsRequirementSpecified() && !missionData.IsRequirementFullfilled())
        {
            flag = true;
        }
        if (missionData.IsRecommendationSpecified() && !missionData.IsRequirementFullfilled())
        {
            flag = true;
        }
        // A locked Rare class swaps both rare tints to the lock color before SetCurrentMission
        // paints the tabs with them.
        if (flag)
        {
            mSelectedRareButtonLabelColor = mLockColor;
            mUnselectedRareButtonLabelColor = Util.SetA(mLockColor, 0.5f);
            rareMissionArrow.spriteName = "mission_warning_w";
            rareMissionArrow.MakePixelPerfect();
            rareMissionArrow.color = mUnselectedRareButtonLabelColor;
        }
        else
        {
            mSelectedRareButtonLabelColor = Main.Instance.Nui.colors.rareMissionColor;
            mUnselectedRareButtonLabelColor = Util.SetA(Main.Instance.Nui.colors.rareMissionColor, 0.5f);
        }
        rareMissionArrow.MakePixelPerfect();
        // Challenge1 and Challenge2 repeat the Rare labelling, writing the count with spaces as "2
        // / 5". Their finished flags and arrows are set here, but no lock check is made for them
        // at this point.
        List<MissionsSave.Completion> currentLTMMissions3 = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier, MissionData.MissionClass.Challenge1);
        List<MissionsSave.Completion> list2 = currentLTMMissions3.Where((MissionsSave.Completion m) => Main.Instance.PlayerInfo.missions.IsMissionCompleted(m.id)).ToList();
        challengeMissionArrow1.spriteName = "check_mark";
        for (int k = 0; k < currentLTMMissions3.Count; k++)
        {
            if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(currentLTMMissions3[k].id))
            {
                challengeMissionInfo1.text = Singleton<HdLocalizationManager>.Instance.Localize(currentLTMMissions3[k].data.missionType) + " " + Singleton<HdLocalizationManager>.Instance.Localize("loc_mission");
                challengeMissionCount1.text = list2.Count + " / " + currentLTMMissions3.Count;
                challengeMissionArrow1.spriteName = "mission_arrow_w";
                _challenge1Finished = false;
                break;
            }
        }
        challengeMissionArrow1.MakePixelPerfect();
        challengeMissionArrow2.spriteName = "check_mark";
        List<MissionsSave.Completion> currentLTMMissions4 = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier, MissionData.MissionClass.Challenge2);
        List<MissionsSave.Completion> list3 = currentLTMMissions4.Where((MissionsSave.Completion m) => Main.Instance.PlayerInfo.missions.IsMissionCompleted(m.id)).ToList();
        for (int l = 0; l < currentLTMMissions4.Count; l++)
        {
            if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(currentLTMMissions4[l].id))
            {
                challengeMissionInfo2.text = Singleton<HdLocalizationManager>.Instance.Localize(currentLTMMissions4[l].data.missionType) + " " + Singleton<HdLocalizationManager>.Instance.Localize("loc_mission");
                challengeMissionCount2.text = list3.Count + " / " + currentLTMMissions4.Count;
                challengeMissionArrow2.spriteName = "mission_arrow_w";
                _challenge2Finished = false;
                break;
            }
        }
        challengeMissionArrow2.MakePixelPerfect();
        // The setting is a float cut to int, so a value of 9.9 would charge 9.
        int num = (int)Main.Instance.Settings.GetFloat("cost_to_reset_timer").Value;
        refreshTimerPrice.text = UIUtil.FormatHcCurrencyString(num, true);
        // Refresh is not offered while mission data downloads; OnMissionDownloadStarted hides it
        // as well.
        refreshButton.gameObject.SetActive(!MissionsScreen.IsDownloadingMissionData);
        // A current mission of any other class is dropped, so the default choice below applies
        // instead.
        if (Singleton<MissionManager>.Instance.CurrentMissionData != null && Singleton<MissionManager>.Instance.CurrentMissionData.missionClass != "Rare" && Singleton<MissionManager>.Instance.CurrentMissionData.missionClass != "Challenge1" && Singleton<MissionManager>.Instance.CurrentMissionData.missionClass != "Challenge2")
        {
            Singleton<MissionManager>.Instance.CurrentMissionData = null;
        }
        if (Singleton<MissionManager>.Instance.CurrentMissionData == null)
        {
            // While a mission's data downloads its class stays selected; otherwise Challenge1 is
            // the default.
            if (MissionsScreen.IsDownloadingMissionData && MissionsScreen.DownloadingMissionData != null)
            {
                MissionData.MissionClass result;
                HdUtils.stringToEnum(MissionsScreen.DownloadingMissionData.missionClass, out result);
                SetCurrentMission(result, isByClick);
            }
            else
            {
                SetCurrentMission(MissionData.MissionClass.Challenge1, isByClick);
            }
        }
        else
        {
            SetCurrentMission(Singleton<MissionManager>.Instance.CurrentMissionData.missionClass, isByClick);
        }
        // The underline follows the selected class; SetObjectiveInfo may then recolor it to the
        // lock color.
        if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Rare)
        {
            underlineSprite.color = Main.Instance.Nui.colors.rareMissionColor;
        }
        else
        {
            underlineSprite.color = Main.Instance.Nui.colors.challengeMissionColor;
        }
        // SetObjectiveInfo chooses which layout roots are visible; SetReward then fills the reward
        // labels and, for an ammo-locked Rare mission, the locked reward block.
        SetObjectiveInfo();
        SetReward();
        SetMissionTypeInfo(mSelectedMission.missionType);
        // Then the first unfinished class in the order Challenge1, Challenge2, Rare is selected as
        // if tapped, which also stores it in MissionManager. OnPressTab does nothing if that tab
        // is already selected, if taps are blocked or during a download.
        if (!_challenge1Finished)
        {
            OnPressTab(challengeMissionTab1, challengeMissionTab1.gameObject.name, challengeMissionTab1.gameObject.name);
        }
        else if (!_challenge2Finished)
        {
            OnPressTab(challengeMissionTab2, challengeMissionTab2.gameObject.name, challengeMissionTab2.gameObject.name);
        }
        else if (!_rareFinished)
        {
            OnPressTab(rareMissionTab, rareMissionTab.gameObject.name, rareMissionTab.gameObject.name);
        }
        // Run last so the finished flags computed above decide which tabs stay tappable.
        UpdateButtonClickEvents();
        // First-visit explanation popup; the seen flag is set only in its callback, so the popup
        // opens again on every Init until that callback runs.
        if (!Main.Instance.PlayerInfo.stats.ltmFirstClickPopopShown)
        {
            Main.Instance.Nui.CloseShopOverlay();
            TutorialInfoPopup tutorialInfoPopup = TutorialInfoPopup.Open();
            tutorialInfoPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("Tutorial_SpecOps_Title_2"), Singleton<HdLocalizationManager>.Instance.Localize("Tutorial_SpecOps_Text_2"), Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"), Tutorial.Speakers.Kim, delegate
            {
                Main.Instance.PlayerInfo.stats.ltmFirstClickPopopShown = true;
            });
        }
    }

    /// <summary>
    /// Finished classes get a null handler so their tab cannot be tapped; the others are rebound to
    /// OnPressTab.
    /// </summary>
    private void UpdateButtonClickEvents()
    {
        if (_rareFinished)
        {
            rareMissionTab.SetDelegateForButtonClicked(null, null);
        }
        else
        {
            rareMissionTab.SetDelegateForButtonClicked(OnPressTab, rareMissionTab.gameObject.name);
        }
        if (_challenge1Finished)
        {
            challengeMissionTab1.SetDelegateForButtonClicked(null, null);
        }
        else
        {
            challengeMissionTab1.SetDelegateForButtonClicked(OnPressTab, challengeMissionTab1.gameObject.name);
        }
        if (_challenge2Finished)
        {
            challengeMissionTab2.SetDelegateForButtonClicked(null, null);
        }
        else
        {
            challengeMissionTab2.SetDelegateForButtonClicked(OnPressTab, challengeMissionTab2.gameObject.name);
        }
    }

    /// <summary>
    /// Clears the selection state of all three tabs and restores the label colors; mSelectedMission
    /// is left unchanged.
    /// </summary>
    public void Reset()
    {
        mPreviousButton = playButton;
        playButtonLabel.color = Main.Instance.Nui.colors.activeColor;
        refreshTimerLabel.color = Main.Instance.Nui.colors.activeColor;
        rareMissionTab.Selected = false;
        mPreviousTab = null;
        challengeMissionTab1.Selected = false;
        challengeMissionTab2.Selected = false;
    }

    /// <summary>
    /// The two panels are exclusive; each of these methods shows one and hides the other.
    /// </summary>
    public void ActivateNoMissionPanel()
    {
        ltmMissionPanel.SetActive(false);
        noMissionRoot.SetActive(true);
    }

    public void ActivateLTMMissionPanel()
    {
        ltmMissionPanel.SetActive(true);
        noMissionRoot.SetActive(false);
    }

    /// <summary>
    /// Lays out the objective area for mSelectedMission, which must already be set, in one of three
    /// layouts: ammo-upgrade lock, normal for a valid weapon, or weapon missing. It also recolors
    /// tab arrows and, for Rare, the rare tints that later SetCurrentMission calls use. Finally
    /// every class whose missions are all completed gets a check mark and a "completed" label.
    /// </summary>
    public void SetObjectiveInfo()
    {
        // value stays null when the required weapon id is not in the weapon table; the text paths
        // below then fall back to an empty weapon name.
        string lTMRequiredWeapon = mSelectedMission.GetLTMRequiredWeapon();
        WeaponData value = null;
        Main.Instance.Data.weapons.TryGetValue(lTMRequiredWeapon, out value);
        // Start with both descriptions and the locked reward block hidden and the button reading
        // "weapons"; the branches below turn on only what they need.
        objectiveDesc1.SetActive(false);
        objectiveDesc2.SetActive(false);
        rewardRootNode_rareLocked.SetActive(false);
        weaponButton.textLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_weapons");
        // Ammo-upgrade lock: the normal layout is replaced by upgradeRequiredNode and the play
        // button is hidden. The tutorial skips this lock.
        if (!Tutorial.IsRunning() && mSelectedMission.IsAmmoUpgradeSpecified() && !mSelectedMission.IsAmmoUpgradeFullfilled())
        {
            objectiveRootNode.SetActive(false);
            // Only a Rare mission shows the locked reward block; other classes show no reward root
            // at all.
            if (mSelectedMission.missionClass.ToLower() == "rare")
            {
                rewardRootNode.SetActive(false);
                rewardRootNode_rareLocked.SetActive(true);
            }
            else
            {
                rewardRootNode_rareLocked.SetActive(false);
                rewardRootNode.SetActive(false);
            }
            missionAndTypeInfo.SetActive(false);
            upgradeRequiredNode.SetActive(true);
            weaponButton.gameObject.SetActive(true);
            ShowPlayButton(false);
            HdDebug.Assert(value != null, string.Format("{0} is not present ", mSelectedMission.needWeaponsList[0]));
            StoreConfigItem storeConfigItem = Main.Instance.ShopData.storeConfig.FindItemById(value.id) as WeaponShopItem;
            // HEI ammunition only needs equipping, so the button equips the weapon and redraws the
            // Rare tab. For any ammo that matches neither case the button keeps the "weapons" text
            // and whatever onClick it already had.
            if (value.ammunition == WeaponData.AmmoType.HEI)
            {
                weaponButton.textLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_equip");
                weaponButton.onClick = delegate
                {
                    OnEquipWeapon(value);
                };
                upgradeRequiredData.text = string.Format("{0}: {1} {2} ", UIUtil.ToNGUIString(mLockColor) + Singleton<HdLocalizationManager>.Instance.Localize("loc_equip"), UIUtil.ToNGUIString(Main.Instance.Nui.colors.HEI) + storeConfigItem.nameId, UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontHeading1) + " " + Singleton<HdLocalizationManager>.Instance.Localize("loc_to_play"));
            }
            else if (value.ammunitionBase == WeaponData.AmmoType.DU)
            {
                // A DU ammunition base needs an upgrade, so the text names the required ammo and
                // the button opens the upgrade screen.
                upgradeRequiredData.text = string.Format("{0}: {1} {2} {3}", UIUtil.ToNGUIString(mLockColor) + Singleton<HdLocalizationManager>.Instance.Localize("requires"), UIUtil.ToNGUIString(Main.Instance.Nui.colors.HEI) + Singleton<HdLocalizationManager>.Instance.Localize("ammo_" + mSelectedMission.ammoUpgradeEnumType), Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrade_of"), storeConfigItem.nameId);
                weaponButton.textLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("upgrade");
                weaponButton.onClick = delegate
                {
                    OnUpgradeWeapon(value);
                };
            }
            WeaponShopItem item = storeConfigItem as WeaponShopItem;
            SetTexture(item, upgradeRequiredWeaponTexture, Util.GetParent(upgradeRequiredWeaponTexture.gameObject));
            // In this layout the bottom line always reads difficulty hard in the lock color.
            upgradeRequiredBottomText.text = string.Format("{0} {1}", Singleton<HdLocalizationManager>.Instance.Localize("difficulty"), UIUtil.ToNGUIString(mLockColor) + Singleton<HdLocalizationManager>.Instance.Localize("hard"));
            // Only the selected class's arrow turns into a warning; for Rare the tab, underline
            // and both rare tints also go to the lock color.
            if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Rare)
            {
                rareMissionArrow.spriteName = "mission_warning_w";
                rareMissionArrow.MakePixelPerfect();
                rareMissionArrow.color = mLockColor;
                rareMissionTab.target.color = mLockColor;
                underlineSprite.color = mLockColor;
                mSelectedRareButtonLabelColor = mLockColor;
                mUnselectedRareButtonLabelColor = Util.SetA(mLockColor, 0.5f);
            }
            if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge1)
            {
                challengeMissionArrow1.spriteName = "mission_warning_w";
                challengeMissionArrow1.MakePixelPerfect();
                challengeMissionArrow1.color = mLockColor;
            }
            if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge2)
            {
                challengeMissionArrow2.spriteName = "mission_warning_w";
                challengeMissionArrow2.MakePixelPerfect();
                challengeMissionArrow2.color = mLockColor;
            }
        }
        else
        {
            // Normal layout. Several blocks below can apply in turn, and a later one overwrites
            // the labels and button state set by an earlier one.
            objectiveRootNode.SetActive(true);
            rewardRootNode.SetActive(true);
            missionAndTypeInfo.SetActive(true);
            upgradeRequiredNode.SetActive(false);
            // With neither an attack requirement nor a recommendation the mission is playable, and
            // Objective2 is shown both as title and as requirement text.
            if (!mSelectedMission.IsRequirementSpecified() && !mSelectedMission.IsRecommendationSpecified())
            {
                weaponButton.gameObject.SetActive(false);
                ShowPlayButton(true);
                objectiveDesc1.SetActive(true);
                objectiveDesc2.SetActive(true);
                UILabelCustom componentInChildren = objectiveDesc1.GetComponentInChildren<UILabelCustom>();
                if (componentInChildren != null)
                {
                    componentInChildren.text = Singleton<HdLocalizationManager>.Instance.Localize(mSelectedMission.Objective1);
                }
                SetRequirementInfo(Singleton<HdLocalizationManager>.Instance.Localize(mSelectedMission.Objective2), string.Empty);
                if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Rare)
                {
                    SetDifficultyTitle(mSelectedRareButtonLabelColor);
                }
                else if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge1 || mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge2)
                {
                    SetDifficultyTitle(mSelectedChallButtonLabelColor);
                }
            }
            // IsValidWeapon chooses between the requirement and recommendation layout and the
            // "requires weapon" layout.
            if (mSelectedMission.IsValidWeapon())
            {
                if (mSelectedMission.IsRequirementSpecified())
                {
                    // Requirement met: arrow back to normal, rare tints reset to the rare mission
                    // color if this is Rare, requirement shown in sky blue with the weapon name,
                    // and play shown.
                    if (mSelectedMission.IsRequirementFullfilled())
                    {
                        if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Rare)
                        {
                            mSelectedRareButtonLabelColor = Main.Instance.Nui.colors.rareMissionColor;
                            mUnselectedRareButtonLabelColor = Util.SetA(Main.Instance.Nui.colors.rareMissionColor, 0.5f);
                            rareMissionArrow.spriteName = "mission_arrow_w";
                            rareMissionArrow.MakePixelPerfect();
                            rareMissionArrow.color = mSelectedRareButtonLabelColor;
                        }
                        if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge1)
                        {
                            challengeMissionArrow1.spriteName = "mission_arrow_w";
                            challengeMissionArrow1.MakePixelPerfect();
                            challengeMissionArrow1.color = mSelectedChallButtonLabelColor;
                        }
                        if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge2)
                        {
                            challengeMissionArrow2.spriteName = "mission_arrow_w";
                            challengeMissionArrow2.MakePixelPerfect();
                            challengeMissionArrow2.color = mSelectedChallButtonLabelColor;
                        }
                        SetDifficultyTitle(mSelectedRareButtonLabelColor);
                        objectiveDesc1.SetActive(true);
                        SetDescription(mSelectedMission);
                        objectiveDesc2.SetActive(true);
                        SetRequirementInfo(UIUtil.ToNGUIString(mSkyBlueColor) + Singleton<HdLocalizationManager>.Instance.Localize("requirement_met "), (value == null) ? string.Empty : (UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.Localize(value.name)));
                        weaponButton.gameObject.SetActive(false);
                        ShowPlayButton(true);
                    }
                    else
                    {
                        // Requirement not met: warning arrow and lock tints, weapon button shown
                        // and play hidden.
                        objectiveTitle.text = UIUtil.ToNGUIString(mLockColor) + Singleton<HdLocalizationManager>.Instance.Localize("requirement_not_met ");
                        if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Rare)
                        {
                            rareMissionArrow.spriteName = "mission_warning_w";
                            rareMissionArrow.MakePixelPerfect();
                            rareMissionArrow.color = mLockColor;
                            rareMissionTab.target.color = mLockColor;
                            underlineSprite.color = mLockColor;
                            mSelectedRareButtonLabelColor = mLockColor;
                            mUnselectedRareButtonLabelColor = Util.SetA(mLockColor, 0.5f);
                        }
                        if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge1)
                        {
                            challengeMissionArrow1.spriteName = "mission_warning_w";
                            challengeMissionArrow1.MakePixelPerfect();
                            challengeMissionArrow1.color = mLockColor;
                        }
                        if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge2)
                        {
                            challengeMissionArrow2.spriteName = "mission_warning_w";
                            challengeMissionArrow2.MakePixelPerfect();
                            challengeMissionArrow2.color = mLockColor;
                        }
                        objectiveDesc1.SetActive(true);
                        SetDescription(mSelectedMission);
                        objectiveDesc2.SetActive(true);
                        SetRequirementInfo(UIUtil.ToNGUIString(mLockColor) + Singleton<HdLocalizationManager>.Instance.Localize("requires") + ":", (value == null) ? string.Empty : (UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.Localize(value.name)));
                        weaponButton.gameObject.SetActive(true);
                        ShowPlayButton(false);
                    }
                }
                // A recommendation only colors the recommended attack: white when fulfilled, the
                // lock color when not. Because this block runs after the requirement block, its
                // button state is the one that remains.
                if (mSelectedMission.IsRecommendationSpecified())
                {
                    Color color = Color.white;
                    if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Rare)
                    {
                        mSelectedRareButtonLabelColor = Main.Instance.Nui.colors.rareMissionColor;
                        mUnselectedRareButtonLabelColor = Util.SetA(Main.Instance.Nui.colors.rareMissionColor, 0.5f);
                        rareMissionArrow.spriteName = "mission_arrow_w";
                        rareMissionArrow.MakePixelPerfect();
                        rareMissionArrow.color = mSelectedRareButtonLabelColor;
                        color = mSelectedRareButtonLabelColor;
                    }
                    if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge1)
                    {
                        challengeMissionArrow1.spriteName = "mission_arrow_w";
                        challengeMissionArrow1.MakePixelPerfect();
                        challengeMissionArrow1.color = mSelectedChallButtonLabelColor;
                        color = mSelectedChallButtonLabelColor;
                    }
                    if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge2)
                    {
                        challengeMissionArrow2.spriteName = "mission_arrow_w";
                        challengeMissionArrow2.MakePixelPerfect();
                        challengeMissionArrow2.color = mSelectedChallButtonLabelColor;
                        color = mSelectedChallButtonLabelColor;
                    }
                    SetDifficultyTitle(color);
                    objectiveDesc1.SetActive(true);
                    SetDescription(mSelectedMission);
                    if (mSelectedMission.IsRecommendationFullfilled())
                    {
                        Util.GetParent(objectiveDesc2).SetActive(true);
                        objectiveDesc2.SetActive(true);
                        SetRequirementInfo(Singleton<HdLocalizationManager>.Instance.Localize("recommended_attack"), UIUtil.ToNGUIString(Color.white) + mSelectedMission.attackRecommended);
                    }
                    else
                    {
                        Util.GetParent(objectiveDesc2).SetActive(true);
                        objectiveDesc2.SetActive(true);
                        SetRequirementInfo(Singleton<HdLocalizationManager>.Instance.Localize("recommended_attack"), UIUtil.ToNGUIString(mLockColor) + mSelectedMission.attackRecommended);
                    }
                    weaponButton.gameObject.SetActive(false);
                    ShowPlayButton(true);
                }
            }
            else
            {
                // Weapon not valid: the title reads requirement not met in the lock color and the
                // description names the required weapon.
                objectiveTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("requirement_not_met");
                objectiveTitle.color = mLockColor;
                if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Rare)
                {
                    rareMissionArrow.spriteName = "mission_warning_w";
                    rareMissionArrow.MakePixelPerfect();
                    rareMissionArrow.color = mLockColor;
                    mSelectedRareButtonLabelColor = mLockColor;
                    mUnselectedRareButtonLabelColor = Util.SetA(mLockColor, 0.5f);
                }
                if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge1)
                {
                    challengeMissionArrow1.spriteName = "mission_warning_w";
                    challengeMissionArrow1.MakePixelPerfect();
                    challengeMissionArrow1.color = mLockColor;
                }
                if (mSelectedMission.GetMissionClass() == MissionData.MissionClass.Challenge2)
                {
                    challengeMissionArrow2.spriteName = "mission_warning_w";
                    challengeMissionArrow2.MakePixelPerfect();
                    challengeMissionArrow2.color = mLockColor;
                }
                objectiveDesc1.SetActive(true);
                UILabelCustom componentInChildren2 = objectiveDesc1.GetComponentInChildren<UILabelCustom>();
                componentInChildren2.text = string.Format("{0} {1}", Singleton<HdLocalizationManager>.Instance.Localize("requires"), (value == null) ? string.Empty : Singleton<HdLocalizationManager>.Instance.Localize(value.name));
                // Requirement and recommendation write the same labels, so when both are specified
                // the recommendation text is the one left.
                if (mSelectedMission.IsRequirementSpecified())
                {
                    objectiveDesc2.SetActive(true);
                    SetRequirementInfo(Singleton<HdLocalizationManager>.Instance.Localize("required_attack"), UIUtil.ToNGUIString(Color.white) + mSelectedMission.attackRequirement);
                }
                if (mSelectedMission.IsRecommendationSpecified())
                {
                    objectiveDesc2.SetActive(true);
                    SetRequirementInfo(Singleton<HdLocalizationManager>.Instance.Localize("recommended_attack"), UIUtil.ToNGUIString(Color.white) + mSelectedMission.attackRecommended);
                }
                weaponButton.gameObject.SetActive(true);
                ShowPlayButton(false);
            }
        }
        // Completion overrides run after every layout, so a finished class shows its check mark
        // whichever branch ran above.
        int currentTier = MissionsScreen.CurrentTier;
        if (Singleton<MissionManager>.Instance.AllSpecialMissionsCompleted(MissionData.MissionClass.Rare))
        {
            rareMissionArrow.spriteName = "check_mark";
            rareMissionArrow.MakePixelPerfect();
            rareMissionInfo.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_completed");
            List<MissionsSave.Completion> currentLTMMissions = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(MissionsScreen.CurrentTier, MissionData.MissionClass.Rare);
            // Rare shows total/total, e.g. "5/5", while the Challenge counts below recount the
            // completed missions.
            rareMissionCount.text = currentLTMMissions.Count + "/" + currentLTMMissions.Count;
        }
        if (Singleton<MissionManager>.Instance.AllSpecialMissionsCompleted(MissionData.MissionClass.Challenge1))
        {
            challengeMissionArrow1.spriteName = "check_mark";
            challengeMissionArrow1.MakePixelPerfect();
            challengeMissionInfo1.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_completed");
            List<MissionsSave.Completion> currentLTMMissions2 = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier, MissionData.MissionClass.Challenge1);
            List<MissionsSave.Completion> list = currentLTMMissions2.Where((MissionsSave.Completion m) => Main.Instance.PlayerInfo.missions.IsMissionCompleted(m.id)).ToList();
            challengeMissionCount1.text = list.Count + " / " + currentLTMMissions2.Count;
        }
        if (Singleton<MissionManager>.Instance.AllSpecialMissionsCompleted(MissionData.MissionClass.Challenge2))
        {
            challengeMissionArrow2.spriteName = "check_mark";
            challengeMissionArrow2.MakePixelPerfect();
            challengeMissionInfo2.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_completed");
            List<MissionsSave.Completion> currentLTMMissions3 = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier, MissionData.MissionClass.Challenge2);
            List<MissionsSave.Completion> list2 = currentLTMMissions3.Where((MissionsSave.Completion m) => Main.Instance.PlayerInfo.missions.IsMissionCompleted(m.id)).ToList();
            challengeMissionCount2.text = list2.Count + " / " + currentLTMMissions3.Count;
        }
    }

    /// <summary>
    /// Showing play hides the download button; hiding play leaves the download button as it is.
    /// </summary>
    private void ShowPlayButton(bool show)
    {
        if (show)
        {
            playButton.gameObject.SetActive(true);
            downloadButton.gameObject.SetActive(false);
        }
        else
        {
            playButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the rare-locked reward block and returns true only for a Rare mission whose ammo
    /// upgrade is missing outside the tutorial, the same condition SetObjectiveInfo uses for its
    /// lock layout; SetReward then skips the normal rewards.
    /// </summary>
    private bool InitLockedRarePanel()
    {
        bool result = false;
        sniperIcon.gameObject.SetActive(false);
        if (!Tutorial.IsRunning() && mSelectedMission.IsAmmoUpgradeSpecified() && !mSelectedMission.IsAmmoUpgradeFullfilled() && mSelectedMission.missionClass.ToLower() == "rare")
        {
            result = true;
            // The sniper icon is shown only for LongRange missions.
            if (mSelectedMission.missionType.Equals("LongRange"))
            {
                sniperIcon.gameObject.SetActive(true);
            }
            string lTMRequiredWeapon = mSelectedMission.GetLTMRequiredWeapon();
            WeaponData value = null;
            Main.Instance.Data.weapons.TryGetValue(lTMRequiredWeapon, out value);
            if (value != null)
            {
                // The first star-rating argument is true for PLM or PLP ammunition.
                starRatingScript.SetStarRating(value.ammunition == WeaponData.AmmoType.PLM || value.ammunition == WeaponData.AmmoType.PLP, value.stars, false);
            }
            // A part reward shows the item's icon, "xN" for N parts, and the item's attack and max
            // power.
            if (!string.IsNullOrEmpty(mSelectedMission.rewardItem) && mSelectedMission != null && mSelectedMission.weaponPart > 0)
            {
                rewardRootNode_rareLocked.SetActive(true);
                StoreConfigItem storeConfigItem = Main.Instance.ShopData.storeConfig.FindItemById(mSelectedMission.rewardItem) as WeaponShopItem;
                WeaponShopItem item = storeConfigItem as WeaponShopItem;
                HdDebug.Assert(storeConfigItem != null, string.Format("Wrong reward item {0} in  Mission {1} ", mSelectedMission.rewardItem, mSelectedMission.id));
                SetTexture(item, weaponPartTexture, Util.GetParent(weaponPartTexture.gameObject));
                weaponPartCount.text = string.Format("x{0}", mSelectedMission.weaponPart);
                weaponPower1.text = item.attackPower.ToString();
                weaponPower2.text = item.powerMax.ToString();
            }
            // A missing or non-numeric rewardRp parses to 0 and hides the label; "250" shows 250
            // with the "rp" prefix.
            int result2 = 0;
            int.TryParse(mSelectedMission.rewardRp, out result2);
            if (result2 > 0)
            {
                rareLockedReward_data1.gameObject.SetActive(true);
                AddRewardAnimations(rareLockedReward_data1, "rp", result2, 0.5f);
            }
            else
            {
                rareLockedReward_data1.gameObject.SetActive(false);
            }
        }
        return result;
    }

    /// <summary>
    /// Fills the normal reward slots unless the locked rare panel took over. Slot 1 holds XP or
    /// else RP, slot 2 soft or else hard currency, each hidden when its value is not above zero.
    /// </summary>
    public void SetReward()
    {
        if (InitLockedRarePanel())
        {
            return;
        }
        // int.TryParse sets result to 0 on failure, so a bad field never carries over the previous
        // field's value. Example: rewardXp "0" and rewardRp "150" show 150 rp in slot 1.
        int result = 0;
        int.TryParse(mSelectedMission.rewardXp, out result);
        if (result > 0)
        {
            rewardInfo1.gameObject.SetActive(true);
            AddRewardAnimations(rewardInfo1, Singleton<HdLocalizationManager>.Instance.Localize("loc_xp"), result, 0.1f);
        }
        else
        {
            int.TryParse(mSelectedMission.rewardRp, out result);
            if (result > 0)
            {
                rewardInfo1.gameObject.SetActive(true);
                AddRewardAnimations(rewardInfo1, "rp", result, 0.5f);
            }
            else
            {
                rewardInfo1.gameObject.SetActive(false);
            }
        }
        int.TryParse(mSelectedMission.rewardSc, out result);
        if (result > 0)
        {
            rewardInfo2.gameObject.SetActive(true);
            AddRewardAnimations(rewardInfo2, "soft", result, 0.5f);
        }
        else
        {
            int.TryParse(mSelectedMission.rewardHc, out result);
            if (result > 0)
            {
                rewardInfo2.gameObject.SetActive(true);
                AddRewardAnimations(rewardInfo2, "hard", result, 0.5f);
            }
            else
            {
                rewardInfo2.gameObject.SetActive(false);
            }
        }
        // The item block, the grandparent of weaponTexture, is hidden by default and shown only
        // for a part reward below.
        GameObject parent = Util.GetParent(weaponTexture.gameObject);
        if ((bool)parent)
        {
            Util.GetParent(parent).SetActive(false);
        }
        // A weapon-part reward clears any currency text set in slot 2 above and replaces it with
        // "xN". Without a part reward, the currency text stays.
        if (!string.IsNullOrEmpty(mSelectedMission.rewardItem) && mSelectedMission != null && mSelectedMission.weaponPart > 0)
        {
            rewardInfo2.text = string.Empty;
            Util.GetParent(parent).SetActive(true);
            CommonShopItem item = Main.Instance.ShopData.storeConfig.FindItemById(mSelectedMission.rewardItem) as CommonShopItem;
            HdDebug.Assert(item != null, string.Format("Wrong reward item {0} in  Mission {1} ", mSelectedMission.rewardItem, mSelectedMission.id));
            SetTexture(item, weaponTexture, Util.GetParent(weaponTexture.gameObject));
            rewardInfo2.gameObject.SetActive(true);
            rewardInfo2.text = string.Format("x{0}", mSelectedMission.weaponPart);
        }
    }

    /// <summary>
    /// Loads the shop item's icon into texture through ItemTextureDownload, passing parentObject
    /// along.
    /// </summary>
    private void SetTexture(CommonShopItem item, UITexture texture, GameObject parentObject)
    {
        ItemTextureDownload.SetTexture(item, texture, parentObject, true, string.Empty);
    }

    /// <summary>
    /// String overload used with MissionManager's stored class name; a name that does not parse
    /// calls HdDebug.Assert(false) and the call then still proceeds with the parse result.
    /// </summary>
    private void SetCurrentMission(string missionClass, bool isByClick = false)
    {
        MissionData.MissionClass result;
        if (!HdUtils.stringToEnum(missionClass, out result))
        {
            HdDebug.Assert(false, " cannot fine mission class for " + missionClass);
        }
        SetCurrentMission(result, isByClick);
    }

    /// <summary>
    /// Selects the class's mission and paints the tab colors; mSelectedMission is set here and
    /// nowhere else.
    /// </summary>
    private void SetCurrentMission(MissionData.MissionClass missionClass, bool isByClick = false)
    {
        int currentTier = MissionsScreen.CurrentTier;
        if (downloadButton != null)
        {
            downloadButton.gameObject.SetActive(false);
        }
        // All tabs start with info shown and count hidden; the chosen case then swaps these for
        // its own tab.
        UIUtil.SetActive(rareMissionCount, false);
        UIUtil.SetActive(rareMissionInfo, true);
        UIUtil.SetActive(challengeMissionCount1, false);
        UIUtil.SetActive(challengeMissionInfo1, true);
        UIUtil.SetActive(rareMissionCount, false);
        UIUtil.SetActive(rareMissionInfo, true);
        UIUtil.SetActive(challengeMissionCount2, false);
        UIUtil.SetActive(challengeMissionInfo2, true);
        switch (missionClass)
        {
            case MissionData.MissionClass.Rare:
                {
                    // First uncompleted mission in list order, else the last one, so with all done
                    // the finished mission is still shown; an empty list would index -1 and throw.
                    List<MissionsSave.Completion> currentLTMMissions = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier, MissionData.MissionClass.Rare);
                    mSelectedMission = null;
                    for (int k = 0; k < currentLTMMissions.Count; k++)
                    {
                        if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(currentLTMMissions[k].id))
                        {
                            mSelectedMission = currentLTMMissions[k].data;
                            break;
                        }
                    }
                    if (mSelectedMission == null)
                    {
                        mSelectedMission = currentLTMMissions[currentLTMMissions.Count - 1].data;
                    }
                    // Chained assignment gives each tab's info label, arrow and target the same
                    // color: the selected tint for this class, the half-alpha unselected tint for
                    // the other two.
                    Color color = (rareMissionInfo.color = (rareMissionArrow.color = (rareMissionTab.target.color = mSelectedRareButtonLabelColor)));
                    color = (challengeMissionInfo2.color = (challengeMissionArrow2.color = (challengeMissionTab2.target.color = mUnselectedChallButtonLabelColor)));
                    color = (challengeMissionInfo1.color = (challengeMissionArrow1.color = (challengeMissionTab1.target.color = mUnselectedChallButtonLabelColor)));
                    UIUtil.SetActive(rareMissionCount, true);
                    UIUtil.SetActive(rareMissionInfo, false);
                    break;
                }
            case MissionData.MissionClass.Challenge1:
                {
                    List<MissionsSave.Completion> currentLTMMissions2 = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier, MissionData.MissionClass.Challenge1);
                    mSelectedMission = null;
                    for (int l = 0; l < currentLTMMissions2.Count; l++)
                    {
                        if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(currentLTMMissions2[l].id))
                        {
                            mSelectedMission = currentLTMMissions2[l].data;
                            break;
                        }
                    }
                    if (mSelectedMission == null)
                    {
                        mSelectedMission = currentLTMMissions2[currentLTMMissions2.Count - 1].data;
                    }
                    Color color = (rareMissionInfo.color = (rareMissionArrow.color = (rareMissionTab.target.color = mUnselectedRareButtonLabelColor)));
                    color = (challengeMissionInfo1.color = (challengeMissionArrow1.color = (challengeMissionTab1.target.color = mSelectedChallButtonLabelColor)));
                    color = (challengeMissionInfo2.color = (challengeMissionArrow2.color = (challengeMissionTab2.target.color = mUnselectedChallButtonLabelColor)));
                    UIUtil.SetActive(challengeMissionCount1, true);
                    UIUtil.SetActive(challengeMissionInfo1, false);
                    break;
                }
            case MissionData.MissionClass.Challenge2:
                {
                    List<MissionsSave.Completion> currentLTMMissions3 = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier, MissionData.MissionClass.Challenge2);
                    mSelectedMission = null;
                    for (int m = 0; m < currentLTMMissions3.Count; m++)
                    {
                        if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(currentLTMMissions3[m].id))
                        {
                            mSelectedMission = currentLTMMissions3[m].data;
                            break;
                        }
                    }
                    if (mSelectedMission == null)
                    {
                        mSelectedMission = currentLTMMissions3[currentLTMMissions3.Count - 1].data;
                    }
                    Color color = (rareMissionInfo.color = (rareMissionArrow.color = (rareMissionTab.target.color = mUnselectedRareButtonLabelColor)));
                    color = (challengeMissionInfo1.color = (challengeMissionArrow1.color = (challengeMissionTab1.target.color = mUnselectedChallButtonLabelColor)));
                    color = (challengeMissionInfo2.color = (challengeMissionArrow2.color = (challengeMissionTab2.target.color = mSelectedChallButtonLabelColor)));
                    UIUtil.SetActive(challengeMissionCount2, true);
                    UIUtil.SetActive(challengeMissionInfo2, false);
                    break;
                }
        }
        // Only when isByClick is true is the mission stored in MissionManager, which Init reads to
        // restore the class.
        if (mSelectedMission != null)
        {
            if (isByClick)
            {
                Singleton<MissionManager>.Instance.CurrentMissionData = mSelectedMission;
            }
            // A completed mission, reachable only through the last-mission fallback, disables play
            // and greys its label.
            if (Main.Instance.PlayerInfo.missions.IsMissionCompleted(mSelectedMission.id))
            {
                playButton.isDisabled = true;
                playButtonLabel.color = Color.grey;
            }
            else
            {
                playButton.isDisabled = false;
                playButtonLabel.color = Main.Instance.Nui.colors.activeColor;
            }
        }
    }

    /// <summary>
    /// Maps the mission type to a tab icon and type text; any other value clears the icon sprite
    /// name and localizes an empty key.
    /// </summary>
    public void SetMissionTypeInfo(string missionType)
    {
        string iconSprite = string.Empty;
        string typeKey = string.Empty;
        if (missionType.Equals("ShortRange"))
        {
            iconSprite = "mission_shot_gun";
            typeKey = "loc_short_range";
        }
        else if (missionType.Equals("MidRange"))
        {
            iconSprite = "mission_mid_gun";
            typeKey = "loc_mid_range";
        }
        else if (missionType.Equals("LongRange"))
        {
            iconSprite = "mission_long_gun";
            typeKey = "loc_long_range";
        }
        if (mapIcon != null)
        {
            mapIcon.spriteName = iconSprite;
            mapIcon.MakePixelPerfect();
        }
        if (typeInfo != null)
        {
            typeInfo.text = Singleton<HdLocalizationManager>.Instance.Localize(typeKey);
        }
    }

    /// <summary>
    /// Fills the no-mission view with fixed messages, the time until the next missions and the
    /// reset price.
    /// </summary>
    public void SetNoMissionAvailable()
    {
        noMissionObjetiveTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("wait_for_new_missions");
        noMissionObjetive1.text = Singleton<HdLocalizationManager>.Instance.Localize("you_have_finished_all_available_missions");
        noMissionObjetive2.text = Singleton<HdLocalizationManager>.Instance.Localize("you_need_to_wait_for_new_missions");
        TimeSpan timeSpan = Main.Instance.PlayerInfo.missions.TimeToNextLTMMission(MissionsScreen.CurrentTier);
        // TimeSpan.Hours excludes whole days, so 1 day 2 hours 5 minutes shows "02:05:00", while
        // 1:05:09 shows "01:05:09".
        noMissionTimer.text = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        int num = (int)Main.Instance.Settings.GetFloat("cost_to_reset_timer").Value;
        noMissionCostForReset.text = UIUtil.FormatHcCurrencyString(num, true);
    }

    /// <summary>
    /// Recomputes the countdown every frame for both the refresh label and the no-mission timer,
    /// whichever panel is visible.
    /// </summary>
    private void Update()
    {
        TimeSpan timeSpan = Main.Instance.PlayerInfo.missions.TimeToNextLTMMission(MissionsScreen.CurrentTier);
        refreshTimerLabel.text = UIUtil.ToNGUIString(Main.Instance.Nui.colors.activeColor) + string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        noMissionTimer.text = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
    }

    /// <summary>
    /// Tab handler, also called directly by Init and OnEquipWeapon. The userInfo string chooses the
    /// class and must be one of the three tab names in the switch.
    /// </summary>
    private void OnPressTab(UIImageButton button, string buttonID, string userInfo)
    {
        // The (bool) cast uses Unity's object check, so a missing controller never blocks taps.
        if ((bool)controlStateController && controlStateController.State != ControlStateController.ControlState.Active)
        {
            return;
        }
        if (MissionsScreen.IsDownloadingMissionData)
        {
            return;
        }
        // The old tab is deselected before the same-tab check, so a repeated press keeps its tab
        // selected and changes nothing else.
        if (mPreviousTab != null && mPreviousTab != button)
        {
            mPreviousTab.Selected = false;
        }
        if (mPreviousTab != null && mPreviousTab.name == userInfo)
        {
            return;
        }
        // Rare sets the underline and reward title before SetObjectiveInfo, so a lock can still
        // recolor the underline; the Challenge cases set them afterwards, so they always end in
        // the challenge color with "loc_rewards".
        switch (userInfo)
        {
            case "RareButton":
                SetCurrentMission(MissionData.MissionClass.Rare, true);
                underlineSprite.color = Main.Instance.Nui.colors.rareMissionColor;
                rewardTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_chance_rewards");
                SetObjectiveInfo();
                SetMissionTypeInfo(mSelectedMission.missionType);
                SetReward();
                break;
            case "ChallengeButton1":
                SetCurrentMission(MissionData.MissionClass.Challenge1, true);
                SetObjectiveInfo();
                SetMissionTypeInfo(mSelectedMission.missionType);
                SetReward();
                underlineSprite.color = Main.Instance.Nui.colors.challengeMissionColor;
                rewardTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_rewards");
                break;
            case "ChallengeButton2":
                SetCurrentMission(MissionData.MissionClass.Challenge2, true);
                SetObjectiveInfo();
                SetMissionTypeInfo(mSelectedMission.missionType);
                SetReward();
                underlineSprite.color = Main.Instance.Nui.colors.challengeMissionColor;
                rewardTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_rewards");
                break;
        }
        // The pressed tab is marked selected and stored, and the tap sound plays, even when
        // userInfo matched no case.
        button.Selected = true;
        Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("generic_button_tap");
        if (effect != null)
        {
            effect.Play();
            effect.Dispose();
        }
        mPreviousTab = button;
    }

    /// <summary>
    /// Writes the localized Objective2 text into objectiveTitle, tinted with color.
    /// </summary>
    private void SetDifficultyTitle(Color color)
    {
        string text = Singleton<HdLocalizationManager>.Instance.Localize("difficulty") + " : ";
        text = Singleton<HdLocalizationManager>.Instance.Localize(mSelectedMission.Objective2);
        objectiveTitle.text = UIUtil.ToNGUIString(color) + text;
    }

    /// <summary>
    /// Writes the localized Objective1 into the first description label, skipping it if the
    /// container or its label is absent.
    /// </summary>
    private void SetDescription(MissionData mission)
    {
        if (objectiveDesc1 != null)
        {
            UILabelCustom componentInChildren = objectiveDesc1.GetComponentInChildren<UILabelCustom>();
            if (componentInChildren != null)
            {
                componentInChildren.text = Singleton<HdLocalizationManager>.Instance.Localize(mission.Objective1);
            }
        }
    }

    /// <summary>
    /// Equips the required HEI weapon, restores the normal rare tints and redraws the Rare tab;
    /// mPreviousTab is cleared so the same-tab check in OnPressTab does not skip the redraw.
    /// </summary>
    private void OnEquipWeapon(WeaponData weaponData)
    {
        Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponData.id).Equip();
        mSelectedRareButtonLabelColor = Main.Instance.Nui.colors.rareMissionColor;
        mUnselectedRareButtonLabelColor = Util.SetA(Main.Instance.Nui.colors.rareMissionColor, 0.5f);
        mPreviousTab = null;
        OnPressTab(rareMissionTab, "RareButton", "RareButton");
    }

    /// <summary>
    /// Opens the upgrade screen for the weapon; on close it reopens the missions screen on the LTM
    /// view for the current tier and requests an interstitial.
    /// </summary>
    private void OnUpgradeWeapon(WeaponData weapon)
    {
        Main.Instance.Nui.OpenUpgradeScreenFor3CUpgrade(weapon.id, delegate
        {
            Main.Instance.Nui.OpenMissionsScreenSelectLTM(MissionsScreen.CurrentTier);
            Singleton<PluginManager>.Instance.Mopub.ShowInterstitial(PluginMopub.PrefetchType.UpgradeScreenToMissions);
        });
    }

    /// <summary>
    /// text1 goes to the label under objectiveDesc2, text2 to the label under its sibling named
    /// "Text".
    /// </summary>
    private void SetRequirementInfo(string text1, string text2)
    {
        UILabelCustom componentInChildren = objectiveDesc2.GetComponentInChildren<UILabelCustom>();
        if (componentInChildren != null)
        {
            componentInChildren.text = text1;
        }
        GameObject gameObject = Util.FindChild(Util.GetParent(objectiveDesc2), "Text");
        UILabelCustom componentInChildren2 = gameObject.GetComponentInChildren<UILabelCustom>();
        if (componentInChildren2 != null)
        {
            componentInChildren2.text = text2;
        }
    }

    /// <summary>
    /// Button handler for play, refresh and reset, gated like OnPressTab by the control state and
    /// by downloads; the tap sound plays for every press that passes the gates.
    /// </summary>
    private void OnPressButton(UIBaseButton button, string buttonID, string userInfo)
    {
        if ((bool)controlStateController && controlStateController.State != ControlStateController.ControlState.Active)
        {
            return;
        }
        if (MissionsScreen.IsDownloadingMissionData)
        {
            return;
        }
        switch (userInfo)
        {
            // Refresh and reset check the hard-currency balance first; the confirmation popup
            // calls RefreshTimer or ResetTimer, which do the spending. With too little money a
            // not-enough-money notice is shown instead.
            case "RefreshButton":
                {
                    int num2 = (int)Main.Instance.Settings.GetFloat("cost_to_reset_timer").Value;
                    if (Main.Instance.PlayerInfo.stats.IsEnoughMoney("hard", num2))
                    {
                        Main.Instance.Nui.ShowConfirmationPopup("hard", num2, RefreshTimer, null, "loc_confirm_refresh");
                    }
                    else
                    {
                        Main.Instance.Nui.ShowNotEnoughMoney("hard", num2);
                    }
                    break;
                }
            case "ResetButton":
                {
                    int num = (int)Main.Instance.Settings.GetFloat("cost_to_reset_timer").Value;
                    if (Main.Instance.PlayerInfo.stats.IsEnoughMoney("hard", num))
                    {
                        Main.Instance.Nui.ShowConfirmationPopup("hard", num, ResetTimer, null, "loc_confirm_reset");
                    }
                    else
                    {
                        Main.Instance.Nui.ShowNotEnoughMoney("hard", num);
                    }
                    break;
                }
            case "WeaponButton":
                {
                    // Opens the weapon shop and returns to the missions screen when the shop
                    // closes.
                    Action onClose = delegate
                    {
                        Main.Instance.Nui.OpenMissionsScreen();
                    };
                    Main.Instance.Nui.OpenShopScreenWeapons(onClose);
                    break;
                }
            // Play starts the level at Easy difficulty only for an uncompleted mission with a
            // non-empty scene name.
            case "PlayButton":
                if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(mSelectedMission.id))
                {
                    if (mSelectedMission.scene_name != string.Empty)
                    {
                        Main.Instance.AppGame.TryGoToGameLevel(mSelectedMission, Mission.Difficulty.Easy);
                    }
                    playButtonLabel.color = Main.Instance.Nui.colors.activeColor;
                    refreshTimerLabel.color = Color.white;
                }
                break;
        }
        Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("generic_button_tap");
        if (effect != null)
        {
            effect.Play();
            effect.Dispose();
        }
    }

    /// <summary>
    /// Rebinds all tabs first, since UpdateButtonClickEvents in Init unbound the finished ones,
    /// then sets the next-missions time, restocks missions, spends the price and saves immediately
    /// before Init redraws.
    /// </summary>
    public void RefreshTimer()
    {
        int num = (int)Main.Instance.Settings.GetFloat("cost_to_reset_timer").Value;
        rareMissionTab.SetDelegateForButtonClicked(OnPressTab, rareMissionTab.gameObject.name);
        challengeMissionTab1.SetDelegateForButtonClicked(OnPressTab, challengeMissionTab1.gameObject.name);
        challengeMissionTab2.SetDelegateForButtonClicked(OnPressTab, challengeMissionTab2.gameObject.name);
        Main.Instance.PlayerInfo.missions.SetTimeForNewLTMMissions(MissionsScreen.CurrentTier);
        Singleton<MissionManager>.Instance.StackLTMMissions(MissionsScreen.CurrentTier);
        Main.Instance.PlayerInfo.stats.SpendMoney("hard", num, "LTM Timer", "Missions");
        Main.Instance.PlayerInfo.SaveImmediate();
        RefreshLTMInfoPanel();
    }

    /// <summary>
    /// Same steps as RefreshTimer without rebinding tabs, then switches from the no-mission view to
    /// the mission panel.
    /// </summary>
    public void ResetTimer()
    {
        int num = (int)Main.Instance.Settings.GetFloat("cost_to_reset_timer").Value;
        Main.Instance.PlayerInfo.missions.SetTimeForNewLTMMissions(MissionsScreen.CurrentTier);
        Singleton<MissionManager>.Instance.StackLTMMissions(MissionsScreen.CurrentTier);
        Main.Instance.PlayerInfo.stats.SpendMoney("hard", num, "LTM Timer", "Missions");
        Main.Instance.PlayerInfo.SaveImmediate();
        RefreshLTMInfoPanel();
        ActivateLTMMissionPanel();
        // Set after Init, so these arrows replace any check or warning sprite Init chose.
        rareMissionArrow.spriteName = "mission_arrow_w";
        rareMissionArrow.MakePixelPerfect();
        challengeMissionArrow1.spriteName = "mission_arrow_w";
        challengeMissionArrow1.MakePixelPerfect();
        challengeMissionArrow2.spriteName = "mission_arrow_w";
        challengeMissionArrow2.MakePixelPerfect();
    }

    /// <summary>
    /// Hides refresh while mission data downloads; Init shows it again once no download is running.
    /// </summary>
    public void OnMissionDownloadStarted()
    {
        refreshButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Restores the label colors and runs Init with isByClick true, so the selected mission is
    /// stored in MissionManager.
    /// </summary>
    public void RefreshLTMInfoPanel()
    {
        playButtonLabel.color = Main.Instance.Nui.colors.activeColor;
        refreshTimerLabel.color = Main.Instance.Nui.colors.activeColor;
        Init(true);
    }

    /// <summary>
    /// Writes amount, formatted by UIUtil.FormatCurrencyString with the prefix, into label.
    /// </summary>
    private void AddRewardAnimations(UILabel label, string prefix, int amount, float rewardsDelay)
    {
        label.text = UIUtil.FormatCurrencyString(amount, prefix, true);
    }
}
