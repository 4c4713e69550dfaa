/*
 * Base for tutorial steps kept as components on one GameObject. A step hands over by adding the
 * next step component and destroying itself, and the finished flag makes that happen at most once.
 * Tip helpers switch the aiming tip and the HUD center tip, and IsReadyAfterLoading reports
 * whether a scene is absent or already started.
 */
using System;
using UnityEngine;

public abstract class TutorialScript : MonoBehaviour
{
    public event Action onDestroyDelegate = delegate{};
	public const float MinTutorialScriptDuration = 1.5f;
	public const float ScreenScanTimeout = 1.0f/15;
	private bool _isFinished;

	void OnDestroy()
	{
	    onDestroyDelegate();
	}

	protected T Next<T>() where T : TutorialScript
	{
		T result = null;

		// Once finished, Next adds nothing and returns null. Unity defers Destroy to the end of
		// the frame, so code after Next in the caller still runs.
		if (!_isFinished)
		{
			Tutorial.aimingTipEnabled = true;
			result = gameObject.AddComponent<T>();
		}
		Finish ();

		return result;
	}

	protected void Finish()
	{
		if (!_isFinished)
		{
			_isFinished = true;
			Destroy(this);
		}
	}

	protected void HideTips()
	{
		Tutorial.aimingTipEnabled = true;
		Main.Instance.Nui.hud.ShowCenterTip(string.Empty);
	}

	protected void ShowTips(string leftTip, string rightTip, string centralTip)
	{
		Tutorial.aimingTipEnabled = false;
		Main.Instance.Nui.hud.ShowCenterTip(centralTip);
	}

	protected static bool IsReadyAfterLoading()
	{
		return !Scene.Exists() || Scene.inst.IsGameStarted;
	}
}
