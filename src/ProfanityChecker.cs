using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Checks player names against the profane words of ProfaneNames.xml (&lt;profane_names&gt; with
/// one &lt;name&gt; element per word), loaded through the BundleManager like the other configs.
/// Words are matched without regard to case, anywhere inside a name.
/// </summary>
public class ProfanityChecker : Singleton<ProfanityChecker>
{
	public enum NameValidationResult
	{
		allowed,
		disallowed
	}

	private List<string> mProfaneNames = new List<string>();

	public void LoadProfaneNames()
	{
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("ProfaneNames.xml"), OnDataLoaded, BundleJob.AssetType.Config);
	}

	private void OnDataLoaded(Object data, string filePath)
	{
		HdXmlReader reader = new HdXmlReader(data as TextAsset, filePath);
		if (!reader.IsOkay)
		{
			return;
		}
		mProfaneNames.Clear();
		foreach (XmlNode node in reader.GetDoc().GetElementsByTagName("name"))
		{
			string word = node.InnerText.Trim().ToLower();
			if (word.Length > 0)
			{
				mProfaneNames.Add(word);
			}
		}
	}

	public NameValidationResult IsNameValid(string name)
	{
		string lowerName = name.ToLower();
		foreach (string word in mProfaneNames)
		{
			if (lowerName.Contains(word))
			{
				return NameValidationResult.disallowed;
			}
		}
		return NameValidationResult.allowed;
	}

	/// <summary>
	/// The name with each profane word in it replaced by asterisks of the same length.
	/// </summary>
	public string ValidateAndCorrectName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return name;
		}
		char[] chars = name.ToCharArray();
		string lowerName = name.ToLower();
		foreach (string word in mProfaneNames)
		{
			for (int index = lowerName.IndexOf(word); index >= 0; index = lowerName.IndexOf(word, index + 1))
			{
				for (int i = 0; i < word.Length; i++)
				{
					chars[index + i] = '*';
				}
			}
		}
		return new string(chars);
	}
}
