using System.Linq;
using System.Xml;
using UnityEngine;
using Zenmetor.SoundManager;

/// <summary>
/// Puts a copy of a prefab on every locator with one of the tags; the locator owns the copy.
/// </summary>
public class AttachPrefab : HdEventAction
{
	public AttachPrefab(AttachPrefabData data)
		: base(data)
	{ }

	public override void Start()
	{
		AttachPrefabData data = (mData as AttachPrefabData);
		// The path is under Resources, without its extension.
		GameObject prefab = Resources.Load(data.Prefab) as GameObject;
		HdDebug.Assert(prefab != null, string.Format("Cannot load prefab '{0}'.", data.Prefab));
		// The assert reports the bad path; this check still stops the action.
		if (prefab == null)
		{
			return;
		}

		foreach (Locator locator in GameActionUtils.FindLocators<Locator>(data.Tags))
		{
			// Each locator gets its own copy, and no matching locator means no copies.
			GameObject instance = Object.Instantiate(prefab) as GameObject;
			// The link hands the copy to the locator, which owns it from here on.
			GameObjectLocatorLink link = new GameObjectLocatorLink(instance, locator);
			locator.AddDynamicChild(link);
		}
	}
}

/// <summary>
/// XML fields: "prefab" (a path under Resources) and "tags".
/// </summary>
public class AttachPrefabData : HdEventActionData
{
	[SerializeField]
	private string m_prefab = string.Empty;
	[SerializeField]
	private string m_tags = string.Empty;

	public AttachPrefabData()
	{ }

	/// <summary>
	/// Data objects come from ScriptableObject.CreateInstance, as Unity requires for
	/// ScriptableObjects, not from the empty constructor.
	/// </summary>
	public static AttachPrefabData Creator()
	{
		return ScriptableObject.CreateInstance<AttachPrefabData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new AttachPrefab(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// Missing fields read as empty.
		m_prefab = HdXmlUtils.GetString(node, "prefab", string.Empty);
		m_tags = HdXmlUtils.GetString(node, "tags", string.Empty);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		// Fields are written under the same names ParseNode reads, so a round trip keeps them.
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "prefab", m_prefab);
		HdXmlUtils.AddItem(node, xmlDoc, "tags", m_tags);
		return node;
	}

	/// <summary>
	/// This hides the base TypeName, and Type returns it, so each instance reports this key.
	/// </summary>
	public static new string TypeName
	{
		get { return "AttachPrefab"; }
	}

	public override string Type
	{
		get { return AttachPrefabData.TypeName; }
	}

	public string   Prefab { get { return m_prefab; } }
	/// <summary>
	/// The list is split anew on every read.
	/// </summary>
	public string[] Tags   { get { return GameActionUtils.SplitList(m_tags); } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} on {1}", m_prefab, m_tags);
	}
}

/// <summary>
/// Switches on, or off, the objects placed under the locators with one of the tags; the locators
/// stay, so a later action finds them again.
/// </summary>
public class ActivateDynamicObject : HdEventAction
{
	public ActivateDynamicObject(ActivateDynamicObjectData data)
		: base(data)
	{ }

	public override void Start()
	{
		ActivateDynamicObjectData data = (mData as ActivateDynamicObjectData);
		foreach (Locator locator in GameActionUtils.FindLocators<Locator>(data.Tags))
		{
			// Only direct children change; the locator stays active, so later actions still find
			// it.
			foreach (Transform child in locator.transform)
			{
				child.gameObject.SetActive(data.Active);
			}
		}
	}
}

/// <summary>
/// XML fields: "tags" and "active".
/// </summary>
public class ActivateDynamicObjectData : HdEventActionData
{
	[SerializeField]
	private string m_tags = string.Empty;
	[SerializeField]
	private bool m_active;

	public ActivateDynamicObjectData()
	{ }

	public static ActivateDynamicObjectData Creator()
	{
		return ScriptableObject.CreateInstance<ActivateDynamicObjectData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new ActivateDynamicObject(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_tags = HdXmlUtils.GetString(node, "tags", string.Empty);
		// A missing "active" reads as true, while a new asset starts at false.
		m_active = HdXmlUtils.GetBool(node, "active", true);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "tags", m_tags);
		// The value is written as "True" or "False".
		HdXmlUtils.AddItem(node, xmlDoc, "active", m_active.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "ActivateDynamicObject"; }
	}

