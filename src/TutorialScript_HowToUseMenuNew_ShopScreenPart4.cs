/*
 * Waits, through throttled scans, for a ShopScreen whose weapon has loaded. It then disables and
 * restyles the upgrade button and removes the back action. It logs the SniperPopUp step and opens
 * an explanatory popup. Pressing OK moves on to Part5, which re-enables the upgrade button when
 * the player goes back.
 */
using UnityEngine;

public class TutorialScript_HowToUseMenuNew_ShopScreenPart4 : TutorialScript
{
	private bool _messageWasShown;

    private void Update()
    {
        if (_messageWasShown)
        {
            return;
        }

        if (Util.DoRarely(this, "WaitForMissionScreen", ScreenScanTimeout))
        {
            ShopScreen screen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>();
            // The IsWeaponLoaded check makes sure GetUpgradeButton is read only after the weapon
            // view is ready.
            if (screen && screen.IsWeaponLoaded())
            {
                UIBaseButton buyButton = screen.GetUpgradeButton();
                // Both isDisabled and the Disabled style are set, so the button is inert and also
                // looks inactive.
                buyButton.isDisabled = true;
                buyButton.GetComponent<UIMainButton>().SetStyle(UIMainButton.Style.Disabled);
                Main.Instance.Tutorial.tip.Hide();
                screen.SetBackButtonAction(null);

                Main.Instance.Tutorial.tip.Hide();
                GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.SniperPopUp);

                TutorialInfoPopup popup = TutorialInfoPopup.Open();
                popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("tutorial_menu_popup_title_2"),
                           Singleton<HdLocalizationManager>.Instance.Localize("tutorial_menu_popup_text_2"),
                           Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"),
                           Tutorial.Speakers.Maddox,
                           delegate()
                    {
                        this.Next<TutorialScript_HowToUseMenuNew_ShopScreenPart5>();
                    });

                 _messageWasShown = true;
            }
        }
    }
}
