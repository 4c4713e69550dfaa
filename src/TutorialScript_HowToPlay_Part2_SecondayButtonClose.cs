/*
 * Tutorial step that follows the barrel kill. Awake blocks shooting, and Start disables both touch
 * zones and fire button input. The first Update shows the tip, logs the analytics step and shows,
 * enables and targets the secondary fire button. The step ends when the player is covering in or
 * covered in, handing off to Part2_GoodWork.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_Part2_SecondayButtonClose : TutorialScript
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
		Main.Instance.Nui.hud.FireButton.collider.enabled = false;
    }

    //##################################################
    //##################################################

    private void Update()
    {
    	// _tipShown makes this setup run on the first Update only.
    	if (_tipShown == false)
    	{
    		_tipShown = true;

			ShowTips("", "", Singleton<HdLocalizationManager>.Instance.Localize("tutorial_tap_on_second_fire_off"));
			
			GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.NormalFire);

		    Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(true);
		    Main.Instance.Nui.hud.SecondaryFireButton.collider.enabled = true;
    		Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.SecondaryFireButton.transform, TutorialTip.Side.TopLeft, false);
    	}

		if (Scene.Player.IsCoveredIn() || Scene.Player.IsCoveringIn())
		{
			Main.Instance.Tutorial.tip.Hide();
			HideTips();
   			Next<TutorialScript_HowToPlay_Part2_GoodWork>();
		}
    }
}
