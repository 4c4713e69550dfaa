using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Met once the configured delay has passed since the condition started.
/// </summary>
public class DelayCondition : HdEventCondition
{
	DelayConditionData mDelayData;
	float mElapsed;

	public DelayCondition(DelayConditionData data) : base(data)
	{
		mDelayData = data;
	}

	public override void Start()
	{
		// A repeated event starts its condition again, so the wait restarts from zero.
		mElapsed = 0f;
	}

	public override void Update(float deltaTime)
	{
		mElapsed += deltaTime;
	}

	public override bool IsMet()
	{
		return mElapsed >= mDelayData.Delay;
	}
}

/// <summary>
/// Editor-side data for a delay condition. It is serialized to XML as a "delay" element, in
/// seconds.
/// </summary>
public class DelayConditionData : HdEventConditionData
{
	[SerializeField]
	private float m_delay;

	public static string TypeName { get { return "DelayCondition"; } }
	public override string Type    { get { return TypeName; } }

	public float Delay { get { return m_delay; } }

	public DelayConditionData()
	{
	}

	public static DelayConditionData Creator()
	{
		return ScriptableObject.CreateInstance<DelayConditionData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new DelayCondition(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);
		m_delay = HdXmlUtils.GetFloat(node, "delay", 0f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);

		HdXmlUtils.AddItem(node, xmlDoc, "delay", m_delay.ToString());

		return node;
	}

	public override string GetDebugText()
	{
		return string.Format("Wait {0}s", m_delay);
	}
}

/// <summary>
/// Compares the number of enemies alive in the level against the configured count.
/// </summary>
public class EnemyCount : HdEventCondition
{
	EnemyCountData mCountData;

	public EnemyCount(EnemyCountData data) : base(data)
	{
		mCountData = data;
	}

	public override bool IsMet()
	{
		return HdMaths.Compare(Scene.AliveEnemyCount, mCountData.Comparison, mCountData.Count);
	}
}

/// <summary>
/// Editor-side data shared by the conditions that compare a number against a count: "count" and
/// "comparison".
/// </summary>
public abstract class CountConditionData : HdEventConditionData
{
	[SerializeField]
	private int m_count;

	[SerializeField]
	private HdMaths.Comparison m_comparison;

	public int                Count      { get { return m_count; } }
	public HdMaths.Comparison Comparison { get { return m_comparison; } }

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);
		m_count = HdXmlUtils.GetInt(node, "count", 0);
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "comparison", HdMaths.Comparison.EqualTo.ToString()), out m_comparison);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);

		HdXmlUtils.AddItem(node, xmlDoc, "count", m_count.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "comparison", m_comparison.ToString());

		return node;
	}
}

/// <summary>
/// Editor-side data for the alive enemy count condition: "count" and "comparison".
/// </summary>
public class EnemyCountData : CountConditionData
{
	public static string TypeName { get { return "EnemyCount"; } }
	public override string Type    { get { return TypeName; } }

	public EnemyCountData()
	{
	}

	public static EnemyCountData Creator()
	{
		return ScriptableObject.CreateInstance<EnemyCountData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new EnemyCount(this);
	}

	public override string GetDebugText()
	{
		return string.Format("Enemies {0} {1}", Comparison, Count);
	}
}

/// <summary>
/// Met while the player is in the named state.
/// </summary>
public class PlayerState : HdEventCondition
{
	PlayerStateData mStateData;

	public PlayerState(PlayerStateData data) : base(data)
	{
		mStateData = data;
	}

	public override bool IsMet()
	{
		return Scene.Exists() && Scene.Player != null && Scene.Player.IsInState(mStateData.StateName);
	}
}

