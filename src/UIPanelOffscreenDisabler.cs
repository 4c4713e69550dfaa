using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns off the widgets of this clipped panel that lie wholly outside its clip area, and back on
/// when they come into view. A panel without a clip size is left alone.
/// </summary>
public class UIPanelOffscreenDisabler : MonoBehaviour
{
	private UIPanel _panel;

	private List<UIWidget> _disabled = new List<UIWidget>();

	private void Awake()
	{
		_panel = GetComponent<UIPanel>();
	}

	private void LateUpdate()
	{
		if (_panel == null)
		{
			return;
		}
		Vector4 clip = _panel.clipRange;
		if (clip.z <= 0f || clip.w <= 0f)
		{
			return;
		}
		Transform panelTransform = base.transform;
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
		{
			Transform widgetTransform = widget.cachedTransform;
			Vector3 a = panelTransform.InverseTransformPoint(widgetTransform.TransformPoint(new Vector3(-0.5f, -0.5f, 0f)));
			Vector3 b = panelTransform.InverseTransformPoint(widgetTransform.TransformPoint(new Vector3(0.5f, 0.5f, 0f)));
			bool outside = Mathf.Max(a.x, b.x) < clip.x - clip.z / 2f
				|| Mathf.Min(a.x, b.x) > clip.x + clip.z / 2f
				|| Mathf.Max(a.y, b.y) < clip.y - clip.w / 2f
				|| Mathf.Min(a.y, b.y) > clip.y + clip.w / 2f;
			if (outside && widget.enabled)
			{
				widget.enabled = false;
				_disabled.Add(widget);
			}
			else if (!outside && !widget.enabled && _disabled.Remove(widget))
			{
				widget.enabled = true;
			}
		}
	}

	/// <summary>
	/// Turns back on every widget this turned off, e.g. before the panel's items are removed.
	/// </summary>
	public void Clear()
	{
		foreach (UIWidget widget in _disabled)
		{
			if (widget != null)
			{
				widget.enabled = true;
			}
		}
		_disabled.Clear();
	}
}
