/*
 * Holds the player's whole save as one XML-serialized SaveData object and exposes each section
 * through its controller. Construction loads the file, or rebuilds fresh data through FirstStart
 * when the read fails or the version is too old, then runs each section's persistence check.
 * Writes are driven by Update: a pending Save() request, or a raised flush flag while autosave is
 * on, triggers a write of the XML plus a few PlayerPrefs values. The controller properties read
 * through _save, so it must be set before any of them is used.
 */
using System;
using System.IO;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using Zenmetor;

public class SaveLogger : LoggerSingleton<SaveLogger> {
	public SaveLogger() {
		SetLoggerName("Player.Save");
		SetLevel(10);
	}
}

public class PlayerInfo
{
	/// <summary>
	/// LoadImpl discards any loaded save whose version attribute is lower than this and rebuilds
	/// the data from scratch.
	/// </summary>
	private const int SaveVersion = 2;

	//---Nested Classes---
	public class SaveData
	{
		[XmlAttribute]
		public int version = SaveVersion;

		public AbilitiesSave abilities = new AbilitiesSave();
		public StatsSave stats = new StatsSave();
		public MissionsSave missions = new MissionsSave();
		public WeaponsSave weapons = new WeaponsSave();
		public CostumesSave costumes = new CostumesSave();
		public ConsumablesSave consumables = new ConsumablesSave();
		public MGMCodesSave mgmCodes = new MGMCodesSave();
		public UpgradesSave upgrades = new UpgradesSave();
		public StatisticsSave statistics = new StatisticsSave();
		public SpecialsSave specials = new SpecialsSave();
		public HelmetsSave helmets = new HelmetsSave();
		public BaseDefenseUpgradeNodeSave baseDefenseUpgrades = new BaseDefenseUpgradeNodeSave();
		public CollectablesSave collectables = new CollectablesSave();
        public PerksSave perks = new PerksSave();
    }

	//---Properties---
	public bool autoSaveEnabled		{ get; set; }
	public float lastWeaponChangedTime { get; set; }
	public string lastSpecialWeaponId { get; set; }
	/// <summary>
	/// Each section property returns null when the save or that section is missing, rather than
	/// throwing.
	/// </summary>
	public AbilitiesSave.Controller abilities	{ get { return _save != null && _save.abilities != null ? _save.abilities.controller	: null; } }
	public StatsSave.Controller		stats		{ get { return _save != null && _save.stats		!= null ? _save.stats.controller		: null; } }
	public MissionsSave.Controller	missions	{ get { return _save != null && _save.missions	!= null ? _save.missions.controller		: null; } }
	public WeaponsSave.Controller	weapons		{ get { return _save != null && _save.weapons	!= null ? _save.weapons.controller		: null; } }
	public CostumesSave.Controller costumes		{ get { return _save != null && _save.costumes	!= null ? _save.costumes.controller		: null; } }
	public ConsumablesSave.Controller consumables { get { return _save != null && _save.consumables != null ? _save.consumables.controller : null; } }
	public MGMCodesSave.Controller mgmCodes		{ get { return _save != null && _save.mgmCodes != null ? _save.mgmCodes.controller		: null; } }
	public UpgradesSave.Controller upgrades		{ get { return _save != null && _save.upgrades != null ? _save.upgrades.controller		: null; } }
	public StatisticsSave.Controller statistics	{ get { return _save != null && _save.statistics != null ? _save.statistics.controller	: null; } }
	public SpecialsSave.Controller specials		{ get { return _save != null && _save.specials != null ? _save.specials.controller		: null; } }
    public PerksSave.Controller perks           { get { return _save != null && _save.perks != null ? _save.perks.controller : null; } }
    public HelmetsSave.Controller helmets		{ get { return _save != null && _save.helmets != null ? _save.helmets.controller		: null; } }
	public BaseDefenseUpgradeNodeSave.Controller baseDefenseUpgrades { get { return _save != null && _save.baseDefenseUpgrades != null ? _save.baseDefenseUpgrades.controller		: null; } }
	public CollectablesSave.Controller collectables { get { return _save != null && _save.collectables != null ? _save.collectables.controller		: null; } }
	
