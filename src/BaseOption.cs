/*
 * A name/value option record. Get looks up an option by name and converts its value string to T.
 */
using System.Collections.Generic;

public class BaseOption : BaseData
{
	protected static T Get<T, V>(string name, Dictionary<string, V> from) where V : BaseOption
	{
		return Util.ConvertGeneric<T>(from[name].value);
	}

	public string name;

	public string value;
}
