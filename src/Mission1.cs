/*
 * Runs one mission from load to exit. StartLoading builds an event manager and mission data from
 * an XML node. Update then ticks events, the session clock and the named countdown timers each
 * frame. The ending paths (SetCompleted, OnCharacterDead, SetMissionFailure, QuitMission) settle
 * an ExitReason and hand it to ExitMission, which records player statistics, notifies listeners,
 * plays voice lines and starts the MissionEndingShow coroutine. That coroutine shows the result
 * popups, gives rewards and ends in GoToRootScreen, which tears the scene down. End-of-mission ads
 * run as a four-step chain in HandleCVA, advanced either directly or by the video-done event
 * subscribed in the constructor.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Xml;
using System;
using Zenmetor.Plugins.ASocial;
using Zenmetor.Plugins.AInAppPurchase;

public class Mission1 {
    #region definitions
    /// <summary>
    /// Assault and Defend share values with Enemy and Player. FightingPos only tells Player (and so
    /// Defend) apart from every other value.
    /// </summary>
    public enum CoverFilter {
        All, Enemy, Player, Ally,
        Assault = Enemy, Defend = Player,
    };

    /// <summary>
    /// IsFailure tests whether the value's name contains "Failure", so a new failing reason must
    /// keep that word in its name or it will be treated as a non-failure.
    /// </summary>
    public enum ExitReason
    {
        Invalid = 0,               //invalid status
        Success,                   //Target success mission action & Reach destination & Clear all enemies
        UserQuit,                  //Quit mission
        FailurePlayerKilled,       //Player killed
        FailureFriendKilled,       //Friend ( generally only player and his squadmate ) killed
        FailureOutOfTime,          //Time is out
        FailureMissionAction,      //Target failed mission action | Mission timer is zero
        Failure_NoInternetPVE,     //Pve was connected to internet and now the connection was lost
    };

    #endregion

    /// <summary>
    /// Cleared back to false by GoToRootScreen when the mission returns to the map.
    /// </summary>
    public bool mHideSecondaryWeapon { get; set; }

    #region APIs
    /// <summary>
    /// The HandleCVA subscription stays live for the whole mission. Case 4 of HandleCVA or
    /// QuitMissionImmediately removes it.
    /// </summary>
    public Mission1() {
        Main.Instance.Nui.hud.ResetKillCounter();
        Main.Instance.Events.onVideoDone += HandleCVA;
    }

    public static bool IsSuccess(ExitReason reason) {
        return reason == ExitReason.Success;
    }
    /// <summary>
    /// Works on the enum name. For example, FailureOutOfTime.ToString() is "FailureOutOfTime" and
    /// matches, and Failure_NoInternetPVE matches too, while Invalid, Success and UserQuit do not.
    /// </summary>
    public static bool IsFailure(ExitReason reason) {
        return reason.ToString().Contains("Failure");
    }
        
    /// <summary>
    /// Order matters here: the event manager is registered before the mission data is built with
    /// it, and it is reset only after that data exists. m_isLTMMisison is computed last, so
    /// onMissionInitiated listeners run before this instance knows whether the mission is LTM.
    /// </summary>
    public void StartLoading(XmlNode node) {
        mEventManager = new HdEventManager();
        GameEvents.Register(mEventManager);
        mMissionData = new MissionDataAndEventInfo(node, mEventManager);
        RestartSessionTimer();

        //Mission data must be loaded before events are reset.
        mEventManager.Reset();
        Main.Instance.Nui.hud.Reset(); //activate HUD

        //Send unfiy analytics mission started event
        GameAnalytics.LogMissionStarted(Singleton<MissionManager>.Instance.CurrentMissionData);

        Main.Instance.Events.onMissionInitiated(mMissionData);
        m_isLTMMisison = IsLTMMission();
    }
    
    /// <summary>
    /// mEventManager is null after GoToRootScreen, and events stop once a success sets
    /// mIsCompleted. After a failure, mIsCompleted stays false, so events keep ticking. The session
    /// clock stops when ExitMission calls StopSessionTimer, but the global countdown timers tick on
    /// regardless.
    /// </summary>
    public void Update(float deltaTime) {

        if (mEventManager != null && !mIsCompleted) {
            mEventManager.Update(deltaTime);
        }

        if (mUpdateSessionTimer) {
            mSessionTime += deltaTime;
            if(Main.Instance.Nui.hud != null)
            Main.Instance.Nui.hud.UpdateSessionTimer();
        }
        UpdateGlobalMissionTimer( deltaTime );
    }

    /// <summary>
    /// ExitMission runs first because it is what sets mIsCompleted, so the early return blocks a
    /// second success. Mission completion, listeners, the success sting and the achievement report
    /// follow.
    /// </summary>
    public void SetCompleted() {

        if (mIsCompleted) {
            return;
        }

        mExitReason = ExitReason.Success;
        ExitMission(mExitReason, false);

        MissionManager.Instance.CurrentMissionData.Complete();
        Main.Instance.Events.onMissionCompleted(mExitReason, mMissionData, MissionDataAndEventInfo.Difficulty.Easy);
        App.Instance.PlayStinger("STING_success", 4f, 0.5f, 0.5f);

        //check for and report possible achievement completion
        CheckAndReportAchievement();

    }

    /// <summary>
    /// Non-human characters get their overlays hidden on death. Only the player's death ends the
    /// mission. _alreadySetPVE makes sure that ending happens once, even though a failure leaves
    /// mIsCompleted false.
    /// </summary>
    public void OnCharacterDead(Character character) {

        if (mIsCompleted) {
            return;
        }

        if (!(character is Human)) { Main.Instance.Visual.HideOverlaysCharacter(character); }

        if (character is Player && !_alreadySetPVE) {
            _alreadySetPVE = true;
            mExitReason = ExitReason.FailurePlayerKilled;
            App.Instance.PlayStinger("STING_failure", 4f, 0.5f, 0.5f);
            Main.Instance.Events.onMissionCompleted(mExitReason, mMissionData, MissionDataAndEventInfo.Difficulty.Easy);
            ExitMission(mExitReason, false);
        }
    }
    /// <summary>
    /// Reports full progress (100) for the first achievement config whose MissionID equals the
    /// current mission id, then stops. The build check picks the Amazon service or
    /// PlayGameServices.
    /// </summary>
    public void CheckAndReportAchievement()
    {
        //current MissionId local 
        string thisMissionID = MissionManager.Instance.CurrentMissionData.id;

        //if MissionId == configData.MissionId, return configdata.achievement id
        foreach (AchievemenConfigData data in Main.Instance.Data.gcachievements.Values)
        {
            if (data.MissionID == thisMissionID)
            {
                if (AJavaTools.Properties.IsBuildAmazon())
                {
                    Amazon.UpdateProgress(data.AchievementID, 100);
                }
                else
                {
                    PlayGameServices.UpdateProgress(data.AchievementID, 100);
                }
                break;
            }
        }
    }


   
    /// <summary>
    /// Shares the _alreadySetPVE guard with OnCharacterDead, so whichever failure comes first wins
    /// and later ones are ignored. Unlike SetCompleted, listeners hear onMissionCompleted before
    /// ExitMission runs.
    /// </summary>
    public void SetMissionFailure(ExitReason reason) {

        if (mIsCompleted || _alreadySetPVE) {
            return;
        }
        _alreadySetPVE = true;
        mExitReason = reason;
        App.Instance.PlayStinger("STING_failure", 4f, 0.5f, 0.5f);
        Main.Instance.Events.onMissionCompleted(mExitReason, mMissionData, MissionDataAndEventInfo.Difficulty.Easy);
        ExitMission(mExitReason, false);
    }

    /// <summary>
    /// Skips ExitMission entirely, so no stats, no ending show and no ad chain run. That is why the
    /// video-done handler is removed here by hand. A PVE event quit still breaks the winning
    /// streak.
    /// </summary>
    public void QuitMissionImmediately() {
        if (Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.PVEEvent)
        {
            Main.Instance.PlayerInfo.stats.pveWinningStreak = 0;
        }
        else if (Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.ArnoldTrial)
        {
            Scene.isArnoldTrial = false;
        }
        Scene.inst.CloseInfoPopup();
        Main.Instance.PlayerInfo.SaveImmediate();
        mExitReason = ExitReason.UserQuit;
        Main.Instance.Events.onMissionCompleted(mExitReason, mMissionData, MissionDataAndEventInfo.Difficulty.Easy);
        Main.Instance.Events.onVideoDone -= HandleCVA;
        GoToRootScreen();
    }

    /// <summary>
    /// Guarded only by mIsCompleted. UserQuit is not a failure for IsFailure, but ExitMission
    /// treats anything except Success as failed for its ending flow and mission result count.
    /// </summary>
    public void QuitMission() {

        if (mIsCompleted) {
            return;
        }

        mExitReason = ExitReason.UserQuit;
        ExitMission(mExitReason, false);
        
        Main.Instance.Events.onMissionCompleted(mExitReason, mMissionData, MissionDataAndEventInfo.Difficulty.Easy);
    }

    /// <summary>
    /// Rebuilds the scene in place for another attempt. It clears characters, pools and cover or
    /// destructible state, re-parses the scene, resets events and the session clock, drops every
    /// global timer and puts both accuracy modifiers back to 1. MissionEndingShow's onRestart
    /// reaches this after saving.
    /// </summary>
    public void Restart() {
        m_currentStage = 1;
        mIsCompleted = false;
        Main.Instance.Nui.hud.Reset();
        Main.Instance.Nui.hud.UnregisterPlayer();
        Scene.ClearAllChar();
        Singleton<CharacterPool>.Instance.DestroyPlayerInstance();
        Singleton<MissionManager>.Instance.CurrentSceneInfo.ResetCoverStatus();
        Singleton<MissionManager>.Instance.CurrentSceneInfo.ResetDestructibleObjects();
        Singleton<MissionManager>.Instance.CurrentSceneInfo.ParseCurrentScene();
        Singleton<ParticlePool>.Instance.ClearPool();
        mIsRestarted = true;
        mEventManager.Reset();
        RestartSessionTimer();
        mMissionTimerList.Clear();
        mEnemyAccuracyModifier = 1f;
        mPlayerAccuracyModifier = 1f;

        //Send unfiy analytics mission started event
        GameAnalytics.LogMissionStarted(Singleton<MissionManager>.Instance.CurrentMissionData);
        Main.Instance.Nui.hud.ResetKillCounter();
    }
    #endregion

    #region Auto Difficulty

    /// <summary>
    /// The auto-difficulty hooks return fixed neutral values: an intensity of 1 and multipliers of
    /// 1.
    /// </summary>
    public int IntensityMod() {
        return 1;
    }

    public float HealthMod() {
        return 1f;
    }

    public float PreShootTimeMod(bool sniperEffect) {
        return 1f;
    }

    /// <summary>
    /// Set by the first player death or SetMissionFailure call, and blocks every later one.
    /// </summary>
    private bool _alreadySetPVE = false;

    /// <summary>
    /// Scales incoming damage by the enemy damage modifier. For example, 20 damage with a modifier
    /// of 1.5 gives 30. GoToRootScreen puts the modifier back to 1.
    /// </summary>
    public float AutoBalance(float damage) {
        return damage * mEnemyDamageModifier;
    }

    /// <summary>
    /// Sums the inside forward vectors of the player covers and normalizes the result. With no
    /// covers the sum is the zero vector, which Unity's normalized leaves at zero.
    /// </summary>
    public Vector3 FightingDir() {

        List<Cover> covers = MissionManager.Instance.CurrentSceneInfo.PlayerCover;

        //01.29.12 - Prevent the mission from starting with blank cover data
        mPrevCovers = !covers.Any() ? mPrevCovers : covers;

        Vector3 dir = Vector3.zero;
        for (int i = 0; i < covers.Count; i++) {
            dir = dir + covers[i].inside.forward;
        }
        return dir.normalized;
    }

    /// <summary>
    /// Averages the inside positions of the chosen covers. For example, covers at (0,0,0) and
    /// (4,0,2) give (2,0,1). mPrevCovers keeps the last non-empty list across both filters, so an
    /// empty current list falls back to whichever list was saved last.
    /// </summary>
    public Vector3 FightingPos(CoverFilter filter) {

        List<Cover> covers;

        switch (filter) {
            case CoverFilter.Player: covers = MissionManager.Instance.CurrentSceneInfo.PlayerCover; break;
            default: covers = MissionManager.Instance.CurrentSceneInfo.EnemyCovers; break;
        }

        //01.29.12 - Prevent the mission from starting with blank cover data
        mPrevCovers = !covers.Any() ? mPrevCovers : covers;
        covers = mPrevCovers ?? covers;

        Vector3 pos = Vector3.zero;
        for (int i = 0; i < covers.Count; i++) {
            pos = pos + covers[i].inside.position;
        }

        // With no covers now and none saved before this returns the zero vector. Every filter
        // except Player uses the enemy covers.
        return covers.Count > 0 ? pos / covers.Count : pos;
    }
    #endregion

    #region Properties

    /// <summary>
    /// One named countdown. It starts running when built, and UpdateGlobalMissionTimer lowers mTime
    /// until it stops at zero.
    /// </summary>
    public class GlobalMissionTimer
    {
        public eTimerName mTimerName;
        public bool mIsRunning;
        public float mTime;

        public GlobalMissionTimer( eTimerName timerName, float time)
        {
            mTime = time;
            mTimerName = timerName;
            mIsRunning = true;
        }
    }

    /// <summary>
    /// Each name may hold at most one timer in mMissionTimerList, which SetTimer asserts.
    /// </summary>
    public enum eTimerName 
    { 
        Hack, 
        Bomb, 
        Timer1, 
        Timer2, 
        Timer3 
    }

    /// <summary>
    /// m_currentStage starts at 1 and returns to 1 on Restart.
    /// </summary>
    public void IncrementStage() {
        m_currentStage++;
    }

    /// <summary>
    /// Asserts that the name is unused before adding. The HUD shows the new time. Restart clears
    /// the list, so the same names can be set again after a restart.
    /// </summary>
    public void SetTimer( eTimerName timerName, float time)
    {
        HdDebug.Assert ( !mMissionTimerList.Exists(x=>x.mTimerName==timerName), String.Format ( " Timer with name {0} already exists, please use another name !!!! " , timerName ) );
        GlobalMissionTimer unitData = new GlobalMissionTimer( timerName, time );
        mMissionTimerList.Add( unitData ); 
        Main.Instance.Nui.hud.ShowMissionObjectiveTimer( time );
    }

    /// <summary>
    /// True as soon as any timer has been set, running or not. ExitMission skips the failure voice
    /// lines for such missions.
    /// </summary>
    public bool IsTimerBasedMission() {
        return mMissionTimerList != null && mMissionTimerList.Count > 0;
    }

    /// <summary>
    /// Requires a timer created earlier with SetTimer under this name. A stopped or expired timer
    /// still returns its last value, which is 0 once it has run out.
    /// </summary>
    public float GetTimerValue(eTimerName timerName)
    {
        GlobalMissionTimer unitData = mMissionTimerList.Find ( x => x.mTimerName == timerName );
        HdDebug.Assert ( unitData != null, String.Format ( " Timer with name {0} not created !!!! " , timerName ) );
        return unitData.mTime;
    }

    /// <summary>
    /// Freezes the timer at its current value. ResetTimer starts it again.
    /// </summary>
    public void StopTimer(eTimerName timerName)
    {
        GlobalMissionTimer unitData = mMissionTimerList.Find ( x => x.mTimerName == timerName );
        HdDebug.Assert ( unitData != null, String.Format ( " Timer with name {0} not created !!!! " , timerName ) );
        unitData.mIsRunning = false;
    }

    /// <summary>
    /// Sets a new time on an existing timer, starts it running again and shows that time on the
    /// HUD.
    /// </summary>
    public void ResetTimer(eTimerName timerName, float time)
    {
        GlobalMissionTimer unitData = mMissionTimerList.Find ( x => x.mTimerName == timerName );
        HdDebug.Assert ( unitData != null, String.Format ( " Timer with name {0} not created", timerName ) );
        unitData.mTime = time;
        unitData.mIsRunning = true;
        Main.Instance.Nui.hud.ShowMissionObjectiveTimer( time );
    }

    public float EnemyAccuracyModifier
    {
        get { return mEnemyAccuracyModifier; }
        set { mEnemyAccuracyModifier = value; }
    }

    public float PlayerAccuracyModifier
    {
        get { return mPlayerAccuracyModifier; }
        set { mPlayerAccuracyModifier = value; }
    }

    public HdEventManager EventManager {
        get { return mEventManager; }
    }

    public MissionDataAndEventInfo Data {
        get { return mMissionData; }
    }

    public bool IsCompleted {
        get { return mIsCompleted; }
    }

    public bool IsRestarted {
        get { return mIsRestarted; }
    }

    public ExitReason CurrentExitReason {
        get { return mExitReason; }
    }

    public PlayerCover PlayerCover {
        get { return mStartCover; }
        set { mStartCover = value; }
    }

    public int CurrentStage {
        get { return m_currentStage; }
    }

    public float SessionTime {
        get { return mSessionTime; }
    }

    public float EnemyDamageModifier {
        get { return mEnemyDamageModifier; }
        set { mEnemyDamageModifier = value; }
    }

    public int AssasinateTargetsKilled {
        get { return m_assasinateTargetsKilled; }
        set { m_assasinateTargetsKilled = value; }
    }
    #endregion

    #region Private functions

    /// <summary>
    /// Only stops accumulation. mSessionTime keeps its value for SessionTime readers.
    /// </summary>
    private void StopSessionTimer() {
        mUpdateSessionTimer = false;
    }

    /// <summary>
    /// Called on StartLoading and Restart, so SessionTime measures the current attempt only.
    /// </summary>
    private void RestartSessionTimer() {
        mSessionTime = 0;
        mUpdateSessionTimer = true;
    }
    
    /// <summary>
    /// Every caller in this class passes immediate as false, so the coroutine branch below runs.
    /// Success sets mIsCompleted, and the session clock stops for every reason.
    /// </summary>
    private void ExitMission(ExitReason exitReason, bool immediate) {
        bool isFailureReason = IsFailure(exitReason);

        MissionData.MissionClass missionClass = Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass();

        // For this trial class, a non-failing exit marked arnoldTrial "yes" shows the trial icon,
        // but only if the player owns neither listed costume. Any other non-failing exit sets the
        // purchase popup flag and hides the icon. Each change is saved at once.
        if (missionClass == MissionData.MissionClass.ArnoldTrial)
        {
            Scene.isArnoldTrial = false; 
            if (!isFailureReason && !string.IsNullOrEmpty(Singleton<MissionManager>.Instance.CurrentMissionData.arnoldTrial) && (Singleton<MissionManager>.Instance.CurrentMissionData.arnoldTrial.ToLower() == "yes")) {

                if (!Main.Instance.PlayerInfo.costumes.HasCostume("Arnold_Level1") &&
                    !Main.Instance.PlayerInfo.costumes.HasCostume("Arnold_Level2"))
                {
                    Main.Instance.PlayerInfo.stats.show_arnoldTrialIcon = true;
                    Main.Instance.PlayerInfo.SaveImmediate();
                }
                
            } 
            else if (!isFailureReason)
            {
                Main.Instance.PlayerInfo.stats.show_arnoldTrialPurcasePopup = true;
                Main.Instance.PlayerInfo.stats.show_arnoldTrialIcon = false;
                Main.Instance.PlayerInfo.SaveImmediate();
            }
        } else if (!isFailureReason && missionClass == MissionData.MissionClass.WeaponTrial) {
            Main.Instance.PlayerInfo.stats.WeaponTrialCompleted = true;
            Main.Instance.PlayerInfo.SaveImmediate();
        }

        // PVE event stats. A win adds 1 to the win streak, the win count, the missions-played
        // count and the victory point multiplier, and sets the losing streak to 1. Each of the
        // five failure reasons zeroes the win streak and the multiplier. UserQuit changes none of
        // these.
        if(Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.PVEEvent)
        {
            if(exitReason == ExitReason.Success)
            {
                Main.Instance.PlayerInfo.stats.pveLastMatchWon = true;
                Main.Instance.PlayerInfo.stats.pveWinningStreak = Main.Instance.PlayerInfo.stats.pveWinningStreak + 1;
                Main.Instance.PlayerInfo.stats.pveLoosingStreak = 1;
                Main.Instance.PlayerInfo.stats.pveWinningCount = Main.Instance.PlayerInfo.stats.pveWinningCount + 1;
                Main.Instance.PlayerInfo.stats.victoryPointMultiplier = Main.Instance.PlayerInfo.stats.victoryPointMultiplier + 1.0F;
                Main.Instance.PlayerInfo.stats.numberOfPVEMissionsPlayed = Main.Instance.PlayerInfo.stats.numberOfPVEMissionsPlayed + 1;
            }

            if(exitReason == ExitReason.FailurePlayerKilled || exitReason == ExitReason.FailureMissionAction || exitReason == ExitReason.FailureFriendKilled || exitReason == ExitReason.FailureOutOfTime || exitReason == ExitReason.Failure_NoInternetPVE)
            {
                Main.Instance.PlayerInfo.stats.pveLastMatchWon = false;
                Main.Instance.PlayerInfo.stats.pveWinningStreak = 0;
                Main.Instance.PlayerInfo.stats.pveLoosingStreak = Main.Instance.PlayerInfo.stats.pveLoosingStreak + 1;
                Main.Instance.PlayerInfo.stats.pveLoosingCount = Main.Instance.PlayerInfo.stats.pveLoosingCount + 1;
                Main.Instance.PlayerInfo.stats.victoryPointMultiplier = 0.0F;
            }
        }

        // Invasion missions keep separate win and loss counts, using the same reason split as PVE.
        if(Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.Invasion)
        {
            if(exitReason == ExitReason.Success)
            {
                Main.Instance.PlayerInfo.stats.invasionWinningCount = Main.Instance.PlayerInfo.stats.invasionWinningCount + 1;
            }

            if(exitReason == ExitReason.FailurePlayerKilled || exitReason == ExitReason.FailureMissionAction || exitReason == ExitReason.FailureFriendKilled || exitReason == ExitReason.FailureOutOfTime || exitReason == ExitReason.Failure_NoInternetPVE)
            {
                Main.Instance.PlayerInfo.stats.invasionLoosingCount = Main.Instance.PlayerInfo.stats.invasionLoosingCount + 1;
            }
        }

        //Remove all possible popup after finishing a mission.
        Scene.inst.CloseInfoPopup();

        //Mission cannot be interrupted by InternetReachability pop-up
        Singleton<InternetReachability>.Instance.Resume();

        if (exitReason == ExitReason.Success) {
            mIsCompleted = true;
        }

        StopSessionTimer();

        // onMissionFinished listeners get the reason, the current mission and Normal difficulty,
        // dispatched through Util.ReversedCall.
        Util.ReversedCall<Action<ExitReason, MissionData, Mission.Difficulty>>(Main.Instance.Events.onMissionFinished,
            (f) => f(exitReason, Singleton<MissionManager>.Instance.CurrentMissionData, Mission.Difficulty.Normal));

        if (Singleton<MissionManager>.Instance.CurrentMissionData.id == "Tutorial01") {
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission1Complete);
        } else if (Singleton<MissionManager>.Instance.CurrentMissionData.id == "Tutorial02") {
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission2Complete);
        }

        if (immediate) {
            Main.Instance.PlayerInfo.SaveImmediate();
            Main.Instance.AppGame.GoToHome();
        } else {
            // Every reason other than Success counts as failed here, so a UserQuit takes the
            // failure branch for voice lines and the ending flow.
            bool failed = !IsSuccess(exitReason);

            // The ending coroutine runs on Main because this class is not a MonoBehaviour. It
            // starts before the voice lines below, which play in the same frame.
            Main.Instance.StartCoroutine(MissionEndingShow(failed));

            if (failed) {
                // Failure voice line choice: an objective naming assassination or protection gets
                // its own line. Otherwise the line depends on whether the player is a robot, which
                // is also the choice when the objective is empty.
                if (!IsTimerBasedMission()) {
                    string cachedObjective = MissionManager.Instance.CurrentMissionData.objectiveType; 
                    if( !String.IsNullOrEmpty( cachedObjective ) )
                    {
                        if( cachedObjective.Contains( "Assasinate" ) )
                        {
                            App.Instance.PlayArnoldVoiceOver ( "Fail_AssasinateMission", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                        }
                        else if ( cachedObjective.Contains ( "Protect" ) )
                        {
                            App.Instance.PlayArnoldVoiceOver ( "Fail_ProtectMission", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                        }
                        else if( Scene.Player.isRobot )
                        {
                            App.Instance.PlayArnoldVoiceOver ( "Fail_Arnold", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                        }
                        else
                        {
                            App.Instance.PlayArnoldVoiceOver ( "Fail_Lopez", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                        }
                    }
                    else if( Scene.Player.isRobot )
                    {
                        App.Instance.PlayArnoldVoiceOver ( "Fail_Arnold", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                    }
                    else
                    {
                        App.Instance.PlayArnoldVoiceOver ( "Fail_Lopez", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                    }
                }
            } else {
                // Marks a squad win when any friend is a GenericFighter. A null or empty friend
                // list leaves it false.
                bool squadWithECcrew = false;
                if ( Scene.Friends != null && Scene.Friends.Count > 0 ) 
                {
                    foreach ( Character character in Scene.Friends ) 
                    {
                        if ( character is GenericFighter )
                        {
                            squadWithECcrew = true;
                            break;
                        }
                    }
                }


                //Play mission complete with potential additional lines
                string cachedObjType = MissionManager.Instance.CurrentMissionData.objectiveType; 
                // Success voice line priority: an assassination objective first. A non-robot
                // player then gets long-range, then squad, then under-50-percent health. A
                // non-robot player above that health with none of these gets no line, while a
                // robot player always gets one.
                if( !String.IsNullOrEmpty( cachedObjType ) && cachedObjType.Contains("Assassinate") )
                {
                    App.Instance.PlayArnoldVoiceOver ( "CompletedAssasinate", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                }
                else if(!Scene.Player.isRobot)
                {
                    if( Singleton<MissionManager>.Instance.CurrentMissionData.missionType.Equals("LongRange") && Scene.Player.inventory.weapon.data.IsLongRange() )
                    {
                        App.Instance.PlayArnoldVoiceOver("CompletedLongRange", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                    }
                    else if( squadWithECcrew )
                    {
                        App.Instance.PlayArnoldVoiceOver ( "MissionCompleteWithSquad", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                    }
                    else if( Scene.Player.HealthPercentage < 50 )
                    {
                        App.Instance.PlayArnoldVoiceOver ( "LopezHealth50", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                    }
                }
                else if(Scene.Player.isRobot)
                {
                    if( Scene.Player.HealthPercentage < 50 )
                    {
                        App.Instance.PlayArnoldVoiceOver ( "ArnoldHealth50", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                    }
                    else
                    {
                        App.Instance.PlayArnoldVoiceOver ( "ArnoldMissionComplete", Scene.Player.transform.position, App.VOPlayMethod.Normal );
                    }
                }
            }
        }

        // Tutorial and LTM missions are not counted. Everything except Success is recorded as a
        // failure, UserQuit included.
        if ( !Tutorial.IsRunning() && !m_isLTMMisison) {
            Main.Instance.PlayerInfo.missions.SetMissionResultCount(
                Singleton<MissionManager>.Instance.CurrentMissionData.id,
                IsSuccess(exitReason) ? MissionEndResult.Success : MissionEndResult.Failure);
        }
    }
    
    #region mission ending

    /// <summary>
    /// The coroutine that plays after ExitMission. It hides the HUD, shows the death screen for a
    /// killed robot player and, on success, frames a win shot. It waits, plays the result popup,
    /// then gives rewards and leaves through GoToRootScreen, possibly behind a final popup's
    /// callback.
    /// </summary>
    private IEnumerator MissionEndingShow(bool failed) {

        Main.Instance.Nui.hud.Show(false, this);

        if (mExitReason == ExitReason.FailurePlayerKilled && Scene.Player.isRobot)
        {
            Main.Instance.Nui.OpenArnoldDeathScreen();
            Zenmetor.SoundManager.ISoundEffect cachedSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("Screen_Shutdown");
            if ( cachedSound != null )
            {
                cachedSound.Play();
                cachedSound.Dispose();
            }
        }


        if (failed) {
            
        } else {
            // Gets the player back into cover before the one-second real-time wait and the win
            // pose.
            if (Scene.Player.IsCoveredOut()) {
                Scene.Player.TryCoverIn();
            }

            //Set up camera to focus on player
            float rTime = TimeControl.realTime;
            while ((TimeControl.realTime - rTime) < 1.0F) {
                yield return new WaitForEndOfFrame();
            }

            Scene.Player.PlayWin(false);

            // The look-at point sits 0.5 to the side opposite the weapon hand and 0.7 up. For
            // example, a right-handed, standing player gets local x -0.5 and ends up 1.2 above the
            // origin once the 0.5 standing lift below is added.
            Vector3 vLookAtPos = Scene.Player.transform.TransformPoint(new Vector3(Scene.Player.IsWeaponInRightHand ? -0.5f : 0.5f, 0, 0)) + (1.2f - 0.5f) * Vector3.up;

            if (Scene.Player.GetCover() == null || !Scene.Player.GetCover().IsSittingIn()) {
                vLookAtPos = vLookAtPos + 0.5F * Vector3.up;
            }

            // The field of view is 22.5 for a normal player and 35 for a robot, and a robot's
            // look-at point is lifted another 0.185.
            float _fov = 10.0F * 2.25F;
            if (Scene.Player.isRobot) {
                vLookAtPos = vLookAtPos + 0.185F * Vector3.up;
                _fov = 10.0F * 3.5F;
            }

            // The camera keeps its current horizontal place and is raised to 0.05 above the
            // look-at height.
            Vector3 vLocalPos = Scene.Camera.transform.position;
            vLocalPos.y = vLookAtPos.y + 0.05f;

            

            CharacterCameraFreeLookAt.Run(Scene.Player, vLocalPos, vLookAtPos, _fov);
        }

        //Delay a couple seconds to show mission ended and look at player
        //Try not to change this, target snap will have fudged due to time scaling
        float delay = 2.0F;
        // A killed robot player gets 3.5 seconds so the death screen can play before the result
        // popup.
        if (Scene.Player.isRobot && mExitReason == ExitReason.FailurePlayerKilled) {
            delay = 3.5F;
        }
        float realTime = TimeControl.realTime;
        while ((TimeControl.realTime - realTime) < delay) {
            yield return new WaitForEndOfFrame();
        }

        MissionResultPopup resultPopup = MissionResultPopup.Open();
        resultPopup.Init(failed);
        // Polls each frame until the popup's animation ends, then closes it before the final step.
        while (resultPopup.IsAnimationPlaying()) {
            yield return new WaitForEndOfFrame();
        }
        resultPopup.Close();

        // On failure the death screen is closed only if the scene still exists. Every failing path
        // runs the same teardown sequence: rewards, particle clear, cutscene unpause, ads, root
        // screen. For the no-internet case it waits until the error popup's button is pressed.
        if (failed) {
            //Arnold Succes pose demise
            if( mExitReason == ExitReason.FailurePlayerKilled && Scene.Exists() && Scene.Player.isRobot )
            {
                Main.Instance.Nui.CloseArnoldDeathScreen();
            }

            //No internet during pve
            if (mExitReason == ExitReason.Failure_NoInternetPVE)
            {
                // Held in a static field, and the button callback clears it once the popup closes.
                _pveErrorPopup = PVEEventsError.Open();
                _pveErrorPopup.mButton.onClick = () => { 

                    _pveErrorPopup.Close();
                    _pveErrorPopup = null;
                    Main.Instance.AppGame.lastMissionReward.GiveRewards();
                    Singleton<ParticlePool>.Instance.ClearPool();
                    TimeControl.Pause(false, TimeControl.PauseTypes.CutScene);
                    HandleMissionEndAds(failed);
                    GoToRootScreen();

                };
            }
            else
            {
                Main.Instance.AppGame.lastMissionReward.GiveRewards();
                Singleton<ParticlePool>.Instance.ClearPool();
                TimeControl.Pause(false, TimeControl.PauseTypes.CutScene);
                HandleMissionEndAds(failed);
                GoToRootScreen();
            }
        } else {
            // On success, PVE events wait for the event popup's continue. Other classes, except
            // ArnoldTrial, wait on a final popup that can close or restart. ArnoldTrial missions
            // go straight to the teardown.
            if ( Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.PVEEvent )
            {
                EventMissionFinalPopUp finalPopup = EventMissionFinalPopUp.Open();
                // Here GoToRootScreen runs before HandleMissionEndAds, the reverse of the other
                // paths, and the player data is saved again at the end.
                finalPopup.onContinue = () => { 
                    Main.Instance.AppGame.lastMissionReward.GiveRewards();
                    Singleton<ParticlePool>.Instance.ClearPool();
                    TimeControl.Pause(false, TimeControl.PauseTypes.CutScene);
                    GoToRootScreen();
                    HandleMissionEndAds(failed);
                    Main.Instance.PlayerInfo.SaveImmediate();
                };
            }
            else if ( Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() != MissionData.MissionClass.ArnoldTrial ) { 
                MissionFinalPopup finalPopup = MissionFinalPopup.Open();
                finalPopup.Init(failed);
                finalPopup.onClose = () => { 
                    Main.Instance.AppGame.lastMissionReward.GiveRewards();
                    Singleton<ParticlePool>.Instance.ClearPool();
                    TimeControl.Pause(false, TimeControl.PauseTypes.CutScene);
                    GoToRootScreen();
                    HandleMissionEndAds(failed);
                };
                // Restart runs without rewards or the root screen, so the same mission replays.
                finalPopup.onRestart = () => { 
                    Main.Instance.PlayerInfo.SaveImmediate();
                    Restart();
                };
            } else {
                Main.Instance.AppGame.lastMissionReward.GiveRewards();
                Singleton<ParticlePool>.Instance.ClearPool();
                TimeControl.Pause(false, TimeControl.PauseTypes.CutScene);
                HandleMissionEndAds(failed);
                GoToRootScreen();
            }
        }
        // Logged when the coroutine reaches its end. On popup paths this runs before the popup's
        // callback fires.
        GameAnalytics.LogMissionExit(Singleton<MissionManager>.Instance.CurrentMissionData, mExitReason);
        yield return null;
    }

    /// <summary>
    /// A pending PVE placement is shown once and its flag cleared. Otherwise the placement name
    /// depends on the result. The CVA counter is then reset to 0 so HandleCVA starts its chain from
    /// step 1.
    /// </summary>
    private void HandleMissionEndAds(bool failed)
    {
        if (Singleton<MissionManager>.Instance.ShowPvePlacement)
        {
            Singleton<PluginManager>.Instance.PlayHaven.ShowPlacement("PvE", true);
            Singleton<MissionManager>.Instance.ShowPvePlacement = false;
        }
        else
        {
            string placementName = "mission_" + (failed ? "fail" : "success");
            Singleton<PluginManager>.Instance.PlayHaven.ShowPlacement(placementName, true);
        }

        m_CVACounter = 0;
        HandleCVA();
    }

    /// <summary>
    /// Returns the game to the home flow. It restores the modifier defaults, hides the shadow
    /// light, clears characters, pools and scene info, resets and hides the HUD, and drops the
    /// event manager so Update stops ticking it. It then either restarts the tutorial for a
    /// resetting profile or loads the start scene on the map view.
    /// </summary>
    private void GoToRootScreen() {
        Singleton<InternetReachability>.Instance.Resume();

        Hive.ClearOverrideTargetPercentages();
        mEnemyDamageModifier = 1f;
        mHideSecondaryWeapon = false;
        mEnemyAccuracyModifier = 1f;
        mPlayerAccuracyModifier = 1f;

        Main.Instance.PlayerInfo.SaveImmediate();
        ShadowLight shadowLight = GameObject.FindObjectOfType<ShadowLight>();
        if (shadowLight != null) {
            //since we put this on scene anyway we should not dynamically create it before run any mission again
            shadowLight.enabled = false;
        }

        Scene.ClearAllChar();
        Singleton<CharacterPool>.Instance.ResetAll();
        Singleton<MissionManager>.Instance.CurrentSceneInfo.ClearAllData(); //IMPORTANT!!!, copy the current covered status back to original scene info only available when we exit the mission
        Singleton<ParticlePool>.Instance.ClearPool();
        // The player is gone already, so the HUD lets it go before its buttons are reset.
        Main.Instance.Nui.hud.UnregisterPlayer();
        Main.Instance.Nui.hud.Reset();

        Main.Instance.Nui.hud.Show(false, this);

        //Clean up event stuff
        mEventManager = null;

        if (Singleton<MissionManager>.Instance.CurrentMissionData.id == "Tutorial01") {
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.LoadingScreen3);
        } else if (Singleton<MissionManager>.Instance.CurrentMissionData.id == "Tutorial02") {
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.LoadingScreen5);
        }

        // A profile reset clears the current mission, reruns first-start setup and boots into the
        // first tutorial mission instead of the map.
        if (Main.Instance.PlayerInfo.resetting) 
        {
            Main.Instance.PlayerInfo.resetting = false;
            Main.Instance.AppGame.SetCurrentMission((MissionData)null, Mission.Difficulty.Easy);
            Main.Instance.PlayerInfo.FirstStart();
            Main.Instance.PlayerInfo.CheckSavePersistence();
            Bootup_Root.GotToMainGame("Tutorial01");
        }
        else
        {
            Main.Instance.LoadScene(Bootup_Root.StartScene);
            Main.Instance.View = Home.Views.Map;

            if ( !Tutorial.IsRunning() ) {
                ++Singleton<MissionManager>.Instance.NumberOfMissionsPlayed;
            }

            if (Main.Instance.AppGame != null && Main.Instance.AppGame.lastMissionReward != null)
            {
                Main.Instance.AppGame.lastMissionReward.ShowWeaponPartRewardPopup();
            }

            // After a success on one of the listed mission ids, the rate prompt may appear.
            // PromptRateMe decides whether it actually does.
            if(mExitReason == ExitReason.Success)
            { 
                if (MissionManager.Instance.CurrentMissionData.id == "T1_Sew01_Med05_Normal_02"  ||
                    MissionManager.Instance.CurrentMissionData.id == "T2_Sew02_Med_01" ||
                    MissionManager.Instance.CurrentMissionData.id == "T3_Sub01_Long04" ||
                    MissionManager.Instance.CurrentMissionData.id == "T4_CM_Med02"     ||
                    MissionManager.Instance.CurrentMissionData.id == "T5_CS05_Med03")
                {
                    PromptRateMe();
                }
            }
        }
    }
        
    /// <summary>
    /// Checks whether the current mission id appears among the LTM missions for the player's story
    /// tier. StartLoading evaluates it once, so later changes to that list do not affect this
    /// mission.
    /// </summary>
    private static bool IsLTMMission()
    {
        var currentLTMMissions = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions( Main.Instance.PlayerInfo.missions.storyTier );
        if( currentLTMMissions.Exists(x=>x.id == Singleton<MissionManager>.Instance.CurrentMissionData.id ) )
        {
            return true;
        }
        return false;
    } 
    #endregion

    /// <summary>
    /// Handles the show of ads that have to take place at the end of the mission
    /// </summary>
    void HandleCVA()
    {
        // Each call advances m_CVACounter one step. When a step shows no ad, the method calls
        // itself for the next step. When an ad is shown, it stops and the video-done event calls
        // it again later. For example, a non-LTM mission with no energy ad pending runs steps 1 to
        // 4 in one pass and shows the MissionEnd ad.
        bool bItsAdShown = false; 
        this.m_CVACounter++;

        // The mission is cached on the first step so step 4 reports the mission that just ended,
        // even if GoToRootScreen has already run.
        if (this.m_CVACounter == 1)
        {
            this.mCachedMissionData = Singleton<MissionManager>.Instance.CurrentMissionData;
        }

        switch (m_CVACounter)
        {
            //if All LTM tasks are Completed
            case 1:
                if (m_isLTMMisison && Singleton<MissionManager>.Instance.AreAllLTMMissionsCompleted()) {
                    bItsAdShown = CVAManager.TryShowCVA( CVAPlacementType.LTMEnd1 , ExitReason.Invalid, null);
                }
                break;

            //if the mission is an ltm mission show cva
            case 2:
                if (m_isLTMMisison)
                {
                    bItsAdShown = CVAManager.TryShowCVA( CVAPlacementType.LTMEnd2, ExitReason.Invalid, null );
                }
                break;
            //showing energy cva
            case 3:
                if (Main.Instance.TryShowEnergyCVA)
                {
                    Main.Instance.TryShowEnergyCVA = false;
                    bItsAdShown = CVAManager.TryShowCVA( CVAPlacementType.Energy, ExitReason.Invalid, null );
                }
                break;
            //Mission End show
            case 4:
                // This step's result is not checked, but the counter has reached 4, so the chain
                // ends here either way, and the event subscription is removed.
                if (!m_isLTMMisison)
                {
                    CVAManager.TryShowCVA(CVAPlacementType.MissionEnd, mExitReason, mCachedMissionData);
                }
                Main.Instance.Events.onVideoDone -= HandleCVA;
                break;
        }

        //if the ad wasnt shown try again
        if (!bItsAdShown && this.m_CVACounter < 4)
        {
            HandleCVA();
        }

    }

    /// <summary>
    /// Only running timers count down. Clamps at zero and stops. For example, 0.5 left with a 0.7
    /// step becomes 0 and stopped rather than -0.2.
    /// </summary>
    private void UpdateGlobalMissionTimer( float deltaTime )
    {
        for ( int i = 0; i < mMissionTimerList.Count; ++i ) 
        {
            var unitData = mMissionTimerList[i];
            if ( unitData.mIsRunning )
            {
                unitData.mTime -= deltaTime;
                if ( unitData.mTime < 0 )
                {
                    unitData.mTime = 0;
                    unitData.mIsRunning = false;
                }
            }
        }
    }

    /// <summary>
    /// Never shown after an acceptance. The first prompt shows whenever none has been shown yet.
    /// The second needs at least 5 completed Story missions. After two prompts it never shows
    /// again. Each prompt is counted and saved.
    /// </summary>
    void PromptRateMe()
    {
        if( Main.Exists )
        {
            GlobalStatistics g = Main.Instance.PlayerInfo.statistics.globalStatistics;
            if( g.numRateMeAcceptances > 0)
                return;
            
            int missionsCompleted = 0;
            g.missionsCompletedByClass.TryGetValue("Story", out missionsCompleted);
            if( (missionsCompleted >= 2 && g.numRateMePrompts == 0) ||
                (missionsCompleted >= 5 && g.numRateMePrompts == 1) ||
                (g.numRateMePrompts == 0))
            {
                InfoPopup.Open().Init( Singleton<HdLocalizationManager>.Instance.Localize( "loc_rate_me_title" ),
                                Singleton<HdLocalizationManager>.Instance.Localize( "loc_rate_me_message" ),
                                Singleton<HdLocalizationManager>.Instance.Localize( "loc_rate_me_ok" ),
                                Singleton<HdLocalizationManager>.Instance.Localize( "loc_rate_me_later" ),
                                UIMainButton.Style.green, UIMainButton.Style.brown, Tutorial.Speakers.Lopez,
                                OnRateMeAcceted, () => {});
                g.numRateMePrompts++;
                Main.Instance.PlayerInfo.Save();
            }
        }
    }

    /// <summary>
    /// Counts the acceptance before opening the store page, so PromptRateMe never asks again.
    /// </summary>
    void OnRateMeAcceted()
    {
        Main.Instance.PlayerInfo.statistics.globalStatistics.numRateMeAcceptances++;
        Main.Instance.PlayerInfo.Save();
        Marketplace.LaunchRateTheGame();
    }

    #endregion

    #region Private members

    private HdEventManager mEventManager;
    private MissionDataAndEventInfo mMissionData;
    /// <summary>
    /// Set only by a successful exit. Failures and UserQuit leave it false.
    /// </summary>
    private bool mIsCompleted = false;
    private bool mIsRestarted = false;
    private ExitReason mExitReason = ExitReason.Invalid;
    /// <summary>
    /// The last non-empty cover list seen by FightingDir or FightingPos. It stays null until a
    /// non-empty list appears.
    /// </summary>
    private List<Cover> mPrevCovers;
    private PlayerCover mStartCover;
    private int m_currentStage = 1;
    private int m_assasinateTargetsKilled = 0;
    /// <summary>
    /// The current step of the HandleCVA chain, from 0 before the chain starts to 4 at its end.
    /// </summary>
    private int m_CVACounter = 0;
    private float mSessionTime = 0f;
    private float mEnemyDamageModifier = 1f;
    private float mEnemyAccuracyModifier = 1f;
    /// <summary>
    /// Like the enemy modifier, this starts at 1, and Restart and GoToRootScreen set it back to 1.
    /// </summary>
    private float mPlayerAccuracyModifier = 1f;
    private bool mUpdateSessionTimer = false;
    /// <summary>
    /// Static, so it is shared across Mission1 instances. It is cleared when the no-internet popup
    /// is dismissed.
    /// </summary>
    private static PVEEventsError _pveErrorPopup = null;
    /// <summary>
    /// Set in StartLoading from IsLTMMission. It decides the LTM ad steps and skips the mission
    /// result count.
    /// </summary>
    private bool m_isLTMMisison = false;
    private List<GlobalMissionTimer> mMissionTimerList = new List<GlobalMissionTimer>();

    //Used by the CVA system so we dont depend on the current mission but the mission that was playing when finished
    private MissionData mCachedMissionData = null;
    #endregion
}
