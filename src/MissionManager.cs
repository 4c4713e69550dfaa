/*
 * Manages the player's mission state. It starts a mission load from an XML node, keeps each tier's
 * special mission stacks (grind and LTM) filled and on their timers, works out which story bookend
 * cutscenes are still unseen, and picks the active VIP and PVE events with their reward tiers and
 * weapon lists. Nearly every method reads or writes through Main.Instance: PlayerInfo.missions and
 * PlayerInfo.stats hold saved progress, and Data holds the static tables. Update drives
 * CheckAndGenerateGrindAndLTMMissions, which calls the StackGrindMissions and StackLTMMissions
 * restockers, and each of these persists with SaveImmediate. SetCurrentActiveVIPEventData must run
 * before the VIP spender lookups, since they read the event it caches in mVIPEventData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class MissionManager : Singleton<MissionManager>
{
    /// <summary>
    /// Set only by CreateMission, which creates a fresh Mission1 on every call.
    /// </summary>
    private Mission1 mCurrentMission;
    /// <summary>
    /// Assigned from outside through CurrentMissionData; IsInvasionMission reads it, so it has to
    /// be set before that call.
    /// </summary>
    private MissionData mCurrentMissionData;
    /// <summary>
    /// Scene parser for the mission being created; null until CreateMission runs, and null again
    /// after ClearCurrentSceneInfo.
    /// </summary>
    private SceneParser mCurrentSceneInfo;
    /// <summary>
    /// Counts CreateMission calls; the public setter lets callers reset or change it.
    /// </summary>
    private int mNumberOfMissionsPlayed;
    /// <summary>
    /// Cache refreshed on each GetCurrentActiveGlobalAssaultEventData call from the saved event
    /// name, so it only ever holds the result of the last lookup.
    /// </summary>
    private GlobalAssaultEventData mPVEEventData;
    /// <summary>
    /// Active VIP event chosen by SetCurrentActiveVIPEventData. It is null until that runs or when
    /// no event qualifies, and then the spender lookups return null or an empty list.
    /// </summary>
    private VIPEventData mVIPEventData;

    public System.Action OnWeaponTrialStatusChanged;

    public MissionManager() { }

 
	/// <summary>
	/// The scene is parsed before the mission starts loading from node. The played counter rises
	/// before loading begins, so it counts the call even if StartLoading fails.
	/// </summary>
	public void CreateMission(XmlNode node) {
        mCurrentSceneInfo = new SceneParser();
        mCurrentMission = new Mission1();
        mNumberOfMissionsPlayed++;
        mCurrentSceneInfo.ParseCurrentScene();
        mCurrentMission.StartLoading(node);
	}
	
	/// <summary>
	/// Does nothing when there is no scene info; otherwise clears the parser's data and drops the
	/// reference so CurrentSceneInfo returns null.
	/// </summary>
	public void ClearCurrentSceneInfo() {
        if (mCurrentSceneInfo != null) {
            mCurrentSceneInfo.ClearAllData();
			mCurrentSceneInfo = null;
        }
	}

    /* 
     * Update called in MainPhase (only in Campaign and PVE modes), DailyMission screen, PlanetMap screen (Sp mission screen).
     * Also only if the scene is NOT a custom mission, comparison scene or tutorial scene.
     * */
    public void Update()
    {
        // Skips the whole refresh while global::Scene.Exists() is true or the bundle manager is
        // busy, and also while player data, saved missions or the data tables are not ready.
        if (global::Scene.Exists() || BundleManager.Instance.IsBusy()) { return; }

        if (Main.Instance.PlayerInfo != null && Main.Instance.PlayerInfo.missions != null && Main.Instance.Data.IsFullyLoaded)
        {
            // When the missions screen is open, its tier wins over the story tier, so the tier the
            // player is viewing gets refreshed; tiers above Data.tierMax are never restocked.
            int current_tier = Main.Instance.PlayerInfo.missions.storyTier;
            if (Main.Instance.Nui.screen is MissionsScreen)
            {
                current_tier = MissionsScreen.CurrentTier;
            }
            if (current_tier <= Main.Instance.Data.tierMax)
            {
                CheckAndGenerateGrindAndLTMMissions(current_tier, true);
            }
        }
    }

    //Update the LTM Missions from here, and not from update function since the update function may not get called when either PvE expires, or Campaign.
    public void CheckAndGenerateGrindAndLTMMissions(int currentTier, bool populate) 
    {
        // Three passes for one tier. An empty grind stack is filled at once, a grind timer that
        // has run out is reset and the stack rebuilt, and an empty or expired LTM stack is
        // rebuilt, given a new timer and shown. Each timer-driven restock is followed by
        // SaveImmediate.
        if (Main.Instance.PlayerInfo != null && Main.Instance.PlayerInfo.missions != null) 
        { 
            if (Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(currentTier).Count == 0) { StackGrindMissions(currentTier); }

            // A grind time of zero or less counts as no timer, so the deadline check is skipped. A
            // negative TimeToNextGrindMission means the deadline has passed; for example, ticks of
            // -1 lead to reset, restock and save.
            if (Main.Instance.PlayerInfo.missions.GetGrindMissionTime(currentTier) > 0) {
                if (Main.Instance.PlayerInfo.missions.TimeToNextGrindMission(currentTier).Ticks < 0) {
                    Main.Instance.PlayerInfo.missions.ResetGrindMissionTime(currentTier);
                    // Both branches restock; when the missions screen is open, its grind info is
                    // refreshed as well.
                    if (Main.Instance.Nui.screen is MissionsScreen)
                    {
                        StackGrindMissions(currentTier);
                        (Main.Instance.Nui.screen as MissionsScreen).RefreshGrindInfo();
                    }
                    else
                    {
                        StackGrindMissions(currentTier);
                    }
                    Main.Instance.PlayerInfo.SaveImmediate();
                }   
            }

            // IsLTMTimeExpired picks its tier itself (screen tier or story tier) rather than
            // taking currentTier. So when the two differ, the count test and the expiry test look
            // at different tiers.
            if (Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier).Count == 0 || IsLTMTimeExpired())
            {
                StackLTMMissions(currentTier);

                MissionsScreen screen = Main.Instance.Nui.screen as MissionsScreen;
                if (Main.Instance.Nui.screen is MissionsScreen)
                {
                    // The new LTM timer is set in both branches. Only the screen branch can
                    // repopulate, and only when the screen shows this same tier, the tier is
                    // unlocked and populate is true.
                    Main.Instance.PlayerInfo.missions.SetTimeForNewLTMMissions(currentTier);
                    if (screen != null && MissionsScreen.CurrentTier == currentTier && screen.IsTierLocked(currentTier) == false)
                    {
                        if (populate)
                        {
                            screen.Populate(currentTier, false);

                            // The info panel is refreshed only while it is active in the
                            // hierarchy.
                            if (screen.LTMInfoPanelScript.gameObject.activeInHierarchy)
                            {
                                screen.LTMInfoPanelScript.RefreshLTMInfoPanel();
                            }
                        }
                    }
                }
                else
                {
                    Main.Instance.PlayerInfo.missions.SetTimeForNewLTMMissions(currentTier);
                }

                Main.Instance.PlayerInfo.SaveImmediate();
            }
        }
    }

    /* Checks to see if all Special missions (LTM, Grind) for a given tier are completed. */
    public bool AllSpecialMissionsCompleted(MissionData.MissionClass missionClass)
    {
        // The tier is chosen as in Update: the missions screen tier if that screen is open,
        // otherwise the story tier.
        int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
        if (Main.Instance.Nui.screen is MissionsScreen)
        {
            currentTier = MissionsScreen.CurrentTier;
        }
        List<MissionsSave.Completion> CurrentSpecialMissionListForTier = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier, missionClass);

        // Counts entries of the given class that are completed. An empty list gives 0 == 0, so it
        // counts as all completed; with 3 listed and 2 completed, 2 != 3 returns false.
        int CompletedSpecialMissionCount = 0;
        for (int i = 0; i < CurrentSpecialMissionListForTier.Count; ++i)
        {
            if (CurrentSpecialMissionListForTier[i].data.GetMissionClass() == missionClass && Main.Instance.PlayerInfo.missions.IsMissionCompleted(CurrentSpecialMissionListForTier[i].data.id))
            {
                CompletedSpecialMissionCount++;
            }
        }

        if (CompletedSpecialMissionCount == CurrentSpecialMissionListForTier.Count)
        {
            return true;
        }

        return false;
    }
    
    /* Checks to see all LTMs are completed! */
    public bool AreAllLTMMissionsCompleted()
    {
        // True only when each of the three classes is fully completed; evaluation stops at the
        // first class that is not. Because an empty list counts as done, a tier with no LTMs
        // returns true.
        if (AllSpecialMissionsCompleted(MissionData.MissionClass.Rare) &&
            AllSpecialMissionsCompleted(MissionData.MissionClass.Challenge1) &&
            Singleton<MissionManager>.Instance.AllSpecialMissionsCompleted(MissionData.MissionClass.Challenge2))
        {
            return true;
        }
        return false;
    }


    /* Helper functions: */
    public bool IsMissionLTM(MissionData _data) {
        // Compares the raw missionClass string, case-sensitively, and also accepts a plain "LTM"
        // value; null data returns false.
        if (_data != null && (_data.missionClass == "Rare" || _data.missionClass == "Challenge1" ||
            _data.missionClass == "Challenge2" || _data.missionClass == "LTM")) {
            return true;
        }
        return false;
    }
    public bool IsInvasionMission() {
        // Needs CurrentMissionData set beforehand; a null missionType returns false without
        // checking the class.
        if (CurrentMissionData.missionType != null && CurrentMissionData.GetMissionClass() == MissionData.MissionClass.Invasion) {
            return true;
        }
        return false;
    }
    
    public bool IsLTMTimeExpired() {
        // Expired when the chosen tier's LTM stack is empty or TimeToNextLTMMission is negative,
        // so an empty stack always triggers a restock.
        int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
        if (Main.Instance.Nui.screen is MissionsScreen)
        {
            currentTier = MissionsScreen.CurrentTier;
        } 

        if (Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier).Count == 0)
        {
            return true;
        }

        if (Main.Instance.PlayerInfo.missions.TimeToNextLTMMission(currentTier).Ticks < 0) {
            //We need to stack new LTMs and update their time.
            return true;
        }

        return false;
    }

    #region LTM and Grind stacking functions.
    public void StackGrindMissions(int currentTier) {
        // grind_stack_size caps how many grind missions are stacked; it also counts down inside
        // the loop below.
        int grindSize = Main.Instance.Settings.GetInt("grind_stack_size").Value;         
        
        // Saved completed grind entries for this tier are dropped before the stack is rebuilt.
        Main.Instance.PlayerInfo.missions.RemoveAllSavedCompletedGrindMissions(currentTier);
        
        // gets a list of all the grind missions
        List<MissionData> grindList = Main.Instance.Data.missions.Values
            .Where(m => m.GetMissionClass() == MissionData.MissionClass.Grind && m.tier == currentTier)
            .ToList();

        /* With the current implementation of grind missions being chosen, we should have atleast 3 missions,
         * 1 of type ShortRange, MidRange, and LongRange.
         * */
        HdDebug.Assert(grindList.Count > grindSize, "Too less grind missions available.");
        
        // Add Existing missions to previous grind mission list -- This is to store the completed grind missions, if any.
        Main.Instance.PlayerInfo.missions.ClearPrevSpecialMissionsList(currentTier, MissionData.MissionClass.Grind);
        // The current stack is copied into the previous list before the current list is cleared,
        // so the outgoing missions stay reachable. GetCurrentGrindMissions is queried anew on each
        // pass.
        for (int i = 0; i < Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(currentTier).Count; ++i) {
            Main.Instance.PlayerInfo.missions.AddToPrevSpecialMissionList(Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(currentTier)[i].data);
        }

        Main.Instance.PlayerInfo.missions.ClearSpecialMissionsList(currentTier, MissionData.MissionClass.Grind);
        // Only missions whose missionType is exactly ShortRange, MidRange or LongRange can be
        // picked; grind missions of any other type are never stacked.
        List<MissionData> shortrangeList = new List<MissionData>(grindList.Where(mission => mission.missionType == "ShortRange"));
        List<MissionData> midrangeList = new List<MissionData>(grindList.Where(mission => mission.missionType == "MidRange"));
        List<MissionData> longrangeList = new List<MissionData>(grindList.Where(mission => mission.missionType == "LongRange"));
		// We pick 1 Random from each mission type till we reach grind stack size.
        while (grindList.Count > 0 && (shortrangeList.Count > 0 || midrangeList.Count > 0 || longrangeList.Count > 0) && grindSize > 0) { 
            // Round-robin: each pass takes one random mission from every non-empty pool, in the
            // order short, mid, long, until grindSize reaches zero or all pools are empty. Picks
            // are removed, so none repeats. Example: size 5 with pools of 2/1/3 gives short, mid,
            // long (2 left), then short, long (0 left).
            if (shortrangeList.Count > 0 && grindSize > 0)
            {
                // Random.Range with int bounds excludes the upper bound, so the index already lies
                // in 0..Count-1, and the clamp keeps it there.
                int randomIndex0 = Mathf.Clamp(UnityEngine.Random.Range(0, shortrangeList.Count), 0, shortrangeList.Count - 1);
                Main.Instance.PlayerInfo.missions.AddToSpecialMissionsList(shortrangeList[randomIndex0]);
                // Removing the pick from grindList as well keeps the outer loop's grindList.Count
                // test in step with the pools.
                grindList.Remove(shortrangeList[randomIndex0]);
                shortrangeList.Remove(shortrangeList[randomIndex0]);
                grindSize--;
            }

            if (midrangeList.Count > 0 && grindSize > 0)
            {
                int randomIndex1 = Mathf.Clamp(UnityEngine.Random.Range(0, midrangeList.Count), 0, midrangeList.Count - 1);
                Main.Instance.PlayerInfo.missions.AddToSpecialMissionsList(midrangeList[randomIndex1]);
                grindList.Remove(midrangeList[randomIndex1]);
                midrangeList.Remove(midrangeList[randomIndex1]);
                grindSize--;
            }

            if (longrangeList.Count > 0 && grindSize > 0)
            {
                int randomIndex2 = Mathf.Clamp(UnityEngine.Random.Range(0, longrangeList.Count), 0, longrangeList.Count - 1);
                Main.Instance.PlayerInfo.missions.AddToSpecialMissionsList(longrangeList[randomIndex2]);
                grindList.Remove(longrangeList[randomIndex2]);
                longrangeList.Remove(longrangeList[randomIndex2]);
                grindSize--;
            }
        }

        Main.Instance.PlayerInfo.SaveImmediate();
    }

    public void StackLTMMissions(int currentTier)
    {
        // Three separate caps from settings: rare missions, Challenge1 missions and Challenge2
        // missions.
        int ltmSize = Main.Instance.Settings.GetInt("ltm_stack_size").Value;
        int challenge1Size = Main.Instance.Settings.GetInt("challenge_stack_size1").Value;
        int challenge2Size = Main.Instance.Settings.GetInt("challenge_stack_size2").Value;

        // Saved completed LTM entries for this tier are dropped before restocking.
        Main.Instance.PlayerInfo.missions.RemoveAllSavedCompletedLTMMissions(currentTier);

        List<MissionData> rareList = Main.Instance.Data.missions.Values
            .Where(m => m.GetMissionClass() == MissionData.MissionClass.Rare && m.tier == currentTier)
            .ToList();

        // Each pool holds every mission of its class in this tier.
        List<MissionData> Challenge1List = Main.Instance.Data.missions.Values
            .Where(m => m.GetMissionClass() == MissionData.MissionClass.Challenge1 && m.tier == currentTier)
            .ToList();

        List<MissionData> Challenge2List = Main.Instance.Data.missions.Values
            .Where(m => m.GetMissionClass() == MissionData.MissionClass.Challenge2 && m.tier == currentTier)
            .ToList();

        // Add Existing missions to previous special mission list -- This is to show the previously removed, but unsaved completed missions in the missions screen.
        Main.Instance.PlayerInfo.missions.ClearPrevSpecialMissionsList(currentTier, MissionData.MissionClass.Rare);
        // Order matters: the previous lists are cleared, refilled from the current LTM stack, and
        // only then read back to exclude repeats, all before the current lists are cleared.
        Main.Instance.PlayerInfo.missions.ClearPrevSpecialMissionsList(currentTier, MissionData.MissionClass.Challenge1);
        Main.Instance.PlayerInfo.missions.ClearPrevSpecialMissionsList(currentTier, MissionData.MissionClass.Challenge2);
        for (int i = 0; i < Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier).Count; ++i)
        {
            Main.Instance.PlayerInfo.missions.AddToPrevSpecialMissionList(Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(currentTier)[i].data);
        }
        // Remove the previously stacked challenge missions, so that they are not stacked again.
        List<MissionsSave.Completion> prevSavePreviousLtmList = Main.Instance.PlayerInfo.missions.GetPreviousLTMMissions(currentTier);
        // Challenge missions found in the previous LTM list are removed from their pools, so they
        // are not drawn again in this stack. Rare missions are not filtered and can repeat.
        for (int i = 0; i < prevSavePreviousLtmList.Count; i++ )
        {
            Challenge1List.RemoveAll(m => m.id == prevSavePreviousLtmList[i].id);
            Challenge2List.RemoveAll(m => m.id == prevSavePreviousLtmList[i].id);
        }
          
        Main.Instance.PlayerInfo.missions.ClearSpecialMissionsList(currentTier, MissionData.MissionClass.Rare);
        Main.Instance.PlayerInfo.missions.ClearSpecialMissionsList(currentTier, MissionData.MissionClass.Challenge1);
        Main.Instance.PlayerInfo.missions.ClearSpecialMissionsList(currentTier, MissionData.MissionClass.Challenge2);

        // Each pool is drawn without replacement up to its cap, so a pool smaller than the cap
        // yields fewer. Example: ltm_stack_size 2 with one rare mission stacks one; a cap of 0
        // stacks none.
        for (int i = 0; i < ltmSize && rareList.Count > 0; i++) {
            int random = Mathf.Clamp(UnityEngine.Random.Range(0, rareList.Count), 0, rareList.Count - 1);
            Main.Instance.PlayerInfo.missions.AddToSpecialMissionsList(rareList[random]);
            rareList.RemoveAt(random);
        }

        for (int i = 0; i < challenge1Size && Challenge1List.Count > 0; i++) {
            int random = Mathf.Clamp(UnityEngine.Random.Range(0, Challenge1List.Count), 0, Challenge1List.Count - 1);
            Main.Instance.PlayerInfo.missions.AddToSpecialMissionsList(Challenge1List[random]);
            Challenge1List.RemoveAt(random);
        }

        for (int i = 0; i < challenge2Size && Challenge2List.Count > 0; i++) {
            int random = Mathf.Clamp(UnityEngine.Random.Range(0, Challenge2List.Count), 0, Challenge2List.Count - 1);
            Main.Instance.PlayerInfo.missions.AddToSpecialMissionsList(Challenge2List[random]);
            Challenge2List.RemoveAt(random);
        }

        // A single save after all three pools have been stacked.
        Main.Instance.PlayerInfo.SaveImmediate();
    }
    #endregion

    #region Bookends
    public List<String> GetPendingCutscene()
    {
        // With bookends disabled the result is null, not an empty list, so callers must tell the
        // two apart.
        if (!Main.Instance.Settings.GetBool("bookends_enabled").Value)
        {
            return null;
        }

        List<String> allCutscene = new List<string>();
        // Tiers are walked from 1 up to the story tier, and each tier's missions are grouped by
        // their group value.
        for (int i = 1; i <= Main.Instance.PlayerInfo.missions.storyTier; ++i)
        {
            List<MissionData> missionData = Main.Instance.Data.MissionsOfTier(i).ToList<MissionData>();
            Dictionary<string, List<MissionData>> standaloneMissionsGroups = missionData.GroupBy(m => m.group)
                                                                                        .ToDictionary(g => g.Key, g => g.ToList());
            // Reset per tier: an unfinished story mission ends the scan of the current tier only,
            // and the next tier is still scanned.
            bool foundLastStandAlone = true;

            foreach (string groupId in standaloneMissionsGroups.Keys)
            {
                List<MissionData> standAloneMissions = standaloneMissionsGroups[groupId];

                foreach (MissionData mission in standAloneMissions)
                {
                    // CutsceneSpecial missions add their pre and post bookends whether completed
                    // or not; the ids are split on commas.
                    if (mission.GetMissionClass() == MissionData.MissionClass.CutsceneSpecial)
                    {
                        if (!string.IsNullOrEmpty(mission.preBookend))
                        {
                            allCutscene.AddRange(Util.Split(mission.preBookend, new String[] { "," }));
                        }

                        if (!string.IsNullOrEmpty(mission.postBookend))
                        {
                            allCutscene.AddRange(Util.Split(mission.postBookend, new String[] { "," }));
                        }
                    }

                    // Completed missions add their post bookend. The first uncompleted story
                    // mission stops the scan, so the rest of its group and later groups of that
                    // tier add nothing. A completed CutsceneSpecial mission adds its post ids
                    // twice, so the list can hold duplicates.
                    if (Main.Instance.PlayerInfo.missions.IsMissionCompleted(mission.id))
                    {
                        if (!string.IsNullOrEmpty(mission.postBookend))
                        {
                            allCutscene.AddRange(Util.Split(mission.postBookend, new String[] { "," }));
                        }
                    }
                    else if (mission.IsStory())
                    {
                        foundLastStandAlone = false;
                        break;
                    }
                }

                if (!foundLastStandAlone)
                {
                    break;
                }
            }
        }

        List<String> pendingCutscene = new List<String>();
        // Keeps collection order and drops ids already in GetCutscenesShown; duplicates in
        // allCutscene stay duplicated.
        foreach (String allCutsceneId in allCutscene)
        {
            if (!Main.Instance.PlayerInfo.missions.GetCutscenesShown().Contains(allCutsceneId))
            {
                pendingCutscene.Add(allCutsceneId);
            }
        }

        return pendingCutscene;
    }
    #endregion

    #region vip-event
    public void InitInstalledVIPEventTime()
    {
        // Seeds a missing installed event window, then copies the saved window onto every
        // installed event.
        string installedEventStartTime = Main.Instance.PlayerInfo.missions.InstalledVIPEventStartDate;
        string installedEventEndTime = Main.Instance.PlayerInfo.missions.InstalledVIPEventEndDate;

        if (string.IsNullOrEmpty(installedEventEndTime) || string.IsNullOrEmpty(installedEventStartTime))
        {
            // Uses local DateTime.Now and a one-day window, stored as strings through ToString in
            // the current culture's format. Example: start now gives end now plus 1 day. Nothing
            // is saved here.
            DateTime now = DateTime.Now;
            string currentTime = now.ToString();
            string futureTime = (DateTime.Now + new TimeSpan(1, 0, 0, 0)).ToString();
            Main.Instance.PlayerInfo.missions.InstalledVIPEventStartDate = currentTime;
            Main.Instance.PlayerInfo.missions.InstalledVIPEventEndDate = futureTime;
        }

        foreach (KeyValuePair<String, VIPEventData> pair in Main.Instance.Data.vipEventData)
        {
            if (pair.Value.IsInstalledEvent)
            {
                pair.Value.startDate = Main.Instance.PlayerInfo.missions.InstalledVIPEventStartDate;
                pair.Value.endDate = Main.Instance.PlayerInfo.missions.InstalledVIPEventEndDate;
            }
        }
    }

    public VIPEventData GetCurrentActiveVIPEventData() { return mVIPEventData; }

    public void SetCurrentActiveVIPEventData()
    {
       // Four steps in order: keep the saved event if it is still valid; otherwise try the
       // installed events; otherwise take the first valid event in a valid tier; if none
       // qualifies, clear the cache to null.
       if(CheckIfSavedVIPEventIsValid())
        {
            // TryGetValue writes null when the id is absent, and that falls through to the
            // searches below.
            Main.Instance.Data.vipEventData.TryGetValue(Main.Instance.PlayerInfo.missions.VIPEventId, out mVIPEventData);
            
            if(mVIPEventData != null)
            {
                return;
            }
        }
        foreach (KeyValuePair<String, VIPEventData> pair in Main.Instance.Data.vipEventData)
        {
            if (pair.Value.IsInstalledEvent)
            {
                // On first use the window is seeded from UnReliableUtcNow plus
                // installedVIPEventDurationInDays and saved at once, so later calls reuse the same
                // window. Example: a duration of 3 gives end = start + 3 days.
                string installedEventStartTime = Main.Instance.PlayerInfo.missions.InstalledVIPEventStartDate;
                string installedEventEndTime = Main.Instance.PlayerInfo.missions.InstalledVIPEventEndDate;
                if (string.IsNullOrEmpty(installedEventEndTime) || string.IsNullOrEmpty(installedEventStartTime))
                {
                    DateTime now =  Util.UnReliableUtcNow;
                    string currentTime = now.ToString();
                    int totalDaysInstalledVipIsValid =  Main.Instance.Data.common.installedVIPEventDurationInDays;
                    string futureTime =  (now + new TimeSpan(totalDaysInstalledVipIsValid, 0, 0, 0)).ToString();
                    Main.Instance.PlayerInfo.missions.InstalledVIPEventStartDate = currentTime;
                    Main.Instance.PlayerInfo.missions.InstalledVIPEventEndDate = futureTime;
                    Main.Instance.PlayerInfo.SaveImmediate();
                }

                pair.Value.startDate = Main.Instance.PlayerInfo.missions.InstalledVIPEventStartDate;
                pair.Value.endDate = Main.Instance.PlayerInfo.missions.InstalledVIPEventEndDate;

                if (pair.Value.IsValidEvent())
                {
                    // Switching to a different event id resets hard currency spent and both saved
                    // spender levels, so spend from an earlier event does not count toward this
                    // one. Reselecting the same id keeps them.
                    if(pair.Value.id != Main.Instance.PlayerInfo.missions.VIPEventId)
                    {
                        Main.Instance.PlayerInfo.missions.VIPEventId = pair.Value.id;
                        Main.Instance.PlayerInfo.stats.hardCurrencySpend = 0;
                        Main.Instance.PlayerInfo.stats.savedCurrentTierSpenderLevel = Main.Instance.PlayerInfo.stats.savedPrevTierSpenderLevel = 0;
                    }
                    mVIPEventData = pair.Value;
                    Debug.Log("VIP Event : Installed event Active till : " + installedEventEndTime);
                    return;
                }
            } 
        }

        // When no installed event is valid, the repeating event dates are updated before the
        // validity checks below.
        Main.Instance.CheckAndUpdateVIPDatesForRepetetion();

        foreach (KeyValuePair<String, VIPEventData> pair in Main.Instance.Data.vipEventData)
        {
            if(pair.Value.IsValidEvent() && pair.Value.IsInValidTier())
            {
                if(pair.Value.id != Main.Instance.PlayerInfo.missions.VIPEventId)
                {
                    Main.Instance.PlayerInfo.missions.VIPEventId = pair.Value.id;
                    Main.Instance.PlayerInfo.stats.hardCurrencySpend = 0;
                    Main.Instance.PlayerInfo.stats.savedCurrentTierSpenderLevel = Main.Instance.PlayerInfo.stats.savedPrevTierSpenderLevel = 0;
                }
                mVIPEventData = pair.Value;
                return;
            }
        }

        // With no valid event, the cache is cleared and the spender lookups yield nothing.
        mVIPEventData = null;
    }
   
    public List<string> GetCurrentTierSpenderWeaponIDs()
    {
        // Returns an empty list, never null.
        List<string> weaponIDS = new List<string>(); 
        Dictionary<string, TierSpenderData> spenderData = null;
        if(GetCurrentActiveVIPEventData() != null)
        {
            spenderData = GetCurrentActiveVIPEventData().GetAllRewards();
        }
        if (spenderData != null)
        {
            // The next spender tier is preferred; once spend is past the last threshold that is
            // null and the current tier is used instead. Every reward sharing that rewardID adds
            // its weapon when its reward item exists in rewardTableData.
            TierSpenderData currentSpenderData = GetNextTierSpenderInfo(Main.Instance.PlayerInfo.stats.hardCurrencySpend);
            if (currentSpenderData == null)
            {
                currentSpenderData = GetCurrentTierSpenderInfo(Main.Instance.PlayerInfo.stats.hardCurrencySpend);
            }
            if (currentSpenderData != null)
            {
                foreach (KeyValuePair<string, TierSpenderData> pair in spenderData)
                {
                    if (pair.Value.rewardID == currentSpenderData.rewardID)
                    {
                        string rewardItemID = pair.Value.rewardItemID;
                        RewardTableData rewardData = null;
                        Main.Instance.Data.rewardTableData.TryGetValue(rewardItemID, out rewardData);
                        if (rewardData != null)
                        {
                            weaponIDS.Add(rewardData.weaponID);
                        }
                    }
                }
            }
        }
        return weaponIDS;
    }
    #endregion

    #region PVE-event
    public GlobalAssaultEventData GetCurrentActiveGlobalAssaultEventData()
    {
        // Re-reads the saved event on every call, so it follows changes to PveEventName.
        mPVEEventData = Singleton<MissionManager>.Instance.GetSavedPVEEventData();
        return mPVEEventData;
    }

    public GlobalAssaultEventData GetPVEEventData(string eventName)
    {
        // Null or empty names and unknown keys give null instead of throwing.
        if (string.IsNullOrEmpty(eventName))
        {
            return null;
        }

        if(Main.Instance.Data.globalAssaultEventData.ContainsKey(eventName))
        {
            return Main.Instance.Data.globalAssaultEventData[eventName];
        }

        return null;
    }

    public GlobalAssaultEventData GetSavedPVEEventData()
    {
        // Null when player data is missing, no event is saved, or the saved name is not in the
        // event table.
        if (Main.Instance.PlayerInfo == null || Main.Instance.PlayerInfo.stats == null)
        {
            return null;
        }

        if (string.IsNullOrEmpty(Main.Instance.PlayerInfo.stats.PveEventName))
        {
            return null;
        }

        if (Main.Instance.Data.globalAssaultEventData.ContainsKey(Main.Instance.PlayerInfo.stats.PveEventName))
        {
            return Main.Instance.Data.globalAssaultEventData[Main.Instance.PlayerInfo.stats.PveEventName];
        }

        return null;
    }

    public GlobalAssaultEventData GetAValidPVEEventFromXML()
    {
        foreach (KeyValuePair<String, GlobalAssaultEventData> pair in Main.Instance.Data.globalAssaultEventData)
        {
            // Skips the currently saved event, so any result is a different event from
            // PveEventName; returns null when none qualifies.
            if (pair.Value.IsValidEvent() && pair.Value.IsValidTier() && pair.Value.id != Main.Instance.PlayerInfo.stats.PveEventName)
            {
                return pair.Value;
            }
        }

        return null;
    }

    public List<string> GetCurrentPVEWeaponIDs()
    {
        List<string> weaponIDS = new List<string>();
        Dictionary<string, PVERewardData> rewardData = null;
        // Weapons are collected only while the saved event is valid. Empty weapon ids are skipped,
        // and each id is added once.
        if (GetCurrentActiveGlobalAssaultEventData() != null && CheckIfSavedPVEEventIsValid())
        {
            rewardData = GetCurrentActiveGlobalAssaultEventData().GetLeaderboardPrizes();
            if (rewardData != null)
            {
                foreach (KeyValuePair<string, PVERewardData> pair in rewardData)
                {
                    string rewardItemID = pair.Value.rewardItemID;
                    RewardTableData rewardTableData = null;
                    Main.Instance.Data.rewardTableData.TryGetValue(rewardItemID, out rewardTableData);
                    if (rewardTableData != null)
                    {
                        if (!String.IsNullOrEmpty(rewardTableData.weaponID) && !weaponIDS.Contains(rewardTableData.weaponID))
                        {
                            weaponIDS.Add(rewardTableData.weaponID);
                        }
                    }
                }
            }
        }

        return weaponIDS;
    }

    public void ResetPVESaveData()
    {
        // Resets per-event PVE progress. Nothing is saved here, so the caller must persist
        // PlayerInfo.
        Main.Instance.PlayerInfo.stats.numberOfPVEMissionsPlayed = 0;
        Main.Instance.PlayerInfo.stats.earnedVPLevel = 0;
        Main.Instance.PlayerInfo.stats.earnedVPLevel_Prev = 0;
        Main.Instance.PlayerInfo.stats.victoryPointPerEvent = 0;
        Main.Instance.PlayerInfo.stats.attackRecommendedPrev = 0;
        Main.Instance.PlayerInfo.stats.pveLastMatchWon = false;
        Main.Instance.PlayerInfo.stats.SetGlobalAssaultRank(-1);
        // Reads the saved event back, so GetCurrentActiveGlobalAssaultEventData must return an
        // event at this point; the name is then written again from its id.
        Main.Instance.PlayerInfo.stats.PveEventName = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData().id;
        Main.Instance.PlayerInfo.stats.pveRankQueryState = 1;
        int mWeaponTrialResetTimeInHours = ABTestingParameters.mWeaponTrialResetTimeInHours;
        // The next weapon trial reset is now plus the A/B hour count in ticks. Example: 24 hours
        // adds 24 × 36,000,000,000 = 864,000,000,000 ticks.
        Main.Instance.PlayerInfo.stats.weaponTrialNextResetTime = Util.ReliableUtcNow.Ticks + TimeSpan.FromHours(mWeaponTrialResetTimeInHours).Ticks; //we only update next reset time on match start & PVE Weapon trial complete
        Main.Instance.PlayerInfo.stats.WeaponTrialCompleted = false;
        Main.Instance.PlayerInfo.stats.weaponTrialPopupShown = false;           //Whenever we enter a new event or weapon trail completed, we need to reset the weapon trail save data 
        // This flag is stored in PlayerPrefs, outside PlayerInfo.
        PlayerPrefs.SetInt("HasPlayedPvE", 1);      //when player start playing pve mode, we need to set this flag to true.
    }


    public bool CheckIfSavedVIPEventIsValid()
    {
        // && short-circuits, so the dictionary indexer only runs once the key is known to exist.
        return !string.IsNullOrEmpty(Main.Instance.PlayerInfo.missions.VIPEventId) &&
                Main.Instance.Data.vipEventData.ContainsKey(Main.Instance.PlayerInfo.missions.VIPEventId) &&
                Main.Instance.Data.vipEventData[Main.Instance.PlayerInfo.missions.VIPEventId].IsValidEvent();
    }

    public bool CheckIfSavedPVEEventIsValid()
    {
        return !string.IsNullOrEmpty(Main.Instance.PlayerInfo.stats.PveEventName) &&
                Main.Instance.Data.globalAssaultEventData.ContainsKey(Main.Instance.PlayerInfo.stats.PveEventName) &&
                Main.Instance.Data.globalAssaultEventData[Main.Instance.PlayerInfo.stats.PveEventName].IsValidEvent();
    }

    /// <summary>
    /// Same checks as above, but validity is tested with IsValidEventUnreliableTime.
    /// </summary>
    public bool CheckIfSavedPVEEventIsValidUnreliableTime()
    {
        return !string.IsNullOrEmpty(Main.Instance.PlayerInfo.stats.PveEventName) &&
                Main.Instance.Data.globalAssaultEventData.ContainsKey(Main.Instance.PlayerInfo.stats.PveEventName) &&
                Main.Instance.Data.globalAssaultEventData[Main.Instance.PlayerInfo.stats.PveEventName].IsValidEventUnreliableTime();
    }

    public TierSpenderData GetNextTierSpenderInfo(int spentHC)
    {
        VIPEventData data = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
        if (data == null)
        {
            return null;
        }

        // Rewards are sorted ascending by targetHC and scanned for the bracket [target i, target
        // i+1) that holds spentHC; the upper tier is returned. Example: targets 0, 100, 500 with
        // 150 spent fall in 100–500, giving the 500 tier. Spend below the first target, at or
        // above the last, or fewer than two rewards gives null.
        List<TierSpenderData> spenderInfo = (data.GetAllRewards().Values).ToList();
        spenderInfo.Sort((TierSpenderData a, TierSpenderData b) => { return a.targetHC.CompareTo(b.targetHC); });
        for (int index = 0; index < spenderInfo.Count - 1; index++)
        {
            
            if (spentHC >= spenderInfo[index].targetHC
                && spentHC < spenderInfo[index + 1].targetHC)
            {
                return spenderInfo[index + 1];      //return next tier spender 
            }

        }

        return null;            //player already in last tier spender
    }

    public TierSpenderData GetCurrentTierSpenderInfo(int spentHC)
    {
        VIPEventData data = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
        if (data == null)
        {
            return null;
        }

        List<TierSpenderData> spenderInfo = (data.GetAllRewards().Values).ToList();
        spenderInfo.Sort((TierSpenderData a, TierSpenderData b) => { return a.targetHC.CompareTo(b.targetHC); });
        // Same bracket scan, but it returns the lower tier, plus a final check for spend at or
        // above the highest target. Example: with targets 0, 100, 500, a spend of 150 gives 100
        // and 600 gives 500. Expects at least one reward, since the final check indexes the last
        // one.
        for (int index = 0; index < spenderInfo.Count - 1; index++)
        {
            
            if (spentHC >= spenderInfo[index].targetHC
                && spentHC < spenderInfo[index + 1].targetHC)
            {
                return spenderInfo[index];      //return current tier spender 
            }
        }
        if (spentHC >= spenderInfo[spenderInfo.Count - 1].targetHC)
        {
            return spenderInfo[spenderInfo.Count - 1];
        }
        else
        {
            return null;
        }
    }

    public PVERewardData GetPVERewardInfo(string eventName, double earnedVP)
    {
        GlobalAssaultEventData data = Singleton<MissionManager>.Instance.GetPVEEventData(eventName);
        if (data == null)
        {
            return null;
        }

        // Same bracket logic as the spender lookup, but on victory points as a double. Example:
        // with targets 0, 50, 200, 75 VP gives the 50 reward, 250 VP gives the 200 reward, and
        // anything below 0 gives null.
        List<PVERewardData> spenderInfo = (data.GetRewards().Values).ToList();
        spenderInfo.Sort((PVERewardData a, PVERewardData b) => { return a.targetVP.CompareTo(b.targetVP); });
        for (int index = 0; index < spenderInfo.Count - 1; index++)
        {

            if (earnedVP >= spenderInfo[index].targetVP
                && earnedVP < spenderInfo[index + 1].targetVP)
            {
                return spenderInfo[index];      //return current reward 
            }
        }
        if(earnedVP >= spenderInfo[spenderInfo.Count - 1].targetVP)
        {
            return spenderInfo[spenderInfo.Count - 1];
        }
        else
        {
            return null;
        }
    }

    public PVERewardData GetCurrentPVERewardInfo(double earnedVP)
    {
        GlobalAssaultEventData data = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
        if (data == null)
        {
            return null;
        }
        // Delegates to GetPVERewardInfo with the saved event's id.
        return GetPVERewardInfo(data.id , earnedVP);
    }

    public PVERewardData GetCurrentPVERewardInfoFromLevel(int level)
    {
        GlobalAssaultEventData data = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
        if (data == null)
        {
            return null;
        }
        return GetPVERewardInfoFromLevel(data.id, level);
    }

    public PVERewardData GetPVERewardInfoFromLevel(string eventName, int level)
    {
        // The indexer needs eventName to exist in the table; the null check only covers a stored
        // null value.
        GlobalAssaultEventData data = Main.Instance.Data.globalAssaultEventData[eventName];
        if(data == null)
        {
            return null;
        }
        List<PVERewardData> spenderInfo = (data.GetRewards().Values).ToList();
        spenderInfo.Sort((PVERewardData a, PVERewardData b) => { return a.targetVP.CompareTo(b.targetVP); });
        // level is 1-based over rewards sorted by targetVP, so level 1 is the lowest target; level
        // must lie between 1 and the reward count.
        return spenderInfo[level - 1];
    }
     
	public PVERewardData GetPVERewardInfoFromRank(long rank, string eventname)
    {
        GlobalAssaultEventData data = Main.Instance.Data.globalAssaultEventData[eventname];
        if (data == null)
        {
            return null;
        }
        List<PVERewardData> spenderInfo = (data.GetLeaderboardPrizes().Values).ToList();
        // A negative rank returns the first leaderboard prize in the dictionary's value order,
        // which is not sorted.
        if(rank < 0) { return spenderInfo[0]; }
        rank = rank + 1; //ServerRanking pass a rank value between 0 and N, we need to use rank +1 to adapt it to the rank result which start from 1
        foreach(PVERewardData pvedata in spenderInfo)
        {
            // Bands are inclusive at both ends. Example: server rank 0 becomes rank 1 and matches
            // a band with minRank 1 and maxRank 1; if no band matches, the result is null.
            if(rank >= pvedata.minRank && rank <= pvedata.maxRank)
            {
                return pvedata;
            }
        }
        return null;
    }
    
    // Get the maximum rank in the PVE leaderboard table, the top rank was used the most for season end reward.
    public long GetMaxRankInPVELeaderboardTable(string eventname)
    {
        // Returns the largest maxRank across all bands, or -1 when there are none. Example: bands
        // 1–1, 2–10 and 11–100 give 100.
        GlobalAssaultEventData data = Main.Instance.Data.globalAssaultEventData[eventname];
        if (data == null)
        {
            return -1;
        }
        List<PVERewardData> spenderInfo = (data.GetLeaderboardPrizes().Values).ToList();
        long maxRank = -1;
        foreach (PVERewardData pvedata in spenderInfo)
        {
            if (pvedata.maxRank > maxRank)
            {
                maxRank = pvedata.maxRank;
            }
        }
        return maxRank;
    }
    #endregion

    #region Accessors
    /// <summary>
    /// Read-only from outside; replaced on every CreateMission.
    /// </summary>
    public Mission1 CurrentMission {
        get{ return mCurrentMission; }
    }

    public SceneParser CurrentSceneInfo {
        get {
            return mCurrentSceneInfo;
        }
    }
    
    public MissionData CurrentMissionData {
        get { return mCurrentMissionData;  }
        set { mCurrentMissionData = value; }
    }
    
    /// <summary>
    /// Incremented by CreateMission; the setter lets callers overwrite the count.
    /// </summary>
    public int NumberOfMissionsPlayed {
        get { return mNumberOfMissionsPlayed;  }
        set { mNumberOfMissionsPlayed = value; }
    }

    public bool ShowPvePlacement { get; set; }

    #endregion
}
