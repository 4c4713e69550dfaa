using System;
using UnityEngine;

/// <summary>
/// Base of the UI animations. Play applies the start value at once, waits delayBeforeStart, then
/// runs OnUpdate each frame with the eased factor for duration seconds (twice with pingPong, and
/// again for every loop), then calls OnStop and onFinish. Time is unscaled, so animations also run
/// while the game is paused; Pause and Resume hold them explicitly.
/// </summary>
public abstract class UIAnimation : MonoBehaviour
{
	public string id;

	public float delayBeforeStart;

	public float duration = 1f;

	public Interpolators.EasingType easingType;

	/// <summary>
	/// When set, replaces the easing: the factor is the curve's value at the linear progress.
	/// </summary>
	public AnimationCurve animationCurve;

	/// <summary>
	/// Plays to the end value and back, so one cycle lasts twice the duration.
	/// </summary>
	public bool pingPong;

	public bool looped;

	/// <summary>
	/// Cycles played when looped; -1 or below loops until stopped.
	/// </summary>
	public int loopsCount = -1;

	public bool destroyOnFinish = true;

	public Action onFinish;

	private bool _isPlaying;

	private bool _paused;

	private float _time;

	private int _loop;

	private float _factor;

	public bool isPlaying
	{
		get
		{
			return _isPlaying;
		}
	}

	/// <summary>
	/// The last factor given to OnUpdate.
	/// </summary>
	public float factor
	{
		get
		{
			return _factor;
		}
	}

	/// <summary>
	/// Seconds from Play to the end when played once, delay included.
	/// </summary>
	public float totalDuration
	{
		get
		{
			return delayBeforeStart + (pingPong ? (duration * 2f) : duration);
		}
	}

	public UIAnimation Setup(float delay, float duration, Interpolators.EasingType easingType = Interpolators.EasingType.Linear)
	{
		delayBeforeStart = delay;
		this.duration = duration;
		this.easingType = easingType;
		return this;
	}

	/// <summary>
	/// Does nothing while already playing; ForcePlay restarts.
	/// </summary>
	public UIAnimation Play()
	{
		if (_isPlaying)
		{
			return this;
		}
		base.enabled = true;
		_isPlaying = true;
		_paused = false;
		_time = 0f;
		_loop = 0;
		OnPlay();
		Apply(0f);
		return this;
	}

	public UIAnimation ForcePlay()
	{
		Stop();
		return Play();
	}

	public UIAnimation Stop()
	{
		if (_isPlaying)
		{
			_isPlaying = false;
			_paused = false;
			OnStop();
		}
		return this;
	}

	public void Pause()
	{
		_paused = true;
	}

	public void Resume()
	{
		_paused = false;
	}

	protected virtual void OnPlay()
	{
	}

	protected virtual void OnUpdate(float factor)
	{
	}

	protected virtual void OnStop()
	{
	}

	private void Apply(float progress)
	{
		float t = progress;
		if (pingPong)
		{
			t = (progress < 0.5f) ? (progress * 2f) : (2f - progress * 2f);
		}
		_factor = (animationCurve != null) ? animationCurve.Evaluate(t) : Interpolators.Evaluate(easingType, t);
		OnUpdate(_factor);
	}

	private void Update()
	{
		if (!_isPlaying || _paused)
		{
			return;
		}
		_time += Time.unscaledDeltaTime;
		float cycle = pingPong ? (duration * 2f) : duration;
		float elapsed = _time - delayBeforeStart;
		if (elapsed < 0f)
		{
			return;
		}
		if (cycle > 0f && elapsed < cycle)
		{
			Apply(elapsed / cycle);
			return;
		}
		Apply(1f);
		_loop++;
		if (looped && (loopsCount < 0 || _loop < loopsCount))
		{
			// The next cycle starts without the delay.
			_time = delayBeforeStart + ((cycle > 0f) ? (elapsed - cycle) : 0f);
			return;
		}
		Finish();
	}

	private void Finish()
	{
		_isPlaying = false;
		OnStop();
		if (onFinish != null)
		{
			onFinish();
		}
		// A callback that plays this animation again keeps it.
		if (destroyOnFinish && !_isPlaying)
		{
			UnityEngine.Object.Destroy(this);
		}
	}
}
