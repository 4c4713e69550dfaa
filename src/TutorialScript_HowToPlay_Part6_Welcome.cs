/*
 * Entry step of the final part. Awake disables reload input and hides the secondary fire and
 * medkit buttons. The first Update calls Next with Part6_SpawnSecondayButton, and _messageWasShown
 * keeps that to a single call.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_Part6_Welcome : TutorialScript
{
	private bool _messageWasShown;

	//##################################################
	//##################################################

	private void Awake()
	{
		Main.Instance.Nui.hud.ReloadButton.collider.enabled = false;
		Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(false);
		Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(false);
	}

	//##################################################
	//##################################################

	private void Update()
    {
    	if (_messageWasShown == true)
    	{
    		return;
    	}
		
		_messageWasShown = true;
		Next<TutorialScript_HowToPlay_Part6_SpawnSecondayButton>();
    }
}
