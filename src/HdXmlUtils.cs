/*
 * Reads typed values from the child elements of an XmlNode and writes values back as new child
 * elements. Each getter scans only the node's direct children, takes the first one whose name
 * equals the key, and falls back to the caller's default when no child matches or the text does
 * not parse. Ranges, arrays, vectors and colours are stored as comma-separated text, and the
 * vector writers emit the same layout the vector readers split apart. IsValidXmlData checks that a
 * byte buffer loads as a document, and ToString renders a node as indented text.
 */
using UnityEngine;
using System.Xml;
using System;
using System.Globalization;

public static class HdXmlUtils
{
    /// <summary>
    /// Only direct children are searched, not deeper descendants. The name match is exact and
    /// case-sensitive, and null means no child had that name.
    /// </summary>
    public static XmlNode GetChild(XmlNode parent, string key)
    {
        XmlNode child = parent.FirstChild;

        while (child != null)
        {
            if (child.Name == key)
            {
                return child;
            }
            child = child.NextSibling;
        }

        return null;
    }

    /// <summary>
    /// Returns the first matching child's inner text. An empty element gives an empty string, not
    /// the default.
    /// </summary>
    public static string GetString(XmlNode node, string key, string defaultValue = null)
    {
        XmlNode child = node.FirstChild;

        while (child != null)
        {
            if (child.Name == key)
            {
                // InnerText is returned, so entity text inside the element comes back decoded.
                return child.InnerText;
            }
            child = child.NextSibling;
        }

        return defaultValue;
    }

    /// <summary>
    /// A missing element and an empty one both give defaultValue. Otherwise the text splits on
    /// every comma with no trimming, so "a, b" yields "a" and " b", and "a,,b" keeps an empty
    /// middle entry.
    /// </summary>
    public static string[] GetStringArray(XmlNode node, string key, string[] defaultValue)
    {
        string value = GetString(node, key, null);

        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }

