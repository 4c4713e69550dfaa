using UnityEngine;

/// <summary>
/// What floats over a character's head on the Gui3d layer: its name, its health bar, a status line
/// and short messages (reports, flashes, head-shot pops), each shown for a while. The tag info
/// decides which parts show and in which colour the name is.
/// </summary>
public class CharacterStatus
{
	/// <summary>
	/// Kept in _status; IsBoss is set only by UpdateTagInfo, and only while no timed status holds.
	/// </summary>
	public enum Status
	{
		None,
		IsBoss
	}

	/// <summary>
	/// The overlay object: the "CharInfo" prefab when there is one, else plain labels and a bar.
	/// </summary>
	public class CharInfo : MonoBehaviour
	{
		public UILabel charName;

		public UILabel statusLabel;

		public UILabel messageLabel;

		public UISlider healthBar;

		/// <summary>
		/// Builds the overlay from the "CharInfo" prefab. When the prefab is missing, or it has no
		/// CharInfo, the labels are made here at 0.3, 0.6 and 0.9 above the bar, which sits at 0.
		/// </summary>
		public static CharacterStatus.CharInfo Create(string name)
		{
			GameObject obj = Util.CreateGameObject("CharInfo");
			if (obj == null)
			{
				obj = new GameObject();
			}
			obj.name = name;
			CharacterStatus.CharInfo info = obj.GetComponent<CharacterStatus.CharInfo>();
			if (info == null)
			{
				info = obj.AddComponent<CharacterStatus.CharInfo>();
				info.charName = AddChild<UILabel>(obj, "Name", 0.3f);
				info.statusLabel = AddChild<UILabel>(obj, "Status", 0.6f);
				info.messageLabel = AddChild<UILabel>(obj, "Message", 0.9f);
				info.healthBar = AddChild<UISlider>(obj, "HealthBar", 0f);
				info.healthBar.foreground = AddChild<UISprite>(info.healthBar.gameObject, "Fill", 0f).transform;
			}
			// This runs on both paths, so prefab and hand-built overlays alike end up on the Gui3d
			// layer.
			info.SetLayerToGUI3D();
			return info;
		}

		private static T AddChild<T>(GameObject parent, string name, float height) where T : Component
		{
			GameObject child = new GameObject(name);
			// The child is parented before it is placed, so the height is measured from the
			// parent.
			child.transform.parent = parent.transform;
			child.transform.localPosition = Vector3.up * height;
			return child.AddComponent<T>();
		}

		public void SetLayerToGUI3D()
		{
			Util.SetLayer(gameObject, Const.LayerGui3d);
		}

		/// <summary>
		/// The bar grows with the square root of the total health against a reference, so a boss's
		/// bar is longer.
		/// </summary>
		public void SetHealthBarWidth(float total, float reference)
		{
			Vector3 scale = healthBar.transform.localScale;
			// With the reference of 500, a total of 2000 gives 2. A total of 50 gives 0.32, raised
			// to 0.5, and 5000 gives 3.16, cut to 3.
			scale.x = Mathf.Clamp(Mathf.Sqrt(total / reference), 0.5f, 3f);
			healthBar.transform.localScale = scale;
		}
	}

	private const float ReportTime = 2f;

	private const float QuickReportTime = 0.75f;

	private const float FlashPeriod = 0.25f;

	private const float ReferenceHealth = 500f;

	private const float HeadShotScale = 1.5f;

	private Character _owner;

	private string _nameKey = string.Empty;

	private bool _enabled = true;

	private bool _showHealth = true;

	private bool _showName = true;

	private float _messageTimeLeft;

	private bool _messageFlashing;

	private float _headShotTimeLeft;

	private float _statusTimeLeft;

	private CharacterStatus.Status _status;

	public CharacterStatus.CharInfo charInfo
	{
		get;
		private set;
	}

	public CharacterStatus.CharInfo targetCharInfo
	{
		get;
		private set;
	}

	public bool Enabled
	{
		get
		{
			return _enabled;
		}
		set
		{
			_enabled = value;
			if (charInfo != null)
			{
				charInfo.gameObject.SetActive(value);
			}
		}
	}

	public CharacterStatus(Character owner)
	{
		_owner = owner;
		charInfo = CharacterStatus.CharInfo.Create("CharInfo");
		Attach(charInfo, owner.gameObject);
		Reset();
	}

	private void Attach(CharacterStatus.CharInfo info, GameObject body)
	{
		info.transform.parent = body.transform;
		// The overlay sits 0.3 above the owner's height, which keeps it clear of the head.
		info.transform.localPosition = Vector3.up * (_owner.Height() + 0.3f);
	}

	public void Reset()
	{
		_messageTimeLeft = 0f;
		_headShotTimeLeft = 0f;
		_statusTimeLeft = 0f;
		_status = CharacterStatus.Status.None;
		charInfo.messageLabel.text = string.Empty;
		charInfo.statusLabel.text = string.Empty;
		charInfo.messageLabel.transform.localScale = Vector3.one;
		// This re-activates the overlay object even if it was switched off.
		Enabled = true;
		// Update runs at once, so the bar and name visibility match the owner now rather than on
		// the next frame.
		Update();
	}

	public void SetHealthBarWidth()
	{
		charInfo.SetHealthBarWidth(_owner.healthTotal, ReferenceHealth);
	}

