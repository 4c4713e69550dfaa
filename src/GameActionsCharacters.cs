/*
 * Mission event actions that load characters into the pool, spawn and steer enemies, squad mates,
 * turrets and prisoners, kill tagged characters and change targeting or the player's weapon, each
 * paired with the data class that reads and writes its XML fields. A data class parses its node in
 * ParseNode, writes it back in EmitXml and builds its runtime action in CreateRunTimeEntity, and
 * that action reads its settings back through the data's properties. Most actions do all their
 * work in Start; InitCharacterPool and SpawnEnemies also work through Update, which returns true
 * once they are done. InitCharacterPool depends on loader callbacks arriving after Start, counting
 * the answers it still waits for. GameActionUtils supplies the comma-list splitting and the
 * tag-name lookup of living squad mates that several actions share.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Loads the models, and the breakable limbs, of the listed characters and puts them in the
/// character pool, so that later spawns find them; with them, the animation controller of each
/// animated model's kind and the models of the weapons the characters carry. The action finishes
/// once every load has answered.
/// </summary>
public class InitCharacterPool : HdEventAction
{
	/// <summary>
	/// Model names in the character data name prefabs under this folder.
	/// </summary>
	public const string CharacterPrefabPath = "BundleData/Character/{0}.prefab";

	/// <summary>
	/// A character kind's controller, by its key (the kind and "Controller"), as the player's.
	/// </summary>
	public const string ControllerPath = "BundleData/Animations/Controllers/{0}/{0}.prefab";

	/// <summary>
	/// Bookkeeping for one character while its models load: the data it came from, one handle
	/// shared by all its model loads, the level-of-detail models by slot, the breakable limbs that
	/// arrived, and how many answers are still due.
	/// </summary>
	private class PoolLoad
	{
		public EnemyData data;
		public BundleHandle handle;
		/// <summary>
		/// One slot per level of detail; the loader hands back the slot index given with each
		/// request, so a model lands in its own slot whatever order the answers come in, and a slot
		/// without a model stays null.
		/// </summary>
		public GameObject[] lods = new GameObject[(int)PoolObject.eLOD.Count];
		public List<GameObject> breakables = new List<GameObject>();
		/// <summary>
		/// Raised once per LoadAsset call in Start and lowered once per answer in OnAssetLoaded;
		/// when it drops to zero, the character's pools are filled.
		/// </summary>
		public int pending;
	}

	/// <summary>
	/// Characters whose models are still loading, by id. OnAssetLoaded ignores answers for ids
	/// missing from it, and Update reports the action done only once it is empty.
	/// </summary>
	private Dictionary<string, PoolLoad> mLoads = new Dictionary<string, PoolLoad>();

	// Controllers and weapon models asked for and not yet in, by their pool keys.
	private Dictionary<string, BundleHandle> mSharedLoads = new Dictionary<string, BundleHandle>();

	public InitCharacterPool(InitCharacterPoolData data)
		: base(data)
	{ }

	/// <summary>
	/// Only sends out the requests; the pools are filled later, from the loader callbacks, and
	/// Update watches for the last answer.
	/// </summary>
	public override void Start()
	{
		InitCharacterPoolData data = (mData as InitCharacterPoolData);
		// The duplicate check below reads this dictionary, so entries left over from an earlier
		// run would make characters be skipped.
		mLoads.Clear();
		// Taken once, before any load; characters that start loading during this call are not in
		// it, which is why mLoads is checked as well.
		List<string> pooled = Singleton<CharacterPool>.Instance.GetAllObjectKeys();

		// CharacterIds splits the raw list anew, e.g. "a, b, a" gives a, b and a; the second a is
		// then skipped because mLoads already holds it.
		foreach (string id in data.CharacterIds)
		{
			// A character already pooled, or listed twice, is loaded once.
			if (pooled.Contains(id) || mLoads.ContainsKey(id))
			{
				continue;
			}

			EnemyData characterData = data.GetCharacterData(id);
			// The assert reports the bad id; the check after it skips only that character, so the
			// other ids still load.
			HdDebug.Assert(characterData != null, string.Format("No character data for '{0}'.", id));
			if (characterData == null)
			{
				continue;
			}

			// Weapons the pool already holds are left out; LoadShared also skips keys already
			// asked for, so two characters carrying the same weapon cause a single load.
			foreach (WeaponData weapon in Weapons(characterData).Where(w => Singleton<CharacterPool>.Instance.GetLoadedItem(w.id) == null))
			{
				// The item key is the weapon id plus "_Item" and the path is its model path plus
				// ".fbx"; OnSharedLoaded sees the Item type and adds the model to the item pool.
				LoadShared(weapon.id + "_Item", weapon.modelPath + ".fbx", CharacterPool.AssetLoader.AssetType.Item);
			}

			PoolLoad load = new PoolLoad();
			load.data = characterData;
			// One handle, named after the id, covers every level-of-detail and breakable load of
			// this character, so all its models are held or given up together.
			load.handle = new BundleHandle(id + "_pool");
			// Listed before any LoadAsset call, because OnAssetLoaded drops answers for ids it
			// cannot find.
			mLoads.Add(id, load);

			// Only slots that name a model are requested; the slot index i goes with the request
			// so the answer is stored back into lods[i].
			for (int i = 0; i < load.lods.Length; ++i)
			{
				// ModelName gives null for an empty entry, so that slot is skipped and pending is
				// not raised for it.
				string model = ModelName(characterData.AllLODObjects[i]);
				if (!string.IsNullOrEmpty(model))
				{
					++load.pending;
					// The character id goes with the request as its key, which is how
					// OnAssetLoaded finds this PoolLoad again.
					CharacterPool.AssetLoader.LoadAsset(string.Format(CharacterPrefabPath, model), id, load.handle, CharacterPool.AssetLoader.AssetType.Character, i, OnAssetLoaded);
				}
			}

			// Breakable limbs are requested the same way, but OnAssetLoaded appends them in
			// arrival order and does not use their index.
			for (int i = 0; i < characterData.AllBreakableObjects.Length; ++i)
			{
				string model = ModelName(characterData.AllBreakableObjects[i]);
				if (!string.IsNullOrEmpty(model))
				{
					++load.pending;
					CharacterPool.AssetLoader.LoadAsset(string.Format(CharacterPrefabPath, model), id, load.handle, CharacterPool.AssetLoader.AssetType.BreakableObject, i, OnAssetLoaded);
				}
			}

			// A character that names no model at all gets no answer, so it is dropped and its
			// handle freed here; otherwise mLoads would never empty and Update would never return
			// true.
			if (load.pending == 0)
			{
				mLoads.Remove(id);
				load.handle.Release();
			}
		}
	}

	/// <summary>
	/// True once every character load and every shared load has answered; a controller requested
	/// from OnAssetLoaded is added to mSharedLoads, so it holds the action open too.
	/// </summary>
	public override bool Update(float deltaTime)
	{
		return mLoads.Count == 0 && mSharedLoads.Count == 0;
	}

	/// <summary>
	/// The weapons a character may be given: each one its data names, by id, else the tier 0
	/// weapons of that type (as Bot picks them).
	/// </summary>
	private static IEnumerable<WeaponData> Weapons(EnemyData data)
	{
		// The names are the keys of the character's weapon list, with empty ones dropped and
		// lowercased so that both lookups below ignore case.
		foreach (string name in Util.HumanListToDict(data.weapons).Keys.Where(w => w != string.Empty).Select(w => w.ToLower()))
		{
			// First an exact match on weapon id, both sides lowercased; e.g. "Rifle01" in the list
			// finds the weapon with id "rifle01".
			List<WeaponData> byId = Main.Instance.Data.weapons.Values.Where(w => w.id.ToLower() == name).ToList();
			// With no id match, the name is taken as a weapon type instead, yielding every tier 0
			// weapon of that type, so one name may yield several weapons.
			foreach (WeaponData weapon in byId.Any() ? byId : Main.Instance.Data.weapons.Values.Where(w => w.type.ToString().ToLower() == name && w.tier == 0))
			{
				yield return weapon;
			}
		}
	}

	/// <summary>
	/// Asks once for an asset that characters share and the pool does not hold.
	/// </summary>
	private void LoadShared(string key, string path, CharacterPool.AssetLoader.AssetType type)
	{
		// A key already asked for gets no second request or handle; its single answer serves every
		// character that needs it.
		if (mSharedLoads.ContainsKey(key))
		{
			return;
		}
		// The handle is stored before the request, so that OnSharedLoaded finds it even when the
		// answer arrives at once.
		mSharedLoads.Add(key, new BundleHandle(key));
		CharacterPool.AssetLoader.LoadAsset(path, key, mSharedLoads[key], type, 0, OnSharedLoaded);
	}

	/// <summary>
	/// The pool gives the handle up once it holds the asset.
	/// </summary>
	private void OnSharedLoaded(Object asset, string key, CharacterPool.AssetLoader.AssetType type, int index)
	{
		// The entry leaves the dictionary before the pool takes the asset, and this removal is
		// what lets Update count the shared load as answered.
		BundleHandle handle = mSharedLoads[key];
		mSharedLoads.Remove(key);
		// LoadShared is called with Item or AnimController only, so anything that is not an item
		// here is a controller.
		if (type == CharacterPool.AssetLoader.AssetType.Item)
		{
			Singleton<CharacterPool>.Instance.AddItemToPool(key, asset as GameObject, handle);
		}
		else
		{
			Singleton<CharacterPool>.Instance.AddControllerToPool(key, asset as GameObject, handle);
		}
	}

	/// <summary>
	/// Returns null for a missing or empty entry, which tells Start to skip that slot.
	/// </summary>
	private static string ModelName(string models)
	{
		// A model list names variants; the pool holds one model per level of detail.
		return string.IsNullOrEmpty(models) ? null : models.HumanListToList().FirstOrDefault();
	}

	private void OnAssetLoaded(Object asset, string id, CharacterPool.AssetLoader.AssetType type, int index)
	{
		PoolLoad load;
		// An answer for an id that is no longer listed is ignored.
		if (!mLoads.TryGetValue(id, out load))
		{
			return;
		}

		// Null when the load failed or the asset is not a GameObject; a null model still counts as
		// an answer below.
		GameObject loaded = asset as GameObject;
		if (type == CharacterPool.AssetLoader.AssetType.Character)
		{
			// Stored in the slot the request named; a failed load leaves the slot null.
			load.lods[index] = loaded;
			// An animated character takes its kind's controller when it is made.
			if (loaded != null && loaded.GetComponent<Animator>() != null)
			{
				// The controller key is the model's character type followed by "Controller", e.g.
				// a type Soldier gives "SoldierController", loaded from the folder and prefab of
				// that name.
				string controller = loaded.GetComponent<CharacterData>().type + "Controller";
				// Only when the pool lacks it; LoadShared also skips a key already requested, so
				// many characters of one type ask for its controller once.
				if (Singleton<CharacterPool>.Instance.GetLoadedController(controller) == null)
				{
					LoadShared(controller, string.Format(ControllerPath, controller), CharacterPool.AssetLoader.AssetType.AnimController);
				}
			}
		}
		else if (loaded != null)
		{
			// Only limbs that arrived are kept; a failed limb load is left out of the breakable
			// pool.
			load.breakables.Add(loaded);
		}

		// The pools are filled only once this character's last answer is in.
		if (--load.pending > 0)
		{
			return;
		}

		InitCharacterPoolData data = (mData as InitCharacterPoolData);
		// The breakable pool is set up even when no limb arrived, with an empty array and the
		// low-detail count.
		Singleton<CharacterPool>.Instance.InitializePoolForBreakableGameObject(load.breakables.ToArray(), data.Count);
		// Slot 0 decides: without its model the character is not pooled at all and its handle is
		// freed, even if other slots loaded.
		if (load.lods[0] != null)
		{
			// The pool gives the handle up once it holds the models.
			Singleton<CharacterPool>.Instance.InitializePoolForGameObject(load.lods, load.handle, id, new int[] { data.Count, data.CountHigh });
		}
		else
		{
			load.handle.Release();
		}
		// Removing the entry is what lets Update finish once the shared loads are in as well.
		mLoads.Remove(id);
	}
}

/// <summary>
/// XML fields: "ids", a comma-separated list of characters, "count", how many of each the pool
/// holds at low detail, and "count_high" at high detail.
/// </summary>
public abstract class InitCharacterPoolData : HdEventActionData
{
	/// <summary>
	/// The raw comma-separated id list; CharacterIds splits it on each read.
	/// </summary>
	[SerializeField]
	private string m_ids = string.Empty;
	[SerializeField]
	private int m_count;
	[SerializeField]
	private int m_countHigh;

	public override HdEventAction CreateRunTimeEntity()
	{
		return new InitCharacterPool(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_ids = HdXmlUtils.GetString(node, "ids", string.Empty);
		// When the node leaves these out, one character of each kind is pooled at low detail and
		// none at high detail; an instance that is never parsed keeps the field initializers,
		// which are zero for both.
		m_count = HdXmlUtils.GetInt(node, "count", 1);
		m_countHigh = HdXmlUtils.GetInt(node, "count_high", 0);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "ids", m_ids);
		HdXmlUtils.AddItem(node, xmlDoc, "count", m_count.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "count_high", m_countHigh.ToString());
		return node;
	}

	/// <summary>
	/// A new array on each read, trimmed and without empty entries, e.g. "a, ,b" gives a and b.
	/// </summary>
	public string[] CharacterIds
	{
		get { return GameActionUtils.SplitList(m_ids); }
	}

	public int Count
	{
		get { return m_count; }
	}

	public int CountHigh
	{
		get { return m_countHigh; }
	}

	/// <summary>
	/// Null when the id names no character of the pool's kind.
	/// </summary>
	public abstract EnemyData GetCharacterData(string id);

	/// <summary>
	/// The debug text is the raw id list as written.
	/// </summary>
	protected override void DebugBuildText()
	{
		m_debugText = m_ids;
	}
}

/// <summary>
/// Pools enemies, by their ids in the enemy data.
/// </summary>
public class InitBotPoolData : InitCharacterPoolData
{
	public InitBotPoolData()
	{ }

	public static InitBotPoolData Creator()
	{
		return ScriptableObject.CreateInstance<InitBotPoolData>();
	}

	/// <summary>
	/// Null for an id missing from the enemy data, which makes InitCharacterPool assert and skip
	/// it.
	/// </summary>
	public override EnemyData GetCharacterData(string id)
	{
		EnemyData data;
		return Main.Instance.Data.enemies.TryGetValue(id, out data) ? data : null;
	}

	/// <summary>
	/// Hides the base TypeName; Type returns it, so the name is available both from the class and
	/// from an instance.
	/// </summary>
	public static new string TypeName
	{
		get { return "InitBotPool"; }
	}

	public override string Type
	{
		get { return InitBotPoolData.TypeName; }
	}
}

/// <summary>
/// Pools squad mates and friendly turrets, by their ids in the generic fighter data.
/// </summary>
public class InitNPCPoolData : InitCharacterPoolData
{
	public InitNPCPoolData()
	{ }

	public static InitNPCPoolData Creator()
	{
		return ScriptableObject.CreateInstance<InitNPCPoolData>();
	}

	/// <summary>
	/// Looks in the generic fighter data; the entry is returned as EnemyData, so generic fighter
	/// data is a kind of enemy data.
	/// </summary>
	public override EnemyData GetCharacterData(string id)
	{
		GenericFighterData data;
		return Main.Instance.Data.npcData.TryGetValue(id, out data) ? data : null;
	}

	public static new string TypeName
	{
		get { return "InitNPCPool"; }
	}

	public override string Type
	{
		get { return InitNPCPoolData.TypeName; }
	}
}

/// <summary>
/// Pools prisoners, by their ids in the prisoner data.
/// </summary>
public class InitPrisonerPoolData : InitCharacterPoolData
{
	public InitPrisonerPoolData()
	{ }

	public static InitPrisonerPoolData Creator()
	{
		return ScriptableObject.CreateInstance<InitPrisonerPoolData>();
	}

	/// <summary>
	/// Looks in the prisoner data; as above, prisoner data is a kind of enemy data, so the pool can
	/// load prisoners the same way.
	/// </summary>
	public override EnemyData GetCharacterData(string id)
	{
		PrisonerData data;
		return Main.Instance.Data.prisonerData.TryGetValue(id, out data) ? data : null;
	}

	public static new string TypeName
	{
		get { return "InitPrisonerPool"; }
	}

	public override string Type
	{
		get { return InitPrisonerPoolData.TypeName; }
	}
}

/// <summary>
/// Spawns the configured number of enemies, one every interval, each at a spawn point picked by
/// tag and heading for a cover picked by tag (or any free enemy cover). It finishes once the last
/// one is spawned.
/// </summary>
public class SpawnEnemies : HdEventAction
{
	/// <summary>
	/// How many spawns this run has gone through, counting ones SpawnOne had to skip.
	/// </summary>
	private int mSpawned;
	/// <summary>
	/// Seconds until the next spawn is due; it may go below zero, and the overshoot is kept so that
	/// the spawns stay on a fixed schedule.
	/// </summary>
	private float mTimer;

	public SpawnEnemies(SpawnEnemiesData data)
		: base(data)
	{ }

	public override void Start()
	{
		// Reset so that a restarted action spawns its full count again; a timer of zero makes the
		// first enemy appear on the first Update.
		mSpawned = 0;
		mTimer = 0f;
	}

	public override bool Update(float deltaTime)
	{
		SpawnEnemiesData data = (mData as SpawnEnemiesData);
		// Trace with interval 2 and 0.5 s frames: the first Update takes the timer to -0.5, spawns
		// and sets it to 1.5; it reaches 0 three frames later and the next spawn comes, exactly 2
		// s after the first was due.
		mTimer -= deltaTime;
		// Several spawns can happen in one frame: with interval 0 every enemy spawns in the first
		// Update, and a long frame catches up on all spawns that fell due.
		while (mSpawned < data.Count && mTimer <= 0f)
		{
			SpawnOne(data);
			// Counted even when SpawnOne found no enemy or spawn point, so a bad setup still lets
			// the action finish.
			++mSpawned;
			mTimer += data.Interval;
		}
		// With a count of zero this is true on the first Update and nothing is spawned.
		return mSpawned >= data.Count;
	}

	private void SpawnOne(SpawnEnemiesData data)
	{
		// Split anew on each spawn; one id is drawn at random from it below, so a mixed list gives
		// mixed enemies.
		string[] enemies = data.Enemies;
		HdDebug.Assert(enemies.Length > 0, "No enemy to spawn.");
		// A fresh spawn point is drawn for each enemy, so enemies of one action may appear at
		// different points.
		Spawn spawn = EventUtils.GetRandomLocator<Spawn>(data.SpawnTags, data.UseGlobalTags);
		HdDebug.Assert(spawn != null, string.Format("No spawn point tagged '{0}'.", string.Join(",", data.SpawnTags)));
		// The asserts report the problem; this return skips just this spawn, and Update keeps
		// going.
		if (enemies.Length == 0 || spawn == null)
		{
			return;
		}

		SceneParser sceneInfo = Singleton<MissionManager>.Instance.CurrentSceneInfo;
		EnemyCover cover = null;
		// With cover tags, only tagged covers that are free right now are drawn from; a null list
		// from the locator manager leaves the cover null.
		if (data.CoverTags.Length > 0)
		{
			List<EnemyCover> covers = sceneInfo.LocatorManager.FilterList<EnemyCover>(data.CoverTags);
			if (covers != null)
			{
				cover = covers.Where(c => c.IsFreeToOccupy()).RandomFrom();
			}
		}
		else
		{
			// Without cover tags, any enemy cover of the current scene may be used.
			cover = sceneInfo.GetRandomEnemyCover();
		}
		// Without a free cover the enemy is sent to a pen instead.
		HdPen pen = cover == null ? sceneInfo.PenManager.GetRandomPen() : null;

		// The percentage and the aggressiveness come straight from the data, with 100 as the XML
		// default for the percentage.
		Character character = Scene.Hive.SpawnEnemy(enemies.RandomFrom(), null, null, null, cover, pen, spawn, data.TargetPercentage, data.NonAggressive);
		// Tags are set only on a character that was actually spawned and only when the data lists
		// some.
		if (character != null && data.CharacterTags.Length > 0)
		{
			EventUtils.SetCharacterTags(character, data.CharacterTags, data.Owner.Manager.PropertyManager);
		}
	}
}

/// <summary>
/// XML fields: "enemies" (ids, one picked per spawn), "count", "interval" in seconds,
/// "spawn_tags", "cover_tags", "use_global_tags" (any stage's locators), "character_tags",
/// "target_percentage" and "non_aggressive".
/// </summary>
public class SpawnEnemiesData : HdEventActionData
{
	/// <summary>
	/// The raw comma-separated enemy ids; Enemies splits them.
	/// </summary>
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.Enemies)]
	private string m_enemies = string.Empty;
	[SerializeField]
	private int m_count;
	[SerializeField]
	private float m_interval;
	[SerializeField]
	private string m_spawnTags = string.Empty;
	[SerializeField]
	private string m_coverTags = string.Empty;
	[SerializeField]
	private bool m_useGlobalTags;
	[SerializeField]
	private string m_characterTags = string.Empty;
	[SerializeField]
	private float m_targetPercentage;
	[SerializeField]
	private bool m_nonAggressive;

	public SpawnEnemiesData()
	{ }

	public static SpawnEnemiesData Creator()
	{
		return ScriptableObject.CreateInstance<SpawnEnemiesData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new SpawnEnemies(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_enemies = HdXmlUtils.GetString(node, "enemies", string.Empty);
		// Without a count the XML gives one enemy; without an interval the interval is 0, so all
		// enemies spawn in the same frame.
		m_count = HdXmlUtils.GetInt(node, "count", 1);
		m_interval = HdXmlUtils.GetFloat(node, "interval", 0f);
		m_spawnTags = HdXmlUtils.GetString(node, "spawn_tags", string.Empty);
		m_coverTags = HdXmlUtils.GetString(node, "cover_tags", string.Empty);
		m_useGlobalTags = HdXmlUtils.GetBool(node, "use_global_tags", false);
		m_characterTags = HdXmlUtils.GetString(node, "character_tags", string.Empty);
		// Missing from the node, the percentage is 100; the field initializer, used when the data
		// is never parsed, is 0.
		m_targetPercentage = HdXmlUtils.GetFloat(node, "target_percentage", 100f);
		m_nonAggressive = HdXmlUtils.GetBool(node, "non_aggressive", false);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "enemies", m_enemies);
		HdXmlUtils.AddItem(node, xmlDoc, "count", m_count.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "interval", m_interval.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "spawn_tags", m_spawnTags);
		HdXmlUtils.AddItem(node, xmlDoc, "cover_tags", m_coverTags);
		HdXmlUtils.AddItem(node, xmlDoc, "use_global_tags", m_useGlobalTags.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "character_tags", m_characterTags);
		HdXmlUtils.AddItem(node, xmlDoc, "target_percentage", m_targetPercentage.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "non_aggressive", m_nonAggressive.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "SpawnEnemies"; }
	}

	public override string Type
	{
		get { return SpawnEnemiesData.TypeName; }
	}

	/// <summary>
	/// Each list property splits its raw string on every read and returns a new array.
	/// </summary>
	public string[] Enemies          { get { return GameActionUtils.SplitList(m_enemies); } }
	public int      Count            { get { return m_count; } }
	public float    Interval         { get { return m_interval; } }
	public string[] SpawnTags        { get { return GameActionUtils.SplitList(m_spawnTags); } }
	public string[] CoverTags        { get { return GameActionUtils.SplitList(m_coverTags); } }
	public bool     UseGlobalTags    { get { return m_useGlobalTags; } }
	public string[] CharacterTags    { get { return GameActionUtils.SplitList(m_characterTags); } }
	public float    TargetPercentage { get { return m_targetPercentage; } }
	public bool     NonAggressive    { get { return m_nonAggressive; } }

	protected override void DebugBuildText()
	{
		// e.g. enemies "grunt", count 3 and spawn tags "gate" give "grunt x3 at gate".
		m_debugText = string.Format("{0} x{1} at {2}", m_enemies, m_count, m_spawnTags);
	}
}

/// <summary>
/// Spawns a squad mate at a locator picked by tag, then names it for later actions.
/// </summary>
public class SpawnGenericFighter : HdEventAction
{
	public SpawnGenericFighter(SpawnGenericFighterData data)
		: base(data)
	{ }

	public override void Start()
	{
		SpawnGenericFighterData data = (mData as SpawnGenericFighterData);
		// One locator drawn at random from those carrying any of the tags, in the current stage or
		// anywhere when global tags are on.
		Locator locator = EventUtils.GetRandomLocator<Locator>(data.SpawnTags, data.UseGlobalTags);
		HdDebug.Assert(locator != null, string.Format("No locator tagged '{0}'.", string.Join(",", data.SpawnTags)));
		if (locator == null)
		{
			return;
		}

		// A spawned character that is not a generic fighter is treated as no spawn, and none of
		// the settings below are applied.
		GenericFighter fighter = Scene.Hive.SpawnNPCs(data.NPC, locator.gameObject, null) as GenericFighter;
		if (fighter == null)
		{
			return;
		}
		// The type, the tag name that MoveNPC and the other NPC actions search for, and the
		// mission-critical mark are all set before the HUD is refreshed.
		fighter.FighterType = data.FighterType;
		fighter.TagName = data.TagName;
		fighter.MissionCriticalNPC = data.MissionCritical;
		if (data.CharacterTags.Length > 0)
		{
			EventUtils.SetCharacterTags(fighter, data.CharacterTags, data.Owner.Manager.PropertyManager);
		}
		// The HUD refresh is needed only when the new fighter is mission critical, and only while
		// a HUD exists.
		if (fighter.MissionCriticalNPC && Main.Instance.Nui.hud != null)
		{
			Main.Instance.Nui.hud.UpdateMissionCriticalNPCInfo();
		}
	}
}

/// <summary>
/// XML fields: "npc", "spawn_tags", "use_global_tags", "fighter_type", "tag_name" (the name
/// other actions give), "character_tags" and "mission_critical".
/// </summary>
public class SpawnGenericFighterData : HdEventActionData
{
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.NPCs)]
	private string m_npc = string.Empty;
	[SerializeField]
	private string m_spawnTags = string.Empty;
	[SerializeField]
	private bool m_useGlobalTags;
	[SerializeField]
	private GenericFighterData.eType m_fighterType;
	[SerializeField]
	private string m_tagName = string.Empty;
	[SerializeField]
	private string m_characterTags = string.Empty;
	[SerializeField]
	private bool m_missionCritical;

	public SpawnGenericFighterData()
	{ }

	public static SpawnGenericFighterData Creator()
	{
		return ScriptableObject.CreateInstance<SpawnGenericFighterData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new SpawnGenericFighter(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_npc = HdXmlUtils.GetString(node, "npc", string.Empty);
		m_spawnTags = HdXmlUtils.GetString(node, "spawn_tags", string.Empty);
		m_useGlobalTags = HdXmlUtils.GetBool(node, "use_global_tags", false);
		// The fighter type is read from its name, with Generic when the node has none.
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "fighter_type", GenericFighterData.eType.Generic.ToString()), out m_fighterType);
		// Other actions find this fighter by this exact name.
		m_tagName = HdXmlUtils.GetString(node, "tag_name", string.Empty);
		m_characterTags = HdXmlUtils.GetString(node, "character_tags", string.Empty);
		m_missionCritical = HdXmlUtils.GetBool(node, "mission_critical", false);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "npc", m_npc);
		HdXmlUtils.AddItem(node, xmlDoc, "spawn_tags", m_spawnTags);
		HdXmlUtils.AddItem(node, xmlDoc, "use_global_tags", m_useGlobalTags.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "fighter_type", m_fighterType.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "tag_name", m_tagName);
		HdXmlUtils.AddItem(node, xmlDoc, "character_tags", m_characterTags);
		HdXmlUtils.AddItem(node, xmlDoc, "mission_critical", m_missionCritical.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "SpawnGenericFighter"; }
	}

	public override string Type
	{
		get { return SpawnGenericFighterData.TypeName; }
	}

	/// <summary>
	/// Only the tag lists are split on read; the other properties return the fields as stored.
	/// </summary>
	public string                   NPC             { get { return m_npc; } }
	public string[]                 SpawnTags       { get { return GameActionUtils.SplitList(m_spawnTags); } }
	public bool                     UseGlobalTags   { get { return m_useGlobalTags; } }
	public GenericFighterData.eType FighterType     { get { return m_fighterType; } }
	public string                   TagName         { get { return m_tagName; } }
	public string[]                 CharacterTags   { get { return GameActionUtils.SplitList(m_characterTags); } }
	public bool                     MissionCritical { get { return m_missionCritical; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} '{1}' at {2}", m_npc, m_tagName, m_spawnTags);
	}
}

/// <summary>
/// Spawns a turret at a locator picked by tag: an enemy turret when the id names an enemy, else a
/// friendly mini turret. The turret keeps this data for its aim type.
/// </summary>
public class SpawnTurret : HdEventAction
{
	public SpawnTurret(SpawnTurretData data)
		: base(data)
	{ }

	public override void Start()
	{
		SpawnTurretData data = (mData as SpawnTurretData);
		Locator locator = EventUtils.GetRandomLocator<Locator>(data.SpawnTags, data.UseGlobalTags);
		HdDebug.Assert(locator != null, string.Format("No locator tagged '{0}'.", string.Join(",", data.SpawnTags)));
		if (locator == null)
		{
			return;
		}

		// The id decides the kind: an id found among the enemies spawns an enemy turret; every
		// other id, even one found nowhere, goes to the mini turret spawner.
		if (Main.Instance.Data.enemies.ContainsKey(data.TurretId))
		{
			Turret turret = Scene.Hive.SpawnTurret(data.TurretId, locator.gameObject, null, data.Target) as Turret;
			if (turret != null)
			{
				// The turret keeps this data object itself, not a copy, and reads its aim settings
				// from it later.
				turret.SpawnedTurretData = data;
				turret.TagName = data.TagName;
			}
		}
		else
		{
			// Same steps as the enemy branch, but through the mini turret type, since the two
			// turret classes are handled separately.
			MiniTurret turret = Scene.Hive.SpawnMiniTurret(data.TurretId, locator.gameObject, null, data.Target) as MiniTurret;
			if (turret != null)
			{
				turret.SpawnedTurretData = data;
				turret.TagName = data.TagName;
			}
		}
	}
}

/// <summary>
/// XML fields: "turret", "spawn_tags", "use_global_tags", "target" (the name of the character
/// it aims at, or empty), "aim_type", "can_be_overidden" (a new aim type is drawn each cycle) and
/// "tag_name".
/// </summary>
public class SpawnTurretData : HdEventActionData
{
	/// <summary>
	/// The names of these values are what the "aim_type" field holds.
	/// </summary>
	public enum eAimType
	{
		SingleTarget,
		CycleTarget,
		DoSweep
	}

	[SerializeField]
	[Dropdown(DropdownAttribute.Type.Enemies)]
	private string m_turret = string.Empty;
	[SerializeField]
	private string m_spawnTags = string.Empty;
	[SerializeField]
	private bool m_useGlobalTags;
	[SerializeField]
	private string m_target = string.Empty;
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.TurretType)]
	private string m_aimType = eAimType.DoSweep.ToString();
	[SerializeField]
	private bool m_canBeOveridden;
	[SerializeField]
	private string m_tagName = string.Empty;

	public SpawnTurretData()
	{ }

	public static SpawnTurretData Creator()
	{
		return ScriptableObject.CreateInstance<SpawnTurretData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new SpawnTurret(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_turret = HdXmlUtils.GetString(node, "turret", string.Empty);
		m_spawnTags = HdXmlUtils.GetString(node, "spawn_tags", string.Empty);
		m_useGlobalTags = HdXmlUtils.GetBool(node, "use_global_tags", false);
		m_target = HdXmlUtils.GetString(node, "target", string.Empty);
		// The aim type is stored as read, without checking it against the enum.
		m_aimType = HdXmlUtils.GetString(node, "aim_type", eAimType.DoSweep.ToString());
		m_canBeOveridden = HdXmlUtils.GetBool(node, "can_be_overidden", false);
		m_tagName = HdXmlUtils.GetString(node, "tag_name", string.Empty);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "turret", m_turret);
		HdXmlUtils.AddItem(node, xmlDoc, "spawn_tags", m_spawnTags);
		HdXmlUtils.AddItem(node, xmlDoc, "use_global_tags", m_useGlobalTags.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "target", m_target);
		HdXmlUtils.AddItem(node, xmlDoc, "aim_type", m_aimType);
		HdXmlUtils.AddItem(node, xmlDoc, "can_be_overidden", m_canBeOveridden.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "tag_name", m_tagName);
		return node;
	}

	public static new string TypeName
	{
		get { return "SpawnTurret"; }
	}

	public override string Type
	{
		get { return SpawnTurretData.TypeName; }
	}

	public string   TurretId       { get { return m_turret; } }
	public string[] SpawnTags      { get { return GameActionUtils.SplitList(m_spawnTags); } }
	public bool     UseGlobalTags  { get { return m_useGlobalTags; } }
	public string   Target         { get { return m_target; } }
	public string   AimType        { get { return m_aimType; } }
	public bool     CanBeOveridden { get { return m_canBeOveridden; } }
	public string   TagName        { get { return m_tagName; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} '{1}' {2}", m_turret, m_tagName, m_aimType);
	}
}

/// <summary>
/// Wakes up or puts to sleep the turrets spawned under a tag name; a mini turret can only be woken.
/// </summary>
public class SetStateForTurret : HdEventAction
{
	public SetStateForTurret(SetStateForTurretData data)
		: base(data)
	{ }

	public override void Start()
	{
		SetStateForTurretData data = (mData as SetStateForTurretData);
		// A copy of the character list is walked, so calls that change the scene's characters do
		// not disturb the loop.
		foreach (Character character in Scene.CharsAll.ToList())
		{
			// A character is tested as a full turret first and as a mini turret only when it is
			// not one.
			Turret turret = character as Turret;
			MiniTurret miniTurret = character as MiniTurret;
			if (turret != null && turret.TagName == data.TagName)
			{
				if (data.Active)
				{
					turret.ActivateTurret();
				}
				else
				{
					turret.DeactivateTurret();
				}
			}
			else if (miniTurret != null && miniTurret.TagName == data.TagName && data.Active)
			{
				// A mini turret is only ever woken: with Active false, matching mini turrets are
				// left as they are.
				miniTurret.ActivateTurret();
			}
		}
	}
}

/// <summary>
/// XML fields: "tag_name" and "active".
/// </summary>
public class SetStateForTurretData : HdEventActionData
{
	[SerializeField]
	private string m_tagName = string.Empty;
	[SerializeField]
	private bool m_active;

	public SetStateForTurretData()
	{ }

	public static SetStateForTurretData Creator()
	{
		return ScriptableObject.CreateInstance<SetStateForTurretData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new SetStateForTurret(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_tagName = HdXmlUtils.GetString(node, "tag_name", string.Empty);
		// Without the field the turrets are woken, while an unparsed instance keeps false and puts
		// them to sleep.
		m_active = HdXmlUtils.GetBool(node, "active", true);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "tag_name", m_tagName);
		HdXmlUtils.AddItem(node, xmlDoc, "active", m_active.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "SetStateForTurret"; }
	}

	public override string Type
	{
		get { return SetStateForTurretData.TypeName; }
	}

	public string TagName { get { return m_tagName; } }
	public bool   Active  { get { return m_active; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("'{0}' {1}", m_tagName, m_active);
	}
}

/// <summary>
/// Brings the pooled player into the level at the current stage's start cover and starts the
/// game with it.
/// </summary>
public class PlayerSpawn : HdEventAction
{
	public PlayerSpawn(PlayerSpawnData data)
		: base(data)
	{ }

	public override void Start()
	{
		// The pooled player object is switched on before the Player wraps it.
		GameObject playerObject = Singleton<CharacterPool>.Instance.GetPlayerInstance();
		playerObject.SetActive(true);

		Player player = new Player(playerObject, null);
		// The player stands with the spawned characters; the end of a melee puts it back there.
		player.SetParent(Singleton<MissionManager>.Instance.CurrentSceneInfo.EnemyParent);
		// The tuning comes from the model's player data once the player exists.
		player.InitFromData();
		// The camera turns to the start cover, so the player stands in it first.
		player.TeleportToNextStage();
		// The game starts only once the player stands at its start cover.
		Scene.inst.StartGame(player);
		// The cast gives null when the start cover is not a player cover, and that null is stored.
		Singleton<MissionManager>.Instance.CurrentMission.PlayerCover = player.StartCover as PlayerCover;
	}
}

/// <summary>
/// Has no XML fields of its own.
/// </summary>
public class PlayerSpawnData : HdEventActionData
{
	public PlayerSpawnData()
	{ }

	public static PlayerSpawnData Creator()
	{
		return ScriptableObject.CreateInstance<PlayerSpawnData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new PlayerSpawn(this);
	}

	/// <summary>
	/// Only the common fields are written; with no ParseNode of its own, only the base fields are
	/// read back.
	/// </summary>
	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		return EmitXmlCommon(xmlDoc);
	}

	public static new string TypeName
	{
		get { return "PlayerSpawn"; }
	}

	public override string Type
	{
		get { return PlayerSpawnData.TypeName; }
	}

	protected override void DebugBuildText()
	{
	}
}

/// <summary>
/// Spawns a prisoner at a locator picked by tag, with its behaviour and tag.
/// </summary>
public class SpawnPrisoner : HdEventAction
{
	public SpawnPrisoner(SpawnPrisonerData data)
		: base(data)
	{ }

	public override void Start()
	{
		SpawnPrisonerData data = (mData as SpawnPrisonerData);
		Locator locator = EventUtils.GetRandomLocator<Locator>(data.SpawnTags, data.UseGlobalTags);
		HdDebug.Assert(locator != null, string.Format("No locator tagged '{0}'.", string.Join(",", data.SpawnTags)));
		if (locator == null)
		{
			return;
		}

		// A spawned character that is not a prisoner gets neither tag nor behaviour.
		Prisoner prisoner = Scene.Hive.SpawnPrisoner(data.Prisoner, locator.gameObject, null) as Prisoner;
		if (prisoner != null)
		{
			// The tag is what MovePrisoner and KillPrisoners match on later.
			prisoner.SetTag(data.PrisonerTag);
			prisoner.SetBehaviour(data.Behaviour, data.CanDie, data.DieDelay);
		}
	}
}

/// <summary>
/// XML fields: "prisoner", "spawn_tags", "use_global_tags", "prisoner_tag", "behaviour",
/// "can_die" and "die_delay".
/// </summary>
public class SpawnPrisonerData : HdEventActionData
{
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.Prisoners)]
	private string m_prisoner = string.Empty;
	[SerializeField]
	private string m_spawnTags = string.Empty;
	[SerializeField]
	private bool m_useGlobalTags;
	[SerializeField]
	private string m_prisonerTag = string.Empty;
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.PrisonerBehaviour)]
	private string m_behaviour = string.Empty;
	[SerializeField]
	private bool m_canDie;
	[SerializeField]
	private float m_dieDelay;

	public SpawnPrisonerData()
	{ }

	public static SpawnPrisonerData Creator()
	{
		return ScriptableObject.CreateInstance<SpawnPrisonerData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new SpawnPrisoner(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_prisoner = HdXmlUtils.GetString(node, "prisoner", string.Empty);
		m_spawnTags = HdXmlUtils.GetString(node, "spawn_tags", string.Empty);
		m_useGlobalTags = HdXmlUtils.GetBool(node, "use_global_tags", false);
		m_prisonerTag = HdXmlUtils.GetString(node, "prisoner_tag", string.Empty);
		// Missing from the node, the behaviour is "sittingalways"; the field initializer is empty.
		m_behaviour = HdXmlUtils.GetString(node, "behaviour", "sittingalways");
		m_canDie = HdXmlUtils.GetBool(node, "can_die", false);
		m_dieDelay = HdXmlUtils.GetFloat(node, "die_delay", 0f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "prisoner", m_prisoner);
		HdXmlUtils.AddItem(node, xmlDoc, "spawn_tags", m_spawnTags);
		HdXmlUtils.AddItem(node, xmlDoc, "use_global_tags", m_useGlobalTags.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "prisoner_tag", m_prisonerTag);
		HdXmlUtils.AddItem(node, xmlDoc, "behaviour", m_behaviour);
		HdXmlUtils.AddItem(node, xmlDoc, "can_die", m_canDie.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "die_delay", m_dieDelay.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "SpawnPrisoner"; }
	}

	public override string Type
	{
		get { return SpawnPrisonerData.TypeName; }
	}

	public string   Prisoner      { get { return m_prisoner; } }
	public string[] SpawnTags     { get { return GameActionUtils.SplitList(m_spawnTags); } }
	public bool     UseGlobalTags { get { return m_useGlobalTags; } }
	public string   PrisonerTag   { get { return m_prisonerTag; } }
	public string   Behaviour     { get { return m_behaviour; } }
	public bool     CanDie        { get { return m_canDie; } }
	public float    DieDelay      { get { return m_dieDelay; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} '{1}' {2}", m_prisoner, m_prisonerTag, m_behaviour);
	}
}

/// <summary>
/// Walks the prisoners with a tag to a locator picked by tag.
/// </summary>
public class MovePrisoner : HdEventAction
{
	public MovePrisoner(MovePrisonerData data)
		: base(data)
	{ }

	public override void Start()
	{
		MovePrisonerData data = (mData as MovePrisonerData);
		// Only living prisoners with exactly this tag, taken as a copy so the moves cannot disturb
		// the loop.
		foreach (Prisoner prisoner in Scene.CharsAll.OfType<Prisoner>().Where(p => p.IsAlive() && p.PrisonerTag == data.PrisonerTag).ToList())
		{
			// A locator is drawn for each prisoner and always from every stage, so prisoners of
			// one tag may head to different locators.
			Locator target = EventUtils.GetRandomLocator<Locator>(data.TargetTags, true);
			// A prisoner for whom no locator is found stays put; the others still move.
			HdDebug.Assert(target != null, string.Format("No locator tagged '{0}'.", string.Join(",", data.TargetTags)));
			if (target != null)
			{
				prisoner.MoveToLocation(target.gameObject, data.Speed, data.DieUponReaching, data.DestroyTime);
			}
		}
	}
}

/// <summary>
/// XML fields: "prisoner_tag", "target_tags", "speed", "die_upon_reaching" and "destroy_time".
/// </summary>
public class MovePrisonerData : HdEventActionData
{
	[SerializeField]
	private string m_prisonerTag = string.Empty;
	[SerializeField]
	private string m_targetTags = string.Empty;
	[SerializeField]
	private float m_speed;
	[SerializeField]
	private bool m_dieUponReaching;
	[SerializeField]
	private float m_destroyTime;

	public MovePrisonerData()
	{ }

	public static MovePrisonerData Creator()
	{
		return ScriptableObject.CreateInstance<MovePrisonerData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new MovePrisoner(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_prisonerTag = HdXmlUtils.GetString(node, "prisoner_tag", string.Empty);
		m_targetTags = HdXmlUtils.GetString(node, "target_tags", string.Empty);
		// Missing fields give speed 1, no death on arrival and a destroy time of 10.
		m_speed = HdXmlUtils.GetFloat(node, "speed", 1f);
		m_dieUponReaching = HdXmlUtils.GetBool(node, "die_upon_reaching", false);
		m_destroyTime = HdXmlUtils.GetFloat(node, "destroy_time", 10f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "prisoner_tag", m_prisonerTag);
		HdXmlUtils.AddItem(node, xmlDoc, "target_tags", m_targetTags);
		HdXmlUtils.AddItem(node, xmlDoc, "speed", m_speed.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "die_upon_reaching", m_dieUponReaching.ToString());
		HdXmlUtils.AddItem(node, xmlDoc, "destroy_time", m_destroyTime.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "MovePrisoner"; }
	}

	public override string Type
	{
		get { return MovePrisonerData.TypeName; }
	}

	public string   PrisonerTag     { get { return m_prisonerTag; } }
	public string[] TargetTags      { get { return GameActionUtils.SplitList(m_targetTags); } }
	public float    Speed           { get { return m_speed; } }
	public bool     DieUponReaching { get { return m_dieUponReaching; } }
	public float    DestroyTime     { get { return m_destroyTime; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("'{0}' to {1}", m_prisonerTag, m_targetTags);
	}
}

/// <summary>
/// Kills the prisoners with a tag, or every prisoner when the tag is empty.
/// </summary>
public class KillPrisoners : HdEventAction
{
	public KillPrisoners(KillPrisonersData data)
		: base(data)
	{ }

	public override void Start()
	{
		KillPrisonersData data = (mData as KillPrisonersData);
		// Only living prisoners are taken, and a copy of them, since killing them changes their
		// state during the loop.
		foreach (Prisoner prisoner in Scene.CharsAll.OfType<Prisoner>().Where(p => p.IsAlive()).ToList())
		{
			// An empty tag matches every living prisoner; otherwise the tag must match exactly.
			if (string.IsNullOrEmpty(data.PrisonerTag) || prisoner.PrisonerTag == data.PrisonerTag)
			{
				prisoner.Kill(data.DestroyTime);
			}
		}
	}
}

/// <summary>
/// XML fields: "prisoner_tag" and "destroy_time".
/// </summary>
public class KillPrisonersData : HdEventActionData
{
	[SerializeField]
	private string m_prisonerTag = string.Empty;
	[SerializeField]
	private float m_destroyTime;

	public KillPrisonersData()
	{ }

	public static KillPrisonersData Creator()
	{
		return ScriptableObject.CreateInstance<KillPrisonersData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new KillPrisoners(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_prisonerTag = HdXmlUtils.GetString(node, "prisoner_tag", string.Empty);
		// Missing from the node, the destroy time is 10; the field initializer, used when
		// unparsed, is 0.
		m_destroyTime = HdXmlUtils.GetFloat(node, "destroy_time", 10f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "prisoner_tag", m_prisonerTag);
		HdXmlUtils.AddItem(node, xmlDoc, "destroy_time", m_destroyTime.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "KillPrisoners"; }
	}

	public override string Type
	{
		get { return KillPrisonersData.TypeName; }
	}

	public string PrisonerTag { get { return m_prisonerTag; } }
	public float  DestroyTime { get { return m_destroyTime; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("'{0}'", m_prisonerTag);
	}
}

/// <summary>
/// Kills every living character that carries one of the tags.
/// </summary>
public class KillCharacter : HdEventAction
{
	public KillCharacter(KillCharacterData data)
		: base(data)
	{ }

	public override void Start()
	{
		KillCharacterData data = (mData as KillCharacterData);
		string[] tags = data.CharacterTags;
		// A character is killed when it carries any listed tag; with no tags listed, nothing
		// matches and nobody dies.
		foreach (Character character in Scene.CharsAll.Where(c => c.IsAlive() && tags.Any(t => c.ContainsCharacterTag(t))).ToList())
		{
			// Infinite damage passes every modifier and always empties the health.
			character.OnDamage(new DamageInfo(float.PositiveInfinity, DamageInfo.Type.Bullet, WeaponData.AmmoType.None, null, Vector3.zero, 0f, 0f, 0f, null));
		}
	}
}

/// <summary>
/// XML fields: "character_tags".
/// </summary>
public class KillCharacterData : HdEventActionData
{
	[SerializeField]
	private string m_characterTags = string.Empty;

	public KillCharacterData()
	{ }

	public static KillCharacterData Creator()
	{
		return ScriptableObject.CreateInstance<KillCharacterData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new KillCharacter(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_characterTags = HdXmlUtils.GetString(node, "character_tags", string.Empty);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "character_tags", m_characterTags);
		return node;
	}

	public static new string TypeName
	{
		get { return "KillCharacter"; }
	}

	public override string Type
	{
		get { return KillCharacterData.TypeName; }
	}

	public string[] CharacterTags { get { return GameActionUtils.SplitList(m_characterTags); } }

	protected override void DebugBuildText()
	{
		m_debugText = m_characterTags;
	}
}

/// <summary>
/// Sends the squad mates with a tag name walking to a locator picked by tag.
/// </summary>
public class MoveNPC : HdEventAction
{
	public MoveNPC(MoveNPCData data)
		: base(data)
	{ }

	public override void Start()
	{
		MoveNPCData data = (mData as MoveNPCData);
		// One locator is drawn for all the squad mates, so they all head for the same point.
		Locator target = EventUtils.GetRandomLocator<Locator>(data.TargetTags, data.UseGlobalTags);
		HdDebug.Assert(target != null, string.Format("No locator tagged '{0}'.", string.Join(",", data.TargetTags)));
		// Without a locator, no one moves.
		if (target == null)
		{
			return;
		}
		// FindNPCs matches the tag name exactly, so an empty tag name selects the fighters spawned
		// without one.
		foreach (GenericFighter npc in GameActionUtils.FindNPCs(data.TagName))
		{
			npc.MoveTo(target.transform.position);
		}
	}
}

/// <summary>
/// XML fields: "tag_name", "target_tags" and "use_global_tags".
/// </summary>
public class MoveNPCData : HdEventActionData
{
	[SerializeField]
	private string m_tagName = string.Empty;
	[SerializeField]
	private string m_targetTags = string.Empty;
	[SerializeField]
	private bool m_useGlobalTags;

	public MoveNPCData()
	{ }

	public static MoveNPCData Creator()
	{
		return ScriptableObject.CreateInstance<MoveNPCData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new MoveNPC(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_tagName = HdXmlUtils.GetString(node, "tag_name", string.Empty);
		m_targetTags = HdXmlUtils.GetString(node, "target_tags", string.Empty);
		m_useGlobalTags = HdXmlUtils.GetBool(node, "use_global_tags", false);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "tag_name", m_tagName);
		HdXmlUtils.AddItem(node, xmlDoc, "target_tags", m_targetTags);
		HdXmlUtils.AddItem(node, xmlDoc, "use_global_tags", m_useGlobalTags.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "MoveNPC"; }
	}

	public override string Type
	{
		get { return MoveNPCData.TypeName; }
	}

	public string   TagName       { get { return m_tagName; } }
	public string[] TargetTags    { get { return GameActionUtils.SplitList(m_targetTags); } }
	public bool     UseGlobalTags { get { return m_useGlobalTags; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("'{0}' to {1}", m_tagName, m_targetTags);
	}
}

/// <summary>
/// Has the squad mates with a tag name take or leave their cover, reload or stop where they are.
/// </summary>
public class TriggerNPCAction : HdEventAction
{
	public TriggerNPCAction(TriggerNPCActionData data)
		: base(data)
	{ }

	public override void Start()
	{
		TriggerNPCActionData data = (mData as TriggerNPCActionData);
		foreach (GenericFighter npc in GameActionUtils.FindNPCs(data.TagName))
		{
			// Each matching squad mate gets the same command.
			switch (data.NPCAction)
			{
			case TriggerNPCActionData.eNPCAction.CoverIn:
				npc.TryCoverIn();
				break;
			case TriggerNPCActionData.eNPCAction.CoverOut:
				npc.TryCoverOut();
				break;
			case TriggerNPCActionData.eNPCAction.Reload:
				npc.WantToReload();
				break;
			case TriggerNPCActionData.eNPCAction.Stop:
				npc.Stop();
				break;
			}
		}
	}
}

/// <summary>
/// XML fields: "tag_name" and "npc_action".
/// </summary>
public class TriggerNPCActionData : HdEventActionData
{
	public enum eNPCAction
	{
		CoverIn,
		CoverOut,
		Reload,
		Stop
	}

	[SerializeField]
	private string m_tagName = string.Empty;
	[SerializeField]
	private eNPCAction m_npcAction;

	public TriggerNPCActionData()
	{ }

	public static TriggerNPCActionData Creator()
	{
		return ScriptableObject.CreateInstance<TriggerNPCActionData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new TriggerNPCAction(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_tagName = HdXmlUtils.GetString(node, "tag_name", string.Empty);
		// Missing from the node, the command is CoverIn, the enum's first value.
		EnumUtils.stringToEnum(HdXmlUtils.GetString(node, "npc_action", eNPCAction.CoverIn.ToString()), out m_npcAction);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "tag_name", m_tagName);
		HdXmlUtils.AddItem(node, xmlDoc, "npc_action", m_npcAction.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "TriggerNPCAction"; }
	}

	public override string Type
	{
		get { return TriggerNPCActionData.TypeName; }
	}

	public string     TagName   { get { return m_tagName; } }
	public eNPCAction NPCAction { get { return m_npcAction; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("'{0}' {1}", m_tagName, m_npcAction);
	}
}

/// <summary>
/// Names the squad mate the enemies go for, and how often they still shoot the player instead;
/// "None" lets them pick freely again.
/// </summary>
public class SetNPCTarget : HdEventAction
{
	public SetNPCTarget(SetNPCTargetData data)
		: base(data)
	{ }

	public override void Start()
	{
		SetNPCTargetData data = (mData as SetNPCTargetData);
		// "None" clears the protected squad mate; any other name is stored as given, and an empty
		// name has the same effect as "None".
		Hive.mProtectNPCID = data.NPC == "None" ? string.Empty : data.NPC;
		// Set even when the squad mate is cleared, so the stored percentage always follows the
		// last action that ran.
		Hive.mProtectTargetPercentage = data.PlayerTargetPercentage;
	}
}

/// <summary>
/// XML fields: "npc" and "player_target_percentage".
/// </summary>
public class SetNPCTargetData : HdEventActionData
{
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.NPCs)]
	private string m_npc = string.Empty;
	[SerializeField]
	private float m_playerTargetPercentage;

	public SetNPCTargetData()
	{ }

	public static SetNPCTargetData Creator()
	{
		return ScriptableObject.CreateInstance<SetNPCTargetData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new SetNPCTarget(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_npc = HdXmlUtils.GetString(node, "npc", "None");
		// Missing from the node, the npc is "None" and the percentage 50.
		m_playerTargetPercentage = HdXmlUtils.GetFloat(node, "player_target_percentage", 50f);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "npc", m_npc);
		HdXmlUtils.AddItem(node, xmlDoc, "player_target_percentage", m_playerTargetPercentage.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "SetNPCTarget"; }
	}

	public override string Type
	{
		get { return SetNPCTargetData.TypeName; }
	}

	public string NPC                    { get { return m_npc; } }
	public float  PlayerTargetPercentage { get { return m_playerTargetPercentage; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("{0} {1}%", m_npc, m_playerTargetPercentage);
	}
}

/// <summary>
/// Marks the squad mates with a tag name as ones the mission cannot lose, or clears the mark, and
/// refreshes their health bar on the HUD.
/// </summary>
public class SetMissionCriticalNPC : HdEventAction
{
	public SetMissionCriticalNPC(SetMissionCriticalNPCData data)
		: base(data)
	{ }

	public override void Start()
	{
		SetMissionCriticalNPCData data = (mData as SetMissionCriticalNPCData);
		foreach (GenericFighter npc in GameActionUtils.FindNPCs(data.TagName))
		{
			// Sets or clears the mark, so the same action can also release squad mates.
			npc.MissionCriticalNPC = data.Critical;
		}
		// The HUD is refreshed even when no squad mate matched.
		if (Main.Instance.Nui.hud != null)
		{
			Main.Instance.Nui.hud.UpdateMissionCriticalNPCInfo();
		}
	}
}

/// <summary>
/// XML fields: "tag_name" and "critical".
/// </summary>
public class SetMissionCriticalNPCData : HdEventActionData
{
	[SerializeField]
	private string m_tagName = string.Empty;
	[SerializeField]
	private bool m_critical;

	public SetMissionCriticalNPCData()
	{ }

	public static SetMissionCriticalNPCData Creator()
	{
		return ScriptableObject.CreateInstance<SetMissionCriticalNPCData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new SetMissionCriticalNPC(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		m_tagName = HdXmlUtils.GetString(node, "tag_name", string.Empty);
		// Missing from the node, the mark is set; an unparsed instance keeps false and clears it.
		m_critical = HdXmlUtils.GetBool(node, "critical", true);
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "tag_name", m_tagName);
		HdXmlUtils.AddItem(node, xmlDoc, "critical", m_critical.ToString());
		return node;
	}

	public static new string TypeName
	{
		get { return "SetMissionCriticalNPC"; }
	}

	public override string Type
	{
		get { return SetMissionCriticalNPCData.TypeName; }
	}

	public string TagName  { get { return m_tagName; } }
	public bool   Critical { get { return m_critical; } }

	protected override void DebugBuildText()
	{
		m_debugText = string.Format("'{0}' {1}", m_tagName, m_critical);
	}
}

/// <summary>
/// One entry of an enemy targeting override: enemies of this type target the player with this
/// percentage, the rest of the time a squad mate.
/// </summary>
[System.Serializable]
public class EnemyTargetData
{
	/// <summary>
	/// The enemy type the entry applies to.
	/// </summary>
	public CharacterData.eCharacterType type;
	/// <summary>
	/// The percentage of the time such an enemy aims at the player instead of a squad mate.
	/// </summary>
	public float targetpercentage;
}

/// <summary>
/// Replaces the enemies' targeting overrides with the configured ones.
/// </summary>
public class EnemySetTarget : HdEventAction
{
	public EnemySetTarget(EnemySetTargetData data)
		: base(data)
	{ }

	public override void Start()
	{
		EnemySetTargetData data = (mData as EnemySetTargetData);
		// The hive keeps and later clears the list it is given, so it gets a copy.
		Hive.SetOverrideTargetPercentForEnemy(new List<EnemyTargetData>(data.Targets));
	}
}

/// <summary>
/// XML fields: a "targets" list of "target" elements, each with "enemy_type" and "percentage".
/// </summary>
public class EnemySetTargetData : HdEventActionData
{
	[SerializeField]
	private List<EnemyTargetData> m_targets = new List<EnemyTargetData>();

	public EnemySetTargetData()
	{ }

	public static EnemySetTargetData Creator()
	{
		return ScriptableObject.CreateInstance<EnemySetTargetData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new EnemySetTarget(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// Cleared first, so parsing again replaces the list instead of adding to it.
		m_targets.Clear();
		XmlNode targetsNode = node["targets"];
		// Without a "targets" element, the list stays empty and the action hands the hive an empty
		// list.
		if (targetsNode == null)
		{
			return;
		}
		for (XmlNode child = targetsNode.FirstChild; child != null; child = child.NextSibling)
		{
			// Only "target" children count; other elements and comments are skipped.
			if (child.Name != "target")
			{
				continue;
			}
			EnemyTargetData target = new EnemyTargetData();
			// An entry without an enemy type applies to Bot, and one without a percentage uses
			// 100.
			EnumUtils.stringToEnum(HdXmlUtils.GetString(child, "enemy_type", CharacterData.eCharacterType.Bot.ToString()), out target.type);
			target.targetpercentage = HdXmlUtils.GetFloat(child, "percentage", 100f);
			m_targets.Add(target);
		}
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		// A null value makes an empty container element, which the entries are then added under.
		XmlNode targetsNode = HdXmlUtils.AddItem(node, xmlDoc, "targets", (string)null);
		foreach (EnemyTargetData target in m_targets)
		{
			XmlNode targetNode = HdXmlUtils.AddItem(targetsNode, xmlDoc, "target", (string)null);
			HdXmlUtils.AddItem(targetNode, xmlDoc, "enemy_type", target.type.ToString());
			HdXmlUtils.AddItem(targetNode, xmlDoc, "percentage", target.targetpercentage.ToString());
		}
		return node;
	}

	public static new string TypeName
	{
		get { return "EnemySetTarget"; }
	}

	public override string Type
	{
		get { return EnemySetTargetData.TypeName; }
	}

	public List<EnemyTargetData> Targets { get { return m_targets; } }

	protected override void DebugBuildText()
	{
		// e.g. a Bot entry at 100 and another at 40 give "Bot 100%,Bot 40%".
		m_debugText = string.Join(",", m_targets.Select(t => string.Format("{0} {1}%", t.type, t.targetpercentage)).ToArray());
	}
}

/// <summary>
/// Puts the named weapon in the player's hands, when the player carries it; "Any" keeps the
/// current one.
/// </summary>
public class SetDefaultWeapon : HdEventAction
{
	public SetDefaultWeapon(SetDefaultWeaponData data)
		: base(data)
	{ }

	public override void Start()
	{
		SetDefaultWeaponData data = (mData as SetDefaultWeaponData);
		// "Any", a missing scene or a missing player leaves the weapon in hand as it is.
		if (data.Weapon == "Any" || !Scene.Exists() || Scene.Player == null)
		{
			return;
		}
		// A weapon the player does not carry is ignored, so the action cannot hand out new
		// weapons.
		if (Scene.Player.inventory.GetWeapon(data.Weapon) != null)
		{
			// The weapon in hand is the profile's equipped one too, as after a switch.
			Main.Instance.PlayerInfo.weapons.EquipWeaponIfBought(data.Weapon);
			// Switched in hand only after the profile has been updated.
			Scene.Player.inventory.SetCurrentWeapon(data.Weapon);
		}
	}
}

/// <summary>
/// XML fields: "weapon".
/// </summary>
public class SetDefaultWeaponData : HdEventActionData
{
	[SerializeField]
	[Dropdown(DropdownAttribute.Type.Weapon)]
	private string m_weapon = "Any";

	public SetDefaultWeaponData()
	{ }

	public static SetDefaultWeaponData Creator()
	{
		return ScriptableObject.CreateInstance<SetDefaultWeaponData>();
	}

	public override HdEventAction CreateRunTimeEntity()
	{
		return new SetDefaultWeapon(this);
	}

	public override void ParseNode(XmlNode node)
	{
		base.ParseNode(node);

		// Missing from the node, the weapon is "Any", so the action does nothing.
		m_weapon = HdXmlUtils.GetString(node, "weapon", "Any");
	}

	public override XmlNode EmitXml(XmlDocument xmlDoc)
	{
		XmlNode node = EmitXmlCommon(xmlDoc);
		HdXmlUtils.AddItem(node, xmlDoc, "weapon", m_weapon);
		return node;
	}

	public static new string TypeName
	{
		get { return "SetDefaultWeapon"; }
	}

	public override string Type
	{
		get { return SetDefaultWeaponData.TypeName; }
	}

	public string Weapon { get { return m_weapon; } }

	protected override void DebugBuildText()
	{
		m_debugText = m_weapon;
	}
}

/// <summary>
/// Lookups the mission actions share.
/// </summary>
public static class GameActionUtils
{
	/// <summary>
	/// Splits a comma-separated list, trimmed, without empty entries.
	/// </summary>
	public static string[] SplitList(string list)
	{
		// Null and empty both give an empty array, never null, so callers can check Length.
		if (string.IsNullOrEmpty(list))
		{
			return new string[0];
		}
		// Entries are trimmed and empty ones dropped, e.g. " a, ,b," gives a and b.
		return list.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
	}

	/// <summary>
	/// The living squad mates spawned under a tag name.
	/// </summary>
	public static List<GenericFighter> FindNPCs(string tagName)
	{
		// Only living generic fighters whose tag name matches exactly, case included, as a copy
		// that callers can walk while the scene changes.
		return Scene.CharsAll.OfType<GenericFighter>().Where(n => n.IsAlive() && n.TagName == tagName).ToList();
	}

	/// <summary>
	/// Every locator of the kind that carries one of the tags; empty when none does.
	/// </summary>
	public static List<T> FindLocators<T>(string[] tags) where T : Locator
	{
		List<T> list = tags.Length == 0 ? null : Singleton<MissionManager>.Instance.CurrentSceneInfo.LocatorManager.FilterList<T>(tags);
		return list ?? new List<T>();
	}
}
