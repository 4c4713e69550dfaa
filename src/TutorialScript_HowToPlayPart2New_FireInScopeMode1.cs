/*
 * Tutorial step in which the player, already in scope, fires at the enemy. Awake enables shooting,
 * both touch zones and fire button input and hides the cover button, and Start shows the tip and
 * logs the analytics step.
 */
using UnityEngine;

public class TutorialScript_HowToPlayPart2New_FireInScopeMode1 : TutorialScript
{
    private bool _fireButtonHighlighted;

    //##################################################
    //##################################################

    private void Awake()
    {
		Tutorial.playerCanShoot = true;

		Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;

		Main.Instance.Nui.hud.FireButton.collider.enabled = true;
 		Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
    }

    //##################################################
    //##################################################

    protected void Start()
    {
		ShowTips("", "", Singleton<HdLocalizationManager>.Instance.Localize("tutorial_tap_fire_2"));
		GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.DestroytheEnemy);
	}

    //##################################################
    //##################################################

    private void Update()
    {
		// Points the tip at the fire button a single time, once that button is active.
		if (_fireButtonHighlighted == false && Main.Instance.Nui.hud.FireButton.gameObject.activeSelf)
		{
			_fireButtonHighlighted = true;
			Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.FireButton.transform, TutorialTip.Side.TopLeft, false);
		}

		// The step completes on a frame when the scope is visible and the fire button is held
		// down, then passes on to the cover-out step.
		if (Main.Instance.Nui.hud.SniperHUD.ScopeVisible && Main.Instance.Nui.hud.IsFireButtonDown())
		{
			HideTips();
			Main.Instance.Tutorial.tip.Hide();
			
			Next<TutorialScript_HowToPlayPart2New_CoverOutFromZoom>();
		}
    }
}
