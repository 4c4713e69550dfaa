/*
 * This abstract timed step gets its duration from Init and starts a real-time stopwatch in Start.
 * Once the stopwatch reaches the duration, Update calls OnTimeout and then Finish.
 */
using UnityEngine;

public abstract class TutorialScript_ShowUnblockingMessage : TutorialScript
{
	private float _duration;
	private StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

	public void Init(float duration, string text, Tutorial.Speakers speaker)
	{
		_duration = duration;
	}

	protected virtual void Start()
	{
		_scriptTimer.Start();
	}

	protected virtual void Update()
	{
		// If Init was never called, the duration is 0 and the step ends on the first Update.
		if (_scriptTimer.time >= _duration)
		{
			OnTimeout();
			Finish();
		}
	}

	protected abstract void OnTimeout();
}
