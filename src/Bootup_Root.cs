/*
 * Drives the app's boot one frame at a time as a state machine over eState. It runs platform and
 * plugin setup, the splash screen, the cache sync and the pre-download of required bundles, then
 * loads settings, configs and the player profile, and finally enters the first scene. Awake and
 * InitAndroid do one-time native setup. Update waits for Main.Instance, reads settings and
 * localization straight from local bundles, then advances mState each frame while polling
 * CacheManager and BundleManager. The settings callback sets the shared UseCloudFront flag and
 * chooses between the version-update popup and bundle loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zenmetor.Plugins.ASocial;
using Zenmetor.Plugins.AStats;
using UnityEngine;

public class Bootup_Root : MonoBehaviour {

	/// <summary>
	/// Boot phases in the order Update walks them: SplashScreen, DeviceCompatibilityCheck,
	/// UpdateCache, then WaitForSettings. From there it goes to either UpdateBuild (client too old)
	/// or WaitForBundleJobs, then WaitForConfigResources, WaitForProfileResources and Finished.
	/// </summary>
	enum eState {
		None,
		Start,
		SplashScreen,
		DeviceCompatibilityCheck,
		DeviceCompatibilityFail,
		UpdateCache,
		WaitForSettings,
		UpdateBuild,
		WaitForBundleJobs,
		WaitForConfigResources,
		WaitForProfileResources,
		Finished,
	}

	eState mState;

	/// <summary>
	/// Loading-screen root, created once the splash starts finishing. mLoadingGUI stays null until
	/// then, so progress and text updates are skipped before that point.
	/// </summary>
	GameObject mBackGround;
	LoadingScreen_GUI mLoadingGUI;

	/// <summary>
	/// True until the first frame in which Main.Instance exists; that frame runs the one-time local
	/// settings, localization, plugin and splash setup in Update.
	/// </summary>
	bool mInitialising;
	int mDotCount;
	float mDotTimer;
	string mStatusMessage;
	string mFlavourMessage;

	public static string StartScene {
		get { return kStartScene; }
	}
	static string kStartScene = "Home";
	
	public static bool UseCloudFront {
		get { return sUseCloudFront; }
	}
	
	/// <summary>
	/// Defaults to true until OnSettingsLoaded copies the use_cloud_front setting;
	/// HdConfigData.GetDownloadUrl reads it through UseCloudFront to choose the download host.
	/// </summary>
	static bool sUseCloudFront = true;
	
	InfoPopup mUpdatePopup;
	InfoPopup mPreDownloadPopup;
	/// <summary>
	/// Set once CheckForPreDownloadFiles has queued every missing preload bundle or found none
	/// missing. While false, UpdateCache re-runs the check each frame that the cache is Ready.
	/// </summary>
	bool mCheckedPreDownloadFiles;
	bool mShowFlavourText;
	bool mUseChinaCDN;
	/// <summary>
	/// Keeps the DLC start analytics event to a single log even when the pre-download check runs
	/// several times.
	/// </summary>
	bool mBundleDownloadStartLogged;

	SplashScreenUIManager mSplashScreenManager;

	void Awake() {
		UnityEngine.Debug.Log(" Bootup: Waking... ");
		mState = eState.Start;
		mDotTimer = 0.0f;
		mDotCount = 0;
		mInitialising = true;
		InitAndroid();
	}

	void InitAndroid() {
		AJavaTools.Init(gameObject);

		AJavaTools.Util.VerifySignature();

		// -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen on through the boot; Start
		// sets it again.
		Screen.sleepTimeout = -1;

		ANotificationManager.Init();

		KontagentProperties properties = new KontagentProperties();
		properties.DeviceTier = AndroidQualitySettings.Quality.Tier;
		properties.DeviceTierFallback = AndroidQualitySettings.Quality.Fallback;
		Kontagent.Init(properties);
		Adjust.Init();
		
		// The store build decides which game services start. The Amazon build gets leaderboard,
		// achievements and sync features with an interval of 90 / 7.5 = 12; any other build
		// initializes PlayGameServices instead.
		if (AJavaTools.Properties.IsBuildAmazon()) {
			Amazon.Init(
				Amazon.GameCircleFeatures.Leaderboard |
				Amazon.GameCircleFeatures.Achievements |
				Amazon.GameCircleFeatures.Whispersync,
				90.0f / 7.5f); // Amazon's cache interval is 90 seconds per 7.5 minutes. Ours is in seconds instead of minutes.
		} else {
			PlayGameServices.Init(achievementPopups: false, signInOnStart: true, leaderboardTimespan: 3);

			// Sign in if this is the first launch of the game.
			if (AJavaTools.PlayerInfo.IsFirstLaunch()) {
				PlayGameServices.SignIn();
			}
		}

		// Awake runs before Start, so this spinner is already showing when Start stops it.
		AJavaTools.UI.StartIndeterminateProgress(85);

		// Cache Assets Bundles in Streaming Assets folder
		CacheStreamingAssets ();
	}

	/// <summary>
	/// Pre-caches the three index files, clears the extracted local bundle folder once per app
	/// version, then pre-caches each bundle listed in local.txt.
	/// </summary>
	private void CacheStreamingAssets() {
		Application.PreCacheStreamingAssets ("hashes.json", true);
		Application.PreCacheStreamingAssets ("s3mapping.json", true);
		Application.PreCacheStreamingAssets ("local.txt", true);

		// GetInt returns 0 when the key is missing, so a fresh install or a new version name
		// clears Cache/Bundles/local/ once and then stores 1. Later launches of the same version
		// skip the clear.
		int isStreamingCached = PlayerPrefs.GetInt (AJavaTools.GameInfo.GetVersionName () + "_streaming");
		if (isStreamingCached != 1) {
			Debug.Log("clear cached streaming assets.");
			string cachedBundlePath = Application.streamingAssetsPath + "/Cache/Bundles/local/";
			if (Directory.Exists(cachedBundlePath)) {
				Directory.Delete (cachedBundlePath, true);
			}
			PlayerPrefs.SetInt (AJavaTools.GameInfo.GetVersionName () + "_streaming", 1);
		}

		// local.txt holds one bundle file name per line, relative to Cache/Bundles/local/. A
		// missing or unreadable file is only logged, and boot continues without those bundles
		// pre-cached.
		try {
			string[] lines = File.ReadAllLines (Path.Combine (Application.streamingAssetsPath, "local.txt"));
			if (lines != null) {
				for (int i = 0; i < lines.Length; i++) {
					Application.PreCacheStreamingAssets ("Cache/Bundles/local/" + lines [i], false);
				}
			}
		} catch (Exception e) {
			Debug.Log (e.ToString ());
		}
	}
	
	/// <summary>
	/// Moves the machine from Start to SplashScreen before the first Update runs.
	/// </summary>
	void Start() {
		
		mState = eState.SplashScreen;
		
		Screen.sleepTimeout = -1;
		
		// Called before BundleManager.Initialize runs in the SplashScreen state. Later states
		// divide DoneJobCount by PresumedJobCountForLoad to fill the progress bar.
		BundleManager.Instance.ClearLoadJobCounts(80);
		
		AJavaTools.UI.StopIndeterminateProgress();
	}
	
	void OnDestroy() {
		if(mBackGround != null) {
			GameObject.Destroy(mBackGround);
		}
		mBackGround = null;
	}
	
	void Update() {
	    float dt = Time.deltaTime;

	    // Nothing else in Update runs until Main.Instance exists, because the setup below and the
	    // states read Main's settings, anchors and data.
	    if (mInitialising) {
	        if (Main.Instance == null) {
	            return;
	        }
	        // Must come before the china_cdn_contries lookup: it hands Main the Settings.xml
	        // packed in the local config_core bundle, before any download has happened.
	        LoadLocalisationLocally();
	        InitPreloadPlguins();

	        InitializeSplashScreen();

	        UnityEngine.Debug.Log(" Bootup: Start Done ");

	        // Contains is a substring test, so the country code only has to appear somewhere in
	        // the setting's text. The result selects the CDN passed to CacheManager.Initialize.
	        string chinaContries = Main.Instance.Settings.GetString("china_cdn_contries").Value;
	        string country = HdNativeUtils.Country();
	        mUseChinaCDN = chinaContries.Contains(country);
	        Main.Instance.ShowBuildInfoPanel(mUseChinaCDN);

	        mInitialising = false;
	    }

	    // Every 0.5 s the dot count steps 1, 2, 3, then wraps back to 1; it starts at 0, so the
	    // first step gives 1.
	    mDotTimer += dt;
	    if (mDotTimer >= .5f) {
	        mDotTimer = 0.0f;
	        if (++mDotCount > 3) {
	            mDotCount = 1;
	        }
	    }

	    // Text is reset to the generic initializing message each frame. The state cases below
	    // overwrite it, and SetUpdateText sends whatever values remain at the end of the frame.
	    mFlavourMessage = string.Empty;
	    mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("generic_initializing");
	    mFlavourMessage = Singleton<HdLocalizationManager>.Instance.Localize("game");
	    AddDotsToStatus();

        mSplashScreenManager.Update(dt);

	    // The background is built once, as soon as the splash starts finishing, so the loading
	    // screen is in place before the splash ends.
	    if (mBackGround == null && mSplashScreenManager.IsFinishing) {
	        CreateBackground();
	    }

	    switch (mState) {
	        case eState.SplashScreen: {
	            mShowFlavourText = false;
	            // Cache and bundle managers start only after the splash completes; the China CDN
	            // flag from the first frame picks the cache source.
	            if (mSplashScreenManager.IsFinished) {
	                Singleton<CacheManager>.Instance.Initialize(mUseChinaCDN);
	                BundleManager.Instance.Initialize();

	                mState = eState.DeviceCompatibilityCheck;
	            }
	        }
	            break;

	        // Passes straight on to UpdateCache on the next frame.
	        case eState.DeviceCompatibilityCheck:
	            mState = eState.UpdateCache;
	            break;

	        case eState.DeviceCompatibilityFail:
	            break;

	        // Stays here until UpdateCache calls LoadSettingsAndLocalization, which switches to
	        // WaitForSettings.
	        case eState.UpdateCache:
	            UpdateCache(dt);
	            break;

	        // Waits for the async Settings.xml load. OnSettingsLoaded changes the state, either
	        // directly to WaitForBundleJobs or to UpdateBuild through the localization event.
	        case eState.WaitForSettings:
	            mShowFlavourText = true;
	            mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_loading");
	            mFlavourMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_configs");
	            break;

	        case eState.UpdateBuild:
	            mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_loading");
	            mFlavourMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_configs");

	            // The popup opens at most once, because mUpdatePopup stays set. It opens only
	            // after the splash is done and no bundle job is running, and its OK button sends
	            // the player to the store URL from settings.
	            if (Main.Instance.IsVersionUptoDate == false &&
	                mUpdatePopup == null && mSplashScreenManager.IsFinished &&
	                BundleManager.Instance.IsBusy() == false) {
	                mUpdatePopup = InfoPopup.Open();
	                mUpdatePopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("update_version_title"),
	                    Singleton<HdLocalizationManager>.Instance.Localize("update_version_body"));
	                mUpdatePopup.UseAnimation = false;
	                mUpdatePopup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"), UIMainButton.Style.Positive,
	                    OnVersionUpdateOkPressed);
	            }

	            break;

	        case eState.WaitForBundleJobs:
	            if (BundleManager.Instance.IsBusy() == false) {
	                // The state moves here, but the text and progress below still update for this
	                // frame.
	                mState = eState.WaitForConfigResources;
	            }
	            mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_loading");
	            mFlavourMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_configs");
	            {
	                // Fraction of the presumed job count that is done: 40 of 80 gives 0.5, which
	                // UpdateProgress shows as 0.35. The next two states compute the same value.
	                float progress = (float)BundleManager.Instance.DoneJobCount / (float)BundleManager.Instance.PresumedJobCountForLoad;
	                UpdateProgress(progress);
	            }
	            break;

	        case eState.WaitForConfigResources:
	            // PostLoadConfig runs once, on the first frame with no busy bundle jobs, before
	            // profile loading begins.
	            if (BundleManager.Instance.IsBusy() == false) {
	                Main.Instance.PostLoadConfig();
	                mState = eState.WaitForProfileResources;
	                mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_loading");
	                mFlavourMessage = Singleton<HdLocalizationManager>.Instance.Localize("save_data"); //"Loading Profile etc.";
	            }
	            {
	                float progress = (float)BundleManager.Instance.DoneJobCount / (float)BundleManager.Instance.PresumedJobCountForLoad;
	                UpdateProgress(progress);
	            }
	            break;

	        case eState.WaitForProfileResources:
	            mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_loading");
	            mFlavourMessage = Singleton<HdLocalizationManager>.Instance.Localize("save_data");
	            {
	                float progress = (float)BundleManager.Instance.DoneJobCount / (float)BundleManager.Instance.PresumedJobCountForLoad;
	                UpdateProgress(progress);
	            }

	            // Both the splash and all bundle jobs must be done. Then profile and data are
	            // post-initialized, player info is saved and StartGame sets Finished.
	            if (mSplashScreenManager.IsFinished &&
	                BundleManager.Instance.IsBusy() == false) {
	                Main.Instance.PostProfileLoad();
	                Main.Instance.Data.PostInit();

	                FontSetter.ResetCurrentFont(); // get the correct font after new bundles are loaded (e.g. QA testing)

	                // most important item to save
	                Main.Instance.PlayerInfo.Save();
	                StartGame();
	            }
	            break;

	        case eState.Finished:
	            break;
	    }

	    SetUpdateText();
	}

	/// <summary>
	/// Starts the three plugins held by PluginManager in the first Update frame, after Main exists.
	/// </summary>
	private static void InitPreloadPlguins() {
		Singleton<PluginManager>.Instance.ZenmetorAnalytics.Initialize();
		Singleton<PluginManager>.Instance.Kontagent.Initialize();
		Singleton<PluginManager>.Instance.Adjust.Initialize();
	}

	/// <summary>
	/// Creates the splash manager if needed, with 1.05 and false passed as given, then adds the
	/// intro video and the logo screen under the centre UI anchor.
	/// </summary>
	public void InitializeSplashScreen() {
		if(mSplashScreenManager == null) {
			mSplashScreenManager = new SplashScreenUIManager(1.05f, false);
		}
		mSplashScreenManager.AddVideo("Zenmetor_GMAN_Intro_Landscape_Android_(1280x720).3gp");
		mSplashScreenManager.AddScreen("Prefabs/SplashScreen/SkyDanceLogo", Main.Instance.GetUIAnchorBySide(UIAnchor.Side.Center).transform);
	}

	/// <summary>
	/// On the first resume after the intro video played, records the video end time for analytics
	/// and clears the flag, so the next resume records nothing unless the flag is set again.
	/// </summary>
	void OnApplicationPause(bool isPaused) {
		if (mSplashScreenManager != null && mSplashScreenManager.m_IsVideoPlayed && !isPaused) {
			GameAnalytics._IntroVideoEndTime = Util.UnReliableUtcNow;
			mSplashScreenManager.m_IsVideoPlayed = false;
		}
	}

	/// <summary>
	/// Loads a text asset from a config bundle. It prefers the versioned zip in the local cache
	/// when the manifest lists the key and the file exists; otherwise it unzips the
	/// streaming-assets copy into tempDirPath as a .bundle file. The caller must unload the
	/// returned bundle, and the asserts fire when the bundle or asset cannot be loaded.
	/// </summary>
	private AssetBundle DirectlyLoadDataFromBundle(string bundleKey, CacheManifest localManifest, string tempDirPath, string assetPath, out TextAsset textAsset) {
		string bundleFilePath = null;
		if (localManifest != null) {
			FileInfoInManifest fileInfo = localManifest.GetFileInfo(bundleKey);
			if (fileInfo != null) {
				string bundleKeyStripped = HdUtils.GetPathWithOutExtension(bundleKey);
				// The cached name is the key without extension, plus _v, the manifest version and
				// .zip, under CacheManager.LocalCachePath.
				bundleFilePath = string.Format("{0}{1}_v{2}.zip", CacheManager.LocalCachePath, bundleKeyStripped,
					fileInfo.GetVersion());
				if (File.Exists(bundleFilePath) == false) {
					bundleFilePath = null;
				}
			}
		}
		if (bundleFilePath == null) {
			string bundleCompressedFilePath = string.Format("{0}/Cache/{1}", Application.streamingAssetsPath, bundleKey);
			string bundleFileName = Path.GetFileNameWithoutExtension(bundleKey);
			bundleFilePath = Path.Combine(tempDirPath, string.Format("{0}.bundle", bundleFileName));
			HdNativeUtils.Unzip(bundleCompressedFilePath, bundleFilePath);
		}
			
		var assetBundle = AssetBundle.CreateFromFile(bundleFilePath);
		HdDebug.Assert(assetBundle != null, string.Format("Cannot load asset bundle '{0}'.", bundleFilePath));
		textAsset = assetBundle.Load(assetPath, typeof(TextAsset)) as TextAsset;
		HdDebug.Assert(textAsset != null, string.Format("Cannot load '{0}' from asset bundle '{1}'.", assetPath, bundleFilePath));
		return assetBundle;
	}
	
	/// <summary>
	/// Reads Settings.xml and the localization file for the device's preferred language straight
	/// from bundles on disk, before the cache manager starts, so Localize works on the first frame.
	/// Unzipped bundles go to a Temp folder under the local cache, which is deleted at the end.
	/// </summary>
	private void LoadLocalisationLocally() { // directly load locally
		string tempDirPath = Path.Combine(CacheManager.LocalCachePath, "Temp");
		HdUtils.CreateDirectoryIfNotExists(tempDirPath);
		
		// setup path for fallback
		string settingsFilePath = Path.Combine("Assets/Resources/", HdUtils.GetConfigPath("Settings.xml"));
		
		TextAsset settingsTextAsset = null;
		CacheManifest localManifest = null;
		string settingsBundleKey = "Bundles/local/config_core.zip";
		string localizationBundleKey = "Bundles/local/config_configlocalization.zip";
		string manifestFilePath = Path.Combine(CacheManager.LocalCachePath, HdConfigData.LocalManifestFileName); // should be manifest_local.json
		if (System.IO.File.Exists(manifestFilePath)) {
			localManifest = CacheManifest.LoadManifestFromFile(manifestFilePath);
			// A manifest written by a different client version is ignored, so after an app update
			// only the streaming-assets copies are used.
			if (HdBuildInfo.kVersion != localManifest.ClientVersion) {
				localManifest = null;
			}
		}

		AssetBundle settingsAssetBundle = DirectlyLoadDataFromBundle(settingsBundleKey, localManifest, tempDirPath, settingsFilePath, out settingsTextAsset);
		
		Main.Instance.OnSettingsLoaded(settingsTextAsset, settingsFilePath);
		
		string langStr = HdNativeUtils.PreferredLanguages();

		// convert to a suitable language
		string lang = Singleton<HdLocalizationManager>.Instance.GetSupportedLanguage(langStr);
		string localizationFilePath = Path.Combine("Assets/Resources/", string.Format("BundleData/Config/ConfigLocalization/loc_{0}.xml", lang));
			
		TextAsset localizationTextAsset = null;

		// Each bundle is unloaded, with its loaded objects, right after its text has been handed
		// on, so only one is open at a time.
		settingsAssetBundle.Unload(true);
		AssetBundle localizationAssetBundle = DirectlyLoadDataFromBundle(localizationBundleKey, localManifest, tempDirPath, localizationFilePath, out localizationTextAsset);
		
		Singleton<HdLocalizationManager>.Instance.LoadUsingData(lang, localizationTextAsset, localizationFilePath, true);
		
		localizationAssetBundle.Unload(true);
		
		// The recursive delete removes the unzipped .bundle files left in Temp.
		Directory.Delete(tempDirPath, true);
	}

	/// <summary>
	/// Instantiates the loading-screen prefab under the centre anchor; the assert requires that no
	/// background exists yet.
	/// </summary>
	void CreateBackground() {
	    HdDebug.Assert(mBackGround == null);
	    mBackGround =
	        Instantiate(Resources.Load("Prefabs/LoadingScreen/LoadingRoot")) as GameObject;

	    Util.SetParentAndReset(mBackGround.transform, Main.Instance.GetUIAnchorBySide(UIAnchor.Side.Center).transform);

	    mLoadingGUI = (LoadingScreen_GUI)mBackGround.GetComponent<LoadingScreen_GUI>();
	    mLoadingGUI.enabled = false; // user Bootup code to enable this Update()
	}

	/// <summary>
	/// Bootup progress is scaled into the first 70% of the bar, so 1.0 shows as 0.7. Calls before
	/// CreateBackground has run are ignored.
	/// </summary>
	void UpdateProgress(float progress) {
		if(mLoadingGUI != null) {
			mLoadingGUI.SetLoadingValue(progress * 0.7f);
		}
	}

	/// <summary>
	/// UpdateCache calls this every frame while the cache is Ready with no downloads, and the state
	/// check keeps Settings.xml from being requested more than once.
	/// </summary>
	void LoadSettingsAndLocalization() {
	    if (mState != eState.WaitForSettings) {
	        mState = eState.WaitForSettings;
	        BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("Settings.xml"), OnSettingsLoaded,
	            BundleJob.AssetType.Config);
	    }
	}

	/// <summary>
	/// Async callback for the settings load. It hands the data to Main, compares the required
	/// version with the build version after removing the dots, and stores the CloudFront flag.
	/// Example: required 1.3.0 gives 130 and build 1.2.3 gives 123, so the build counts as out of
	/// date.
	/// </summary>
	void OnSettingsLoaded(object data, string filePath) {

		Main.Instance.OnSettingsLoaded(data, filePath);

		// Check if we can show the updated popup
		// Its purpose is to make the customer update to the new build of game
		// We are assuming the version will be of form x.x.x
		string version = Main.Instance.Settings.GetString("required_game_version").Value.Replace(".", string.Empty);
        // int.Parse throws if the setting holds anything other than digits and dots.
        System.Int32 storeVersion = int.Parse(version);
		string currentVersion = HdBuildInfo.kVersion.Replace(".", string.Empty);
		System.Int32 currentVer = int.Parse(currentVersion);

		Main.Instance.IsVersionUptoDate = (currentVer >= storeVersion);
		sUseCloudFront = Main.Instance.Settings.GetBool("use_cloud_front").Value;

		// When up to date, it loads the A/B decision table and moves on to bundle jobs. Otherwise
		// it waits for localization to finish and then switches to UpdateBuild, whose popup needs
		// localized text.
		if(Main.Instance.IsVersionUptoDate)
		{
			Main.Instance.LoadABTestingDecisionTable();
			mState = eState.WaitForBundleJobs;   
		} else {
            Singleton<HdLocalizationManager>.Instance.AddOnLoadedEvent(OnLocalizationLoaded);
		}
	}
	
	void OnLocalizationLoaded() {
		mState = eState.UpdateBuild;
	}
	
	/// <summary>
	/// OK handler of the update popup; opens the store page from store_game_url.
	/// </summary>
	void OnVersionUpdateOkPressed() {
		string url = Main.Instance.Settings.GetString("store_game_url").Value;
		Debug.Log(" Go to store " + url);
		HdNativeUtils.LaunchStoreForUpdate(url);
	}
	
	/// <summary>
	/// While the cache is still fetching manifests or syncing, this shows either extraction
	/// progress or a generic message. Once the cache and BundleManager are both ready, it runs the
	/// pre-download check and starts the settings load when no download jobs remain. Other cache
	/// states leave the text untouched.
	/// </summary>
	void UpdateCache(float deltaTime) {
		switch(Singleton<CacheManager>.Instance.State) {
		case CacheManager.eState.GetManifestVersion:
		case CacheManager.eState.GetServerManifest:
		case CacheManager.eState.SyncingCache:
			if(Singleton<CacheManager>.Instance.IsCopyingCacheFiles) {
				mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_extracting_files"); //"Extracting Files";
				mFlavourMessage = string.Empty;
				UpdateProgress(Singleton<CacheManager>.Instance.CopyProgress);
			} else {
				mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("generic_initializing"); //"Initializing";
				mFlavourMessage = Singleton<HdLocalizationManager>.Instance.Localize("game");
				UpdateProgress(0.0f);
			}
			AddDotsToStatus();
			break;
			
		case CacheManager.eState.Ready:
			if(BundleManager.Instance.IsReady()) {
				if(mCheckedPreDownloadFiles == false) {
					CheckForPreDownloadFiles();
				}
				if(mCheckedPreDownloadFiles) {
					// Zero download jobs means all preload bundles are local. Otherwise the
					// flavour text shows CacheManager's download progress string.
					if(Singleton<CacheManager>.Instance.GetDownloadJobCount() == 0) {
						DebugLog.Print(string.Format("Cache Manager has Finished all its jobs."));
						LoadSettingsAndLocalization();
						mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_loading"); //"Loading";
						mFlavourMessage = Singleton<HdLocalizationManager>.Instance.Localize("loc_option_settings_title");
						mShowFlavourText = true;
						GameAnalytics.LogDLCCompleted("START_BUNDLE");
					} else {
						mStatusMessage = Singleton<HdLocalizationManager>.Instance.Localize("downloading"); //"Downloading";
						mFlavourMessage = string.Format("{0}", Singleton<CacheManager>.Instance.GetDownloadProgressString());
					}
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// Builds the preload bundle list, adding the config bundle of the player's A/B group when the
	/// local manifest lacks it; group "B" gives config_b. It then queues a download for each bundle
	/// not yet in the local manifest.
	/// </summary>
	void CheckForPreDownloadFiles() {
		List<string> packageKeys = Singleton<PackageDataManager>.Instance.PackageMapData.GetPackageFileList("preload");
		string abTestConfig = "config_" + Main.Instance.ABTestinGroup.ToLower();
		string abTestConfigBundle = string.Format("{0}{1}", BundleManager.Instance.GetBundlePath(abTestConfig),
			HdBundleConfigData.BundleFileExtension);
		string abTestConfigServerPath = string.Format("{0}/{1}", HdBundleConfigData.ServerBundleFolder, abTestConfigBundle);
		if(Singleton<CacheManager>.Instance.IsFilePresentInLocalManifest(abTestConfigServerPath) == false) {
			Debug.Log("Need to Download bundle for ab testing " + abTestConfig);
			
			if(packageKeys == null) {
				packageKeys = new List<string>();
				
			}
			packageKeys.Add(abTestConfig);
		} else {
			Debug.Log("Alreadu has bundle for ab testing " + abTestConfig);
		}
		
		if(packageKeys == null || packageKeys.Count == 0) {
			mCheckedPreDownloadFiles = true;
			return; // no pre-download files needed
		}

		int count = 0;
		for(int i = 0; i < packageKeys.Count; ++i) {
			string key = packageKeys[i];
			string fullAssetKey = string.Format("{0}{1}", BundleManager.Instance.GetBundlePath(key), HdBundleConfigData.BundleFileExtension);
			string serverPath = string.Format("{0}/{1}", HdBundleConfigData.ServerBundleFolder, fullAssetKey);
			if(Singleton<CacheManager>.Instance.IsFilePresentInLocalManifest(serverPath) == false) {
				count++;
				if (Singleton<CacheManager>.Instance.OfflineMode) {
					if (mPreDownloadPopup == null) {
						mPreDownloadPopup = InfoPopup.Open();
						mPreDownloadPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("no_connection"),
						                            Singleton<HdLocalizationManager>.Instance.Localize("connect_to_internet"));
						mPreDownloadPopup.UseAnimation = false;
						mPreDownloadPopup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"), UIMainButton.Style.Positive,
						                            OnInternetPopupOkDone);
					}
					// Offline, the loop stops at the first missing bundle; count is above zero, so
					// mCheckedPreDownloadFiles stays false and UpdateCache retries.
					break;
				} else {
					Singleton<CacheManager>.Instance.LoadFileAsync(serverPath, null, false, true);
					if (mBundleDownloadStartLogged == false) {
						GameAnalytics.LogDLCStarted("START_BUNDLE");
						mBundleDownloadStartLogged = true;
					}
				}
			}
		}
		// Online with queued downloads, this refreshes CacheManager's job count before UpdateCache
		// reads it, then marks the check done.
		if(count > 0) {
			if(!Singleton<CacheManager>.Instance.OfflineMode) {
				Singleton<CacheManager>.Instance.UpdateDownloadJobCount();
				mCheckedPreDownloadFiles = true;
			}
		} else {
			mCheckedPreDownloadFiles = true;
		}
	}

	/// <summary>
	/// If the network is back, restarts the cache and bundle managers; otherwise runs the
	/// pre-download check again. The popup reference is cleared either way, so a later check can
	/// open a new one.
	/// </summary>
	void OnInternetPopupOkDone() {
		if (Singleton<InternetReachability>.Instance.Reachable) {
			Singleton<CacheManager>.Instance.Initialize(mUseChinaCDN);
			BundleManager.Instance.Initialize();
		} else {
			CheckForPreDownloadFiles();
		}

		mPreDownloadPopup = null;
	}
	
	/// <summary>
	/// Flavour text is shown only in states that set mShowFlavourText.
	/// </summary>
	void SetUpdateText() {
		if(mLoadingGUI != null) {
			mLoadingGUI.SetUpdateText(mStatusMessage, mFlavourMessage, mShowFlavourText);
		}
	}

	/// <summary>
	/// Ends the boot: sets Finished, logs the session start and picks the first destination from
	/// the current scene. A scene without scene data goes by tutorial state: first state goes to
	/// Tutorial01, third to Tutorial02, otherwise home. A MainGame scene creates its game mode, and
	/// any other scene is loaded by name.
	/// </summary>
	void StartGame() {

		mSplashScreenManager.DestroyStack();

	    mState = eState.Finished;
	    Main main = Main.Instance;
	    main.CanResetLoadingBundleCount = false;
	    GameAnalytics.LogSessionStart();
	    string currentScene = Application.loadedLevelName;

	    SceneData sceneData = Singleton<HdSceneDataManager>.Instance.GetDataById(currentScene);
	    if (sceneData == null) {
	        string tutorialState = Main.Instance.PlayerInfo.stats.tutorialState;
	        if(tutorialState == Tutorial.FirstStateName) {
	            GotToMainGame("Tutorial01");
	        } else if(tutorialState == Tutorial.ThirdStateName) {
	            GotToMainGame("Tutorial02");
	        } else {
	            main.AppGame.GoToHome();
	        }
	    }
	    else if (sceneData.Mode == GameMode.eMode.MainGame) {
	        main.CreateGameMode(currentScene);
	    }
	    else {
	        main.LoadScene(sceneData.Scene);
	    }

	    // The background is destroyed only after the destination has been requested, then Main
	    // runs its own native setup.
	    GameObject.Destroy(mBackGround);
	    Main.Instance.InitAndroid();
	}

    /// <summary>
    /// Sets the current mission from the name and enters it at Normal difficulty; the assert fires
    /// when no mission matches the name.
    /// </summary>
    public static void GotToMainGame(string missionName)
	{
		Singleton<MissionManager>.Instance.CurrentMissionData = Data.Mission(missionName);
		HdDebug.Assert(Singleton<MissionManager>.Instance.CurrentMissionData != null , " CUrrent mission not assigned " + missionName);
		Main.Instance.AppGame.TryGoToGameLevel(Singleton<MissionManager>.Instance.CurrentMissionData , Mission.Difficulty.Normal);	
	}

	void AddDotsToStatus() {
	}
}
