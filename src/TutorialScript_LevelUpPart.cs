using UnityEngine;

/// <summary>
/// Waits on the home screen, or the missions screen that a finished mission leads to, until the
/// level-up popup the mission brought, and any other popup, has been closed, then tells the
/// tutorial state, which starts its next step.
/// </summary>
public class TutorialScript_LevelUpPart : TutorialScript
{
	private StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

	private void Start()
	{
		_scriptTimer.Start();
	}

	private void Update()
	{
		if (_scriptTimer.time < MinTutorialScriptDuration || !Util.DoRarely(this, "WaitForPopups", ScreenScanTimeout))
		{
			return;
		}
		// An unresolved level up opens its popup from the missions screen update, so it counts as
		// still open.
		if (Main.Instance.PlayerInfo.stats.levelUpState > 0 || Main.Instance.Nui.GetActivePopupsCount() > 0)
		{
			return;
		}
		if (Main.Instance.Nui.windowManager.FindActiveWindowOfType<BaseHomeScreen>() == null)
		{
			return;
		}
		Finish();
		Main.Instance.Tutorial.state.OnMiscPopupClosed();
	}
}
