/*
 * Runs the game's one persistent controller object: it boots config and A/B-test data, creates the
 * core systems, drives every subsystem's per-frame update, and handles scene loading and game-mode
 * switches. Startup is a chain of asynchronous bundle loads (decision table, log strings, file
 * list, then the XML configs), after which PostLoadConfig and PostProfileLoad build player, shop,
 * base-defense and tutorial state. Each frame Update advances scene loading, waits for the bundle
 * manager to go idle before telling the game mode its assets are in, routes the back key to the
 * topmost popup, and, when no popup is open, steps tier-spender level-ups and the global-assault
 * (PvE) event state machine kept in the player's stats. A reference count in mShowLoadingScreen,
 * together with the scene-loading flag, decides whether the loading screen shows, so every show
 * must be paired with a hide. Hourly timers repeat event dates and refresh sales, and plugin
 * callbacks credit rewards to the player.
 */
using Zenmetor.ABTesting;
using Zenmetor.Plugins.AAds;
using Zenmetor.Plugins.ACustomerSupport;
using Zenmetor.RuntimeDataProtection;
using Zenmetor.SoundManager;
using Zenmetor.SoundManager.Internals;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// The single live instance is kept in sInstance and survives scene changes; other code reaches the
/// game's systems through Main.Instance and the read-only properties below.
/// </summary>
public class Main : MonoBehaviour
{
	/// <summary>
	/// Event that UpdatePVE reads from saved data on each run; pveEventData_new holds the candidate
	/// found in the XML when no saved event applies.
	/// </summary>
	private GlobalAssaultEventData pveEventData;
	private GlobalAssaultEventData pveEventData_new;
	/// <summary>
	/// While true, UpdatePVE does nothing past the date check; it is set when the XML has no valid
	/// event and cleared by OnPVEXmlReloaded or by a date check that had server time.
	/// </summary>
	public bool waitTillXMLsAreRefreshed;
	/// <summary>
	/// Stays false until a PvE date check ran with server time, so UpdatePVE retries the check
	/// every frame until one succeeds; each hourly check resets it first.
	/// </summary>
	private bool CheckedPVEDatesWithOnlineTime;
	/// <summary>
	/// Realtime deadline before which UpdatePVE will not search the XML for a new event again; each
	/// search moves it 60 seconds ahead.
	/// </summary>
	private float _timeToCheckPVEEvent;
	private static Main sInstance;
	private float mDeltaTime;
	/// <summary>
	/// Rolling average of real frame times, read by the debug fps readout.
	/// </summary>
	private AverageValue mFrameDeltaTime;
	private HdSettings mSettings;
	/// <summary>
	/// Filled in Awake with one anchor per side; GetUIAnchorBySide reads it.
	/// </summary>
	private Dictionary<UIAnchor.Side, UIAnchor> mAnchorDict;
	private SceneLoader mSceneLoader;
	private string mLoadingSceneName;
	private SceneData mCurrentSceneData;
	/// <summary>
	/// True from InternalLoadScene until Update sees the scene loader finish.
	/// </summary>
	private bool mIsLoadingScene;
	private LoadingScreen mLoadingScreen;
	/// <summary>
	/// When set, Update waits for the bundle manager to become idle, then fires the
	/// all-assets-loaded callbacks once and clears it.
	/// </summary>
	private bool mWaitForBundleManager;
	/// <summary>
	/// Count of outstanding ShowLoadingScreen(true) calls; each must be matched by a
	/// ShowLoadingScreen(false) or the loading screen stays up.
	/// </summary>
	private int mShowLoadingScreen;
	private TPerkManager _perkManager;
	private GameMode mGameMode;
	private TimeControl mTimeControl;
	private Events mEvents;
	private Statistics mStatistics;
	private Visual mVisual;
	private Settings mRobocopSettings;
	private QualitySetter mQualitySetter;
	private AppGame mAppGame;
	private Data mData;
	private PlayerInfo mPlayerInfo;
	private ShopData mShopData;
	private NUI mNui;
	private Tutorial mTutorial;
	private bool mIsVersionUptoDate;
	private InfoPopup mNetworkPopup;
	private BundleHandle mBgmBundleHandle;
	private string mCurrentBGM;
	private HdSettingsBool mSettingRenderFps;
	private HdSettingsBool mSettingRenderConsole;
	private HdSettingsBool mSettingRenderMemory;
	private HdSettingsBool mSettingRenderDebugInfo;
	private HdSettingsBool mSettingsShowCurrentLanguage;
	/// <summary>
	/// Result of ABTesting.Resolve; its "AssetBundlesUrls" entry becomes the group name.
	/// </summary>
	private Dictionary<string, string> m_dict;
	private string m_AbtestingLogString;
	private bool m_isBankPopupShown;
	/// <summary>
	/// Set once the log-string file has been handled; OnPluginsInitialised reads it to decide
	/// whether to log the group.
	/// </summary>
	private bool m_isAbtestingDataLoaded;
	/// <summary>
	/// Set at the end of PostProfileLoad; the resume check in Update waits for it.
	/// </summary>
	private bool m_isProfileLoaded;
	private ABTestingFilesData mABTestingFilesData;
	/// <summary>
	/// Set on every resume from pause and cleared after Update records the visit time.
	/// </summary>
	private bool mIsGameResumed;
	private readonly string kBootupScene = "Fe_Bootup";
	/// <summary>
	/// Mode of the game mode destroyed most recently, kept by DestroyGameMode.
	/// </summary>
	private GameMode.eMode mPrevGameMode = GameMode.eMode.Invalid;
	private Home.Views mView = Home.Views.None;
	/// <summary>
	/// Group used until the decision table resolves; the debug overlay shows it as well.
	/// </summary>
	private string m_ABTestinGroup = "A";

	public string m_CountryCode
	{
		get;
		set;
	}

	public GameMode CurrentGameMode
	{
		get
		{
			return this.mGameMode;
		}
	}

	public GameMode.eMode PreviousGameMode
	{
		get
		{
			return this.mPrevGameMode;
		}
	}

	public HdSettings Settings
	{
		get
		{
			return this.mSettings;
		}
	}

	public TimeControl TimeControl
	{
		get
		{
			return this.mTimeControl;
		}
	}

	public Events Events
	{
		get
		{
			return this.mEvents;
		}
	}

	public Statistics Statistics
	{
		get
		{
			return this.mStatistics;
		}
	}

	public Visual Visual
	{
		get
		{
			return this.mVisual;
		}
	}

	public Settings RobocopSettings
	{
		get
		{
			return this.mRobocopSettings;
		}
	}

	public QualitySetter QualitySetter
	{
		get
		{
			return this.mQualitySetter;
		}
	}

	public AppGame AppGame
	{
		get
		{
			return this.mAppGame;
		}
	}

	public ShopData ShopData
	{
		get
		{
			return this.mShopData;
		}
	}

	public PlayerInfo PlayerInfo
	{
		get
		{
			return this.mPlayerInfo;
		}
	}

	public Data Data
	{
		get
		{
			return this.mData;
		}
	}

	public Tutorial Tutorial
	{
		get
		{
			return this.mTutorial;
		}
	}

	public SceneData CurrentSceneData
	{
		get
		{
			return this.mCurrentSceneData;
		}
	}

	public bool IsVersionUptoDate
	{
		get
		{
			return this.mIsVersionUptoDate;
		}
		set
		{
			this.mIsVersionUptoDate = value;
		}
	}

	public bool CanResetLoadingBundleCount
	{
		get;
		set;
	}

	public NUI Nui
	{
		get
		{
			return this.mNui;
		}
	}

	public Home.Views View
	{
		get
		{
			return this.mView;
		}
		set
		{
			this.mView = value;
		}
	}

	public string ABTestinGroup
	{
		get
		{
			return this.m_ABTestinGroup;
		}
	}

	public ABTestingFilesData ABTestingFilesData
	{
		get
		{
			return this.mABTestingFilesData;
		}
	}

	public bool IsBankPopupShown
	{
		get
		{
			return this.m_isBankPopupShown;
		}
		set
		{
			this.m_isBankPopupShown = value;
		}
	}

	public bool TryShowEnergyCVA
	{
		get;
		set;
	}

	/// <summary>
	/// A second Main is destroyed at once, so only the first one runs. The first sets up the UI
	/// camera at the current screen size, collects the UI anchors, and creates a hidden loading
	/// screen under the Center anchor; that must come after the anchors are collected because
	/// GetUIAnchorBySide reads mAnchorDict.
	/// </summary>
	private void Awake()
	{
		if (Main.sInstance != null)
		{
			UnityEngine.Object.DestroyImmediate(base.gameObject);
		}
		else
		{
			Main.sInstance = this;
			// Keeps this object alive across scene loads so its state and systems persist.
			UnityEngine.Object.DontDestroyOnLoad(this);
			int width = Screen.width;
			int height = Screen.height;
			this.mIsVersionUptoDate = true;
			Singleton<HdNGui>.Instance.Init(width, height);
			Singleton<HdNGui>.Instance.Camera.nearClipPlane = -10f;
			this.mAnchorDict = new Dictionary<UIAnchor.Side, UIAnchor>();
			UIAnchor[] componentsInChildren = base.GetComponentsInChildren<UIAnchor>();
			if (componentsInChildren != null)
			{
				UIAnchor[] array = componentsInChildren;
				for (int i = 0; i < array.Length; i++)
				{
					UIAnchor uIAnchor = array[i];
					uIAnchor.transform.localScale = Vector3.one;
					// Dictionary.Add throws if two child anchors share the same side.
					this.mAnchorDict.Add(uIAnchor.side, uIAnchor);
				}
			}
			if (this.mLoadingScreen == null)
			{
				this.mLoadingScreen = new LoadingScreen();
				this.mLoadingScreen.SetParent(this.GetUIAnchorBySide(UIAnchor.Side.Center).transform);
				this.mLoadingScreen.Mode = LoadingScreen.DisplayMode.Simple;
				this.mLoadingScreen.Visible = false;
			}
			Const.Init();
			// Throws if the loaded scene has no UIRoot; the NUI component on it serves all later
			// popup and screen calls.
			GameObject gameObject = UnityEngine.Object.FindObjectOfType<UIRoot>().gameObject;
			this.mNui = gameObject.GetComponent<NUI>();
			AudioSettings.outputSampleRate = 44100;
			this.DebugInitialize();
			this.mSettings = new HdSettings();
			// InternalCreateGameMode later resets the rate per game mode.
			Application.targetFrameRate = 60;
			// LoadScene reads this flag and sets it back to true after each call.
			this.CanResetLoadingBundleCount = true;
			this.schedulePvENotifications = false;
		}
	}