/// <summary>
/// Editor-side data for a player state condition: "state" names one of the player's states.
/// </summary>
public class PlayerStateData : HdEventConditionData
{
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.PlayerStates)]
	private string m_state;

	public static string TypeName { get { return "PlayerState"; } }
	public override string Type    { get { return TypeName; } }

	public string StateName { get { return m_state; } }

	public PlayerStateData()
	{
	}

	public static PlayerStateData Creator()
	{
		return ScriptableObject.CreateInstance<PlayerStateData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new PlayerState(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);
		m_state = HdXmlUtils.GetString(node, "state", string.Empty);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);

		HdXmlUtils.AddItem(node, xmlDoc, "state", m_state);

		return node;
	}

	public override string GetDebugText()
	{
		return string.Format("Player is {0}", m_state);
	}
}

/// <summary>
/// Base of the conditions that read a mission statistic when they are asked. Before a mission
/// has its statistics the value reads as zero.
/// </summary>
public abstract class MissionStatisticCondition : HdEventCondition
{
	public MissionStatisticCondition(HdEventConditionData data) : base(data)
	{
	}

	protected static MissionStatistics Statistics
	{
		get { return Main.Exists ? Main.Instance.Statistics.missionStatistics : null; }
	}
}

/// <summary>
/// Met once the listed friends have died, each the configured number of times; a friend flagged
/// mission-critical only counts while it is critical.
/// </summary>
public class FriendCount : HdEventCondition
{
	FriendCountData mFriendData;
	WinLossCondition mWinLoss;
	bool mIsMet;

	public FriendCount(FriendCountData data) : base(data)
	{
		mFriendData = data;
	}

	public override void Start()
	{
		mIsMet = false;
		// WinLossCondition counts its entries down, so each start gets fresh copies of the data.
		List<FriendCountData.FriendTypeCount> friends = mFriendData.Friends.Select(f => f.Clone()).ToList();
		mWinLoss = new WinLossCondition();
		mWinLoss.SetFriend(friends);
		Main.Instance.Statistics.missionStatistics.RegisterOnKill(OnKill, true);
	}

	public override void Destroy()
	{
		Main.Instance.Statistics.missionStatistics.RegisterOnKill(OnKill, false);
	}

	public override bool IsMet()
	{
		return mIsMet;
	}

	private void OnKill(Character damager, Character victim, DamageInfo info)
	{
		if (mWinLoss.OnKill(damager, victim, info))
		{
			mIsMet = true;
		}
	}
}

/// <summary>
/// Editor-side data for a friend death condition: a "friends" list of "friend" elements, each
/// with "id", "count" and "check_mission_critical".
/// </summary>
public class FriendCountData : HdEventConditionData
{
	[System.Serializable]
	public class FriendTypeCount
	{
		[Dropdown(DropdownAttribute.Type.NPCs)]
		public string m_FriendID;
		public int mCount;
		public bool m_checkMissionCritcal;

		public FriendTypeCount Clone()
		{
			return (FriendTypeCount)MemberwiseClone();
		}
	}

	[SerializeField]
	private List<FriendTypeCount> m_friends = new List<FriendTypeCount>();

	public static string TypeName { get { return "FriendCount"; } }
	public override string Type    { get { return TypeName; } }

	public List<FriendTypeCount> Friends { get { return m_friends; } }

	public FriendCountData()
	{
	}

	public static FriendCountData Creator()
	{
		return ScriptableObject.CreateInstance<FriendCountData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new FriendCount(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);
		m_friends.Clear();
		XmlNode friendsNode = node["friends"];
		if (friendsNode == null)
		{
			return;
		}
		for (XmlNode child = friendsNode.FirstChild; child != null; child = child.NextSibling)
		{
			if (child.Name != "friend")
			{
				continue;
			}
			FriendTypeCount friend = new FriendTypeCount();
			friend.m_FriendID = HdXmlUtils.GetString(child, "id", string.Empty);
			friend.mCount = HdXmlUtils.GetInt(child, "count", 1);
			friend.m_checkMissionCritcal = HdXmlUtils.GetBool(child, "check_mission_critical", false);
			m_friends.Add(friend);
		}
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);

