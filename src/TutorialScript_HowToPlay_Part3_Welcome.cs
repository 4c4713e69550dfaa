/// <summary>
/// Opening step of the shotgun part. Awake hides the cover-change buttons and the action buttons,
/// disables both touch zones and turns alternative controls on. The first Update then passes
/// straight on to the weapon-switch step.
/// </summary>
public class TutorialScript_HowToPlay_Part3_Welcome : TutorialScript
{
	private bool _messageWasShown;

	//##################################################
	//##################################################

	private void Awake()
	{
		Main.Instance.Nui.hud.isChangeCoverLeftButtonVisible  = false;
		Main.Instance.Nui.hud.isChangeCoverRightButtonVisible = false;

		Main.Instance.Nui.hud.hudTouch.isLeftZoneEnabled = false;
		Main.Instance.Nui.hud.hudTouch.isRightZoneEnabled = false;

		Main.Instance.RobocopSettings.AlternativeControls = true;

		Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.ReloadButton.collider.enabled = false;
		Main.Instance.Nui.hud.CoverButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(false);
	}

	//##################################################
	//##################################################

	private void Update()
    {
    	// Update calls Next with the weapon-switch step on its first frame, and _messageWasShown
    	// keeps that call from repeating on later frames.
    	if (_messageWasShown == true)
    	{
    		return;
    	}

		_messageWasShown = true;
		Next<TutorialScript_HowToPlay_Part3_SpawnWeaponSwitchButton>();
    }
}
