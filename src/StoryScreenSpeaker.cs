/*
 * A dialog box that fades in and out with one alpha animation, types its text with a looping
 * sound, and widens or narrows its back as text appears or is cleared. _shown makes repeated Show
 * or Hide calls do nothing, and SetText shows the box first.
 */
using UnityEngine;

public class StoryScreenSpeaker : MonoBehaviour
{
	private UILabel _textLabel;

	private UILabel _nameLabel;

	private UISprite _icon;

	private UISprite _back;

	private UIAnimationAlphaPanel _alphaAnim;

	private UIAnimationTypingText _typingText;

	private UIAnimationScaleAbsolute _backScaleAnim;

	/// <summary>
	/// Starts true so the first Hide actually hides the box.
	/// </summary>
	private bool _shown = true;

	private void Awake()
	{
		Util.GetComponent<UILabel>(this, ref this._textLabel, "Label");
		Util.GetComponent<UILabel>(this, ref this._nameLabel, "SpeakerInfo/Label");
		Util.GetComponent<UISprite>(this, ref this._icon, "Icon");
		Util.GetComponent<UISprite>(this, ref this._back, "Back");
		this._alphaAnim = base.gameObject.AddComponent<UIAnimationAlphaPanel>();
		this._alphaAnim.destroyOnFinish = false;
		this._typingText = this._textLabel.gameObject.AddComponent<UIAnimationTypingText>();
		this._typingText.destroyOnFinish = false;
		this._typingText.typingSound = "mission_complete_textloop_looped";
		this._backScaleAnim = this._back.gameObject.AddComponent<UIAnimationScaleAbsolute>();
		this._backScaleAnim.destroyOnFinish = false;
		// Non-empty starting text makes the first SetText(null) count as a change, so the back
		// animates down from 1050 to 450.
		this._textLabel.text = "a";
	}

	public void Show()
	{
		if (this._shown)
		{
			return;
		}
		base.gameObject.SetActive(true);
		this._alphaAnim.Stop();
		this._alphaAnim.from = 0f;
		this._alphaAnim.to = 1f;
		this._alphaAnim.Play();
		this._alphaAnim.duration = 0.5f;
		this._shown = true;
		this.SetText(null);
	}

	/// <summary>
	/// fast deactivates the object at once; otherwise it fades out over 0.5 s and stays active.
	/// </summary>
	public void Hide(bool fast)
	{
		if (!this._shown)
		{
			return;
		}
		this._alphaAnim.Stop();
		if (fast)
		{
			base.gameObject.SetActive(false);
		}
		else
		{
			this._alphaAnim.from = 1f;
			this._alphaAnim.to = 0f;
			this._alphaAnim.duration = 0.5f;
			this._alphaAnim.Play();
		}
		this._shown = false;
	}

	public void SetText(string text)
	{
		this.Show();
		this._backScaleAnim.Stop();
		bool flag = string.IsNullOrEmpty(this._textLabel.text);
		bool flag2 = string.IsNullOrEmpty(text);
		// The back resizes only when switching between empty and non-empty text: to text it grows
		// from 450 to 1050 wide over 0.2 s, to empty the reverse; height stays 500.
		if (flag != flag2)
		{
			this._backScaleAnim.Setup(new Vector2((float)((!flag2) ? 450 : 1050), 500f), new Vector2((float)((!flag2) ? 1050 : 450), 500f), 0f, 0.2f, Interpolators.EasingType.Linear).Play();
		}
		this._typingText.Stop();
		this._textLabel.text = text;
		this._typingText.Setup(0f, 1f, Interpolators.EasingType.Linear).Play();
	}

	/// <summary>
	/// Stops the typing animation when the object is disabled, e.g. by Hide(true).
	/// </summary>
	private void OnDisable()
	{
		this._typingText.Stop();
	}
}
