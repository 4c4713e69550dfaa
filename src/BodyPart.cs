using UnityEngine;

/// <summary>
/// One bone's pose, stored when a ragdoll starts and blended back to the animated pose.
/// </summary>
public class BodyPart
{
	public Transform transform;

	public Vector3 storedPosition;

	public Quaternion storedRotation;

	public Vector3 targetPosition;

	public Quaternion targetRotation;
}
