/// <summary>
/// Opening step of the grenade part. Awake hides the cover-change buttons, the left-hand tip and
/// the action buttons, disables both touch zones and turns alternative controls on. The first
/// Update opens an info popup and pauses time, and the step advances only from the popup's
/// callback.
/// </summary>
public class TutorialScript_HowToPlay_Part2_Welcome : TutorialScript
{
	private bool _messageWasShown;

	//##################################################
	//##################################################

	private void Awake()
	{
		Main.Instance.Nui.hud.isChangeCoverLeftButtonVisible  = false;
		Main.Instance.Nui.hud.isChangeCoverRightButtonVisible = false;

		Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;

		Main.Instance.RobocopSettings.AlternativeControls = true;

		Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.ReloadButton.collider.enabled = false;
		Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(false);

		Main.Instance.Nui.hud.ShowLeftHandTip(false);
	}

    //##################################################
    //##################################################

    private void Update()
    {
    	// _messageWasShown keeps the popup to a single opening, and every later Update returns at
    	// once.
    	if (_messageWasShown == true)
    	{
    		return;
    	}

		// Flags the mission-start show as paused while the popup is up, and the callback clears it
		// again.
		Tutorial.missionStartingShowIsPaused = true;

		GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.GrenadePopUp);

		// The delegate given to Init clears the flag and lifts the Misc pause before calling Next,
		// so this step never moves on by itself.
		var tutorialInfoPopup = TutorialInfoPopup.Open();
		tutorialInfoPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("tutorial_popup_title_3"),
			                   Singleton<HdLocalizationManager>.Instance.Localize("tutorial_popup_text_3_b"),
		                   	   Singleton<HdLocalizationManager>.Instance.Localize("generic_next"),
		                   	   Tutorial.Speakers.Kim,
		                   	   delegate
		               		   {
		               	   		   Tutorial.missionStartingShowIsPaused = false;
		               		   	   TimeControl.Pause(false, TimeControl.PauseTypes.Misc);
		               			   Next<TutorialScript_HowToPlay_Part2_SpawnSecondayButton>();
		               		   });
		// Time is paused with the Misc type only after the popup is set up, and the delegate's
		// Pause(false, Misc) is the matching release.
		TimeControl.Pause(true, TimeControl.PauseTypes.Misc);

		_messageWasShown = true;
    }

	//##################################################
	//##################################################
}
