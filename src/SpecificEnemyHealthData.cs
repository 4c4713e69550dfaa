/*
 * Serializable data for an event condition that tests enemies selected by tags against a health
 * percentage with a comparison. ParseNode reads tags, health_percentage and comparison from XML.
 * EmitXml writes the same three keys after the common ones, so one can read back what the other
 * writes. CreateRunTimeEntity turns the data into the SpecificEnemyHealth condition that runs in
 * game.
 */
using UnityEngine;
using System.Xml;

public class SpecificEnemyHealthData : HdEventConditionData
{
	[SerializeField]
	private string m_tags;

	[SerializeField]
	private float m_healthPercentage;

	[SerializeField]
	private HdMaths.Comparison m_comparison;

	public static string TypeName { get { return "SpecificEnemyHealthData"; } }
	public override string Type    { get { return TypeName; } }

	public float                  HealthPercentage { get { return m_healthPercentage; } }
	public string                 Tags             { get { return m_tags; } }
	public HdMaths.Comparison     Comparison       { get { return m_comparison; } }

	public SpecificEnemyHealthData()
	{
		SharedInit();
	}

	/// <summary>
	/// Uses ScriptableObject.CreateInstance, which is how Unity expects ScriptableObject-derived
	/// data to be made.
	/// </summary>
	public static SpecificEnemyHealthData Creator()
	{
		return ScriptableObject.CreateInstance<SpecificEnemyHealthData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new SpecificEnemyHealth(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);
		// Missing items fall back to an empty tag string, 0 percent, and the EqualTo comparison.
		m_tags = HdXmlUtils.GetString(node, "tags", string.Empty);
		m_healthPercentage = HdXmlUtils.GetFloat(node, "health_percentage", 0.0f);
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "comparison", HdMaths.Comparison.EqualTo.ToString()), out m_comparison); 
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);

		HdXmlUtils.AddItem(node, xmlDoc, "tags", m_tags);
		HdXmlUtils.AddItem(node, xmlDoc, "health_percentage", m_healthPercentage.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "comparison", m_comparison.ToString());
		
		return node;
	}

	public override string GetDebugText()
	{
		return string.Empty;
	}


	private void SharedInit()
	{
		m_healthPercentage = 0.0f;
	}
}