		XmlNode friendsNode = HdXmlUtils.AddItem(node, xmlDoc, "friends", (string)null);
		foreach (FriendTypeCount friend in m_friends)
		{
			XmlNode friendNode = HdXmlUtils.AddItem(friendsNode, xmlDoc, "friend", (string)null);
			HdXmlUtils.AddItem(friendNode, xmlDoc, "id", friend.m_FriendID);
			HdXmlUtils.AddItem(friendNode, xmlDoc, "count", friend.mCount.ToString());
			HdXmlUtils.AddItem(friendNode, xmlDoc, "check_mission_critical", friend.m_checkMissionCritcal.ToString());
		}

		return node;
	}

	public override string GetDebugText()
	{
		return string.Format("Friends dead {0}", string.Join(",", m_friends.Select(f => f.m_FriendID + "x" + f.mCount).ToArray()));
	}
}

/// <summary>
/// Met when the configured number of destructibles of one kind, and with the tag if one is given,
/// have been destroyed.
/// </summary>
public class DestructibleCount : HdEventCondition
{
	DestructibleCountData mDestructibleData;
	WinLossCondition mWinLoss;
	bool mIsMet;

	public DestructibleCount(DestructibleCountData data) : base(data)
	{
		mDestructibleData = data;
	}

	public override void Start()
	{
		mIsMet = false;
		mWinLoss = new WinLossCondition();
		mWinLoss.SetDestructible(mDestructibleData.DestructibleType, mDestructibleData.Count, mDestructibleData.Tag);
		Main.Instance.Events.onDestroy += OnDestroyed;
	}

	public override void Destroy()
	{
		Main.Instance.Events.onDestroy -= OnDestroyed;
	}

	public override bool IsMet()
	{
		return mIsMet;
	}

	private void OnDestroyed(Character source, Destructible destructible, DamageInfo info)
	{
		if (mWinLoss.OnDestroyed(destructible))
		{
			mIsMet = true;
		}
	}
}

/// <summary>
/// Editor-side data for a destroyed objects condition: "destructible_type", "count" and "tag".
/// </summary>
public class DestructibleCountData : HdEventConditionData
{
	public enum eDestructibleType
	{
		Barrel,
		Car
	}

	[SerializeField]
	private eDestructibleType m_destructibleType;

	[SerializeField]
	private int m_count;

	[SerializeField]
	private string m_tag;

	public static string TypeName { get { return "DestructibleCount"; } }
	public override string Type    { get { return TypeName; } }

	public eDestructibleType DestructibleType { get { return m_destructibleType; } }
	public int               Count            { get { return m_count; } }
	public string            Tag              { get { return m_tag; } }

	public DestructibleCountData()
	{
	}

	public static DestructibleCountData Creator()
	{
		return ScriptableObject.CreateInstance<DestructibleCountData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new DestructibleCount(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "destructible_type", eDestructibleType.Barrel.ToString()), out m_destructibleType);
		m_count = HdXmlUtils.GetInt(node, "count", 0);
		m_tag = HdXmlUtils.GetString(node, "tag", string.Empty);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);

		HdXmlUtils.AddItem(node, xmlDoc, "destructible_type", m_destructibleType.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "count", m_count.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "tag", m_tag);

		return node;
	}

	public override string GetDebugText()
	{
		return string.Format("{0} {1} destroyed", m_count, m_destructibleType);
	}
}

/// <summary>
/// Compares the kills of one enemy type ("Any" for every type) against the configured count, and
/// can show the count on the HUD's objective.
/// </summary>
public class EnemyCountByType : HdEventCondition
{
	EnemyCountByTypeData mCountData;
	WinLossCondition mWinLoss;
	bool mIsMet;

	public EnemyCountByType(EnemyCountByTypeData data) : base(data)
	{
		mCountData = data;
	}

