using UnityEngine;

/// <summary>
/// Easing curves for the UI animations. Each maps a linear progress of 0..1 to an eased factor
/// that starts at 0 and ends at 1; back and elastic curves overshoot on the way.
/// </summary>
public static class Interpolators
{
	public enum EasingType
	{
		Linear,
		ExponentialIn,
		ExponentialOut,
		QuinticOut,
		ElasticOut,
		BackIn,
		BackInOut,
		SinusoidalOut,
		SinusoidalOutIn,
		BounceOut,
		CubicOut
	}

	private const float BackOvershoot = 1.70158f;

	/// <summary>
	/// Eases t, clamped to 0..1, with the given curve. Example: CubicOut at 0.5 gives 0.875.
	/// </summary>
	public static float Evaluate(EasingType easingType, float t)
	{
		t = Mathf.Clamp01(t);
		switch (easingType)
		{
		case EasingType.ExponentialIn:
			return (t == 0f) ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
		case EasingType.ExponentialOut:
			return expOut(t);
		case EasingType.QuinticOut:
			t -= 1f;
			return t * t * t * t * t + 1f;
		case EasingType.ElasticOut:
			return elasticOut(t);
		case EasingType.BackIn:
			return t * t * ((BackOvershoot + 1f) * t - BackOvershoot);
		case EasingType.BackInOut:
			return backInOut(t);
		case EasingType.SinusoidalOut:
			return Mathf.Sin(t * Mathf.PI * 0.5f);
		case EasingType.SinusoidalOutIn:
			// Out on the first half up to 0.5, then in on the second half.
			if (t < 0.5f)
			{
				return 0.5f * Mathf.Sin(t * Mathf.PI);
			}
			return 1f - 0.5f * Mathf.Cos((t - 0.5f) * Mathf.PI);
		case EasingType.BounceOut:
			return bounceOut(t);
		case EasingType.CubicOut:
			return cubicOut(t, 0f, 1f, 1f);
		default:
			return t;
		}
	}

	/// <summary>
	/// Cubic ease out from b to b + c over the time d. Example: cubicOut(0.5, 40, 100) gives 127.5.
	/// </summary>
	public static float cubicOut(float t, float b, float c, float d = 1f)
	{
		t = t / d - 1f;
		return c * (t * t * t + 1f) + b;
	}

	/// <summary>
	/// Exponential ease out of t in 0..1: fast at first, 1 at the end.
	/// </summary>
	public static float expOut(float t)
	{
		return (t >= 1f) ? 1f : 1f - Mathf.Pow(2f, -10f * t);
	}

	private static float elasticOut(float t)
	{
		if (t == 0f || t == 1f)
		{
			return t;
		}
		float p = 0.3f;
		return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - p / 4f) * (2f * Mathf.PI) / p) + 1f;
	}

	private static float backInOut(float t)
	{
		float s = BackOvershoot * 1.525f;
		t *= 2f;
		if (t < 1f)
		{
			return 0.5f * (t * t * ((s + 1f) * t - s));
		}
		t -= 2f;
		return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
	}

	private static float bounceOut(float t)
	{
		if (t < 1f / 2.75f)
		{
			return 7.5625f * t * t;
		}
		if (t < 2f / 2.75f)
		{
			t -= 1.5f / 2.75f;
			return 7.5625f * t * t + 0.75f;
		}
		if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			return 7.5625f * t * t + 0.9375f;
		}
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
