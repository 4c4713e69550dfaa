// Stand-in for the UI widget library's (NGUI 2.x) anchor: each frame places its object at a side
// of the screen (through the UI camera) or of a container widget, plus an offset relative to that
// area's size; the object's depth is kept. Without a camera of its own it takes the UI camera.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center
	}

	public Camera uiCamera;

	public UIWidget widgetContainer;

	public UIAnchor.Side side = UIAnchor.Side.Center;

	public Vector2 relativeOffset = Vector2.zero;

	private void Start()
	{
		if (this.uiCamera == null)
		{
			this.uiCamera = UICamera.currentCamera;
		}
	}

	private void Update()
	{
		Vector3 pos;
		if (this.widgetContainer != null)
		{
			Vector3[] c = this.widgetContainer.worldCorners;
			pos = UIAnchor.PointOnSide(this.side, c[0], c[2], this.relativeOffset);
		}
		else
		{
			Camera cam = (this.uiCamera != null) ? this.uiCamera : UICamera.currentCamera;
			if (cam == null)
			{
				return;
			}
			Vector3 screen = UIAnchor.PointOnSide(this.side, Vector3.zero, new Vector3((float)Screen.width, (float)Screen.height, 0f), this.relativeOffset);
			screen.z = cam.WorldToScreenPoint(base.transform.position).z;
			pos = cam.ScreenToWorldPoint(screen);
		}
		Vector3 current = base.transform.position;
		base.transform.position = new Vector3(pos.x, pos.y, current.z);
	}

	private static Vector3 PointOnSide(UIAnchor.Side side, Vector3 min, Vector3 max, Vector2 offset)
	{
		float fx = 0.5f;
		float fy = 0.5f;
		if (side == UIAnchor.Side.BottomLeft || side == UIAnchor.Side.Left || side == UIAnchor.Side.TopLeft)
		{
			fx = 0f;
		}
		else if (side == UIAnchor.Side.BottomRight || side == UIAnchor.Side.Right || side == UIAnchor.Side.TopRight)
		{
			fx = 1f;
		}
		if (side == UIAnchor.Side.BottomLeft || side == UIAnchor.Side.Bottom || side == UIAnchor.Side.BottomRight)
		{
			fy = 0f;
		}
		else if (side == UIAnchor.Side.TopLeft || side == UIAnchor.Side.Top || side == UIAnchor.Side.TopRight)
		{
			fy = 1f;
		}
		float w = max.x - min.x;
		float h = max.y - min.y;
		return new Vector3(min.x + w * (fx + offset.x), min.y + h * (fy + offset.y), min.z);
	}
}