	public override void Start()
	{
		mIsMet = false;
		mWinLoss = new WinLossCondition(mCountData.Count, mCountData.Comparison);
		mWinLoss.SetEnemy(mCountData.EnemyType, mCountData.DisplayKillCount, mCountData.IsEndoWalker);
		Main.Instance.Statistics.missionStatistics.RegisterOnKill(OnKill, true);
		if (mCountData.DisplayKillCount)
		{
			Main.Instance.Nui.hud.ShowKillCounter(mCountData.Count, mCountData.EnemyType);
		}
	}

	public override void Destroy()
	{
		Main.Instance.Statistics.missionStatistics.RegisterOnKill(OnKill, false);
	}

	public override bool IsMet()
	{
		return mIsMet;
	}

	private void OnKill(Character damager, Character victim, DamageInfo info)
	{
		if (mWinLoss.OnKill(damager, victim, info))
		{
			mIsMet = true;
		}
	}
}

/// <summary>
/// Editor-side data for a kill count condition: "enemy_type", "count", "comparison",
/// "display_kill_count" and "endo_walker" (counts melee walkers whatever the type).
/// </summary>
public class EnemyCountByTypeData : HdEventConditionData
{
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.Enemies)]
	private string m_enemyType;

	[SerializeField]
	private int m_count;

	[SerializeField]
	private HdMaths.Comparison m_comparison;

	[SerializeField]
	private bool m_displayKillCount;

	[SerializeField]
	private bool m_isEndoWalker;

	public static string TypeName { get { return "EnemyCountByType"; } }
	public override string Type    { get { return TypeName; } }

	public string             EnemyType        { get { return m_enemyType; } }
	public int                Count            { get { return m_count; } }
	public HdMaths.Comparison Comparison       { get { return m_comparison; } }
	public bool               DisplayKillCount { get { return m_displayKillCount; } }
	public bool               IsEndoWalker     { get { return m_isEndoWalker; } }

	public EnemyCountByTypeData()
	{
	}

	public static EnemyCountByTypeData Creator()
	{
		return ScriptableObject.CreateInstance<EnemyCountByTypeData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new EnemyCountByType(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);
		m_enemyType = HdXmlUtils.GetString(node, "enemy_type", "Any");
		m_count = HdXmlUtils.GetInt(node, "count", 0);
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "comparison", HdMaths.Comparison.EqualTo.ToString()), out m_comparison);
		m_displayKillCount = HdXmlUtils.GetBool(node, "display_kill_count", false);
		m_isEndoWalker = HdXmlUtils.GetBool(node, "endo_walker", false);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);

		HdXmlUtils.AddItem(node, xmlDoc, "enemy_type", m_enemyType);
		HdXmlUtils.AddItem(node, xmlDoc, "count", m_count.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "comparison", m_comparison.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "display_kill_count", m_displayKillCount.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "endo_walker", m_isEndoWalker.ToString());

		return node;
	}

	public override string GetDebugText()
	{
		return string.Format("{0} kills {1} {2}", m_enemyType, m_comparison, m_count);
	}
}

/// <summary>
/// Compares the mission's head shots against the configured count.
/// </summary>
public class HeadShotCounter : MissionStatisticCondition
{
	HeadShotCounterData mCountData;

	public HeadShotCounter(HeadShotCounterData data) : base(data)
	{
		mCountData = data;
	}

	public override bool IsMet()
	{
		int headShots = Statistics != null ? Statistics.headShots : 0;
		return HdMaths.Compare(headShots, mCountData.Comparison, mCountData.Count);
	}
}

/// <summary>
/// Editor-side data for the head shot condition: "count" and "comparison".
/// </summary>
public class HeadShotCounterData : CountConditionData
{
	public static string TypeName { get { return "HeadShotCounter"; } }
	public override string Type    { get { return TypeName; } }

	public HeadShotCounterData()
	{
	}

	public static HeadShotCounterData Creator()
	{
		return ScriptableObject.CreateInstance<HeadShotCounterData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new HeadShotCounter(this);
	}

	public override string GetDebugText()
	{
		return string.Format("Head shots {0} {1}", Comparison, Count);
	}
}

