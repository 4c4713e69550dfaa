/*
 * Guides the player to the missions button on the home screen. When the missions screen is already
 * open it skips straight to the map-icon step. Otherwise it locks the other shop-overlay buttons
 * and points the tip at the missions button. It wraps that button's click handler so the first
 * click runs the original action, removes the wrapper, unlocks everything and advances. If no
 * HomeScreen is active at Start, no tip or handler is installed and the step does not advance on
 * its own.
 */
using System;

public class TutorialScript_HowToUseMenuNew_MissionButtonClick : TutorialScript
{
	private void Awake()
	{
	}

	private void Start()
	{
        MissionsScreen screen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
        // The check for an already-open missions screen comes first, so this step is skipped when
        // the player is already past it.
        if (screen)
        {
            Next<TutorialScript_HowToUseMenuNew_MissionSelectionClickIcon>();
            return;
        }
        if (Main.Instance.Nui.ShopOverlayScreen != null)
        {           
            Main.Instance.Nui.ShopOverlayScreen.SetMissionButtonDisabledStatus(false);
            Main.Instance.Nui.ShopOverlayScreen.SetWeaponButtonDisabledStatus(true);
            Main.Instance.Nui.ShopOverlayScreen.SetSpecialsButtonDisabledStatus(true);
            // Only the mission and base buttons stay enabled here; weapons, specials and skins are
            // locked until the mission button is clicked.
            Main.Instance.Nui.ShopOverlayScreen.SetBaseButtonDisabledStatus(false);
            Main.Instance.Nui.ShopOverlayScreen.SetSkinsButtonDisabledStatus(true);
        }

        HomeScreen _homeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeScreen>();
        if (_homeScreen)
        {
            UIBaseButton missionButton = Main.Instance.Nui.ShopOverlayScreen.MissionsButton;
            // Settings stays disabled until the wrapped click below runs, which sets isDisabled
            // back to false.
            _homeScreen.SettingsButton.isDisabled = true;
            if (missionButton)
            {
                Main.Instance.Tutorial.tip.SetTarget(missionButton.transform, TutorialTip.Side.Left);

                // The original handler is captured so the wrapper can run it first. Putting it
                // back on the first click means the tutorial logic fires only once.
                Action previousOnClick = missionButton.onClick;
                missionButton.onClick = delegate()
                {
                    if (previousOnClick != null)
                    {
                        previousOnClick();
                    }
                    missionButton.onClick = previousOnClick;

                    // All five overlay buttons are unlocked here, which undoes the partial lock
                    // applied at Start.
                    if (Main.Instance.Nui.ShopOverlayScreen != null)
                    {
                        Main.Instance.Nui.ShopOverlayScreen.SetMissionButtonDisabledStatus(false);
                        Main.Instance.Nui.ShopOverlayScreen.SetWeaponButtonDisabledStatus(false);
                        Main.Instance.Nui.ShopOverlayScreen.SetSpecialsButtonDisabledStatus(false);
                        Main.Instance.Nui.ShopOverlayScreen.SetBaseButtonDisabledStatus(false);
                        Main.Instance.Nui.ShopOverlayScreen.SetSkinsButtonDisabledStatus(false);
                    }

                    _homeScreen.SettingsButton.isDisabled = false;
                    Main.Instance.Tutorial.tip.Hide();
                    Next<TutorialScript_HowToUseMenuNew_MissionSelectionClickIcon>();
                };
            }
        }
    }
}
