using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// Parses an XML text asset into an XmlDocument. IsOkay is false when the asset is missing or the
/// text is not well-formed XML; GetDoc then returns an empty document.
/// </summary>
public class HdXmlReader
{
	private XmlDocument mDoc;
	private bool mIsOkay;

	/// <summary>
	/// Loads the asset synchronously through the BundleManager.
	/// </summary>
	public HdXmlReader(string filePath)
		: this(BundleManager.Instance.LoadAsset(filePath, null, BundleJob.AssetType.Config) as TextAsset, filePath)
	{
	}

	public HdXmlReader(TextAsset data, string filePath)
	{
		mDoc = new XmlDocument();
		if (data == null)
		{
			DebugLog.Print(DebugLog.Type.Io, string.Format("No XML data for {0}.", filePath));
			return;
		}
		try
		{
			mDoc.LoadXml(data.text.TrimStart('\uFEFF'));
			mIsOkay = true;
		}
		catch (XmlException e)
		{
			Debug.LogError(string.Format("Error in XML file {0}: {1}", filePath, e.Message));
		}
	}

	public bool IsOkay
	{
		get
		{
			return mIsOkay;
		}
	}

	public XmlDocument GetDoc()
	{
		return mDoc;
	}
}