/// <summary>
/// Compares the kills made with the secondary weapon, of one enemy type or "Any", against the
/// configured count.
/// </summary>
public class SecondaryKillCount : MissionStatisticCondition
{
	SecondaryKillCountData mCountData;

	public SecondaryKillCount(SecondaryKillCountData data) : base(data)
	{
		mCountData = data;
	}

	public override bool IsMet()
	{
		int kills = 0;
		if (Statistics != null)
		{
			kills = mCountData.EnemyType == "Any" ? Statistics.totalSecondaryWeaponkills : Statistics.GetSecondaryKillsByType(mCountData.EnemyType);
		}
		return HdMaths.Compare(kills, mCountData.Comparison, mCountData.Count);
	}
}

/// <summary>
/// Editor-side data for the secondary weapon kill condition: "enemy_type", "count" and
/// "comparison".
/// </summary>
public class SecondaryKillCountData : HdEventConditionData
{
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.Enemies)]
	private string m_enemyType;

	[SerializeField]
	private int m_count;

	[SerializeField]
	private HdMaths.Comparison m_comparison;

	public static string TypeName { get { return "SecondaryKillCount"; } }
	public override string Type    { get { return TypeName; } }

	public string             EnemyType  { get { return m_enemyType; } }
	public int                Count      { get { return m_count; } }
	public HdMaths.Comparison Comparison { get { return m_comparison; } }

	public SecondaryKillCountData()
	{
	}

	public static SecondaryKillCountData Creator()
	{
		return ScriptableObject.CreateInstance<SecondaryKillCountData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new SecondaryKillCount(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);
		m_enemyType = HdXmlUtils.GetString(node, "enemy_type", "Any");
		m_count = HdXmlUtils.GetInt(node, "count", 0);
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "comparison", HdMaths.Comparison.EqualTo.ToString()), out m_comparison);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);

		HdXmlUtils.AddItem(node, xmlDoc, "enemy_type", m_enemyType);
		HdXmlUtils.AddItem(node, xmlDoc, "count", m_count.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "comparison", m_comparison.ToString());

		return node;
	}

	public override string GetDebugText()
	{
		return string.Format("{0} secondary kills {1} {2}", m_enemyType, m_comparison, m_count);
	}
}

/// <summary>
/// Compares the enemies killed by explosions against the configured count.
/// </summary>
public class ExplosionKillCount : MissionStatisticCondition
{
	ExplosionKillCountData mCountData;

	public ExplosionKillCount(ExplosionKillCountData data) : base(data)
	{
		mCountData = data;
	}

	public override bool IsMet()
	{
		int kills = Statistics != null ? Statistics.enemiesKilledByExplosion : 0;
		return HdMaths.Compare(kills, mCountData.Comparison, mCountData.Count);
	}
}

/// <summary>
/// Editor-side data for the explosion kill condition: "count" and "comparison".
/// </summary>
public class ExplosionKillCountData : CountConditionData
{
	public static string TypeName { get { return "ExplosionKillCount"; } }
	public override string Type    { get { return TypeName; } }

	public ExplosionKillCountData()
	{
	}

	public static ExplosionKillCountData Creator()
	{
		return ScriptableObject.CreateInstance<ExplosionKillCountData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new ExplosionKillCount(this);
	}

	public override string GetDebugText()
	{
		return string.Format("Explosion kills {0} {1}", Comparison, Count);
	}
}

/// <summary>
/// Compares the player's accuracy this mission, from 0 to 1, against the configured value, and
/// can keep it shown on the HUD's objective.
/// </summary>
public class PlayerAccuracy : MissionStatisticCondition
{
	PlayerAccuracyData mAccuracyData;

	public PlayerAccuracy(PlayerAccuracyData data) : base(data)
	{
		mAccuracyData = data;
	}

	public override void Update(float deltaTime)
	{
		if (mAccuracyData.DisplayAccuracy && Main.Instance.Nui.hud != null)
		{
			Main.Instance.Nui.hud.UpdatePlayerAccuracy();
		}
	}

