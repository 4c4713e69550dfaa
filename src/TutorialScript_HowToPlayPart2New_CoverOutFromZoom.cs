/*
 * Tutorial step that asks the player to leave the zoomed view by returning to cover. Awake
 * disables both touch zones, fire button input and the zoom bar thumb, but shows and enables the
 * cover button. Update aims the tip at that button and, once the player is covering in or covered
 * in, clears both tip displays and calls Next with the good-work step.
 */
using UnityEngine;

public class TutorialScript_HowToPlayPart2New_CoverOutFromZoom : TutorialScript
{
    private bool _coverButtonHighlighted;

    //##################################################
    //##################################################

    private void Awake()
    {
		Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;

		Main.Instance.Nui.hud.FireButton.collider.enabled = false;
		
		Main.Instance.Nui.hud.CoverButton.collider.enabled = true;		
        Main.Instance.Nui.hud.SniperHUD.ZoomBarThumb.collider.enabled = false;        
		Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(true);
    }

    //##################################################
    //##################################################

    protected void Start()
    {
		ShowTips("", "", Singleton<HdLocalizationManager>.Instance.Localize("tutorial_cover_out"));
		GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.TaptoExitScope);
    }

    //##################################################
    //##################################################

    private void Update()
    {
		// The flag makes SetTarget run once, and the fire button check holds it back until that
		// button is active before pointing at the cover button.
		if (_coverButtonHighlighted == false && Main.Instance.Nui.hud.FireButton.gameObject.activeSelf)
		{
			_coverButtonHighlighted = true;
			Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.CoverButton.transform, TutorialTip.Side.TopRight, false);
		}

		if (Scene.Player.IsCoveredIn() || Scene.Player.IsCoveringIn())
		{
			Main.Instance.Tutorial.tip.Hide();
			HideTips();
   			Next<TutorialScript_HowToPlayPart2New_GoodWork>();
		}
    }
}
