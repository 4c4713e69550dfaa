/// <summary>
/// Transition step that hides the fire button every frame and, once the player is covered in,
/// clears the tips and calls Next with the Part2 welcome step.
/// </summary>
public class TutorialScript_HowToPlay_MovingToPoint2 : TutorialScript
{
	//##################################################
	//##################################################

	private void Update()
	{
		Main.Instance.Nui.hud.FireButton.gameObject.SetActive(false);

		if (Scene.Player.IsCoveredIn())
		{
			HideTips();
			Next<TutorialScript_HowToPlay_Part2_Welcome>();
		}
	}

	//##################################################
	//##################################################
}
