/*
 * Tutorial step that teaches switching to the shotgun. Awake blocks shooting and Start hides the
 * fire button. The first Update shows the weapon switch button, the tip and the pointer and logs
 * the analytics step. Later frames keep the fire button hidden until the player holds the shotgun
 * with no switch in progress. The switch button's collider is then disabled and the step hands off
 * to KillAllEnemies.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_Part3_SpawnWeaponSwitchButton : TutorialScript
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
		Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
    }

    //##################################################
    //##################################################

    private void Update()
    {
    	if (_tipShown == false)
    	{
    		_tipShown = true;

	        Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(true);
	        Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);

			ShowTips("", "", Singleton<HdLocalizationManager>.Instance.Localize("tutorial_popup_text_6_b"));

			GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.CycleShotgun);

			Main.Instance.Tutorial.tip.SetTarget(Main.Instance.Nui.hud.WeaponSwitchNextButton.transform, TutorialTip.Side.BottomLeft, false);
    	}

    	// _tipShown was set true by the block above, so this check already runs in the frame of
    	// the setup.
    	if (_tipShown && Scene.Player != null)
    	{
    		if (Scene.Player.IsHoldingShotGun() == true && Scene.Player.IsSwitchingWeapons() == false)
    		{
    			HideTips();
	            Main.Instance.Nui.hud.WeaponSwitchNextButton.collider.enabled = false;
       			Next<TutorialScript_HowToPlay_Part3_KillAllEnemies>();
    		}
    		else
    		{
	            Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
    		}
    	}
    }
}
