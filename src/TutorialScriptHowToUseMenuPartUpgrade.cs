/*
 * These steps guide the player through a weapon upgrade. The flow goes from the missions screen,
 * to the upgrade button, to an upgrade screen with its buy buttons hidden, then to an explanation
 * popup and node selection. ClickUpgrade wraps the buy buttons' handlers, and the node state after
 * a click picks the next step. An upgrade leads to a done popup, then to the back-button step and
 * finally to the missions screen. Without an upgrade, the back-without-upgrade step ends the
 * tutorial at once. Each step is added by Next on the same GameObject and mostly polls in Update.
 * Tutorial.IsRunningSpecialTutorial is set by the first step and cleared by each ending step.
 */
using UnityEngine;

public class TutorialScript_HowToUseMenuPartUpgrade_MissionSelectionPart1 : TutorialScript
{
	private MissionsScreen _missionsScreen;
	private bool _buttonSelected = false;

	private void Awake()
	{
		Tutorial.IsRunningSpecialTutorial = true;
		_missionsScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
		_missionsScreen.SetBackButtonAction(null);
		_missionsScreen.areTutorialBlindBoxesOpened = false;
	}

	private void Update()
	{
		// The interval of 1/15 s equals the base class ScreenScanTimeout.
		if (Util.DoRarely(this, "WaitForMissionScreen", 1.0f/15))
		{
			if (_missionsScreen && !_buttonSelected)
			{
				// The back-button and blind-box locks are applied again when the tip is placed,
				// and the flag makes this block run only once.
				_missionsScreen.SetBackButtonAction(null);
				_missionsScreen.areTutorialBlindBoxesOpened = false;
				Transform target = _missionsScreen.UpgradeButton.transform;
				Main.Instance.Tutorial.tip.SetTarget(null, Vector3.zero, target, TutorialTip.Side.Left, 20f,
					int.MaxValue, 80, Tutorial.Speakers.Kim, null, true, "escalation");
				_buttonSelected = true;
			}
		}

		// This check sits outside the throttle, so it runs every frame once the tip is placed. It
		// moves on as soon as any UpgradeScreen is active.
		if (_buttonSelected && Main.Instance.Nui.windowManager.FindActiveWindowOfType<UpgradeScreen>() != null)
		{
			Main.Instance.Tutorial.tip.Hide();
			Next<TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreen_SelectNode>();
		}
	}
}

/// <summary>
/// This step hides both buy buttons, the third-currency button, the attack label and the direction
/// bar. It leaves only the tutorial node clickable. It waits until the weapon is loaded, applies
/// the same hiding again, then hands over to the popup step.
/// </summary>
public class TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreen_SelectNode : TutorialScript
{
	private bool _buttonSelected;
	private UpgradeScreen _upgradeScreen;
	private UIBaseButton buyButton1;
	private UIBaseButton buyButton2;

	private void Awake()
	{
		_upgradeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<UpgradeScreen>();

        buyButton1 = _upgradeScreen.GetBuyButton1();
        buyButton2 = _upgradeScreen.GetBuyButton2();

        buyButton1.gameObject.SetActive(false);
        buyButton2.gameObject.SetActive(false);
        _upgradeScreen.EnableButtonsForTutorial (false);
		_upgradeScreen.SetBackButtonAction(null);
        _upgradeScreen.upgradeUsingThirdCurrencyButton.gameObject.SetActive(false);
        _upgradeScreen._attackLabel.gameObject.SetActive(false);
        _upgradeScreen.directionBar.gameObject.SetActive(false);

		// The node collider is enabled after the other buttons are turned off, so the tutorial
		// node is the control left to press.
		var node = _upgradeScreen.GetNodeForTutorial(false).Button;
		node.collider.enabled = true;
	}

	private void Update()
	{
		if (_upgradeScreen && _upgradeScreen.IsWeaponLoaded() && !_buttonSelected)
		{
			buyButton1.gameObject.SetActive (false);
			buyButton2.gameObject.SetActive (false);
			_upgradeScreen.EnableButtonsForTutorial (false);
			_upgradeScreen.SetBackButtonAction(null);
			_upgradeScreen.upgradeUsingThirdCurrencyButton.gameObject.SetActive(false);
			_upgradeScreen._attackLabel.gameObject.SetActive(false);
			_upgradeScreen.directionBar.gameObject.SetActive(false);
			_buttonSelected = true;
			_upgradeScreen.EnableButtonsForTutorial(false);

			Next<TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreen_Popup1>();
		}
	}
}

/// <summary>
/// This step waits 0.5 s, then opens an info popup whose OK enables the node and points the tip at
/// it. After that it watches the buy buttons and moves to ClickUpgrade.
/// </summary>
public class TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreen_Popup1 : TutorialScript
{
	private bool _messageWasShown;
	private float _timer;
	private UpgradeScreen _upgradeScreen;
	private UIBaseButton _buyButton1;
	private UIBaseButton _buyButton2;
	private UIImageButton _nodeButton;

