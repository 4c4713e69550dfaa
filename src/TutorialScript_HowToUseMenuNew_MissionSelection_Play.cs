/*
 * Shows the Play button on the missions screen and finishes the tutorial part when that screen
 * closes. Start subscribes to window-close events and hides the weapon buttons. A throttled Update
 * waits for the map to stop tweening, then points the tip at Play once. When the closing window is
 * the stored missions screen, it restores the blind boxes and Weapon button, then finishes.
 */
using UnityEngine;

public class TutorialScript_HowToUseMenuNew_MissionSelection_Play : TutorialScript
{
	private MissionsScreen _missionsScreen;
	private bool _missionSelected;

	private void Awake()
	{
	}

	private void Start()
	{
        // The unsubscribe is registered in onDestroyDelegate, and the Main.Exists check keeps it
        // from touching Main during teardown when Main is already gone.
        Main.Instance.Nui.windowManager.onWindowClose += OnWindowClose;
        onDestroyDelegate += delegate()
        {
            if (Main.Exists)
            {
                Main.Instance.Nui.windowManager.onWindowClose -= OnWindowClose;
            }
        };

		// Start expects a MissionsScreen to be active; the result is used without a null check.
		_missionsScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
		_missionsScreen.WeaponButton.gameObject.SetActive(false);
        _missionsScreen.TutWeaponButton.gameObject.SetActive(false);
		_missionsScreen.SetBackButtonAction(null);
        _missionsScreen.areTutorialBlindBoxesOpened = false;
	}

	private void OnWindowClose(NUIWindow window)
	{
        // Other windows closing are ignored; only the screen captured at Start ends the step.
        if (window == _missionsScreen)
        {
            Main.Instance.Tutorial.tip.Hide();
            _missionsScreen.areTutorialBlindBoxesOpened = true;
            _missionsScreen.WeaponButton.gameObject.SetActive(true);
            this.Finish();
        }
	}

	private void Update()
	{
		if (Util.DoRarely(this, "WaitForMissionScreen", ScreenScanTimeout) && _missionsScreen && _missionSelected == false && _missionsScreen.IsMapTweening() == false)
		{
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Tutorial2Play);

            Transform target = _missionsScreen.PlayButton.transform;
            _missionsScreen.PlayButton.collider.enabled = true;
            Main.Instance.Tutorial.tip.SetTarget(null, Vector3.zero, target.transform, TutorialTip.Side.Left, 20f, int.MaxValue, 80, Tutorial.Speakers.Kim, null, true, "escalation");
            _missionSelected = true;
		}
	}
}
