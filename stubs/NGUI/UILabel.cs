// Stand-in for the UI widget library's (NGUI 2.x) text label: keeps the text and its settings and
// wraps it to the line width with the font's plain per-character measure; nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline
	}

	[SerializeField]
	private UIFont mFont;

	[SerializeField]
	private string mText = string.Empty;

	[SerializeField]
	private int mLineWidth;

	[SerializeField]
	private bool mMultiline = true;

	[SerializeField]
	private bool mShrinkToFit;

	[SerializeField]
	private UILabel.Effect mEffectStyle;

	[SerializeField]
	private Color mEffectColor = Color.black;

	[SerializeField]
	private Vector2 mEffectDistance = Vector2.one;

	public UIFont font
	{
		get
		{
			return this.mFont;
		}
		set
		{
			this.mFont = value;
		}
	}

	public string text
	{
		get
		{
			return this.mText;
		}
		set
		{
			this.mText = (value == null) ? string.Empty : value;
		}
	}

	public int lineWidth
	{
		get
		{
			return this.mLineWidth;
		}
		set
		{
			this.mLineWidth = value;
		}
	}

	public bool multiLine
	{
		get
		{
			return this.mMultiline;
		}
		set
		{
			this.mMultiline = value;
		}
	}

	public bool shrinkToFit
	{
		get
		{
			return this.mShrinkToFit;
		}
		set
		{
			this.mShrinkToFit = value;
		}
	}

	public UILabel.Effect effectStyle
	{
		get
		{
			return this.mEffectStyle;
		}
		set
		{
			this.mEffectStyle = value;
		}
	}

	public Color effectColor
	{
		get
		{
			return this.mEffectColor;
		}
		set
		{
			this.mEffectColor = value;
		}
	}

	public Vector2 effectDistance
	{
		get
		{
			return this.mEffectDistance;
		}
		set
		{
			this.mEffectDistance = value;
		}
	}

	public override Material material
	{
		get
		{
			if (base.material != null)
			{
				return base.material;
			}
			return (this.mFont == null) ? null : this.mFont.material;
		}
		set
		{
			base.material = value;
		}
	}

	/// <summary>
	/// The text as it is laid out: broken at spaces into lines no wider than lineWidth (in pixels,
	/// the label's scale being its font size). A single-line label keeps its first line.
	/// </summary>
	public string processedText
	{
		get
		{
			string s = this.mText.Replace("\\n", "\n");
			if (!this.mMultiline)
			{
				int nl = s.IndexOf('\n');
				return (nl < 0) ? s : s.Substring(0, nl);
			}
			float size = Mathf.Max(1f, this.cachedTransform.localScale.y);
			if (this.mLineWidth <= 0)
			{
				return s;
			}
			return UIFont.WrapText(s, (float)this.mLineWidth / size);
		}
	}

	internal override Vector2 relativeSize
	{
		get
		{
			Vector2 size = UIFont.Measure(this.processedText, true);
			return new Vector2(Mathf.Max(size.x, 0.5f), Mathf.Max(size.y, 1f));
		}
	}

	public override void MakePixelPerfect()
	{
		Transform t = this.cachedTransform;
		float size = (this.mFont == null) ? t.localScale.y : (float)this.mFont.size;
		t.localScale = new Vector3(size, size, 1f);
		base.MakePixelPerfect();
	}
}