	private void Awake()
	{
		_timer = 0.0f;
		_upgradeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<UpgradeScreen>();
		_buyButton1 = _upgradeScreen.GetBuyButton1();
		_buyButton2 = _upgradeScreen.GetBuyButton2();
		_nodeButton = _upgradeScreen.GetNodeForTutorial(false).Button;
	}

	private void Update()
	{
		if (!_messageWasShown)
		{
			// The wait counts scaled frame time. For example, at 60 fps each frame adds about
			// 0.0167, so the threshold is reached after about 30 frames.
			_timer += Time.deltaTime;
			if (_timer >= 0.5f)
			{
				Main.Instance.Tutorial.tip.Hide();
                var POPUP = TutorialInfoPopup.Open();
                POPUP.Init(
				    Singleton<HdLocalizationManager>.Instance.Localize("tutorial_menu_popup_title_5"),
					Singleton<HdLocalizationManager>.Instance.Localize("tutorial_menu_popup_text_5"),
					Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"),
				    Tutorial.Speakers.Maddox,
				    delegate 
					{
						_nodeButton.collider.enabled = true; 
						Main.Instance.Tutorial.tip.SetTarget(_nodeButton.transform, TutorialTip.Side.Top);
					});

				// The flag is set right after opening, not in the OK callback, so the popup opens
				// once even while it is still unanswered.
				_messageWasShown = true;
			}
		}
		else
		{
			// SelectNode hid both buy buttons, so either one becoming active is the signal that
			// the node was picked.
			if ((_buyButton1.gameObject.activeSelf) || (_buyButton2.gameObject.activeSelf))
			{
				_upgradeScreen.EnableButtonsForTutorial (false);
				_upgradeScreen.GetNodeForTutorial(true);
				Main.Instance.Tutorial.tip.Hide();
				Next<TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreen_ClickUpgrade>();
				// This line still runs after Next, because the Destroy from Finish is deferred.
				// ClickUpgrade has an empty Awake and decides button2's visibility later in its
				// own Update.
				_buyButton2.gameObject.SetActive(false);
			}
		}
	}
}

/// <summary>
/// Once loading is done and an UpgradeScreen is found, this step configures the buy buttons a
/// single time. Button1 is always shown. Button2 is shown only when the named mission is completed.
/// Each shown button gets a one-shot wrapper that picks the next step from the node state.
/// </summary>
public class TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreen_ClickUpgrade : TutorialScript
{
	private bool _buttonSelected;
	private UpgradeTreeNode _node;

	private void Awake()
	{
	}

	private void Start()
	{
	}

	private void Update()
	{
		if(Util.DoRarely(this, "WaitForHomeScreen", 1.0f/15) && TutorialScript.IsReadyAfterLoading())
		{
			var upgradeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<UpgradeScreen>();
			if (upgradeScreen && !_buttonSelected)
			{
				_buttonSelected = true;
				_node = upgradeScreen.GetNodeForTutorial(true);
				upgradeScreen.SetBackButtonAction(null);
				var button = upgradeScreen.GetBuyButton1();
				button.gameObject.SetActive(true);

				var button2 = upgradeScreen.GetBuyButton2();
				// If that mission is not completed, the tip points at button1 and button2 stays
				// hidden. Otherwise the tip is hidden and both buttons are offered.
				var hasMedalForUpgrade = Main.Instance.PlayerInfo.missions.IsMissionCompleted("T1_PC01_Med02_Normal_02");
				if (!hasMedalForUpgrade)
				{
					Main.Instance.Tutorial.tip.SetTarget(button.transform, TutorialTip.Side.Top);
					button2.gameObject.SetActive(false);
				}
				else
				{
					Main.Instance.Tutorial.tip.Hide();
					button2.gameObject.SetActive(true);
					// The wrapper calls the original handler first, then puts the original back so
					// the wrapper fires only once. The node state is then read after the original
					// handler has run.
					var ONCLICK = button2.onClick;
					button2.onClick = delegate{
                        if(ONCLICK != null)
							ONCLICK();
                        button2.onClick = ONCLICK;
						Main.Instance.Tutorial.tip.Hide();
						if (_node.currentState == UpgradeTreeNode.State.Upgraded)
						{
							// The other button keeps its wrapper. If it is clicked later, its Next
							// sees _isFinished and adds nothing.
							Next<TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreen_DonePopup>();
						}
						else
						{
							Next<TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreenBackWithOutUpgrade>();
						}
					};
				}
				// The attack label and direction bar that SelectNode hid are shown again for the
				// purchase.
				upgradeScreen._attackLabel.gameObject.SetActive(true);
				upgradeScreen.directionBar.gameObject.SetActive(true);

                var ONCLICK_ = button.onClick;
				button.onClick = delegate
				{
					if(ONCLICK_ != null)
						ONCLICK_();
                    button.onClick = ONCLICK_;
					Main.Instance.Tutorial.tip.Hide();
					if (_node.currentState == UpgradeTreeNode.State.Upgraded)
					{
						Next<TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreen_DonePopup>();
					}
					else
					{
						Next<TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreenBackWithOutUpgrade>();
					}
				};
			}
		}
	}
}