	//---Fields---
	public bool resetting = false;
	private SaveData _save = null;
	/// <summary>
	/// Set by Save() and cleared by Update after the write, so repeated Save() calls within one
	/// frame produce a single write.
	/// </summary>
	private bool _forcedSave = false;

	//---Public---
	public PlayerInfo()
	{
		// Autosave starts off, so until it is enabled, only explicit Save() requests lead to a
		// write from Update.
		autoSaveEnabled = false;
		LoadImpl();
		// Queues a write for the next Update, so a freshly rebuilt or loaded save is written back
		// to disk.
		Save();
		missions.Refresh();
	}

	private bool CheckFlushAll()
	{
		// The non-short-circuiting | calls CheckFlush on every listed controller each time,
		// instead of stopping at the first one that returns true.
		return  abilities.CheckFlush() |
				stats.CheckFlush() |
				missions.CheckFlush() |
				weapons.CheckFlush() |
				costumes.CheckFlush() |
				consumables.CheckFlush() |
				mgmCodes.CheckFlush() |
				upgrades.CheckFlush() |
				statistics.CheckFlush() |
				helmets.CheckFlush() |
				baseDefenseUpgrades.CheckFlush() |
                perks.CheckFlush();
	}

	public SaveData GetSaveInfo()
	{
		return _save;
	}

	public void Save()
	{
		_forcedSave = true;
	}
	
	/// <summary>
	/// Writes at once and leaves _forcedSave untouched, so a queued request still writes again on
	/// the next Update.
	/// </summary>
	public void SaveImmediate()
	{
		SaveImpl();
	}

	public void Update()
	{
		// These updates run before the flush check, so a flush raised during them is seen in this
		// same call.
		stats.Update();
        upgrades.Update(force: false);
		baseDefenseUpgrades.Update(force: false);
		
		// The && short-circuits, so with autosave off, CheckFlushAll is not called and flush flags
		// alone never cause a write.
		bool autoSave = autoSaveEnabled && CheckFlushAll();

		if (_forcedSave || autoSave)
		{
			SaveImpl();
			_forcedSave = false;
		}
	}

	public void ResetProgress()
	{
		// Removes the save file and then reloads scene 0.
		File.Delete(Path.Combine(StorageManager.PersistentDataPath, Const.SaveFileName));
		Application.LoadLevel(0);
	}

	public void FirstStart()
	{
        // Replaces the save first, because every controller property reads through _save; the
        // steps below all write into this new data.
        _save = new SaveData();

		var commonData = Main.Instance.Data.common;

		// The starting hard, soft and rp currency come from common data; the two extra arguments
		// are passed as empty strings.
		stats.EarnMoney("hard", commonData.startHard, string.Empty, string.Empty);
		stats.EarnMoney("soft", commonData.startSoft, string.Empty, string.Empty);
		stats.xp = 1;
		stats.difficultyRating = 1.0f;
		stats.EarnMoney("rp", commonData.startRp,  string.Empty, string.Empty);
		stats.tutorialSCReward = commonData.tutorialSCReward;

		//Unlock first weapons on level start
        var unlockedWeapons = Main.Instance.Data.common.GetUnlockedWeaponsOnStart();
		if (unlockedWeapons != null)
        {
            foreach (var id in unlockedWeapons)
            {
                weapons.AddWeapon(id);
            }
        }

        // All three start weapons go into the player inventory, but only the medium-range one is
        // equipped.
        if (!String.IsNullOrEmpty(commonData.startShortRangeWeapon))
        {
            weapons.AddWeaponToInventory(commonData.startShortRangeWeapon, CostumeData.eCostumeType.Player);
        }

        if (!String.IsNullOrEmpty(commonData.startMediumRangeWeapon))
        {
            weapons.AddWeaponToInventory(commonData.startMediumRangeWeapon, CostumeData.eCostumeType.Player);
            weapons.EquipWeapon(commonData.startMediumRangeWeapon, CostumeData.eCostumeType.Player);
        }

        if (!String.IsNullOrEmpty(commonData.startLongRangeWeapon))
        {
            weapons.AddWeaponToInventory(commonData.startLongRangeWeapon, CostumeData.eCostumeType.Player);
        }

		//First mission
		missions.Refresh();
		
        stats.ResetMaxEnergy();
		stats.FulfillEnergy();
		stats.FulfillFuryEnergy();
		stats.FulfillChasisHealth();

		stats.ZeroCurrency3Value();

		consumables.AddConsumable("LAUNCHER_G52", Main.Instance.Data.common.startGrenades);
        consumables.AddConsumable("LAUNCHER_R52", Main.Instance.Data.common.startRockets);
		consumables.AddConsumable("LAUNCHER_EMP", Main.Instance.Data.common.startEMPs);
		consumables.AddConsumable("medkit", commonData.startMedkits);

		App.FirstGameLaunch = true;

		// Only queues the write; it happens on the next Update.
		Save();
	}