	public void Update()
	{
		float dt = Time.deltaTime;
		// A zero or negative total shows an empty bar instead of being divided by.
		charInfo.healthBar.sliderValue = (_owner.healthTotal <= 0f) ? 0f : Mathf.Clamp01(_owner.health / _owner.healthTotal);
		// The bar hides once the owner is dead, whatever the tag info says.
		charInfo.healthBar.gameObject.SetActive(_showHealth && _owner.IsAlive());
		charInfo.charName.gameObject.SetActive(_showName);
		// Only positive times count down, so a message given zero or less stays until it is
		// replaced.
		if (_messageTimeLeft > 0f)
		{
			_messageTimeLeft -= dt;
			// A flashing label is on while the time left falls in the upper half of each 0.5 s
			// cycle. With 1.4 s left the cycle gives 0.4, so it is shown; with 1.2 s it gives 0.2,
			// so it is hidden.
			charInfo.messageLabel.enabled = !_messageFlashing || Mathf.Repeat(_messageTimeLeft, FlashPeriod * 2f) > FlashPeriod;
			if (_messageTimeLeft <= 0f)
			{
				// A flash can end with the label disabled; ShowMessage enables it again.
				charInfo.messageLabel.text = string.Empty;
			}
		}
		if (_headShotTimeLeft > 0f)
		{
			_headShotTimeLeft -= dt;
			// The scale stays at 1.5 until the frame the time runs out, then drops back to 1.
			charInfo.messageLabel.transform.localScale = Vector3.one * ((_headShotTimeLeft > 0f) ? HeadShotScale : 1f);
		}
		if (_statusTimeLeft > 0f)
		{
			_statusTimeLeft -= dt;
			if (_statusTimeLeft <= 0f)
			{
				// Status and text clear together here. SetStatus and SetStatusText each set only
				// one of them, but they share this timer.
				_status = CharacterStatus.Status.None;
				charInfo.statusLabel.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Keeps the overlays turned to the camera.
	/// </summary>
	public void LateUpdate()
	{
		// Without a scene or a camera, the overlays keep their last rotation.
		if (!Scene.Exists() || Scene.MainCameraTransform == null)
		{
			return;
		}
		// Copying the camera's rotation, rather than looking at its position, keeps every overlay
		// parallel to the screen.
		Quaternion facing = Scene.MainCameraTransform.rotation;
		charInfo.transform.rotation = facing;
		if (targetCharInfo != null)
		{
			targetCharInfo.transform.rotation = facing;
		}
	}

	public void OnSwapLOD(GameObject target)
	{
		// Both overlays move to the new body; otherwise they stay children of the old one.
		Attach(charInfo, target);
		if (targetCharInfo != null)
		{
			Attach(targetCharInfo, target);
		}
	}

	public void Destroy()
	{
		if (charInfo != null)
		{
			Object.Destroy(charInfo.gameObject);
		}
		if (targetCharInfo != null)
		{
			Object.Destroy(targetCharInfo.gameObject);
		}
	}

	/// <summary>
	/// A second marker over the character, shown while it is the one coming at the player.
	/// </summary>
	public void AttachTargetCharInfo()
	{
		targetCharInfo = CharacterStatus.CharInfo.Create("TargetCharInfo");
		Attach(targetCharInfo, _owner.gameObject);
		// The marker goes a further 0.5 up, so it sits above the regular overlay.
		targetCharInfo.transform.localPosition += Vector3.up * 0.5f;
		// This is NGUI colour markup: red text, closed by [-].
		targetCharInfo.statusLabel.text = "[FF0000]" + Singleton<HdLocalizationManager>.Instance.Localize("TARGET") + "[-]";
		targetCharInfo.healthBar.gameObject.SetActive(false);
	}

	private void ShowMessage(string text, float duration, bool flashing)
	{
		charInfo.messageLabel.text = text;
		// A flash may have left the label disabled.
		charInfo.messageLabel.enabled = true;
		_messageTimeLeft = duration;
		_messageFlashing = flashing;
	}

	public void Report(string text)
	{
		ShowMessage(text, ReportTime, false);
	}

	public void ReportQuick(string text)
	{
		ShowMessage(text, QuickReportTime, false);
	}

	public void ReportSpecial(string text, float duration)
	{
		ShowMessage(text, duration, false);
	}

	public void Flash(string text, float duration)
	{
		ShowMessage(text, duration, true);
	}

	public void PlayHeadShotAnim(float duration)
	{
		_headShotTimeLeft = duration;
	}

	public void SetStatus(CharacterStatus.Status status, float duration)
	{
		_status = status;
		_statusTimeLeft = duration;
	}

	public void SetStatusText(string text, float duration)
	{
		charInfo.statusLabel.text = text;
		_statusTimeLeft = duration;
	}

	public void UpdateTagInfo(bool showHealth, bool showNormalTag, bool showTargetTag, bool showFriendlyTag, bool showName, bool isBoss)
	{
		_showHealth = showHealth;
		_showName = showName;
		// Target red wins over friendly green; otherwise the name is white.
		charInfo.charName.color = showTargetTag ? Color.red : (showFriendlyTag ? Color.green : Color.white);
		charInfo.charName.enabled = showNormalTag || showTargetTag || showFriendlyTag || showName;
		// This only fills an empty status, so a timed status is not overwritten; nothing here
		// clears IsBoss.
		if (isBoss && _status == CharacterStatus.Status.None)
		{
			_status = CharacterStatus.Status.IsBoss;
		}
	}

	public void SetName(string key)
	{
		_nameKey = key;
		UpdateCharNameLabel();
	}

	public void UpdateCharNameLabel()
	{
		// An empty key gives an empty name without asking the localization manager.
		charInfo.charName.text = string.IsNullOrEmpty(_nameKey) ? string.Empty : Singleton<HdLocalizationManager>.Instance.Localize(_nameKey);
	}
}
