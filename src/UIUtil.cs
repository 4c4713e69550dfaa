using System.Globalization;
using UnityEngine;

/// <summary>
/// Static helpers for the widgets. Widget sizes are their transform scales (a label's scale is its
/// font size), screen sizes are in UI units, and currency amounts are written with the font's
/// currency symbols in NGUI colour codes.
/// </summary>
public static class UIUtil
{
	public static readonly Color HcColor = new Color(1f, 0.8f, 0f, 1f);

	public static readonly Color ScColor = new Color(118f / 255f, 236f / 255f, 139f / 255f, 1f);

	public static readonly Color RpColor = new Color(174f / 255f, 88f / 255f, 1f, 1f);

	/// <summary>
	/// The glyphs that the UI font draws as the hard currency, soft currency, research points,
	/// firepower and suit icons.
	/// </summary>
	public const string HcSymbol = "\ue001";

	public const string ScSymbol = "\ue002";

	public const string RpSymbol = "\ue003";

	public const string FpSymbol = "\ue004";

	public const string SuitSymbol = "\ue005";

	public static void SetActive(this Component component, bool active)
	{
		if (component != null)
		{
			SetActive(component.gameObject, active);
		}
	}

	public static void SetActive(GameObject gameObject, bool active)
	{
		if (gameObject != null && gameObject.activeSelf != active)
		{
			gameObject.SetActive(active);
		}
	}

	public static bool IsActive(Component component)
	{
		return component != null && component.gameObject.activeSelf;
	}

	/// <summary>
	/// The NGUI colour code of c, e.g. "[FF8000]"; alpha is left out.
	/// </summary>
	public static string ToNGUIString(Color c)
	{
		return string.Format("[{0:X2}{1:X2}{2:X2}]", ToByte(c.r), ToByte(c.g), ToByte(c.b));
	}

	public static void SetTexture(UITexture texture, Texture image)
	{
		if (texture != null)
		{
			texture.mainTexture = image;
		}
	}

	/// <summary>
	/// Loads the image from the resources at path.
	/// </summary>
	public static void SetTexture(UITexture texture, string path)
	{
		SetTexture(texture, Resources.Load(path) as Texture);
	}

	/// <summary>
	/// Returns false, and leaves the texture as it was, when there is no icon for the ammo type.
	/// </summary>
	public static bool SetAmmoTexture(UITexture texture, WeaponData.AmmoType ammoType)
	{
		Texture image = Resources.Load("AmmoIcons/" + ammoType) as Texture;
		if (texture == null || image == null)
		{
			return false;
		}
		texture.mainTexture = image;
		return true;
	}

	public static Color GetAmmoColor(WeaponData.AmmoType ammoType)
	{
		return Main.Instance.Nui.colors.GetAmmoColor(ammoType);
	}

	public static string GetAmmoName(WeaponData.AmmoType ammoType)
	{
		return Singleton<HdLocalizationManager>.Instance.Localize("ammo_" + ammoType);
	}

	public static void SetupTierIcon(UISprite icon, int tier)
	{
		if (icon != null && tier >= 0)
		{
			icon.spriteName = "tier" + tier;
		}
	}

	public static void SetMaterial(UIWidget widget, Material material)
	{
		widget.material = material;
	}

	public static float GetWidth(UIWidget widget)
	{
		return widget.cachedTransform.localScale.x;
	}

	public static float GetHeight(UIWidget widget)
	{
		return widget.cachedTransform.localScale.y;
	}

	public static void SetWidth(this UIWidget widget, float width)
	{
		Vector3 scale = widget.cachedTransform.localScale;
		scale.x = width;
		widget.cachedTransform.localScale = scale;
	}

	public static void SetHeight(UIWidget widget, float height)
	{
		Vector3 scale = widget.cachedTransform.localScale;
		scale.y = height;
		widget.cachedTransform.localScale = scale;
	}

	public static void SetSize(this UIWidget widget, float width, float height)
	{
		Vector3 scale = widget.cachedTransform.localScale;
		scale.x = width;
		scale.y = height;
		widget.cachedTransform.localScale = scale;
	}

	public static void SetFontSize(UILabel label, float size)
	{
		SetSize(label, size, size);
	}

	/// <summary>
	/// The size of the label's printed text in UI units, wrapping included.
	/// </summary>
	public static Vector2 GetTextSize(UILabel label)
	{
		if (label.font == null)
		{
			return Vector2.zero;
		}
		Vector2 size = label.font.CalculatePrintedSize(label.processedText, true, UIFont.SymbolStyle.None);
		Vector3 scale = label.cachedTransform.localScale;
		return new Vector2(size.x * scale.x, size.y * scale.y);
	}

