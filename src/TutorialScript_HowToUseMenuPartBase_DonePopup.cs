/*
 * This last base-tutorial step waits for BaseDefenseNodeUpgradeInfoPopup. On first sight it ends
 * the special tutorial, then wraps the popup's Continue handler. After the original handler runs,
 * a done popup opens, and its OK calls OnMissionFinished. That method restores the base screen's
 * back action and buttons, re-enables the overlay's bank and starter pack, and runs
 * InvasionManager.PostLoad.
 */
using UnityEngine;

public class TutorialScript_HowToUseMenuPartBase_DonePopup : TutorialScript
{
	private bool _messageWasShown;
	private ResistanceBaseUpgradeScreen baseUpgradeScreen;

	private void Awake()
	{
		// Awake needs an active ResistanceBaseUpgradeScreen, because the lookup is dereferenced
		// without a check.
		baseUpgradeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ResistanceBaseUpgradeScreen>();
		baseUpgradeScreen.SetBackButtonAction(null);
		Main.Instance.Tutorial.tip.Hide();
	}

	private void Update()
	{
		BaseDefenseNodeUpgradeInfoPopup popup = Main.Instance.Nui.windowManager.FindActiveWindowOfType<BaseDefenseNodeUpgradeInfoPopup>();

		if (!_messageWasShown && popup != null)
		{
			if (Tutorial.IsRunningSpecialTutorial)
			{
				Tutorial.IsRunningSpecialTutorial = false;
				Finish();
				Main.Instance.Events.onFinishResistanceBaseTutorial();
			}
			var ONBUTTONCONTINUE = popup.ButtonContinue.onClick;
            // The wrapper is installed once because of the flag. It restores the original handler
            // after calling it, so the done popup opens only on the first Continue.
            popup.ButtonContinue.onClick = delegate
            {
                if (ONBUTTONCONTINUE != null) ONBUTTONCONTINUE();
                popup.ButtonContinue.onClick = ONBUTTONCONTINUE;
                var POPUP = TutorialInfoPopup.Open();
                POPUP.Init(
				    Singleton<HdLocalizationManager>.Instance.Localize("tutorial_base_popup_done_title"),
					Singleton<HdLocalizationManager>.Instance.Localize("tutorial_base_popup_done_text"),
					Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"),
				    Tutorial.Speakers.Maddox,
				    delegate
				     {
				         OnMissionFinished();
				     });
            };


			_messageWasShown = true;
		}
	}
	/// <summary>
	/// This runs from the popup callback after Finish has destroyed the component, so it relies on
	/// fresh window lookups only. Update already cleared the flag, so the first block runs only if
	/// the flag was set again in between.
	/// </summary>
	private void OnMissionFinished()
	{
		if (Tutorial.IsRunningSpecialTutorial)
		{
			Tutorial.IsRunningSpecialTutorial = false;
			Finish();
			Main.Instance.Events.onFinishResistanceBaseTutorial();
		}
		ResistanceBaseUpgradeScreen baseUpgradeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ResistanceBaseUpgradeScreen>();
		baseUpgradeScreen.AddBackButtonAction(() => Main.Instance.Nui.OpenResistanceBaseScreen(null));
		baseUpgradeScreen.EnableDisableButtonsForTutorial(true);
		HomeOverlay overlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
		if(overlay)
		{
			overlay.SetBankButtonStatus(true);
			overlay.SetStatusOfStarterPack(true);
		}
		Singleton<InvasionManager>.Instance.PostLoad();
	}
}
