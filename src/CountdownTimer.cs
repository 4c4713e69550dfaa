/*
 * Counts down a duration against a clock that subclasses choose, exposing time left, time passed
 * and fraction complete. The base uses Time.time; the RT, GT and UT variants read the matching
 * TimeControl clock.
 */
using System;
using UnityEngine;

public class CountdownTimer
{
	private float _finishTime;
	/// <summary>
	/// Starts at 1 so Progress before any Run divides by a non-zero value.
	/// </summary>
	private float _totalTime = 1;

	public CountdownTimer()
	{
	}

	public CountdownTimer( float time )
	{
		Run( time );
	}

	public void Run( float time )
	{
		_finishTime = GetTime() +  time;
		_totalTime = time;
	}

	public bool IsRunning()
	{
		// Uses >=, so the timer still counts as running at exactly its finish time.
		return _finishTime >= GetTime();
	}

	public void Reset()
	{
		_finishTime = 0;
	}

	public float LeftTime()
	{
		// Clamped so an expired timer reports 0 left, which makes Progress stop at 1. For example,
		// Run(10) then 4 s later gives 6 left, 4 passed and progress 0.4.
		return IsRunning() == false
			? 0
			: _finishTime - GetTime();
	}

	public float TotalTime()
	{
		return _totalTime;
	}

	public float PastTime()
	{
		return TotalTime() - LeftTime();
	}

	public float Progress()
	{
		return PastTime() / TotalTime();
	}

	protected virtual float GetTime()
	{
		return Time.time;
	}
}

public class RTCountdownTimer : CountdownTimer
{
	public RTCountdownTimer()
	{
	}

	public RTCountdownTimer( float time )
		: base( time )
	{
	}

	protected override float GetTime()
	{
		return TimeControl.realTime;
	}
}

public class GTCountdownTimer : CountdownTimer
{
	public GTCountdownTimer()
	{
	}

	public GTCountdownTimer( float time )
		: base( time )
	{
	}

	protected override float GetTime()
	{
		return TimeControl.gameTime;
	}
}

public class UTCountdownTimer : CountdownTimer
{
	public UTCountdownTimer()
	{
	}

	public UTCountdownTimer( float time )
		: base( time )
	{
	}

	protected override float GetTime()
	{
		return TimeControl.unityTime;
	}
}
