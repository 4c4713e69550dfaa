/*
 * Named, typed variables for the event system: a base property class with int, float and string
 * subclasses, and a manager that keeps them in a dictionary. The base class's typed accessors,
 * setters and increment/decrement only assert and return zero or empty. Each subclass overrides
 * just the members for its own type, so using a property as another type hits the assertion.
 * Wherever the manager accepts a value string, it first looks for a property of that name and uses
 * its value, asserting both types match; otherwise it parses the string as a literal for the
 * target's type. Lookups lowercase the name.
 */
using System.Collections.Generic;
using System.Globalization;

public class HdEventProperty
{
	public enum eType { Int = 0, String = 1, Float = 2 } ;

	private string m_name;
	private eType m_type = eType.Int;

	public HdEventProperty(string name, eType type)
	{
		m_name = name;
		m_type = type;
	}

	/// <summary>
	/// If parsing fails, TryParse leaves 0, so the property is set to 0 after the assertion. Floats
	/// use the invariant culture and allow thousands separators, so "1,000.5" becomes 1000.5 under
	/// any locale; ints use int.TryParse's default culture and do not accept "1,000".
	/// </summary>
	public void Set(string value)
	{
		switch (m_type)
		{
			case eType.Int:
			{
				int temp = 0;
				if(int.TryParse(value, out temp) == false)
				{
					HdDebug.Assert(false, string.Format("Property '{0}' set: cannot convert '{1}' to an {2}.", 
						Name, value, eType.Int));
				}
				SetInt(temp);
				break;
			}
			case eType.Float:
			{
				float temp = 0;
				if(float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp) == false)
				{
					HdDebug.Assert(false, string.Format("Property '{0}' set: cannot convert '{1}' to an {2}.", 
						Name, value, eType.Float));
				}
				SetFloat(temp);
				break;
			}
			case eType.String:
				SetString(value);
				break;
			default:
				HdDebug.Assert(false, string.Format("Set {0} is not supported.", m_type));
				break;
		}
	}

	/// <summary>
	/// The source is read through the accessor for this property's type, so a source of another
	/// type asserts and supplies 0 or an empty string.
	/// </summary>
	public void Set(HdEventProperty propValue)
	{
		switch (m_type)
		{
			case eType.Int:
				SetInt(propValue.AsInt());
				break;
			case eType.Float:
				SetFloat(propValue.AsFloat());
				break;
			case eType.String:
				SetString(propValue.AsString());
				break;
			default:
				HdDebug.Assert(false, string.Format("Set {0} is not supported.", m_type));
				break;
		}
	}

	/// <summary>
	/// The parse rules match Set(string); an unparsable rhs asserts and is compared as 0.
	/// </summary>
	public bool Compare(string rhs, HdMaths.Comparison comparison)
	{
		switch (m_type)
		{
			case eType.Int:
			{
				int temp = 0;
				if(int.TryParse(rhs, out temp) == false)
				{
					HdDebug.Assert(false, string.Format("Property '{0}' compare: cannot convert '{1}' to an {2}.", 
						Name, rhs, eType.Int));
				}
				return HdMaths.Compare<int>(AsInt(), comparison, temp);
			}
			case eType.Float:
			{
				float temp = 0;
				if(float.TryParse(rhs, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp) == false)
				{
					HdDebug.Assert(false, string.Format("Property '{0}' compare: cannot convert '{1}' to a {2}.", 
						Name, rhs, eType.Float));
				}
				return HdMaths.Compare<float>(AsFloat(), comparison, temp);
			}
			case eType.String:
				return HdMaths.Compare<string>(AsString(), comparison, rhs);
			default:
				HdDebug.Assert(false, string.Format("Compare {0} is not supported.", m_type));
				return false;
		}
	}

	public bool Compare(HdEventProperty rhs, HdMaths.Comparison comparison)
	{
		switch(m_type)
		{
			case eType.Int:
				return HdMaths.Compare<int>(AsInt(), comparison, rhs.AsInt());
			case eType.Float:
				return HdMaths.Compare<float>(AsFloat(), comparison, rhs.AsFloat());
			case eType.String:
				return HdMaths.Compare<string>(AsString(), comparison, rhs.AsString());
			default:
				HdDebug.Assert(false, string.Format("Compare {0} is not supported.", m_type));
				return false;
		}
	}

	/// <summary>
	/// These base versions are the fallback for any type a subclass does not override.
	/// </summary>
	public virtual int AsInt()
	{
		HdDebug.Assert(false, string.Format("Property {0}: Cannot be used as an {1}. It's type is {2}.", 
			m_name, eType.Int, m_type));
		return 0;
	}

	public virtual float AsFloat()
	{
		HdDebug.Assert(false, string.Format("Property {0}: Cannot be used as an {1}. It's type is {2}.", 
			m_name, eType.Float, m_type));
		return 0;
	}

	public virtual string AsString()
	{
		HdDebug.Assert(false, string.Format("Property {0}: Cannot be used as an {1}. It's type is {2}.", 
			m_name, eType.String, m_type));
		return string.Empty;
	}

	public virtual void SetInt(int value)
	{
		HdDebug.Assert(false, string.Format("Property {0}: Cannot be used as an {1}. It's type is {2}.", 
			m_name, eType.Int, m_type));
	}

	public virtual void SetFloat(float value)
	{
		HdDebug.Assert(false, string.Format("Property {0}: Cannot be used as an {1}. It's type is {2}.", 
			m_name, eType.Float, m_type));
	}

	public virtual void SetString(string value)
	{
		HdDebug.Assert(false, string.Format("Property {0}: Cannot be used as an {1}. It's type is {2}.", 
			m_name, eType.String, m_type));
	}

	/// <summary>
	/// The string subclass overrides none of the increment or decrement methods, so using them on a
	/// string property always asserts.
	/// </summary>
	public virtual void Increment(HdEventProperty propValue)
	{
		HdDebug.Assert(false, string.Format("Property {0}: Increment for type {1} is unsupported.", 
			m_name, m_type));
	}

	public virtual void Increment(string value)
	{
		HdDebug.Assert(false, string.Format("Property {0}: Increment for type {1} is unsupported.", 
			m_name, m_type));
	}

	public virtual void Decrement(HdEventProperty propValue)
	{
		HdDebug.Assert(false, string.Format("Property {0}: Decrement for type {1} is unsupported.", 
			m_name, m_type));
	}

	public virtual void Decrement(string value)
	{
		HdDebug.Assert(false, string.Format("Property {0}: Decrement for type {1} is unsupported.",
			m_name, m_type));
	}

	public string Name
	{
		get { return m_name; }
	}

	public eType Type
	{
		get { return m_type; }
	}
}

