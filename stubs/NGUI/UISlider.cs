// Stand-in for the UI widget library's (NGUI 2.x) slider, with the studio's SetFGColor: keeps the
// value between 0 and 1 and stretches the foreground to that share of its full size.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public enum Direction
	{
		Horizontal,
		Vertical
	}

	public Transform foreground;

	public UISlider.Direction direction;

	[SerializeField]
	private float rawValue = 1f;

	private Vector2 mSize = Vector2.zero;

	public float sliderValue
	{
		get
		{
			return this.rawValue;
		}
		set
		{
			this.rawValue = Mathf.Clamp01(value);
			this.UpdateForeground();
		}
	}

	private void Awake()
	{
		this.UpdateForeground();
	}

	private void UpdateForeground()
	{
		if (this.foreground == null)
		{
			return;
		}
		Vector3 scale = this.foreground.localScale;
		if (this.mSize == Vector2.zero)
		{
			this.mSize = new Vector2(scale.x, scale.y);
		}
		if (this.direction == UISlider.Direction.Horizontal)
		{
			scale.x = this.mSize.x * this.rawValue;
		}
		else
		{
			scale.y = this.mSize.y * this.rawValue;
		}
		this.foreground.localScale = scale;
	}

	/// <summary>
	/// Tints the foreground's widget.
	/// </summary>
	public void SetFGColor(Color color)
	{
		if (this.foreground == null)
		{
			return;
		}
		UIWidget w = this.foreground.GetComponent<UIWidget>();
		if (w != null)
		{
			w.color = color;
		}
	}
}
