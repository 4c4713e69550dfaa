/*
 * Polls every frame until the missions screen is open and its map has stopped tweening. It then
 * enables the "Tutorial02" map button, points the tip at it and wraps its click handler. The click
 * decides the next step by ownership of the "SR_T1_DU_SRT1DU" weapon: owners go straight to the
 * Play step. Players without it get the tutorial weapon button and the weapon-required popup.
 */
using System;
using UnityEngine;

public class TutorialScript_HowToUseMenuNew_MissionSelectionClickIcon : TutorialScript
{
	private bool _missionSelected;

	private void Update()
	{
        if (_missionSelected)
        {
            return;
        }

        MissionsScreen missionsScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
		// Targeting waits for the map to stop tweening; otherwise the tip could anchor to a button
		// that is still moving.
		if (missionsScreen && ! missionsScreen.IsMapTweening())
		{
			UIBaseButton mapButton = missionsScreen.GetMapButtonForTutorial("Tutorial02");
			mapButton.collider.enabled = true;
            Main.Instance.Tutorial.tip.SetTarget((Transform)mapButton.transform, TutorialTip.Side.Right);
            missionsScreen.SetBackButtonAction(null);
            // The flag is set before the handler is wrapped, so later Update calls return early
            // and never wrap the button twice.
            _missionSelected = true;

            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Tutorial2Arrow);

            Action previousOnClick = mapButton.onClick;
            // The closure captures this frame's missionsScreen and mapButton. It runs the original
            // handler first, then restores it, so the tutorial branch runs only on the first
            // click.
            mapButton.onClick = delegate()
            {
                if (previousOnClick != null)
                {
                    previousOnClick();
                }
                mapButton.onClick = previousOnClick;

                mapButton.collider.enabled = false;
                Main.Instance.Tutorial.tip.Hide();
                missionsScreen.areTutorialBlindBoxesOpened = false;

                if (Main.Instance.PlayerInfo.weapons.HasWeapon("SR_T1_DU_SRT1DU"))
                {
                    this.Next<TutorialScript_HowToUseMenuNew_MissionSelection_Play>();
                }
                else
                {
                    missionsScreen.PlayButton.gameObject.SetActive(false);
                    missionsScreen.WeaponButton.gameObject.SetActive(false);
                    missionsScreen.TutWeaponButton.gameObject.SetActive(true);
                    this.Next<TutorialScript_HowToUseMenuNew_MissionSelection_WeaponReqPopup>();
                }
            };
		}
	}
}
