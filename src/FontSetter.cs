using UnityEngine;

/// <summary>
/// Points the UI at the font assets currently loaded.
/// </summary>
public static class FontSetter
{
	/// <summary>
	/// Reloads NUI's three fonts, so that labels use the fonts of newly loaded content.
	/// </summary>
	public static void ResetCurrentFont()
	{
		NUI nui = Main.Instance.Nui;
		nui.proxyFont = (Resources.Load("Fonts/proxy") as GameObject).GetComponent<UIFont>();
		nui.proxyWideFont = (Resources.Load("Fonts/proxyWide") as GameObject).GetComponent<UIFont>();
		nui.proxyDistortionFont = (Resources.Load("Fonts/proxyDistortion") as GameObject).GetComponent<UIFont>();
	}
}
