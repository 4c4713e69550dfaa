/*
 * Tutorial step that counts kills through onKill, which Start subscribes and the onDestroyDelegate
 * unsubscribes while Main exists. Start also enables both touch zones, shows the fire button and
 * allows shooting. Once three kills are counted, Update hands off to Part6_Welcome.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_Part3_KillAllEnemies : TutorialScript
{
	private int _numKills;

	//##################################################
	//##################################################

	private void Start()
	{
		Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = true;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = true;

    	Main.Instance.Nui.hud.FireButton.gameObject.SetActive(true);

		Tutorial.playerCanShoot = true;

    	Main.Instance.Tutorial.tip.Hide();
    	Main.Instance.Events.onKill += OnKill;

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
		if (_numKills >= 3)
		{
			Next<TutorialScript_HowToPlay_Part6_Welcome>();
		}
	}

	//##################################################
	//##################################################

	private void OnKill(Character killer,
	                    Character victim,
	                    DamageInfo damageInfo)
	{
		_numKills += 1;

		// _numKills is at least 1 right after the increment, so the tips are hidden on every kill.
		if (_numKills >= 1)
		{
			HideTips();
			Main.Instance.Tutorial.tip.Hide();
		}
	}
}
