// Stand-in for the UI widget library's (NGUI 2.x) tween base: on the engine's frame loop it moves a
// factor from 0 to 1 (or back) over the duration after the delay, shaped by the method and the
// curve, hands it to the tween to apply, and when a one-shot run ends it stops and calls
// onFinished and the event receiver.
using AnimationOrTween;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		BounceIn,
		BounceOut
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong
	}

	public delegate void OnFinished(UITweener tween);

	public UITweener.Method method;

	public UITweener.Style style;

	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f, 0f, 1f),
		new Keyframe(1f, 1f, 1f, 0f)
	});

	public bool ignoreTimeScale = true;

	public float delay;

	public float duration = 1f;

	public GameObject eventReceiver;

	public string callWhenFinished;

	public UITweener.OnFinished onFinished;

	private bool mStarted;

	private float mDelayLeft;

	private float mDuration = -1f;

	private float mAmountPerDelta = 1f;

	private float mFactor;

	/// <summary>
	/// How much the factor moves per second; negative while playing in reverse.
	/// </summary>
	public float amountPerDelta
	{
		get
		{
			if (this.mDuration != this.duration)
			{
				this.mDuration = this.duration;
				this.mAmountPerDelta = Mathf.Abs((this.duration > 0f) ? (1f / this.duration) : 1000f) * Mathf.Sign(this.mAmountPerDelta);
			}
			return this.mAmountPerDelta;
		}
	}

	public Direction direction
	{
		get
		{
			return (this.mAmountPerDelta < 0f) ? Direction.Reverse : Direction.Forward;
		}
	}

	protected virtual void Update()
	{
		float delta = this.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!this.mStarted)
		{
			this.mStarted = true;
			this.mDelayLeft = this.delay;
		}
		if (this.mDelayLeft > 0f)
		{
			this.mDelayLeft -= delta;
			return;
		}
		this.mFactor += this.amountPerDelta * delta;
		if (this.style == UITweener.Style.Loop)
		{
			if (this.mFactor > 1f || this.mFactor < 0f)
			{
				this.mFactor -= Mathf.Floor(this.mFactor);
			}
		}
		else if (this.style == UITweener.Style.PingPong)
		{
			if (this.mFactor > 1f)
			{
				this.mFactor = 1f - (this.mFactor - Mathf.Floor(this.mFactor));
				this.mAmountPerDelta = -this.mAmountPerDelta;
			}
			else if (this.mFactor < 0f)
			{
				this.mFactor = -this.mFactor;
				this.mFactor -= Mathf.Floor(this.mFactor);
				this.mAmountPerDelta = -this.mAmountPerDelta;
			}
		}
		if (this.style == UITweener.Style.Once && ((this.mAmountPerDelta > 0f) ? (this.mFactor >= 1f) : (this.mFactor <= 0f)))
		{
			this.mFactor = Mathf.Clamp01(this.mFactor);
			this.Sample(this.mFactor, true);
			// Stopped before the callbacks, so that a callback may start this tween again.
			base.enabled = false;
			if (this.onFinished != null)
			{
				this.onFinished(this);
			}
			if (this.eventReceiver != null && !string.IsNullOrEmpty(this.callWhenFinished))
			{
				this.eventReceiver.SendMessage(this.callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			this.Sample(this.mFactor, false);
		}
	}

	/// <summary>
	/// Applies the tween at the given point of its run (0 start, 1 end).
	/// </summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		if (this.method == UITweener.Method.EaseIn)
		{
			val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
		}
		else if (this.method == UITweener.Method.EaseOut)
		{
			val = Mathf.Sin(0.5f * Mathf.PI * val);
		}
		else if (this.method == UITweener.Method.EaseInOut)
		{
			val = val - Mathf.Sin(2f * Mathf.PI * val) / (2f * Mathf.PI);
		}
		else if (this.method == UITweener.Method.BounceIn)
		{
			val = UITweener.Bounce(val);
		}
		else if (this.method == UITweener.Method.BounceOut)
		{
			val = 1f - UITweener.Bounce(1f - val);
		}
		this.OnUpdate((this.animationCurve == null) ? val : this.animationCurve.Evaluate(val), isFinished);
	}

	private static float Bounce(float val)
	{
		if (val < 0.363636f)
		{
			return 7.5685f * val * val;
		}
		if (val < 0.727272f)
		{
			val -= 0.545454f;
			return 7.5625f * val * val + 0.75f;
		}
		if (val < 0.90909f)
		{
			val -= 0.818181f;
			return 7.5625f * val * val + 0.9375f;
		}
		val -= 0.9545454f;
		return 7.5625f * val * val + 0.984375f;
	}

	/// <summary>
	/// Plays forward (from towards to) or in reverse, from where the tween stands.
	/// </summary>
	public void Play(bool forward)
	{
		this.mAmountPerDelta = Mathf.Abs(this.amountPerDelta);
		if (!forward)
		{
			this.mAmountPerDelta = -this.mAmountPerDelta;
		}
		base.enabled = true;
	}

	/// <summary>
	/// Goes back to the start of the current direction, applies it and waits out the delay again.
	/// </summary>
	public void Reset()
	{
		this.mStarted = false;
		this.mFactor = (this.amountPerDelta < 0f) ? 1f : 0f;
		this.Sample(this.mFactor, false);
	}

	public void Toggle()
	{
		if (this.mFactor > 0f)
		{
			this.mAmountPerDelta = -this.amountPerDelta;
		}
		else
		{
			this.mAmountPerDelta = Mathf.Abs(this.amountPerDelta);
		}
		base.enabled = true;
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>
	/// A tween begun with no duration lands on its end at once.
	/// </summary>
	protected void FinishIfInstant()
	{
		if (this.duration <= 0f)
		{
			this.Sample(1f, true);
			base.enabled = false;
		}
	}

	/// <summary>
	/// Finds or adds the tween of type T on the object and sets it to play forward once from its
	/// start over the duration, with no callbacks.
	/// </summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
		{
			comp = go.AddComponent<T>();
		}
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.style = UITweener.Style.Once;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.onFinished = null;
		comp.enabled = true;
		return comp;
	}
}
