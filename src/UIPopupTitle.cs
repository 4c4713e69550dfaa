/*
 * Popup title made of a label, a line and an optional glow. Activation sets the font to 40 and
 * full alpha; Highlight switches between 40 with the highlight color and glow shown and 35 with
 * the text color and glow hidden. SetAlpha fades only the label and line, never the glow.
 */
using UnityEngine;

public class UIPopupTitle : NUIElement
{
	private UILabel _label;
	private UISprite _line;
	private UISprite _glow;

	public UILabel label { get { return _label; } }
	public UISprite line { get { return _line; } }
	public UISprite glow { get { return _glow; } }

	public override bool IsCached()
	{
		return false;
	}

	private void Awake()
	{
		this.GetComponent(ref _label, "Label");
		this.GetComponent(ref _line, "Line");
		Util.TryGetComponent(this, ref _glow, "Glow");
	}

	protected override void OnActivate()
	{
		UIUtil.SetFontSize(label, 40f);
		SetAlpha(1.0f);
	}

	public void SetAlpha(float alpha)
	{
		_label.alpha = alpha;
		_line.alpha = alpha;
	}

	public void SetText(string text)
	{
		SetText(text, 40);
	}

	public void SetText(string text, int size)
	{
		_label.text = text;
		UIUtil.SetFontSize(_label, size);
	}

	public void Highlight(bool on)
	{
		if (on)
		{
			UIUtil.SetFontSize(_label, 40f);
			_label.color = Main.Instance.Nui.colors.fontHighlight;
			if (_glow != null)
				_glow.gameObject.SetActive(true);
		}
		else
		{
			UIUtil.SetFontSize(_label, 35f);
			_label.color = Main.Instance.Nui.colors.fontText;
			if (_glow != null)
				_glow.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Gives the glow full alpha but does not activate its object, so it shows only if already
	/// active.
	/// </summary>
	public void SetActive(float size, Color color)
	{
		UIUtil.SetFontSize(_label, size);
		_label.color = color;
		if (_glow != null)
			_glow.alpha = 1.0f;
	}
}
