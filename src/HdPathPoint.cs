using UnityEngine;

/// <summary>
/// One point of an HdPath. Its two control points, the children "Prev" and "Next", shape the curve
/// on either side of it and are kept opposite each other.
/// </summary>
public class HdPathPoint : MonoBehaviour
{
	public bool DrawPoint = true;

	private Transform _prev;

	private Transform _next;

	public Vector3 PrevControl
	{
		get
		{
			return GetControl("Prev").position;
		}
	}

	public Vector3 NextControl
	{
		get
		{
			return GetControl("Next").position;
		}
	}

	private Transform GetControl(string name)
	{
		Transform control = (name == "Prev") ? _prev : _next;
		if (control == null)
		{
			control = transform.Find(name);
			if (control == null)
			{
				GameObject obj = new GameObject(name);
				obj.AddComponent<HdControlPoint>();
				control = obj.transform;
				control.parent = transform;
				control.localPosition = Vector3.zero;
			}
			if (name == "Prev")
			{
				_prev = control;
			}
			else
			{
				_next = control;
			}
		}
		return control;
	}

	/// <summary>
	/// Puts Next magnitude units along direction and Prev as far the other way.
	/// </summary>
	public void SetControlPointsMagnitudeAndDirection(float magnitude, Vector3 direction)
	{
		Vector3 offset = direction.normalized * magnitude;
		GetControl("Next").position = transform.position + offset;
		GetControl("Prev").position = transform.position - offset;
	}

	/// <summary>
	/// After moved was dragged, turns the other control point to otherDirection, keeping its
	/// distance from this point.
	/// </summary>
	public void SetPositionOfOther(HdControlPoint moved, Vector3 otherDirection)
	{
		Transform other = (moved.transform == GetControl("Prev")) ? GetControl("Next") : GetControl("Prev");
		float distance = (other.position - transform.position).magnitude;
		other.position = transform.position + otherDirection.normalized * distance;
	}
}
