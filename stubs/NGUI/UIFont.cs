// Stand-in for the UI widget library's (NGUI 2.x) bitmap font: no glyphs; text is measured with a
// plain per-character rule, every character half a line high wide and each line one unit high.
using System.Text;
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle
	{
		None,
		Uncolored,
		Colored
	}

	/// <summary>
	/// Width of one character in units of the font's size.
	/// </summary>
	private const float CharWidth = 0.5f;

	[SerializeField]
	private Material mMat;

	[SerializeField]
	private int mSize = 16;

	public Material material
	{
		get
		{
			return this.mMat;
		}
		set
		{
			this.mMat = value;
		}
	}

	public int size
	{
		get
		{
			return this.mSize;
		}
		set
		{
			this.mSize = value;
		}
	}

	/// <summary>
	/// Size of the printed text in units of the font's size: x the widest line, y the number of lines.
	/// </summary>
	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
	{
		return UIFont.Measure(text, encoding);
	}

	internal static Vector2 Measure(string text, bool encoding)
	{
		if (string.IsNullOrEmpty(text))
		{
			return Vector2.zero;
		}
		string[] lines = text.Split('\n');
		int widest = 0;
		foreach (string line in lines)
		{
			int n = (encoding ? UIFont.StripCodes(line) : line).Length;
			if (n > widest)
			{
				widest = n;
			}
		}
		return new Vector2((float)widest * UIFont.CharWidth, (float)lines.Length);
	}

	/// <summary>
	/// Removes the inline colour codes ([rrggbb] and [-]) that the labels read.
	/// </summary>
	internal static string StripCodes(string text)
	{
		StringBuilder sb = new StringBuilder(text.Length);
		int i = 0;
		while (i < text.Length)
		{
			if (text[i] == '[')
			{
				if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']')
				{
					i += 3;
					continue;
				}
				if (i + 7 < text.Length && text[i + 7] == ']' && UIFont.IsHex(text, i + 1, 6))
				{
					i += 8;
					continue;
				}
			}
			sb.Append(text[i]);
			i++;
		}
		return sb.ToString();
	}

	private static bool IsHex(string text, int start, int count)
	{
		for (int i = start; i < start + count; i++)
		{
			if (!System.Uri.IsHexDigit(text[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Breaks each line at spaces so that none is wider than maxWidth (in units of the font's size).
	/// A word longer than a line stays whole on its own line.
	/// </summary>
	internal static string WrapText(string text, float maxWidth)
	{
		int maxChars = Mathf.Max(1, Mathf.FloorToInt(maxWidth / UIFont.CharWidth));
		StringBuilder sb = new StringBuilder(text.Length);
		string[] lines = text.Split('\n');
		for (int l = 0; l < lines.Length; l++)
		{
			if (l > 0)
			{
				sb.Append('\n');
			}
			int lineLength = 0;
			string[] words = lines[l].Split(' ');
			for (int w = 0; w < words.Length; w++)
			{
				int n = UIFont.StripCodes(words[w]).Length;
				if (w > 0)
				{
					if (lineLength + 1 + n > maxChars)
					{
						sb.Append('\n');
						lineLength = 0;
					}
					else
					{
						sb.Append(' ');
						lineLength++;
					}
				}
				sb.Append(words[w]);
				lineLength += n;
			}
		}
		return sb.ToString();
	}
}
