/*
 * Guides the player to the vault button on the base screen. Start removes the back action, points
 * the tip at the button with a vertical offset, and wraps its click handler. The first click runs
 * the original handler and restores it, re-enables the screen buttons, hides the tip and moves on
 * to the currency step.
 */
using System;
using UnityEngine;

public class TutorialScript_HowToUseMenuPartBase_BaseScreen_SelectNode : TutorialScript
{
    private ResistanceBaseScreen _baseScreen;

    private void Start()
    {
        _baseScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ResistanceBaseScreen>();
        _baseScreen.SetBackButtonAction(null);

        Main.Instance.Tutorial.tip.SetTarget(_baseScreen.VaultButton.transform, TutorialTip.Side.Left, -60f);

        Action previousOnClick1 = _baseScreen.VaultButton.onClick;
        _baseScreen.VaultButton.onClick = delegate()
        {
            if (previousOnClick1 != null)
            {
                previousOnClick1();
            }
            _baseScreen.VaultButton.onClick = previousOnClick1;

            // The screen buttons were disabled in BaseSelectionPart1; this is where they come back
            // on.
            _baseScreen.EnableDisableButtonsForTutorial(true);
            Main.Instance.Tutorial.tip.Hide();
            
            this.Next<TutorialScript_HowToUseMenuPartBase_GiveCurrency>();
        };
    }
}
