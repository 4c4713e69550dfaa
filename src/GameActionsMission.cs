using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Ends the mission: a success completes it, any other reason fails it.
/// </summary>
public class MissionComplete : HdEventAction
{
	public MissionComplete(MissionCompleteData data)
		: base(data)
	{ }

	public override void Start()
	{
		// mData is the data this action was built from in CreateRunTimeEntity, so the cast gives
		// this type; the same holds in every action below.
		MissionCompleteData data = (mData as MissionCompleteData);
		Mission1 mission = Singleton<MissionManager>.Instance.CurrentMission;
		// Any reason that IsSuccess accepts completes the mission. Every other reason is passed on
		// as the failure reason.
		if (Mission1.IsSuccess(data.ExitReason))
		{
			mission.SetCompleted();
		}
		else
		{
			mission.SetMissionFailure(data.ExitReason);
		}
	}
}

/// <summary>
/// XML fields: "exit_reason", Success by default.
/// </summary>
public class MissionCompleteData : HdEventActionData
{
	[SerializeField]
	private Mission1.ExitReason m_exitReason = Mission1.ExitReason.Success;

	public MissionCompleteData()
	{ }

	/// <summary>
	/// ScriptableObject instances are made with CreateInstance, not new, which is why each data
	/// type here is created through its Creator.
	/// </summary>
	public static MissionCompleteData Creator()
	{
		return ScriptableObject.CreateInstance<MissionCompleteData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new MissionComplete(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_exitReason = Mission1.ExitReason.Success;
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "exit_reason", Mission1.ExitReason.Success.ToString()), out m_exitReason);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "exit_reason", m_exitReason.ToString());
		return node;
	}

	/// <summary>
	/// Hides the base TypeName. Type returns this same string, so an instance and its class report
	/// one name.
	/// </summary>
	public static new string TypeName
	{
		get { return "MissionComplete"; }
	}

	public override string Type
	{
		get { return MissionCompleteData.TypeName; }
	}

	public Mission1.ExitReason ExitReason { get { return m_exitReason; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_exitReason.ToString();
	}
}

/// <summary>
/// Moves the mission on to its next stage, and the player to that stage's covers: walking there,
/// or placed there at once.
/// </summary>
public class MoveToNextStage : HdEventAction
{
	public MoveToNextStage(MoveToNextStageData data)
		: base(data)
	{ }

	public override void Start()
	{
		MoveToNextStageData data = (mData as MoveToNextStageData);
		Mission1 mission = Singleton<MissionManager>.Instance.CurrentMission;
		// Read before IncrementStage so that onStageCompleted gets the stage just left. With stage
		// 2 current, it gets 2 and onStageStarted then gets 3.
		int finishedStage = mission.CurrentStage;
		mission.IncrementStage();
		Main.Instance.Events.onStageCompleted(finishedStage);

		// With no scene or no player, the move is skipped. The stage still advances and both stage
		// events still fire.
		if (Scene.Exists() && Scene.Player != null)
		{
			if (data.Teleport)
			{
				Scene.Player.TeleportToNextStage();
			}
			else
			{
				Scene.Player.MoveToNextStage();
			}
		}
		// Fires only after the move or teleport call has returned, and always with the stage that
		// IncrementStage produced.
		Main.Instance.Events.onStageStarted(mission.CurrentStage);
	}
}

/// <summary>
/// XML fields: "teleport".
/// </summary>
public class MoveToNextStageData : HdEventActionData
{
	[SerializeField]
	private bool m_teleport;

	public MoveToNextStageData()
	{ }

	public static MoveToNextStageData Creator()
	{
		return ScriptableObject.CreateInstance<MoveToNextStageData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new MoveToNextStage(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// A missing "teleport" makes the player walk to the next stage's covers.
		m_teleport = HdXmlUtils.GetBool(node, "teleport", false);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "teleport", m_teleport.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "MoveToNextStage"; }
	}

	public override string Type
	{
		get { return MoveToNextStageData.TypeName; }
	}

