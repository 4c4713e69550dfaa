/*
 * Tutorial step that counts kills through the onKill event. Start shows the kill tip, subscribes
 * OnKill and registers an onDestroyDelegate that unsubscribes it while Main still exists. After
 * four kills, the first frame in which the player moves hides the fire button and hands off to
 * MovingToPoint2.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_HowToAimPart1 : TutorialScript
{
	private int _numKills;
	/// <summary>
	/// Set to 3 when the return-to-cover tip appears and lowered each frame. Reaching cover hides
	/// the tips only while it stays above 2, that is, for roughly the first second.
	/// </summary>
	private float _removeThumbTimer;
	private bool _removeThumbTipShown;

	//##################################################
	//##################################################

	private void Awake()
	{
		Tutorial.playerCanShoot = true;

		Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;
	}

	//##################################################
	//##################################################

	protected void Start()
	{
		ShowTips("", "", Singleton<HdLocalizationManager>.Instance.Localize("tutorial_tip_kill_one_enemy_b"));
		Main.Instance.Events.onKill += OnKill;

		GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.TakeOut800s);

		onDestroyDelegate += delegate
		{
			if (Main.Exists)
			{
				Main.Instance.Events.onKill -= OnKill;
			}
		};
	}

	//##################################################
	//##################################################

	private void Update()
	{
		if (_numKills >= 4 && Scene.Player.IsMoving() == true)
		{
			HideTips();
			Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
			Next<TutorialScript_HowToPlay_MovingToPoint2>();
		}

		if (_removeThumbTipShown)
		{
			_removeThumbTimer -= Time.deltaTime;

			if (_removeThumbTimer > 2 && Scene.Player.IsCoveredIn())
			{
				HideTips();
			}
		}
	}

	//##################################################
	//##################################################

	private void OnKill(Character killer,
		Character victim,
		DamageInfo damageInfo)
	{
		_numKills += 1;

		// From the second kill on, the current tips are hidden on every kill, while
		// _removeThumbTipShown keeps the return-to-cover tip and its analytics log to a single
		// time.
		if (_numKills >= 2)
		{
			HideTips();

			if (!_removeThumbTipShown)
			{
				_removeThumbTipShown = true;
				_removeThumbTimer = 3;

				ShowTips("", "", Singleton<HdLocalizationManager>.Instance.Localize("tutorial_popup_text_2"));

				GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.ReturntoCover);
			}
		}
	}

	//##################################################
	//##################################################
}
