/*
 * Shows the weapon-required popup once the missions screen is open and the map has stopped
 * tweening. First it locks that screen so only the tutorial weapon button remains. It logs the
 * SniperRequiredPopUp step, then opens a localized info popup. Pressing OK moves on to the step
 * that points at the weapon button.
 */
using UnityEngine;

public class TutorialScript_HowToUseMenuNew_MissionSelection_WeaponReqPopup : TutorialScript
{
    private bool _messageWasShown;

    private void Update()
    {
        // The early return keeps the popup from opening again on later frames while it is still
        // up.
        if (_messageWasShown)
        {
            return;
        }

        if (Util.DoRarely(this, "WaitForMissionScreen", ScreenScanTimeout))
        {
            MissionsScreen missionsScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
            if (missionsScreen && ! missionsScreen.IsMapTweening())
            {
                 Main.Instance.Tutorial.tip.Hide();
                 missionsScreen.SetBackButtonAction(null);
                 missionsScreen.PlayButton.gameObject.SetActive(false);
                 missionsScreen.WeaponButton.gameObject.SetActive(false);
                 missionsScreen.TutWeaponButton.gameObject.SetActive(true);
                 GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.SniperRequiredPopUp);

                 Main.Instance.Tutorial.tip.Hide();
                 // Blind boxes stay closed while the guided flow continues; the Play step reopens
                 // them when the missions screen closes.
                 missionsScreen.areTutorialBlindBoxesOpened = false;

                 TutorialInfoPopup popup = TutorialInfoPopup.Open();
                 popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("tutorial_menu_popup_title_4"),
                            Singleton<HdLocalizationManager>.Instance.Localize("tutorial_menu_popup_text_4"),
                            Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"),
                            Tutorial.Speakers.Maddox,
                            delegate()
                     {
                         this.Next<TutorialScript_HowToUseMenuNew_MissionSelect_WeaponButton>();
                     });

                 // The flag is set right after opening, not on OK, so throttled scans that run
                 // while the popup is visible do nothing.
                 _messageWasShown = true;
            }
        }
    }
}
