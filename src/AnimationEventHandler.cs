/*
 * Turns off its own Animator when an animation event calls OnAnimationEnd, stopping further
 * animation updates.
 */
using UnityEngine;

public class AnimationEventHandler : MonoBehaviour
{
	private Animator _anim;

	private void Awake()
	{
		_anim = base.GetComponent<Animator>();
	}

	public void OnAnimationEnd()
	{
		_anim.enabled = false;
	}
}
