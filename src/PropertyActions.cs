/*
 * Five actions on the shared property store, each as a pair of classes. The data class parses its
 * fields from XML, writes the same keys back in EmitXml, reports a fixed type name and builds its
 * runtime object. The runtime class does all of its work in Start by passing those fields to the
 * property manager it reaches through the owning event's Manager. Every Update returns true, and
 * Destroy has nothing to release. HdEventPropertyManager.RegisterActions registers each static
 * Creator with the action factory under its TypeName, and Creator makes instances with
 * ScriptableObject.CreateInstance.
 */
using UnityEngine;
using System;
using System.Xml;

public class HdEventActionCreateProperty : HdEventAction
{
	public HdEventActionCreateProperty(HdEventActionCreatePropertyData data)
		: base(data)
	{ }

	public override void Start()
	{
		// CreateProperty lowercases the name, builds a property of the parsed type and applies the
		// default value. That value may name another existing property, in which case its value is
		// copied instead of parsed.
		HdEventActionCreatePropertyData data = (mData as HdEventActionCreatePropertyData);
		string name = data.Name;
		HdEventProperty.eType type = data.PropertyType;
		string defaultValue = data.DefaultValue;
		data.Owner.Manager.PropertyManager.CreateProperty(name, type, defaultValue);
	}

	/// <summary>
	/// All the work happens in Start, so every call returns true at once.
	/// </summary>
	public override bool Update(float deltaTime)
	{
		return true;
	}

	public override void Destroy()
	{ }
}

public class HdEventActionCreatePropertyData : HdEventActionData
{
	/// <summary>
	/// SerializeField lets Unity serialize these private fields along with the ScriptableObject.
	/// </summary>
	[SerializeField]
	private string m_name = null;
	[SerializeField]
	private HdEventProperty.eType m_type;
	[SerializeField]
	private string m_defaultValue = null;

	public HdEventActionCreatePropertyData()
	{ }

	/// <summary>
	/// CreateInstance&lt;T&gt; requires a ScriptableObject type, so instances are made here rather
	/// than with the public constructor.
	/// </summary>
	public static HdEventActionCreatePropertyData Creator()
	{
		return ScriptableObject.CreateInstance<HdEventActionCreatePropertyData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new HdEventActionCreateProperty(this);
	}

	/// <summary>
	/// The common fields are parsed by the base first. A missing name or default_value stays null,
	/// and a missing prop_type falls back to "Int", so an untyped property is created as an
	/// integer.
	/// </summary>
	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_name = HdXmlUtils.GetString(node, "name", null);
		m_defaultValue = HdXmlUtils.GetString(node, "default_value", null);
		string typeString = 
			HdXmlUtils.GetString(node, "prop_type", HdEventProperty.eType.Int.ToString());
		EnumUtils.stringToEnum(typeString, out m_type);
	}

	/// <summary>
	/// The keys match those ParseNode reads, and the type is written with the enum's ToString, for
	/// example "Float", so a parse after an emit gives back the same values.
	/// </summary>
	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "name", m_name);
		HdXmlUtils.AddItem(node, xmlDoc, "default_value", m_defaultValue);
		HdXmlUtils.AddItem(node, xmlDoc, "prop_type", m_type.ToString());
		return node;
	}

	/// <summary>
	/// The hiding static name is the factory key, so it must equal the "type" value in the event
	/// XML; the instance Type property returns the same string.
	/// </summary>
	public static new string TypeName
	{
		get { return "CreateProperty"; }
	}

	public override string Type
	{
		get { return HdEventActionCreatePropertyData.TypeName; }
	}

	public string Name
	{
		get { return m_name; }
	}

	public HdEventProperty.eType PropertyType
	{
		get { return m_type; }
	}

	public string DefaultValue
	{
		get { return m_defaultValue; }
	}

	/// <summary>
	/// No text is built, so this action contributes nothing beyond what the base produces.
	/// </summary>
	protected override void DebugBuildText()
	{
	}
}

public class HdEventActionDebugPropertyMessage : HdEventAction
{
	public HdEventActionDebugPropertyMessage(HdEventActionDebugPropertyMessageData data)
		: base(data)
	{ }

	public override void Start()
	{
		// Text is a format string and Properties a comma-separated list of names. With text
		// "hp={0}", properties "hp" and hp holding 5, the log reads "Property Debug Message:
		// hp=5".
		HdEventActionDebugPropertyMessageData data = (mData as HdEventActionDebugPropertyMessageData);
		string text = data.Text;
		string properties = data.Properties;
		data.Owner.Manager.PropertyManager.DebugMessage(text, properties);
	}

	public override bool Update(float deltaTime)
	{
		return true;
	}

	public override void Destroy()
	{ }
}

public class HdEventActionDebugPropertyMessageData : HdEventActionData
{
	[SerializeField]
	private string m_text = null;
	[SerializeField]
	private string m_properties = null;

	public HdEventActionDebugPropertyMessageData()
	{ }

	public static HdEventActionDebugPropertyMessageData Creator()
	{
		return ScriptableObject.CreateInstance<HdEventActionDebugPropertyMessageData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new HdEventActionDebugPropertyMessage(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// Both fields stay null when their element is absent.
		m_text = HdXmlUtils.GetString(node, "text", null);
		m_properties = HdXmlUtils.GetString(node, "properties", null);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "text", m_text);
		HdXmlUtils.AddItem(node, xmlDoc, "properties", m_properties);
		return node;
	}

