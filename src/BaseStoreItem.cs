/*
 * Abstract store item that adds an image read from an XML attribute.
 */
using System.Xml;
using System.Xml.Serialization;

public abstract class BaseStoreItem : StoreConfigItem
{
	[XmlAttribute("image")]
	public string image;

	protected BaseStoreItem()
	{
	}	
}
