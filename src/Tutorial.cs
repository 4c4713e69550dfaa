/*
 * Runs the first-time tutorial as a state machine whose states are nested TutorialState classes,
 * built by reflection from a type name that is also saved in the player's stats. SetState ends the
 * old state, destroys its step scripts, then creates and records the new state, and it ends the
 * tutorial when a name does not resolve. Scene loads, popup closes and button clicks reach the
 * current state, which starts step scripts and listens to game events to switch onward. Static
 * helpers report whether the tutorial or a part of it is done.
 */
using System;
using System.Linq;
using UnityEngine;

public class SideTutorial : MonoBehaviourExt{};

public sealed class TutorialLogger : LoggerSingleton<TutorialLogger>
{
	public TutorialLogger() { SetLoggerName("Other.Tutorial"); }
}

public class Tutorial : MonoBehaviour
{
	public enum Speakers
	{
		None,
		Kim,
		Maddox,
		Roger,
		Lopez
	}
	
	/// <summary>
	/// Step identifiers passed to GameAnalytics.LogTutorialStepCompleted as the tutorial
	/// progresses.
	/// </summary>
	public enum Step
	{
		TutorialStart,
		Cinematic1,
		LoadingScreen1,
		Cinematic2,
		LoadingScreen2,
		PopUp1,
		TakingFire,
		DragtoAim,
		HoldtoShoot,
		TakeOut800s,
		ReturntoCover,
		GrenadePopUp,
		TapSecondary,
		Trajectory,
		NormalFire,
		GrenadesLimited,
		CycleShotgun,
		CloseQuarters,
		DontLetPopUp,
		TapEMP,
		Mission1Complete,
		Mission1CompletePopUp,
		LoadingScreen3,
		Tutorial2Arrow,
		SniperRequiredPopUp,
		WeaponsButton,
		BuySniper,
		SniperPopUp,
		SniperBack,
		Tutorial2Play,
		LoadingScreen4,
		TaptoEnterScope,
		DestroytheEnemy,
		TaptoExitScope,
		TakeOutRemaining,
		NEGates,
		TapRocket,
		HKAerial,
		SpiderTank,
		ArnoldAppears,
		ArnoldPopup,
		Timer,
		Mission2Complete,
		Mission2CompletePopUp,
		LoadingScreen5,
		Cinematic3,
		SkynetPopUp,
		PacksPopUpTutorialStart,
		PacksPopUpTutorialEnd,
		SkipFirstCutscene,
		SkipSecondCutscene,
		SkipFinalCutScene
	}

	/// <summary>
	/// Base state whose hooks do nothing by default, so each subclass overrides only the events it
	/// reacts to; tutorial is looked up through Main.Instance on every access.
	/// </summary>
	public class TutorialState
	{
		protected Tutorial tutorial { get { return Main.Instance.Tutorial; } }

		public virtual void OnStart() { }
		public virtual void OnFinish() { }
		public virtual void OnGameLevelLoaded() { }
		public virtual void OnHomeLevelLoaded() { }

		public virtual void OnMiscPopupClosed() { }
		public virtual void OnMissionButtonClicked() { }
        public virtual void OnBaseButtonClicked() { }

		/// <summary>
		/// Delegates to SetState, which calls this state's OnFinish before the next state's
		/// OnStart, so handlers removed in OnFinish are gone by then.
		/// </summary>
		protected void SwitchState(string stateName, string type = "")
		{
			tutorial.SetState(stateName, type);
		}

		/// <summary>
		/// The class name is the key SetState saves and resolves, so renaming a nested state
		/// changes what saved progress maps to; an unknown saved name ends the tutorial.
		/// </summary>
		public string name { get { return GetType().Name; } }

		public virtual bool IsInformantsEnabled() { return true; }
	}

	/// <summary>
	/// First main state: subscribes to mission finish in OnStart and unsubscribes in OnFinish, so
	/// the handler lives as long as the state.
	/// </summary>
	class HowToPlay : TutorialState
	{
		public override void OnStart()
		{
			Main.Instance.Events.onMissionFinished += OnMissionFinished;
		}

		public override bool IsInformantsEnabled()
		{
			return false;
		}

