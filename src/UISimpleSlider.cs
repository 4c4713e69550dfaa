/*
 * Turns touches on a UIProgressBar into a slider value and eases the shown bar toward it each
 * frame. Press and drag set the target _value from the touch's local x, and Update moves
 * _valueSmoothed toward it. On each step it updates the bar, arrow, optional tiles and the
 * onValueChanged callback. Setting progressValue snaps the display at once, while
 * SetProgressValueSmoothed only moves the target so the bar eases there.
 */
using System;
using System.Linq;
using UnityEngine;

public class UISimpleSlider : MonoBehaviour
{
	/// <summary>
	/// Gap between target and shown value below which the slider counts as settled and stops
	/// updating.
	/// </summary>
	private const float sliderEpsilon = 1e-05f;

	/// <summary>
	/// Once within this gap of the target, the end-of-movement sound may play.
	/// </summary>
	private const float playSoundDamping = 0.01f;

	public UIProgressBar bar;

	public float damping = 5f;

	public float colliderHeight = 40f;

	[Compact]
	public Vector3 arrowOffset = Vector3.zero;

	private string _soundName = string.Empty;

	private UISprite _arrow;

	private Transform _tiles;

	/// <summary>
	/// Target value; _valueSmoothed is the value actually shown and reported.
	/// </summary>
	private float _value = 1f;

	private bool _dragging;

	public Action<float> onValueChanged;

	private bool _wasPlayTestSound;

	private float _valueSmoothed;

	public bool isPressed { get; private set; }

	public bool isDisabled { get; set; }

	private void Awake()
	{
		if (bar == null)
		{
			bar = base.gameObject.GetComponent<UIProgressBar>();
		}
		Util.GetComponent(this, out _arrow, "Arrow");
		Util.TryGetComponent(this, out _tiles, "Tiles");
		// An added collider spans the bar's full width, centred at half of it because the bar
		// starts at local x 0, and is at least colliderHeight tall.
		if (!base.gameObject.GetComponent<BoxCollider>())
		{
			BoxCollider boxCollider = base.gameObject.AddComponent<BoxCollider>();
			boxCollider.center = new Vector3(bar.barMaxWidth / 2f, 0f, 0f);
			boxCollider.size = new Vector3(bar.barMaxWidth, Mathf.Max(colliderHeight, UIUtil.GetHeight(bar.bar)), 0f);
		}
		isDisabled = false;
	}

	public void SetColor(Color c)
	{
		bar.SetColor(c);
		_arrow.color = c;
	}

	/// <summary>
	/// The touch is processed before _dragging is cleared, so releasing still sets the value under
	/// the finger.
	/// </summary>
	private void OnPress(bool isPressed)
	{
		this.isPressed = isPressed;
		ProcessTouch();
		_dragging = isPressed;
	}

	private void ProcessTouch()
	{
		if (isDisabled)
		{
			return;
		}
		Vector2 vector = TouchToLocal(UICamera.currentTouch.pos);
		// Local x over bar width gives the value: with a width of 200, a touch at x 100 gives 0.5
		// and one at x 250 clamps to 0.96.
		_value = CustomClamp(vector.x / bar.barMaxWidth);
	}

	private void OnDrag(Vector2 delta)
	{
		ProcessTouch();
		_dragging = true;
	}

	private Vector2 TouchToLocal(Vector2 touchPos)
	{
		Vector3 position = UICamera.currentCamera.ScreenToWorldPoint(touchPos);
		position = base.transform.InverseTransformPoint(position);
		return position;
	}

	/// <summary>
	/// True while the shown value is still more than 1e-05 from the target.
	/// </summary>
	public bool IsDamping()
	{
		return Mathf.Abs(_value - _valueSmoothed) > 1e-05f;
	}

	private void Update()
	{
		Update(false);
	}

	private void Update(bool force)
	{
		if (IsDamping() || force)
		{
			// Unscaled frame time keeps easing speed independent of game slow motion; at 60 fps
			// with damping 5 one frame closes about 8% of the gap.
			float num = Time.unscaledDeltaTime * damping;
			if (_dragging)
			{
				// Dragging doubles the easing rate so the bar keeps closer to the finger.
				num *= 2f;
			}
			// A forced update uses a factor of 1, so the shown value jumps straight to the target.
			_valueSmoothed = Mathf.Lerp(_valueSmoothed, _value, (!force) ? num : 1f);
			bar.progressValue = _valueSmoothed;
			// The arrow sits at the bar's end, one unit closer to the camera on z, plus the
			// configured offset.
			_arrow.cachedTransform.localPosition = bar.bar.cachedTransform.localPosition + new Vector3(bar.GetBarWidth(), 0f, -1f) + arrowOffset;
			if (_tiles != null)
			{
				_tiles.localPosition = _arrow.cachedTransform.localPosition;
			}
			if (onValueChanged != null)
			{
				onValueChanged(_valueSmoothed);
			}
			// Moving more than 0.01 away re-arms the sound, so it plays once per arrival near the
			// target and never on forced snaps.
			if (Mathf.Abs(_value - _valueSmoothed) > playSoundDamping)
			{
				_wasPlayTestSound = false;
			}
			else if (!_wasPlayTestSound && !force)
			{
				_wasPlayTestSound = true;
				PlayTestSound();
			}
		}
	}

	private void PlayTestSound()
	{
		if (!string.IsNullOrEmpty(_soundName))
		{
		}
	}

	public void SetEndSmoothedSoundName(string name)
	{
		_soundName = name;
	}

	/// <summary>
	/// Setting clamps, then snaps the display immediately and fires onValueChanged once.
	/// </summary>
	public float progressValue
	{
		get
		{
			return _value;
		}
		set
		{
			_value = CustomClamp(value);
			Update(true);
		}
	}

	/// <summary>
	/// Unlike the progressValue setter, this leaves the value unclamped and lets Update ease toward
	/// it.
	/// </summary>
	public void SetProgressValueSmoothed(float value)
	{
		_value = value;
	}

	/// <summary>
	/// The default upper bound is 0.96 rather than 1, so touch and progressValue never fill the bar
	/// completely.
	/// </summary>
	private float CustomClamp(float x, float min = 0f, float max = 0.96f)
	{
		if (x < min)
		{
			x = min;
		}
		else if (x > max)
		{
			x = max;
		}
		return x;
	}
}
