// Stand-in for the UI widget library's (NGUI 2.x) rotation tween: turns the object's local rotation
// from the Euler angles 'from' to 'to' as UITweener drives it.
using UnityEngine;

public class TweenRotation : UITweener
{
	public Vector3 from;

	public Vector3 to;

	private Quaternion rotation
	{
		get
		{
			return base.transform.localRotation;
		}
		set
		{
			base.transform.localRotation = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		this.rotation = Quaternion.Slerp(Quaternion.Euler(this.from), Quaternion.Euler(this.to), factor);
	}

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = UITweener.Begin<TweenRotation>(go, duration);
		comp.from = comp.rotation.eulerAngles;
		comp.to = rot.eulerAngles;
		comp.FinishIfInstant();
		return comp;
	}
}
