/*
 * Tutorial step that introduces aiming and firing from cover. Awake enables shooting and both
 * touch zones and hides the left-hand tip and the pause button. It also turns off the collider of
 * each barrel named Fuel_One, which the grenade step re-enables later. Update waits about two
 * seconds before showing the fire tip and the fire button, then highlights that button and calls
 * Next with HowToAimPart1 once the player is covered out.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_HowToAimPart0 : TutorialScript
{
	private bool _fireButtonHighlighted;
	private bool _messageShown;
	/// <summary>
	/// Counts down from 2 by Time.deltaTime, so the fire tip appears about two seconds after Update
	/// starts running.
	/// </summary>
	private float _waitTimer = 2;

	//##################################################
	//##################################################

	private void Awake()
	{
		Tutorial.playerCanShoot = true;

		Main.Instance.Nui.hud.ShowLeftHandTip(false);

		Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;

		Main.Instance.Nui.hud.isPauseButtonVisible = false;

		//✅ RIMUOVI IL COLLIDER DEL GALLEGGIANTE TRA GIOCATORE E NEMICO
		var barrels = Singleton<MissionManager>.Instance.CurrentSceneInfo.DestructibleObjects.FindAll(c => c is DestructibleBarrel);
		foreach (var b in barrels)
			if (b.gameObject.name == "Fuel_One") b.collider.enabled = false;
	}

	
//##################################################
	//##################################################

	private void Update()
	{
		if (_messageShown == false)
		{
			_waitTimer -= Time.deltaTime;

			if (_waitTimer <= 0)
			{
				ShowTips("", "", Singleton<HdLocalizationManager>.Instance.Localize("tutorial_tap_fire"));

				GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.HoldtoShoot);

				Main.Instance.Nui.hud.FireButton.gameObject.SetActive(true);

				_messageShown = true;
			}
		}
		else
		{ //-V3120
			
			if (_fireButtonHighlighted == false && Main.Instance.Nui.hud.FireButton.gameObject.activeSelf)
			{
				_fireButtonHighlighted = true;
				Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.FireButton.transform, TutorialTip.Side.TopLeft, false);
			}

			if (Scene.Player != null && Scene.Player.IsCoveredOut())
			{
				Main.Instance.Tutorial.tip.Hide();
				Next<TutorialScript_HowToPlay_HowToAimPart1>();
			}
		}
	}

	//##################################################
	//##################################################
}
