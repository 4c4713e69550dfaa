// Stand-in for the game engine's immediate-mode GUI (4.x scripting API): styles and skins hold their
// values; nothing is drawn and no button is ever pressed. A label's text is kept for the host
// (EngineHost.GuiText).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public class GUIStyle
	{
		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			alignment = other.alignment;
			fontSize = other.fontSize;
		}

		public string name { get; set; } = "";

		public TextAnchor alignment { get; set; }

		public int fontSize { get; set; }
	}

	public sealed class GUISkin : Object
	{
		private readonly Dictionary<string, GUIStyle> m_Styles = new Dictionary<string, GUIStyle>();

		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle style;
			if (!m_Styles.TryGetValue(styleName, out style))
			{
				style = new GUIStyle();
				style.name = styleName;
				m_Styles[styleName] = style;
			}
			return style;
		}
	}

	public static class GUI
	{
		public static GUISkin skin { get; set; } = new GUISkin();

		public static Color color { get; set; } = Color.white;

		public static void Box(Rect position, string text)
		{
		}

		public static void Label(Rect position, string text)
		{
			EngineHost.GuiText.Add(text);
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			EngineHost.GuiText.Add(text);
		}
	}

	public sealed class GUILayoutOption
	{
	}

	public static class GUILayout
	{
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }

		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
	}
}
