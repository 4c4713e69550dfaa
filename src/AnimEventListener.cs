using UnityEngine;

/// <summary>
/// Sits on a character's object and hands the engine's messages and the animation events to the
/// Character that owns it, which is no component itself.
/// </summary>
public class AnimEventListener : MonoBehaviour
{
	private Character _owner;

	public void SetOwnerCharacter(Character owner)
	{
		_owner = owner;
	}

	private void OnAnimatorMove()
	{
		if (_owner != null)
		{
			_owner.OnAnimatorMove();
		}
	}

	private void OnAnimatorIK(int layerIndex)
	{
		if (_owner != null)
		{
			_owner.OnAnimatorIK(layerIndex);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (_owner != null)
		{
			_owner.OnCollisionEnter(collision);
		}
	}

	private void OnControllerColliderHit(ControllerColliderHit hit)
	{
		if (_owner != null)
		{
			_owner.OnControllerColliderHit(hit);
		}
	}

	private void OnDrawGizmos()
	{
		if (_owner != null)
		{
			_owner.OnDrawGizmos();
		}
	}

	public void OnMeleeAttack(string arg)
	{
		if (_owner != null)
		{
			_owner.OnMeleeAttack(arg);
		}
	}

	public void SwitchWeapon()
	{
		Player player = _owner as Player;
		if (player != null)
		{
			player.SwitchWeapon();
		}
	}

	public void OnMeleeJumpStart()
	{
		SpiderTank spiderTank = _owner as SpiderTank;
		if (spiderTank != null)
		{
			spiderTank.OnMeleeJumpStart();
		}
	}
}