	public override string Type
	{
		get { return ActivateDynamicObjectData.TypeName; }
	}

	public string[] Tags   { get { return GameActionUtils.SplitList(m_tags); } }
	public bool     Active { get { return m_active; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} {1}", m_tags, m_active);
	}
}

/// <summary>
/// Sets off the environment effects with one of the tags: their effects and actions are activated
/// as a task's are.
/// </summary>
public class TriggerEnvironmentEffect : HdEventAction
{
	public TriggerEnvironmentEffect(TriggerEnvironmentEffectData data)
		: base(data)
	{ }

	public override void Start()
	{
		TriggerEnvironmentEffectData data = (mData as TriggerEnvironmentEffectData);
		foreach (EnvironmentEffect effect in GameActionUtils.FindLocators<EnvironmentEffect>(data.Tags))
		{
			// The effect is activated first, because Unity sends no messages to inactive objects.
			effect.gameObject.SetActive(true);
			// DontRequireReceiver lets effects without OnActivate pass silently.
			effect.BroadcastMessage("OnActivate", SendMessageOptions.DontRequireReceiver);
		}
	}
}

/// <summary>
/// XML fields: "tags".
/// </summary>
public class TriggerEnvironmentEffectData : HdEventActionData
{
	[SerializeField]
	private string m_tags = string.Empty;

	public TriggerEnvironmentEffectData()
	{ }

	public static TriggerEnvironmentEffectData Creator()
	{
		return ScriptableObject.CreateInstance<TriggerEnvironmentEffectData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new TriggerEnvironmentEffect(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_tags = HdXmlUtils.GetString(node, "tags", string.Empty);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "tags", m_tags);
		return node;
	}

	public static new string TypeName
	{
		get { return "TriggerEnvironmentEffect"; }
	}

	public override string Type
	{
		get { return TriggerEnvironmentEffectData.TypeName; }
	}

	public string[] Tags { get { return GameActionUtils.SplitList(m_tags); } }

	protected override void DebugBuildText()
	{
		m_debugText = m_tags;
	}
}

/// <summary>
/// Switches off the named laser gate of the level, which lets the way through.
/// </summary>
public class DisableLaserGate : HdEventAction
{
	public DisableLaserGate(DisableLaserGateData data)
		: base(data)
	{ }

	public override void Start()
	{
		DisableLaserGateData data = (mData as DisableLaserGateData);
		// GameObject.Find sees only active objects, so a gate that is already off is not found and
		// the assert fires. When several objects share the name, the first found wins.
		GameObject gate = GameObject.Find(data.GateName);
		HdDebug.Assert(gate != null, string.Format("No laser gate '{0}'.", data.GateName));
		if (gate != null)
		{
			gate.SetActive(false);
		}
	}
}

/// <summary>
/// XML fields: "gate_name".
/// </summary>
public class DisableLaserGateData : HdEventActionData
{
	[SerializeField]
	private string m_gateName = string.Empty;

	public DisableLaserGateData()
	{ }

	public static DisableLaserGateData Creator()
	{
		return ScriptableObject.CreateInstance<DisableLaserGateData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new DisableLaserGate(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_gateName = HdXmlUtils.GetString(node, "gate_name", string.Empty);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "gate_name", m_gateName);
		return node;
	}

	public static new string TypeName
	{
		get { return "DisableLaserGate"; }
	}

	public override string Type
	{
		get { return DisableLaserGateData.TypeName; }
	}

	public string GateName { get { return m_gateName; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_gateName;
	}
}

/// <summary>
/// Outlines, or stops outlining, the locators with one of the tags, in a colour and blinking if
/// asked.
/// </summary>
public class HighlightObject : HdEventAction
{
	public HighlightObject(HighlightObjectData data)
		: base(data)
	{ }