/// <summary>
/// Starts at 0. Parsing uses the invariant culture, while ToString formats with the current
/// culture.
/// </summary>
public class HdEventPropertyFloat : HdEventProperty
{
	private float m_value;

	public HdEventPropertyFloat(string name)
		: base(name, HdEventProperty.eType.Float)
	{
		m_value = 0.0f;
	}

	public override void SetFloat(float value)
	{
		m_value = value;
	}

	/// <summary>
	/// A failed parse asserts and then adds 0, leaving the value unchanged.
	/// </summary>
	public override void Increment(string value)
	{
		float temp = 0;
		if(float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp) == false)
		{
			HdDebug.Assert(false, string.Format("Property '{0}' increment: cannot convert '{1}' to an float.", Name, value));
		}
		m_value += temp;
	}

	public override void Increment(HdEventProperty propValue)
	{
		m_value += propValue.AsFloat();
	}

	public override void Decrement(string value)
	{
		float temp = 0;
		if(float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp) == false)
		{
			HdDebug.Assert(false, string.Format("Property '{0}' decrement: cannot convert '{1}' to an float.", Name, value));
		}
		m_value -= temp;
	}

	public override void Decrement(HdEventProperty propValue)
	{
		m_value -= propValue.AsFloat();
	}

	public override string ToString()
	{
		return m_value.ToString();
	}

	public override float AsFloat()
	{
		return m_value;
	}
}