	public bool Teleport { get { return m_teleport; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_teleport ? "teleport" : string.Empty;
	}
}

/// <summary>
/// Gives the mission a time limit shown on the HUD. When it runs out before the mission is won,
/// the mission fails out of time; the action ends then, so its children follow the time-out.
/// </summary>
public class MissionTimer : HdEventAction
{
	private float mTimeLeft;

	public MissionTimer(MissionTimerData data)
		: base(data)
	{ }

	public override void Start()
	{
		MissionTimerData data = (mData as MissionTimerData);
		// Each start counts down from the data's time again; nothing carries over from an earlier
		// run.
		mTimeLeft = data.Time;
		// The countdown runs even when there is no HUD to show it.
		if (Main.Instance.Nui.hud != null)
		{
			Main.Instance.Nui.hud.ShowMissionObjectiveTimer(mTimeLeft);
		}
	}

	public override bool Update(float deltaTime)
	{
		mTimeLeft -= deltaTime;
		// The action keeps running while any time is left. At exactly zero, or on the first frame
		// past it, the action ends. A missing "time" parses to 0, so such a timer ends on its
		// first Update.
		if (mTimeLeft > 0f)
		{
			return false;
		}

		Mission1 mission = Singleton<MissionManager>.Instance.CurrentMission;
		// If the mission is already won when the clock runs out, it is left alone. Either way the
		// action returns true and ends.
		if (!mission.IsCompleted)
		{
			mission.SetMissionFailure(Mission1.ExitReason.FailureOutOfTime);
		}
		return true;
	}
}

/// <summary>
/// XML fields: "time" in seconds.
/// </summary>
public class MissionTimerData : HdEventActionData
{
	[SerializeField]
	private float m_time;

	public MissionTimerData()
	{ }

	public static MissionTimerData Creator()
	{
		return ScriptableObject.CreateInstance<MissionTimerData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new MissionTimer(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_time = HdXmlUtils.GetFloat(node, "time", 0f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "time", m_time.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "MissionTimer"; }
	}

	public override string Type
	{
		get { return MissionTimerData.TypeName; }
	}

	public float Time { get { return m_time; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0}s", m_time);
	}
}

/// <summary>
/// Creates a named mission timer that counts down from the configured time; timer conditions
/// read it.
/// </summary>
public class StartGlobalTimerAction : HdEventAction
{
	public StartGlobalTimerAction(StartGlobalTimerActionData data)
		: base(data)
	{ }

	public override void Start()
	{
		StartGlobalTimerActionData data = (mData as StartGlobalTimerActionData);
		Singleton<MissionManager>.Instance.CurrentMission.SetTimer(data.TimerName, data.Time);
	}
}

/// <summary>
/// XML fields: "timername" and "time".
/// </summary>
public class StartGlobalTimerActionData : HdEventActionData
{
	[SerializeField]
	private Mission1.eTimerName m_timerName;
	[SerializeField]
	private float m_time;

	public StartGlobalTimerActionData()
	{ }

	public static StartGlobalTimerActionData Creator()
	{
		return ScriptableObject.CreateInstance<StartGlobalTimerActionData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new StartGlobalTimerAction(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "timername", string.Empty), out m_timerName);
		m_time = HdXmlUtils.GetFloat(node, "time", 0f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "timername", m_timerName.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "time", m_time.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "StartGlobalTimerAction"; }
	}

	public override string Type
	{
		get { return StartGlobalTimerActionData.TypeName; }
	}

	public Mission1.eTimerName TimerName { get { return m_timerName; } }
	public float               Time      { get { return m_time; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} {1}s", m_timerName, m_time);
	}
}

/// <summary>
/// Stops a named mission timer where it is.
/// </summary>
public class StopGlobalTimer : HdEventAction
{
	public StopGlobalTimer(StopGlobalTimerData data)
		: base(data)
	{ }

