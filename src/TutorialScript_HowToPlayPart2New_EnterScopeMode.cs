/*
 * Tutorial step that teaches entering scope mode with the fire button. Awake re-enables shooting
 * and both touch zones and hides the cover button, while Start shows the tip, logs the analytics
 * step and turns the fire button on. Update highlights the fire button in cover and moves to the
 * first fire-in-scope step as soon as the sniper HUD reports the scope visible.
 */
using UnityEngine;

public class TutorialScript_HowToPlayPart2New_EnterScopeMode : TutorialScript
{
    private bool _fireButtonHighlighted;

    //##################################################
    //##################################################

    private void Awake()
    {
		Tutorial.playerCanShoot = true;

		Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;

		Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
    }

    //##################################################
    //##################################################

    protected void Start()
    {
		ShowTips("", "", Singleton<HdLocalizationManager>.Instance.Localize("tutorial_tap_fire_to_zoom"));
		GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.TaptoEnterScope);
		
		Main.Instance.Nui.hud.FireButton.gameObject.SetActive(true);
		Main.Instance.Nui.hud.FireButton.collider.enabled = true;
	}

    //##################################################
    //##################################################

    private void Update()
    {
        // Highlighting waits until the player is covered in and the camera has no behaviour in
        // progress, and _fireButtonHighlighted limits SetTarget to a single call.
        if (Scene.Player.IsCoveredIn() && Scene.Camera.IsDoingBehaviour == false)
        {
 			if (_fireButtonHighlighted == false && Main.Instance.Nui.hud.FireButton.gameObject.activeSelf)
			{
				_fireButtonHighlighted = true;
				Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.FireButton.transform, TutorialTip.Side.TopLeft, false);
			}
		}

		if (Main.Instance.Nui.hud.SniperHUD.ScopeVisible)
		{
			Main.Instance.Tutorial.tip.Hide();
 			Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
 			Main.Instance.Nui.hud.CoverButton.collider.enabled = false;//-V3022

			Next<TutorialScript_HowToPlayPart2New_FireInScopeMode1>();
		}
	}
}
