using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// XML-serialized list of promo codes and how much of each currency a code grants.
/// </summary>
public class MGMCodes
{
	public List<MGMCode> codes;

	[XmlAttribute]
    public bool enabled { get; private set; }
}

public class MGMCode
{
	[XmlAttribute]
    public string id { get; private set; }

    [XmlAttribute]
    public int sc { get; private set; }
	
    [XmlAttribute]
    public int rp { get; private set; }

    [XmlAttribute]
    public int hc { get; private set; }
}
