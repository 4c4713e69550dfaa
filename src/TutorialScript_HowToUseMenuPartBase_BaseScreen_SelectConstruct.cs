/*
 * Waits on the base upgrade screen for the player to press the third-currency upgrade button.
 * Start removes the back action and points the tip at that button. A one-shot wrapper runs the
 * original handler, restores it, hides the tip and moves on to the done popup.
 */
using System;
using UnityEngine;

public class TutorialScript_HowToUseMenuPartBase_BaseScreen_SelectConstruct : TutorialScript
{
    private ResistanceBaseUpgradeScreen baseUpgradeScreen;

    private void Start()
    {
        // Start expects a ResistanceBaseUpgradeScreen to be active; the result is used without a
        // null check.
        baseUpgradeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ResistanceBaseUpgradeScreen>();

        baseUpgradeScreen.SetBackButtonAction(null);

        Main.Instance.Tutorial.tip.SetTarget(baseUpgradeScreen.ButtonUpgradeThirdCurrency.transform, TutorialTip.Side.Left);

        Action previousOnClick1 = baseUpgradeScreen.ButtonUpgradeThirdCurrency.onClick;
        baseUpgradeScreen.ButtonUpgradeThirdCurrency.onClick = delegate()
        {
            if (previousOnClick1 != null)
            {
                previousOnClick1();
            }
            baseUpgradeScreen.ButtonUpgradeThirdCurrency.onClick = previousOnClick1;
            
            Main.Instance.Tutorial.tip.Hide();

            this.Next<TutorialScript_HowToUseMenuPartBase_DonePopup>();
        };
    }
}
