using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A group of animations played, polled and stopped together. Null entries, such as a
/// GetComponent that found nothing, are skipped.
/// </summary>
public class UIAnimationList : List<UIAnimation>
{
	public UIAnimationList(int capacity) : base(capacity)
	{
	}

	/// <summary>
	/// Adds the animations on the object.
	/// </summary>
	public void PopulateFrom(GameObject go)
	{
		AddRange(go.GetComponents<UIAnimation>());
	}

	public void Play()
	{
		foreach (UIAnimation animation in this)
		{
			if (animation != null)
			{
				animation.Play();
			}
		}
	}

	public void Stop()
	{
		foreach (UIAnimation animation in this)
		{
			if (animation != null)
			{
				animation.Stop();
			}
		}
	}

	/// <summary>
	/// Adds the animations set on the object itself (not on its children).
	/// </summary>
	public void StopAndClear()
	{
		Stop();
		Clear();
	}

	public bool IsPlaying()
	{
		foreach (UIAnimation animation in this)
		{
			if (animation != null && animation.isPlaying)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The animation that ends last when all start together, delay included; the first of equals
	/// wins, and an empty list gives null.
	/// </summary>
	public UIAnimation GetLongest()
	{
		UIAnimation longest = null;
		foreach (UIAnimation animation in this)
		{
			if (animation != null && (longest == null || animation.totalDuration > longest.totalDuration))
			{
				longest = animation;
			}
		}
		return longest;
	}
}
