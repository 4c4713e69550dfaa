/*
 * Tracks the base-defense invasion feature through three states and answers timing, difficulty and
 * penalty questions for it. Mission events from Init move the state forward, and PostLoad restores
 * it from how many intro popups the player has seen. Both also stamp the persisted start and win
 * times that the prep-then-invasion cycle is measured from. IsBeingInvaded and the visit-time
 * check read those times together with the durations that PostLoad parses, so PostLoad has to run
 * before either is used. Difficulty comes from comparing a computed base power against a
 * recommended power taken from story progress and the player's win/loss balance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class InvasionManager : Singleton<InvasionManager> {
    public enum eInvasionManagerState {
        Disabled = 0,
        UnTimedPrep = 1,
        Active = 2,
    };
    public enum eInvasionRewardType {
        Item,
        TC,
    }
    /// <summary>
    /// Values are compared against the persisted BDPopupsShown counter, so their order matters: a
    /// higher value means every earlier popup has already been shown.
    /// </summary>
    public enum eInvasionPopup {
        None = 0,
        PopUp_enable_base_defense = 1,
        PopUp_base_defense_invaded = 2,
        PopUp_Max = PopUp_base_defense_invaded,
    }

    private TimeSpan mPrepTime;
    private TimeSpan mInvasionActiveTime;
    private TimeSpan mTimeForReturnToGame;
    private eInvasionManagerState mInvasionState;

    /// <summary>
    /// Per-mission roster, emptied at each mission start and filled through AddCharacterForMission.
    /// </summary>
    private List<string> mCharactersForInvasionMission = new List<string>();

    public bool mShowLateReturnPopup { get; set; }
    public bool mIsReady { get; set; }
    public int mTurretInstantiatedCount { get; set; }

    /// <summary>
    /// Must be called once for the manager to react to missions; every further call subscribes the
    /// handlers again.
    /// </summary>
    public void Init(Events events) {
        events.onMissionStarted += OnMissionStarted;
        events.onMissionCompleted += OnMissionCompleted;
    }

    /// <summary>
    /// Resets per-mission bookkeeping so that roster checks and the turret count start fresh for
    /// each mission.
    /// </summary>
    private void OnMissionStarted(MissionData data) {
        mCharactersForInvasionMission.Clear();
        mTurretInstantiatedCount = 0;
    }

    private void OnMissionCompleted(Mission1.ExitReason exitReason, MissionDataAndEventInfo eventInfo, MissionDataAndEventInfo.Difficulty difficulty) {
        if (exitReason == Mission1.ExitReason.Success) {
            // Recording the win time restarts the invasion cycle, because IsBeingInvaded counts
            // from the latest win once it is later than the system start.
            if (Singleton<MissionManager>.Instance.CurrentMissionData.missionClass == "Invasion") {
                Main.Instance.PlayerInfo.stats.lastInvasionWonTime = Util.ReliableUtcNow.ToString();
            }

            // Only one step happens per completion: Disabled to UnTimedPrep on the configured prep
            // mission, or UnTimedPrep to Active on the invasion mission once the base tutorial is
            // finished.
            if (mInvasionState == eInvasionManagerState.Disabled) {
                if (Singleton<MissionManager>.Instance.CurrentMissionData.id == ABTestingParameters.mMissionIDEnableUntimedPrep) {
                    mInvasionState = eInvasionManagerState.UnTimedPrep;
                }
            } else if (mInvasionState == eInvasionManagerState.UnTimedPrep &&
                       Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState == Tutorial.FinalStateName &&
                       Singleton<MissionManager>.Instance.CurrentMissionData.id == ABTestingParameters.mMissionIdEnableInvasion) {
                mInvasionState = eInvasionManagerState.Active;
                // Overwrites any earlier start time, so the cycle reckoning restarts from this
                // moment.
                Main.Instance.PlayerInfo.stats.InvasionSystemStartTime = Util.ReliableUtcNow.ToString();
            }
        }
    }

    /// <summary>
    /// Expects "days,hours,minutes" with at least three integer parts; for example "1,2,30" gives 1
    /// day 2 hours 30 minutes. Seconds are always zero.
    /// </summary>
    private TimeSpan GetTimeFromString(string timeStr) {
        string[] values = Util.Split(timeStr, ",");
        int day = int.Parse(values[0]);
        int hr = int.Parse(values[1]);
        int min = int.Parse(values[2]);
        TimeSpan totalTime = new TimeSpan(day, hr, min, 0);
        return totalTime;
    }

    /// <summary>
    /// Returns the end of the prep-plus-invasion cycle in which the given time fell, measured from
    /// the system start. Example: with 1 day of prep and 1 day of invasion (a 2-day cycle) and a
    /// last visit 5 days after the start, 2 whole cycles have passed, so the result is start + 3 ×
    /// 2 = 6 days. An empty or earlier time gives the start itself.
    /// </summary>
    private DateTime GetWaveAfterTime(string time) {
        DateTime lastPlayedTime;
        // Parsed unconditionally, so InvasionSystemStartTime must hold a parseable date before
        // this is called.
        DateTime systemStartTime = DateTime.Parse(Main.Instance.PlayerInfo.stats.InvasionSystemStartTime);
        if (string.IsNullOrEmpty(time)) {
            return systemStartTime;
        } else {
            lastPlayedTime = DateTime.Parse(time);
        }
        if (lastPlayedTime < systemStartTime) {
            return systemStartTime;
        }

        TimeSpan totalTimeForAGame = lastPlayedTime - systemStartTime;
        double totalWaveTime = mPrepTime.TotalMilliseconds + mInvasionActiveTime.TotalMilliseconds;

        int totalWavePassed = (int)(totalTimeForAGame.TotalMilliseconds / totalWaveTime);
        double multiple = (totalWavePassed + 1) * totalWaveTime;

        TimeSpan waveStart = TimeSpan.FromMilliseconds(multiple);

        DateTime lastPlayedTimeAfterPenalty = systemStartTime + waveStart;
        return lastPlayedTimeAfterPenalty;
    }

    /// <summary>
    /// Once invasions are active, time runs in cycles of prep then invasion, counted from the last
    /// invasion won (or from the system start before any win). True while the invasion part runs;
    /// timeLeft is what remains of the current part, either way.
    /// </summary>
    public bool IsBeingInvaded(out TimeSpan timeLeft) {
        timeLeft = TimeSpan.Zero;
        string start = Main.Instance.PlayerInfo.stats.InvasionSystemStartTime;
        if (mInvasionState != eInvasionManagerState.Active || string.IsNullOrEmpty(start)) {
            return false;
        }

        DateTime from = DateTime.Parse(start);
        string won = Main.Instance.PlayerInfo.stats.lastInvasionWonTime;
        if (!string.IsNullOrEmpty(won) && DateTime.Parse(won) > from) {
            from = DateTime.Parse(won);
        }

        double cycle = mPrepTime.TotalMilliseconds + mInvasionActiveTime.TotalMilliseconds;
        // Clamped at zero so that a clock set earlier than the reference time reads as the very
        // beginning of prep.
        double elapsed = Math.Max(0.0, (Util.UnReliableUtcNow - from).TotalMilliseconds);
        // Example: 2 h prep and 1 h invasion (a 3 h cycle). At 7 h elapsed, pos is 1 h, so the
        // player is in prep with 1 h left; at 8.5 h, pos is 2.5 h, so the invasion is on with 0.5
        // h left. With a zero cycle the modulo is skipped to avoid NaN.
        double pos = cycle > 0.0 ? elapsed % cycle : elapsed;
        if (pos < mPrepTime.TotalMilliseconds) {
            timeLeft = TimeSpan.FromMilliseconds(mPrepTime.TotalMilliseconds - pos);
            return false;
        }
        timeLeft = TimeSpan.FromMilliseconds(Math.Max(0.0, cycle - pos));
        return true;
    }

    /// <summary>
    /// Returns -1 when the player has no squad-mate perk, so callers must treat negative values as
    /// "none configured".
    /// </summary>
    public int GetSquadMatesForCurrentLevel() {
        IPerk perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.SQUAD_MATE_COUNT_INV, true);
        if (perk != null) {
            PerkSquadMateCount perkSquadMateCount = perk as PerkSquadMateCount;
            return perkSquadMateCount.GetSquadMateCount();
        }
        return -1;
    }

    /// <summary>
    /// Returns -1 when no turret-count perk is found, the same convention as for squad mates.
    /// </summary>
    public int GetTurretsForCurrentLevel() {
        IPerk perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.TURRET_COUNT, true);
        if (perk != null) {
            PerkTurretCount perkTurretCount = perk as PerkTurretCount;
            return perkTurretCount.GetTurretCount();
        }
        return -1;
    }

    public void AddCharacterForMission(string charName) {
        mCharactersForInvasionMission.Add(charName);
    }

    public bool IsCharActiveForMission(string charName) {
        return mCharactersForInvasionMission.Contains(charName);
    }

    /// <summary>
    /// Shows how far the base falls short of the recommended power, as a percentage of the
    /// recommended value. Example: recommended 40 and base 30 give 25; a base stronger than
    /// recommended gives a negative value. The denominator is never zero because
    /// GetCurrentRecommendedPower clamps its result to at least 1.
    /// </summary>
    public float GetRecommendedRatingDiffPercent() {
        int basePower = GetBasePower();
        int currentRecommended = GetCurrentRecommendedPower();
        return 100f * (currentRecommended - basePower) / currentRecommended;
    }

    /// <summary>
    /// Combines weapon attack with three base modules. Each module adds (its upgrade level + 1) ×
    /// current base level × its basePower. Example: at base level 2, a barracks at upgrade level 0
    /// with basePower 10 adds 1 × 2 × 10 = 20.
    /// </summary>
    public int GetBasePower() {
        float weaponsAvgLevel = 0;
        // Only weapons usable with the equipped costume's type count towards the total.
        string[] keys = Main.Instance.PlayerInfo.weapons.EnumerateWeaponsInInventory(Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData().CostumeType);
        foreach (string item in keys) {
            weaponsAvgLevel += Main.Instance.Data.weapons[item].attackPower;
        }

        // Weapons
        weaponsAvgLevel = weaponsAvgLevel / 300;

        // Find base level
        int resistanceBaseDiffID = Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel();

        // Find Barracks level
        int barracksLevel = Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.BARRACKS)
                                        .GetCurrentUpgradeLevel(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel()) + 1;
        int barracksMul = resistanceBaseDiffID * Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.BARRACKS).basePower;

        // Find Fortification level
        int fortificationLevel = Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.FORTIFICATION)
                                           .GetCurrentUpgradeLevel(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel()) + 1;
        int fortificationMul = resistanceBaseDiffID * Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.FORTIFICATION).basePower;

        // Find Vault level
        int vaultLevel = Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.VAULT)
                                    .GetCurrentUpgradeLevel(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel()) + 1;
        int vaultMul = resistanceBaseDiffID * Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.VAULT).basePower;

        // The weapon total is truncated to an int before the module terms are added.
        int basePower = (int)weaponsAvgLevel + barracksLevel * barracksMul + fortificationLevel * fortificationMul + vaultLevel * vaultMul;

        return basePower;
    }

    /// <summary>
    /// Starts from the diffID of the first story mission of the current tier that is not yet
    /// completed, or of the last one if all are completed. It then lowers that by wins minus
    /// losses, clamped to 0..cap. Example: diffID 7, 5 wins and 2 losses with a cap of 10 gives 7 −
    /// 3 = 4.
    /// </summary>
    public int GetCurrentRecommendedPower() {
        int maxDiffCap = Main.Instance.Settings.GetInt("base_defense_diffID_Cap").Value;
        int diffStep = Mathf.Clamp(Main.Instance.PlayerInfo.stats.invasionWinningCount - Main.Instance.PlayerInfo.stats.invasionLoosingCount, 0, maxDiffCap);

        int currentTierOfPlayer = Main.Instance.PlayerInfo.missions.storyTier;
        // Missions are walked in the order the missions collection yields them, and that order
        // decides which mission counts as "first incomplete".
        List<MissionData> currentTierMissions = Main.Instance.Data.missions.Values.Where(a => a.IsStory() && a.tier == currentTierOfPlayer).ToList();
        int power = 1;
        foreach (MissionData missionData in currentTierMissions) {
            power = int.Parse(missionData.diffID);
            if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(missionData.id)) {
                break;
            }
        }

        // Never below 1, which keeps the percentage division in GetRecommendedRatingDiffPercent
        // safe.
        return Mathf.Clamp(power - diffStep, 1, Main.Instance.Data.enemyDifficultyData.GetMaxDiffId());
    }

    public void SetInvasionState(eInvasionManagerState state) {
        mInvasionState = state;
    }

    public bool IsInvasionEnabled() {
        return (mInvasionState != eInvasionManagerState.Disabled);
    }

    public bool IsUntimedPrepActive() {
        return (mInvasionState == eInvasionManagerState.UnTimedPrep);
    }

    public bool IsInvasionActive() {
        return (mInvasionState == eInvasionManagerState.Active);
    }

    /// <summary>
    /// Scales the recommended power by an A/B factor chosen by the base-power condition (0, 1 or
    /// 2), then truncates it to a whole-number string for use as a mission diffID.
    /// </summary>
    public string GetDiffId() {
        int currentDiffData = GetCurrentRecommendedPower();
        int basePowerCond = GetBasePowerCondition();
        float diffIdFloat = 1;
        if (basePowerCond == 0) {
            diffIdFloat = currentDiffData * ABTestingParameters.mBaseDefensePowerMet;
        } else if (basePowerCond == 1) {
            diffIdFloat = currentDiffData * ABTestingParameters.mBaseDefensePowerNotMet;
        } else {
            diffIdFloat = currentDiffData * ABTestingParameters.mBaseDefensePowerVeryLow;
        }

        return ((int)diffIdFloat).ToString();
    }

    /// <summary>
    /// Returns 0 when the shortfall is within the normal threshold, 1 when it is within the low
    /// threshold, and 2 otherwise; a base at or above the recommended power always gives 0 if the
    /// normal threshold is zero or more.
    /// </summary>
    public int GetBasePowerCondition() {
        float diffPercent = GetRecommendedRatingDiffPercent();

        int met = Main.Instance.Settings.GetInt("base_defense_power_diff_normal").Value;
        int notMet = Main.Instance.Settings.GetInt("base_defense_power_diff_Low").Value;
        if (diffPercent <= met) {
            return 0;
        } else if (diffPercent <= notMet) {
            return 1;
        } else {
            return 2;
        }
    }

    /// <summary>
    /// Picks a random invasion mission of the player's current tier. There must be at least one, or
    /// the index lookup fails. The level only loads if scene data exists for that mission's scene.
    /// </summary>
    public void StartInvasionMission() {
        int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
        List<MissionData> invasionMissions = Main.Instance.Data.missions.Values.Where(m => m.GetMissionClass() == MissionData.MissionClass.Invasion && m.tier == currentTier).ToList();
        int ctr = UnityEngine.Random.Range(0, invasionMissions.Count);
        Singleton<MissionManager>.Instance.CurrentMissionData = invasionMissions[ctr];
        // The computed difficulty is written onto the selected mission data before the level is
        // entered, so the level uses the base-power-adjusted diffID.
        Singleton<MissionManager>.Instance.CurrentMissionData.diffID = GetDiffId();
        var sceneData = Singleton<HdSceneDataManager>.Instance.GetDataById(Singleton<MissionManager>.Instance.CurrentMissionData.scene_name);
        if (sceneData != null) {
            CostumeData costumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
            Main.Instance.AppGame.TryGoToInvasionLevel(Singleton<MissionManager>.Instance.CurrentMissionData, Mission.Difficulty.Normal);
        }
    }

    /// <summary>
    /// Must run after the common data tables are loaded, since all three durations are parsed from
    /// them.
    /// </summary>
    public void PostLoad() {
        mPrepTime = GetTimeFromString(Main.Instance.Data.common.basedefensePrepTime);
        mInvasionActiveTime = GetTimeFromString(Main.Instance.Data.common.basedefenseActiveTime);
        mTimeForReturnToGame = GetTimeFromString(Main.Instance.Data.common.basedefensePenalizeTime);
        // State is rebuilt from the popup counter rather than saved directly: 1 means the prep
        // popup was shown and 2 means the invasion popup was shown. Any other value leaves the
        // current state unchanged.
        if (Main.Instance.PlayerInfo.stats.BDPopupsShown == 1) {
            mInvasionState = eInvasionManagerState.UnTimedPrep;
        } else if (Main.Instance.PlayerInfo.stats.BDPopupsShown == 2) {
            mInvasionState = eInvasionManagerState.Active;
        }

        mIsReady = true;
    }

    /// <summary>
    /// Decides whether to show the late-return penalty popup. The clock starts at the end of the
    /// cycle containing the last visit, and the player must have been away at least the penalty
    /// time after that.
    /// </summary>
    public void OnUpdateVisitTime() {
        DateTime lastPlayedTime = GetWaveAfterTime(Main.Instance.PlayerInfo.stats.LastVisitTime);
        TimeSpan totalTimeForAGame = Util.UnReliableUtcNow - lastPlayedTime;
        if (totalTimeForAGame.TotalMilliseconds < 0 || totalTimeForAGame < mTimeForReturnToGame) {
            mShowLateReturnPopup = false;
        } else {
            // Random.Range with ints excludes the upper bound, so val is 0..99. The popup shows
            // when val ≤ the probability; for example, a probability of 30 passes on 31 of 100
            // values.
            int val = UnityEngine.Random.Range(0, 100);
            if (val > Main.Instance.Data.common.basedefensePenalizeProbability) {
                mShowLateReturnPopup = false;
            } else {
                mShowLateReturnPopup = true;
            }
        }
    }

    /// <summary>
    /// Returns the configured penalty percentage for story tiers 1 to 5. Any other tier returns 0.
    /// The flag picks between the bank-vault table and the supply table.
    /// </summary>
    public int GetPenalizeAmountPercentageForCurrentTier(bool forBankVault) {
        int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
        int amount = 0;
        if (!forBankVault) {
            switch (currentTier) {
                case 1:
                    amount = ABTestingParameters.mBaseDefense3CSupplyPenaltyTier1;
                    break;
                case 2:
                    amount = ABTestingParameters.mBaseDefense3CSupplyPenaltyTier2;
                    break;
                case 3:
                    amount = ABTestingParameters.mBaseDefense3CSupplyPenaltyTier3;
                    break;
                case 4:
                    amount = ABTestingParameters.mBaseDefense3CSupplyPenaltyTier4;
                    break;
                case 5:
                    amount = ABTestingParameters.mBaseDefense3CSupplyPenaltyTier5;
                    break;
            }
        } else {
            switch (currentTier) {
                case 1:
                    amount = ABTestingParameters.mBaseDefenseBankPenaltyTier1;
                    break;
                case 2:
                    amount = ABTestingParameters.mBaseDefenseBankPenaltyTier2;
                    break;
                case 3:
                    amount = ABTestingParameters.mBaseDefenseBankPenaltyTier3;
                    break;
                case 4:
                    amount = ABTestingParameters.mBaseDefenseBankPenaltyTier4;
                    break;
                case 5:
                    amount = ABTestingParameters.mBaseDefenseBankPenaltyTier5;
                    break;
            }
        }

        return amount;
    }

    /// <summary>
    /// Shows at most one popup per call, and always in order: the enable popup needs the prep
    /// mission to be completed. The invaded popup needs the enable popup already seen, at least one
    /// mission played, the base tutorial finished and the invasion mission completed.
    /// </summary>
    public void CheckAndDisplayInvasionPopups() {
        if (Main.Instance.PlayerInfo.stats.BDPopupsShown < (int)eInvasionPopup.PopUp_base_defense_invaded) {
            List<MissionData> m = Main.Instance.PlayerInfo.missions.CompletedAll().ToList();
            if (Main.Instance.PlayerInfo.stats.BDPopupsShown < (int)eInvasionPopup.PopUp_enable_base_defense) {
                if (m.Exists(mm => mm.id == ABTestingParameters.mMissionIDEnableUntimedPrep)) {
                    ShowInvasionPopup(eInvasionPopup.PopUp_enable_base_defense);
                }
            } else if (Main.Instance.PlayerInfo.stats.BDPopupsShown >= (int)eInvasionPopup.PopUp_enable_base_defense &&
                       Main.Instance.PlayerInfo.stats.BDPopupsShown < (int)eInvasionPopup.PopUp_base_defense_invaded &&
                       Singleton<MissionManager>.Instance != null &&
                       Singleton<MissionManager>.Instance.NumberOfMissionsPlayed > 0 &&
                       Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState == Tutorial.FinalStateName) {
                if (m.Exists(mm => mm.id == ABTestingParameters.mMissionIdEnableInvasion)) {
                    ShowInvasionPopup(eInvasionPopup.PopUp_base_defense_invaded);
                }
            }
        }
    }

    /// <summary>
    /// Jumps to the next phase by rewriting the win time: setting it to now restarts prep, and
    /// setting it to now minus the prep time places the clock at the start of the invasion phase.
    /// The time only takes effect if it is later than the system start.
    /// </summary>
    public void Debug_EndCurrentPhase() {
        TimeSpan extraTime;
        if (IsBeingInvaded(out extraTime)) {
            Main.Instance.PlayerInfo.stats.lastInvasionWonTime = Util.UnReliableUtcNow.ToString();
        } else {
            Main.Instance.PlayerInfo.stats.lastInvasionWonTime = (Util.UnReliableUtcNow - mPrepTime).ToString();
        }

        // Open screens are refreshed so they reflect the shifted phase at once; each step is
        // skipped if its screen is absent.
        ResistanceBaseScreen ofType = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ResistanceBaseScreen>() as ResistanceBaseScreen;
        if ((bool)ofType) {
            ofType.DebugRefresh();
        }

        ShopOverlay ofType2 = Main.Instance.Nui.ShopOverlayScreen;
        if ((bool)ofType2) {
            ofType2.Debug_RefreshBaseDefenseButton();
        }
    }

    /// <summary>
    /// The guard stops a popup from reopening once the counter has reached it.
    /// </summary>
    private void ShowInvasionPopup(eInvasionPopup popup) {
        if (Main.Instance.PlayerInfo.stats.BDPopupsShown < (int)popup) {
            InfoPopup popupObj = InfoPopup.Open();
            if (popup == eInvasionPopup.PopUp_enable_base_defense) {
                popupObj.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_from_sgt_mariam"), Singleton<HdLocalizationManager>.Instance.Localize("loc_base_activate"));
                UIMainButton ok = popupObj.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"));
                ok.SetDelegateForButtonClicked(EnableBaseDefense, string.Empty);
            } else if (popup == eInvasionPopup.PopUp_base_defense_invaded) {
                popupObj.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_from_sgt_mariam"), Singleton<HdLocalizationManager>.Instance.Localize("loc_base_underattack"));
                UIMainButton ok = popupObj.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"));
                ok.SetDelegateForButtonClicked(EnableBaseDefenseInvasion, string.Empty);
            }

            // The counter advances as soon as the popup opens, before OK is pressed, so PostLoad
            // will restore the matching state on the next load even if the player never taps OK.
            Main.Instance.PlayerInfo.stats.BDPopupsShown = (int)popup;
        }
    }

    /// <summary>
    /// Entering untimed prep also starts the resistance-base tutorial if it is unfinished. If the
    /// tutorial is then in the base state, the base-button click is forwarded to it so that it
    /// advances.
    /// </summary>
    private void EnableBaseDefense(UIBaseButton button, string buttonID, string data) {
        Singleton<InvasionManager>.Instance.SetInvasionState(InvasionManager.eInvasionManagerState.UnTimedPrep);
        if (Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState != Tutorial.FinalStateName) {
            Main.Instance.Tutorial.StartReistanceBaseTutorial();
            if (Main.Instance.Tutorial.state.name == Tutorial.ResistanceBaseStateName) {
                Main.Instance.Tutorial.state.OnBaseButtonClicked();
            }
        }
    }

    private void EnableBaseDefenseInvasion(UIBaseButton button, string buttonID, string data) {
        Singleton<InvasionManager>.Instance.SetInvasionState(InvasionManager.eInvasionManagerState.Active);
        // An existing start time is kept, so the cycle already counted in IsBeingInvaded is not
        // reset.
        if (string.IsNullOrEmpty(Main.Instance.PlayerInfo.stats.InvasionSystemStartTime)) {
            Main.Instance.PlayerInfo.stats.InvasionSystemStartTime = Util.UnReliableUtcNow.ToString();
        }
    }
}