	public static new string TypeName
	{
		get { return "DebugPropertyMessage"; }
	}

	public override string Type
	{
		get { return HdEventActionDebugPropertyMessageData.TypeName; }
	}

	public string Text
	{
		get { return m_text; }
	}

	public string Properties
	{
		get { return m_properties; }
	}

	protected override void DebugBuildText()
	{
	}
}

public class HdEventActionDecrementProperty : HdEventAction
{
	public HdEventActionDecrementProperty(HdEventActionDecrementPropertyData data)
		: base(data)
	{ }

	public override void Start()
	{
		// Value is either a literal or the name of another property. With value "2" and no
		// property named "2", the property is reduced by 2; if a property named "2" exists, its
		// value is subtracted instead.
		HdEventActionDecrementPropertyData data = (mData as HdEventActionDecrementPropertyData);
		string name = data.Name;
		string value = data.Value;
		data.Owner.Manager.PropertyManager.DecrementProperty(name, value);
	}

	public override bool Update(float deltaTime)
	{
		return true;
	}

	public override void Destroy()
	{ }
}

public class HdEventActionDecrementPropertyData : HdEventActionData
{
	[SerializeField]
	private string m_name = null;
	[SerializeField]
	private string m_value = null;

	public HdEventActionDecrementPropertyData()
	{ }

	public static HdEventActionDecrementPropertyData Creator()
	{
		return ScriptableObject.CreateInstance<HdEventActionDecrementPropertyData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new HdEventActionDecrementProperty(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_name = HdXmlUtils.GetString(node, "name", null);
		m_value = HdXmlUtils.GetString(node, "value", null);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "name", m_name);
		HdXmlUtils.AddItem(node, xmlDoc, "value", m_value);
		return node;
	}

	public static new string TypeName
	{
		get { return "DecrementProperty"; }
	}

	public override string Type
	{
		get { return HdEventActionDecrementPropertyData.TypeName; }
	}

	public string Name
	{
		get { return m_name; }
	}

	public string Value
	{
		get { return m_value; }
	}

	protected override void DebugBuildText()
	{
	}
}

public class HdEventActionIncrementProperty : HdEventAction
{
	public HdEventActionIncrementProperty(HdEventActionIncrementPropertyData data)
		: base(data)
	{ }

	public override void Start()
	{
		// The same rule applies: a value matching an existing property name adds that property's
		// value, otherwise the text is parsed according to the target's type.
		HdEventActionIncrementPropertyData data = (mData as HdEventActionIncrementPropertyData);
		string name = data.Name;
		string value = data.Value;
		data.Owner.Manager.PropertyManager.IncrementProperty(name, value);
	}

	public override bool Update(float deltaTime)
	{
		return true;
	}

	public override void Destroy()
	{ }
}

public class HdEventActionIncrementPropertyData : HdEventActionData
{
	[SerializeField]
	private string m_name = null;
	[SerializeField]
	private string m_value = null;

	public HdEventActionIncrementPropertyData()
	{ }

	public static HdEventActionIncrementPropertyData Creator()
	{
		return ScriptableObject.CreateInstance<HdEventActionIncrementPropertyData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new HdEventActionIncrementProperty(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// A missing name or value stays null.
		m_name = HdXmlUtils.GetString(node, "name", null);
		m_value = HdXmlUtils.GetString(node, "value", null);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "name", m_name);
		HdXmlUtils.AddItem(node, xmlDoc, "value", m_value);
		return node;
	}

	public static new string TypeName
	{
		get { return "IncrementProperty"; }
	}

	public override string Type
	{
		get { return HdEventActionIncrementPropertyData.TypeName; }
	}

	public string Name
	{
		get { return m_name; }
	}

	public string Value
	{
		get { return m_value; }
	}

	protected override void DebugBuildText()
	{
	}
}

public class HdEventActionSetProperty : HdEventAction
{
	public HdEventActionSetProperty(HdEventActionSetPropertyData data)
		: base(data)
	{ }

	public override void Start()
	{
		// The value is copied from a property of that name if one exists; otherwise it is parsed
		// according to the target property's declared type.
		HdEventActionSetPropertyData data = (mData as HdEventActionSetPropertyData);
		string name = data.Name;
		string value = data.Value;
		data.Owner.Manager.PropertyManager.SetProperty(name, value);
	}

	public override bool Update(float deltaTime)
	{
		return true;
	}

	public override void Destroy()
	{ }
}

public class HdEventActionSetPropertyData : HdEventActionData
{
	[SerializeField]
	private string m_name = null;
	[SerializeField]
	private string m_value = null;

	public HdEventActionSetPropertyData()
	{ }

	public static HdEventActionSetPropertyData Creator()
	{
		return ScriptableObject.CreateInstance<HdEventActionSetPropertyData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new HdEventActionSetProperty(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_name = HdXmlUtils.GetString(node, "name", null);
		m_value = HdXmlUtils.GetString(node, "value", null);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "name", m_name);
		HdXmlUtils.AddItem(node, xmlDoc, "value", m_value);
		return node;
	}

	public static new string TypeName
	{
		get { return "SetProperty"; }
	}

	public override string Type
	{
		get { return HdEventActionSetPropertyData.TypeName; }
	}

	public string Name
	{
		get { return m_name; }
	}

	public string Value
	{
		get { return m_value; }
	}

	/// <summary>
	/// No text is built here either.
	/// </summary>
	protected override void DebugBuildText()
	{
	}
}
