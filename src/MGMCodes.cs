/*
 * XML-mapped promo code data: a list of codes plus an enabled flag, each code holding its id and
 * its sc, rp and hc amounts.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class MGMCodes
{
	public List<MGMCode> codes;

	[XmlAttribute]
    public bool enabled { get; set; }
}

public class MGMCode
{
	[XmlAttribute]
    public string id { get; set; }

    [XmlAttribute]
    public int sc { get; set; }
	
    [XmlAttribute]
    public int rp { get; set; }

    [XmlAttribute]
    public int hc { get; set; }
}
