/*
 * Each late update copies the target's rotation and pushes its rigidbody against the parent's
 * movement since last frame.
 */
using UnityEngine;

public class JiggleBone : MonoBehaviour
{
	public Transform syncWith;
	Vector3 parentPosLastFrame = Vector3.zero;
	// Update is called once per frame
	void LateUpdate()
	{
		transform.rotation = syncWith.rotation;
		syncWith.rigidbody.AddForce((parentPosLastFrame - syncWith.transform.parent.position) * 30f);
		parentPosLastFrame = syncWith.transform.parent.position;
	}
}