	public override void Start()
	{
		HighlightObjectData data = (mData as HighlightObjectData);
		foreach (Locator locator in GameActionUtils.FindLocators<Locator>(data.Tags))
		{
			ObjectHighlight highlight = locator.GetComponent<ObjectHighlight>();
			if (highlight == null)
			{
				// The highlight is added on first use and reused after, so repeated actions drive
				// one highlight per locator.
				highlight = locator.gameObject.AddComponent<ObjectHighlight>();
			}
			highlight.Highlight(data.Highlight, data.Color, data.Blink, data.BlinkPeriod);
		}
	}
}

/// <summary>
/// XML fields: "tags", "highlight", "color" ("r, g, b, a"), "blink" and "blink_period".
/// </summary>
public class HighlightObjectData : HdEventActionData
{
	[SerializeField]
	private string m_tags = string.Empty;
	[SerializeField]
	private bool m_highlight;
	[SerializeField]
	private Color m_color = Color.white;
	[SerializeField]
	private bool m_blink;
	[SerializeField]
	private float m_blinkPeriod;

	public HighlightObjectData()
	{ }

	public static HighlightObjectData Creator()
	{
		return ScriptableObject.CreateInstance<HighlightObjectData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new HighlightObject(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_tags = HdXmlUtils.GetString(node, "tags", string.Empty);
		// A missing "highlight" reads as true, and a missing "blink_period" as 2 s, while a new
		// asset starts at 0.
		m_highlight = HdXmlUtils.GetBool(node, "highlight", true);
		m_color = HdXmlUtils.GetColor(node, "color", Color.white);
		m_blink = HdXmlUtils.GetBool(node, "blink", false);
		m_blinkPeriod = HdXmlUtils.GetFloat(node, "blink_period", 2f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "tags", m_tags);
		HdXmlUtils.AddItem(node, xmlDoc, "highlight", m_highlight.ToString());
		// The colour is written as a Vector4, so GetColor reads it back as "r, g, b, a".
		HdXmlUtils.AddItem(node, xmlDoc, "color", new Vector4(m_color.r, m_color.g, m_color.b, m_color.a));
		HdXmlUtils.AddItem(node, xmlDoc, "blink", m_blink.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "blink_period", m_blinkPeriod.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "HighlightObject"; }
	}

	public override string Type
	{
		get { return HighlightObjectData.TypeName; }
	}

	public string[] Tags        { get { return GameActionUtils.SplitList(m_tags); } }
	public bool     Highlight   { get { return m_highlight; } }
	public Color    Color       { get { return m_color; } }
	public bool     Blink       { get { return m_blink; } }
	public float    BlinkPeriod { get { return m_blinkPeriod; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} {1}", m_tags, m_highlight);
	}
}

/// <summary>
/// Shows or hides what the locators with one of the tags draw; the objects keep running.
/// </summary>
public class ShowHideLocatorObjects : HdEventAction
{
	public ShowHideLocatorObjects(ShowHideLocatorObjectsData data)
		: base(data)
	{ }

	public override void Start()
	{
		ShowHideLocatorObjectsData data = (mData as ShowHideLocatorObjectsData);
		foreach (Locator locator in GameActionUtils.FindLocators<Locator>(data.Tags))
		{
			// Inactive children are included, so their renderers are set too and keep that state
			// when switched on.
			foreach (Renderer renderer in locator.GetComponentsInChildren<Renderer>(true))
			{
				// Only renderers change; scripts and colliders carry on.
				renderer.enabled = data.Show;
			}
		}
	}
}

/// <summary>
/// XML fields: "tags" and "show".
/// </summary>
public class ShowHideLocatorObjectsData : HdEventActionData
{
	[SerializeField]
	private string m_tags = string.Empty;
	[SerializeField]
	private bool m_show;

	public ShowHideLocatorObjectsData()
	{ }

	public static ShowHideLocatorObjectsData Creator()
	{
		return ScriptableObject.CreateInstance<ShowHideLocatorObjectsData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new ShowHideLocatorObjects(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_tags = HdXmlUtils.GetString(node, "tags", string.Empty);
		m_show = HdXmlUtils.GetBool(node, "show", true);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "tags", m_tags);
		HdXmlUtils.AddItem(node, xmlDoc, "show", m_show.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "ShowHideLocatorObjects"; }
	}