	/// <summary>
	/// First link of the startup chain: its callback loads the log strings and the file list, and
	/// the file-list callback starts LoadXmlData.
	/// </summary>
	public void LoadABTestingDecisionTable()
	{
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("DecisionTable.xml"), new BundleManager.LoadAssetCallback(this.OnDecisionTableLoaded), BundleJob.AssetType.Config);
	}

	/// <summary>
	/// Reading "AssetBundlesUrls" from the resolved table throws KeyNotFoundException when the
	/// table has no such entry. The log-string load and the file-list load start together, so their
	/// callbacks can arrive in either order.
	/// </summary>
	private void OnDecisionTableLoaded(object assetData, string filePath)
	{
		TextAsset filedata = (TextAsset)assetData;
		DecisionTable tableData = DecisionTable.Load(filedata.bytes);
		ABTesting.Init(tableData);
		this.m_dict = ABTesting.Resolve();
		ABTesting.Resolve();
		this.m_ABTestinGroup = this.m_dict["AssetBundlesUrls"];
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("ABTestingLogStrings.xml"), new BundleManager.LoadAssetCallback(this.OnLogStringLoaded), BundleJob.AssetType.Config);
		this.LoadABTestingDataAndXmls();
	}

	/// <summary>
	/// Takes the inner text of the first child of ab_testing_str whose element name equals the
	/// group; with no match or no root node the string stays null. The group is logged here only if
	/// plugins are already initialised, otherwise OnPluginsInitialised logs it, so whichever of the
	/// two finishes second does the logging.
	/// </summary>
	private void OnLogStringLoaded(UnityEngine.Object obj, string assetPath)
	{
		TextAsset assetData = obj as TextAsset;
		HdXmlReader hdXmlReader = new HdXmlReader(assetData, assetPath);
		XmlDocument doc = hdXmlReader.GetDoc();
		XmlNode xmlNode = doc["ab_testing_str"];
		if (xmlNode != null)
		{
			for (XmlNode xmlNode2 = xmlNode.FirstChild; xmlNode2 != null; xmlNode2 = xmlNode2.NextSibling)
			{
				if (xmlNode2.Name == this.m_ABTestinGroup)
				{
					this.m_AbtestingLogString = xmlNode2.InnerText;
					break;
				}
			}
		}
		this.m_isAbtestingDataLoaded = true;
		if (Singleton<PluginManager>.Instance.IsInitialized)
		{
			GameAnalytics.LogAbTesting(this.m_AbtestingLogString);
		}
	}

	/// <summary>
	/// Duplicates were destroyed in Awake, and the guard keeps any that remain from starting.
	/// Setting mWaitForBundleManager makes the first idle frame of the bundle manager run
	/// OnAllAssetsLoaded.
	/// </summary>
	private void Start()
	{
		if (Main.sInstance != this)
		{
			return;
		}
		this.mFrameDeltaTime = new AverageValue();
		// Average window for the fps readout: 50 frames on device, 200 in the editor.
		int fpsAverageFrames = 50;
		if (Application.isEditor)
		{
			fpsAverageFrames = 200;
		}
		this.mFrameDeltaTime.Init(fpsAverageFrames);
		this.mSceneLoader = new SceneLoader();
		BundleManager.Instance.SetSystemUpdateFinished();
		this.mWaitForBundleManager = true;
		// Only when the loaded scene is not Fe_Bootup is a Bootup_Root object created here.
		if (Application.loadedLevelName != this.kBootupScene)
		{
			GameObject gameObject = new GameObject("Bootup_Root");
			gameObject.AddComponent<Bootup_Root>();
		}
		DebugLog.Print(string.Format("Screen Resolution:{0}x{1}", Screen.width, Screen.height));
		// OnPluginsInitialised removes itself again after the first call.
		Singleton<PluginManager>.Instance.AddInitialisedDelegate(new PluginManager.InitialisedDelegate(this.OnPluginsInitialised));
	}

	/// <summary>
	/// With no game mode yet, only the profile is restarted. In the front end the profile is
	/// restarted, the shop overlay closed, the mission cleared and the game sent to the
	/// "Tutorial01" scene; in a mission the current mission quits at once; in other modes only the
	/// tutorial scripts object is removed. While resetting is set, Update returns at its first
	/// line.
	/// </summary>
	public void ResetGameAndData()
	{
		if (this.mGameMode == null)
		{
			this.mPlayerInfo.FirstStart();
			this.mPlayerInfo.CheckSavePersistence();
		}
		else
		{
			if (this.mGameMode.Mode == GameMode.eMode.FrontEnd)
			{
				this.mPlayerInfo.FirstStart();
				this.mPlayerInfo.CheckSavePersistence();
				this.mPlayerInfo.resetting = true;
				this.mNui.CloseShopOverlay();
				this.mAppGame.SetCurrentMission((MissionData)null, Mission.Difficulty.Easy);
				Bootup_Root.GotToMainGame("Tutorial01");
			}
			else if (this.mGameMode.Mode == GameMode.eMode.MainGame)
			{
				this.mPlayerInfo.resetting = true;
				Singleton<MissionManager>.Instance.CurrentMission.QuitMissionImmediately();
			}
			GameObject gameObject = GameObject.Find("$TutorialScripts");
			if (gameObject != null)
			{
				UnityEngine.Object.DestroyImmediate(gameObject);
			}
		}
		this.mPlayerInfo.statistics.SaveStartGameTime();
	}

	/// <summary>
	/// Order matters: scene loading and the bundle-idle callbacks run before the subsystems update,
	/// and the back key and PvE logic come last.
	/// </summary>
	private void Update()
	{
		if (this.mPlayerInfo != null && this.mPlayerInfo.resetting)
		{
			return;
		}
		this.mDeltaTime = Time.deltaTime;
		// Dividing by timeScale gives real time per frame, so the fps readout ignores slow motion.
		this.mFrameDeltaTime.AddValue(this.mDeltaTime / Time.timeScale);
		Singleton<InternetReachability>.Instance.Update();
		global::UnityEngine.Random.Range(0, 100);
		this.UpdateLoadingScreen();
		if (this.mSceneLoader != null)
		{
			this.mSceneLoader.Update(this.mDeltaTime);
			// When the scene finishes, the game mode is created, which shows the loading screen
			// once more, and the show taken in LoadScene is released here.
			if (this.mIsLoadingScene && this.mSceneLoader.IsFinished())
			{
				this.mSceneLoader.SetIdle();
				this.mIsLoadingScene = false;
				this.InternalCreateGameMode(this.mLoadingSceneName);
				this.ShowLoadingScreen(false);
			}
		}
		Singleton<CacheManager>.Instance.Update(this.mDeltaTime);
		// Runs once per wait. After a game mode's assets are all loaded, the tutorial and game
		// mode are told, memory is collected and the show from InternalCreateGameMode is released.
		// Trace: LoadScene makes the count 1; InternalCreateGameMode raises it to 2 and the hide
		// right after drops it to 1; this hide brings it to 0, and the next UpdateLoadingScreen
		// hides the screen.
		if (this.mWaitForBundleManager && !BundleManager.Instance.IsBusy())
		{
			this.OnAllAssetsLoaded();
			if (this.mGameMode != null)
			{
				this.mGameMode.OnAllAssetsLoaded();
				Main.GC();
				this.ShowLoadingScreen(false);
			}
			this.mWaitForBundleManager = false;
		}
		if (this.mTimeControl != null)
		{
			this.mTimeControl.Update();
		}
		if (this.mVisual != null)
		{
			this.mVisual.Update();
		}
		if (this.mPlayerInfo != null)
		{
			this.mPlayerInfo.Update();
		}
		if (this._perkManager != null)
		{
			this._perkManager.Update();
		}
		Singleton<PluginManager>.Instance.Update(Time.deltaTime);
		Singleton<PackageDataManager>.Instance.Update(this.mDeltaTime);
		this.UpdateGame();
		Singleton<AssetValidator>.Instance.Update(this.mDeltaTime / Time.timeScale);
		// The visit time is refreshed once after each resume, but only after the profile loaded,
		// outside the tutorial and once the invasion system has a start time; until then the flag
		// stays set and the check repeats each frame.
		if (this.mIsGameResumed && this.m_isProfileLoaded && !global::Tutorial.IsRunning() && !string.IsNullOrEmpty(this.mPlayerInfo.stats.InvasionSystemStartTime))
		{
			Singleton<InvasionManager>.Instance.OnUpdateVisitTime();
			this.mPlayerInfo.stats.LastVisitTime = global::Util.ReliableUtcNow.ToString();
			this.mIsGameResumed = false;
		}
		// Popup count taken before the back key is handled; the early return below uses this
		// value, so a frame whose popup is closed by the back key still skips the rest.
		int activePopupsCount = Nui.GetActivePopupsCount();
		// Back key: the topmost popup gets it first; otherwise it opens the pause popup in game
		// scenes, or closes an open mission panel, presses the home back button or shows the exit
		// prompt.
		if (UnityEngine.Input.GetKeyUp(KeyCode.Escape))
		{
			bool backKeyConsumed = false;
			int activePopupsCount2 = Nui.GetActivePopupsCount();
			if (activePopupsCount2 > 0)
			{
				NUIWindow nUIWindow = null;
				// Topmost means the Popup-priority window with the largest depthOrder; on equal
				// depth the first one found is kept.
				foreach (NUIWindow current in Nui.windowManager.activeWindows)
				{
					if (current.GetDepthOrderPriority() == NUIWindow.DepthOrderPriority.Popup && (nUIWindow == null || current.depthOrder > nUIWindow.depthOrder))
					{
						nUIWindow = current;
					}
				}
				// Assumed consumed; only the mystery box case below hands the key on.
				backKeyConsumed = true;
				if (nUIWindow is TutorialInfoPopup)
				{
					GameObject button1 = global::Util.FindChild(nUIWindow.gameObject, "Button1");
					if (button1 != null)
					{
						button1.GetComponent<UIMainButton>().onClick();
					}
				}
				else if (nUIWindow is NotEnoughCurrencyPopup)
				{
					// Closes only after the flag is set; before that the key is swallowed with no
					// effect.
					if (Instance.PlayerInfo.stats.thirdCurrecyToSpecOpsTutorialShown)
					{
						nUIWindow.Close();
					}
				}
				else if (!(nUIWindow is MissionResultPopup))
				{
					// A MissionResultPopup falls through untouched: the key counts as consumed and
					// nothing happens.
					if (nUIWindow is MissionFinalPopup)
					{
						GameObject okButton = global::Util.FindChildInHierarchy(nUIWindow.gameObject, "OkButton");
						if (okButton != null && okButton.activeSelf)
						{
							okButton.GetComponent<UIMainButton>().onClick();
						}
					}
					else if (nUIWindow is AmmoUpgradePopUp)
					{
						// Like the currency popup, closes only once the flag is set.
						if (Instance.PlayerInfo.stats.thirdCurrecyToSpecOpsTutorialShown)
						{
							((AmmoUpgradePopUp)nUIWindow).closeButton.onClick();
						}
					}
					else if (nUIWindow is PlayerLevelUp)
					{
						((PlayerLevelUp)nUIWindow).mOkButton.onClick();
					}
					else if (nUIWindow is MysteryBoxPopup)
					{
						// Pressing Stop comes first; if Stop is hidden but the spin button shows,
						// the key is passed on to the screen-level handling below.
						GameObject stopButton = global::Util.FindChildInHierarchy(nUIWindow.gameObject, "StopButton");
						if (stopButton != null && stopButton.activeSelf)
						{
							stopButton.GetComponent<UIMainButton>().onClick();
						}
						else
						{
							GameObject spinOnceButton = global::Util.FindChildInHierarchy(nUIWindow.gameObject, "SpinOnceButton");
							if (spinOnceButton != null && spinOnceButton.activeSelf)
							{
								backKeyConsumed = false;
							}
						}
					}
					else if (nUIWindow is BankPopup)
					{
						// DontRequireReceiver means no error if nothing on the popup handles
						// OnCloseBank.
						nUIWindow.gameObject.SendMessage("OnCloseBank", SendMessageOptions.DontRequireReceiver);
					}
					else if (nUIWindow is BaseDefenseNodeUpgradeInfoPopup)
					{
						((BaseDefenseNodeUpgradeInfoPopup)nUIWindow).ButtonContinue.onClick();
					}
					else if (nUIWindow is BaseTutorialInfoPopup)
					{
						((BaseTutorialInfoPopup)nUIWindow).CloseButton.onClick();
					}
					else
					{
						nUIWindow.Close();
					}
				}
			}
			// Screen-level handling is skipped while the loading screen is up or before any scene
			// data exists.
			if (!backKeyConsumed && !this.IsShowingLoadingScreen && this.CurrentSceneData != null)
			{
				if (this.CurrentSceneData.IsGameScene)
				{
					Nui.ShowPausePopup();
				}
				else
				{
					if (Instance.Nui.screen is MissionsScreen && !global::Tutorial.IsRunning())
					{
						MissionsScreen missionsScreen = Instance.Nui.screen as MissionsScreen;
						if (missionsScreen.IsMissionInfoPanelVisible() || missionsScreen.IsLTMPanelVisible())
						{
							// The OnClick message to the missions screen closes the open panel and
							// consumes the key.
							missionsScreen.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
							backKeyConsumed = true;
						}
					}
					if (!backKeyConsumed)
					{
						HomeOverlay homeOverlay = Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
						if (homeOverlay != null && homeOverlay.backButtonTransform.gameObject.activeSelf)
						{
							homeOverlay.backButtonTransform.gameObject.GetComponent<UISimpleButton>().onClick();
						}
						else
						{
							// Title and message are passed as empty strings.
							AJavaTools.UI.ShowExitPrompt(string.Empty, string.Empty);
						}
					}
				}
			}
		}
		// Everything below runs only on frames that began with no popup open, so level-up popups
		// and reward screens do not stack on other popups.
		if (activePopupsCount != 0)
		{
			return;
		}
		if (this.mPlayerInfo != null)
		{
			// One tier step per frame: savedPrevTierSpenderLevel climbs by one toward
			// savedCurrentTierSpenderLevel, showing the level-up popup for each level above 0, and
			// the return skips UpdatePVE on that frame.
			if (Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData() != null && this.mPlayerInfo.stats.savedPrevTierSpenderLevel < this.mPlayerInfo.stats.savedCurrentTierSpenderLevel)
			{
				this.mPlayerInfo.stats.savedPrevTierSpenderLevel += 1;
				if (this.mPlayerInfo.stats.savedPrevTierSpenderLevel != 0)
				{
					TierSpenderLevelUp.Open(true, false, false);
					GameAnalytics.LogTieredSpenderLevelup(this.mPlayerInfo.stats.savedPrevTierSpenderLevel);
				}
				this.mPlayerInfo.stats.ResolveTierSpenderLevelUp();
				if (this.mPlayerInfo.stats.savedPrevTierSpenderLevel == this.mPlayerInfo.stats.savedCurrentTierSpenderLevel)
				{
					VIPEventData currentActiveVIPEventData = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
					List<TierSpenderData> list = currentActiveVIPEventData.GetAllRewards().Values.ToList<TierSpenderData>();
					// Rewards are ordered by targetHC and indexed by the reached level; with
					// targets 100, 500 and 2000 and level 2, the 2000 entry is read. The level
					// must be below the number of rewards or the index throws.
					list.Sort((TierSpenderData x, TierSpenderData y) => x.targetHC.CompareTo(y.targetHC));
					TierSpenderData tierSpenderData = list[this.mPlayerInfo.stats.savedPrevTierSpenderLevel];
					if (tierSpenderData.lastReward)
					{
						this.mPlayerInfo.stats.AddToVIPEventRewardList(tierSpenderData.rewardID);
						currentActiveVIPEventData.GenerateFreeRewardIndex();
					}
				}
				this.mPlayerInfo.SaveImmediate();
				return;
			}
			this.UpdatePVE();
		}
	}

	/// <summary>
	/// Refreshes sale items now, then five seconds after the next full hour and every hour after.
	/// At 14:20:30 secondsIntoHour is 1230, so the first repeat comes after 2375 s, at 15:00:05.
	/// CancelInvoke first keeps repeated calls from stacking timers; the device clock
	/// (UnReliableUtcNow) is used.
	/// </summary>
	public void StartSalesItemsRefreshEveryHour()
	{
		this.SalesItemsRefresh();
		DateTime dateTime = global::Util.UnReliableUtcNow;
		long secondsIntoHour = dateTime.Minute * 60 + dateTime.Second;
		base.CancelInvoke("SalesItemsRefresh");
		base.InvokeRepeating("SalesItemsRefresh", (float)(3600L - secondsIntoHour + 5L), 3600f);
	}

	private void SalesItemsRefresh()
	{
		if (this.mShopData != null && this.mShopData.storeConfig != null)
		{
			this.mShopData.storeConfig.RefreshSaleItemsList();
		}
	}

	/// <summary>
	/// Repeats the VIP events on a whole-week cycle once they have all ended. Installed events are
	/// left out of the bounds, but the shift loop at the end moves every event, installed ones
	/// included.
	/// </summary>
	public void CheckAndUpdateVIPDatesForRepetetion()
	{
		DateTime now = global::Util.UnReliableUtcNow;
		DateTime earliestStart = DateTime.MaxValue;
		DateTime latestEnd = DateTime.MinValue;
		Dictionary<string, VIPEventData>.ValueCollection values = this.mData.vipEventData.Values;
		foreach (VIPEventData current in values)
		{
			if (!current.IsInstalledEvent)
			{
				if (current.StartDate < earliestStart)
				{
					earliestStart = current.StartDate;
				}
				if (current.EndDate > latestEnd)
				{
					latestEnd = current.EndDate;
				}
			}
		}
		// Acts only after the last event ended and when the bounds are ordered; with no
		// non-installed events the bounds stay at Max and Min and nothing moves.
		if (now > latestEnd && earliestStart < latestEnd)
		{
			double spanHours = (latestEnd - earliestStart).TotalHours;
			// Convert.ToInt64 rounds to the nearest whole hour, halves to even, so 59.5 h becomes
			// 60.
			long cycleHours = Convert.ToInt64(spanHours);
			long hoursPerWeek = 168L;
			// Rounds the span up to whole weeks of 168 hours; a span already a whole number of
			// weeks gets one more week: 60 h gives 168, 168 gives 336.
			cycleHours += hoursPerWeek - cycleHours % hoursPerWeek;
			DateTime cycleEnd = earliestStart + new TimeSpan(Convert.ToInt32(cycleHours / 24L), Convert.ToInt32(cycleHours % 24L), 0, 0);
			TimeSpan timeSpan = now - cycleEnd;
			long secondsSinceCycleEnd = Convert.ToInt64(timeSpan.TotalSeconds);
			long cycleSeconds = cycleHours * 3600L;
			// Ceiling of elapsed time over cycle length. Example: start at hour 0, end at hour 60,
			// cycle 168; now at hour 240 is 72 h past cycleEnd, so (259200 + 604799) / 604800 = 1
			// and every date moves 168 h ahead. If now is still before cycleEnd, the numerator
			// stays below one cycle and the count is 0.
			long cyclesToAdd = (secondsSinceCycleEnd + (cycleSeconds - 1L)) / cycleSeconds;
			long shiftHours = cycleHours * cyclesToAdd;
			// Splits the shift into days and leftover hours, e.g. 336 h becomes 14 days and 0
			// hours.
			TimeSpan shift = new TimeSpan(Convert.ToInt32(shiftHours / 24L), Convert.ToInt32(shiftHours % 24L), 0, 0);
			foreach (VIPEventData current2 in values)
			{
				current2.StartDate += shift;
				current2.EndDate += shift;
			}
		}
	}

	/// <summary>
	/// Lifts the wait set by UpdatePVE and restarts the hourly PvE date check.
	/// </summary>
	public void OnPVEXmlReloaded()
	{
		this.waitTillXMLsAreRefreshed = false;
		this.StartPVEEventsRefreshEveryHour();
	}

	/// <summary>
	/// Same hourly timing as StartSalesItemsRefreshEveryHour, five seconds past each hour.
	/// </summary>
	public void StartPVEEventsRefreshEveryHour()
	{
		this.CheckAndUpdatePVEDatesForRepetetion();
		DateTime dateTime = global::Util.UnReliableUtcNow;
		long secondsIntoHour = dateTime.Minute * 60 + dateTime.Second;
		base.CancelInvoke("CheckAndUpdatePVEDatesForRepetetion");
		base.InvokeRepeating("CheckAndUpdatePVEDatesForRepetetion", (float)(3600L - secondsIntoHour + 5L), 3600f);
	}

	/// <summary>
	/// Same week-cycle shift as the VIP check, but over every global assault event and with server
	/// time. Without server time it returns early and leaves CheckedPVEDatesWithOnlineTime false,
	/// so UpdatePVE tries again next frame.
	/// </summary>
	private void CheckAndUpdatePVEDatesForRepetetion()
	{
		this.CheckedPVEDatesWithOnlineTime = false;
		if (!global::Util.IsServerTimeAvailable())
		{
			return;
		}
		DateTime reliableUtcNow = global::Util.ReliableUtcNow;
		this.CheckedPVEDatesWithOnlineTime = true;
		// A successful check also ends any wait for an XML reload.
		this.waitTillXMLsAreRefreshed = false;
		DateTime earliestStart = DateTime.MaxValue;
		DateTime latestEnd = DateTime.MinValue;
		Dictionary<string, GlobalAssaultEventData>.ValueCollection values = this.mData.globalAssaultEventData.Values;
		foreach (GlobalAssaultEventData current in values)
		{
			if (current.StartDate < earliestStart)
			{
				earliestStart = current.StartDate;
			}
			if (current.EndDate > latestEnd)
			{
				latestEnd = current.EndDate;
			}
		}
		if (reliableUtcNow > latestEnd && earliestStart < latestEnd)
		{
			double spanHours = (latestEnd - earliestStart).TotalHours;
			long cycleHours = Convert.ToInt64(spanHours);
			long hoursPerWeek = 168L;
			cycleHours += hoursPerWeek - cycleHours % hoursPerWeek;
			DateTime cycleEnd = earliestStart + new TimeSpan(Convert.ToInt32(cycleHours / 24L), Convert.ToInt32(cycleHours % 24L), 0, 0);
			TimeSpan timeSpan = reliableUtcNow - cycleEnd;
			long secondsSinceCycleEnd = Convert.ToInt64(timeSpan.TotalSeconds);
			long cycleSeconds = cycleHours * 3600L;
			long cyclesToAdd = (secondsSinceCycleEnd + (cycleSeconds - 1L)) / cycleSeconds;
			long shiftHours = cycleHours * cyclesToAdd;
			TimeSpan shift = new TimeSpan(Convert.ToInt32(shiftHours / 24L), Convert.ToInt32(shiftHours % 24L), 0, 0);
			foreach (GlobalAssaultEventData current2 in values)
			{
				current2.StartDate += shift;
				current2.EndDate += shift;
			}
		}
	}

	/// <summary>
	/// Gates run in order: the date check, player and wait flag, screen and game mode, front end
	/// only, network, then server time; any failing gate ends the frame's PvE work.
	/// </summary>
	private void UpdatePVE()
	{
		if (!this.CheckedPVEDatesWithOnlineTime)
		{
			this.CheckAndUpdatePVEDatesForRepetetion();
		}
		if (this.mPlayerInfo == null || this.waitTillXMLsAreRefreshed)
		{
			return;
		}
		if (this.Nui.screen == null || this.CurrentGameMode == null)
		{
			return;
		}
		if (this.CurrentGameMode.Mode != GameMode.eMode.FrontEnd)
		{
			return;
		}
		if (!Singleton<InternetReachability>.Instance.Reachable)
		{
			return;
		}
		if (!global::Util.IsServerTimeAvailable())
		{
			return;
		}
		// Victory-point levels are awarded one per frame, with a popup, rewards and a save, until
		// the previous level catches up.
		if (this.mPlayerInfo.stats.earnedVPLevel > this.mPlayerInfo.stats.earnedVPLevel_Prev)
		{
			this.mPlayerInfo.stats.earnedVPLevel_Prev += 1;
			TierSpenderLevelUp.Open(false, false, false);
			this.mPlayerInfo.stats.GiveVPEarningLevelUpRewards();
			this.mPlayerInfo.SaveImmediate();
			return;
		}
		this.pveEventData = Singleton<MissionManager>.Instance.GetSavedPVEEventData();
		// A saved event with no bucket (id below 0) whose tier is not valid is swapped for a valid
		// event from the XML, with its save data and query state reset.
		if (this.pveEventData != null && this.mPlayerInfo.stats.GlobalAssaultBucketId < 0L && !this.pveEventData.IsValidTier())
		{
			this.pveEventData = Singleton<MissionManager>.Instance.GetAValidPVEEventFromXML();
			if (this.pveEventData != null)
			{
				this.mPlayerInfo.stats.PveEventName = this.pveEventData.id;
				Singleton<MissionManager>.Instance.ResetPVESaveData();
				this.mPlayerInfo.stats.pveRankQueryState = 0;
				this.mPlayerInfo.SaveImmediate();
			}
		}
		if (this.pveEventData != null)
		{
			// State numbers match PVERankQueryState: 0 None, 1 NeedToGivePrize, 2 SentQuery, 3
			// GiveConsolationPrize, 4 GiveNormalPrize, 5 PrizesGiven. Once the saved event stops
			// being valid, state 1 sends the rank query, 2 waits for its callback, 3 and 4 show
			// results and move to 5, and 5 and 0 clear the event name.
			if (!this.pveEventData.IsValidEvent())
			{
				if (this.mPlayerInfo.stats.pveRankQueryState == 1)
				{
					this.TryGetRank();
				}
				else if (this.mPlayerInfo.stats.pveRankQueryState == 4)
				{
					// State 4, rank known: with more VP than the minimum and a rank below the
					// table's maximum, the reward screen opens and rank rewards are given; VP at
					// or under the minimum opens the no-reward screen; enough VP with too high a
					// rank shows nothing. Each path ends at state 5.
					long maxRankInPVELeaderboardTable = Singleton<MissionManager>.Instance.GetMaxRankInPVELeaderboardTable(this.pveEventData.id);
					long rank = this.mPlayerInfo.stats.GetGlobalAssaultRank();
					double mPVE_MinVP_needed = global::ABTestingParameters.mPVE_MinVP_needed;
					if ((double)this.mPlayerInfo.stats.victoryPointPerEvent > mPVE_MinVP_needed && rank < maxRankInPVELeaderboardTable)
					{
						PVERewardsScreen pVERewardsScreen = PVERewardsScreen.Open();
						pVERewardsScreen.Init(this.mPlayerInfo.stats.PveEventName, true, false);
						this.mPlayerInfo.stats.GiveLeaderboardRewards(this.mPlayerInfo.stats.GetGlobalAssaultRank());
					}
					else if ((double)this.mPlayerInfo.stats.victoryPointPerEvent <= mPVE_MinVP_needed)
					{
						PVERewardsScreen pVERewardsScreen2 = PVERewardsScreen.Open();
						pVERewardsScreen2.Init(this.mPlayerInfo.stats.PveEventName, false, false);
					}
					this.mPlayerInfo.stats.pveRankQueryState = 5;
					this.mPlayerInfo.stats.PveEventName = string.Empty;
					this.mPlayerInfo.SaveImmediate();
				}
				else if (this.mPlayerInfo.stats.pveRankQueryState == 3)
				{
					// State 3, rank query failed: same tests, but the screen gets the consolation
					// flag and rewards are given with rank -1.
					long maxRankInPVELeaderboardTable2 = Singleton<MissionManager>.Instance.GetMaxRankInPVELeaderboardTable(this.pveEventData.id);
					long rank2 = this.mPlayerInfo.stats.GetGlobalAssaultRank();
					double mPVE_MinVP_needed2 = global::ABTestingParameters.mPVE_MinVP_needed;
					if ((double)this.mPlayerInfo.stats.victoryPointPerEvent > mPVE_MinVP_needed2 && rank2 < maxRankInPVELeaderboardTable2)
					{
						PVERewardsScreen pVERewardsScreen3 = PVERewardsScreen.Open();
						pVERewardsScreen3.Init(this.mPlayerInfo.stats.PveEventName, false, true);
						this.mPlayerInfo.stats.GiveLeaderboardRewards(-1L);
					}
					else if ((double)this.mPlayerInfo.stats.victoryPointPerEvent <= mPVE_MinVP_needed2)
					{
						PVERewardsScreen pVERewardsScreen4 = PVERewardsScreen.Open();
						pVERewardsScreen4.Init(this.mPlayerInfo.stats.PveEventName, false, false);
					}
					this.mPlayerInfo.stats.pveRankQueryState = 5;
					this.mPlayerInfo.stats.PveEventName = string.Empty;
					this.mPlayerInfo.SaveImmediate();
				}
				else if (this.mPlayerInfo.stats.pveRankQueryState == 5)
				{
					this.mPlayerInfo.stats.PveEventName = string.Empty;
					// State 5 goes back to 0 without a save here; the next save writes it.
					this.mPlayerInfo.stats.pveRankQueryState = 0;
				}
				else if (this.mPlayerInfo.stats.pveRankQueryState == 0)
				{
					this.mPlayerInfo.stats.PveEventName = string.Empty;
				}
			}
			else if (this.mPlayerInfo.stats.WeaponTrialCompleted)
			{
				// While the event is valid and the trial is done: before the reset time the popup
				// is shown once; after it, the reset time moves one configured period ahead and
				// both flags clear. Ticks are 100 ns units, so 24 hours adds 864,000,000,000
				// ticks.
				long ticks = global::Util.ReliableUtcNow.Ticks;
				long num = this.mPlayerInfo.stats.weaponTrialNextResetTime - ticks;
				if (num > 0L)
				{
					if (!this.mPlayerInfo.stats.weaponTrialPopupShown)
					{
						this.mPlayerInfo.stats.weaponTrialPopupShown = true;
						this.mPlayerInfo.SaveImmediate();
						WeaponTrialPopup.Open();
					}
				}
				else
				{
					int mWeaponTrialResetTimeInHours = global::ABTestingParameters.mWeaponTrialResetTimeInHours;
					StatsSave.Controller stats = this.mPlayerInfo.stats;
					stats.weaponTrialNextResetTime += TimeSpan.FromHours((double)mWeaponTrialResetTimeInHours).Ticks;
					this.mPlayerInfo.stats.WeaponTrialCompleted = false;
					this.mPlayerInfo.stats.weaponTrialPopupShown = false;
					this.mPlayerInfo.SaveImmediate();
				}
			}
		}
		else
		{
			// No saved event: the XML is searched for a new one at most once per minute of real
			// time.
			if (this._timeToCheckPVEEvent > Time.realtimeSinceStartup)
			{
				return;
			}
			this._timeToCheckPVEEvent = Time.realtimeSinceStartup + 60f;
			this.pveEventData_new = Singleton<MissionManager>.Instance.GetAValidPVEEventFromXML();
			if (this.pveEventData_new != null)
			{
				// A new event is adopted when no name is set or the state is 5, 1 or 0; in states
				// 2, 3 and 4 the old name stays. The state is set to 0 and saved either way.
				if (string.IsNullOrEmpty(this.mPlayerInfo.stats.PveEventName) || this.mPlayerInfo.stats.pveRankQueryState == 5)
				{
					this.mPlayerInfo.stats.PveEventName = this.pveEventData_new.id;
					this.mPlayerInfo.stats.GlobalAssaultBucketId = -1L;
					Singleton<MissionManager>.Instance.ResetPVESaveData();
				}
				else if (this.mPlayerInfo.stats.pveRankQueryState == 1 || this.mPlayerInfo.stats.pveRankQueryState == 0)
				{
					this.mPlayerInfo.stats.PveEventName = this.pveEventData_new.id;
					this.mPlayerInfo.stats.GlobalAssaultBucketId = -1L;
					Singleton<MissionManager>.Instance.ResetPVESaveData();
				}
				this.mPlayerInfo.stats.pveRankQueryState = 0;
				this.mPlayerInfo.SaveImmediate();
			}
			else
			{
				// With no valid event in the XML, PvE updates pause until OnPVEXmlReloaded or a
				// date check with server time clears the flag.
				this.mPlayerInfo.stats.PveEventName = string.Empty;
				this.waitTillXMLsAreRefreshed = true;
			}
		}
	}

	/// <summary>
	/// Sends the rank query only with event data, a nickname and a bucket id of 0 or more, then
	/// moves to state 2 and saves. Otherwise the first missing piece is logged, the state stays 1
	/// and UpdatePVE tries again on a later frame.
	/// </summary>
	private void TryGetRank()
	{
		GlobalAssaultEventData globalAssaultEventData = null;
		if (this.mData.globalAssaultEventData.ContainsKey(this.mPlayerInfo.stats.PveEventName))
		{
			globalAssaultEventData = this.mData.globalAssaultEventData[this.mPlayerInfo.stats.PveEventName];
		}
		long globalAssaultBucketId = this.mPlayerInfo.stats.GlobalAssaultBucketId;
		string globalAssaultNickName = this.mPlayerInfo.stats.GetGlobalAssaultNickName();
		if (globalAssaultEventData != null && !string.IsNullOrEmpty(globalAssaultNickName) && globalAssaultBucketId >= 0L)
		{
			Singleton<RDSWrapper>.Instance.GetRank(globalAssaultEventData.id, globalAssaultBucketId, globalAssaultNickName, new Action<bool, long>(this.GetRankCallback));
			this.mPlayerInfo.stats.pveRankQueryState = 2;
			this.mPlayerInfo.SaveImmediate();
		}
		else if (globalAssaultBucketId < 0L)
		{
			UnityEngine.Debug.LogError("bucketID is incorrect,while querying rank");
		}
		else if (string.IsNullOrEmpty(globalAssaultNickName))
		{
			UnityEngine.Debug.LogError("invalid nick while querying rank");
		}
		else if (globalAssaultEventData == null)
		{
			UnityEngine.Debug.LogError("invalid data(null), while querying rank");
		}
	}

	/// <summary>
	/// Success with rank 0 or more moves to state 4 and stores the rank; failure moves to 3;
	/// success with a negative rank leaves state 2, which PostLoadConfig turns back into 1 on the
	/// next start. Saves in every case.
	/// </summary>
	private void GetRankCallback(bool success, long rank)
	{
		if (success)
		{
			if (rank >= 0L)
			{
				this.mPlayerInfo.stats.pveRankQueryState = 4;
				this.mPlayerInfo.stats.SetGlobalAssaultRank(rank);
			}
		}
		else
		{
			this.mPlayerInfo.stats.pveRankQueryState = 3;
		}
		this.mPlayerInfo.SaveImmediate();
	}

	/// <summary>
	/// Runs after every Update, so time control and the game mode see this frame's changes.
	/// </summary>
	private void LateUpdate()
	{
		if (this.mTimeControl != null)
		{
			this.mTimeControl.LateUpdate();
		}
		if (this.mGameMode != null)
		{
			this.mGameMode.LateUpdate();
		}
	}

	private void OnApplicationFocus(bool focus)
	{
		DebugLog.Print(string.Format("Main.OnApplicationFocus: {0}.", focus));
	}

	private void OnApplicationPause(bool pause)
	{
		DebugLog.Print(string.Format("Main.OnApplicationPause: {0}.", pause));
		// Plugins get background and foreground events only once initialised.
		if (Singleton<PluginManager>.Exists && Singleton<PluginManager>.Instance.IsInitialized)
		{
			if (pause)
			{
				Singleton<PluginManager>.Instance.ApplicationEnteredBackground();
			}
			else
			{
				Singleton<PluginManager>.Instance.ApplicationEnteredForeground();
			}
		}
		// On resume, purchases are re-validated only while the bank popup flag is set.
		if (!pause && this.m_isBankPopupShown)
		{
			this.mShopData.ValidateIAPs();
		}
		if (!pause)
		{
			this.mIsGameResumed = true;
		}
	}

	public void OnNotificationChanged(bool isEnabled)
	{
		this.mRobocopSettings.Notifications = isEnabled;
	}

	public bool GetNotificationSetting()
	{
		return this.mRobocopSettings.Notifications;
	}

	private void OnDrawGizmos()
	{
		if (!Globals.sDrawGizmos)
		{
			return;
		}
		HdPenManager.Show3dPens();
	}

	/// <summary>
	/// Returns null for a side that has no anchor.
	/// </summary>
	public UIAnchor GetUIAnchorBySide(UIAnchor.Side side)
	{
		UIAnchor result;
		if (!this.mAnchorDict.TryGetValue(side, out result))
		{
			return null;
		}
		return result;
	}

	/// <summary>
	/// When CanResetLoadingBundleCount is set, job counts are cleared with 40 for MainGame scenes
	/// and 10 for others. The scene itself loads in InternalLoadScene once AssetValidator has
	/// checked for updates. Sound is muted and the loading screen shown meanwhile. The flag is set
	/// back to true afterwards, so setting it false affects only the next call.
	/// </summary>
	public void LoadScene(string sceneName)
	{
		if (this.CanResetLoadingBundleCount)
		{
			SceneData dataById = Singleton<HdSceneDataManager>.Instance.GetDataById(sceneName);
			BundleManager.Instance.ClearLoadJobCounts((dataById.Mode != GameMode.eMode.MainGame) ? 10 : 40);
		}
		Singleton<AssetValidator>.Instance.CheckAndDownloadUpdates(new AssetValidator.OnCacheUpdate(this.InternalLoadScene), sceneName);
		global::Zenmetor.SoundManager.SoundManager.Instance.VolumeSounds = 0f;
		this.ShowLoadingScreen(true);
		this.CanResetLoadingBundleCount = true;
	}

	/// <summary>
	/// Creates the game mode for an already loaded scene, after the same update check as LoadScene.
	/// </summary>
	public void CreateGameMode(string sceneName)
	{
		Singleton<AssetValidator>.Instance.CheckAndDownloadUpdates(new AssetValidator.OnCacheUpdate(this.InternalCreateGameMode), sceneName);
	}

	public void LoadABTestingDataAndXmls()
	{
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("ABTestingFiles.xml"), new BundleManager.LoadAssetCallback(this.OnABTestingDataLoaded), BundleJob.AssetType.Config);
	}

	/// <summary>
	/// Parses the file list into ABTestingFilesData, then starts the main XML loads.
	/// </summary>
	private void OnABTestingDataLoaded(object assetData, string assetPath)
	{
		HdDebug.Assert(assetData != null, " cannot load abtestinglist");
		TextAsset assetData2 = assetData as TextAsset;
		HdXmlReader hdXmlReader = new HdXmlReader(assetData2, assetPath);
		XmlDocument doc = hdXmlReader.GetDoc();
		this.mABTestingFilesData = new ABTestingFilesData(doc);
		this.LoadXmlData();
	}

	/// <summary>
	/// Starts the async config loads and builds the core systems at once. Events is created before
	/// Statistics, AppGame, Data and InvasionManager because each is handed it in Init, and the
	/// tutorial-finished handler is hooked here.
	/// </summary>
	private void LoadXmlData()
	{
		global::Zenmetor.SoundManager.SoundManager.StartLoadingMainAudioBundles();
		Singleton<HdLocalizationManager>.Instance.StartLoad(true);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("SceneData.xml"), new BundleManager.LoadAssetCallback(Singleton<HdSceneDataManager>.Instance.OnDataLoaded), BundleJob.AssetType.Config);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("PlatformSettings.xml"), new BundleManager.LoadAssetCallback(Singleton<HdPlatform>.Instance.OnDataLoaded), BundleJob.AssetType.Config);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("Plugins.xml"), new BundleManager.LoadAssetCallback(Singleton<PluginManager>.Instance.OnDataLoaded), BundleJob.AssetType.Config);
		Singleton<ProfanityChecker>.Instance.LoadProfaneNames();
		this.mTimeControl = new TimeControl();
		this.mEvents = new Events();
		this.mStatistics = new Statistics();
		this.mStatistics.Init(this.mEvents);
		this.mVisual = new Visual();
		this.mRobocopSettings = new Settings();
		this.mQualitySetter = new QualitySetter();
		this.mAppGame = new AppGame();
		this.mAppGame.Init(this.mEvents);
		this.mData = new Data();
		this.mData.Init(this.mEvents);
		this.mShopData = new ShopData();
		this.mShopData.LoadConfig();
		this.mEvents.onFinishTutorial += new Action(this.OnTutorialFinished);
		Singleton<InvasionManager>.Instance.Init(this.mEvents);
	}

	/// <summary>
	/// Needs LoadXmlData to have run, since it uses mShopData and mData. Creates PlayerInfo,
	/// finishes shop setup, builds base-defense data and starts the asset validator with the
	/// "cache_update_time_in_min" setting.
	/// </summary>
	public void PostLoadConfig()
	{
		Singleton<PluginManager>.Instance.InitPostConfigLoadPlugins();
		if (!DailyBonusManager.Exists())
		{
			base.gameObject.AddComponent<DailyBonusManager>();
		}
		this.mPlayerInfo = new PlayerInfo();
		this.mPlayerInfo.statistics.SaveStartGameTime();
		this.mShopData.PostLoad();
		this.mShopData.Init();
		this.RefreshBaseDefenseData();
		Singleton<InvasionManager>.Instance.PostLoad();
		Singleton<AssetValidator>.Instance.Start(this.Settings.GetFloat("cache_update_time_in_min"));
		// A rank query still in flight when the profile was saved (state 2) is set back to 1 so
		// UpdatePVE sends it again.
		if (this.mPlayerInfo.stats.pveRankQueryState == 2)
		{
			this.mPlayerInfo.stats.pveRankQueryState = 1;
		}
	}

	/// <summary>
	/// Returns with an assert if any input table is missing. Otherwise it rebuilds the perk
	/// manager, orders upgrades by base level, links each node to its previous node, records the
	/// highest base level and grants default nodes the player lacks.
	/// </summary>
	private void RefreshBaseDefenseData()
	{
		if (Main.Instance == null || this.mPlayerInfo == null || this.mPlayerInfo.baseDefenseUpgrades == null || this.mData.baseDefenseModules == null || this.mData.baseDefenseModuleUpgrades == null || this.mData.perkPropsTableData == null)
		{
			HdDebug.Assert(false, "Base defense data is not fully loaded yet, but we are trying Refresh the data.");
			return;
		}
		this._perkManager = new TPerkManager();
		this._perkManager.ReInit();
		Dictionary<string, BaseDefenseUpgradeNode> upgrades = Main.Instance.Data.baseDefenseModuleUpgrades;
		// The ordered pairs are copied into a new dictionary that is stored as the sorted-by-tier
		// table.
		IOrderedEnumerable<KeyValuePair<string, BaseDefenseUpgradeNode>> source = upgrades.OrderBy((KeyValuePair<string, BaseDefenseUpgradeNode> x) => x.Value.baseLevel);
		Dictionary<string, BaseDefenseUpgradeNode> dictionary = source.ToDictionary((KeyValuePair<string, BaseDefenseUpgradeNode> x) => x.Key, (KeyValuePair<string, BaseDefenseUpgradeNode> x) => x.Value);
		Main.Instance.Data.baseDefenseModuleUpgradesSortedByTier = dictionary;
		HdDebug.Assert(dictionary != null && dictionary.Count > 0);
		int maxBaseLevel = 0;
		int previousBaseLevel = 0;
		foreach (string current in dictionary.Keys)
		{
			BaseDefenseUpgradeNode baseDefenseUpgradeNode = dictionary[current];
			// Levels must start at 1 and rise by at most one per node: 1, 1, 2, 3 passes, while 1,
			// 3 trips the assert since previousBaseLevel starts at 0.
			if (baseDefenseUpgradeNode.baseLevel < 1 || baseDefenseUpgradeNode.baseLevel > previousBaseLevel + 1)
			{
				HdDebug.Assert(false, "Error is Base defense XML with tiers ");
			}
			if (!string.IsNullOrEmpty(baseDefenseUpgradeNode.previousNodeID))
			{
				// The previous node is looked up in the unsorted table; the indexer throws if its
				// ID is missing. It must share the base level and module, and the two nodes are
				// then linked both ways.
				BaseDefenseUpgradeNode baseDefenseUpgradeNode2 = this.mData.baseDefenseModuleUpgrades[baseDefenseUpgradeNode.previousNodeID];
				HdDebug.Assert(baseDefenseUpgradeNode2 != null && baseDefenseUpgradeNode2.baseLevel == baseDefenseUpgradeNode.baseLevel && baseDefenseUpgradeNode2.moduleId == baseDefenseUpgradeNode.moduleId);
				baseDefenseUpgradeNode2.SetNextNode(baseDefenseUpgradeNode);
				baseDefenseUpgradeNode.SetPreviousNode(baseDefenseUpgradeNode2);
			}
			baseDefenseUpgradeNode.Init();
			previousBaseLevel = baseDefenseUpgradeNode.baseLevel;
			if (baseDefenseUpgradeNode.baseLevel > maxBaseLevel)
			{
				maxBaseLevel = baseDefenseUpgradeNode.baseLevel;
			}
		}
		this.PlayerInfo.baseDefenseUpgrades.BaseDefenseMaxBaseLevel = maxBaseLevel;
		HdDebug.Assert(this.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel() >= 1 && this.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel() <= this.PlayerInfo.baseDefenseUpgrades.BaseDefenseMaxBaseLevel);
		// Default nodes of each module that the player does not yet own are granted.
		foreach (string current2 in this.mData.baseDefenseModules.Keys)
		{
			List<BaseDefenseUpgradeNode> defaultNodes = this.mData.baseDefenseModules[current2].GetDefaultNodes();
			if (defaultNodes != null)
			{
				if (defaultNodes.Count > 0)
				{
					foreach (BaseDefenseUpgradeNode current3 in defaultNodes)
					{
						if (!this.PlayerInfo.baseDefenseUpgrades.HasUpgradeNodeID(current3.id))
						{
							current3.Give();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Migrates tutorial fields. Unfinished main tutorial with no upgrade state: a profile that had
	/// begun the tutorial is reset and the upgrade tutorial set to its start. Finished main
	/// tutorial with no upgrade state: the upgrade tutorial is marked final. The profile is saved
	/// before the tutorial component is added and the VIP event chosen.
	/// </summary>
	public void PostProfileLoad()
	{
		if (this.mPlayerInfo.stats.tutorialState != global::Tutorial.FinalStateName)
		{
			if (string.IsNullOrEmpty(this.mPlayerInfo.stats.upgradeTutorialState))
			{
				if (!string.IsNullOrEmpty(this.mPlayerInfo.stats.tutorialState))
				{
					this.ResetGameAndData();
				}
				this.mPlayerInfo.stats.upgradeTutorialState = global::Tutorial.UpgradeStateName;
			}
		}
		else if (string.IsNullOrEmpty(this.mPlayerInfo.stats.upgradeTutorialState))
		{
			this.mPlayerInfo.stats.upgradeTutorialState = global::Tutorial.FinalStateName;
		}
		if (this.mPlayerInfo.stats.resistanceBaseTutorialState != global::Tutorial.FinalStateName)
		{
			// Base-defense popups shown are counted from zero until the base tutorial is finished.
			this.mPlayerInfo.stats.BDPopupsShown = 0;
		}
		this.mPlayerInfo.SaveImmediate();
		this.mTutorial = base.gameObject.AddComponent<Tutorial>();
		this.mTutorial.Init();
		Singleton<MissionManager>.Instance.SetCurrentActiveVIPEventData();
		if (Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData() != null)
		{
			GameAnalytics.LogTieredSpenderSessionStart();
		}
		Singleton<PluginManager>.Instance.Mopub.SetTutorialState();
		this.m_isProfileLoaded = true;
	}

	/// <summary>
	/// Server time is set up last because it reads its URL from the settings loaded on the line
	/// above.
	/// </summary>
	public void OnSettingsLoaded(object data, string filePath)
	{
		this.mSettings.OnDataLoaded(data, filePath);
		Singleton<HdLocalizationManager>.Instance.InitFromSettings();
		this.ServerTimeInit();
	}

	public void OnCacheRefreshDone()
	{
		if (this.mGameMode != null && this.mGameMode is FrontEnd)
		{
			(this.mGameMode as FrontEnd).OnCacheRefreshDone();
		}
	}

	public void ShowBuildInfoPanel(bool useChina)
	{
	}

	private void ServerTimeInit()
	{
		// An empty URL falls back to ServerTime's default setup; otherwise that SNTP server is
		// used.
		string text = this.mSettings.GetString("servertime_plugin_sntp_url").Value;
		if (string.IsNullOrEmpty(text))
		{
			ServerTime.Init(true);
		}
		else
		{
			ServerTime.Init(true, new ServerTimeDefaultSNTPClient(text));
		}
	}

	/// <summary>
	/// Only one network popup at a time: calls are ignored while mNetworkPopup is set, and it stays
	/// set until DestroyNetworkPopup runs. Without a callback, OK destroys the popup; with one, OK
	/// runs only the callback.
	/// </summary>
	public void ShowNetworkPopup(string title, string desc, Action callback)
	{
		if (this.mNetworkPopup == null)
		{
			this.mNetworkPopup = InfoPopup.Open();
			Vector3 vector = this.mNetworkPopup.gameObject.transform.position;
			// Moves the popup to z -100, keeping x and y.
			this.mNetworkPopup.gameObject.transform.position = new Vector3(vector.x, vector.y, -100f);
			this.mNetworkPopup.Init(title, desc);
			if (callback != null)
			{
				this.mNetworkPopup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"), UIMainButton.Style.Positive, callback, false);
			}
			else
			{
				this.mNetworkPopup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"), UIMainButton.Style.Positive, new Action(this.DestroyNetworkPopup), false);
			}
		}
	}

	public void DestroyNetworkPopup()
	{
		if (this.mNetworkPopup != null)
		{
			this.mNetworkPopup.Close();
		}
		this.mNetworkPopup = null;
	}

	/// <summary>
	/// Both overloads need Main.Instance to be set.
	/// </summary>
	public static void GC()
	{
		Main.Instance.StartGC(null);
	}

	public static void GC(Main.GCCompletedDelegate onGCCompleted)
	{
		Main.Instance.StartGC(onGCCompleted);
	}

	public static bool Exists
	{
		get
		{
			return Main.sInstance != null;
		}
	}

	public static Main Instance
	{
		get
		{
			return Main.sInstance;
		}
	}

	private void OnAllAssetsLoaded()
	{
		if (this.mTutorial != null)
		{
			this.mTutorial.OnAllAssetsLoaded();
		}
	}

	/// <summary>
	/// The screen shows while a scene loads or the count is above 0. The scene bar reads 0 while
	/// waiting, starting or unloading, the loader's progress while loading and 1 when idle or
	/// finished, but stays at 0 unless the asset validator is idle and a scene is loading. The data
	/// bar is done jobs over presumed jobs, e.g. 15 of 40 gives 0.375.
	/// </summary>
	private void UpdateLoadingScreen()
	{
		if (this.mIsLoadingScene || this.mShowLoadingScreen > 0)
		{
			if (!this.mLoadingScreen.Visible)
			{
				this.mLoadingScreen.Visible = true;
			}
			this.mLoadingScreen.RefreshData();
			float sceneProgress = 1f;
			switch (this.mSceneLoader.GetLoadState())
			{
			case SceneLoader.eState.WaitingForBunles:
			case SceneLoader.eState.StartLoading:
			case SceneLoader.eState.UnloadingCurrentScene:
				sceneProgress = 0f;
				break;
			case SceneLoader.eState.Idle:
			case SceneLoader.eState.Finished:
				sceneProgress = 1f;
				break;
			case SceneLoader.eState.Loading:
				sceneProgress = this.mSceneLoader.GetProgress();
				break;
			}
			if (Singleton<AssetValidator>.Instance.State == AssetValidator.eState.Idle && this.mIsLoadingScene)
			{
				this.mLoadingScreen.UpdateSceneProgress(sceneProgress);
			}
			else
			{
				this.mLoadingScreen.UpdateSceneProgress(0f);
			}
			this.mLoadingScreen.UpdateDataProgress((float)BundleManager.Instance.DoneJobCount / (float)BundleManager.Instance.PresumedJobCountForLoad);
		}
		else if (this.mLoadingScreen.Visible)
		{
			this.mLoadingScreen.Visible = false;
		}
	}

	private void UpdateGame()
	{
		Singleton<MissionManager>.Instance.Update();
		if (this.mGameMode != null)
		{
			this.mGameMode.Update(this.mDeltaTime);
		}
		Singleton<ParticlePool>.Instance.Update();
	}

	/// <summary>
	/// Replaces the game mode with one matching the scene's mode: 30 fps for MainGame, 60 for the
	/// rest. It then waits for the bundle manager and holds one loading-screen show, which Update
	/// releases once assets are loaded.
	/// </summary>
	private void InternalCreateGameMode(string sceneName)
	{
		this.DestroyGameMode();
		this.mCurrentSceneData = Singleton<HdSceneDataManager>.Instance.GetDataById(sceneName);
		HdDebug.Assert(this.mCurrentSceneData != null, string.Format(" Scendata for {0} scene is null", sceneName));
		int targetFrameRate = 60;
		switch (this.mCurrentSceneData.Mode)
		{
		case GameMode.eMode.FrontEnd:
			this.mGameMode = new FrontEnd();
			break;
		case GameMode.eMode.MainGame:
			this.mGameMode = new MainGame();
			targetFrameRate = 30;
			break;
		case GameMode.eMode.Store:
			this.mGameMode = new FrontEndStore();
			break;
		case GameMode.eMode.LevelSelect:
			this.mGameMode = new LevelSelect();
			break;
		case GameMode.eMode.StoryMissionSelect:
			this.mGameMode = new MissionSelect();
			break;
		case GameMode.eMode.LTMMissionSelect:
			this.mGameMode = new LTMMissionSelect();
			break;
		default:
			HdDebug.Assert(false, "Wrong Game mode");
			break;
		}
		Application.targetFrameRate = targetFrameRate;
		HdDebug.Log(" Created GameMode : " + this.mGameMode.Mode.ToString());
		this.mWaitForBundleManager = true;
		this.ShowLoadingScreen(true);
	}

	/// <summary>
	/// MainGame scenes go through StartLoadingFromBundles when the bundle manager loads from
	/// bundles; every other case uses StartLoading. Update polls the loader while mIsLoadingScene
	/// is set.
	/// </summary>
	private void InternalLoadScene(string sceneName)
	{
		this.DestroyGameMode();
		HdUtils.calcuateAndPrintOutMemory(" before Loading Scene " + sceneName);
		this.mLoadingSceneName = sceneName;
		List<string> list = new List<string>();
		list.Add(this.mLoadingSceneName);
		SceneData dataById = Singleton<HdSceneDataManager>.Instance.GetDataById(this.mLoadingSceneName);
		if (this.mSceneLoader != null)
		{
			if (dataById.Mode == GameMode.eMode.MainGame && BundleManager.Instance.LoadAssetsFromBundles)
			{
				this.mSceneLoader.StartLoadingFromBundles(this.mLoadingSceneName, list);
			}
			else
			{
				this.mSceneLoader.StartLoading(list);
			}
		}
		this.mIsLoadingScene = true;
	}

	public void WaitForLoadingAndPlayBGM(string name)
	{
		base.StartCoroutine(this.PlayBGMAfterLoad(name));
	}

	/// <summary>
	/// Checks once per frame until the loading screen is gone, then starts the music load.
	/// </summary>
	private IEnumerator PlayBGMAfterLoad(string name)
	{
		while (this.IsShowingLoadingScreen)
		{
			yield return null;
		}
		this.LoadAndPlayBGM(name);
		yield break;
	}

	/// <summary>
	/// Lowercases the audio path and strips "assets/resources/" to find its bundle, e.g.
	/// "Assets/Resources/Audio/Theme.ogg" becomes "audio/theme.ogg". The previous music bundle
	/// handle is released first. The callback plays mCurrentBGM, so when two requests overlap, the
	/// later name plays.
	/// </summary>
	private void LoadAndPlayBGM(string name)
	{
		this.mCurrentBGM = name;
		SoundManagerImplementation soundManager = global::Zenmetor.SoundManager.SoundManager.Instance as SoundManagerImplementation;
		string audioPath = soundManager.GetAudioPath(name);
		string pathWithoutResources = audioPath.ToLower().Replace("assets/resources/", string.Empty);
		string owningBundle = BundleManager.Instance.GetOwningBundle(pathWithoutResources);
		if (this.mBgmBundleHandle != null)
		{
			this.mBgmBundleHandle.Release();
			this.mBgmBundleHandle = null;
		}
		this.mBgmBundleHandle = new BundleHandle(name);
		BundleManager.Instance.LoadBundleAsync(owningBundle, new BundleManager.LoadBundleCallback(this.OnBGMAudioBundleLoaded), this.mBgmBundleHandle, BundleJob.AssetType.Audio);
	}

	private void OnBGMAudioBundleLoaded(string name)
	{
		App.Instance.StopMusic();
		App.Instance.PlayMusic(this.mCurrentBGM);
	}

	private void DestroyGameMode()
	{
		if (this.mGameMode != null)
		{
			HdDebug.Log(" DestroyGameMode " + this.mGameMode.Mode.ToString());
			// The mode is remembered before the game mode is destroyed, so PreviousGameMode
			// reports it.
			this.mPrevGameMode = this.mGameMode.Mode;
			this.mGameMode.Destroy();
			this.mGameMode = null;
		}
	}

	/// <summary>
	/// Show increments the count and refreshes the screen at once; hide decrements it, never below
	/// 0, and the screen hides on the next UpdateLoadingScreen. The assert expects the count to
	/// stay between 0 and 8.
	/// </summary>
	public void ShowLoadingScreen(bool show)
	{
		if (show)
		{
			this.mShowLoadingScreen++;
			HdDebug.Log(string.Format("ShowLoadingScreen:  show: true,+1 , Count {0}", this.mShowLoadingScreen));
			this.UpdateLoadingScreen();
		}
		else
		{
			if (this.mShowLoadingScreen > 0)
			{
				this.mShowLoadingScreen--;
			}
			HdDebug.Log(string.Format("ShowLoadingScreen:  show: false,-1 , Count {0}", this.mShowLoadingScreen));
		}
		HdDebug.Assert(this.mShowLoadingScreen >= 0 && this.mShowLoadingScreen <= 8);
	}

	public bool IsShowingLoadingScreen
	{
		get
		{
			return this.mIsLoadingScene || this.mShowLoadingScreen > 0;
		}
	}

	private void ApplicationEnteredBackground()
	{
		DebugLog.Print(DebugLog.Type.System, "Application entered background.");
	}

	/// <summary>
	/// On foreground, cache downloads are interrupted and localization loading restarts with false.
	/// </summary>
	private void ApplicationEnteredForeground()
	{
		DebugLog.Print(DebugLog.Type.System, "Application entered foreground.");
		if (Singleton<CacheManager>.Exists)
		{
			Singleton<CacheManager>.Instance.InterruptDownloads();
		}
		Singleton<HdLocalizationManager>.Instance.StartLoad(false);
	}

	/// <summary>
	/// Debug display flags are read once here; DebugRenderInfo2d uses them each GUI event.
	/// </summary>
	private void DebugInitialize()
	{
		Singleton<DebugSettings>.Instance.Initialize();
		HdSettings settings = Singleton<DebugSettings>.Instance.Settings;
		this.mSettingRenderFps = settings.GetBool("ShowFps");
		this.mSettingRenderMemory = settings.GetBool("ShowMemory");
		this.mSettingRenderDebugInfo = settings.GetBool("ShowDebugInfo");
		this.mSettingRenderConsole = settings.GetBool("ShowConsole");
		this.mSettingsShowCurrentLanguage = settings.GetBool("ShowCurrentLanguage");
		DebugLog debugLog = Singleton<DebugLog>.Instance;
		debugLog.Initialize();
	}

	private void DebugInitializeConsole()
	{
	}

	/// <summary>
	/// Draws nothing until the settings exist or while every display flag is off.
	/// </summary>
	private void DebugRenderInfo2d()
	{
		if (this.mSettingRenderFps == null)
		{
			return;
		}
		if (!this.mSettingRenderFps.Value && !this.mSettingRenderMemory.Value && !this.mSettingRenderDebugInfo.Value && !this.mSettingsShowCurrentLanguage.Value)
		{
			return;
		}
		DebugRenderer instance = Singleton<DebugRenderer>.Instance;
		instance.SetScale(1f);
		instance.SetPosition(0f, 0f);
		float textHeight = instance.TextHeight;
		float num = 4f;
		// Rows: 1 base, 2 for fps, 1 each for memory, debug info and language; with fps and memory
		// on that is 4.
		int num2 = 1;
		if (this.mSettingRenderFps.Value)
		{
			num2 += 2;
		}
		if (this.mSettingRenderMemory.Value)
		{
			num2++;
		}
		if (this.mSettingRenderDebugInfo.Value)
		{
			num2++;
		}
		if (this.mSettingsShowCurrentLanguage.Value)
		{
			num2++;
		}
		float num3 = instance.CalculateTextWidth("W");
		// Box at the right edge, 100 px down, as wide as 18 "W" glyphs plus 4 px padding per side,
		// and rows times text height plus 8 px tall.
		Rect position = new Rect((float)Screen.width - (num3 * 18f + 2f * num), 100f, (float)Screen.width, textHeight * (float)num2 + 2f * num);
		instance.Rect2d(position, new Color(0f, 0f, 0f, 0.6f), false);
		position.x += num;
		position.y += num;
		if (this.mSettingRenderFps.Value)
		{
			float num4 = this.mDeltaTime / Time.timeScale;
			// Shows average and current values: fps as 1 over frame time, ms as frame time times
			// 1000.
			float num5 = this.mFrameDeltaTime.Average * 1000f;
			float num6 = 1f / this.mFrameDeltaTime.Average;
			float num7 = 1f / num4;
			float num8 = num4 * 1000f;
			instance.Text2d(position, string.Format("fps:{0:0.0}({1:0.0})", num6, num7));
			position.y += textHeight;
			instance.Text2d(position, string.Format("ms: {0:0.0}({1:0.0})", num5, num8));
			position.y += textHeight;
		}
		if (Singleton<HdLocalizationManager>.Exists && this.mSettingsShowCurrentLanguage.Value)
		{
			instance.Text2d(position, string.Format("Lang:{0}", Singleton<HdLocalizationManager>.Instance.GetLanguage()));
			position.y += textHeight;
		}
		if (this.mSettingRenderMemory.Value)
		{
			int num9 = HdNativeUtils.CurrentUsedMemory();
			// Bytes divided by 1,048,576 gives megabytes.
			float num10 = (float)num9 / 1.048576E+06f;
			instance.Text2d(position, string.Format("Memory :{0:0.0} mb", num10));
			position.y += textHeight;
		}
		if (this.mSettingRenderDebugInfo.Value)
		{
			instance.Text2d(position, string.Format("Screen :{0}x{1}", Screen.width, Screen.height));
			position.y += textHeight;
			instance.Text2d(position, string.Format(" AB Group :{0}", this.m_ABTestinGroup));
			position.y += textHeight;
		}
		instance.SetScale(1f);
	}

	private void OnDebugMenuCommand(string command)
	{
	}

	private void DebugPrintInfo(string buildType)
	{
		DebugLog.Print("Build Information");
		DebugLog.Print("=================");
		DebugLog.Print(string.Format("Build: {0}", buildType));
		DebugLog.Print(string.Format("Version: {0}", HdBuildInfo.kVersion));
		DebugLog.Print(string.Format("Short Version: {0}", HdBuildInfo.kShortVersion));
		// The download URL is printed only when data loads from the server; otherwise "N/A".
		DebugLog.Print(string.Format("Download URL: {0}", (!HdConfigData.LoadDataFromServer) ? "N/A" : HdConfigData.GetDownloadUrl(CacheManager.ReadS3FolderMappingFile(), Singleton<CacheManager>.Instance.UseChinaCDN)));
		DebugLog.Print(string.Format("Project Name: {0}", HdBuildInfo.kProjectName));
		DebugLog.Print(string.Format("User: {0}", HdBuildInfo.kUser));
		DebugLog.Print(string.Format("Host: {0}", HdBuildInfo.kHost));
		DebugLog.Print(string.Format("UK Date: {0} {1}", HdBuildInfo.kUkTime, HdBuildInfo.kUkDate));
		DebugLog.Print(string.Format("IST Date: {0} {1}", HdBuildInfo.kIstTime, HdBuildInfo.kIstDate));
		DebugLog.Print(string.Format("PST Date: {0} {1}", HdBuildInfo.kPstTime, HdBuildInfo.kPstDate));
		DebugLog.Print(string.Format("Defines: {0}", HdBuildInfo.kPreprocessorDefines));
		DebugLog.Print(string.Format("Unity Version: {0}", HdBuildInfo.kUnityVersion));
		DebugLog.Print(string.Format("Project Path: {0}", HdBuildInfo.kProjectPath));
		DebugLog.Print(string.Format("Changelist: {0}", HdBuildInfo.kChangelist));
	}

	private void DebugRender()
	{
	}

	private void OnGUI()
	{
		// Unity calls OnGUI several times a frame, so the overlay is drawn on every GUI event.
		this.DebugRenderInfo2d();
	}

	private void StartGC(Main.GCCompletedDelegate onGCCompleted)
	{
		base.StartCoroutine(this.ProcessGarbageCollection(onGCCompleted));
	}

	/// <summary>
	/// Waits for unused assets to unload, then runs a full collection and finalizers before calling
	/// the optional callback.
	/// </summary>
	private IEnumerator ProcessGarbageCollection(Main.GCCompletedDelegate onGCCompleted)
	{
		AsyncOperation @async = Resources.UnloadUnusedAssets();
		yield return @async;
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		if (onGCCompleted != null)
		{
			onGCCompleted();
		}
		yield break;
	}

	private void OnTutorialFinished()
	{
		// Stored as a local-time string on the player's stats.
		string text = System.DateTime.Now.ToString();
		this.mPlayerInfo.stats.tutorialEndTime = text;
		UnityEngine.Debug.Log(string.Format("Tutorial End Time = {0}", text));
	}

	/// <summary>
	/// Logs the A/B group if its log string already arrived, then unsubscribes so this runs once.
	/// </summary>
	public void OnPluginsInitialised()
	{
		if (this.m_isAbtestingDataLoaded)
		{
			GameAnalytics.LogAbTesting(this.m_AbtestingLogString);
		}
		Singleton<PluginManager>.Instance.RemoveInitialisedDelegate(new PluginManager.InitialisedDelegate(this.OnPluginsInitialised));
	}

	public void OnRestRequestFinished(string result)
	{
		HdServerInterface.OnRestRequestFinished(result);
	}

	/// <summary>
	/// Trial missions flagged by Scene.isArnoldTrial use the fixed weapon list. In weapon-trial
	/// missions the first inventory weapon with the same range as the event weapon is replaced by
	/// it; e.g. with [pistol, rifle] and a long-range event weapon matching the rifle, the result
	/// is [pistol, event weapon].
	/// </summary>
	public string[] GetUpdatedWeaponsInInventory()
	{
		CostumeData equippedCostumeData = this.mPlayerInfo.costumes.GetEquippedCostumeData();
		string[] array = null;
		if (Scene.isArnoldTrial)
		{
			array = this.mData.common.ArnoldTrailWeapons;
		}
		else
		{
			array = this.mPlayerInfo.weapons.EnumerateWeaponsInInventory(equippedCostumeData.CostumeType);
			if (Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.WeaponTrial)
			{
				GlobalAssaultEventData savedPVEEventData = Singleton<MissionManager>.Instance.GetSavedPVEEventData();
				if (savedPVEEventData != null)
				{
					WeaponShopItem weaponShopItemByWeapon = this.mShopData.GetWeaponShopItemByWeapon(savedPVEEventData.eventWeapon);
					WeaponData.RangeType range = weaponShopItemByWeapon.GetWeaponData().GetRange();
					int num = 0;
					while (num < global::System.Linq.Enumerable.Count<string>(array))
					{
						weaponShopItemByWeapon = this.mShopData.GetWeaponShopItemByWeapon(array[num]);
						if (weaponShopItemByWeapon != null && weaponShopItemByWeapon.GetWeaponData().GetRange() == range)
						{
							array[num] = savedPVEEventData.eventWeapon;
							break;
						}
						num++;
					}
				}
			}
		}
		return array;
	}

	public TPerkManager perkManager
	{
		get
		{
			return this._perkManager;
		}
	}

	public bool schedulePvENotifications
	{
		get;
		set;
	}

	/// <summary>
	/// Starts the ad, offer-wall, wallet, support and gifting plugins and hooks their reward events
	/// to the handlers below. Purchase requests from the ad plugin are passed to PluginManager and
	/// the handler returns true. The support user data carries the game name and the wallet account
	/// id.
	/// </summary>
	public void InitAndroid()
	{
		AAds.Init(null);
		AAds.PlayHaven.Init(base.gameObject.name);
		AAds.PlayHaven.RewardsReceived += new EventHandler<RewardsReceivedEventArgs>(this.OnPlayHavenRewardsReceived);
		AAds.PlayHaven.RegisterPurchaseRequestedHandler(delegate (string sku)
		{
			UnityEngine.Debug.Log("PlayHaven::RegisterPurchaseRequestedHandler: " + sku);
			Singleton<PluginManager>.Instance.PlayHaven.PlayHavenVGPPurchaseInitiated(sku);
			return true;
		});
		VideoAds.Init();
		VideoAds.RewardsReceived += new EventHandler<RewardsReceivedEventArgs>(this.OnVideoAdsReward);
		VideoAds.PlacementStatusChanged += new EventHandler<PlacementStatusChangedEventArgs>(this.OnPlacementStatusChanged);
		AAds.Tapjoy.Init(base.gameObject.name, null);
		Zenmetor.Plugins.AAds.SponsorPay.Init();
		Zenmetor.Plugins.AAds.SponsorPay.RewardsReceived += new EventHandler<RewardsReceivedEventArgs>(this.OnSponsorPayRewardsReceived);
		MoPub.Init();
		string emailAccount = AJavaTools.DeviceInfo.GetEmailAccount();
		GWalletHelper.Init(base.gameObject, emailAccount);
		Dictionary<string, string> dictionary;
		dictionary = new Dictionary<string, string>
		{
			{
				"game name",
				"Terminator Genisys"
			},
			{
				"gwalletid",
				GWalletHelper.GetAccountId()
			}
		};
		CustomerSupport.SetUserData(dictionary);
		Gifting.Init();
		Gifting.RewardsReceived += new EventHandler<RewardsReceivedEventArgs>(this.OnGiftingRewardsReceived);
	}

	/// <summary>
	/// Each reward with a positive amount is passed on and confirmed; zero or negative amounts are
	/// logged but left unconfirmed.
	/// </summary>
	private void OnPlayHavenRewardsReceived(object sender, RewardsReceivedEventArgs e)
	{
		foreach (IReward current in e.Rewards)
		{
			int amount = current.Amount;
			string type = current.Type;
			UnityEngine.Debug.Log("PlayhavenReward - name = " + type + " - quantity = " + amount);
			if (amount > 0)
			{
				Singleton<PluginManager>.Instance.PlayHaven.PlayHavenRewardGiven(type, amount);
				current.Confirm();
			}
		}
	}

	private void OnPlacementStatusChanged(object sender, PlacementStatusChangedEventArgs e)
	{
		Singleton<PluginManager>.Instance.VideoAds.OnPlacementStatusChanged(sender, e);
	}

	private void OnVideoAdsReward(object sender, RewardsReceivedEventArgs e)
	{
		foreach (IReward current in e.Rewards)
		{
			string message = string.Format("Video ad: network='{0}', type='{1}'", current.Amount, current.Type);
			string text = "CREDIT_IN_GAME_AWARD";
			// The activity type comes from the reward source, with the in-game award type as
			// default; only positive amounts are forwarded, cast to uint, and confirmed.
			switch (current.Source)
			{
			case "adcolony":
				text = "CREDIT_AD_COLONY_AWARD";
				break;
			case "flurry":
				text = "CREDIT_FLURRY_AWARD";
				break;
			}
			UnityEngine.Debug.Log(string.Format("{0}, activityType={1}", message, text));
			if (current.Amount > 0)
			{
				Singleton<PluginManager>.Instance.VideoAds.OnVideoAdsReward((uint)current.Amount);
				current.Confirm();
			}
		}
	}

	/// <summary>
	/// int.Parse throws on text that is not a number. Positive points become hard currency, are
	/// saved and shown, and the plugin's points are then cleared.
	/// </summary>
	private void onTapjoyPointsReceived(string info)
	{
		int num = int.Parse(info);
		UnityEngine.Debug.Log("Unity: onTapjoyPointsReceived: " + num);
		if (num > 0)
		{
			Main.Instance.PlayerInfo.stats.EarnMoney("hard", num, "TapJoy", "CREDIT_TAPJOY_AWARD");
			Main.Instance.PlayerInfo.Save();
			string item = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("You have received {0}!", new object[]
			{
				UIUtil.FormatHcCurrencyString(num, true)
			});
			Main.Instance.Nui.ShowInfoPopup(item, false);
			AAds.Tapjoy.ClearPoints();
		}
	}

	/// <summary>
	/// Positive amounts become hard currency, are saved and announced, then confirmed.
	/// </summary>
	private void OnSponsorPayRewardsReceived(object sender, RewardsReceivedEventArgs e)
	{
		foreach (IReward current in e.Rewards)
		{
			int amount = current.Amount;
			UnityEngine.Debug.Log("Unity: OnSponsorPayRewardsReceived: " + amount + ", " + current.Type);
			if (amount > 0)
			{
				Main.Instance.PlayerInfo.stats.EarnMoney("hard", amount, "SponsorPay reward", "CREDIT_SPONSOR_PAY_AWARD");
				Main.Instance.PlayerInfo.Save();
				string message = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("You have received {0}!", new object[]
				{
					UIUtil.FormatHcCurrencyString(amount, true)
				});
				Main.Instance.Nui.ShowInfoPopup(message, false);
				current.Confirm();
			}
		}
	}

	/// <summary>
	/// Only rewards of type "hc" with a positive amount are credited and confirmed.
	/// </summary>
	private void OnGiftingRewardsReceived(object sender, RewardsReceivedEventArgs e)
	{
		foreach (IReward current in e.Rewards)
		{
			int amount = current.Amount;
			UnityEngine.Debug.Log("Unity: OnGiftingRewardsReceived: " + amount + ", " + current.Type);
			if (current.Type == "hc" && amount > 0)
			{
				Main.Instance.PlayerInfo.stats.EarnMoney("hard", amount, "Gifting reward", "CREDIT_GIFTING_AWARD");
				Main.Instance.PlayerInfo.Save();
				string message = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("You have received {0}!", new object[]
				{
					UIUtil.FormatHcCurrencyString(amount, true)
				});
				Main.Instance.Nui.ShowInfoPopup(message, false);
				current.Confirm();
			}
		}
	}

	/// <summary>
	/// The balance is consumed from the wallet; a positive amount is credited and saved, and the
	/// popup is skipped on the build type flagged by AJavaTools.Properties.
	/// </summary>
	private void onGWalletBalanceChanged()
	{
		int num = GWalletHelper.ConsumeBalance();
		if (num > 0)
		{
			UnityEngine.Debug.Log("Unity: onGWalletBalanceChanged: " + num);
			Main.Instance.PlayerInfo.stats.EarnMoney("hard", num, "Subscription reward", "CREDIT_SUBSCRIPTION_AWARD");
			Main.Instance.PlayerInfo.Save();
			string item = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("You have received {0}!", new object[]
			{
				UIUtil.FormatHcCurrencyString(num, true)
			});
			if (!AJavaTools.Properties.IsBuildAmazon())
			{
				Main.Instance.Nui.ShowInfoPopup(item, false);
			}
		}
	}

	/// <summary>
	/// Sends formatted plugin log records to DebugLog as messages.
	/// </summary>
	private class PluginLogHandler : Logging.HandlerBase
	{
		public override void Emit(ref Logging.LogRecord record)
		{
			string message = base.Format(ref record);
			DebugLog.Print(DebugLog.Type.Message, message);
		}
	}

	/// <summary>
	/// Called by ProcessGarbageCollection after collection and finalizers finish.
	/// </summary>
	public delegate void GCCompletedDelegate();

	private enum LocalNotificationTypes
	{
		NotVisited,
		UpgradeTimer,
		EnergyFull,
		GrindTimer,
		LTMTimer,
		PveEnd,
		BaseInvasion
	}

	/// <summary>
	/// Stored as a plain int in pveRankQueryState; UpdatePVE, TryGetRank, GetRankCallback and
	/// PostLoadConfig compare the raw numbers 0 to 5.
	/// </summary>
	public enum PVERankQueryState
	{
		None,
		NeedToGivePrize,
		SentQuery,
		GiveConsolationPrize,
		GiveNormalPrize,
		PrizesGiven
	}
}
