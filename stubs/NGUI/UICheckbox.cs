// Stand-in for the UI widget library's (NGUI 2.x) checkbox: a click flips it, its check sprite
// shows the state and listeners hear of each change.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
	public delegate void OnStateChange(bool state);

	public UISprite checkSprite;

	public UICheckbox.OnStateChange onStateChange;

	[SerializeField]
	private bool mChecked = true;

	public bool isChecked
	{
		get
		{
			return this.mChecked;
		}
		set
		{
			if (this.mChecked == value)
			{
				return;
			}
			this.mChecked = value;
			this.ShowState();
			if (this.onStateChange != null)
			{
				this.onStateChange(value);
			}
		}
	}

	private void Awake()
	{
		this.ShowState();
	}

	private void ShowState()
	{
		if (this.checkSprite != null)
		{
			this.checkSprite.alpha = this.mChecked ? 1f : 0f;
		}
	}

	private void OnClick()
	{
		if (base.enabled)
		{
			this.isChecked = !this.isChecked;
		}
	}
}