	//---Private---
	private void LoadImpl()
	{
        // Stays true unless the read throws or the version check fails.
        bool loadSuccess = true;
		try
        {
            _save = (SaveData)StorageManager.ReadXmlWithoutChecking(Const.SaveFileName, typeof(SaveData));
		}
		catch (Exception e)
        {
			// A StorageManagerException is logged as an error, and any other exception as a
			// warning; both lead to a reset.
			if (e is StorageManager.StorageManagerException)
            {
                HdDebug.Error("StorageManager Exception:" + e.ToString());
            }
            else
            {
                HdDebug.Warning("StorageManager Exception:" + e.ToString());
            }

            loadSuccess = false;
        }

        if (_save != null && _save.version < SaveVersion)
        {
            HdDebug.Warning("Save version is obsolete.");
            loadSuccess = false;
        }

        if (!loadSuccess)
        {
            HdDebug.Warning("Reseting save");
            // Discards whatever was read and builds new starting data in its place.
            FirstStart();
        }

		// Runs on both paths, after a normal load and after a reset.
		CheckSavePersistence();
	}
	
	private void SaveImpl()
	{
		StorageManager.WriteXml(Const.SaveFileName, _save);
		// The PlayerPrefs copy is refreshed on every file write.
		SaveStaticPlayerPrefs();
	}

	public void CheckSavePersistence()
	{
		stats.CheckPersistence();
		weapons.CheckPersistence();
		costumes.CheckPersistence();
		helmets.CheckPersistence();
        perks.CheckPersistence();
        baseDefenseUpgrades.CheckPersistence();
		upgrades.CheckPersistance();
		consumables.CheckSavePersistence();
        missions.CheckPersistence();
		collectables.CheckPersistence();
	}

	//----------
	//  STATIC


	public static int GetMinutesSinceFirstLaunchTime()
	{
		// Returns 0 when the key is missing or the text does not parse; otherwise it rounds to the
		// nearest minute, for example 100 seconds is about 1.67 minutes and gives 2.
		string firstLaunchTime = PlayerPrefs.GetString("FirstLaunchTime");
		DateTime firstLaunchTimeDateTime;
		if (!String.IsNullOrEmpty(firstLaunchTime) && DateTime.TryParse(firstLaunchTime, out firstLaunchTimeDateTime))
			return Mathf.RoundToInt((float)(DateTime.Now - firstLaunchTimeDateTime).TotalMinutes);
		return 0;
	}

	public static int GetStoryMissionsCompletedCount()
	{
		// PlayerPrefs.GetInt returns 0 when the key was never written.
		return PlayerPrefs.GetInt("StoryMissionsCompleted");
	}

	// This info needs to be in static PlayerPrefs so we can access it within LoadWorld
	// Which is where analytics are set up
	private static void SaveStaticPlayerPrefs()
	{
		// Does nothing when no Main instance exists.
		if (!Main.Exists)
			return;

		var storyMissionsCount = 0;
		// When there is no "Story" entry, TryGetValue sets the count to 0, so 0 is stored.
		Main.Instance.PlayerInfo.statistics.globalStatistics.missionsCompletedByClass.TryGetValue("Story", out storyMissionsCount);
		PlayerPrefs.SetInt("StoryMissionsCompleted", storyMissionsCount);
		// Stored as DateTime.ToString text, which GetMinutesSinceFirstLaunchTime parses back with
		// DateTime.TryParse.
		PlayerPrefs.SetString("FirstLaunchTime", Main.Instance.PlayerInfo.statistics.startGameTime.ToString());
		PlayerPrefs.Save();
	}
}
