/*
 * Builds lists of data objects from XML by reflection. Each element tagged grain becomes one new
 * T; its direct child elements are matched by name to T's public fields, and their trimmed text is
 * parsed according to the field type. The two outer overloads only obtain an XmlDocument, from a
 * config path or a TextAsset, and pass it to the third. Process is called on every item only after
 * all of them have been parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Reflection;
using UnityEngine;


public class DataLoader
{
	public DataLoader ()
	{
	}
    
    // ------------------------------------------------------------------------
    // This takes in a config asset file name
    public static List<T> Load<T> ( string configAsset, string grain ) where T : BaseData, new()
    {
        HdXmlReader reader = new HdXmlReader( HdUtils.GetConfigPath( configAsset ) );
        return Load<T>( reader.GetDoc(), grain );
    }

    // ------------------------------------------------------------------------
    // This takes in an underlying XML data object, probably from a bundle
    public static List<T> Load<T> ( object assetData, string filePath, string grain ) where T : BaseData, new()
    {
        // Anything that is not a TextAsset becomes null here before reaching the reader.
        TextAsset asset = assetData as TextAsset;
        HdXmlReader reader = new HdXmlReader( asset, filePath );
        return Load<T>( reader.GetDoc(), grain );
    }

    // ------------------------------------------------------------------------
    public static List<T> Load<T> ( XmlDocument xmlDoc, string grain ) where T : BaseData, new()
    {
        List<T> list = new List<T>();

        // Only public fields are found, so data held in non-public fields or properties is never
        // filled.
        FieldInfo[] fields = typeof( T ).GetFields();
        Dictionary<string, FieldInfo> fieldsDict = fields.ToDictionary ( x => x.Name, x => x );

        // Matches grain elements at any depth in document order, which is also the order of the
        // returned list.
        XmlNodeList nodeList = xmlDoc.GetElementsByTagName( grain );

        foreach ( XmlNode mainNode in nodeList )
        {
            T item = new T();

            // initialise all strings to empty
            foreach ( FieldInfo field in fieldsDict.Values )
            {
                // String fields with no value become empty instead of null, while fields that T
                // has already initialised keep their value.
                if ( field.FieldType == typeof( string ) && field.GetValue( item ) == null )
                {
                    field.SetValue( item, string.Empty );
                }
            }

            // Only direct children are read. Unknown names are ignored, and a repeated name
            // overwrites the earlier value.
            for ( XmlNode node = mainNode.FirstChild; node != null; node = node.NextSibling )
            {
                if ( fieldsDict.ContainsKey( node.Name ) )
                {
                    FieldInfo fieldInfo = fieldsDict[node.Name];
                    // InnerText joins the text of any nested elements, and surrounding whitespace
                    // is then trimmed.
                    string data = node.InnerText.Trim();

                    if ( fieldInfo.FieldType == typeof( float ) )
                    {
                        // Parsing uses the invariant culture and throws on bad text, which aborts
                        // the whole load.
                        fieldInfo.SetValue( item, float.Parse( data, CultureInfo.InvariantCulture ) );
                    }
                    else if ( fieldInfo.FieldType == typeof( string ) )
                    {
                        fieldInfo.SetValue( item, data );
                    }
                    else if ( fieldInfo.FieldType == typeof( int ) )
                    {
                        // Integers also use the invariant culture, so "1000" parses but "1,000"
                        // throws.
                        fieldInfo.SetValue( item, int.Parse( data, CultureInfo.InvariantCulture ) );
                    }
                    else if ( fieldInfo.FieldType == typeof( long ) )
                    {
                        fieldInfo.SetValue( item, long.Parse( data, CultureInfo.InvariantCulture ) );
                    }
                    else if ( fieldInfo.FieldType == typeof( decimal ) )
                    {
                        fieldInfo.SetValue( item, decimal.Parse( data, CultureInfo.InvariantCulture ) );
                    }
                    else if ( fieldInfo.FieldType == typeof( double ) )
                    {
                        fieldInfo.SetValue( item, double.Parse( data, CultureInfo.InvariantCulture ) );
                    }
                    else if ( fieldInfo.FieldType == typeof( bool ) )
                    {
                        // Case-insensitive "true" or "1" give true; any other text, including an
                        // empty element, gives false.
                        fieldInfo.SetValue( item, data.ToLower() == "true" || data.ToLower() == "1" ? true : false );
                    }
                    else if ( fieldInfo.FieldType.IsEnum )
                    {
                        // Enum.Parse is case-sensitive here and accepts a member name or a numeric
                        // string; an unknown name throws.
                        fieldInfo.SetValue( item, Enum.Parse( fieldInfo.FieldType, data ) );
                    }
                    else if ( fieldInfo.FieldType == typeof( DateTime ) )
                    {
                        // Dates are parsed with the current culture, unlike the numeric fields
                        // above.
                        fieldInfo.SetValue( item, DateTime.Parse( data ) );
                    }
                    else if ( fieldInfo.FieldType == typeof( TimeSpan ) )
                    {
                        fieldInfo.SetValue( item, TimeSpan.Parse( data ) );
                    }
                    else
                    {
                        // Fields of unsupported types are logged and left at their default, and
                        // loading carries on.
                        Debug.LogError( string.Format( "Type {0} not handled for field {1}.", fieldInfo.FieldType, fieldInfo.Name ) );
                    }
                }
            }

            list.Add( item );
        }

        // A parse exception above leaves the method before this loop, so Process never runs on a
        // partly built list.
        foreach ( T t in list )
        {
            t.Process();
        }

        return list;
    }
}
