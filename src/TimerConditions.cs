/*
 * Timer-based event condition in two parts. The data class holds a timer name, a comparison and a
 * time. It reads and writes these as XML and creates the runtime condition. The runtime condition
 * compares the current mission's named timer against the stored time each time IsMet is called.
 */
using UnityEngine;
using System.Xml;

public class TimerCondition : HdEventCondition
{
	TimerConditionData mTimerData;
	
	public TimerCondition(TimerConditionData data) : base(data)
	{
		mTimerData = data;
	}
	
	public override bool IsMet()
	{
		// Reads the timer live from the current mission, so the result can change between calls.
		float timerVal = Singleton<MissionManager>.Instance.CurrentMission.GetTimerValue(mTimerData.TimerName);
		// The timer value is the left operand and TimeValue is the right one.
		if(HdMaths.Compare(timerVal, mTimerData.Comparison, mTimerData.TimeValue))
		{
			return true;
		}
		
		return false;
	}

	
}

public class TimerConditionData : HdEventConditionData
{
	[SerializeField]
	private Mission1.eTimerName m_timerName;
	
	[SerializeField]
	private HdMaths.Comparison m_comparison;
	
	[SerializeField]
	private float m_time;

	public static string TypeName { get { return "TimerCondition"; } }
	public override string Type    { get { return TypeName; } }
	
	public float         TimeValue { get { return m_time; } }
	public HdMaths.Comparison Comparison { get { return m_comparison; } }
	public Mission1.eTimerName      TimerName  { get { return m_timerName; } }
	
	public TimerConditionData()
	{
		
	}
	
	public static TimerConditionData Creator()
	{
		return ScriptableObject.CreateInstance<TimerConditionData>();
	}
	
	public override HdEventCondition CreateRunTimeEntity()
	{
		return new TimerCondition(this);
	}
	
	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);
		// Comparison defaults to EqualTo when the item is missing. With a float timer, EqualTo
		// holds only when the values match exactly.
		EnumUtils.stringToEnum(
		    HdXmlUtils.GetString(node, "comparison", HdMaths.Comparison.EqualTo.ToString()),
		    out m_comparison);
		m_time = HdXmlUtils.GetFloat(node, "time", 0f);
		// The timer name is parsed from an empty string when "timername" is absent.
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "timername", string.Empty), out m_timerName); 
	}
	
	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		
		// Writes the same three keys that ParseNode reads, so data saved here parses back.
		HdXmlUtils.AddItem(node, xmlDoc, "time", m_time.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "comparison", m_comparison.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "timername", m_timerName.ToString());
		
		return node;
	}

	public override string GetDebugText()
	{
		return string.Empty;
	}
}
