using UnityEngine;

/// <summary>
/// A door opened and closed by level events (OpenDoor, CloseDoor). It plays its "Open" or "Close"
/// animation when it has one; its obstacle blocks the way only while it is shut.
/// </summary>
public class ManualDoor : MonoBehaviour
{
	public bool isOpen;

	public void Open()
	{
		SetOpen(true, "Open");
	}

	public void Close()
	{
		SetOpen(false, "Close");
	}

	private void SetOpen(bool open, string clip)
	{
		isOpen = open;
		Animation anim = GetComponent<Animation>();
		if (anim != null && anim.GetClip(clip) != null)
		{
			anim.Play(clip);
		}
		NavMeshObstacle obstacle = GetComponent<NavMeshObstacle>();
		if (obstacle != null)
		{
			obstacle.enabled = !open;
		}
	}
}