	public override void Start()
	{
		StopGlobalTimerData data = (mData as StopGlobalTimerData);
		Singleton<MissionManager>.Instance.CurrentMission.StopTimer(data.TimerName);
	}
}

/// <summary>
/// XML fields: "timername".
/// </summary>
public class StopGlobalTimerData : HdEventActionData
{
	[SerializeField]
	private Mission1.eTimerName m_timerName;

	public StopGlobalTimerData()
	{ }

	public static StopGlobalTimerData Creator()
	{
		return ScriptableObject.CreateInstance<StopGlobalTimerData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new StopGlobalTimer(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "timername", string.Empty), out m_timerName);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "timername", m_timerName.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "StopGlobalTimer"; }
	}

	public override string Type
	{
		get { return StopGlobalTimerData.TypeName; }
	}

	public Mission1.eTimerName TimerName { get { return m_timerName; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_timerName.ToString();
	}
}

/// <summary>
/// Sets a named mission timer back to the configured time and runs it again.
/// </summary>
public class ResetGlobalTimer : HdEventAction
{
	public ResetGlobalTimer(ResetGlobalTimerData data)
		: base(data)
	{ }

	public override void Start()
	{
		ResetGlobalTimerData data = (mData as ResetGlobalTimerData);
		Singleton<MissionManager>.Instance.CurrentMission.ResetTimer(data.TimerName, data.Time);
	}
}

/// <summary>
/// XML fields: "timername" and "time".
/// </summary>
public class ResetGlobalTimerData : HdEventActionData
{
	[SerializeField]
	private Mission1.eTimerName m_timerName;
	[SerializeField]
	private float m_time;

	public ResetGlobalTimerData()
	{ }

	public static ResetGlobalTimerData Creator()
	{
		return ScriptableObject.CreateInstance<ResetGlobalTimerData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new ResetGlobalTimer(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "timername", string.Empty), out m_timerName);
		m_time = HdXmlUtils.GetFloat(node, "time", 0f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "timername", m_timerName.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "time", m_time.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "ResetGlobalTimer"; }
	}

	public override string Type
	{
		get { return ResetGlobalTimerData.TypeName; }
	}

	public Mission1.eTimerName TimerName { get { return m_timerName; } }
	public float               Time      { get { return m_time; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} {1}s", m_timerName, m_time);
	}
}

/// <summary>
/// Turns the fighting on or off: out of war state the enemies patrol and hold their fire.
/// </summary>
public class WarState : HdEventAction
{
	public WarState(WarStateData data)
		: base(data)
	{ }

	public override void Start()
	{
		WarStateData data = (mData as WarStateData);
		Scene.WarStateEnabled = data.Enabled;
	}
}

/// <summary>
/// XML fields: "enabled".
/// </summary>
public class WarStateData : HdEventActionData
{
	[SerializeField]
	private bool m_enabled;

	public WarStateData()
	{ }

	public static WarStateData Creator()
	{
		return ScriptableObject.CreateInstance<WarStateData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new WarState(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// A missing "enabled" turns war state on.
		m_enabled = HdXmlUtils.GetBool(node, "enabled", true);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "enabled", m_enabled.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "WarState"; }
	}

	public override string Type
	{
		get { return WarStateData.TypeName; }
	}

	public bool Enabled { get { return m_enabled; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_enabled.ToString();
	}
}

/// <summary>
/// Shows or hides the HUD's cover points.
/// </summary>
public class SetCoverPoints : HdEventAction
{
	public SetCoverPoints(SetCoverPointsData data)
		: base(data)
	{ }

	public override void Start()
	{
		SetCoverPointsData data = (mData as SetCoverPointsData);
		Main.Instance.Nui.hud.SetCoverPoints(data.Enabled);
	}
}

/// <summary>
/// XML fields: "enabled".
/// </summary>
public class SetCoverPointsData : HdEventActionData
{
	[SerializeField]
	private bool m_enabled;

	public SetCoverPointsData()
	{ }