	public override string Type
	{
		get { return ShowHideLocatorObjectsData.TypeName; }
	}

	public string[] Tags { get { return GameActionUtils.SplitList(m_tags); } }
	public bool     Show { get { return m_show; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} {1}", m_tags, m_show ? "shown" : "hidden");
	}
}

/// <summary>
/// Flies the camera along a camera path prefab to look at a locator picked by tag, holds, and
/// comes back; the action ends when the camera is back.
/// </summary>
public class CameraZoom : HdEventAction
{
	private bool mFinished;

	public CameraZoom(CameraZoomData data)
		: base(data)
	{ }

	public override void Start()
	{
		CameraZoomData data = (mData as CameraZoomData);
		// The flag is reset on each start, so a reused action waits again.
		mFinished = false;
		Locator focus = EventUtils.GetRandomLocator<Locator>(data.FocusTags, true);
		GameObject cameraPath = Resources.Load(data.CameraPath) as GameObject;
		HdDebug.Assert(focus != null && cameraPath != null, string.Format("Camera zoom needs a locator tagged '{0}' and the path '{1}'.", string.Join(",", data.FocusTags), data.CameraPath));
		if (focus == null || cameraPath == null)
		{
			// With nothing to fly to, the action ends on its first Update.
			mFinished = true;
			return;
		}
		// The camera calls back once it has returned; until then Update returns false.
		Scene.Camera.DoCameraZoom(focus.gameObject, cameraPath, data.JumpOnwards, data.JumpReturn, data.HoldTime, data.StartFromPlayer, data.ThirdPersonOnHold, () => mFinished = true);
	}

	public override bool Update(float deltaTime)
	{
		return mFinished;
	}
}

/// <summary>
/// XML fields: "focus_tags", "camera_path" (a prefab under Resources), "jump_onwards",
/// "jump_return", "hold_time", "start_from_player" and "third_person_on_hold".
/// </summary>
public class CameraZoomData : HdEventActionData
{
	[SerializeField]
	private string m_focusTags = string.Empty;
	[SerializeField]
	private string m_cameraPath = string.Empty;
	[SerializeField]
	private bool m_jumpOnwards;
	[SerializeField]
	private bool m_jumpReturn;
	[SerializeField]
	private float m_holdTime;
	[SerializeField]
	private bool m_startFromPlayer;
	[SerializeField]
	private bool m_thirdPersonOnHold;

	public CameraZoomData()
	{ }

	public static CameraZoomData Creator()
	{
		return ScriptableObject.CreateInstance<CameraZoomData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new CameraZoom(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_focusTags = HdXmlUtils.GetString(node, "focus_tags", string.Empty);
		m_cameraPath = HdXmlUtils.GetString(node, "camera_path", string.Empty);
		m_jumpOnwards = HdXmlUtils.GetBool(node, "jump_onwards", false);
		m_jumpReturn = HdXmlUtils.GetBool(node, "jump_return", false);
		// A missing "hold_time" reads as 1 s and a missing "start_from_player" as true; the other
		// flags default to false.
		m_holdTime = HdXmlUtils.GetFloat(node, "hold_time", 1f);
		m_startFromPlayer = HdXmlUtils.GetBool(node, "start_from_player", true);
		m_thirdPersonOnHold = HdXmlUtils.GetBool(node, "third_person_on_hold", false);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "focus_tags", m_focusTags);
		HdXmlUtils.AddItem(node, xmlDoc, "camera_path", m_cameraPath);
		HdXmlUtils.AddItem(node, xmlDoc, "jump_onwards", m_jumpOnwards.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "jump_return", m_jumpReturn.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "hold_time", m_holdTime.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "start_from_player", m_startFromPlayer.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "third_person_on_hold", m_thirdPersonOnHold.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "CameraZoom"; }
	}

	public override string Type
	{
		get { return CameraZoomData.TypeName; }
	}