/// <summary>
/// The first Update opens the done popup once, and its OK moves to the back-button step.
/// </summary>
public class TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreen_DonePopup : TutorialScript
{
	private bool _messageWasShown;

	private void Awake()
	{
	}

	private void Update()
	{
		if (!_messageWasShown)
		{
			Main.Instance.Tutorial.tip.Hide();
            var POPUP = TutorialInfoPopup.Open();
            POPUP.Init(
			    Singleton<HdLocalizationManager>.Instance.Localize("tutorial_menu_popup_title_6"),
				Singleton<HdLocalizationManager>.Instance.Localize("tutorial_menu_popup_text_6"),
				Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"),
			    Tutorial.Speakers.Maddox,
			    delegate{ Next<TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreenBack> (); });

			_messageWasShown = true;
		}
	}
}

/// <summary>
/// This step points the tip at the overlay's back button. It replaces the upgrade screen's back
/// action with one that re-enables the upgrade buttons and moves to the final mission-selection
/// step.
/// </summary>
public class TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreenBack : TutorialScript
{
	private bool _backButtonActionRestored;

	private void Awake()
	{
	}

	private void Start()
	{
		var overlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
		if (overlay)
		{
			var backButton = overlay.transform.Find("TopLeft/BackButton");
			Main.Instance.Tutorial.tip.SetTarget(backButton, TutorialTip.Side.Bottom);
		}

		var upgradeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<UpgradeScreen>();
		if (upgradeScreen && !_backButtonActionRestored)
		{
			_backButtonActionRestored = true;
			// The closure captures the local upgradeScreen, so the restore works from the later
			// back press.
			upgradeScreen.SetBackButtonAction(delegate
			{
				upgradeScreen.EnableButtonsForTutorial (true);
				upgradeScreen.GetBuyButton1 ().isDisabled = false;
				upgradeScreen.GetBuyButton2 ().isDisabled = false;
				upgradeScreen.upgradeUsingThirdCurrencyButton.gameObject.SetActive(true);
				Main.Instance.Tutorial.tip.Hide();
				Next<TutorialScript_HowToUseMenuPartUpgrade_MissionSelectionPressPlay>();
			});
		}
	}
}

/// <summary>
/// This step ends the tutorial inside Awake. It first installs a back action that restores the
/// buttons and reopens the missions screen. That action outlives this component because it captures
/// only the screen.
/// </summary>
public class TutorialScript_HowToUseMenuPartUpgrade_UpgradeScreenBackWithOutUpgrade : TutorialScript
{
	private void Awake()
	{
		var upgradeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<UpgradeScreen>();
		if (upgradeScreen)
		{
			upgradeScreen.SetBackButtonAction(delegate
			{
				upgradeScreen.EnableButtonsForTutorial (true);
				upgradeScreen.GetBuyButton1 ().isDisabled = false;
				upgradeScreen.GetBuyButton2 ().isDisabled = false;
                upgradeScreen.upgradeUsingThirdCurrencyButton.gameObject.SetActive(true);
				//if Player didn't upgrade, when you back from upgrade screen, we return to mission screen
				upgradeScreen.SetBackButtonAction(Main.Instance.Nui.OpenHomeScreen);
				Main.Instance.Nui.OpenMissionsScreen ();
			});
		}

		// Clearing the flag, hiding the tip, finishing and raising the event all happen at once.
		// The tutorial counts as done without waiting for the back press.
		Tutorial.IsRunningSpecialTutorial = false;
		Main.Instance.Tutorial.tip.Hide();
		Finish();
		Main.Instance.Events.onFinishUpgradeTutorial();
	}
}

/// <summary>
/// This last step ends the tutorial in Start, then opens the missions screen and restores its
/// normal weapon button, blind boxes and back action.
/// </summary>
public class TutorialScript_HowToUseMenuPartUpgrade_MissionSelectionPressPlay : TutorialScript
{
	private MissionsScreen _missionsScreen;
	private bool _missionSelected = false;

	private void Start()
	{
		Tutorial.IsRunningSpecialTutorial = false;
		// The rest of Start still runs after Finish, because Destroy is deferred to the end of the
		// frame.
		Finish();
		Main.Instance.Events.onFinishUpgradeTutorial();
		Main.Instance.Nui.OpenMissionsScreen();
		// The screen is looked up only after OpenMissionsScreen is called. The fields set below
		// undo the locks from the first step.
		_missionsScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
		_missionsScreen.WeaponButton.gameObject.SetActive(true);
		_missionsScreen.TutWeaponButton.gameObject.SetActive(false);
		_missionsScreen.areTutorialBlindBoxesOpened = true;
		_missionsScreen.SetBackButtonAction(Main.Instance.Nui.OpenHomeScreen);
	}
}
