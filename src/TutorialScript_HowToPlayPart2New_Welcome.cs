/// <summary>
/// Opening step of this tutorial part. Awake hides the cover-change buttons and the action buttons,
/// disables both touch zones, turns alternative controls on and starts a real-time stopwatch.
/// Update goes through a chain of early returns: loading must be ready, the stopwatch must reach 1,
/// and the scene, game start and player must all be present. It moves to the scope-mode step only
/// when the player is covering in or covered in during mission stage 2.
/// </summary>
public class TutorialScript_HowToPlayPart2New_Welcome : TutorialScript
{
	private StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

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

		_scriptTimer.Start();
	}

	//##################################################
	//##################################################

    private void Update()
    {
    	if (!IsReadyAfterLoading())
    	{
    		return;
    	}

    	// Keeps the step idle until the stopwatch started in Awake reaches 1.
    	if (_scriptTimer.time < 1)
    	{
    		return;
    	}
    	
    	if (Scene.Exists() == false || 
    		Scene.inst.IsGameStarted == false ||
    		Scene.Player == null)
    	{
    		return;
    	}

		if (Scene.Player.IsCoveringIn() || 
			Scene.Player.IsCoveredIn())
		{
        	if (Singleton<MissionManager>.Instance.CurrentMission.CurrentStage == 2)
        	{
        		Next<TutorialScript_HowToPlayPart2New_EnterScopeMode>();
        	}
		}
    }
}
