// Stand-in for the UI widget library's (NGUI 2.x) scrolling panel: moves the panel's content by
// the drags it is given (shifting the clipping rectangle the other way, so the view stays put),
// keeps the momentum of the last drag and measures its content.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIDraggablePanel : MonoBehaviour
{
	/// <summary>
	/// The axes that drags move along (1 moves, 0 stays).
	/// </summary>
	public Vector3 scale = Vector3.one;

	public Vector3 currentMomentum = Vector3.zero;

	/// <summary>
	/// When set, drags do nothing while the content fits inside the clipping rectangle.
	/// </summary>
	public bool disableDragIfFits;

	private UIPanel mPanel;

	public UIPanel panel
	{
		get
		{
			if (this.mPanel == null)
			{
				this.mPanel = base.GetComponent<UIPanel>();
			}
			return this.mPanel;
		}
	}

	/// <summary>
	/// The box around every widget under the panel, in the panel's local space.
	/// </summary>
	public Bounds bounds
	{
		get
		{
			Transform myTrans = base.transform;
			bool any = false;
			Vector3 min = Vector3.zero;
			Vector3 max = Vector3.zero;
			foreach (UIWidget w in base.GetComponentsInChildren<UIWidget>(false))
			{
				foreach (Vector3 corner in w.worldCorners)
				{
					Vector3 p = myTrans.InverseTransformPoint(corner);
					if (!any)
					{
						min = p;
						max = p;
						any = true;
					}
					else
					{
						min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
						max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
					}
				}
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	/// <summary>
	/// Moves the content by the offset (in the panel's local space).
	/// </summary>
	public void MoveRelative(Vector3 relative)
	{
		Transform myTrans = base.transform;
		myTrans.localPosition += relative;
		UIPanel p = this.panel;
		if (p != null)
		{
			Vector4 cr = p.clipRange;
			cr.x -= relative.x;
			cr.y -= relative.y;
			p.clipRange = cr;
		}
	}

	/// <summary>
	/// A drag from the content: moves along the panel's axes and keeps the move as the momentum.
	/// </summary>
	public void Drag(Vector2 delta)
	{
		if (!base.enabled || (this.disableDragIfFits && this.Fits()))
		{
			return;
		}
		Vector3 offset = Vector3.Scale(new Vector3(delta.x, delta.y, 0f), this.scale);
		this.currentMomentum = offset;
		this.MoveRelative(offset);
	}

	/// <summary>
	/// Scrolls back to the start: the content's top left corner to the top left of the clipping
	/// rectangle, along the panel's axes.
	/// </summary>
	public void ResetPosition()
	{
		UIPanel p = this.panel;
		if (p == null)
		{
			return;
		}
		Bounds b = this.bounds;
		Vector4 cr = p.clipRange;
		Vector3 offset = new Vector3((cr.x - cr.z * 0.5f) - b.min.x, (cr.y + cr.w * 0.5f) - b.max.y, 0f);
		this.currentMomentum = Vector3.zero;
		this.MoveRelative(Vector3.Scale(offset, this.scale));
	}

	private bool Fits()
	{
		UIPanel p = this.panel;
		if (p == null)
		{
			return true;
		}
		Vector3 size = this.bounds.size;
		Vector4 cr = p.clipRange;
		return (this.scale.x == 0f || size.x <= cr.z) && (this.scale.y == 0f || size.y <= cr.w);
	}

	/// <summary>
	/// Stops any coasting that is left.
	/// </summary>
	public void DisableSpring()
	{
		this.currentMomentum = Vector3.zero;
	}
}
