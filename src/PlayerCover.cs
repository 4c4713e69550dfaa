using UnityEngine;

/// <summary>
/// A cover the player moves between. The camera may turn from angleYMin to angleYMax degrees
/// around the direction angleConstraintDirection degrees off the out place's forward.
/// </summary>
public class PlayerCover : Cover
{
	private const float MeleeDistance = 1.5f;

	public bool startPoint;

	public bool m_canTakeMelee = true;

	public float angleConstraintDirection;

	public float angleYMin = -60f;

	public float angleYMax = 60f;

	public float cameraMaxDistance = float.MaxValue;

	public bool CanTakeMelee
	{
		get
		{
			return m_canTakeMelee;
		}
	}

	/// <summary>
	/// Ally covers are player covers held by squad mates.
	/// </summary>
	public bool IsForPlayer()
	{
		return !(this is AllyCover);
	}

	public Vector3 CameraForward()
	{
		return Quaternion.Euler(0f, angleConstraintDirection, 0f) * outside.forward;
	}

	/// <summary>
	/// The yaw limits, as world angles when inWorld is set, else relative to CameraForward.
	/// </summary>
	public Vector2 GetAngleYConstraints(bool inWorld)
	{
		float baseYaw = inWorld ? Quaternion.LookRotation(CameraForward()).eulerAngles.y : 0f;
		return new Vector2(baseYaw + angleYMin, baseYaw + angleYMax);
	}

	/// <summary>
	/// Where a melee attacker stands: just across the cover from the player.
	/// </summary>
	public Vector3 GetMeleePosition()
	{
		return Util.SamplePosition(inside.position + inside.forward * MeleeDistance);
	}

	protected override Color GetColor()
	{
		return Color.green;
	}
}
