/*
 * Tracks the state of the current and last mission and moves the player between the home scene and
 * game levels. The three TryGoTo entry points share one pattern. A _runningGameLevel guard blocks
 * re-entry. Energy or fury is checked and spent, and player data is saved. Touch input is disabled
 * while pre-mission cutscenes play, and a continuation then opens the event screen or the level
 * and restores input. Init must be called with the Events hub so that OnMissionFinished records
 * the result and reward of each mission.
 */
using UnityEngine;
using System;

public class AppGame
{
    public bool playerWasInGame;
    public bool missionFailPopupWasShown;
    public bool missionEndCVAChecked;
    public bool missionStartCVAShown;
    public bool playHavenMissionEnd;
    public MissionData lastMission { get; private set; }

    public MissionDataAndEventInfo currentMission { get; private set; }
    public Mission.Difficulty lastDifficulty { get; private set; }
    public MissionReward lastMissionReward { get; set; }
    public Mission1.ExitReason lastMissionResult { get; private set; }
    public DateTime lastMissionStartTime { get; private set; }
    public bool isGameScene { get; set; }
    public int countMissionsPLayed { get; private set; }

    public AppGame()
    {
        this.isGameScene = false;
        this.lastDifficulty = Mission.Difficulty.Normal;
        this.countMissionsPLayed = 0;
    }

    public void Init( Events events )
    {
        // Subscribes once per call. Calling Init twice would record each mission finish twice.
        events.onMissionFinished += this.OnMissionFinished;
    }

    /// <summary>
    /// Set once a launch passes its cost check. It is cleared only inside the cutscene
    /// continuation, so further launch taps are ignored until then.
    /// </summary>
    private bool _runningGameLevel;

    public void TryGoToGameLevel( MissionData mission, Mission.Difficulty difficulty )
    {
        if ( _runningGameLevel )
        {
            return;
        }

        // Weapon trials skip the energy check. Example: energy 5 with cost 6 opens the popup.
        // Energy 10 with cost 6 proceeds and leaves 4.
        if ( Main.Instance.PlayerInfo.stats.energy < mission.energy && mission.GetMissionClass() != MissionData.MissionClass.WeaponTrial )
        {
            NotEnoughEnergyPopup.Open();
        }
        else
        {
            _runningGameLevel = true;
            Main.Instance.Nui.uiCamera.useTouch = false;
            
            // No energy is spent for weapon trials or while Scene.isArnoldTrial is set. The energy
            // CVA flag below depends only on the mission's cost being above zero.
            if ( mission.GetMissionClass() != MissionData.MissionClass.WeaponTrial && !Scene.isArnoldTrial )
            {
                Main.Instance.PlayerInfo.stats.energy -= mission.energy;
            }

            if( mission.energy > 0 )
            {
                Main.Instance.TryShowEnergyCVA = true;
            }

            // Saves before the cutscenes, so the energy spent is stored before the level loads.
            Main.Instance.PlayerInfo.Save();
            
            Action cutsceneContinuationHandler = () =>
            {
                if ( mission.IsEvent() )
                {
                    Main.Instance.Nui.OpenEventScreen( mission, true );
                }
                else
                {
                    Main.Instance.AppGame.GoToGameLevel( mission, true, difficulty );
                }
                
                _runningGameLevel = false;
                Main.Instance.Nui.uiCamera.useTouch = true;
            };
            
            Main.Instance.Nui.CheckCutScenesAndOpen( mission.preBookend,  cutsceneContinuationHandler );
        }
    }
    
    public void TryGoToInvasionLevel( MissionData mission, Mission.Difficulty difficulty )
    {
        if ( _runningGameLevel )
        {
            return;
        }

        // The cost comes from the "fury_per_pve" setting. The popup opens when the stored fury is
        // below that amount.
        float requireEnergy = Main.Instance.Settings.GetFloat( "fury_per_pve" ).Value;
        if ( Main.Instance.PlayerInfo.stats.furyEnergy < requireEnergy )
        {
            NotEnoughFuryEnergyPopup.Open();
        }
        else
        {
            _runningGameLevel = true;
            Main.Instance.Nui.uiCamera.useTouch = false;
            
            Main.Instance.PlayerInfo.stats.furyEnergy -= requireEnergy;
            Main.Instance.PlayerInfo.Save();
            
            Action cutsceneContinuationHandler = () =>
            {
                if ( mission.IsEvent() )
                {
                    Main.Instance.Nui.OpenEventScreen( mission, true );
                }
                else
                {
                    Main.Instance.AppGame.GoToGameLevel( mission, true, difficulty );
                }
                
                _runningGameLevel = false;
                Main.Instance.Nui.uiCamera.useTouch = true;
            };
            
            Main.Instance.Nui.CheckCutScenesAndOpen( mission.preBookend,  cutsceneContinuationHandler );
        }
    }
    
