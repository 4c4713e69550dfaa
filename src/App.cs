/*
 * Holds the app-wide state that outlives scene loads in a lazily created singleton component. It
 * reacts to the app being paused and resumed by clearing notifications, logging analytics
 * sessions, saving player data and showing a pause popup. It also routes ad and offer requests
 * after a connectivity check, and sequences background music and stingers through a queue that
 * Update advances. Voice-over lines are throttled by a shared countdown timer, with at most one
 * line waiting to play. Other systems reach it through App.Instance; most handlers work only once
 * Main exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor;
using Zenmetor.Plugins.AAds;
using Zenmetor.SoundManager;

public class App : MonoBehaviour
{
    #region Singleton Pattern

    /// <summary>
    /// Single live instance. OnDestroy clears it, so the next Instance read builds a fresh one.
    /// </summary>
    private static App _instance;

    public static bool Exists()
    {
        return _instance != null;
    }

    public static App Instance
    {
        get
        {
            // Lazy creation: the first read makes a GameObject named "App" with this component,
            // and DontDestroyOnLoad keeps it across scene loads. Exists() can be checked first to
            // avoid creating it as a side effect.
            if (_instance == null)
            {
                var go = new GameObject( "App" );
                _instance = go.AddComponent<App>();
                DontDestroyOnLoad( go );
            }

            return _instance;

        }
    }
    
    #endregion


    public void Create()
    {
 
    }

    private bool _suspended;
    /// <summary>
    /// Throttles voice-over. While it runs, Normal requests are dropped and PlayNextIfBusy requests
    /// may be held back. Null until the first VO plays.
    /// </summary>
    private CountdownTimer _arnoldVOTimer;
    
    private bool _flushCachedAnalytics;
    /// <summary>
    /// Only the FlushCachedAnalytics setter assigns this timer and the flag, so the two stay in
    /// step: a true flag always comes with a timer.
    /// </summary>
    private CountdownTimer _flushTimer;
    
    private static bool _playHavenGameLaunch;
    public static bool FirstGameLaunch;
    public static bool NoNetworkWarningWasShown;

    private bool _tapjoyInterfaceOpened;
    private bool _facebookLoginCompleted;
    
    /// <summary>
    /// Name of the one voice-over waiting to play after the timer. A non-empty value blocks further
    /// queuing until WaitAndPlayTheNextVOConfig resets it.
    /// </summary>
    private string _nextConfigToPlay = string.Empty;
    
    private NetworkReachability _cachedNetworkReachability;
    /// <summary>
    /// Frames left before the cached reachability may be read again. GetNetworkReachability sets it
    /// and Update counts it down.
    /// </summary>
    private int _updatesTillNetworkReachabilityUpdate;
    
    #region Network Reachability

    // NOTE: This is a fix for a Unity bug, whereby calling Application.InternetReachability
    // too quickly (every frame in Update() for example) causes it to return ReachableViaLocalAreaNetwork.
    // Last checked with Unity 4.2.1f4 on the iPhone 5s.
    public NetworkReachability GetNetworkReachability()
    {
        // Example: after a read the counter is 3. Three Update calls bring it to 0, so the next
        // call reads the platform value again. Calls in between get the cached value.
        if ( _updatesTillNetworkReachabilityUpdate <= 0 )
        {
            _cachedNetworkReachability = Application.internetReachability;
            _updatesTillNetworkReachabilityUpdate = 3;
        }

        return _cachedNetworkReachability;
    }

    #endregion
    
    public bool CanShowPlayHaven()
    {
        return false;
    }

    void Awake()
    {
        
    }
    
    void OnSocialAuthentication( bool success )
    {
        Debug.Log( "Social authentication: " + success );
    }

    void OnApplicationPause( bool pauseStatus )
    {
        // Pause state is taken from the pause argument. A repeated call in the same direction,
        // such as the not-paused call at startup, is ignored.
        if( _suspended == pauseStatus ) return;
        _suspended = pauseStatus;

        // Notifications are cleared on both suspend and resume. OnSuspend then schedules new ones.
        ClearNotifications();

        if( _suspended )
        {
            GameAnalytics.LogSessionStop();
            OnSuspend();            
        }
        else
        {
            GameAnalytics.LogSessionStart();
            OnRestore();
        }
    }
    
    // ReSharper disable UnusedParameter.Local
    public void ReceivedLowMemoryWarning( string message )
    {
        HdDebug.Log( "RECEIVED LOW MEMORY WARNING!" );
        Main.GC();
    }
    // ReSharper restore UnusedParameter.Local

    void Update()
    {
        if ( _updatesTillNetworkReachabilityUpdate > 0 )
        {
            _updatesTillNetworkReachabilityUpdate--;
        }

        if ( _flushCachedAnalytics && !_flushTimer.IsRunning() )
        {
        }
        
        UpdateMusic();

    }

    /// <summary>
    /// Polls every two seconds and ends once Main exists.
    /// </summary>
    private System.Collections.IEnumerator SendPushTokenWhenCreateSingleton()
    {
        while( !Main.Exists )
        {
            yield return new WaitForSeconds( 2f );
        }
    }
    
    // If the given key is already present, increments the DateTime until a free slot is available and saves it.
    private void SafeSchedule<T>( System.Collections.Generic.SortedDictionary<DateTime, T> schedule,
                                  DateTime dateTime,
                                  T val )
    {
        // Moves the key forward one second at a time until it is unused. Example: if T and T+1s
        // are both taken, the value is stored at T+2s. A SortedDictionary cannot hold a duplicate
        // key, so Add would otherwise throw.
        while( schedule.ContainsKey( dateTime ) )
        {
            dateTime = dateTime.AddSeconds( 1 );
        }

        schedule.Add( dateTime, val );
    }
    
    private void ScheduleLocalNotifications()
    {}

    /// <summary>
    /// Needs Main for everything after the notification step. The session id is bumped on every
    /// suspend, so each resume counts as a new session.
    /// </summary>
    void OnSuspend()
    {
 
        Debug.Log( "App::OnSuspend" );

            ScheduleLocalNotifications();
        if( Main.Exists )
        {
            ++ Main.Instance.PlayerInfo.statistics.globalStatistics.sessionId;
            
            // Player data is saved here only outside a game scene.
            if( !Main.Instance.AppGame.isGameScene )
            {
                Main.Instance.PlayerInfo.Save();
            }

            Main.Instance.Events.onAppSuspended.Invoke();
        }

    }

    void OnRestore()
    {
        Debug.Log( "App::Restore" );

        // Resume handling is skipped completely if Main is missing or a loading screen is up.
        if( !Main.Exists ) return;

            // Recheck reachability. iOS sometimes lies when under memory pressure.
        InternetReachability.Instance.ForceUpdate();

        if( Main.Instance.IsShowingLoadingScreen ) return;

        // The pause popup opens only during a started, uncompleted mission outside the tutorial,
        // and only if time isn't already paused, so an existing pause isn't stacked.
        if( !Tutorial.IsRunning() && Scene.Exists() && Scene.inst.IsGameStarted && Scene.Mission != null && !Scene.Mission.IsCompleted )
        {
            if( !TimeControl.IsPaused() )
            {
                Main.Instance.Nui.ShowPausePopup();
            }
        }
        
        // If not in a level, and have connectivity, and not in the middle of downloading, 
        // than we want to check that the currently active themes are up-to-date.
        // Also make sure we aren't still initializing
        if ( !Tutorial.IsRunning() &&
             !Scene.Exists() &&
             Main.Instance.CurrentGameMode.Mode == GameMode.eMode.FrontEnd && 
             !Main.Instance.IsShowingLoadingScreen && 
             InternetReachability.Instance.Reachable && 
             CacheManager.Instance.OfflineMode )
        {
            // This early return skips the PlayHavenGameLaunch reset at the end of the method.
            AssetValidator.Instance.ForceUpdateCacheOnMenu();
            return;
        }
        else 
        {
            // this only happens if we don't force update cache on menu, which will process tapjoy queue
            // if tapjoy stuff is going on then just ignore this
            if(!_tapjoyInterfaceOpened)
                _playHavenGameLaunch = false;
        }

        PlayHavenGameLaunch = false;
    }

    private static void ClearNotifications()
    {
        ANotificationManager.ClearActiveNotifications();
        ANotificationManager.ClearScheduledNotifications();
    }
    
    void OnDestroy()
    {
        _instance = null;
        
        // Plugin teardown is skipped when the quality settings turn that feature off.
        if( QualitySetter.PlayHavenEnabled )
        {
            PlayHavenInterface.Destroy();
        }
    }
    
    public void GetMoreGames()
    {
        // Uses the throttled cached reachability. GetFreeGold and WatchVideo query
        // InternetReachability.Instance instead.
        if( GetNetworkReachability() == NetworkReachability.NotReachable )
        {
            InfoPopup error = InfoPopup.Open();
            error.Init( Singleton<HdLocalizationManager>.Instance.Localize( "network_error" ), Singleton<HdLocalizationManager>.Instance.Localize( "loc_message_network_required" ) );
            error.AddButton( Singleton<HdLocalizationManager>.Instance.Localize( "generic_ok" ) );
        }
        else
        {
            PluginUtils.ShowPlacement( "more_games" );
        }
    }
    
    public void GetFreeGold()
    {
        if ( !InternetReachability.Instance.Reachable )
        {
            Main.Instance.ShowNetworkPopup( Singleton<HdLocalizationManager>.Instance.Localize( "network_error" ), Singleton<HdLocalizationManager>.Instance.Localize( "popupNoInternetConnectionText" ), null ); 
        }
        else
        {
            Advertising.LaunchOfferWall();
            // OnRestore reads this flag and leaves _playHavenGameLaunch unchanged while it is set.
            _tapjoyInterfaceOpened = true;
        }
    }

    /// <summary>
    /// Tries the ad sources in a fixed order: the dedicated gold zone video first, then any generic
    /// video ad, then an info popup saying no video is available. The cvaPlacement argument is not
    /// read.
    /// </summary>
    public void WatchVideo( CVAPlacementData cvaPlacement )
    {
        if ( !InternetReachability.Instance.Reachable )
        {
            Main.Instance.ShowNetworkPopup( Singleton<HdLocalizationManager>.Instance.Localize( "network_error" ), Singleton<HdLocalizationManager>.Instance.Localize( "popupNoInternetConnectionText" ), null ); 
        }
        else
        {
            // special case for dedicated zone.
            if(PluginManager.Instance.VideoAds.IsAdColonyVideoAvailableByZone(PluginVideoAds.AdColonyZoneID_CVA_Gold)) {
                // Cancel (delete) the Playhaven ad if the player chooses to show an Ad Colony ad.
                PlayHavenInterface.CancelCurrentContentRequest();

                PluginManager.Instance.VideoAds.ShowAdColonyVideoAvailableByZone(PluginVideoAds.AdColonyZoneID_CVA_Gold, true);
            }
            else if(PluginManager.Instance.VideoAds.IsAdAvailable()) {
                PluginManager.Instance.VideoAds.ShowVideo();
            }
            else {
                InfoPopup error = InfoPopup.Open();
                error.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_video_ads"), Singleton<HdLocalizationManager>.Instance.Localize("loc_video_ads_message"));
                error.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"));
            }
        }
    }

    public static bool PlayHavenGameLaunch 
    {
        get
        {
            return _playHavenGameLaunch;
        }
        set
        {
            _playHavenGameLaunch = value;
        }
    }

    /// <summary>
    /// Setting true starts a fresh 0.5-second countdown, and setting it again restarts it. Setting
    /// false drops the timer.
    /// </summary>
    public bool FlushCachedAnalytics
    {
        get
        {
            return _flushCachedAnalytics;
        }
        set
        {
            if ( value )
            {
                _flushTimer = new CountdownTimer( 0.5f );
            }
            else
            {
                _flushTimer = null;
            }
            
            _flushCachedAnalytics = value;
        }
    }
    
    #region Music regarding arnold's interactions

    /// <summary>
    /// Carries the PlayStinger arguments into the UpdateStinger coroutine.
    /// </summary>
    private class StingerData
    {
        public string soundEffectName;
        public float soundDuration;
        public float musicFadeOutDuration;
        public float musicFadeInDuration;

        public StingerData( string _soundEffectName, float _soundDuration, float _musicFadeOutDuration, float _musicFadeInDuration )
        {
            soundEffectName = _soundEffectName;
            soundDuration = _soundDuration;
            musicFadeOutDuration = _musicFadeOutDuration;
            musicFadeInDuration = _musicFadeInDuration;
        }
    }
    
    /// <summary>
    /// The front entry is the music currently playing. Entries behind it wait for UpdateMusic to
    /// switch to them.
    /// </summary>
    private Queue<ISoundEffectInstance> _musicQueue = new Queue<ISoundEffectInstance>();

    /// <summary>
    /// Runs once per frame from Update and advances at most one entry per frame. Example: three
    /// queued tracks reach the last one after two frames, and each track it leaves is stopped and
    /// disposed.
    /// </summary>
    private void UpdateMusic()
    {
        //  if more than 1 musics in the queue, then start the second one and delete the first one
        if( _musicQueue.Count > 1 )
        {
            _musicQueue.Peek().Stop();
            _musicQueue.Peek().Dispose();

            _musicQueue.Dequeue();
            _musicQueue.Peek().Play();
        }
    }

    /// <summary>
    /// Fades the music out, plays the stinger for soundDuration, disposes it, then fades the music
    /// back in. All timing uses TimeControl.realTime. A zero duration skips its loop, since elapsed
    /// &lt; 0 is false, so nothing divides by zero. Every loop also stops if Main disappears.
    /// </summary>
    private System.Collections.IEnumerator UpdateStinger( StingerData stingerData )
    {
        var soundEffect = SoundManager.Instance.GetEffect( stingerData.soundEffectName );
        if( soundEffect == null )
        {
            yield break;
        }

        var waitForEndOfFrame = new WaitForEndOfFrame();

        //  fade out music
        float realTime0 = TimeControl.realTime;
        while( Main.Exists && ( TimeControl.realTime - realTime0 < stingerData.musicFadeOutDuration ) )
        {
            // Example: fade-out 0.5s, elapsed 0.125s, so factor = 1 - 0.25 = 0.75 and music volume
            // = MusicVolume * 0.75.
            float fadeFactor = 1 - Mathf.Clamp01( (TimeControl.realTime - realTime0) / stingerData.musicFadeOutDuration );
            SoundManager.Instance.VolumeMusic = Main.Instance.RobocopSettings.MusicVolume * fadeFactor;
            yield return waitForEndOfFrame;
        }

        //  play selected stinger
        if( Main.Exists && ( soundEffect != null ) )
        {
            soundEffect.Play();
        }

        //  wait till the end of current sound
        realTime0 = TimeControl.realTime;
        while( Main.Exists && ( TimeControl.realTime - realTime0 < stingerData.soundDuration ) )
        {
            yield return waitForEndOfFrame;
        }
        
        //  stop soundEffect
        if( Main.Exists && ( soundEffect != null ) )
        {
            soundEffect.Dispose();
        }

        //  fade in music
        realTime0 = TimeControl.realTime;
        while( Main.Exists && ( TimeControl.realTime - realTime0 < stingerData.musicFadeInDuration ) )
        {
            float fadeFactor = Mathf.Clamp01( (TimeControl.realTime - realTime0) / stingerData.musicFadeInDuration );
            SoundManager.Instance.VolumeMusic = Main.Instance.RobocopSettings.MusicVolume * fadeFactor;
            yield return waitForEndOfFrame;
        }
    }

    /// <summary>
    /// Stops and disposes every queued music instance, including the one playing.
    /// </summary>
    public void StopMusic()
    {
        while( _musicQueue.Count > 0 )
        {
            _musicQueue.Peek().Stop();
            _musicQueue.Peek().Dispose();

            _musicQueue.Dequeue();
        }
    }
    
    public void PlayMusic( string soundEffectName )
    {
        // The effect itself is disposed by the using block. The spawned instance is kept and owned
        // by the queue until UpdateMusic or StopMusic disposes it.
        using( var goldMusic = SoundManager.Instance.GetEffect( soundEffectName ) )
        {
            if( goldMusic != null )
            {
                var musicInstance = goldMusic.SpawnInstance();
                _musicQueue.Enqueue( musicInstance );

                // Starts at once only when nothing else is queued. Otherwise the next UpdateMusic
                // replaces the current track with this one.
                if( _musicQueue.Count == 1 )
                {
                    _musicQueue.Peek().Play();
                }
            }
        }
    }

    public void PlayStinger( string soundEffectName, float soundDuration,
                             float musicFadeOutDuration, float musicFadeInDuration )
    {
        StartCoroutine( UpdateStinger( new StingerData( soundEffectName, soundDuration,
                                                        musicFadeOutDuration, musicFadeInDuration ) ) );
    }
    #endregion
    
    #region VO regarding arnold's interactions
    
    /// <summary>
    /// Normal drops the line while the throttle timer runs. PlayNextIfBusy holds one line back
    /// until the timer ends. ForcePlay ignores the timer and restarts it.
    /// </summary>
    public enum VOPlayMethod 
    { 
        Normal, 
        PlayNextIfBusy,
        ForcePlay
    }
    
    public void PlayArnoldVoiceOver( string effectName, Vector3 position, VOPlayMethod method = VOPlayMethod.Normal )
    {
        // Nothing plays during the tutorial or when the name is null or empty. This also keeps an
        // empty name from reaching the queue slot, where empty means free.
        if ( Tutorial.IsRunning() || string.IsNullOrEmpty( effectName ) )
        {
            return;
        }
        
        switch( method )
        {
            case VOPlayMethod.Normal:
                PlayArnoldVONormal( effectName, position, false );
                break;
            
            case VOPlayMethod.PlayNextIfBusy:
                PlayArnoldVONext( effectName, position, false );
                break;
            
            case VOPlayMethod.ForcePlay:
                PlayArnoldVOForce(effectName, position, false );
                break;
                
            default:
                PlayArnoldVONormal( effectName, position, false );
                break;
        }
    }
    
    /// <summary>
    /// Same as PlayArnoldVoiceOver, but plays without a world position, using Vector3.zero.
    /// </summary>
    public void PlayArnoldUIVoice( string effectName, VOPlayMethod method = VOPlayMethod.Normal )
    {
        if ( Tutorial.IsRunning() || string.IsNullOrEmpty( effectName ) )
        {
            return;
        }
        
        switch( method )
        {
            case VOPlayMethod.Normal:
                PlayArnoldVONormal( effectName, Vector3.zero, true );
                break;
            
            case VOPlayMethod.PlayNextIfBusy:
                PlayArnoldVONext( effectName, Vector3.zero, true );
                break;
            
            case VOPlayMethod.ForcePlay:
                PlayArnoldVOForce( effectName, Vector3.zero, true );
                break;
                
            default:
                PlayArnoldVONormal( effectName, Vector3.zero, true );
                break;
        }
    }
    
    private void PlayArnoldVONormal( string effectName, Vector3 position, bool isUIVO )
    {
        bool isReadyToPlayNextVO = _arnoldVOTimer == null || !_arnoldVOTimer.IsRunning();
        if ( isReadyToPlayNextVO )
        {
            PlayArnoldVOForce( effectName, position, isUIVO );
        }
    }
    
    private void PlayArnoldVOForce( string effectName, Vector3 position, bool isUIVO )
    {
        // The interval timer is restarted even when the effect is not found, so a missing effect
        // still blocks Normal requests for a full interval.
        _arnoldVOTimer = new CountdownTimer();
        _arnoldVOTimer.Run( Main.Instance.Data.common.arnoldVOIntervalInSec );

        using( ISoundEffect voEffect = SoundManager.Instance.GetEffect( effectName ) )
        {
            if ( voEffect != null )
            {
                if ( isUIVO )
                {
                    voEffect.Play();
                }
                else
                {
                    voEffect.Play( position );
                }
                voEffect.Dispose();
            }
        }
    }
    
    private void PlayArnoldVONext( string effectName, Vector3 position, bool isUIVO )
    {
        bool isReadyToPlayNextVO = _arnoldVOTimer == null || !_arnoldVOTimer.IsRunning();
        if ( isReadyToPlayNextVO )
        {
            PlayArnoldVOForce( effectName, position, isUIVO );
        }
        else if( string.IsNullOrEmpty(_nextConfigToPlay) )
        {
            _nextConfigToPlay = effectName;
            // The delay is the throttle timer's remaining time when the request arrives.
            StartCoroutine( WaitAndPlayTheNextVOConfig( _arnoldVOTimer.LeftTime(), isUIVO, position ) );
        }
    }

    /// <summary>
    /// Plays the held line with the isUIVO and position from the request that queued it.
    /// </summary>
    private System.Collections.IEnumerator WaitAndPlayTheNextVOConfig( float timeToWait, bool isUIVO, Vector3 position )
    {
        yield return new WaitForSeconds( timeToWait );

        bool isPlayingNow = false;
        if ( !string.IsNullOrEmpty( _nextConfigToPlay ) )
        {
            if( isUIVO )
            {
                using( ISoundEffect voEffect = SoundManager.Instance.GetEffect( _nextConfigToPlay ) )
                {
                    if ( voEffect != null )
                    {
                        voEffect.Play();
                        voEffect.Dispose();
                        isPlayingNow = true;
                    }
                }
            }
            else
            {
                using( ISoundEffect voEffect = SoundManager.Instance.GetEffect( _nextConfigToPlay ) )
                {
                    if ( voEffect != null )
                    {
                        voEffect.Play( position );
                        voEffect.Dispose();
                        isPlayingNow = true;
                    }
                }
            }
        }

        // After a successful play, the slot stays taken for one more interval, which stops new
        // PlayNextIfBusy lines from queuing right behind it.
        if ( isPlayingNow )
        {
            yield return new WaitForSeconds( Main.Instance.Data.common.arnoldVOIntervalInSec );
        }

        // Frees the queue slot. IsNullOrEmpty treats null the same as empty.
        _nextConfigToPlay = null;        
    }
    
    #endregion
}
