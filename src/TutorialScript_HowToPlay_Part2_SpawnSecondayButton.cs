/*
 * Tutorial step that introduces the secondary fire button. Awake blocks shooting, and Start
 * disables both touch zones and hides the fire button. Update waits for a frame in which the
 * player is still and no camera behaviour runs, then shows the tip and the targeted secondary fire
 * button once. It moves on to the grenade step when the HUD reports aiming while the player is in
 * secondary fire mode.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_Part2_SpawnSecondayButton : TutorialScript
{
	private bool _tipShown;

	//##################################################
	//##################################################

	private void Awake()
	{
		Tutorial.playerCanShoot = false;
		_tipShown = false;
	}

	//##################################################
	//##################################################

    private void Start()
    {
    	Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;
		Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
    }

    //##################################################
    //##################################################

    private void Update()
    {
    	if (_tipShown == false)
    	{
    		if (Scene.Player.IsMoving() == false && Scene.Camera.IsDoingBehaviour == false)
    		{
    			_tipShown = true;
				ShowTips("", "", Singleton<HdLocalizationManager>.Instance.Localize("tutorial_tap_on_second_fire"));
		        Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(true);
        		Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.SecondaryFireButton.transform, TutorialTip.Side.TopLeft, false);

		       GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.TapSecondary);
    		}
    	}

		if (Main.Instance.Nui.hud.IsPlayerAiming(true) && Scene.Player.IsInSecondaryFireMode)
		{
			HideTips();
   			Next<TutorialScript_HowToPlay_Part2_HowToShootGrande0>();
		}
    }
}
