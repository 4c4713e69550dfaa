/*
 * Wraps a video ad plugin for the game. It maps zone identifiers to plugin placement names, asks
 * the plugin to show or preload placements, and records which placements are preloaded. It also
 * pauses and resumes the sound system around playback. The mDefaultHCReward flag, set by the show
 * methods, decides whether a later reward callback grants hard currency with a popup or only
 * invokes OnAndroidVideoFinished. Preload state comes only from OnPlacementStatusChanged, so a
 * zone counts as available only after the plugin reports its placement as preloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

using Zenmetor.Plugins.AAds;
using static AJavaTools;
using Zenmetor.SoundManager;

public class PluginVideoAds : PluginBase {
  /// <summary>
  /// OnReward invokes this with true when the reward is not converted into hard currency.
  /// </summary>
  public delegate void VideoFinishedDelegate(bool ad_shown);
  public VideoFinishedDelegate OnAndroidVideoFinished;

	private string mAdColonyAppVersion = null;
	private string mAdColonyAppId = null;

  public static string AdColonyZoneID_MoreApps = "YOUR_ADCOLONY_ZONE_ID_MOREAPPS";
  public static string AdColonyZoneID_CVA_EMP = "YOUR_ADCOLONY_ZONE_ID_CVA_EMP";
  public static string AdColonyZoneID_CVA_Rocket = "YOUR_ADCOLONY_ZONE_ID_CVA_ROCKET";
  public static string AdColonyZoneID_CVA_Grenade = "YOUR_ADCOLONY_ZONE_ID_CVA_GRENADE";
  public static string AdColonyZoneID_CVA_MedKit = "YOUR_ADCOLONY_ZONE_ID_CVA_MEDKIT";
  public static string AdColonyZoneID_CVA_SmallEnergy = "YOUR_ADCOLONY_ZONE_ID_CVA_SMALLENERGY";
  public static string AdColonyZoneID_CVA_LargeEnergy = "YOUR_ADCOLONY_ZONE_ID_CVA_LARGEENERGY";
  public static string AdColonyZoneID_CVA_LTMReduction = "YOUR_ADCOLONY_ZONE_ID_CVA_LTMREDUCTION";
  public static string AdColonyZoneID_CVA_WeaponUpgradeReduction = "YOUR_ADCOLONY_ZONE_ID_CVA_WEAPONUPGRADEREDUCTION";
  public static string AdColonyZoneID_CVA_HardCurrency = "YOUR_ADCOLONY_ZONE_ID_CVA_HARDCURRENCY";
  public static string AdColonyZoneID_CVA_SoftCurrency = "YOUR_ADCOLONY_ZONE_ID_CVA_SOFTCURRENCY";
  public static string AdColonyZoneID_CVA_ThirdCurrency = "YOUR_ADCOLONY_ZONE_ID_CVA_THIRDCURRENCY";
  public static string AdColonyZoneID_CVA_Gold = "YOUR_ADCOLONY_ZONE_ID_CVA_GOLD";

  /// <summary>
  /// Values are the same placement names that AndroidPreloadVideos requests. The collection
  /// initializer adds each key, so the zone id fields must stay distinct or the class fails on
  /// first use.
  /// </summary>
  private static Dictionary<string, string> AD_ID_MAP = new Dictionary<string, string>() {
    {AdColonyZoneID_CVA_EMP, "cva_1"},
    {AdColonyZoneID_CVA_Rocket, "cva_2"},
    {AdColonyZoneID_CVA_Grenade, "cva_3"},
    {AdColonyZoneID_CVA_MedKit, "cva_4"},
    {AdColonyZoneID_CVA_SmallEnergy, "cva_5"},
    {AdColonyZoneID_CVA_LargeEnergy, "cva_6"},
    {AdColonyZoneID_CVA_LTMReduction, "cva_7"},
    {AdColonyZoneID_CVA_WeaponUpgradeReduction, "cva_8"},
    {AdColonyZoneID_CVA_HardCurrency, "cva_9"},
    {AdColonyZoneID_CVA_SoftCurrency, "cva_10"},
    {AdColonyZoneID_CVA_ThirdCurrency, "cva_11"},
    {AdColonyZoneID_CVA_Gold, "videoads"},
  };

	private string mAdColonyZoneId = null;

	private string mFlurryAdsAppId = null;
	private string mFlurryAdsSpaceName = null;
 
  
	/// <summary>
	/// Maps a placement name to its last reported preload state. A placement with no entry counts
	/// as not preloaded.
	/// </summary>
	private Dictionary<string,bool> mAndroidPlacementsPreload = new Dictionary<string, bool>();

	/// <summary>
	/// Set by zone-based shows and read by OnReward to pick the provider label for analytics.
	/// </summary>
	private string mProviderName=null;

	public PluginVideoAds() : base( DebugLog.Type.Advertizing, "VideoAds" ) {}
  ~PluginVideoAds() {}

  public override void Parse( XmlNode node ) {
    base.Parse( node );
  }
  
  public override void Initialize() {
    AddMessage(string.Format("Initialized."));
  }

  /// <summary>
  /// Shows a video without a placement name, always returns true, and selects the hard currency
  /// reward path.
  /// </summary>
  public bool ShowVideo() {
		Zenmetor.Plugins.AAds.VideoAds.Show();
    AddMessage( "Showing video." );
    mDefaultHCReward = true;
    return true;
  }

  /// <summary>
  /// Counts one "video" ad in the statistics on every call, whether or not a video actually plays.
  /// For example, AdColonyZoneID_CVA_Gold maps to "videoads".
  /// </summary>
  public void ShowAdColonyVideoAvailableByZone( string zone_id, bool defaultHCReward=false ) {
    var ad_id = zone_id;
    foreach (var id in AD_ID_MAP) {
      if (zone_id == id.Key) {
        ad_id = id.Value;
        break;
      }
    }
    // ad_id still equals zone_id only when no key matched, because no mapped value equals its own
    // key. The unmapped zone id is then logged and still passed to Show.
    if (ad_id == zone_id) {
      // Missing ad-id
      Debug.LogError("ShowAdColonyVideoAvailableByZone couldn't find: " + zone_id);
    }
    Zenmetor.Plugins.AAds.VideoAds.Show(ad_id);
    mDefaultHCReward = defaultHCReward;
    {
      int adCount = 1;
      Main.Instance.PlayerInfo.statistics.globalStatistics.AddAdCountByType( "video", adCount );
    }
    mProviderName = "AdColonyProvider";
  }

  /// <summary>
  /// Unlike the show method, an unmapped zone returns false silently. A mapped zone is available
  /// only if its placement was last reported as preloaded.
  /// </summary>
  public bool IsAdColonyVideoAvailableByZone( string zone_id ) {
    var ad_id = zone_id;
    foreach (var id in AD_ID_MAP) {
      if (zone_id == id.Key) {
        ad_id = id.Value;
        break;
      }
    }
    if (ad_id == zone_id) {
      // Missing ad-id
      return false;
    }
    return IsAndroidVideoPreloaded(ad_id);
  }

  public int GetExpectedReward() {
    if( Enabled == false ) { 
      return 0;
    }
    
    return 0;
  }
  
  public override void DebugPrint() {
    if( Enabled == false ) { return; }
  }
  
  public bool IsAdAvailable() {
    return false;
  }

  /// <summary>
  /// The most recent show call decides how the next reward is handled.
  /// </summary>
  private bool mDefaultHCReward=false;
  
  private void OnReward( uint reward ) {
    if (mDefaultHCReward) {
      // Amounts from 0 to 3 pass through and anything larger becomes 1. For example, 2 stays 2 and
      // 5 becomes 1.
      reward = (reward <= 3) ? reward : 1;
      Main.Instance.PlayerInfo.stats.EarnMoney("hard", (int)reward, "VideoAds", "Reward");
      AddMessage(String.Format("Received reward: {0} HC.", reward));

      InfoPopup popup = InfoPopup.Open();
      popup.Init(
        Singleton<HdLocalizationManager>.Instance.Localize("Reward"),
        Singleton<HdLocalizationManager>.Instance.LocalizeFormat("You have received {0}!", UIUtil.FormatHcCurrencyString( (int)reward, true ))
        );
      popup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("Ok"));

      // Game Analytics Ad conversion.
      string providerForConversion = string.Empty;
      // A conversion is logged only when a provider name was recorded, and ShowVideo does not
      // record one. An unrecognized name is logged with an empty provider string.
      if (!string.IsNullOrEmpty(mProviderName)) {
        if (mProviderName.ToLower().Contains("adcolony")) {
          providerForConversion = "AdColony";
        } else if (mProviderName.ToLower().Contains("flurry")) {
          providerForConversion = "Flurry";
        }

        GameAnalytics.LogAdConversion(providerForConversion, "HC");
      }
    }
    else {
      if (OnAndroidVideoFinished!=null) OnAndroidVideoFinished.Invoke(true);
    }
  }
  
  private void OnPopupOk( System.Object userData ) {
    
  }
  
  private void OnVideoStarted() {
    DisableSounds();
  }
  
  private void OnVideoFinished() {
    mShowingVideo = false;
    EnableSounds();
  }

  private void OnAdColonyVideoStarted( ) {
    DisableSounds();
  }
  
  private void OnAdColonyVideoFinished( Boolean adShown ) {
    mShowingVideo = false;
    EnableSounds();
  }
  
  private bool mShowingVideo = false;
  private float mVolumeMusic = 0;
  private float mVolumeSounds = 0;
  
  /// <summary>
  /// The started and finished handlers pair these two calls, so the sound system is paused only
  /// while a video plays.
  /// </summary>
  private void DisableSounds( ) {
    SoundManager.Instance.PauseSoundSystem( 0.25f );
  }
  
  private void EnableSounds( ) {
    SoundManager.Instance.ResumeSoundSystem( 0.25f );
  }

	/// <summary>
	/// Public entry point for the plugin's reward callback; the amount is interpreted in OnReward.
	/// </summary>
	public void OnVideoAdsReward(uint amount) {
		OnReward(amount);
	}

  /* // ANDROID PRELOADING/CACHING */	
	private void SetPlacementStatus( string placement, bool preloaded ) {
		// Inserts a new placement or overwrites the stored state, so repeated events keep only the
		// latest status.
		if(!mAndroidPlacementsPreload.ContainsKey( placement )) {
			mAndroidPlacementsPreload.Add( placement, preloaded );
		} else {
			mAndroidPlacementsPreload[placement] = preloaded;
		}
	}
	
	/// <summary>
	/// Amazon builds always report not preloaded, matching AndroidPreloadVideos, which requests
	/// nothing there.
	/// </summary>
	private bool IsAndroidVideoPreloaded( string zoneId ) {  
		if ( Properties.IsBuildAmazon() ) {
			return false;
		}
		
		if ( mAndroidPlacementsPreload.ContainsKey( zoneId ) && mAndroidPlacementsPreload[ zoneId ] ) {
			return true;
		} 
    return false;
	}

	public void AndroidPreloadVideos() {
		if ( Properties.IsBuildAmazon() ) {
			return;
		}
		
		// These names match the values in AD_ID_MAP, so each mapped zone can become available.
		VideoAds.Preload("cva_1");
		VideoAds.Preload("cva_2");
		VideoAds.Preload("cva_3");
		VideoAds.Preload("cva_4");
		VideoAds.Preload("cva_5");
		VideoAds.Preload("cva_6");
		VideoAds.Preload("cva_7");
		VideoAds.Preload("cva_8");
		VideoAds.Preload("cva_9");
		VideoAds.Preload("cva_10");
		VideoAds.Preload("cva_11");
		VideoAds.Preload("videoads");
	}
	
	public void OnPlacementStatusChanged(object sender, PlacementStatusChangedEventArgs e) {
		// Preloading and NotPreloaded both mark the placement unavailable. Idle and unknown
		// statuses leave the stored state unchanged.
		switch(e.Status) {
		case PlacementStatus.Preloaded:
			SetPlacementStatus( e.Placement, true );
			break;
		case PlacementStatus.Idle:
			break;
		case PlacementStatus.NotPreloaded:
			SetPlacementStatus( e.Placement, false );
			//We need to re-preload the previous video once it has been consumed.
			VideoAds.Preload(e.Placement);
			break;
		case PlacementStatus.Preloading:
			SetPlacementStatus( e.Placement, false );
			break;
		default:
			break;

		}
	}
}
