using UnityEngine;

/// <summary>
/// Follows the motion of its object through the frames, so that something let go from it (a
/// thrown grenade, a dropped clip) leaves with the speed it had.
/// </summary>
public class MotionCapture : MonoBehaviour
{
	private Vector3 _prevPosition;

	private Quaternion _prevRotation;

	private Vector3 _velocity;

	private Vector3 _angularVelocity;

	private void Start()
	{
		_prevPosition = transform.position;
		_prevRotation = transform.rotation;
	}

	private void LateUpdate()
	{
		float dt = Time.deltaTime;
		if (dt <= 0f)
		{
			return;
		}
		_velocity = (transform.position - _prevPosition) / dt;
		float angle;
		Vector3 axis;
		(transform.rotation * Quaternion.Inverse(_prevRotation)).ToAngleAxis(out angle, out axis);
		if (angle > 180f)
		{
			angle -= 360f;
		}
		_angularVelocity = axis * (angle * Mathf.Deg2Rad / dt);
		_prevPosition = transform.position;
		_prevRotation = transform.rotation;
	}

	public Vector3 Velocity()
	{
		return _velocity;
	}

	public Vector3 AngularVelocity()
	{
		return _angularVelocity;
	}
}
