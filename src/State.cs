using System;

/// <summary>
/// One step a StateMachine runs. A duration of 0 means none, and such a state counts as finished
/// (progress 1) as soon as it is checked; the owner decides when to call Done.
/// </summary>
public class State
{
	public float duration;

	public float time;

	public float startTime;

	public float endTime;

	/// <summary>
	/// Set on a state that Interrupt pushed back into the plan, so that entering it again can tell
	/// a resume from a first start.
	/// </summary>
	public bool interrupted;

	public float progress
	{
		get
		{
			return (duration != 0f) ? (time / duration) : 1f;
		}
	}

	public float timeLeft
	{
		get
		{
			return duration - time;
		}
	}

	public static string GetStateName(Type type)
	{
		return type.Name;
	}

	public string ToStringShort()
	{
		return State.GetStateName(GetType());
	}

	public override string ToString()
	{
		return ToStringShort();
	}
}
