/*
 * Defines one condition that compares a named property with a value. The data class parses, emits
 * and exposes the property name, value and comparison, and the runtime condition's IsMet hands
 * them to the property manager's CompareProperty.
 */
using System;
using System.Xml;
using UnityEngine;

public class HdEventConditionCompareProperty : HdEventCondition
{
	public HdEventConditionCompareProperty(HdEventConditionComparePropertyData data)
		: base(data)
	{ }

	/// <summary>
	/// This returns false when the named property does not exist. The value may be a literal or
	/// another property's name; an int property "gold" holding 10, compared EqualTo against "10",
	/// is tested as 10 against 10.
	/// </summary>
	public override bool IsMet()
	{
		HdEventConditionComparePropertyData data = (mData as HdEventConditionComparePropertyData);
		string name = data.Property;
		HdMaths.Comparison comparison = data.Comparison;
		string rhs = data.Value;
		bool result = data.Owner.Manager.PropertyManager.CompareProperty(name, comparison, rhs);
		return result;
	}
}

public class HdEventConditionComparePropertyData : HdEventConditionData
{
	[SerializeField]
	private string m_property;
	[SerializeField]
	private string m_value;
	[SerializeField]
	private HdMaths.Comparison m_comparison;

	/// <summary>
	/// The defaults are empty strings and EqualTo, so a condition that was never parsed still has a
	/// valid comparison.
	/// </summary>
	public HdEventConditionComparePropertyData()
	{
		SharedInit();
	}

	public static HdEventConditionComparePropertyData Creator()
	{
		return ScriptableObject.CreateInstance<HdEventConditionComparePropertyData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new HdEventConditionCompareProperty(this);
	}

	/// <summary>
	/// Missing elements leave empty strings and EqualTo. An empty property name finds no property
	/// unless one was created under "", so IsMet then returns false.
	/// </summary>
	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_property = HdXmlUtils.GetString(node, "property", string.Empty);
		m_value = HdXmlUtils.GetString(node, "value", string.Empty);
		string comparisonString = 
			HdXmlUtils.GetString(node, "comparison", HdMaths.Comparison.EqualTo.ToString());
		EnumUtils.stringToEnum(comparisonString, out m_comparison);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "property", m_property);
		HdXmlUtils.AddItem(node, xmlDoc, "value", m_value);
		HdXmlUtils.AddItem(node, xmlDoc, "comparison", m_comparison.ToString());
		return node;
	}

	/// <summary>
	/// Returning empty text makes GetEventInformation show "Condition:." for this condition unless
	/// the event has a debug description.
	/// </summary>
	public override string GetDebugText()
	{
		return string.Empty;
	}

	public static new string TypeName
	{
		get { return "CompareProperty"; }
	}

	public override string Type
	{
		get { return HdEventConditionComparePropertyData.TypeName; }
	}

	public string Property
	{
		get { return m_property; }
	}

	public string Value
	{
		get { return m_value; }
	}

	public HdMaths.Comparison Comparison
	{
		get { return m_comparison; }
	}

	private void SharedInit()
	{
		m_property = string.Empty;
		m_value = string.Empty;
		m_comparison = HdMaths.Comparison.EqualTo;
	}
}
