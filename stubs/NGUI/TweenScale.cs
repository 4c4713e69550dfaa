// Stand-in for the UI widget library's (NGUI 2.x) scale tween: moves the object's local scale from
// 'from' to 'to' as UITweener drives it.
using UnityEngine;

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;

	public Vector3 to = Vector3.one;

	private Vector3 scale
	{
		get
		{
			return base.transform.localScale;
		}
		set
		{
			base.transform.localScale = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		this.scale = this.from * (1f - factor) + this.to * factor;
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = UITweener.Begin<TweenScale>(go, duration);
		comp.from = comp.scale;
		comp.to = scale;
		comp.FinishIfInstant();
		return comp;
	}
}
