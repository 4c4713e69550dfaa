/*
 * Slider-style toggle whose knob rests at x +50 when off and -50 when on. A tap flips the value; a
 * horizontal drag past 6 units makes the knob follow the touch, clamped to ±50, and release
 * decides the value by drag direction. Touch positions are converted into this object's local
 * space before use.
 */
using UnityEngine;

public class UISettingsToggle : MonoBehaviour
{
	private UILabel _labelOn;
	private UILabel _labelOff;
	private UISprite _knob;

	private const float knobShift = 50;

	private bool _isDragging = false;
	private const float dragThreshold = 6;
	private Vector2 _startTouchPos;

	private bool _toggle = false;
	public bool toggle
	{
		get { return _toggle; }
		set
		{
			_toggle = value;
		}
	}

	private void Awake()
	{
		Util.GetComponent(this, ref _labelOn,  "LabelOn");
	    Util.GetComponent(this, ref _labelOff, "LabelOff");
		Util.GetComponent(this, ref _knob,     "Knob");
	}

	private void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			_startTouchPos = GetTouchPos();
		}
		else
		{
			if (_isDragging)
			{
				// Releasing left of the press point turns the toggle on, right of it turns it off.
				toggle = (GetTouchPos().x - _startTouchPos.x) < 0;
			}
			else
			{
				toggle = !toggle;
			}
		}
		_isDragging = false;
	}

	private void OnDrag(Vector2 delta)
	{
		Vector2 newTouchPos = GetTouchPos();

		if (_isDragging || Mathf.Abs(newTouchPos.x - _startTouchPos.x) > dragThreshold)
		{
			Util.SetLocalX(_knob.cachedTransform, Mathf.Clamp(newTouchPos.x, -knobShift, knobShift));
			_isDragging = true;
		}
	}

	private Vector2 GetTouchPos()
	{
		var worldPos = UICamera.currentCamera.ScreenToWorldPoint(UICamera.currentTouch.pos);

		worldPos = transform.InverseTransformPoint(worldPos);

		return worldPos;
	}

	private void Update()
	{
		if (!_isDragging)
		{
			// Eases the knob a fraction of the way toward its target each frame using real time,
			// so it settles even when game time is paused or scaled.
			float newX = Mathf.Lerp(_knob.cachedTransform.localPosition.x, knobShift * (!_toggle ? 1 : -1), TimeControl.realTimeDelta * 10);

			Util.SetLocalX(_knob.cachedTransform, newX);
		}		

		UpdateColor();
	}

	private void UpdateColor()
	{
	}
}