/// <summary>
/// Starts at 0 and accepts plain integers only: "1,000" and "1.5" both fail to parse and are
/// treated as 0.
/// </summary>
public class HdEventPropertyInt : HdEventProperty
{
	private int m_value;

	public HdEventPropertyInt(string name)
		: base(name, HdEventProperty.eType.Int)
	{
		m_value = 0;
	}

	public override void SetInt(int value)
	{
		m_value = value;
	}

	public override void Increment(string value)
	{
		int temp = 0;
		if(int.TryParse(value, out temp) == false)
		{
			HdDebug.Assert(false, string.Format("Property '{0}' increment: cannot convert '{1}' to an integer.", Name, value));
		}
		m_value += temp;
	}

	public override void Increment(HdEventProperty propValue)
	{
		m_value += propValue.AsInt();
	}

	public override void Decrement(string value)
	{
		int temp = 0;
		if(int.TryParse(value, out temp) == false)
		{
			HdDebug.Assert(false, string.Format("Property '{0}' decrement: cannot convert '{1}' to an integer.", Name, value));
		}
		m_value -= temp;
	}

	public override void Decrement(HdEventProperty propValue)
	{
		m_value -= propValue.AsInt();
	}

	public override string ToString()
	{
		return m_value.ToString();
	}

	public override int AsInt()
	{
		return m_value;
	}
}

public class HdEventPropertyManager
{
	private Dictionary<string, HdEventProperty> m_dict;

	public HdEventPropertyManager()
	{
		m_dict = new Dictionary<string, HdEventProperty>();
	}

	/// <summary>
	/// These must be registered with the factories before event XML is parsed, because
	/// HdEventData.ParseNode creates conditions and actions only through them.
	/// </summary>
	public static void RegisterConditions(HdEventConditionFactory factory)
	{
		factory.Register(HdEventConditionComparePropertyData.TypeName, HdEventConditionComparePropertyData.Creator);
	}

	public static void RegisterActions(HdEventActionFactory factory)
	{
		factory.Register(HdEventActionCreatePropertyData.TypeName, HdEventActionCreatePropertyData.Creator);
		factory.Register(HdEventActionDecrementPropertyData.TypeName, HdEventActionDecrementPropertyData.Creator);
		factory.Register(HdEventActionIncrementPropertyData.TypeName, HdEventActionIncrementPropertyData.Creator);
		factory.Register(HdEventActionSetPropertyData.TypeName, HdEventActionSetPropertyData.Creator);
		factory.Register(HdEventActionDebugPropertyMessageData.TypeName, HdEventActionDebugPropertyMessageData.Creator);
	}

	/// <summary>
	/// The key is stored as given, without lowercasing, so GetProperty finds it only if the caller
	/// passes a lowercase name.
	/// </summary>
	public void AddProperty(string name, HdEventProperty property)
	{
		HdDebug.Assert(!m_dict.ContainsKey(name), string.Format("Property {0} already exists.", name));
		m_dict.Add(name, property);
	}

	public void CreateProperty(string name, HdEventProperty.eType type, string defaultValue)
	{
		// Creating "Gold" stores the key "gold", so later lookups by "GOLD" or "gold" both find
		// it.
		name = name.ToLower();
		HdDebug.Assert(!m_dict.ContainsKey(name), string.Format("Property {0} is already created.", name));

		HdEventProperty prop = null;
		switch(type)
		{
			case HdEventProperty.eType.Int:
				prop = new HdEventPropertyInt(name);
				break;
			case HdEventProperty.eType.Float:
				prop = new HdEventPropertyFloat(name);
				break;
			case HdEventProperty.eType.String:
				prop = new HdEventPropertyString(name);
				break;
		}

		HdDebug.Assert(prop != null, string.Format("Unknown property typpe {0}.", type));

		// The default value goes through the same rule as SetProperty, so it may name an existing
		// property to copy from; the new property is added only afterwards.
		SetProperty(prop, defaultValue);

		AddProperty(name, prop);
	}

	public void SetProperty(string name, string value)
	{
		HdEventProperty prop = GetProperty(name);
		HdDebug.Assert(prop != null, string.Format("Property Manager: Failed to find property {0}.", name));

		SetProperty(prop, value);
	}

