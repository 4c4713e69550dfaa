// Stand-in for the UI widget library's (NGUI 2.x) text input: the text lives in its label; typed
// characters (the engine's "OnInput" message) pass through the validator and are added, a
// backspace removes the last one.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate char Validator(string currentText, char nextChar);

	public UILabel label;

	public UIInput.Validator validator;

	private string mText = string.Empty;

	private bool mSelected;

	public string text
	{
		get
		{
			if (this.label == null)
			{
				this.label = base.GetComponentInChildren<UILabel>();
			}
			return (this.label != null) ? this.label.text : this.mText;
		}
		set
		{
			this.mText = (value == null) ? string.Empty : value;
			if (this.label == null)
			{
				this.label = base.GetComponentInChildren<UILabel>();
			}
			if (this.label != null)
			{
				this.label.text = this.mText;
			}
		}
	}

	public bool selected
	{
		get
		{
			return this.mSelected;
		}
		set
		{
			this.mSelected = value;
		}
	}

	private void OnSelect(bool isSelected)
	{
		this.mSelected = isSelected;
	}

	private void OnInput(string input)
	{
		if (!base.enabled)
		{
			return;
		}
		string s = this.text;
		foreach (char c in input)
		{
			if (c == '\b')
			{
				if (s.Length > 0)
				{
					s = s.Substring(0, s.Length - 1);
				}
				continue;
			}
			if (c == '\r' || c == '\n')
			{
				continue;
			}
			char ch = (this.validator != null) ? this.validator(s, c) : c;
			if (ch != '\0')
			{
				s += ch;
			}
		}
		this.text = s;
	}
}