		public override void OnGameLevelLoaded ()
		{
			tutorial.RunTutorialScript<TutorialScript_HowToPlay_Welcome>();
			Singleton<PluginManager>.Instance.PlayHaven.ShowPlacement("tutorial_start", true);
		}

		/// <summary>
		/// Ending the first mission clears the bullet camera flag and moves to HowToUseMenu; the
		/// switch triggers OnFinish, which drops this handler.
		/// </summary>
		private void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
		{
			GameAnalytics.LogTutorialStepCompleted(Step.Mission1CompletePopUp);
			pointShootingBulletCameraEnabled = false;
			SwitchState("HowToUseMenu");
		}

		public override void OnFinish()
		{
			Main.Instance.Events.onMissionFinished -= OnMissionFinished;
		}
	}

	/// <summary>
	/// Has no OnFinish, so the mission-start handler added on each home load removes itself.
	/// </summary>
	class HowToUseMenu : TutorialState
	{
		public override void OnHomeLevelLoaded()
		{
			Main.Instance.Events.onMissionStarted += OnMissionStarted;
			tutorial.RunTutorialScript<TutorialScript_LevelUpPart>();
		}

		public override void OnMiscPopupClosed ()
		{
			tutorial.RunTutorialScript<TutorialScript_HowToUseMenuNew_MissionButtonClick>();
		}

		private void OnMissionStarted(MissionData data)
		{
			Main.Instance.Events.onMissionStarted -= OnMissionStarted;
			// Switches before saving, so the saved tutorialState is already HowToPlayPart2.
			SwitchState("HowToPlayPart2");
			Main.Instance.PlayerInfo.SaveImmediate();
		}
	}

	class HowToPlayPart2 : TutorialState
	{
		public override bool IsInformantsEnabled()
		{
			return false;
		}

		public override void OnGameLevelLoaded ()
		{
			tutorial.RunTutorialScript<TutorialScript_HowToPlayPart2New_Welcome>();
			// Subscribed only once the game level loads; the handler removes itself before
			// switching.
			Main.Instance.Events.onMissionFinished += OnMissionFinished;
		}

		private void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
		{
			GameAnalytics.LogTutorialStepCompleted(Step.Mission2CompletePopUp);
			Main.Instance.Events.onMissionFinished -= OnMissionFinished;
			SwitchState("HowToUseMenuPackPopup");
		}
	}


	class HowToUseMenuPackPopup : TutorialState
	{
		public override void OnHomeLevelLoaded()
		{
			// Nothing happens on home load until mission Tutorial02 is completed.
			if (Main.Instance.PlayerInfo.missions.IsMissionCompleted("Tutorial02"))
			{
				Main.Instance.Events.onFinishTutorial += OnFinishTutorial;
				tutorial.RunTutorialScript<TutorialScript_LevelUpPart>();
			}
		}

		public override void OnMiscPopupClosed ()
		{
			tutorial.RunTutorialScript<TutorialScript_HowToUseMenuPackPopup_Welcome>();
		}

		void OnFinishTutorial()
		{
			Main.Instance.Events.onFinishTutorial -= OnFinishTutorial;
			// Skips the switch and save when the final state is already current, but still calls
			// TryShowCVA for the TutorialEnd placement.
			if(tutorial.state.name != Tutorial.FinalStateName)
			{
				SwitchState("CompleteTutorial");
				Main.Instance.PlayerInfo.SaveImmediate();
			}
			CVAManager.TryShowCVA(CVAPlacementType.TutorialEnd, Mission1.ExitReason.Invalid, Singleton<MissionManager>.Instance.CurrentMissionData);
		}
	}

	/// <summary>
	/// Optional upgrade tutorial entered through StartUpgradeTutorial; the type argument makes
	/// SetState record progress in upgradeTutorialState, leaving the main tutorialState untouched.
	/// </summary>
	class HowToUseMenuPartUpgrade : TutorialState
	{
		public override void OnMissionButtonClicked()
		{
			if (Main.Instance.PlayerInfo.missions.IsMissionCompleted("Tutorial02"))
			{
				Main.Instance.Events.onFinishUpgradeTutorial += OnFinishTutorial;
				tutorial.RunTutorialScript<TutorialScript_HowToUseMenuPartUpgrade_MissionSelectionPart1>();
			}
		}

