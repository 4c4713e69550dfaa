using System.Xml;
using UnityEngine;

/// <summary>
/// Data behind one condition of a mission event: parsed from the event's "condition" element,
/// written back by EmitXml, and turned into its runtime condition by CreateRunTimeEntity.
/// </summary>
public abstract class HdEventConditionData : ScriptableObject
{
	private HdEventData m_owner;

	public static string TypeName { get { return string.Empty; } }
	public abstract string Type { get; }

	public HdEventData Owner { get { return m_owner; } }

	public void SetOwner(HdEventData owner)
	{
		m_owner = owner;
	}

	public abstract HdEventCondition CreateRunTimeEntity();

	/// <summary>
	/// The "type" element is read by the event that owns this data; subclasses read their own
	/// elements.
	/// </summary>
	public virtual void ParseNode(XmlNode node)
	{
	}

	public abstract XmlNode EmitXml(XmlDocument xmlDoc);

	public virtual string GetDebugText()
	{
		return Type;
	}

	/// <summary>
	/// Starts the "condition" element with its "type", which the factory reads to create the data
	/// again.
	/// </summary>
	protected XmlNode EmitXmlCommon(XmlDocument xmlDoc)
	{
		XmlNode node = xmlDoc.CreateElement("condition");
		HdXmlUtils.AddItem(node, xmlDoc, "type", Type);
		return node;
	}
}
