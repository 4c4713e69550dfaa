// Stand-in for the UI widget library's (NGUI 2.x) panel: keeps its widgets, alpha and clipping
// rectangle, and constrains content to that rectangle; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField]
	private Vector4 mClipRange = Vector4.zero;

	[SerializeField]
	private Vector2 mClipSoftness = new Vector2(40f, 40f);

	[SerializeField]
	private float mAlpha = 1f;

	private List<UIWidget> mWidgets = new List<UIWidget>();

	/// <summary>
	/// The clipping rectangle in the panel's local space: centre x, y, then width and height.
	/// A zero size means no clipping.
	/// </summary>
	public Vector4 clipRange
	{
		get
		{
			return this.mClipRange;
		}
		set
		{
			this.mClipRange = value;
		}
	}

	public Vector2 clipSoftness
	{
		get
		{
			return this.mClipSoftness;
		}
		set
		{
			this.mClipSoftness = value;
		}
	}

	public float alpha
	{
		get
		{
			return this.mAlpha;
		}
		set
		{
			this.mAlpha = Mathf.Clamp01(value);
		}
	}

	public void AddWidget(UIWidget w)
	{
		if (w != null && !this.mWidgets.Contains(w))
		{
			this.mWidgets.Add(w);
		}
	}

	public void RemoveWidget(UIWidget w)
	{
		this.mWidgets.Remove(w);
	}

	/// <summary>
	/// Drops widgets that were destroyed and takes in the ones under the panel that have not joined
	/// yet.
	/// </summary>
	public void Refresh()
	{
		this.mWidgets.RemoveAll((UIWidget w) => w == null);
		foreach (UIWidget w in base.GetComponentsInChildren<UIWidget>(true))
		{
			w.CreatePanel();
		}
	}

	/// <summary>
	/// The offset that moves the rectangle from min to max (in the panel's local space) inside the
	/// clipping rectangle, or inside the screen when the panel does not clip. Content larger than the
	/// area is moved only as far as it takes to leave no gap at either edge.
	/// </summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 clip = this.mClipRange;
		if (clip.z <= 0f || clip.w <= 0f)
		{
			clip = new Vector4(0f, 0f, (float)Screen.width, (float)Screen.height);
		}
		float halfW = clip.z * 0.5f;
		float halfH = clip.w * 0.5f;
		return new Vector3(UIPanel.ConstrainAxis(min.x, max.x, clip.x - halfW, clip.x + halfW), UIPanel.ConstrainAxis(min.y, max.y, clip.y - halfH, clip.y + halfH), 0f);
	}

	private static float ConstrainAxis(float min, float max, float areaMin, float areaMax)
	{
		if (max - min <= areaMax - areaMin)
		{
			if (min < areaMin)
			{
				return areaMin - min;
			}
			if (max > areaMax)
			{
				return areaMax - max;
			}
			return 0f;
		}
		if (min > areaMin)
		{
			return areaMin - min;
		}
		if (max < areaMax)
		{
			return areaMax - max;
		}
		return 0f;
	}
}
