/*
 * Ends the menu tutorial with a final popup, then a starter pack offer. Update waits until no
 * popups are open and the missions screen is idle: not walking through, not tweening, and no
 * cutscene playing. It then logs the SkynetPopUp step, shows the "tutorial_end" PlayHaven
 * placement and opens the finish popup, all once. Pressing OK calls OnFinishTutorial. That method
 * opens the pack popup from settings, finishes the tutorial and restores normal navigation on the
 * missions screen and home overlay.
 */
using System;
using UnityEngine;

public class TutorialScript_HowToUseMenuPackPopup_Welcome : TutorialScript
{
    private bool _messageShown;

	private void Awake()
	{
	}

	private void Update()
	{
        int totalPopupsCount = Main.Instance.Nui.GetActivePopupsCount();
        // The popup-count check runs every frame before the throttle, so the finish popup never
        // stacks on top of another popup.
        if (!_messageShown && totalPopupsCount == 0)
        {
            if (Util.DoRarely(this, "WaitForMissionScreen", ScreenScanTimeout))
			{
				CutsceneScreen cutsceneScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<CutsceneScreen>();
				MissionsScreen _missionsScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
                if (_missionsScreen && ! _missionsScreen.IsWalkingThrough() && ! _missionsScreen.IsMapTweening())
			    {
				    // A missing cutscene screen counts as not playing, so the popup can appear
				    // without one.
				    if (! cutsceneScreen || ! cutsceneScreen.IsPlaying())
				    {
                        GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.SkynetPopUp);
                        Singleton<PluginManager>.Instance.PlayHaven.ShowPlacement("tutorial_end", false);
                        TutorialInfoPopup popup = TutorialInfoPopup.Open();
					    _missionsScreen.areTutorialBlindBoxesOpened = true;
                        popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("tutorial_menu_popup_title_Finish"),
                                   Singleton<HdLocalizationManager>.Instance.Localize("tutorial_menu_popup_text_Finish_b"),
                                   Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"),
                                   Tutorial.Speakers.Maddox,
                                   delegate()
                                   {
                                        OnFinishTutorial();
                                   }
                        );

                        // The flag is set when the popup opens, so throttled scans cannot open a
                        // second popup before OK is pressed.
                        _messageShown = true;
				    }
			    }
			}
        }
	}

    /// <summary>
    /// Runs from the finish popup's OK. Finish happens before onFinishTutorial is invoked, so
    /// listeners see the tutorial already finished.
    /// </summary>
    private void OnFinishTutorial()
    {
        // The "Starting_PackItem" setting is turned into an array with Util.HumanListToArray. A
        // null or empty result skips the pack popup, but the tutorial still finishes.
        string[] _array = Util.HumanListToArray(Main.Instance.Settings.GetString("Starting_PackItem").Value);
        PackPopup _packPopup;
        if(_array != null && _array.Length > 0)
        {
            _packPopup = PackPopup.Open();
            // Only the first two entries are used. With three entries, Init gets _array[0] and
            // _array[1] and the third is ignored; with one entry, the single-argument Init is
            // used.
            if(_array.Length > 1)
            {
                _packPopup.Init(_array[0], _array[1]);
            }
            else
            {
                _packPopup.Init(_array[0]);
            }
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.PacksPopUpTutorialEnd);
        }
        Finish();
        Main.Instance.Events.onFinishTutorial.Invoke();
        MissionsScreen screen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
        if (screen)
        {
            screen.selectArnoldTrialIcon = true;
            // The back action, cleared by earlier steps, is set back to opening the home screen.
            screen.SetBackButtonAction(new Action(Main.Instance.Nui.OpenHomeScreen));
            screen.SetTierButtons();
        }

        HomeOverlay _homeScreenOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
        if (_homeScreenOverlay != null)
        {
            _homeScreenOverlay.SetButtonsEnableStates(true);
        }

    }
}