	public static SetCoverPointsData Creator()
	{
		return ScriptableObject.CreateInstance<SetCoverPointsData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new SetCoverPoints(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// A missing "enabled" shows the cover points.
		m_enabled = HdXmlUtils.GetBool(node, "enabled", true);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "enabled", m_enabled.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "SetCoverPoints"; }
	}

	public override string Type
	{
		get { return SetCoverPointsData.TypeName; }
	}

	public bool Enabled { get { return m_enabled; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_enabled.ToString();
	}
}

/// <summary>
/// Hides, or shows again, one of the HUD's buttons. Hiding the secondary fire button also hides
/// the secondary weapon for the mission.
/// </summary>
public class HideButtonAction : HdEventAction
{
	public HideButtonAction(HideButtonActionData data)
		: base(data)
	{ }

	public override void Start()
	{
		HideButtonActionData data = (mData as HideButtonActionData);
		HudScreen hud = Main.Instance.Nui.hud;
		UIBaseButton button = null;
		switch (data.Button)
		{
		case HideButtonActionData.eButton.Fire:
			button = hud.FireButton;
			break;
		case HideButtonActionData.eButton.SecondaryFire:
			button = hud.SecondaryFireButton;
			// Set apart from the button lookup, so the mission flag follows Hide even when the HUD
			// returns no button.
			Singleton<MissionManager>.Instance.CurrentMission.mHideSecondaryWeapon = data.Hide;
			break;
		case HideButtonActionData.eButton.Reload:
			button = hud.ReloadButton;
			break;
		case HideButtonActionData.eButton.WeaponSwitch:
			button = hud.WeaponSwitchNextButton;
			break;
		case HideButtonActionData.eButton.Cover:
			button = hud.CoverButton;
			break;
		case HideButtonActionData.eButton.Medkit:
			button = hud.MedkitButton;
			break;
		case HideButtonActionData.eButton.ChangeCoverLeft:
			button = hud.changeCoverLeftButton;
			break;
		case HideButtonActionData.eButton.ChangeCoverRight:
			button = hud.changeCoverRightButton;
			break;
		}
		// A button value with no case leaves this null, and nothing is shown or hidden.
		if (button != null)
		{
			button.gameObject.SetActive(!data.Hide);
		}
	}
}

/// <summary>
/// XML fields: "button" and "hide".
/// </summary>
public class HideButtonActionData : HdEventActionData
{
	/// <summary>
	/// Unity stores a serialized enum field by its number, so inserting or reordering values
	/// changes what saved assets mean. The XML writes the names and is not affected.
	/// </summary>
	public enum eButton
	{
		Fire,
		SecondaryFire,
		Reload,
		WeaponSwitch,
		Cover,
		Medkit,
		ChangeCoverLeft,
		ChangeCoverRight
	}

	[SerializeField]
	private eButton m_button;
	[SerializeField]
	private bool m_hide;

	public HideButtonActionData()
	{ }

	public static HideButtonActionData Creator()
	{
		return ScriptableObject.CreateInstance<HideButtonActionData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new HideButtonAction(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// A missing "button" means the secondary fire button, and a missing "hide" hides it.
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "button", eButton.SecondaryFire.ToString()), out m_button);
		m_hide = HdXmlUtils.GetBool(node, "hide", true);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "button", m_button.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "hide", m_hide.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "HideButtonAction"; }
	}

	public override string Type
	{
		get { return HideButtonActionData.TypeName; }
	}

	public eButton Button { get { return m_button; } }
	public bool    Hide   { get { return m_hide; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} {1}", m_button, m_hide ? "hidden" : "shown");
	}
}

/// <summary>
/// Scales the damage the enemies deal for the rest of the mission.
/// </summary>
public class ModifyEnemyDamage : HdEventAction
{
	public ModifyEnemyDamage(ModifyEnemyDamageData data)
		: base(data)
	{ }

	public override void Start()
	{
		ModifyEnemyDamageData data = (mData as ModifyEnemyDamageData);
		// The modifier is replaced, not multiplied, so the last action to run decides the value.
		Singleton<MissionManager>.Instance.CurrentMission.EnemyDamageModifier = data.Modifier;
	}
}

