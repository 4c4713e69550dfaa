using UnityEngine;

/// <summary>
/// Brings a part of a screen in and dismisses it. The moves are the UIAnimations on the same object
/// with the id "BringIn" or "Dismiss"; the state becomes Active or NotActive when the longest of
/// them ends, at once when there are none. A part that its screen activates before BringIn
/// (deactivateOnDismiss set in the view) is inactive once dismissed.
/// </summary>
public class ControlStateController : MonoBehaviour
{
	public enum ControlState
	{
		NotActive,
		BringIn,
		Active,
		Dismiss
	}

	public const string BringInAnimationId = "BringIn";

	public const string DismissAnimationId = "Dismiss";

	public bool deactivateOnDismiss;

	private ControlState _state;

	private UIAnimationList _animations = new UIAnimationList(4);

	public ControlState State
	{
		get
		{
			return _state;
		}
	}

	public void BringIn()
	{
		if (_state == ControlState.BringIn || _state == ControlState.Active)
		{
			return;
		}
		Play(ControlState.BringIn, BringInAnimationId, ControlState.Active);
	}

	public void Dismiss()
	{
		if (_state == ControlState.Dismiss || _state == ControlState.NotActive)
		{
			return;
		}
		Play(ControlState.Dismiss, DismissAnimationId, ControlState.NotActive);
	}

	/// <summary>
	/// Stops a running move and leaves the part dismissed.
	/// </summary>
	public void DismissImmediate()
	{
		_animations.StopAndClear();
		End(ControlState.NotActive);
	}

	private void Play(ControlState state, string animationId, ControlState endState)
	{
		_animations.StopAndClear();
		_state = state;
		UIAnimationUtil.GetAllUIAnimationsById(this, animationId, delegate(UIAnimation a)
		{
			a.destroyOnFinish = false;
			a.onFinish = null;
			_animations.Add(a);
		});
		UIAnimation longest = _animations.GetLongest();
		if (longest == null)
		{
			End(endState);
			return;
		}
		longest.onFinish = delegate
		{
			_animations.Clear();
			End(endState);
		};
		_animations.Play();
	}

	private void End(ControlState state)
	{
		_state = state;
		if (state == ControlState.NotActive && deactivateOnDismiss)
		{
			gameObject.SetActive(false);
		}
	}
}
