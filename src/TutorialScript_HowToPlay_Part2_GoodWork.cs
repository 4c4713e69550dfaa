/*
 * Tutorial step that shows the grenades-limited tip directly in Awake, re-enabling shooting, both
 * touch zones and both fire buttons while hiding the cover button. Update hides the tip after 3.5
 * seconds. As soon as the player moves, it hides the tip pointer and the fire, secondary fire and
 * cover buttons, then hands off to MovingToPoint3.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_Part2_GoodWork : TutorialScript
{
	private bool isMessageShown;
	private float timer = 3.5f;

	//##################################################
	//##################################################

	private void Awake()
	{

		Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);


		Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;

		Main.Instance.Nui.hud.FireButton.collider.enabled = true;
		Main.Instance.Nui.hud.SecondaryFireButton.collider.enabled = true;
		
		Tutorial.playerCanShoot = true;

		ShowTips("", "", Singleton<HdLocalizationManager>.Instance.Localize("tutorial_popup_text_4"));

		GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.GrenadesLimited);
	}

	   //##################################################
    //##################################################

	private void Update()
	{
		timer -= Time.deltaTime;

		// isMessageShown stops HideTips from repeating every frame once the timer has run out.
		if (isMessageShown == false && timer <= 0)
		{
			isMessageShown = true;
			HideTips();
		}

		if (Scene.Player.IsMoving() == true)
		{
			HideTips();
			Main.Instance.Tutorial.tip.Hide();
			Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
      Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(false);
      Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
			Next<TutorialScript_HowToPlay_MovingToPoint3>();
		}
	}
}