/// <summary>
/// XML fields: "modifier", 1 for the data's damage.
/// </summary>
public class ModifyEnemyDamageData : HdEventActionData
{
	[SerializeField]
	private float m_modifier = 1f;

	public ModifyEnemyDamageData()
	{ }

	public static ModifyEnemyDamageData Creator()
	{
		return ScriptableObject.CreateInstance<ModifyEnemyDamageData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new ModifyEnemyDamage(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// A missing "modifier" gives 1, so the enemies deal their data's damage.
		m_modifier = HdXmlUtils.GetFloat(node, "modifier", 1f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "modifier", m_modifier.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "ModifyEnemyDamage"; }
	}

	public override string Type
	{
		get { return ModifyEnemyDamageData.TypeName; }
	}

	public float Modifier { get { return m_modifier; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("x{0}", m_modifier);
	}
}

/// <summary>
/// Sets the mission's accuracy modifiers for the enemies and the player; weapons already held
/// take the new values at once.
/// </summary>
public class ModifyAccuracy : HdEventAction
{
	public ModifyAccuracy(ModifyAccuracyData data)
		: base(data)
	{ }

	public override void Start()
	{
		ModifyAccuracyData data = (mData as ModifyAccuracyData);
		Mission1 mission = Singleton<MissionManager>.Instance.CurrentMission;
		// Stored on the mission before the scene check, so the values are set even when no player
		// exists.
		mission.EnemyAccuracyModifier = data.EnemyAccuracy;
		mission.PlayerAccuracyModifier = data.PlayerAccuracy;

		if (Scene.Exists() && Scene.Player != null)
		{
			// Only the weapons in the inventory at this moment are updated here.
			foreach (Weapon weapon in Scene.Player.inventory.weapons)
			{
				weapon.missionspecificAccuracyMod = data.PlayerAccuracy;
			}
		}
	}
}

/// <summary>
/// XML fields: "enemy_accuracy" and "player_accuracy", 1 for unchanged.
/// </summary>
public class ModifyAccuracyData : HdEventActionData
{
	[SerializeField]
	private float m_enemyAccuracy = 1f;
	[SerializeField]
	private float m_playerAccuracy = 1f;

	public ModifyAccuracyData()
	{ }

	public static ModifyAccuracyData Creator()
	{
		return ScriptableObject.CreateInstance<ModifyAccuracyData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new ModifyAccuracy(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// Missing attributes give 1, so each side keeps its accuracy as it is.
		m_enemyAccuracy = HdXmlUtils.GetFloat(node, "enemy_accuracy", 1f);
		m_playerAccuracy = HdXmlUtils.GetFloat(node, "player_accuracy", 1f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "enemy_accuracy", m_enemyAccuracy.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "player_accuracy", m_playerAccuracy.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "ModifyAccuracy"; }
	}

	public override string Type
	{
		get { return ModifyAccuracyData.TypeName; }
	}

	public float EnemyAccuracy  { get { return m_enemyAccuracy; } }
	public float PlayerAccuracy { get { return m_playerAccuracy; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("enemy x{0}, player x{1}", m_enemyAccuracy, m_playerAccuracy);
	}
}

/// <summary>
/// Scales the player's total health, and the health left with it.
/// </summary>
public class ModPlayerHealth : HdEventAction
{
	public ModPlayerHealth(ModPlayerHealthData data)
		: base(data)
	{ }

	public override void Start()
	{
		ModPlayerHealthData data = (mData as ModPlayerHealthData);
		// Without a scene or a player nothing is scaled, and the modifier is not kept for later.
		if (!Scene.Exists() || Scene.Player == null)
		{
			return;
		}
		Player player = Scene.Player;
		// Both values are scaled, so the share of health left stays the same: 60 of 100 with a
		// modifier of 1.5 becomes 90 of 150. Each run multiplies again, so two runs with a
		// modifier of 2 give four times the health.
		player.healthTotal *= data.Modifier;
		player.health *= data.Modifier;
	}
}

/// <summary>
/// XML fields: "modifier", 1 for unchanged.
/// </summary>
public class ModPlayerHealthData : HdEventActionData
{
	[SerializeField]
	private float m_modifier = 1f;

	public ModPlayerHealthData()
	{ }

	public static ModPlayerHealthData Creator()
	{
		return ScriptableObject.CreateInstance<ModPlayerHealthData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new ModPlayerHealth(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_modifier = HdXmlUtils.GetFloat(node, "modifier", 1f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "modifier", m_modifier.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "ModPlayerHealth"; }
	}

	public override string Type
	{
		get { return ModPlayerHealthData.TypeName; }
	}

	public float Modifier { get { return m_modifier; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("x{0}", m_modifier);
	}
}

/// <summary>
/// Shows a tutorial message and waits for its button; the game can stand still meanwhile.
/// </summary>
public class TutorialPopupEvent : HdEventAction
{
	private bool mClosed;

	public TutorialPopupEvent(TutorialPopupEventData data)
		: base(data)
	{ }

	public override void Start()
	{
		TutorialPopupEventData data = (mData as TutorialPopupEventData);
		HdLocalizationManager localization = Singleton<HdLocalizationManager>.Instance;
		// Reset here so that the action can run again after an earlier popup has closed.
		mClosed = false;
		// Pausing and unpausing test the same flag. A popup that paused the game resumes it on
		// close, and one that did not pause never touches the dialog pause.
		if (data.Pause)
		{
			TimeControl.Pause(true, TimeControl.PauseTypes.Dialog);
		}
		TutorialInfoPopup popup = TutorialInfoPopup.Open();
		popup.Init(localization.Localize(data.Title), localization.Localize(data.Text), localization.Localize(data.ButtonText), data.Speaker, OnClosed);
	}

	public override bool Update(float deltaTime)
	{
		// Finishes on the first Update after the popup's callback has set the flag.
		return mClosed;
	}

	/// <summary>
	/// Given to the popup as its close callback. It reads Pause from the data again, so the flag
	/// must not change while the popup is open, or the dialog pause is left on or undone unasked.
	/// </summary>
	private void OnClosed()
	{
		mClosed = true;
		if ((mData as TutorialPopupEventData).Pause)
		{
			TimeControl.Pause(false, TimeControl.PauseTypes.Dialog);
		}
	}
}

/// <summary>
/// XML fields: "title", "text" and "button" (localization keys), "speaker" and "pause".
/// </summary>
public class TutorialPopupEventData : HdEventActionData
{
	[SerializeField]
	private string m_title = string.Empty;
	[SerializeField]
	private string m_text = string.Empty;
	[SerializeField]
	private string m_buttonText = string.Empty;
	[SerializeField]
	private Tutorial.Speakers m_speaker;
	[SerializeField]
	private bool m_pause;

	public TutorialPopupEventData()
	{ }

	public static TutorialPopupEventData Creator()
	{
		return ScriptableObject.CreateInstance<TutorialPopupEventData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new TutorialPopupEvent(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// Missing attributes fall back to these keys, to Kim as the speaker, and to pausing the
		// game.
		m_title = HdXmlUtils.GetString(node, "title", "loc_message");
		m_text = HdXmlUtils.GetString(node, "text", string.Empty);
		m_buttonText = HdXmlUtils.GetString(node, "button", "generic_next");
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "speaker", Tutorial.Speakers.Kim.ToString()), out m_speaker);
		m_pause = HdXmlUtils.GetBool(node, "pause", true);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "title", m_title);
		HdXmlUtils.AddItem(node, xmlDoc, "text", m_text);
		HdXmlUtils.AddItem(node, xmlDoc, "button", m_buttonText);
		HdXmlUtils.AddItem(node, xmlDoc, "speaker", m_speaker.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "pause", m_pause.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "TutorialPopupEvent"; }
	}

	public override string Type
	{
		get { return TutorialPopupEventData.TypeName; }
	}

	public string            Title      { get { return m_title; } }
	public string            Text       { get { return m_text; } }
	public string            ButtonText { get { return m_buttonText; } }
	public Tutorial.Speakers Speaker    { get { return m_speaker; } }
	public bool              Pause      { get { return m_pause; } }

	protected override void DebugBuildText()
	{
		// Shows the localization key, not the localized text.
		m_debugText = m_text;
	}
}

/// <summary>
/// Does nothing when it runs: the level reads its delay, on an event at the top of the mission,
/// to wait before it starts.
/// </summary>
public class StartDelay : HdEventAction
{
	public StartDelay(StartDelayData data)
		: base(data)
	{ }
}

/// <summary>
/// XML fields: "start_delay" in seconds.
/// </summary>
public class StartDelayData : HdEventActionData
{
	[SerializeField]
	private float m_startDelay;

	public StartDelayData()
	{ }

	public static StartDelayData Creator()
	{
		return ScriptableObject.CreateInstance<StartDelayData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new StartDelay(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// A missing attribute gives 1 second, while an instance made by Creator and never parsed
		// keeps 0.
		m_startDelay = HdXmlUtils.GetFloat(node, "start_delay", 1f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "start_delay", m_startDelay.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "StartDelay"; }
	}

	public override string Type
	{
		get { return StartDelayData.TypeName; }
	}

	public float StartDelay { get { return m_startDelay; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0}s", m_startDelay);
	}
}

/// <summary>
/// Gives the named destructibles of the level a tag, which destroyed-object conditions filter
/// on, and can mark them as targets on the HUD.
/// </summary>
public class TagDestructibles : HdEventAction
{
	public TagDestructibles(TagDestructiblesData data)
		: base(data)
	{ }

	public override void Start()
	{
		TagDestructiblesData data = (mData as TagDestructiblesData);
		// Split once here, because the Names getter splits the string again on every read.
		string[] names = data.Names;
		foreach (Destructible destructible in Singleton<MissionManager>.Instance.CurrentSceneInfo.DestructibleObjects)
		{
			// Names must match the object names exactly. A name shared by several destructibles
			// tags them all, and an empty list tags none. Null entries in the scene list are
			// skipped.
			if (destructible != null && names.Contains(destructible.name))
			{
				destructible.Tag = data.Tag;
				// Only the third flag comes from the data; the others are always passed false.
				destructible.SetTagInfo(false, false, data.ShowTargetTag, false, false);
			}
		}
	}
}

/// <summary>
/// XML fields: "names" (comma-separated object names), "tag" and "show_target_tag".
/// </summary>
public class TagDestructiblesData : HdEventActionData
{
	[SerializeField]
	private string m_names = string.Empty;
	[SerializeField]
	private string m_tag = string.Empty;
	[SerializeField]
	private bool m_showTargetTag;

	public TagDestructiblesData()
	{ }

	public static TagDestructiblesData Creator()
	{
		return ScriptableObject.CreateInstance<TagDestructiblesData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new TagDestructibles(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_names = HdXmlUtils.GetString(node, "names", string.Empty);
		m_tag = HdXmlUtils.GetString(node, "tag", string.Empty);
		m_showTargetTag = HdXmlUtils.GetBool(node, "show_target_tag", false);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "names", m_names);
		HdXmlUtils.AddItem(node, xmlDoc, "tag", m_tag);
		HdXmlUtils.AddItem(node, xmlDoc, "show_target_tag", m_showTargetTag.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "TagDestructibles"; }
	}

	public override string Type
	{
		get { return TagDestructiblesData.TypeName; }
	}

	/// <summary>
	/// Builds a new array on every read, so keep the result rather than reading it in a loop.
	/// </summary>
	public string[] Names         { get { return GameActionUtils.SplitList(m_names); } }
	public string   Tag           { get { return m_tag; } }
	public bool     ShowTargetTag { get { return m_showTargetTag; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} as '{1}'", m_names, m_tag);
	}
}

/// <summary>
/// Shows a line of the mission's story: typed out as the objective, over the screen, or as an
/// alert.
/// </summary>
public class DisplayNarrative : HdEventAction
{
	public DisplayNarrative(DisplayNarrativeData data)
		: base(data)
	{ }

	public override void Start()
	{
		DisplayNarrativeData data = (mData as DisplayNarrativeData);
		// Localized up front for the two displays that show it. A display value with no case shows
		// nothing.
		string localized = Singleton<HdLocalizationManager>.Instance.Localize(data.Text);
		switch (data.Display)
		{
		case DisplayNarrativeData.eDisplay.Objective:
			Scene.inst.SetTypingObjText(localized);
			break;
		case DisplayNarrativeData.eDisplay.Overlay:
			// The overlay localizes the key itself.
			Main.Instance.Nui.hud.ShowOverlayText(data.Text);
			break;
		case DisplayNarrativeData.eDisplay.Alert:
			Main.Instance.Nui.hud.ShowAlertMessage(localized);
			break;
		}
	}
}

/// <summary>
/// XML fields: "text" (a localization key) and "display".
/// </summary>
public class DisplayNarrativeData : HdEventActionData
{
	/// <summary>
	/// Same rule as for eButton: the values are stored by number, so append new ones at the end.
	/// </summary>
	public enum eDisplay
	{
		Objective,
		Overlay,
		Alert
	}

	[SerializeField]
	private string m_text = string.Empty;
	[SerializeField]
	private eDisplay m_display;

	public DisplayNarrativeData()
	{ }

	public static DisplayNarrativeData Creator()
	{
		return ScriptableObject.CreateInstance<DisplayNarrativeData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new DisplayNarrative(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_text = HdXmlUtils.GetString(node, "text", string.Empty);
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "display", eDisplay.Objective.ToString()), out m_display);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "text", m_text);
		HdXmlUtils.AddItem(node, xmlDoc, "display", m_display.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "DisplayNarrative"; }
	}

	public override string Type
	{
		get { return DisplayNarrativeData.TypeName; }
	}

	public string   Text    { get { return m_text; } }
	public eDisplay Display { get { return m_display; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_text;
	}
}

/// <summary>
/// Slows or speeds up the game: for a while, as bullet time, or until changed again when no
/// duration is given.
/// </summary>
public class SetTimeScale : HdEventAction
{
	public SetTimeScale(SetTimeScaleData data)
		: base(data)
	{ }

	public override void Start()
	{
		SetTimeScaleData data = (mData as SetTimeScaleData);
		// Only a positive duration runs bullet time. Zero or below sets the scale with no end.
		// With the defaults, scale 1 and duration 0, this sets normal speed until changed.
		if (data.Duration > 0f)
		{
			Main.Instance.TimeControl.RunBulletTime(data.Duration, data.TimeScale);
		}
		else
		{
			TimeControl.TimeScale(data.TimeScale);
		}
	}
}

/// <summary>
/// XML fields: "time_scale" and "duration" in seconds.
/// </summary>
public class SetTimeScaleData : HdEventActionData
{
	[SerializeField]
	private float m_timeScale = 1f;
	[SerializeField]
	private float m_duration;

	public SetTimeScaleData()
	{ }

	public static SetTimeScaleData Creator()
	{
		return ScriptableObject.CreateInstance<SetTimeScaleData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new SetTimeScale(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_timeScale = HdXmlUtils.GetFloat(node, "time_scale", 1f);
		m_duration = HdXmlUtils.GetFloat(node, "duration", 0f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "time_scale", m_timeScale.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "duration", m_duration.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "SetTimeScale"; }
	}

	public override string Type
	{
		get { return SetTimeScaleData.TypeName; }
	}

	public float TimeScale { get { return m_timeScale; } }
	public float Duration  { get { return m_duration; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("x{0} for {1}s", m_timeScale, m_duration);
	}
}