		void OnFinishTutorial()
		{
			Main.Instance.Events.onFinishUpgradeTutorial -= OnFinishTutorial;
			SwitchState("CompleteTutorial", "HowToUseMenuPartUpgrade");
			Main.Instance.PlayerInfo.SaveImmediate();
			CVAManager.TryShowCVA(CVAPlacementType.TutorialEnd, Mission1.ExitReason.Invalid, Singleton<MissionManager>.Instance.CurrentMissionData);
		}
	}

    /// <summary>
    /// Same pattern as the upgrade tutorial, gated on the mission ID from ABTestingParameters and
    /// saved in resistanceBaseTutorialState.
    /// </summary>
    class HowToUseResistanceBase : TutorialState
    {
        public override void OnBaseButtonClicked()
        {
            if (Main.Instance.PlayerInfo.missions.IsMissionCompleted(ABTestingParameters.mMissionIDEnableUntimedPrep))
            {
                Main.Instance.Events.onFinishResistanceBaseTutorial += OnFinishTutorial;
                tutorial.RunTutorialScript<TutorialScript_HowToUseMenuPartBase_HomeScreenStart>();
            }
        }

        void OnFinishTutorial()
        {
            Main.Instance.Events.onFinishResistanceBaseTutorial -= OnFinishTutorial;
            SwitchState("CompleteTutorial", "HowToUseResistanceBase");
            Main.Instance.PlayerInfo.SaveImmediate();
            CVAManager.TryShowCVA(CVAPlacementType.TutorialEnd, Mission1.ExitReason.Invalid, Singleton<MissionManager>.Instance.CurrentMissionData);
        }
    }

	class CompleteTutorial : TutorialState
	{
		public override void OnStart ()
		{
			// Destroys the Tutorial component on entry; once it is gone, the
			// Main.Instance.Tutorial checks in the static helpers evaluate false.
			Destroy(tutorial);
		}
	}

	public TutorialState state { get; private set; }
	/// <summary>
	/// Reports finished whenever no tutorial is running; otherwise requires mission Tutorial04
	/// completed, with each link of the chain checked for null first.
	/// </summary>
	public static bool IsMenuTutorialFinished()
	{
		if (!IsRunning())
		{
			return true;
		}

		return Main.Instance && Main.Instance.PlayerInfo != null && Main.Instance.PlayerInfo.missions != null && Main.Instance.PlayerInfo.missions.IsMissionCompleted("Tutorial04");
	}

	public static bool IsTutorial2Completed()
	{
		if (!IsRunning())
		{
			return true;
		}

		return Main.Instance && Main.Instance.Tutorial && Main.Instance.Tutorial.state != null && Main.Instance.PlayerInfo.missions.IsMissionCompleted("Tutorial02");
	}
	
	public static bool IsTutorial1Completed()
	{
		if (!IsRunning())
		{
			return true;
		}

		return Main.Instance && Main.Instance.Tutorial && Main.Instance.Tutorial.state != null && Main.Instance.PlayerInfo.missions.IsMissionCompleted("Tutorial01");
	}

	/// <summary>
	/// The special-tutorial flag forces true; otherwise a live Tutorial must hold a state other
	/// than CompleteTutorial. Unity's bool conversion treats a destroyed Main or Tutorial as false.
	/// </summary>
	public static bool IsRunning()
	{
		if (IsRunningSpecialTutorial)
		{
			return true;
		}

		return Main.Instance && Main.Instance.Tutorial && Main.Instance.Tutorial.state != null && Main.Instance.Tutorial.state.name != FinalStateName;
	}

	/// <summary>
	/// Restores the saved main state, where an empty name means the first state, then resets the
	/// static flags, which would otherwise keep values from an earlier run.
	/// </summary>
	public void Init()
	{
		SetState(Main.Instance.PlayerInfo.stats.tutorialState);
		playerCanShoot = true;
		aimingTipEnabled = true;
		pointShootingBulletCameraEnabled = false;
		missionStartingShowIsPaused = false;
	}

	void OnDestroy()
	{
		if (Main.Exists)
		{
		}
	}

	/// <summary>
	/// Routes to the game or home load hook by the current scene; does nothing before a state
	/// exists.
	/// </summary>
	public void OnAllAssetsLoaded()
	{
		if (state != null)
		{
			if (SceneLoader.IsGameScene())
			{
				state.OnGameLevelLoaded();
			}
			else
			{
				state.OnHomeLevelLoaded();
			}
		}
	}

