/*
 * Starts the base-building tutorial on the home screen. It hides home-overlay extras and locks
 * every shop-overlay button except the base one. It also hides three home-screen buttons and
 * points the tip at the base button. The base button's wrapped click runs the original handler,
 * restores it, and unlocks the buttons and Settings. It also reactivates the hidden buttons, hides
 * the tip and advances to BaseSelectionPart1. Without an active HomeScreen and shop overlay at
 * Start, no handler is installed.
 */
using System;

public class TutorialScript_HowToUseMenuPartBase_BaseButtonClick : TutorialScript
{
    private void Start()
    {
        HomeOverlay homeOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
        if (homeOverlay)
        {
            // The bank button, starter pack and daily bonus icon are not restored by the click
            // handler; BaseSelectionPart1 sets the daily bonus icon again.
            homeOverlay.SetBankButtonStatus(false);
            homeOverlay.SetStatusOfStarterPack(false);
            homeOverlay.ShowDailyBonusIcon(false);
        }

        HomeScreen _homeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeScreen>();
        if (_homeScreen && Main.Instance.Nui.ShopOverlayScreen != null)
        {
            Main.Instance.Nui.ShopOverlayScreen.SetMissionButtonDisabledStatus(true);
            Main.Instance.Nui.ShopOverlayScreen.SetBaseButtonDisabledStatus(false);
            Main.Instance.Nui.ShopOverlayScreen.SetWeaponButtonDisabledStatus(true);
            Main.Instance.Nui.ShopOverlayScreen.SetSpecialsButtonDisabledStatus(true);
            Main.Instance.Nui.ShopOverlayScreen.SetSkinsButtonDisabledStatus(true);

            _homeScreen.ArnoldPackButton.gameObject.SetActive(false);
            _homeScreen.GlobalAssaultEventButton.gameObject.SetActive(false);
            _homeScreen.tierSpenderButton.gameObject.SetActive(false);

            UIBaseButton baseButton = Main.Instance.Nui.ShopOverlayScreen.BaseDefenseButton;

            if (baseButton)
            {
                Main.Instance.Tutorial.tip.SetTarget(baseButton.transform, TutorialTip.Side.Top);

                // The previous handler is kept so the base button still opens the base screen, and
                // it is put back on the first click so the tutorial logic runs once.
                Action previousOnClick = baseButton.onClick;
                baseButton.onClick = delegate()
                {
                    if (previousOnClick != null)
                    {
                        previousOnClick();
                    }
                    baseButton.onClick = previousOnClick;

                    if (Main.Instance.Nui.ShopOverlayScreen != null)
                    {
                        Main.Instance.Nui.ShopOverlayScreen.SetMissionButtonDisabledStatus(false);
                        Main.Instance.Nui.ShopOverlayScreen.SetWeaponButtonDisabledStatus(false);
                        Main.Instance.Nui.ShopOverlayScreen.SetSpecialsButtonDisabledStatus(false);
                        Main.Instance.Nui.ShopOverlayScreen.SetBaseButtonDisabledStatus(false);
                        Main.Instance.Nui.ShopOverlayScreen.SetSkinsButtonDisabledStatus(false);
                    }

                    // Settings was disabled in HomeScreenStart; it is re-enabled here.
                    _homeScreen.SettingsButton.isDisabled = false;

                    _homeScreen.ArnoldPackButton.gameObject.SetActive(true);
                    _homeScreen.GlobalAssaultEventButton.gameObject.SetActive(true);
                    _homeScreen.tierSpenderButton.gameObject.SetActive(true);

                    Main.Instance.Tutorial.tip.Hide();
                    Next<TutorialScript_HowToUseMenuPartBase_BaseSelectionPart1>();
                };
            }
        }
    }
}