	public override bool IsMet()
	{
		float accuracy = Statistics != null ? Statistics.accuracy : 0f;
		return HdMaths.Compare(accuracy, mAccuracyData.Comparison, mAccuracyData.Accuracy);
	}
}

/// <summary>
/// Editor-side data for the accuracy condition: "accuracy" (0 to 1), "comparison" and
/// "display_accuracy".
/// </summary>
public class PlayerAccuracyData : HdEventConditionData
{
	[SerializeField]
	private float m_accuracy;

	[SerializeField]
	private HdMaths.Comparison m_comparison;

	[SerializeField]
	private bool m_displayAccuracy;

	public static string TypeName { get { return "PlayerAccuracy"; } }
	public override string Type    { get { return TypeName; } }

	public float              Accuracy        { get { return m_accuracy; } }
	public HdMaths.Comparison Comparison      { get { return m_comparison; } }
	public bool               DisplayAccuracy { get { return m_displayAccuracy; } }

	public PlayerAccuracyData()
	{
	}

	public static PlayerAccuracyData Creator()
	{
		return ScriptableObject.CreateInstance<PlayerAccuracyData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new PlayerAccuracy(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);
		m_accuracy = HdXmlUtils.GetFloat(node, "accuracy", 0f);
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "comparison", HdMaths.Comparison.GreaterThanOrEqualTo.ToString()), out m_comparison);
		m_displayAccuracy = HdXmlUtils.GetBool(node, "display_accuracy", false);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);

		HdXmlUtils.AddItem(node, xmlDoc, "accuracy", m_accuracy.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "comparison", m_comparison.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "display_accuracy", m_displayAccuracy.ToString());

		return node;
	}

	public override string GetDebugText()
	{
		return string.Format("Accuracy {0} {1}", m_comparison, m_accuracy);
	}
}

/// <summary>
/// Compares the robots dismembered this mission against the configured count.
/// </summary>
public class DismemberCount : MissionStatisticCondition
{
	DismemberCountData mCountData;

	public DismemberCount(DismemberCountData data) : base(data)
	{
		mCountData = data;
	}

	public override bool IsMet()
	{
		int dismembered = Statistics != null ? Statistics.robotsDismembered : 0;
		return HdMaths.Compare(dismembered, mCountData.Comparison, mCountData.Count);
	}
}

/// <summary>
/// Editor-side data for the dismember condition: "count" and "comparison".
/// </summary>
public class DismemberCountData : CountConditionData
{
	public static string TypeName { get { return "DismemberCount"; } }
	public override string Type    { get { return TypeName; } }

	public DismemberCountData()
	{
	}

	public static DismemberCountData Creator()
	{
		return ScriptableObject.CreateInstance<DismemberCountData>();
	}

	public override HdEventCondition CreateRunTimeEntity()
	{
		return new DismemberCount(this);
	}

	public override string GetDebugText()
	{
		return string.Format("Dismembered {0} {1}", Comparison, Count);
	}
}

/// <summary>
/// Compares the health, in percent, of the living characters that carry one of the tags against
/// the configured percentage. With several such characters their average is compared; with none
/// the condition is not met.
/// </summary>
public class SpecificEnemyHealth : HdEventCondition
{
	SpecificEnemyHealthData mHealthData;
	string[] mTags;

	public SpecificEnemyHealth(SpecificEnemyHealthData data) : base(data)
	{
		mHealthData = data;
		mTags = string.IsNullOrEmpty(data.Tags) ? new string[0] : data.Tags.Split(',').Select(t => t.Trim()).ToArray();
	}

	public override bool IsMet()
	{
		List<Character> tagged = Scene.CharsAll.Where(c => c.IsAlive() && mTags.Any(t => c.ContainsCharacterTag(t))).ToList();
		if (tagged.Count == 0)
		{
			return false;
		}
		float health = tagged.Average(c => c.HealthPercentage);
		return HdMaths.Compare(health, mHealthData.Comparison, mHealthData.HealthPercentage);
	}
}