	public string[] FocusTags         { get { return GameActionUtils.SplitList(m_focusTags); } }
	public string   CameraPath        { get { return m_cameraPath; } }
	public bool     JumpOnwards       { get { return m_jumpOnwards; } }
	public bool     JumpReturn        { get { return m_jumpReturn; } }
	public float    HoldTime          { get { return m_holdTime; } }
	public bool     StartFromPlayer   { get { return m_startFromPlayer; } }
	public bool     ThirdPersonOnHold { get { return m_thirdPersonOnHold; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("to {0} along {1}", m_focusTags, m_cameraPath);
	}
}

/// <summary>
/// Turns the camera to look at a locator picked by tag, holds the look, then hands the camera
/// back; the action ends when the camera is released.
/// </summary>
public class RotateCamera : HdEventAction
{
	private float mHoldLeft;

	public RotateCamera(RotateCameraData data)
		: base(data)
	{ }

	public override void Start()
	{
		RotateCameraData data = (mData as RotateCameraData);
		Locator target = EventUtils.GetRandomLocator<Locator>(data.TargetTags, true);
		HdDebug.Assert(target != null, string.Format("No locator tagged '{0}'.", string.Join(",", data.TargetTags)));
		// The time is blend plus hold, so the defaults 0.5 + 1 give 1.5 s. With no target it is 0,
		// and the first Update ends the action.
		mHoldLeft = target != null ? data.BlendTime + data.HoldTime : 0f;
		if (target != null)
		{
			Scene.Camera.SetLookAtOverride(target.gameObject, data.BlendTime);
		}
	}

	public override bool Update(float deltaTime)
	{
		mHoldLeft -= deltaTime;
		return mHoldLeft <= 0f;
	}

	public override void Destroy()
	{
		// The look is released with the same blend time, whether or not a target was found.
		Scene.Camera.SetLookAtOverride(null, (mData as RotateCameraData).BlendTime);
	}
}

/// <summary>
/// XML fields: "target_tags", "blend_time" and "hold_time" in seconds.
/// </summary>
public class RotateCameraData : HdEventActionData
{
	[SerializeField]
	private string m_targetTags = string.Empty;
	[SerializeField]
	private float m_blendTime;
	[SerializeField]
	private float m_holdTime;

	public RotateCameraData()
	{ }