	public void StartUpgradeTutorial()
	{
		SetState("HowToUseMenuPartUpgrade", "HowToUseMenuPartUpgrade");
	}

    public void StartReistanceBaseTutorial()
    {
        SetState("HowToUseResistanceBase", "HowToUseResistanceBase");
    }

	void SetState(string stateName, string type = "")
	{
		if (string.IsNullOrEmpty(stateName))
		{
			stateName = FirstStateName;
		}

		if (state != null)
		{
			state.OnFinish();
		}
		// Removes all the old state's step scripts at once, since RunTutorialScript puts them all
		// on this object.
		Destroy(_tutorialScriptsObject);

		TutorialState tutorialState = null;
		try
		{
			// Nested types resolve as Outer+Inner, e.g. HowToUseMenu becomes
			// Tutorial+HowToUseMenu; an unknown name makes GetType return null and CreateInstance
			// throw, and the catch leaves tutorialState null.
			tutorialState = Activator.CreateInstance(Type.GetType("Tutorial+" + stateName)) as TutorialState;
		}
		catch (Exception){}

		if (tutorialState == null)
		{
			// An unresolvable name ends the tutorial; Finish re-enters SetState with
			// CompleteTutorial.
			Finish();
			return;
		}
			
		state = tutorialState;
        // type picks the saved field: HowToUseMenuPartUpgrade writes upgradeTutorialState,
        // HowToUseResistanceBase writes resistanceBaseTutorialState, and anything else, including
        // the default empty string, writes tutorialState.
        if (type == "HowToUseMenuPartUpgrade")
        {
            Main.Instance.PlayerInfo.stats.upgradeTutorialState = stateName;
        }
        else if (type == "HowToUseResistanceBase")
        {
            Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState = stateName;
        }
        else
        {
            Main.Instance.PlayerInfo.stats.tutorialState = stateName;
        }
		state.OnStart();
	}

	GameObject _tutorialScriptsObject;

	/// <summary>
	/// Adds the script as a component on a shared object created on first use, which SetState
	/// destroys on every state change.
	/// </summary>
	T RunTutorialScript<T>() where T : TutorialScript
	{
		if (_tutorialScriptsObject == null)
		{
			_tutorialScriptsObject = new GameObject("$TutorialScripts");
		}
		T ret = _tutorialScriptsObject.AddComponent<T>();
		return ret;
	}

	public void Finish()
	{
		SetState("CompleteTutorial");
	}
	
	TutorialTip _tip;
	/// <summary>
	/// Creates a new tip when none exists or the previous one is no longer activated.
	/// </summary>
	public TutorialTip tip
	{
		get
		{
			if (_tip == null || !_tip.isActivated)
			{
				_tip = TutorialTip.Create();
			}
			return _tip;
		}
	}


	/// <summary>
	/// Static switches set by the step scripts and reset in Init.
	/// </summary>
	public static bool playerCanShoot { get; set; }
	public static bool aimingTipEnabled { get; set; }
	public static bool pointShootingBulletCameraEnabled { get; set; }
	public static bool missionStartingShowIsPaused { get; set; }

	public static bool IsRunningSpecialTutorial = false;

	/// <summary>
	/// Kim maps to one localization key; every other value, None included, maps to the second key.
	/// </summary>
	public static string GetSpeakerName(Speakers speaker)
	{
		if (speaker == Speakers.Kim)
		{
			return Singleton<HdLocalizationManager>.Instance.Localize("tutorial_speaker_name");
		}
		else
		{
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_jae_mattox");
		}
	}

	public static string FirstStateName { get { return typeof(HowToPlay).Name; } }
	public static string SecondStateName { get { return typeof(HowToUseMenu).Name; } }
	public static string ThirdStateName { get { return typeof(HowToPlayPart2).Name; } }
	public static string FourthStateName { get { return typeof(HowToUseMenuPackPopup).Name; } }

	public static string FinalStateName { get { return typeof(CompleteTutorial).Name; } }

	public static string UpgradeStateName { get { return typeof(HowToUseMenuPartUpgrade).Name; } }

    public static string ResistanceBaseStateName { get { return typeof(HowToUseResistanceBase).Name; } }
}