        return value.Split(',');
    }

    /// <summary>
    /// Parses InnerXml, the raw content of the child, so an element holding nested markup fails to
    /// parse. A missing child and rejected text both give defaultValue, with nothing logged.
    /// </summary>
    public static int GetInt(XmlNode node, string key, int defaultValue)
    {
        XmlNode child = node.FirstChild;

        while (child != null)
        {
            if (child.Name == key)
            {
                string value = child.InnerXml;
                int result = 0;

                if (int.TryParse(value, out result) == false)
                {
                    return defaultValue;
                }

                return result;
            }
            child = child.NextSibling;
        }

        return defaultValue;
    }

    /// <summary>
    /// Uses the same lookup as GetInt, but a parse failure also logs through Debug.LogError before
    /// returning defaultValue. A negative number such as "-1" fails uint.TryParse and takes that
    /// path.
    /// </summary>
    public static uint GetUint(XmlNode node, string key, uint defaultValue)
    {
        XmlNode child = node.FirstChild;

        while (child != null)
        {
            if (child.Name == key)
            {
                string value = child.InnerXml; 
                uint result = 0;

                if (uint.TryParse(value, out result) == false)
                {
                    Debug.LogError("str not a uint " + value);
                    return defaultValue;
                }

                return result;
            }
            child = child.NextSibling;
        }

        return defaultValue;
    }

    /// <summary>
    /// This is the 64-bit version of GetUint. Unparseable text is logged and replaced by
    /// defaultValue, while a missing child returns defaultValue silently.
    /// </summary>
    public static long GetLong(XmlNode node, string key, long defaultValue)
    {
        XmlNode child = node.FirstChild;

        while (child != null)
        {
            if (child.Name == key)
            {
                string value = child.InnerXml;
                long result = 0;

                if (long.TryParse(value, out result) == false)
                {
                    Debug.LogError("str not a long " + value);
                    return defaultValue;
                }

                return result;
            }
            child = child.NextSibling;
        }

        return defaultValue;
    }

    /// <summary>
    /// AllowThousands lets "1,234.5" read as 1234.5. A missing child or rejected text gives
    /// defaultValue without logging.
    /// </summary>
    public static float GetFloat(XmlNode node, string key, float defaultValue)
    {
        XmlNode child = node.FirstChild;

        while (child != null)
        {
            if (child.Name == key)
            {
                string value = child.InnerXml;
                float result = 0;

                // TryParse uses the invariant culture, so "1.5" reads the same on every device.
                if (float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result) == false)
                {
                    return defaultValue;
                }

                return result;
            }
            child = child.NextSibling;
        }

        return defaultValue;
    }

    /// <summary>
    /// bool.TryParse accepts "true" or "false" in any letter case, with surrounding whitespace.
    /// Anything else, such as "1", gives defaultValue.
    /// </summary>
    public static bool GetBool(XmlNode node, string key, bool defaultValue = false)
    {
        XmlNode child = node.FirstChild;

        while (child != null)
        {
            if (child.Name == key)
            {
                string value = child.InnerXml;
                bool result = false;

                if (bool.TryParse(value, out result) == false)
                {
                    return defaultValue;
                }

                return result;
            }
            child = child.NextSibling;
        }

        return defaultValue;
    }

    /// <summary>
    /// Wraps GetIntRange and converts both ints to uint. The outputs are written on both paths, so
    /// callers receive whatever GetIntRange left in them even when false is returned.
    /// </summary>
    public static bool GetUintRange(XmlNode node, string key, out uint min, out uint max)
    {
        int minInt = 0;
        int maxInt = 0;
        
        if (HdXmlUtils.GetIntRange(node, key, out minInt, out maxInt))
        {
            min = (uint)minInt;
            max = (uint)maxInt;
            return true;
        }
        else
        {
            min = (uint)minInt;
            max = (uint)maxInt;
            return false;
        }
    }

    /// <summary>
    /// One value gives min equal to max, so "5" gives 5 and 5. Two comma-separated values give min
    /// and max in that order, so "2, 8" gives 2 and 8, since int.TryParse allows surrounding
    /// whitespace. A missing element, three or more parts, or a part that fails to parse returns
    /// false. An empty element splits into a single empty part and fails at the parse.
    /// </summary>
    public static bool GetIntRange(XmlNode node, string key, out int min, out int max)
    {
        string value = GetString(node, key, null);

        if (value == null)
        {
            min = max = 0;
            return false;
        }

        string[] parts = value.Split(',');
        int n = parts.Length;
        switch (n)
        {
            case 1:
                // Value is the same for the range.
                if (int.TryParse(parts[0], out min) == false)
                {
                    max = 0;
                    return false;
                }
                max = min;
                break;

            case 2:
                // The attribute is a range. 
                if (int.TryParse(parts[0], out min) == false)
                {
                    max = 0;
                    return false;
                }

                // When the second part fails, min keeps its parsed value and TryParse leaves max
                // at 0, so the outputs are only partly filled on this false return.
                if (int.TryParse(parts[1], out max) == false)
                {
                    return false;
                }
                break;
            default:
                min = max = 0;
                return false;
        }

        return true;

    }

    /// <summary>
    /// Follows the same one-or-two-part rules as GetIntRange, but uses float.TryParse with no
    /// culture argument, so the current culture's number format applies.
    /// </summary>
    public static bool GetFloatRange(XmlNode node, string key, out float min, out float max)
    {
        string value = GetString(node, key, null);

        if (value == null)
        {
            min = max = 0;
            return false;
        }

        string[] parts = value.Split(',');
        int n = parts.Length;
        switch (n)
        {
            case 1:
                // Value is the same for the range.
                if (float.TryParse(parts[0], out min) == false)
                {
                    max = 0;
                    return false;
                }
                max = min;
                break;

            case 2:
                // The attribute is a range. 
                if (float.TryParse(parts[0], out min) == false)
                {
                    max = 0;
                    return false;
                }

                if (float.TryParse(parts[1], out max) == false)
                {
                    return false;
                }
                break;
            default:
                min = max = 0;
                return false;
        }

        return true;
    }

    /// <summary>
    /// Scans node.Attributes in order by exact name and returns the first match, or null.
    /// </summary>
    public static XmlAttribute GetAttributeFromNode(XmlNode node, string attributeName)
    {
        XmlAttributeCollection attributes = node.Attributes;
        foreach (XmlAttribute attribute in attributes)
        {
            if (attribute.Name == attributeName)
            {
                return attribute;
            }
        }
        return null;
    }

    /// <summary>
    /// Expects exactly two comma-separated floats, such as "1.5, 2". The space that AddItem writes
    /// after each comma is accepted because NumberStyles.Float allows leading whitespace. A missing
    /// element quietly returns defValue. A wrong part count or an unparseable part raises an
    /// HdDebug assertion and returns defValue. Because the text is split on commas first,
    /// AllowThousands never sees a group separator inside a component.
    /// </summary>
    public static Vector2 GetVector2(XmlNode node, string key, Vector2 defValue)
    {
        string value = GetString(node, key, null);

        if (value == null)
        {
            return defValue;
        }

        string[] parts = value.Split(',');
        int numParts = parts.Length;

        HdDebug.Assert(numParts == 2, string.Format("Expected 2 values for a vector2 but got {0}.", numParts));

        if (numParts != 2)
        {
            return defValue;
        }
        
        float[] vals = new float[2];

        for (int i = 0; i < numParts; i++)
        {
            if (float.TryParse(parts[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out vals[i]) == false)
            {
                HdDebug.Assert(false, string.Format("Could not parse float {0}.", parts[i]));
                return defValue;
            }
        }

        Vector2 result = new Vector2(vals[0], vals[1]);
        return result;

    }

    /// <summary>
    /// Uses the same scheme as GetVector2 with three components, so "1, 2, 3" gives (1, 2, 3). An
    /// empty element splits into one part and fails the count check.
    /// </summary>
    public static Vector3 GetVector3(XmlNode node, string key, Vector3 defValue)
    {
        string value = GetString(node, key, null);

        if (value == null)
        {
            return defValue;
        }

        string[] parts = value.Split(',');
        int numParts = parts.Length;

        HdDebug.Assert(numParts == 3, string.Format("Expected 3 values for a vector3 but got {0}.", numParts));

        if (numParts != 3)
        {
            return defValue;
        }
        
        float[] vals = new float[3];

        for (int i = 0; i < numParts; i++)
        {
            if (float.TryParse(parts[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out vals[i]) == false)
            {
                HdDebug.Assert(false, string.Format("Could not parse float {0}.", parts[i]));
                return defValue;
            }
        }

        Vector3 result = new Vector3(vals[0], vals[1], vals[2]);
        return result;

    }

    /// <summary>
    /// This is the four-component version of the same scheme. GetColor reuses it, so colours are
    /// stored in r, g, b, a order.
    /// </summary>
    public static Vector4 GetVector4(XmlNode node, string key, Vector4 defValue)
    {
        string value = GetString(node, key, null);

        if (value == null)
        {
            return defValue;
        }

        string[] parts = value.Split(',');
        int numParts = parts.Length;

        HdDebug.Assert(numParts == 4, string.Format("Expected 4 values for a vector4 but got {0}.", numParts));

        if (numParts != 4)
        {
            return defValue;
        }
        
        float[] vals = new float[4];

        for (int i = 0; i < numParts; i++)
        {
            if (float.TryParse(parts[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out vals[i]) == false)
            {
                HdDebug.Assert(false, string.Format("Could not parse float {0}.", parts[i]));
                return defValue;
            }
        }

        Vector4 result = new Vector4(vals[0], vals[1], vals[2], vals[3]);
        return result;
    }

    /// <summary>
    /// Packs the default colour into a Vector4 so GetVector4 can fall back to it. Channels are
    /// plain floats rather than bytes, so "1, 0, 0, 1" gives opaque red.
    /// </summary>
    public static Color GetColor(XmlNode node, string key, Color defValue)
    {
        Vector4 defVal = new Vector4(defValue.r, defValue.g, defValue.b, defValue.a);
        Vector4 value = GetVector4(node, key, defVal);
        return new Color(value.x, value.y, value.z, value.w);
    }

    public static string GetAttributeValueFromNode(XmlNode node, string attributeName, string defaultValue)
    {
        XmlAttributeCollection attributes = node.Attributes;
        foreach (XmlAttribute attribute in attributes)
        {
            if (attribute.Name == attributeName)
            {
                return attribute.Value;
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// A bool is written as "True" or "False", which GetBool reads back because bool.TryParse
    /// ignores case. The bool, float and int overloads format with the current culture, while the
    /// vector overloads pass InvariantCulture.
    /// </summary>
    public static XmlNode AddItem(XmlNode parent, XmlDocument xmlDoc, string key, bool val)
    {
        return AddItem(parent, xmlDoc, key, String.Format("{0}", val));
    }

    public static XmlNode AddItem(XmlNode parent, XmlDocument xmlDoc, string key, float val)
    {
        return AddItem(parent, xmlDoc, key, String.Format("{0}", val));
    }

    public static XmlNode AddItem(XmlNode parent, XmlDocument xmlDoc, string key, int val)
    {
        return AddItem(parent, xmlDoc, key, String.Format("{0}", val));
    }

    public static XmlNode AddItem(XmlNode parent, XmlDocument xmlDoc, string key, Vector2 val)
    {
        return AddItem(parent, xmlDoc, key, String.Format(CultureInfo.InvariantCulture, "{0}, {1}", val.x, val.y));
    }

    public static XmlNode AddItem(XmlNode parent, XmlDocument xmlDoc, string key, Vector3 val)
    {
        return AddItem(parent, xmlDoc, key, String.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", val.x, val.y, val.z));
    }

    public static XmlNode AddItem(XmlNode parent, XmlDocument xmlDoc, string key, Vector4 val)
    {
        return AddItem(parent, xmlDoc, key, String.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", val.x, val.y, val.z, val.w));
    }

    /// <summary>
    /// Every overload ends here. The element is created by xmlDoc, so xmlDoc must be the document
    /// that owns parent. It is appended after any existing children, and an existing child with the
    /// same key is not replaced. Because the getters read the first match, a second write under one
    /// key is not what they return. A null val leaves the element empty, and InnerText escapes any
    /// markup characters.
    /// </summary>
    public static XmlNode AddItem(XmlNode parent, XmlDocument xmlDoc, string key, string val)
    {
        XmlNode child = xmlDoc.CreateElement(key);
        if (val != null)
        {
            child.InnerText = val;
        }
        parent.AppendChild(child);
        return child;
    }

    /// <summary>
    /// Null or empty input returns false. Otherwise the method attempts a full XmlDocument load and
    /// reports whether it succeeded. Only XmlException is caught and logged, and the parsed
    /// document is discarded.
    /// </summary>
    public static bool IsValidXmlData(byte[] data)
    {
        if (data == null)
        {
            return false;
        }

        if (data.Length == 0)
        {
            return false;
        }

        System.IO.MemoryStream dataStream = new System.IO.MemoryStream(data, 0, data.Length);

        var xmlDoc = new XmlDocument();
        // With no resolver, the load does not fetch external DTDs or entities that the data refers
        // to.
        xmlDoc.XmlResolver = null;
        try
        {
            xmlDoc.Load(dataStream);
        }
        catch (XmlException ex)
        {
            DebugLog.Print(DebugLog.Type.Error, string.Format("Invalid XML. Exception {0}", ex.ToString()));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Writes the node together with its children, indented four spaces per level. The
    /// XmlTextWriter is disposed before the StringWriter is read, so all buffered output reaches
    /// the string first.
    /// </summary>
    public static string ToString(XmlNode xmlNode)
    {
        string result;
        using (var stringWriter = new System.IO.StringWriter())
        {
            using (var xw = new XmlTextWriter(stringWriter))
            {
                xw.Formatting = Formatting.Indented;
                xw.Indentation = 4;
                xmlNode.WriteTo(xw);
            }
            result = stringWriter.ToString();
        }

        return result;
    }

}
