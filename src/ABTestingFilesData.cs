/*
 * Loads an XML map from group names to lists of file names, then decides which folder a file
 * should be loaded from. The constructor turns each child of the ab_testing element into a list
 * keyed by that child's element name. GetFolderName reads those lists.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class ABTestingFilesData
{
	public ABTestingFilesData(XmlDocument doc)
	{
		this.mABFileListDict = new Dictionary<string, List<string>>();
		this.ParseObjects(doc["ab_testing"]);
	}

	/// <summary>
	/// Files not listed under A resolve to Core. A listed file resolves to abTestingFolder only if
	/// that group also lists it, otherwise to A. This throws KeyNotFoundException if the XML had no
	/// A group.
	/// </summary>
	public string GetFolderName(string abTestingFolder, string fileName)
	{
		if (this.mABFileListDict["A"].Contains(fileName))
		{
			if (this.mABFileListDict.ContainsKey(abTestingFolder) && this.mABFileListDict[abTestingFolder].Contains(fileName))
			{
				return abTestingFolder;
			}
			return "A";
		}
		return "Core";
	}

	private void ParseObjects(XmlNode node)
	{
		for (XmlNode xmlNode = node.FirstChild; xmlNode != null; xmlNode = xmlNode.NextSibling)
		{
			List<string> list = new List<string>();
			this.PopulateList(xmlNode, ref list);
			// A repeated group name makes Dictionary.Add throw ArgumentException.
			this.mABFileListDict.Add(xmlNode.Name, list);
		}
	}

	private void PopulateList(XmlNode filesNode, ref List<string> fileList)
	{
		for (XmlNode xmlNode = filesNode.FirstChild; xmlNode != null; xmlNode = xmlNode.NextSibling)
		{
			HdDebug.Assert(!fileList.Contains(xmlNode.InnerXml), "already contains file name  " + xmlNode.InnerXml);
			fileList.Add(xmlNode.InnerXml);
		}
	}

	private Dictionary<string, List<string>> mABFileListDict;
}
