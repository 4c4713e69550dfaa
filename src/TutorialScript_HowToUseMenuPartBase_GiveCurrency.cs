/*
 * Waits every frame for the base upgrade screen. On the first frame it appears, it locks the
 * screen and opens a popup that offers free RP. Pressing OK credits the RP and moves on to the
 * construct step, which targets the upgrade button paid in that currency.
 */
using UnityEngine;

public class TutorialScript_HowToUseMenuPartBase_GiveCurrency : TutorialScript
{
	private ResistanceBaseUpgradeScreen _baseUpgradeScreen;
	private bool _buttonSelected;

	private void Update()
	{
		 _baseUpgradeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ResistanceBaseUpgradeScreen>();
        if (_baseUpgradeScreen != null && !_buttonSelected)
        {
            // Latching first keeps the popup from reopening while the upgrade screen stays active.
            _buttonSelected = true;

            _baseUpgradeScreen.SetBackButtonAction(null);
            _baseUpgradeScreen.EnableDisableButtonsForTutorial(false);

            HomeOverlay homeOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
            if (homeOverlay)
            {
                homeOverlay.SetBankButtonStatus(false);
                homeOverlay.SetStatusOfStarterPack(false);
            }

            // The same rpCost value is shown in the reward label and credited in the OK handler,
            // so the two always match.
            int rpCost = 340;

            TutorialInfoPopup popup = TutorialInfoPopup.Open();
            popup.InitWithRewards(Singleton<HdLocalizationManager>.Instance.Localize("tutorial_base_popup_title_currency"),
                                  Singleton<HdLocalizationManager>.Instance.Localize("tutorial_base_popup_text_currency"),
                                  ""  + UIUtil.ToNGUIString(UIUtil.RpColor) + " " + UIUtil.RpSymbol + rpCost.ToString() + UIUtil.ToNGUIString(Color.white),
                                  Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"),
                                  Tutorial.Speakers.Maddox,
                                  delegate()
                               {
                                   // RP is credited only when OK is pressed, not when the popup
                                   // opens.
                                   Main.Instance.PlayerInfo.stats.EarnMoney("rp", rpCost, "BaseTutorial", "FreeMoney");

                                   this.Next<TutorialScript_HowToUseMenuPartBase_BaseScreen_SelectConstruct>();
                               });
        }
	}
}