	public static RotateCameraData Creator()
	{
		return ScriptableObject.CreateInstance<RotateCameraData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new RotateCamera(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_targetTags = HdXmlUtils.GetString(node, "target_tags", string.Empty);
		// The defaults are a 0.5 s blend and a 1 s hold.
		m_blendTime = HdXmlUtils.GetFloat(node, "blend_time", 0.5f);
		m_holdTime = HdXmlUtils.GetFloat(node, "hold_time", 1f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "target_tags", m_targetTags);
		HdXmlUtils.AddItem(node, xmlDoc, "blend_time", m_blendTime.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "hold_time", m_holdTime.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "RotateCamera"; }
	}

	public override string Type
	{
		get { return RotateCameraData.TypeName; }
	}

	public string[] TargetTags { get { return GameActionUtils.SplitList(m_targetTags); } }
	public float    BlendTime  { get { return m_blendTime; } }
	public float    HoldTime   { get { return m_holdTime; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("to {0}", m_targetTags);
	}
}

/// <summary>
/// Shakes the game camera.
/// </summary>
public class CameraShake : HdEventAction
{
	public CameraShake(CameraShakeData data)
		: base(data)
	{ }

	public override void Start()
	{
		CameraShakeData data = (mData as CameraShakeData);
		Scene.Camera.Shake(data.Time, data.Amplitude, data.Frequency, data.Decrease);
	}
}

/// <summary>
/// XML fields: "time", "amplitude", "frequency" and "decrease".
/// </summary>
public class CameraShakeData : HdEventActionData
{
	[SerializeField]
	private float m_time;
	[SerializeField]
	private float m_amplitude;
	[SerializeField]
	private float m_frequency;
	[SerializeField]
	private float m_decrease;

	public CameraShakeData()
	{ }

	public static CameraShakeData Creator()
	{
		return ScriptableObject.CreateInstance<CameraShakeData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new CameraShake(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// The defaults are 0.5 s, amplitude 1, frequency 40 and decrease 3.
		m_time = HdXmlUtils.GetFloat(node, "time", 0.5f);
		m_amplitude = HdXmlUtils.GetFloat(node, "amplitude", 1f);
		m_frequency = HdXmlUtils.GetFloat(node, "frequency", 40f);
		m_decrease = HdXmlUtils.GetFloat(node, "decrease", 3f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "time", m_time.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "amplitude", m_amplitude.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "frequency", m_frequency.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "decrease", m_decrease.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "CameraShake"; }
	}

	public override string Type
	{
		get { return CameraShakeData.TypeName; }
	}

	/// <summary>
	/// Inside this class, Time means this property, so UnityEngine.Time needs its full name here.
	/// </summary>
	public float Time      { get { return m_time; } }
	public float Amplitude { get { return m_amplitude; } }
	public float Frequency { get { return m_frequency; } }
	public float Decrease  { get { return m_decrease; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0}s", m_time);
	}
}

/// <summary>
/// Plays a music track: queued behind the current one, or in its place.
/// </summary>
public class PlayMusic : HdEventAction
{
	public PlayMusic(PlayMusicData data)
		: base(data)
	{ }

	public override void Start()
	{
		PlayMusicData data = (mData as PlayMusicData);
		// When this is false, the track is queued behind the current one.
		if (data.StopCurrent)
		{
			App.Instance.StopMusic();
		}
		App.Instance.PlayMusic(data.Music);
	}
}

/// <summary>
/// XML fields: "music" and "stop_current".
/// </summary>
public class PlayMusicData : HdEventActionData
{
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.BGM)]
	private string m_music = string.Empty;
	[SerializeField]
	private bool m_stopCurrent;

	public PlayMusicData()
	{ }

	public static PlayMusicData Creator()
	{
		return ScriptableObject.CreateInstance<PlayMusicData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new PlayMusic(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_music = HdXmlUtils.GetString(node, "music", string.Empty);
		// A missing "stop_current" reads as true, so by default the track replaces the current
		// one.
		m_stopCurrent = HdXmlUtils.GetBool(node, "stop_current", true);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "music", m_music);
		HdXmlUtils.AddItem(node, xmlDoc, "stop_current", m_stopCurrent.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "PlayMusic"; }
	}

	public override string Type
	{
		get { return PlayMusicData.TypeName; }
	}

	public string Music       { get { return m_music; } }
	public bool   StopCurrent { get { return m_stopCurrent; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_music;
	}
}

/// <summary>
/// Starts the level's ambient sound once the loading screen is gone.
/// </summary>
public class PlayLevelAmbientSound : HdEventAction
{
	public PlayLevelAmbientSound(PlayLevelAmbientSoundData data)
		: base(data)
	{ }

	public override void Start()
	{
		PlayLevelAmbientSoundData data = (mData as PlayLevelAmbientSoundData);
		// This works only in the MainGame mode; elsewhere the action does nothing.
		MainGame game = Main.Instance.CurrentGameMode as MainGame;
		if (game != null)
		{
			game.WaitForLoadingAndPlayAmbientSound(data.Sound);
		}
	}
}

/// <summary>
/// XML fields: "sound".
/// </summary>
public class PlayLevelAmbientSoundData : HdEventActionData
{
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.AmbienceSound)]
	private string m_sound = string.Empty;

	public PlayLevelAmbientSoundData()
	{ }

	public static PlayLevelAmbientSoundData Creator()
	{
		return ScriptableObject.CreateInstance<PlayLevelAmbientSoundData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new PlayLevelAmbientSound(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_sound = HdXmlUtils.GetString(node, "sound", string.Empty);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "sound", m_sound);
		return node;
	}

	public static new string TypeName
	{
		get { return "PlayLevelAmbientSound"; }
	}

	public override string Type
	{
		get { return PlayLevelAmbientSoundData.TypeName; }
	}

	public string Sound { get { return m_sound; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_sound;
	}
}

/// <summary>
/// Plays a stinger over the music, which fades out for it and back in after.
/// </summary>
public class PlayStinger : HdEventAction
{
	public PlayStinger(PlayStingerData data)
		: base(data)
	{ }

