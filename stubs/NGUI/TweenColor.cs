// Stand-in for the UI widget library's (NGUI 2.x) colour tween: moves the colour of the object's
// widget (or else of every widget under it) from 'from' to 'to' as UITweener drives it.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;

	public Color to = Color.white;

	private UIWidget[] mWidgets;

	private Color color
	{
		get
		{
			if (this.mWidgets == null)
			{
				this.Cache();
			}
			return (this.mWidgets.Length == 0) ? Color.white : this.mWidgets[0].color;
		}
		set
		{
			if (this.mWidgets == null)
			{
				this.Cache();
			}
			foreach (UIWidget w in this.mWidgets)
			{
				if (w != null)
				{
					w.color = value;
				}
			}
		}
	}

	private void Cache()
	{
		UIWidget w = base.GetComponent<UIWidget>();
		this.mWidgets = (w != null) ? new UIWidget[] { w } : base.GetComponentsInChildren<UIWidget>(true);
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		this.color = Color.Lerp(this.from, this.to, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.color;
		comp.to = color;
		comp.FinishIfInstant();
		return comp;
	}
}
