/*
 * Waits, at a throttled rate, for the missions screen. It then swaps the normal Play and Weapon
 * buttons for the tutorial weapon button and points the tip at it. Once that has happened and a
 * ShopScreen becomes active, it hides the tip and moves on to the buy step.
 */
using UnityEngine;

public class TutorialScript_HowToUseMenuNew_MissionSelect_WeaponButton : TutorialScript
{
    private MissionsScreen _missionsScreen;
    private bool _buttonSelected;

	private void Start()
	{
	}

	private void Update()
	{
        if (Util.DoRarely(this, "WaitForMissionScreen", ScreenScanTimeout))
        {
            _missionsScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
            // _buttonSelected limits the screen setup and the analytics log to the first scan that
            // finds the screen.
            if (_missionsScreen && ! _buttonSelected)
            {
                _missionsScreen.SetBackButtonAction(null);
                _missionsScreen.PlayButton.gameObject.SetActive(false);
                _missionsScreen.WeaponButton.gameObject.SetActive(false);
                _missionsScreen.TutWeaponButton.gameObject.SetActive(true);
                GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.WeaponsButton);
                Transform target = _missionsScreen.TutWeaponButton.transform;
                Main.Instance.Tutorial.tip.SetTarget(null, Vector3.zero, target, TutorialTip.Side.Right, 20f, int.MaxValue, 80, Tutorial.Speakers.Kim, null, true, "escalation");
                _buttonSelected = true;
            }
        }

        // This check is not throttled: it runs every frame once the button has been set up, so the
        // step advances on the first frame a ShopScreen is active.
        if (_buttonSelected && Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>() != null)
        {
            Main.Instance.Tutorial.tip.Hide();
            this.Next<TutorialScript_HowToUseMenuNew_ShopScreenPressBuy>();
        }
	}
}