	public void IncrementProperty(string name, string value)
	{
		HdEventProperty prop = GetProperty(name);
		HdDebug.Assert(prop != null, string.Format("Property Manager: Failed to find property {0}.", name));

		// IncrementProperty("gold", "bonus") with an int property "bonus" holding 5 adds 5. With
		// no property "bonus", the text fails to parse as an int, asserts and adds 0.
		HdEventProperty rhs = GetProperty(value);
		if(rhs != null)
		{
			AssertPropertiesAreSameType(prop, rhs);
			prop.Increment(rhs);
		}
		else
		{
			prop.Increment(value);
		}
	}

	public void DecrementProperty(string name, string value)
	{
		HdEventProperty prop = GetProperty(name);
		HdDebug.Assert(prop != null, string.Format("Property Manager: Failed to find property {0}.", name));

		HdEventProperty rhs = GetProperty(value);
		if(rhs != null)
		{
			AssertPropertiesAreSameType(prop, rhs);
			prop.Decrement(rhs);
		}
		else
		{
			prop.Decrement(value);
		}
	}

	/// <summary>
	/// A missing left-hand property returns false without asserting, so conditions on properties
	/// not yet created are simply unmet.
	/// </summary>
	public bool CompareProperty(string name, HdMaths.Comparison comparison, string rhs)
	{
		HdEventProperty prop = GetProperty(name);
		if(prop == null)
		{
			return false;
		}

		HdEventProperty propRhs = GetProperty(rhs);
		if(propRhs != null)
		{
			AssertPropertiesAreSameType(prop, propRhs);
			return prop.Compare(propRhs, comparison);
		}

		return prop.Compare(rhs, comparison);
	}

	public HdEventProperty GetProperty(string name)
	{
		string smallCapsName = name.ToLower();
		HdEventProperty result;
		if(m_dict.TryGetValue(smallCapsName, out result) == false)
		{
			return null;
		}

		return result;
	}

	public void DebugMessage(string text, string properties)
	{
		// Names are split on commas and trimmed. Each is replaced by its property's text or
		// "null", and the array is used as the format arguments, so {0} takes the first name's
		// value. A placeholder index beyond the list makes string.Format throw FormatException.
		string[] propertyNames = HdUtils.SplitAndTrim(properties, new string[]{","});
		for(int i = 0; i < propertyNames.Length; i++)
		{
			string name = propertyNames[i];
			HdEventProperty prop = GetProperty(name);
			if(prop != null)
			{
				propertyNames[i] = prop.ToString();
			}
			else
			{
				propertyNames[i] = "null";
			}
		}

		string finalText = string.Format(text, propertyNames);
		DebugLog.Print(DebugLog.Type.Event, string.Format("Property Debug Message: {0}", finalText));
	}

    private void AssertPropertiesAreSameType(HdEventProperty propLhs, HdEventProperty propRhs)
	{
		HdDebug.Assert(propLhs.Type == propRhs.Type, 
			string.Format("Property type mismatch. Property '{0}' is type {1}. Proprty '{2}' is type {3}.", 
				propLhs.Name, propLhs.Type, propRhs.Name, propRhs.Type));
	}

	/// <summary>
	/// This is shared by CreateProperty and the public SetProperty; an existing property named by
	/// the value always wins over parsing it as a literal.
	/// </summary>
	private void SetProperty(HdEventProperty prop, string value)
	{
		HdEventProperty rhs = GetProperty(value);
		if(rhs != null)
		{
			AssertPropertiesAreSameType(prop, rhs);
			prop.Set(rhs);
		}
		else
		{
			prop.Set(value);
		}
	}
}

/// <summary>
/// Starts as null and supports only setting, reading and comparison.
/// </summary>
public class HdEventPropertyString : HdEventProperty
{
	private string m_value;

	public HdEventPropertyString(string name)
		: base (name, HdEventProperty.eType.String)
	{
		m_value = null;
	}

	public override void SetString(string value)
	{
		m_value = value;
	}

	public override string ToString()
	{
		return m_value;
	}

	public override string AsString()
	{
		return m_value;
	}
}
