/*
 * XML-mapped holder for one locale name read from a name attribute.
 */
using System.Xml.Serialization;
using UnityEngine;

public class Locale
{
	private string _localeName;

	[XmlAttribute("name")]
	public string locale
	{
		get
		{
			return _localeName;
		}
		set
		{
			_localeName = value;
		}
	}
}