	/// <summary>
	/// Sizes the sprite to its atlas size times scale.
	/// </summary>
	public static void ResizeToSpriteSize(UISprite sprite, float scale = 1f)
	{
		sprite.MakePixelPerfect();
		Vector3 size = sprite.cachedTransform.localScale;
		SetSize(sprite, size.x * scale, size.y * scale);
	}

	/// <summary>
	/// One pixel narrower, so that the neighbouring sprite's pixels do not bleed into the edge.
	/// </summary>
	public static void FixSpriteBleedingByMakingWidthSmallerOnOnePixel(UISprite sprite)
	{
		SetWidth(sprite, GetWidth(sprite) - 1f);
	}

	/// <summary>
	/// Shows the centred part of the texture, width and height as fractions, and shrinks the
	/// widget by the same fractions. Example: 365x365 cropped to (1, 0.7) is 365x255.5.
	/// </summary>
	public static void SetCrop(UITexture texture, float width, float height)
	{
		texture.uvRect = new Rect((1f - width) / 2f, (1f - height) / 2f, width, height);
		SetSize(texture, GetWidth(texture) * width, GetHeight(texture) * height);
	}

	/// <summary>
	/// Switches the texture to the outlined shader with the given colour and width, or back to the
	/// plain coloured shader.
	/// </summary>
	public static void SetGlowOutline(UITexture texture, bool glow, Color color, float width)
	{
		NUIEffectsManager effectsManager = Main.Instance.Nui.effectsManager;
		texture.shader = glow ? effectsManager.outlinedShader : effectsManager.coloredShader;
		if (glow && texture.material != null)
		{
			texture.material.SetColor("_OutlineColor", color);
			texture.material.SetFloat("_OutlineWidth", width);
		}
	}

	/// <summary>
	/// UI units per screen pixel: the UI root is pixel perfect, one unit to a pixel.
	/// </summary>
	public static float PixelsToLocal()
	{
		return 1f;
	}

	public static float ScreenWidth()
	{
		return Screen.width * PixelsToLocal();
	}

	public static float ScreenHeight()
	{
		return Screen.height * PixelsToLocal();
	}

	public static float ScreenAspect()
	{
		return (float)Screen.width / (float)Screen.height;
	}

	/// <summary>
	/// The amount with thousands separators, e.g. 12500 gives "12,500", the same for every
	/// currency.
	/// </summary>
	public static string FormatValueForCurrency(int value, string currency)
	{
		return value.ToString("#,0", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The currency's symbol in its colour, the colour closed after it; empty for anything that
	/// is not hard ("hard", "hc"), soft ("soft", "sc") or research points ("rp").
	/// </summary>
	public static string FormatCurrencyIconFromFont(string currency)
	{
		string symbol = GetCurrencySymbol(currency);
		if (symbol == null)
		{
			return string.Empty;
		}
		return ToNGUIString(GetCurrencyColor(currency)) + symbol + "[-]";
	}

	/// <summary>
	/// The amount in the currency's colour, after its symbol when withSymbol; the colour is left
	/// open for the text that follows. An unknown currency gives the bare amount.
	/// </summary>
	public static string FormatCurrencyString(int amount, string currency, bool withSymbol = true)
	{
		string symbol = GetCurrencySymbol(currency);
		if (symbol == null)
		{
			return FormatValueForCurrency(amount, currency);
		}
		return ToNGUIString(GetCurrencyColor(currency)) + (withSymbol ? symbol : string.Empty) + FormatValueForCurrency(amount, currency);
	}

	public static string FormatHcCurrencyString(int amount, bool withSymbol)
	{
		return FormatCurrencyString(amount, "hard", withSymbol);
	}

	public static string FormatScCurrencyString(int amount, bool withSymbol)
	{
		return FormatCurrencyString(amount, "soft", withSymbol);
	}

	public static string FormatRpCurrencyString(int amount, bool withSymbol)
	{
		return FormatCurrencyString(amount, "rp", withSymbol);
	}

	private static int ToByte(float value)
	{
		return Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);
	}

	private static string GetCurrencySymbol(string currency)
	{
		switch (currency)
		{
		case "hard":
		case "hc":
			return HcSymbol;
		case "soft":
		case "sc":
			return ScSymbol;
		case "rp":
			return RpSymbol;
		default:
			return null;
		}
	}

	private static Color GetCurrencyColor(string currency)
	{
		switch (currency)
		{
		case "hard":
		case "hc":
			return HcColor;
		case "soft":
		case "sc":
			return ScColor;
		default:
			return RpColor;
		}
	}
}