    public void TryGoToGameLevelForPVE( MissionData mission, Mission.Difficulty difficulty )
    {
        if ( _runningGameLevel )
        {
            return;
        }

        float requireEnergy = Main.Instance.Settings.GetFloat( "fury_per_pve" ).Value;
        if ( Main.Instance.PlayerInfo.stats.furyEnergy < requireEnergy )
        {
            NotEnoughFuryEnergyPopup.Open();
        }
        else
        {
            // background windows should handle making sure next assault mission is populated
            GlobalAssaultScreen globalAssaultScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<GlobalAssaultScreen>();
            // Only an active assault screen is flagged to refill its mission list. If none is
            // open, this step is skipped.
            if ( globalAssaultScreen != null )
            {
                globalAssaultScreen.CanPopulateNewMissions = true;
            }
            
            _runningGameLevel = true;
            Main.Instance.Nui.uiCamera.useTouch = false;
            
            Main.Instance.PlayerInfo.stats.furyEnergy -= requireEnergy;
            Main.Instance.PlayerInfo.Save();
            
            Action cutsceneContinuationHandler = () =>
            {
                if ( mission.IsEvent() )
                {
                    Main.Instance.Nui.OpenEventScreen( mission, true );
                }
                else
                {
                    Main.Instance.AppGame.GoToGameLevel( mission, true, difficulty );
                }
                
                _runningGameLevel = false;
                Main.Instance.Nui.uiCamera.useTouch = true;
            };
            
            Main.Instance.Nui.CheckCutScenesAndOpen( mission.preBookend,  cutsceneContinuationHandler );
        }
    }

    public void GoToGameLevel( MissionData mission )
    {
        this.GoToGameLevel( mission, true, Mission.Difficulty.Normal );
    }

    /// <summary>
    /// Resets the flags for the new mission, records it as lastMission, and counts it. It then
    /// pauses cache downloads and fires onMissionStarted before the scene loads. The event carries
    /// MissionManager's current data, not the mission argument. The withFade argument is not read.
    /// </summary>
    public void GoToGameLevel( MissionData mission, bool withFade, Mission.Difficulty difficulty )
    {
        this.isGameScene = true;
        this.playerWasInGame = true;
        this.playHavenMissionEnd = true;
        this.missionFailPopupWasShown = false;
        this.missionEndCVAChecked = false;
        this.missionStartCVAShown = false;

        this.SetCurrentMission( mission, difficulty );
        ++this.countMissionsPLayed;
        
        CacheManager kgCache = CacheManager.Instance;
        kgCache.PauseDownload();
        
        Main.Instance.Events.onMissionStarted( Singleton<MissionManager>.Instance.CurrentMissionData );
       
        // In hush-hush, its important to do this BEFORE loading the scene. It is debatable whether it is later too.
        Main.Instance.Nui.OpenHudScreen();

        Main.Instance.LoadScene( mission.scene_name );

        Main.Instance.PlayerInfo.resetting = false;

        // Only the two tutorial missions log analytics steps here, matched by their exact id
        // strings.
        if ( mission.id == "Tutorial01" )
        {
            GameAnalytics.LogTutorialStepCompleted( Tutorial.Step.LoadingScreen2 );            
        }
        else if ( mission.id == "Tutorial02" )
        {
            GameAnalytics.LogTutorialStepCompleted( Tutorial.Step.LoadingScreen4 );
        }
    }
    
    public void GoToGameLevel( MissionDataAndEventInfo mission )
    {
        this.GoToGameLevel( mission, true, Mission.Difficulty.Normal );
    }

    /// <summary>
    /// Records the event mission as currentMission and resets the flags, but loads no scene and
    /// leaves playHavenMissionEnd unchanged.
    /// </summary>
    public void GoToGameLevel( MissionDataAndEventInfo mission, bool withFade, Mission.Difficulty difficulty )
    {
        this.isGameScene = true;
        this.playerWasInGame = true;
        this.missionFailPopupWasShown = false;
        this.missionEndCVAChecked = false;
        this.missionStartCVAShown = false;

        this.SetCurrentMission( mission, difficulty );
        ++this.countMissionsPLayed;
    }

    public void GoToHome()
    {
        this.GoToHome( true );
    }

    /// <summary>
    /// Clears the mission scene info and saves player data before loading the start scene.
    /// </summary>
    public void GoToHome( bool withFade )
    {
        this.isGameScene = false;
        
        Singleton<MissionManager>.Instance.ClearCurrentSceneInfo();
        
        Main.Instance.PlayerInfo.Save();
        Main.Instance.LoadScene( Bootup_Root.StartScene );
    }

    public void SetCurrentMission( MissionDataAndEventInfo mission, Mission.Difficulty difficulty )
    {
        this.currentMission = mission;
        this.lastDifficulty = difficulty;
        this.lastMissionReward = null;
        // Server-backed UTC is used only when available. Otherwise DateTime.MinValue marks the
        // start time as unknown.
        this.lastMissionStartTime = Util.IsServerTimeAvailable() ? Util.ReliableUtcNow : DateTime.MinValue;
    }
 
    /// <summary>
    /// Same as the event overload, except the mission is stored in lastMission instead of
    /// currentMission.
    /// </summary>
    public void SetCurrentMission( MissionData mission, Mission.Difficulty difficulty )
    {
        this.lastMission = mission;
        this.lastDifficulty = difficulty;
        this.lastMissionReward = null;
        this.lastMissionStartTime = Util.IsServerTimeAvailable() ? Util.ReliableUtcNow : DateTime.MinValue;
    }
    
    public void OnMissionFinished( Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty )
    {
        if ( Mission.IsSuccess( reason ) || Mission.IsFailure( reason ) )
        {
            // A reward is built only for success or failure exits. It uses the mission and
            // difficulty passed in.
            this.lastMissionReward = new MissionReward( reason, mission, difficulty );
        }
        else
        {
            this.lastMissionReward = null;
        }

        // The exit reason is recorded for every exit, including those that clear the reward.
        this.lastMissionResult = reason;
    }
}