/// <summary>
/// Hides cover switching, touch zones and the cover and medkit buttons, then waits for loading, one
/// stopwatch second and a started game before pausing time and opening the welcome popup once.
/// </summary>
public class TutorialScript_HowToPlay_Welcome : TutorialScript
{
	private StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);
	private bool _messageWasShown;
	void Awake()
	{
		Main.Instance.Nui.hud.isChangeCoverLeftButtonVisible = false;
		Main.Instance.Nui.hud.isChangeCoverRightButtonVisible = false;
		Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;
		Main.Instance.RobocopSettings.AlternativeControls = true;
		Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(false);
		_scriptTimer.Start();
	}

	protected void Start()
	{
		GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.PopUp1);
	}

	void Update()
	{
		if (!IsReadyAfterLoading())
		{
			return;
		}

		if (_messageWasShown)
		{
			return;
		}

		if (_scriptTimer.time < 1.0f)
		{
			return;
		}

		if (Scene.Exists() && Scene.inst.IsGameStarted)
		{
			Tutorial.missionStartingShowIsPaused = true;
			var popup = TutorialInfoPopup.Open();
			popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("tutorial_popup_title_1"), Singleton<HdLocalizationManager>.Instance.Localize("tutorial_popup_text_1"), Singleton<HdLocalizationManager>.Instance.Localize("generic_next"), Tutorial.Speakers.Kim,
				() =>
				{
					Tutorial.missionStartingShowIsPaused = false;
					TimeControl.Pause(false, TimeControl.PauseTypes.Misc);
					Next<TutorialScript_HowToPlay_HowToLookAround>();
					GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.TakingFire);
				});
			TimeControl.Pause(true, TimeControl.PauseTypes.Misc);
			_messageWasShown = true;
		}
	}
}

/// <summary>
/// Keeps shooting and most HUD controls off and shows the look-around tip once the player settles
/// and enemies have been present for three seconds. It moves on to the aiming script after one
/// second of looking around in total.
/// </summary>
public class TutorialScript_HowToPlay_HowToLookAround : TutorialScript
{
	private GTCountdownTimer _timer;

	private bool _isReadyToShow = false;
	private bool _tipShown = false;
	private float _leftTime = 1.0f;
	private float _waitTime = 3.0f;

	void Awake()
	{
		Tutorial.playerCanShoot = false;
		_tipShown = false;
		Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.ReloadButton.collider.enabled = (false);
		Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.CrossHair.gameObject.SetActive(false);

	}

	void Update()
	{
		if (!_isReadyToShow && !_tipShown && (!Scene.Player.IsMoving() && !Scene.Camera.IsDoingBehaviour))
		{
			_isReadyToShow = true;
			Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
			Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(false);
			Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(false);
			Main.Instance.Nui.hud.ReloadButton.collider.enabled = (false);
			Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
			Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(false);
			Main.Instance.Nui.hud.CrossHair.gameObject.SetActive(false);
		}
		if (_isReadyToShow && !_tipShown && Scene.Enemies.Count > 0)
		{

			// Counts down only while at least one enemy exists, so the three seconds need not be
			// contiguous.
			_waitTime -= Time.deltaTime;
			if (_waitTime < 0)
			{
				_tipShown = true;
				ShowTips(string.Empty,string.Empty,Singleton<HdLocalizationManager>.Instance.Localize("tutorial_tip_look_around"));
				Main.Instance.Nui.hud.ShowLeftHandTip(true);
				Main.Instance.Nui.hud.CrossHair.gameObject.SetActive(true);
				GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.DragtoAim);
				Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = (true);
				Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = (true);
			}
		}

		// Looking must run the countdown to zero; stopping saves the remaining time. E.g. look 0.4
		// s, stop, and the next look needs about 0.6 s more. The 0.01 floor keeps a resumed
		// countdown above zero.
		if (Main.Instance.Nui.hud.IsPlayerLookingAround())
		{
			if (_timer == null)
			{
				_timer = new GTCountdownTimer();
				_timer.Run(_leftTime);
			}
			else if (!_timer.IsRunning())
			{
				HideTips();
				Next<TutorialScript_HowToPlay_HowToAimPart0>();
			}
		}
		else
		{
			if (_timer != null)
			{
				_leftTime = (Mathf.Max(0.01f, _timer.LeftTime()));
			}
			_timer = null;
		}
	}
}
