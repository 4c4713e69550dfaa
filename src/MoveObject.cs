/*
 * When activated, moves and rotates the what object from its current pose to this object's
 * transform, interpolating in Update over duration seconds. Any other MoveObject already moving
 * the same object is stopped first, so the newest one drives it.
 */
using UnityEngine;

public class MoveObject : MonoBehaviour
{
	public GameObject what;

	public float speed;

	public float duration = 3f;

	private bool moving;

	private GameObject original;

	private CountdownTimer movementTimer;

	private void Awake()
	{
	}

	private void OnActivate()
	{
		MoveObject[] array = Util.FindObjectsOfType<MoveObject>();
		foreach (var moveObject in array)
		{
			if (moveObject.moving && moveObject.what == what)
			{
				moveObject.Stop();
			}
		}
		moving = true;
		// The start pose is saved in a child marker object, which Stop destroys.
		original = new GameObject("OriginalPlace");
		original.transform.parent = base.transform;
		original.transform.position = what.transform.position;
		original.transform.rotation = what.transform.rotation;
		// A zero duration is derived from speed, and the result overwrites the field. Example: 10
		// units apart at speed 5 gives 2 seconds.
		if (duration == 0f)
		{
			duration = Vector3.Distance(original.transform.position, base.transform.position) / speed;
		}
		movementTimer = new CountdownTimer(duration);
	}

	private void Move(float progress)
	{
		what.transform.position = Vector3.Lerp(original.transform.position, base.transform.position, progress);
		what.transform.rotation = Quaternion.Lerp(original.transform.rotation, base.transform.rotation, progress);
	}

	private void Stop()
	{
		moving = false;
		Object.Destroy(original);
	}

	private void Update()
	{
		if (!moving)
		{
			return;
		}
		if (movementTimer.IsRunning())
		{
			Move(movementTimer.Progress());
			return;
		}
		// Snaps to the exact end pose once the timer stops.
		Move(1f);
		Stop();
	}
}
