using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// Key/value settings read from an XML file whose root element holds one child element per key,
/// e.g. &lt;settings&gt;&lt;fury_per_pve&gt;10&lt;/fury_per_pve&gt;&lt;/settings&gt;. The getters
/// return null for a key the file does not hold; otherwise a handle that is shared per key and
/// takes the new value when the file is loaded again.
/// </summary>
public class HdSettings
{
	/// <summary>
	/// Raw trimmed text per key. It is never cleared, so a reload overwrites the keys it holds and
	/// keeps all others.
	/// </summary>
	private Dictionary<string, string> mValues = new Dictionary<string, string>();
	private Dictionary<string, HdSettingsBool> mBools = new Dictionary<string, HdSettingsBool>();
	private Dictionary<string, HdSettingsInt> mInts = new Dictionary<string, HdSettingsInt>();
	private Dictionary<string, HdSettingsFloat> mFloats = new Dictionary<string, HdSettingsFloat>();
	private Dictionary<string, HdSettingsString> mStrings = new Dictionary<string, HdSettingsString>();

	/// <summary>
	/// Synchronous load of a settings file from Resources; a missing file leaves the settings
	/// empty.
	/// </summary>
	public void Load(string path)
	{
		TextAsset data = Resources.Load(HdUtils.GetFilePathWithoutExtension(path), typeof(TextAsset)) as TextAsset;
		if (data == null)
		{
			DebugLog.Print(DebugLog.Type.Io, string.Format("Settings file {0} not found.", path));
			return;
		}
		OnDataLoaded(data, path);
	}

	public void OnDataLoaded(object data, string filePath)
	{
		HdXmlReader reader = new HdXmlReader(data as TextAsset, filePath);
		if (!reader.IsOkay)
		{
			// An unreadable file leaves earlier values and handed-out handles unchanged.
			return;
		}
		XmlElement root = reader.GetDoc().DocumentElement;
		for (XmlNode node = root.FirstChild; node != null; node = node.NextSibling)
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				// If an element name repeats, the last one wins.
				mValues[node.Name] = node.InnerText.Trim();
			}
		}
		// Runs after mValues is filled so every handle already handed out takes the new text. A
		// handle exists only for a key once present in mValues, and keys are never removed, so
		// these lookups always find it.
		foreach (KeyValuePair<string, HdSettingsBool> pair in mBools)
		{
			pair.Value.Value = ParseBool(mValues[pair.Key]);
		}
		foreach (KeyValuePair<string, HdSettingsInt> pair in mInts)
		{
			pair.Value.Value = ParseInt(mValues[pair.Key]);
		}
		foreach (KeyValuePair<string, HdSettingsFloat> pair in mFloats)
		{
			pair.Value.Value = ParseFloat(mValues[pair.Key]);
		}
		foreach (KeyValuePair<string, HdSettingsString> pair in mStrings)
		{
			pair.Value.Value = mValues[pair.Key];
		}
	}

	public HdSettingsBool GetBool(string key)
	{
		HdSettingsBool setting;
		// One handle per key; later calls return that same object. If the key was never loaded,
		// the result is null.
		if (!mBools.TryGetValue(key, out setting) && mValues.ContainsKey(key))
		{
			setting = new HdSettingsBool();
			setting.Value = ParseBool(mValues[key]);
			mBools.Add(key, setting);
		}
		return setting;
	}

	public HdSettingsInt GetInt(string key)
	{
		HdSettingsInt setting;
		if (!mInts.TryGetValue(key, out setting) && mValues.ContainsKey(key))
		{
			setting = new HdSettingsInt();
			setting.Value = ParseInt(mValues[key]);
			mInts.Add(key, setting);
		}
		return setting;
	}

	public HdSettingsFloat GetFloat(string key)
	{
		HdSettingsFloat setting;
		if (!mFloats.TryGetValue(key, out setting) && mValues.ContainsKey(key))
		{
			setting = new HdSettingsFloat();
			setting.Value = ParseFloat(mValues[key]);
			mFloats.Add(key, setting);
		}
		return setting;
	}

	public HdSettingsString GetString(string key)
	{
		HdSettingsString setting;
		if (!mStrings.TryGetValue(key, out setting) && mValues.ContainsKey(key))
		{
			setting = new HdSettingsString();
			setting.Value = mValues[key];
			mStrings.Add(key, setting);
		}
		return setting;
	}

	/// <summary>
	/// Case-insensitive "true" or "1" only; any other text, including empty, gives false.
	/// </summary>
	private static bool ParseBool(string text)
	{
		string lower = text.ToLower();
		return lower == "true" || lower == "1";
	}

	/// <summary>
	/// Invariant culture, so parsing does not depend on the device locale. Unparsable or
	/// overflowing text gives 0, because TryParse sets the out value to 0 on failure.
	/// </summary>
	private static int ParseInt(string text)
	{
		int value;
		int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		return value;
	}

	/// <summary>
	/// Invariant culture, so "1.5" reads as 1.5 on every locale; unparsable text gives 0.
	/// </summary>
	private static float ParseFloat(string text)
	{
		float value;
		float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		return value;
	}
}

public class HdSettingsBool
{
	public bool Value { get; internal set; }

	public static explicit operator bool(HdSettingsBool setting)
	{
		return setting.Value;
	}
}

public class HdSettingsInt
{
	public int Value { get; internal set; }
}

public class HdSettingsFloat
{
	public float Value { get; internal set; }
}

public class HdSettingsString
{
	public string Value { get; internal set; }
}
