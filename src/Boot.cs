/*
 * Runs the boot scene. Awake resets static and timing state. Start checks device support and then
 * runs a loading coroutine that makes sure the App singleton exists and feeds player progress into
 * A/B testing parameters. The static CheckForcedUpdate is called from elsewhere: it shows a
 * blocking popup for a required update, or a skippable popup for a recommended one, and tells the
 * caller whether to stop normal boot-up.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Zenmetor;
using Zenmetor.ABTesting;
using UnityEngine;

public class Boot : MonoBehaviourExt
{
    private const string DECORATION_FILE_NAME = "localization_decorate_strings.txt";

    private bool _done;

    void Awake()
    {
        LogTo( "App.Boot" );
        
        // Reset our deprectored force-update bool.
        deprecatedForcedUpdateWasShown = false;
        
        TimeControl.Restart();

        ShaderWarmUp.Reset();

        if( Main.Exists )
        {
        }
    }

    #region ProgressBar

    void Start()
    {
        if( !CheckDeviceIsSupported() )
        {
            return;
        }

        // When the device check fails, loading never starts and only the undismissable popup
        // remains.
        StartCoroutine( Loading() );
    }

    /// <summary>
    /// Waits one frame at a time while _done is false. Init sets _done in the same call, so as
    /// written Done runs directly after Init.
    /// </summary>
    private IEnumerator Loading()
    {
        WaitForEndOfFrame nextFrame = new WaitForEndOfFrame();
        
        Init();
        
        while( !_done )
        {
            SetProgress( 1 );
            yield return nextFrame;            
        }
        
        Done();
    }
    
    private void Init()
    {
        // Reading App.Instance creates the persistent App object if it isn't there yet. Create
        // itself does nothing.
        App.Instance.Create();

        SetProgress( 0 );
        
        UpdateABTestingParameters();
        _done = true;
    }

    #endregion

    #region Quality

    private bool CheckDeviceIsSupported()
    {
        bool isSupported = true;
        if( !isSupported )
        {
            InfoPopup error = InfoPopup.Open();
            error.Init( Singleton<HdLocalizationManager>.Instance.Localize( "Device is not supported" ),
                        Singleton<HdLocalizationManager>.Instance.Localize( "We are sorry, but your device is not supported. Robocop only works on iPod (5th generation), iPhone 4 and up, iPad 2 and up." ) );
            // With no close button, the unsupported-device popup stays on screen.
            error.closeButtonEnabled = false;
        }

        return isSupported;
    }
    #endregion

    #region ABTesting
    
    public static void UpdateABTestingParameters()
    {
        // Values are read from PlayerInfo at call time. The method is public and static, so it can
        // be called again later to refresh them.
        ABTesting.parameters.Set( "__MinutesSinceFirstLaunch", PlayerInfo.GetMinutesSinceFirstLaunchTime() );
        ABTesting.parameters.Set( "__StoryMissionsCompleted",  PlayerInfo.GetStoryMissionsCompletedCount() ); 
    }

    #endregion
    
    // Returns true if a forced update is happening, causing the rest of normal boot-up logic to be skipped.
    public static bool CheckForcedUpdate( Action onContinue )
    {
        // Required update: the only button opens the update URL, and onContinue is never called,
        // so boot-up stays blocked.
        if( ForcedUpdate.NeedToQuit() )
        {
            InfoPopup info = InfoPopup.Open();
            info.Init( Singleton<HdLocalizationManager>.Instance.Localize( "loc_please_update" ), Singleton<HdLocalizationManager>.Instance.Localize( "loc_update_text" ) );
            info.AddButton( Singleton<HdLocalizationManager>.Instance.Localize( "loc_ok" ), UIMainButton.Style.Positive, () => Application.OpenURL( ForcedUpdate.GetUpdateURL() ), false );
            info.closeButtonEnabled = false;
            return true;
        }

        // Recommended update is shown at most once until Boot.Awake clears the flag. Cancel hands
        // control back through onContinue, and a null callback is allowed.
        if( ForcedUpdate.NeedToUpdate() && !deprecatedForcedUpdateWasShown )
        {
            InfoPopup info = InfoPopup.Open();
            info.Init( Singleton<HdLocalizationManager>.Instance.Localize( "loc_please_update" ), Singleton<HdLocalizationManager>.Instance.Localize( "loc_update_text" ) );
            info.AddButton( Singleton<HdLocalizationManager>.Instance.Localize( "loc_ok" ), UIMainButton.Style.Positive, () => Application.OpenURL( ForcedUpdate.GetUpdateURL() ), false );
            info.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_cancel"), UIMainButton.Style.Negative, () => 
            {
                if( onContinue != null )
                {
                    onContinue();
                }
            }, true);
            info.closeButtonEnabled = false;

            deprecatedForcedUpdateWasShown = true;
            return true;
        }

        // No update needed: the caller goes on with boot-up itself, and onContinue is not called.
        return false;
    }

    public void SetProgress( float progress )
    {}
    
    private static bool deprecatedForcedUpdateWasShown = false;

    private void Done()
    {
        _done = false;
    }

    #region String Decoration

    /// <summary>
    /// Returns a string of ch with the same length as str. Example: "abc" with 'x' gives "xxx".
    /// Null is treated as empty and gives "".
    /// </summary>
    private static string ReplaceStringContentsWithChar( string str, char ch )
    {
        StringBuilder sb = new StringBuilder();
        sb.Append( ch, (str ?? string.Empty).Length );
        return sb.ToString();
    }

    private static string DecorationFilePath
    {
        get
        {
            // Builds the decoration file path under the persistent data folder from
            // StorageManager.
            return Path.Combine( StorageManager.PersistentDataPath, DECORATION_FILE_NAME );
        }
    }

    #endregion
}
