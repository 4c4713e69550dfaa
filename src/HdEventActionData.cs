using System.Xml;
using UnityEngine;

/// <summary>
/// Data behind one action of a mission event: parsed from the event's "action" element, written
/// back by EmitXml, and turned into its runtime action by CreateRunTimeEntity.
/// </summary>
public abstract class HdEventActionData : ScriptableObject
{
	private HdEventData m_owner;

	/// <summary>
	/// Filled by DebugBuildText after the type name.
	/// </summary>
	protected string m_debugText = string.Empty;

	public static string TypeName { get { return string.Empty; } }
	public abstract string Type { get; }

	public HdEventData Owner { get { return m_owner; } }

	public void SetOwner(HdEventData owner)
	{
		m_owner = owner;
	}

	public abstract HdEventAction CreateRunTimeEntity();

	/// <summary>
	/// The "type" element is read by the event that owns this data; subclasses read their own
	/// elements.
	/// </summary>
	public virtual void ParseNode(XmlNode node)
	{
	}

	public abstract XmlNode EmitXml(XmlDocument xmlDoc);

	public string GetDebugText()
	{
		m_debugText = string.Empty;
		DebugBuildText();
		return string.IsNullOrEmpty(m_debugText) ? Type : string.Format("{0} {1}", Type, m_debugText);
	}

	protected abstract void DebugBuildText();

	/// <summary>
	/// Starts the "action" element with its "type", which the factory reads to create the data
	/// again.
	/// </summary>
	protected XmlNode EmitXmlCommon(XmlDocument xmlDoc)
	{
		XmlNode node = xmlDoc.CreateElement("action");
		HdXmlUtils.AddItem(node, xmlDoc, "type", Type);
		return node;
	}
}
