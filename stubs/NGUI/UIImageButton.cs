// Stand-in for the UI widget library's (NGUI 2.x) sprite-swapping button, with the studio's
// delegate, selection and Android settings: its target sprite shows the normal, pressed or
// disabled sprite, and a click (the engine's "OnClick" message) on an enabled button calls the
// delegate with the button, its object's name and userData.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
	public delegate void OnButtonClicked(UIImageButton button, string buttonID, string data);

	public UISprite target;

	public string normalSprite;

	public string pressedSprite;

	public string disabledSprite;

	public string userData;

	private UIImageButton.OnButtonClicked mOnClicked;

	private bool mEnabled = true;

	private bool mSelected;

	private float mAndroidFix;

	private GameObject mAndroidTarget;

	public bool isEnabled
	{
		get
		{
			return this.mEnabled;
		}
		set
		{
			this.mEnabled = value;
			Collider col = base.GetComponent<Collider>();
			if (col != null)
			{
				col.enabled = value;
			}
			this.UpdateImage(false);
		}
	}

	/// <summary>
	/// A selected button keeps showing its pressed sprite.
	/// </summary>
	public bool Selected
	{
		get
		{
			return this.mSelected;
		}
		set
		{
			this.mSelected = value;
			this.UpdateImage(false);
		}
	}

	public void SetDelegateForButtonClicked(UIImageButton.OnButtonClicked onClicked, string data)
	{
		this.mOnClicked = onClicked;
		this.userData = data;
	}

	/// <summary>
	/// Kept for the device build's touch handling; nothing here reads it.
	/// </summary>
	public void AndroidFix(float delay)
	{
		this.mAndroidFix = delay;
	}

	/// <summary>
	/// Kept for the device build's touch handling; nothing here reads it.
	/// </summary>
	public void AndroidTarget(GameObject go)
	{
		this.mAndroidTarget = go;
	}

	private void Awake()
	{
		if (this.target == null)
		{
			this.target = base.GetComponentInChildren<UISprite>();
		}
	}

	private void UpdateImage(bool pressed)
	{
		if (this.target == null)
		{
			return;
		}
		string sprite = this.normalSprite;
		if (!this.mEnabled && !string.IsNullOrEmpty(this.disabledSprite))
		{
			sprite = this.disabledSprite;
		}
		else if (this.mEnabled && (pressed || this.mSelected) && !string.IsNullOrEmpty(this.pressedSprite))
		{
			sprite = this.pressedSprite;
		}
		if (!string.IsNullOrEmpty(sprite))
		{
			this.target.spriteName = sprite;
		}
	}

	private void OnPress(bool pressed)
	{
		if (base.enabled)
		{
			this.UpdateImage(pressed);
		}
	}

	private void OnClick()
	{
		if (base.enabled && this.mEnabled && this.mOnClicked != null)
		{
			this.mOnClicked(this, base.gameObject.name, this.userData);
		}
	}
}
