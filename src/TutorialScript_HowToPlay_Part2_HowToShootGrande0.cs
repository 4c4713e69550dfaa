/*
 * Tutorial step in which the player blows up a barrel. Awake enables shooting and both touch
 * zones, shows the fire button and blocks secondary fire input. Start shows the tip and collects
 * every DestructibleBarrel of the current scene into _destList. Update sets up the highlight once
 * and moves to the secondary-button-close step as soon as any listed barrel is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialScript_HowToPlay_Part2_HowToShootGrande0 : TutorialScript
{
	private bool _fireButtonHighlighted;
	private List<Destructible> _destList;

	//##################################################
	//##################################################

	private void Awake()
	{
		Tutorial.playerCanShoot = true;

		Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;

		Main.Instance.Nui.hud.FireButton.gameObject.SetActive(true);
		Main.Instance.Nui.hud.SecondaryFireButton.collider.enabled = false;
		Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
	}

	//##################################################
	//##################################################

	protected void Start()
	{
		ShowTips("", "", Singleton<HdLocalizationManager>.Instance.Localize("tutorial_tap_on_fire_for_granede"));

		GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Trajectory);

		// Start runs before Update, so _destList is filled before the loops in Update read it.
		_destList = Singleton<MissionManager>.Instance.CurrentSceneInfo.DestructibleObjects.FindAll(c => c is DestructibleBarrel);
	}
	
	//##################################################
	//##################################################

	private void Update()
	{
		if (_fireButtonHighlighted == false && Main.Instance.Nui.hud.FireButton.gameObject.activeSelf)
		{
			_fireButtonHighlighted = true;
			Main.Instance.Nui.hud.FireButton.collider.enabled = true;
			Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.FireButton.transform, TutorialTip.Side.TopLeft, false);

			// Re-enables the Fuel_One collider that HowToAimPart0 turned off, so this barrel can
			// be hit again.
			foreach (var dest in _destList)
			if (dest.gameObject.name == "Fuel_One") dest.collider.enabled = true;

			//✅ AGGIUNGI L'EVIDENZIAZIONE A QUESTO BARILE
			foreach (var dest in _destList)
			{
				if (dest.gameObject.name == "Fuel_One")
				{
					ObjectHighlight component = Util.GetOrAddComponent<ObjectHighlight>(dest.gameObject);
					if (component != null) component.Highlight(true, new Color(0.38f, 0.0f, 0.0f, 0.0f), true, 1.0f);
				}
			}
		}

		foreach (var dest in _destList)
		{
			if (dest.IsDestroyed())
			{
				HideTips();
				Main.Instance.Tutorial.tip.Hide();
				
				Next<TutorialScript_HowToPlay_Part2_SecondayButtonClose>();
				// break stops at the first destroyed barrel, so Next is called once per frame even
				// if several barrels are destroyed.
				break;
			}
		}
	}

	//##################################################
	//##################################################
}
