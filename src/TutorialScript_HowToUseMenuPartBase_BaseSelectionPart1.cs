/*
 * Waits every frame for the base screen. On the first frame it appears, it removes the back
 * action, disables the screen's buttons and adjusts the home overlay icons. It then opens the base
 * info popup. Closing that popup runs its original close handler, restores it, and moves on to the
 * vault-button step.
 */
using System;
using UnityEngine;

public class TutorialScript_HowToUseMenuPartBase_BaseSelectionPart1 : TutorialScript
{
	private ResistanceBaseScreen _baseScreen;
	private bool _buttonSelected;

	private void Update()
	{
        _baseScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ResistanceBaseScreen>();
        if (_baseScreen != null && !_buttonSelected)
        {
            // The latch is set first, so the popup opens only once even though the lookup repeats
            // every frame.
            _buttonSelected = true;
            _baseScreen.SetBackButtonAction(null);
            _baseScreen.EnableDisableButtonsForTutorial(false);

            HomeOverlay homeOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
            if (homeOverlay)
            {
                homeOverlay.SetBankButtonStatus(false);
                homeOverlay.SetStatusOfStarterPack(false);
                // The daily bonus icon is shown here after being hidden in BaseButtonClick.
                homeOverlay.ShowDailyBonusIcon(true);
            }

            BaseTutorialInfoPopup popup = BaseTutorialInfoPopup.Open();
            Action previousOnClick1 = popup.CloseButton.onClick;
            popup.CloseButton.onClick = delegate()
            {
                if (previousOnClick1 != null)
                {
                    previousOnClick1();
                }
                popup.CloseButton.onClick = previousOnClick1;

                this.Next<TutorialScript_HowToUseMenuPartBase_BaseScreen_SelectNode>();
            };
        }
	}
}
