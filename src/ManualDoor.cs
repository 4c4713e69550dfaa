using UnityEngine;

/// <summary>
/// A door opened and closed by level events (OpenDoor, CloseDoor), playing its "Open" or "Close"
/// animation.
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
		if (anim != null)
		{
			anim.Play(clip);
		}
	}
}
