/*
 * This helper plays the sibling UIAnimationAlpha once. It waits until the animator is disabled,
 * then enables it, plays it and removes itself. If there is no animator, it removes itself.
 */
using UnityEngine;

public class UITutorialAnimationPlayer : MonoBehaviour
{
	private UIAnimationAlpha _animator;

	private void Start()
	{
		_animator = gameObject.GetComponent<UIAnimationAlpha>();

		if (!_animator)
		{
			Destroy(this);
		}
	}

	private void Update()
	{
		if(_animator == null)
		{
			Destroy(this);
			return;
		}

		if (!_animator.enabled)
		{
			_animator.enabled = true;
			_animator.Play();
			Destroy(this);
		}
	}
}