	public override void Start()
	{
		PlayStingerData data = (mData as PlayStingerData);
		App.Instance.PlayStinger(data.Stinger, data.Duration, data.MusicFadeOut, data.MusicFadeIn);
	}
}

/// <summary>
/// XML fields: "stinger", "duration", "music_fade_out" and "music_fade_in", in seconds.
/// </summary>
public class PlayStingerData : HdEventActionData
{
	[SerializeField]
	private string m_stinger = string.Empty;
	[SerializeField]
	private float m_duration;
	[SerializeField]
	private float m_musicFadeOut;
	[SerializeField]
	private float m_musicFadeIn;

	public PlayStingerData()
	{ }

	public static PlayStingerData Creator()
	{
		return ScriptableObject.CreateInstance<PlayStingerData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new PlayStinger(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_stinger = HdXmlUtils.GetString(node, "stinger", string.Empty);
		// The defaults are a 4 s stinger with 0.5 s music fade out and in.
		m_duration = HdXmlUtils.GetFloat(node, "duration", 4f);
		m_musicFadeOut = HdXmlUtils.GetFloat(node, "music_fade_out", 0.5f);
		m_musicFadeIn = HdXmlUtils.GetFloat(node, "music_fade_in", 0.5f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "stinger", m_stinger);
		HdXmlUtils.AddItem(node, xmlDoc, "duration", m_duration.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "music_fade_out", m_musicFadeOut.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "music_fade_in", m_musicFadeIn.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "PlayStinger"; }
	}

	public override string Type
	{
		get { return PlayStingerData.TypeName; }
	}

	public string Stinger      { get { return m_stinger; } }
	public float  Duration     { get { return m_duration; } }
	public float  MusicFadeOut { get { return m_musicFadeOut; } }
	public float  MusicFadeIn  { get { return m_musicFadeIn; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_stinger;
	}
}

/// <summary>
/// Plays a sound effect without a place in the level.
/// </summary>
public class PlaySoundEffect2d : HdEventAction
{
	public PlaySoundEffect2d(PlaySoundEffect2dData data)
		: base(data)
	{ }

	public override void Start()
	{
		PlaySoundEffect2dData data = (mData as PlaySoundEffect2dData);
		// For a sound with no effect, nothing plays.
		ISoundEffect effect = SoundManager.Instance.GetEffect(data.Sound);
		if (effect != null)
		{
			effect.Play();
			// The handle is given back right after Play, and the action keeps none.
			effect.Dispose();
		}
	}
}

/// <summary>
/// XML fields: "sound".
/// </summary>
public class PlaySoundEffect2dData : HdEventActionData
{
	[SerializeField]
	private string m_sound = string.Empty;

	public PlaySoundEffect2dData()
	{ }

	public static PlaySoundEffect2dData Creator()
	{
		return ScriptableObject.CreateInstance<PlaySoundEffect2dData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new PlaySoundEffect2d(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_sound = HdXmlUtils.GetString(node, "sound", string.Empty);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "sound", m_sound);
		return node;
	}

	public static new string TypeName
	{
		get { return "PlaySoundEffect2d"; }
	}

	public override string Type
	{
		get { return PlaySoundEffect2dData.TypeName; }
	}

	public string Sound { get { return m_sound; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_sound;
	}
}

/// <summary>
/// Plays a sound effect at a locator picked by tag.
/// </summary>
public class PlaySoundEffect3d : HdEventAction
{
	public PlaySoundEffect3d(PlaySoundEffect3dData data)
		: base(data)
	{ }

	public override void Start()
	{
		PlaySoundEffect3dData data = (mData as PlaySoundEffect3dData);
		Locator locator = EventUtils.GetRandomLocator<Locator>(data.Tags, true);
		HdDebug.Assert(locator != null, string.Format("No locator tagged '{0}'.", string.Join(",", data.Tags)));
		ISoundEffect effect = SoundManager.Instance.GetEffect(data.Sound);
		if (effect != null && locator != null)
		{
			effect.Play(locator.transform.position);
		}
		// The effect is disposed even when no locator was found, so every handle taken is given
		// back.
		if (effect != null)
		{
			effect.Dispose();
		}
	}
}

/// <summary>
/// XML fields: "sound" and "tags".
/// </summary>
public class PlaySoundEffect3dData : HdEventActionData
{
	[SerializeField]
	private string m_sound = string.Empty;
	[SerializeField]
	private string m_tags = string.Empty;

	public PlaySoundEffect3dData()
	{ }

	public static PlaySoundEffect3dData Creator()
	{
		return ScriptableObject.CreateInstance<PlaySoundEffect3dData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new PlaySoundEffect3d(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_sound = HdXmlUtils.GetString(node, "sound", string.Empty);
		m_tags = HdXmlUtils.GetString(node, "tags", string.Empty);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "sound", m_sound);
		HdXmlUtils.AddItem(node, xmlDoc, "tags", m_tags);
		return node;
	}

	public static new string TypeName
	{
		get { return "PlaySoundEffect3d"; }
	}

	public override string Type
	{
		get { return PlaySoundEffect3dData.TypeName; }
	}

	public string   Sound { get { return m_sound; } }
	public string[] Tags  { get { return GameActionUtils.SplitList(m_tags); } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} at {1}", m_sound, m_tags);
	}
}

/// <summary>
/// Switches one of the camera's post-effects on or off: Vignett, DOF, Bloom, ColorCorrection or
/// T800Vision.
/// </summary>
public class PostProcessEvent : HdEventAction
{
	public PostProcessEvent(PostProcessEventData data)
		: base(data)
	{ }

	public override void Start()
	{
		PostProcessEventData data = (mData as PostProcessEventData);
		// T800Vision is handled apart, through EnableTerminatorVision rather than the settings
		// list.
		if (data.PostEffect == "T800Vision")
		{
			// The vision also has a HUD overlay for when the post-effects are off.
			Scene.PostEffects.EnableTerminatorVision(data.Enable);
			return;
		}

		PostProcessManager manager = Scene.PostEffects.GetComponent<PostProcessManager>();
		// With no manager or configuration there is nothing to switch.
		if (manager == null || manager.CurrentConfiguration == null)
		{
			return;
		}
		string settingsName = PostProcessEventData.SettingsNamePrefix(data.PostEffect);
		// Inactive children are included, so settings on switched-off objects change too.
		foreach (PostEffectSettings settings in manager.CurrentConfiguration.gameObject.GetComponentsInChildren<PostEffectSettings>(true))
		{
			// Class names are matched by prefix: "DOF" becomes "DepthOfField", and every settings
			// class whose name starts with the prefix is switched.
			if (settings.GetType().Name.StartsWith(settingsName))
			{
				settings.enabled = data.Enable;
			}
		}
	}
}

/// <summary>
/// XML fields: "post_effect" and "enable".
/// </summary>
public class PostProcessEventData : HdEventActionData
{
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.PostEffect)]
	private string m_postEffect = string.Empty;
	[SerializeField]
	private bool m_enable;

	public PostProcessEventData()
	{ }

	public static PostProcessEventData Creator()
	{
		return ScriptableObject.CreateInstance<PostProcessEventData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new PostProcessEvent(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_postEffect = HdXmlUtils.GetString(node, "post_effect", string.Empty);
		// A missing "enable" reads as true.
		m_enable = HdXmlUtils.GetBool(node, "enable", true);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "post_effect", m_postEffect);
		HdXmlUtils.AddItem(node, xmlDoc, "enable", m_enable.ToString());
		return node;
	}

	/// <summary>
	/// The start of the settings class name that each post-effect name stands for.
	/// </summary>
	public static string SettingsNamePrefix(string postEffect)
	{
		switch (postEffect)
		{
		case "DOF":
			return "DepthOfField";
		case "T800Vision":
			return "TVision";
		default:
			// Other names are used as given, so "Bloom" must begin the settings class's name.
			return postEffect;
		}
	}

	public static new string TypeName
	{
		get { return "PostProcessEvent"; }
	}

	public override string Type
	{
		get { return PostProcessEventData.TypeName; }
	}

	public string PostEffect { get { return m_postEffect; } }
	public bool   Enable     { get { return m_enable; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} {1}", m_postEffect, m_enable ? "on" : "off");
	}
}
