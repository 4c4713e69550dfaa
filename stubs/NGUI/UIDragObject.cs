// Stand-in for the UI widget library's (NGUI 2.x) drag mover, with the studio's pinch: drags on
// its object move the target; with one pointer and no touch screen there is never a pinch.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
	public Transform target;

	public Vector3 scale = Vector3.one;

	/// <summary>
	/// The change of distance between two fingers this frame, as a fraction of the screen.
	/// </summary>
	public float Pinch
	{
		get
		{
			return 0f;
		}
	}

	private void OnDrag(Vector2 delta)
	{
		if (base.enabled && this.target != null)
		{
			this.target.localPosition += Vector3.Scale(new Vector3(delta.x, delta.y, 0f), this.scale);
		}
	}
}
