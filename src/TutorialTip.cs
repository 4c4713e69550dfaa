using System;
using UnityEngine;

/// <summary>
/// The tutorial pointer: an overlay that follows a target and points at it from one side, with an
/// optional text bubble. It never blocks input, so the target stays pressable. The prefab's
/// "Pointer" child is placed beside the target and its "Label" child holds the text; Hide closes
/// the tip, and the tutorial makes a new one on its next use.
/// </summary>
public class TutorialTip : NUIWindow
{
	public enum Side
	{
		Top,
		Bottom,
		Left,
		Right,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}

	private const float BobRange = 10f;

	private const float BobFrequency = 8f;

	private Transform _target;

	private Side _side;

	private Vector3 _offset;

	private float _distance;

	private int _margin;

	private bool _animate;

	private Action _onClick;

	private Transform _pointer;

	private UILabel _label;

	/// <summary>
	/// The viewport rectangle (min x, min y, max x, max y) the tip leaves uncovered, or zero.
	/// </summary>
	public Vector4 window { get; private set; }

	/// <summary>
	/// The sound played when the tip is shown, if any.
	/// </summary>
	public string soundName { get; private set; }

	public static TutorialTip Create()
	{
		return NUIWindow.Open<TutorialTip>();
	}

	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Overlay;
	}

	public override bool IsBlockingInput()
	{
		return false;
	}

	private void Awake()
	{
		_pointer = Util.FindComponent<Transform>(cachedTransform, "Pointer");
		_label = Util.FindComponent<UILabel>(cachedTransform, "Label");
	}

	public void SetTarget(Transform target, Side side)
	{
		SetTarget(target, side, true);
	}

	/// <summary>
	/// Without animate the pointer stands still instead of bobbing towards the target.
	/// </summary>
	public void SetTarget(Transform target, Side side, bool animate)
	{
		SetTarget(null, Vector3.zero, target, side, 20f, int.MaxValue, 80, Tutorial.Speakers.None, null, animate, Vector4.zero);
	}

	public void SetTarget(Transform target, Side side, float distance)
	{
		SetTarget(null, Vector3.zero, target, side, distance, int.MaxValue, 80, Tutorial.Speakers.None, null, true, Vector4.zero);
	}

	public void SetTarget(string text, Vector3 offset, Transform target, Side side, float distance, int lineWidth, int margin, Tutorial.Speakers speaker, Action onClick, bool animate, string soundName)
	{
		SetTarget(text, offset, target, side, distance, lineWidth, margin, speaker, onClick, animate, Vector4.zero);
		this.soundName = soundName;
		if (!string.IsNullOrEmpty(soundName))
		{
			Zenmetor.SoundManager.ISoundEffect sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(soundName);
			if (sound != null)
			{
				sound.Play();
				sound.Dispose();
			}
		}
	}

	/// <summary>
	/// Points at target from side, distance UI units away and moved by offset. The text, under
	/// the speaker's name when there is a speaker, sits margin units beyond the pointer and wraps
	/// at lineWidth (int.MaxValue does not wrap); a tap on the tip calls onClick.
	/// </summary>
	public void SetTarget(string text, Vector3 offset, Transform target, Side side, float distance, int lineWidth, int margin, Tutorial.Speakers speaker, Action onClick, bool animate, Vector4 window)
	{
		_target = target;
		_side = side;
		_offset = offset;
		_distance = distance;
		_margin = margin;
		_onClick = onClick;
		_animate = animate;
		this.window = window;
		soundName = null;
		if (_label != null)
		{
			UIUtil.SetActive(_label, !string.IsNullOrEmpty(text));
			_label.lineWidth = (lineWidth == int.MaxValue) ? 0 : lineWidth;
			_label.text = (string.IsNullOrEmpty(text) || speaker == Tutorial.Speakers.None) ? text : (Tutorial.GetSpeakerName(speaker) + "\n" + text);
		}
		UIUtil.SetActive(_pointer, target != null);
		LateUpdate();
	}

	public void Hide()
	{
		if (isActivated)
		{
			Close();
		}
	}

	private void OnClick()
	{
		if (_onClick != null)
		{
			_onClick();
		}
	}

	private void LateUpdate()
	{
		if (_target == null || _pointer == null || _pointer.parent == null)
		{
			return;
		}
		Vector3 direction = GetDirection(_side);
		float distance = _distance;
		if (_animate)
		{
			distance += (Mathf.Sin(Time.realtimeSinceStartup * BobFrequency) + 1f) * 0.5f * BobRange;
		}
		Transform parent = _pointer.parent;
		Vector3 targetPosition = parent.InverseTransformPoint(_target.position);
		Vector3 position = targetPosition + direction * distance + _offset;
		position.z = _pointer.localPosition.z;
		_pointer.localPosition = position;
		// The pointer's art points down, at a target below it.
		_pointer.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90f);
		if (_label != null)
		{
			Vector3 labelPosition = position + direction * _margin;
			labelPosition.z = _label.cachedTransform.localPosition.z;
			_label.cachedTransform.localPosition = labelPosition;
		}
	}

	/// <summary>
	/// The way from the target to the pointer.
	/// </summary>
	private static Vector3 GetDirection(Side side)
	{
		switch (side)
		{
		case Side.Top:
			return Vector3.up;
		case Side.Bottom:
			return Vector3.down;
		case Side.Left:
			return Vector3.left;
		case Side.Right:
			return Vector3.right;
		case Side.TopLeft:
			return new Vector3(-1f, 1f, 0f).normalized;
		case Side.TopRight:
			return new Vector3(1f, 1f, 0f).normalized;
		case Side.BottomLeft:
			return new Vector3(-1f, -1f, 0f).normalized;
		default:
			return new Vector3(1f, -1f, 0f).normalized;
		}
	}
}
