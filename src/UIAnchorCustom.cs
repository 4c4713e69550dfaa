using UnityEngine;

/// <summary>
/// Keeps the object at a side or corner of a widget container, or of the screen when there is no
/// container, moved by offset: in UI units when Absolute, in fractions of the container's size
/// when Relative. Only x and y change.
/// </summary>
[ExecuteInEditMode]
public class UIAnchorCustom : MonoBehaviour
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

	public enum OffsetType
	{
		Absolute,
		Relative
	}

	public Side side = Side.Center;

	public Vector2 offset = Vector2.zero;

	public OffsetType offsetType;

	public UIWidget widgetContainer;

	private Transform _cachedTransform;

	protected void Update()
	{
		if (_cachedTransform == null)
		{
			_cachedTransform = base.transform;
		}
		Transform parent = _cachedTransform.parent;
		Vector3 min;
		Vector3 max;
		if (widgetContainer != null)
		{
			// A widget's geometry spans one unit of its own space, placed by its pivot.
			Vector2 pivot = GetPivotOffset(widgetContainer.pivot);
			Transform container = widgetContainer.cachedTransform;
			min = container.TransformPoint(new Vector3(pivot.x - 0.5f, pivot.y - 0.5f, 0f));
			max = container.TransformPoint(new Vector3(pivot.x + 0.5f, pivot.y + 0.5f, 0f));
		}
		else
		{
			// The root sits at the centre of the screen, one unit to a UI pixel.
			Transform root = _cachedTransform.root;
			float halfWidth = UIUtil.ScreenWidth() / 2f;
			float halfHeight = UIUtil.ScreenHeight() / 2f;
			min = root.TransformPoint(new Vector3(-halfWidth, -halfHeight, 0f));
			max = root.TransformPoint(new Vector3(halfWidth, halfHeight, 0f));
		}
		if (parent != null)
		{
			min = parent.InverseTransformPoint(min);
			max = parent.InverseTransformPoint(max);
		}
		Vector2 anchor = GetSideFactors(side);
		Vector2 shift = offset;
		if (offsetType == OffsetType.Relative)
		{
			shift.x *= max.x - min.x;
			shift.y *= max.y - min.y;
		}
		Vector3 position = _cachedTransform.localPosition;
		position.x = Mathf.Lerp(min.x, max.x, anchor.x) + shift.x;
		position.y = Mathf.Lerp(min.y, max.y, anchor.y) + shift.y;
		if (_cachedTransform.localPosition != position)
		{
			_cachedTransform.localPosition = position;
		}
	}

	/// <summary>
	/// Where the widget's centre lies from its transform, in units of its size: a Left pivot puts
	/// the centre half a unit to the right.
	/// </summary>
	private static Vector2 GetPivotOffset(UIWidget.Pivot pivot)
	{
		Vector2 result = Vector2.zero;
		switch (pivot)
		{
		case UIWidget.Pivot.TopLeft:
		case UIWidget.Pivot.Left:
		case UIWidget.Pivot.BottomLeft:
			result.x = 0.5f;
			break;
		case UIWidget.Pivot.TopRight:
		case UIWidget.Pivot.Right:
		case UIWidget.Pivot.BottomRight:
			result.x = -0.5f;
			break;
		}
		switch (pivot)
		{
		case UIWidget.Pivot.TopLeft:
		case UIWidget.Pivot.Top:
		case UIWidget.Pivot.TopRight:
			result.y = -0.5f;
			break;
		case UIWidget.Pivot.BottomLeft:
		case UIWidget.Pivot.Bottom:
		case UIWidget.Pivot.BottomRight:
			result.y = 0.5f;
			break;
		}
		return result;
	}

	/// <summary>
	/// The side as fractions of the width and height, from the bottom left corner.
	/// </summary>
	private static Vector2 GetSideFactors(Side side)
	{
		switch (side)
		{
		case Side.BottomLeft:
			return new Vector2(0f, 0f);
		case Side.Left:
			return new Vector2(0f, 0.5f);
		case Side.TopLeft:
			return new Vector2(0f, 1f);
		case Side.Top:
			return new Vector2(0.5f, 1f);
		case Side.TopRight:
			return new Vector2(1f, 1f);
		case Side.Right:
			return new Vector2(1f, 0.5f);
		case Side.BottomRight:
			return new Vector2(1f, 0f);
		case Side.Bottom:
			return new Vector2(0.5f, 0f);
		default:
			return new Vector2(0.5f, 0.5f);
		}
	}
}
