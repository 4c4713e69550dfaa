/*
 * Loads every game config into public dictionaries on Data and derives lookup and upgrade state
 * from them. Init hooks upgrade completion to RefreshUpgrades and calls Reload, which starts one
 * asynchronous BundleManager text load per config file. Each callback turns its file into a
 * dictionary keyed by id through LoadIntoDictionary, ConfigsToData or XmlSerializer. The mission
 * callbacks merge several lists into missions and rebuild the class and tier indexes, and the
 * three upgrade files are pooled into nodes until all have arrived, when the upgrade trees are
 * built. PostInit runs validation and a full upgrade refresh and sets IsFullyLoaded, so it needs
 * every callback to have finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class Data
{
	/// <summary>
	/// enemyDifficultyData exists from construction because OnEnemiesMainLoaded passes its
	/// OnDataLoaded method to BundleManager as a callback.
	/// </summary>
	public Data()
	{
		IsFullyLoaded = false;
		enemyDifficultyData = new EnemyDifficultyData();
	}

	private void ReloadConsumables()
	{
		// Starts the asynchronous load; consumables keeps its previous value until
		// OnConsumablesLoaded replaces it.
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("Consumables.xml"), OnConsumablesLoaded, BundleJob.AssetType.Config);
	}

	private void OnConsumablesLoaded(object assetData, string filePath)
	{
		// These overrides let the consumables list hold items of either registered subtype, each
		// written as an element named after its type.
		var attrOverrides = new XmlAttributeOverrides();
		var itemAttrs = new XmlAttributes();
		itemAttrs.XmlArrayItems.Add(new XmlArrayItemAttribute(typeof(MedkitConsumableData)));
		itemAttrs.XmlArrayItems.Add(new XmlArrayItemAttribute(typeof(SecondaryAmmoConsumableData)));
		attrOverrides.Add(typeof(ConsumablesData), "consumables", itemAttrs); 
		// ConsumableData.id hides BaseData.id as an attribute; the serializer wants the two alike.
		attrOverrides.Add(typeof(BaseData), "id", new XmlAttributes { XmlAttribute = new XmlAttributeAttribute() });

		TextAsset file = assetData as TextAsset;

		ConsumablesData temp = new ConsumablesData();
		ConfigsToData.LoadFromXml<ConsumablesData>(ref temp, "Consumables.xml", file.bytes, attrOverrides);

		// Keyed by each consumable's id; ToDictionary throws if two consumables share an id.
		consumables = temp.consumables.ToDictionary(c => c.id, c => c);
	}

	public Dictionary<string, ConsumableData> consumables;

	private void ReloadCustomModifiers()
	{
		// Reset to an empty map on every Reload.
		customModifiers = new Dictionary<string, Dictionary<string, CustomModifierData>>();
	}

	private void OnCustomModifiersLoaded(object assetData, string filePath) 
	{
	}

	public Dictionary<string, Dictionary<string, CustomModifierData>> customModifiers;


	/// <summary>
	/// After OnFireArmsLoaded, firearmsByName and weapons refer to the same dictionary object.
	/// </summary>
	private Dictionary<string, WeaponData> firearmsByName;
	private Dictionary<string, WeaponData> launchersByName;
	public Dictionary<string, WeaponData> weapons;
	public Dictionary<string, CostumeData> costumes;
	public Dictionary<string, BaseDefenseModuleData> baseDefenseModules;
	public Dictionary<string, BaseDefenseUpgradeNode> baseDefenseModuleUpgrades;
	public Dictionary<string, BaseDefenseUpgradeNode> baseDefenseModuleUpgradesSortedByTier;
	public Dictionary<string, HelmetData> helmets;
	public Dictionary<string, CollectableData> collectables;
	public Dictionary<string, ColorData> colors;
	public Dictionary<string, EnemyData> enemies;
	public Dictionary<string, EnemyOption> enemiesOptions;
	public Dictionary<string, ABTestingParameters> _ABTestingParameters;
	public Dictionary<string, MissionData> missions;
	public Dictionary<string, BoxData> boxes;
	public Dictionary<string, BossData> bosses;
	public Dictionary<string, BossDialogData> bossDialogs;
	public Dictionary<string, ShopPackData> ftbPacks;
	public Dictionary<string, AchievementData> achievements;
	public Dictionary<string, LoadingTipData> loadingTips;
	public Dictionary<string, CoverTierData> covers;
	public Dictionary<string, DLCPackData> dlcPacks;
	public Dictionary<string, CVAPlacementData> cvaPlacements;
	public Dictionary<string, BannerConfigData> movieBanners;
	public Dictionary<string, AchievemenConfigData> gcachievements;
	public Dictionary<string, BreakthroughChancesText> breakthroughText;
	public Dictionary<string, DailyMissionsDiscountData> dailyDiscounts;
	public Dictionary<string, GenericFighterData> npcData;
  	public Dictionary<string, TurretBehaviourData> turretBehaviourData;
    public Dictionary<string, TierSpenderData> tierSpenderData;
    public Dictionary<string, PrisonerData> prisonerData;
    public Dictionary<string, SpecialGunData> specialGunData;
    public Dictionary<string, VIPEventData> vipEventData;
	public Dictionary<string, GlobalAssaultEventData> globalAssaultEventData;
	public Dictionary<string, PVERewardData> pveRewardData;
	public Dictionary<string, MissionRewardData> missionRewardTableData;
	public Dictionary<string, RewardTableData> rewardTableData;
	public Dictionary<string, PerkPropsTableData> perkPropsTableData;
	public Dictionary<string, SaleItemData> saleItemAllData;
	public Dictionary<string, RewardTableData> dailyBonusRewards;
	public Dictionary<string, DailyBonusData> dailyBonusData;
	public Dictionary<string, TierData> tierData;
	public CommonData common;
	public EventData missionEvent;
	public MGMCodes mgmCodes;
	public MopubSuppresionData mopubSuppresionData;
	public EnemyDifficultyData enemyDifficultyData;
	/// <summary>
	/// TryReload checks this flag, reloads, and clears it.
	/// </summary>
	public bool reloadRecommended = false;

	/// <summary>
	/// One less than the number of level rows; for example, 51 rows give 50.
	/// </summary>
	public int maxLevel
	{
		get { return levels.Count - 1; }
	}

	/// <summary>
	/// -1 marks the sum as not yet computed.
	/// </summary>
	private int _maxXP = -1;

	public int maxXP
	{
		// Sums nextLevelXP over all level rows on first read and caches the result; nothing in
		// this class resets _maxXP. Example: three levels with 100, 200 and 0 give 300.
		get
		{
			if(_maxXP == -1)
			{
				int sum = 0;
				foreach(KeyValuePair<string, LevelData> levelPair in levels)
				{
					sum += levelPair.Value.nextLevelXP;
				}

				_maxXP = sum;
			}

			return _maxXP;
		}
	}

	protected Dictionary<string, LevelData> levels;

	/// <summary>
	/// Level rows are keyed by their id text, so level 7 reads the row with id "7"; a level that is
	/// absent throws KeyNotFoundException.
	/// </summary>
	public LevelData GetLevelData(int level)
	{
		return levels[level.ToString()];
	}

	public LevelData GetCurrentLevelData()
	{
			// Takes the level from the player's stats on Main, so PlayerInfo must already exist.
			return GetLevelData( Main.Instance.PlayerInfo.stats.level );
	}

	private List<MissionData> _missionsOrdered;
	private Dictionary<string, List<MissionData>> _missionsByClass;
	private int _tierMin;
	private int _tierMax;
	private int _storyMissionsCount = -1;

	/// <summary>
	/// Rebuilds the cached indexes from missions after each list is merged in. Missions are grouped
	/// by their missionClass text. The "Story" group must exist or the lookup throws, and its tiers
	/// give tierMin and tierMax. Example: story tiers 1, 1, 2 and 4 give tierMin 1, tierMax 4 and
	/// storyMissionsCount 4.
	/// </summary>
	private void ReloadMissions()
	{
		_missionsOrdered = missions.Values.ToList();
		_missionsByClass = _missionsOrdered.GroupBy(m => m.missionClass).ToDictionary(g => g.Key, g => g.ToList());
		_storyMissionsCount = _missionsByClass["Story"].Count;	
		_tierMin = _missionsByClass["Story"].Select(m => m.tier).Min();
		_tierMax = _missionsByClass["Story"].Select(m => m.tier).Max();
		}

	/// <summary>
	/// Logs the missing id first; the indexer then throws KeyNotFoundException for it, so callers
	/// get both a log line and an exception.
	/// </summary>
	public static MissionData Mission(string id)
	{
		if(!Main.Instance.Data.missions.ContainsKey(id))
		{
			Debug.LogError(string.Format("{0} not found in missions pool.", id));
		}
		return Main.Instance.Data.missions[id];
	}

	/// <summary>
	/// A tier of -1 means every tier.
	/// </summary>
	public IEnumerable<MissionData> MissionsOfClass(string missionClass)
	{
		return MissionsOfClassTier(missionClass, -1);
	}

	/// <summary>
	/// Returns only missions with showInMenu set. The result is a deferred query over the list held
	/// at call time, so a later ReloadMissions does not change it. An unknown class gives an empty
	/// list.
	/// </summary>
	public IEnumerable<MissionData> MissionsOfClassTier(string missionClass, int tier)
	{
		if(_missionsByClass.ContainsKey(missionClass))
		{
		var list = _missionsByClass[missionClass].Where(m => ( tier == -1 || m.tier == tier ) && m.showInMenu);
		return list;
	}

		return new List<MissionData>();
	}

	public IEnumerable<MissionData> MissionsOfClassTierAndGroup(string missionClass, int tier, string groupName)
	{
		if(_missionsByClass.ContainsKey(missionClass))
		{
			// Further restricted to missions whose class enum is Story or Escalation and whose
			// group matches exactly.
			var list = _missionsByClass[missionClass].Where(m => ( tier == -1 || m.tier == tier ) && m.group == groupName && (m.GetMissionClass() == MissionData.MissionClass.Story || m.GetMissionClass() == MissionData.MissionClass.Escalation) && m.showInMenu);
			return list;
		}

		return new List<MissionData>();
	}

	/// <summary>
	/// These queries read missions.Values lazily, so they include missions merged later.
	/// Enumerating one while a mission callback adds entries throws InvalidOperationException.
	/// </summary>
	public IEnumerable<MissionData> MissionsOfTierAndGroup(string groupName, int tier)
	{
		return Main.Instance.Data.missions.Values.Where(m => (tier == -1 || m.tier == tier) && m.group == groupName && (m.GetMissionClass() == MissionData.MissionClass.Story || m.GetMissionClass() == MissionData.MissionClass.Escalation) && m.showInMenu);
	}

	public IEnumerable<MissionData> MissionsOfTier(int tier)
	{
		return Main.Instance.Data.missions.Values.Where(m => (tier == -1 || m.tier == tier) && (m.GetMissionClass() == MissionData.MissionClass.Story || m.GetMissionClass() == MissionData.MissionClass.Escalation) && m.showInMenu);
	}

	/// <summary>
	/// Rare, Challenge1 and Challenge2 missions count as LTM here.
	/// </summary>
	public IEnumerable<MissionData> LTMMissionsOfTier(int tier)
	{
		return Main.Instance.Data.missions.Values.Where(m => (tier == -1 || m.tier == tier) && (m.GetMissionClass() == MissionData.MissionClass.Rare || m.GetMissionClass() == MissionData.MissionClass.Challenge1 || m.GetMissionClass() == MissionData.MissionClass.Challenge2) && m.showInMenu);
	}

	public IEnumerable<MissionData> GrindMissionsOfTier(int tier)
	{
		return Main.Instance.Data.missions.Values.Where(m => (tier == -1 || m.tier == tier) && m.GetMissionClass() == MissionData.MissionClass.Grind && m.showInMenu);
	}

	public int tierMin
	{
		get { return _tierMin; }
	}

	public int tierMax
	{
		get { return _tierMax; }
	}

	public int storyMissionsCount
	{
		get { return _storyMissionsCount; }
	}

	/// <summary>
	/// Sets common.enabledEnergy as soon as any given mission costs energy. It returns early while
	/// either missions or common is missing, so both the mission callbacks and OnCommonXmlLoaded
	/// call it, and whichever of the two arrives second makes the check. Once the flag is set,
	/// later calls return at once.
	/// </summary>
	private void ChackForEnergyRequirement(Dictionary<string, MissionData> _missions)
	{
		if (_missions == null || Main.Instance.Data.common == null || Main.Instance.Data.common.enabledEnergy)
		{
			return;
		}
		foreach (var kp in _missions)
		{
			if (kp.Value.energy > 0)
			{
				Main.Instance.Data.common.enabledEnergy = true;
				return;
			}
		}
	}

	/// <summary>
	/// The main list replaces missions entirely; the other mission callbacks add to it.
	/// </summary>
	private void OnMissionListLoaded(object assetData, string filePath)
	{
		missions = LoadIntoDictionary<MissionData, MissionData>(assetData, filePath, "mission");
		ReloadMissions();
		ChackForEnergyRequirement(missions);
	}

	private void OnLTMMissionListLoaded(object assetData, string filePath)
	{
		// Merged with Add, so missions must already hold the main list, or it is null here. An id
		// that is already present throws ArgumentException.
		var LTMmissions = LoadIntoDictionary<MissionData, MissionData>(assetData, filePath, "mission");
		foreach(var kp in LTMmissions)
		{
			missions.Add(kp.Key, kp.Value);
		}
		ReloadMissions();
		ChackForEnergyRequirement(LTMmissions);
	}

	private void OnGrindMissionListLoaded(object assetData, string filePath)
	{
		// Same merge rule and energy check as the LTM list.
		var grindMissions = LoadIntoDictionary<MissionData, MissionData>(assetData, filePath, "mission");
		foreach(var kp in grindMissions)
		{
			missions.Add(kp.Key, kp.Value);
		}
		ReloadMissions();
		ChackForEnergyRequirement(grindMissions);
	}

	private void OnGlobalAssaultMissionListLoaded(object assetData, string filePath)
	{
		// Same merge rule and energy check as the LTM list.
		var globalAssaultMissions = LoadIntoDictionary<MissionData, MissionData>(assetData, filePath, "mission");
		foreach(var kp in globalAssaultMissions)
		{
			missions.Add(kp.Key, kp.Value);
		}
		ReloadMissions();
		ChackForEnergyRequirement(globalAssaultMissions);
	}

	private void OnBaseDefenseMissionListLoaded(object assetData, string filePath)
	{
		// Merged like the other lists, but without the energy check.
		var BDMissions = LoadIntoDictionary<MissionData, MissionData>(assetData, filePath, "mission");
		foreach (var kp in BDMissions)
		{
			missions.Add(kp.Key, kp.Value);
		}
		ReloadMissions();
	}

	private void OnFireArmsLoaded(object assetData, string filePath)
	{
		// weapons is replaced only when the load returned a dictionary; otherwise the previous
		// weapons are kept.
		firearmsByName = LoadIntoDictionary<FirearmData, WeaponData>(assetData, filePath, "firearm");

		if (firearmsByName != null)
		{
			weapons = firearmsByName;
		}
	}

	private void OnCostumesLoaded(object assetData, string filePath)
	{
		costumes = LoadIntoDictionary<CostumeData, CostumeData>(assetData, filePath, "costume");
	}

	private void OnBaseDefenseModulesLoaded(object assetData, string filePath)
	{
		baseDefenseModules = LoadIntoDictionary<BaseDefenseModuleData, BaseDefenseModuleData>(assetData, filePath, "basedefensemodule");
	}

	private void OnBaseDefenseModuleUpgradesLoaded(object assetData, string filePath)
	{
		baseDefenseModuleUpgrades = LoadIntoDictionary<BaseDefenseUpgradeNode, BaseDefenseUpgradeNode>(assetData, filePath, "basedefensemoduleupgrade_item");
	}

	private void OnHelmetsLoaded(object assetData, string filePath)
	{
		helmets = LoadIntoDictionary<HelmetData, HelmetData>(assetData, filePath, "helmet");
	}

	private void OnCollectablesLoaded(object assetData, string filePath)
	{
		collectables = LoadIntoDictionary<CollectableData, CollectableData>(assetData, filePath, "collectable");
	}

	private void OnColorsLoaded(object assetData, string filePath)
	{
		colors = LoadIntoDictionary<ColorData, ColorData>(assetData, filePath, "color");
	}

    private void OnEnemiesMainLoaded(object assetData, string filePath)
	{
		// EnemyDifficulty.xml is requested only after the enemy rows are stored, so its handler
		// always sees enemies set.
		enemies = LoadIntoDictionary<EnemyData, EnemyData>(assetData, filePath, "enemy");
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("EnemyDifficulty.xml"), enemyDifficultyData.OnDataLoaded, BundleJob.AssetType.Config);
	}

	private void OnEnemiesOptionsLoaded(object assetData, string filePath)
	{
		enemiesOptions = LoadIntoDictionary<EnemyOption, EnemyOption>(assetData, filePath, "option");
		}

	private void OnABTestingParametersLoaded(object assetData, string filePath) {
		_ABTestingParameters = LoadIntoDictionary<ABTestingParameters, ABTestingParameters>(assetData, filePath, "parameter");
	}

	private void OnBoxesLoaded(object assetData, string filePath)
	{
		boxes = LoadIntoDictionary<BoxData, BoxData>(assetData, filePath, "box_grain");
	}

	private void OnBossesLoaded(object assetData, string filePath)
	{
		bosses = LoadIntoDictionary<BossData, BossData>(assetData, filePath, "boss");
	}

	/// <summary>
	/// maxLevel, maxXP and GetLevelData all read this dictionary.
	/// </summary>
	private void OnLevelsLoaded(object assetData, string filePath)
	{
		levels = LoadIntoDictionary<LevelData, LevelData>(assetData, filePath, "level_grain");
	}

	private void OnBossesDialogsLoaded(object assetData, string filePath)
	{
		bossDialogs = LoadIntoDictionary<BossDialogData, BossDialogData>(assetData, filePath, "dialog");
	}
  
  	private void OnGenericFighterLoaded(object assetData, string filePath)
	{
      	npcData = LoadIntoDictionary<GenericFighterData, GenericFighterData>(assetData, filePath, "generic_fighter");
	}

    private void OnTurretBehaviourLoaded(object assetData, string filePath)
    {
      turretBehaviourData = LoadIntoDictionary<TurretBehaviourData, TurretBehaviourData>(assetData, filePath, "behaviour");
    }

    private void OnPrisonerDataLoaded(object assetData, string filePath)
    {
      prisonerData = LoadIntoDictionary<PrisonerData, PrisonerData>(assetData, filePath, "prisoner");
    }

    private void OnSpecialGunDataLoaded(object assetData, string filePath)
    {
      specialGunData = LoadIntoDictionary<SpecialGunData, SpecialGunData>(assetData, filePath, "special_gun");
    }

    private void OnCVAPlacementsLoaded(object assetData, string filePath)
    {
        cvaPlacements = LoadIntoDictionary<CVAPlacementData, CVAPlacementData>(assetData, filePath, "offer");
    }
	private void OnBannerConfigLoaded(object assetData, string filePath)
    {
        movieBanners = LoadIntoDictionary<BannerConfigData, BannerConfigData>(assetData, filePath, "banner");
    }

	private void OnMopubConfigLoaded(object assetData, string filePath)
	{
		XmlAttributeOverrides attrOverride = new XmlAttributeOverrides();
		TextAsset file = assetData as TextAsset;
		mopubSuppresionData = new MopubSuppresionData();
		ConfigsToData.LoadFromXml<MopubSuppresionData>(ref mopubSuppresionData, string.Empty, file.bytes, attrOverride);
	}

	private void OnAchievementConfigLoaded(object assetData, string filePath) {
		gcachievements = LoadIntoDictionary<AchievemenConfigData, AchievemenConfigData>(assetData, filePath, "Achievement");
	}
    private void OnTierSpenderLoaded(object assetData, string filePath) {
        tierSpenderData = LoadIntoDictionary<TierSpenderData, TierSpenderData>(assetData, filePath, "tier");
    }
    private void OnTierSpenderRewardTableLoaded(object assetData, string filePath) {
        rewardTableData = LoadIntoDictionary<RewardTableData, RewardTableData>(assetData, filePath, "reward");
    }
	private void OnMissionRewardTableLoaded(object assetData, string filePath) {
		missionRewardTableData = LoadIntoDictionary<MissionRewardData, MissionRewardData>(assetData, filePath, "reward");
	}
	private void OnPerkPropsTableLoaded(object assetData, string filePath) {
		perkPropsTableData = LoadIntoDictionary<PerkPropsTableData, PerkPropsTableData>(assetData, filePath, "perkprop");
	}
	private void OnDailyBonusLoaded(object assetData, string filePath) {
		dailyBonusData = LoadIntoDictionary<DailyBonusData, DailyBonusData>(assetData, filePath, "dailyBonus");
		// DailyBonusManager is notified only if it already exists.
		if (DailyBonusManager.Exists()) {
			DailyBonusManager.Instance.NotifyDailyBonusDataLoaded();
		}
	}
    private void OnVIPEventsDataLoaded(object assetData, string filePath) {
        vipEventData = LoadIntoDictionary<VIPEventData, VIPEventData>(assetData, filePath, "vipEvent");
    }
	private void OnPVERewardDataLoaded(object assetData, string filePath) {
		pveRewardData = LoadIntoDictionary<PVERewardData, PVERewardData>(assetData, filePath, "pveReward");
	}
	private void OnSaleItemDataLoded(object assetData, string filePath) {
		saleItemAllData = LoadIntoDictionary<SaleItemData, SaleItemData>(assetData, filePath, "saleItem");
		Main.Instance.StartSalesItemsRefreshEveryHour();
	}



	private void OnGlobalAssaultEventsDataLoaded(object assetData, string filePath)
	{
		globalAssaultEventData = LoadIntoDictionary<GlobalAssaultEventData, GlobalAssaultEventData>(assetData, filePath, "globalAssault");

		// Each event refreshes its date data before Main is told that the PvE data was reloaded.
		foreach(GlobalAssaultEventData item in globalAssaultEventData.Values)
		{
			item.updateDateData();
		}
		Main.Instance.OnPVEXmlReloaded();
		
	}

	private void OnFTBPacksLoaded(object assetData, string filePath)
	{
		ftbPacks = LoadIntoDictionary<ShopPackData, ShopPackData>(assetData, filePath, "FTBPack_item");
	}

	private void OnTierDataLoaded(object assetData, string filePath)
	{
		tierData = LoadIntoDictionary<TierData, TierData>(assetData, filePath, "TierInfo");
	}

	private void OnAchievementsLoaded(object assetData, string filePath)
	{
		TextAsset file = assetData as TextAsset;
		// Rows come from the bundle's bytes. The from name matters only when bytes is null, since
		// only then does ConfigsToData.Load build a file path from it.
		ConfigsToData.Load(ref achievements, "FTBPacks", file.bytes);
	}

	private void OnLoadingTipsLoaded(object assetData, string filePath)
	{
		TextAsset file = assetData as TextAsset;
		ConfigsToData.Load(ref loadingTips, "FTBPacks", file.bytes);
	}

	private void OnCoversLoaded(object assetData, string filePath)
	{
		TextAsset file = assetData as TextAsset;
		// Builds CoverTierData objects through the inheritedType overload.
		ConfigsToData.Load(ref covers, "FTBPacks", file.bytes, typeof(CoverTierData));
	}

	private void OnDLCPacksLoaded(object assetData, string filePath)
	{
		TextAsset file = assetData as TextAsset;
		ConfigsToData.Load(ref dlcPacks, "FTBPacks", file.bytes);
	}

	private void OnBreakThroughTextLoaded(object assetData, string filePath)
	{
		TextAsset file = assetData as TextAsset;
		ConfigsToData.Load(ref breakthroughText, "FTBPacks", file.bytes, typeof(BreakthroughChancesText));
	}

	private void OnCommonXmlLoaded(object assetData, string filePath)
	{
		TextAsset file = assetData as TextAsset;
		// Replaces common with a fresh object, so enabledEnergy and instantUpgradeTimersValues
		// start over and are rebuilt by the steps below.
		ConfigsToData.LoadFromXml<CommonData>(ref common, "Common.xml", file.bytes);

		ChackForEnergyRequirement(missions);

		if (common.instantUpgradeTimers != null)
		{
			// Pairs are key:value, separated by commas. Convert throws on a part that is not
			// numeric, which ends this callback before the remaining pairs are read.
			var split = Util.Split(common.instantUpgradeTimers, new string[] { "," });
			
			foreach (var kp in split)
			{
				var pair = Util.Split(kp, new string[] { ":" });

				common.instantUpgradeTimersValues.Add(Convert.ToInt64(pair[0]), Convert.ToInt32(pair[1]));
			}
		}
	}

	private void OnMGMCodesLoaded(object assetData, string filePath)
	{
		TextAsset file = assetData as TextAsset;
		ConfigsToData.LoadFromXml<MGMCodes>(ref mgmCodes, "Common.xml", file.bytes);
	}

	private void OnMissionEventLoaded(object assetData, string filePath)
	{
		TextAsset file = assetData as TextAsset;
		ConfigsToData.LoadFromXml<EventData>(ref missionEvent, "Common.xml", file.bytes);
	}

	/// <summary>
	/// Reads by name through DataLoader and exposes each ActualType object as BaseType, keyed by
	/// id; ToDictionary throws on duplicate ids.
	/// </summary>
	public static Dictionary<string, BaseType> LoadIntoDictionary<ActualType, BaseType>(string from, string grain)
		where ActualType : BaseData, BaseType, new()
		where BaseType : BaseData
	{
		List<ActualType> objs = DataLoader.Load<ActualType>(from, grain);
		var res = objs.ToDictionary(x => x.id, x => (BaseType)x);
		return res;
	}

	public static Dictionary<string, BaseType> LoadIntoDictionary<ActualType, BaseType>(object assetData, string filePath, string grain)
		where ActualType : BaseData, BaseType, new()
		where BaseType : BaseData
	{
		// Reads the file the bundle manager loaded; ToDictionary throws on duplicate ids.
		return DataLoader.Load<ActualType>(assetData, filePath, grain).ToDictionary(x => x.id, x => (BaseType)x);
	}

	/// <summary>
	/// Compares every public field of A for each id in oldDict against the entry with the same id
	/// in newDict, and logs each difference. For strings, null and empty count as equal. Ids that
	/// appear only in newDict are not visited.
	/// </summary>
	private static void Test<T, A>(Dictionary<string, T> oldDict, Dictionary<string, T> newDict) where A : class
	{
		foreach (string key in oldDict.Keys)
		{
			A oldItem = oldDict[key] as A;

			if (!newDict.ContainsKey(key))
			{
				Debug.LogError(string.Format("Entity with id {0} not found in {1}.", key, typeof(T)));
			}
			A newItem = newDict[key] as A;

			var members = typeof(A).GetFields();

			foreach (var mi in members)
			{
				object oldValue = mi.GetValue(oldItem);
				object newValue = mi.GetValue(newItem);

				if (!object.Equals(oldValue, newValue))
				{
					if (mi.FieldType == typeof(string))
					{
						if (!object.Equals(oldValue ?? string.Empty, newValue ?? string.Empty))
						{
							Debug.LogError(string.Format("Mismatching field {0} for {3} : older -> [{1}] newer -> [{2}]", mi.Name, oldValue, newValue, key));
						}
					}
					else
					{
						Debug.LogError(string.Format("Mismatching field {0} for {3}: older -> [{1}] newer -> [{2}]", mi.Name, oldValue, newValue, key));
					}
				}
			}
		}
	}

	/// <summary>
	/// Groups discount rows by itemId. Example: two rows for item "x", at different discounts,
	/// become one DailyMissionsDiscountData for "x" holding both discounts.
	/// </summary>
	private void OnDailyDiscountsLoaded(object assetData, string filePath)
	{
		TextAsset file = assetData as TextAsset;

		dailyDiscounts = new Dictionary<string, DailyMissionsDiscountData>();
		Dictionary<string, DailyMissionsDiscountData.DiscountData> temp = new Dictionary<string, DailyMissionsDiscountData.DiscountData>();
		ConfigsToData.Load(ref temp, "Weapons_DailyDiscounts", file.bytes);

		foreach(KeyValuePair<string, DailyMissionsDiscountData.DiscountData> item in temp)
		{
			DailyMissionsDiscountData.DiscountData discountData = item.Value;

			DailyMissionsDiscountData dailyMissionsDiscountData = null;

			if(!dailyDiscounts.TryGetValue(discountData.itemId, out dailyMissionsDiscountData))
			{
				dailyMissionsDiscountData = new DailyMissionsDiscountData(discountData.itemId);
				dailyDiscounts.Add(discountData.itemId, dailyMissionsDiscountData);
			}

			dailyMissionsDiscountData.AddDiscount(discountData);
		}
	}

	/// <summary>
	/// Requires missions, enemies, boxes, cvaPlacements and the upgrade trees to be loaded, since
	/// each one is used here. RefreshUpgrades(null) refreshes every weapon, every costume and the
	/// stats.
	/// </summary>
	public void PostInit()
	{
		MissionData.CheckAll(missions.Values);
		EnemyData.CheckAll(enemies.Values);
		BoxData.PostCheckAll(boxes.Values);
		CVAPlacementData.CheckAll(cvaPlacements.Values);
		RefreshUpgrades(null);

		IsFullyLoaded = true;
	}
	/// <summary>
	/// Reloads only when reloadRecommended is set, then clears the flag.
	/// </summary>
	public void TryReload()
	{
		if(reloadRecommended)
		{
			Reload();
			reloadRecommended = false;
		}	
	}


	/// <summary>
	/// False from construction and again at each Reload; PostInit sets it to true.
	/// </summary>
	public bool IsFullyLoaded
	{
		get; set;
	}

	/// <summary>
	/// Each completed upgrade refreshes only the entity it belongs to.
	/// </summary>
	public void Init(Events events)
	{
		events.onUpgradeCompleted += (e, u) =>
		{
			RefreshUpgrades(e);
		};
		Reload();

	}

	public void OnAllAssetsLoaded()
	{
	}

	private void ReloadOld()
	{
	}



	/// <summary>
	/// Marks the data as not fully loaded and requests each config file. The callbacks run later,
	/// so PostInit must follow all of them.
	/// </summary>
	private void Reload()
	{
		IsFullyLoaded = false;

		BundleManager b = BundleManager.Instance;

		b.LoadTextAsync(HdUtils.GetConfigPath("MissionList.xml"), OnMissionListLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("LTMList.xml"), OnLTMMissionListLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("GrindList.xml"), OnGrindMissionListLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("GlobalAssaultMissionList.xml"), OnGlobalAssaultMissionListLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("BaseDefenseMissionList.xml"), OnBaseDefenseMissionListLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("Firearms.xml"), OnFireArmsLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("Costumes.xml"), OnCostumesLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("Helmets.xml"), OnHelmetsLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("BaseDefenseModuleData.xml"), OnBaseDefenseModulesLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("BaseDefenseModuleUpgradeData.xml"), OnBaseDefenseModuleUpgradesLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("Collectables.xml"), OnCollectablesLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("Colors.xml"), OnColorsLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("EnemiesOptions.xml"), OnEnemiesOptionsLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("EnemiesMain.xml"), OnEnemiesMainLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("ABTestingParameters.xml"), OnABTestingParametersLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("Boxes.xml"), OnBoxesLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("Levels.xml"), OnLevelsLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("GenericFighters.xml"), OnGenericFighterLoaded, BundleJob.AssetType.Config);

        b.LoadTextAsync(HdUtils.GetConfigPath("Prisoners.xml"), OnPrisonerDataLoaded, BundleJob.AssetType.Config);
        
        b.LoadTextAsync(HdUtils.GetConfigPath("SpecialGuns.xml"), OnSpecialGunDataLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("FTBPacks.xml"), OnFTBPacksLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("Common.xml"), OnCommonXmlLoaded, BundleJob.AssetType.Config);
        
        b.LoadTextAsync(HdUtils.GetConfigPath("TurretBehaviour.xml"), OnTurretBehaviourLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("CVAConfig.xml"), OnCVAPlacementsLoaded, BundleJob.AssetType.Config);
        
		b.LoadTextAsync(HdUtils.GetConfigPath("BannerConfig.xml"), OnBannerConfigLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("AchievementConfig.xml"), OnAchievementConfigLoaded, BundleJob.AssetType.Config);
        
        b.LoadTextAsync(HdUtils.GetConfigPath("MissionRewardItemsTable.xml"), OnMissionRewardTableLoaded, BundleJob.AssetType.Config);
        
        b.LoadTextAsync(HdUtils.GetConfigPath("TierSpender.xml"), OnTierSpenderLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("RewardTable.xml"), OnTierSpenderRewardTableLoaded, BundleJob.AssetType.Config);
		b.LoadTextAsync(HdUtils.GetConfigPath("PerkPropsTable.xml"), OnPerkPropsTableLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("DailyBonus.xml"), OnDailyBonusLoaded, BundleJob.AssetType.Config);
        
        b.LoadTextAsync(HdUtils.GetConfigPath("VIPEvents.xml"), OnVIPEventsDataLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("GlobalAssaultEvents.xml"), OnGlobalAssaultEventsDataLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("PVERewards.xml"), OnPVERewardDataLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("SaleItems.xml"), OnSaleItemDataLoded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("MopubConfig.xml"), OnMopubConfigLoaded, BundleJob.AssetType.Config);

		b.LoadTextAsync(HdUtils.GetConfigPath("TierData.xml"), OnTierDataLoaded, BundleJob.AssetType.Config);

		// The upgrade trees and consumables start their own loads; custom modifiers are only
		// reset.
		ReloadCustomModifiers();
		ReloadUpgradeTrees();
		ReloadConsumables();
	}

	public void RefreshUpgrades(string entityId)
	{
		// An empty or null entityId refreshes everything.
		bool refreshAll = String.IsNullOrEmpty(entityId);

		// A weapon id is looked up in weapons; a costume id or StatsEntityId gives no weapon tree
		// and goes on to the costume and stats branches.
		string weaponTreeId = String.IsNullOrEmpty(entityId) || !Main.Instance.Data.weapons.ContainsKey(entityId) ? null : Main.Instance.Data.weapons[entityId].upgradeTreeId;

		// Every weapon that shares the upgraded weapon's tree is refreshed; for example, two
		// weapons on tree "t1" both refresh when either one is upgraded.
		foreach (KeyValuePair<string, WeaponData> weaponKVP in weapons)
		{
			if (refreshAll || weaponKVP.Value.upgradeTreeId == weaponTreeId)
			{
				weaponKVP.Value.RefreshUpgrades();
			}
		}

		foreach (KeyValuePair<string, CostumeData> costumeKVP in costumes)
		{
			if (refreshAll || costumeKVP.Value.id == entityId)
			{
				costumeKVP.Value.RefreshUpgrades();
			}
		}

		// The stats tree belongs to the entity id StatsEntityId.
		if (refreshAll || entityId == StatsEntityId)
		{
			RefreshStatsUpgrades();
		}
	}

	/// <summary>
	/// Returns the first module of the given type in dictionary enumeration order, or null if there
	/// is none.
	/// </summary>
	public BaseDefenseModuleData GetBaseDefenseModule(BaseDefenseModuleData.eModuleType type)
	{
		foreach (string baseDefenseModuleKey in baseDefenseModules.Keys)
		{
			if (baseDefenseModules[baseDefenseModuleKey].ModuleType == type)
			{
				return baseDefenseModules[baseDefenseModuleKey];
			}
		}

		return null;
	}

	public BaseDefenseUpgradeNode GetBaseDefenseUpgradeNode(string upgradeNodeID)
	{
		// Throws KeyNotFoundException for an unknown node id.
		return baseDefenseModuleUpgrades[upgradeNodeID];
	}

	/// <summary>
	/// For each costume type, keeps the owned costume with the highest statsSuitLevelToUnlock; on a
	/// tie, the first one found stays. Example: owned costumes of one type at levels 2 and 5 give
	/// only the level-5 costume. Returns null, after an assert, while player or costume data is
	/// missing.
	/// </summary>
	public List<string> GetPlayerHighestLevelCostumes()
	{
		if (Main.Instance == null || Main.Instance.PlayerInfo == null || Main.Instance.PlayerInfo.costumes == null || Main.Instance.Data.costumes == null)
		{
			HdDebug.Assert(false, "Costume data is not loaded yet, but we are trying to access it.");
			return null;
		}

		string[] ownedCostumesIds = Main.Instance.PlayerInfo.costumes.Enumeratecostumes();

		Dictionary<CostumeData.eCostumeType, CostumeData> highLevelCostumesDict = new Dictionary<CostumeData.eCostumeType, CostumeData>();

		List<string> highLevelCostumes = new List<string>();

		CostumeData costumeData;
		for (int costumeIndex = 0; costumeIndex < ownedCostumesIds.Count(); costumeIndex++)
		{
			// An owned id that is missing from the costume data throws here.
			costumeData = Main.Instance.Data.costumes[ownedCostumesIds[costumeIndex]];
			if (highLevelCostumesDict.ContainsKey(costumeData.CostumeType))
			{
				if (costumeData.statsSuitLevelToUnlock > highLevelCostumesDict[costumeData.CostumeType].statsSuitLevelToUnlock)
				{
					highLevelCostumesDict[costumeData.CostumeType] = costumeData;
				}
			}
			else
			{
				highLevelCostumesDict.Add(costumeData.CostumeType, costumeData);
			}
		}

		foreach (KeyValuePair<CostumeData.eCostumeType, CostumeData> kvp in highLevelCostumesDict)
		{
			highLevelCostumes.Add(kvp.Value.id);
		}
		return highLevelCostumes;
	}

	/// <summary>
	/// One flag per upgrade file; the trees are built once all three are true.
	/// </summary>
	private bool weaponsLoaded;
	private bool statsLoaded;
	private bool costumesLoaded;
    
	/// <summary>
	/// Clears the pooled nodes before the three files are requested, so the trees are built only
	/// from this round's nodes.
	/// </summary>
	private void ReloadUpgradeTrees()
	{
		weaponsLoaded = false;
		statsLoaded = false;
		costumesLoaded = false;

		nodes.Clear();
		nodesList.Clear();
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("WeaponUpgrades.xml"), OnUpgradeWeaponsLoaded, BundleJob.AssetType.Config);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("StatsUpgrades.xml"), OnUpgradeStatsLoaded, BundleJob.AssetType.Config);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("CostumesUpgrades.xml"), OnUpgradeCostumesLoaded, BundleJob.AssetType.Config);
	}

	public const string StatsTreeId = "stats";
	public const string StatsEntityId = "player";

	/// <summary>
	/// Groups nodes by treeId in nodesList, creating each list on first use; null nodes are
	/// ignored.
	/// </summary>
	private void AddNodeToNodeList(UpgradeTreeData.NodeData node)
	{
		if (node == null)
		{
			return;
		}
		List<UpgradeTreeData.NodeData> list = null;
		string treeId = node.treeId;
		nodesList.TryGetValue(treeId, out list);
		if (list == null)
		{
			list = new List<UpgradeTreeData.NodeData>();
			nodesList.Add(treeId, list);
		}
		list.Add(node);
	}

	private void OnUpgradeWeaponsLoaded(object assetData, string filePath)
	{
		Dictionary<string, UpgradeTreeData.WeaponNodeData> _nodes = LoadIntoDictionary<UpgradeTreeData.WeaponNodeData, UpgradeTreeData.WeaponNodeData>(assetData, filePath, "upgrade_node");
		foreach (var node in _nodes)
		{
			// nodes is keyed by insertion count ("0", "1", and so on), so nodes from the three
			// files never collide there.
			nodes.Add(nodes.Count.ToString(), node.Value);

			AddNodeToNodeList(node.Value);
		}

		weaponsLoaded = true;
		OnUpgradeLoaded();
	}


	private void OnUpgradeStatsLoaded(object assetData, string filePath)
	{
		Dictionary<string, UpgradeTreeData.StatNodeData> _nodes = LoadIntoDictionary<UpgradeTreeData.StatNodeData, UpgradeTreeData.StatNodeData>(assetData, filePath, "stats_upgrade");
		foreach (var node in _nodes)
		{
			// Stat node ids are shifted by 2000, so stat id "5" becomes "2005". An id that is not
			// numeric throws from Int32.Parse.
			int id = Int32.Parse(node.Value.id) + 2000;
			node.Value.id = id.ToString();
			nodes.Add(nodes.Count.ToString(), node.Value);
			AddNodeToNodeList(node.Value);
		}
		statsLoaded = true;
		OnUpgradeLoaded();
	}

	private void OnUpgradeCostumesLoaded(object assetData, string filePath)
	{

		Dictionary<string, UpgradeTreeData.CostumeNodeData> _nodes = LoadIntoDictionary<UpgradeTreeData.CostumeNodeData, UpgradeTreeData.CostumeNodeData>(assetData, filePath, "costume_upgrade");
		foreach (var node in _nodes)
		{
			// Costume node ids are shifted by 3000; for example, "12" becomes "3012".
			int id = Int32.Parse(node.Value.id) + 3000;
			node.Value.id = id.ToString();
			nodes.Add(nodes.Count.ToString(), node.Value);
			AddNodeToNodeList(node.Value);
		}
		costumesLoaded = true;
		OnUpgradeLoaded();
	}

	/// <summary>
	/// Called after each of the three files loads, but builds only once all three flags are set. It
	/// creates one UpgradeTreeData per treeId, adds every node to its tree, and then calls Build on
	/// each tree after all nodes are in.
	/// </summary>
	private void OnUpgradeLoaded()
	{
		if(costumesLoaded && weaponsLoaded && statsLoaded)
		{
			upgradeTrees = new Dictionary<string, UpgradeTreeData>();
			foreach (var kp in nodes)
			{
				var node = kp.Value;
				UpgradeTreeData tree = null;
				if (!upgradeTrees.TryGetValue(node.treeId, out tree))
				{
					tree = new UpgradeTreeData(node.treeId);
					upgradeTrees.Add(tree.treeId, tree);
				}

				tree.AddNode(node);
			}

			foreach (var kp in upgradeTrees)
			{
				kp.Value.Build();
			}
		}
	}

	/// <summary>
	/// Null until the first build; RefreshStatsUpgrades reads the "stats" tree from it.
	/// </summary>
	public Dictionary<string, UpgradeTreeData> upgradeTrees;
	public Dictionary<string, UpgradeTreeData.NodeData> nodes = new Dictionary<string, UpgradeTreeData.NodeData>();
	public Dictionary<string, List<UpgradeTreeData.NodeData>> nodesList = new Dictionary<string, List<UpgradeTreeData.NodeData>>();

	public int healthUpgradesCompleted
	{
		get;
		private set;
	}


	public int scanUpgradesCompleted
	{
		get;
		private set;
	}


	public int pointShootingUpgradesCompleted
	{
		get;
		private set;
	}


	public int healthUpgradesTotal
	{
		get;
		private set;
	}


	public int scanUpgradesTotal
	{
		get;
		private set;
	}


	public int pointShootingUpgradesTotal
	{
		get;
		private set;
	}


	private float healthUpgradesTotalBonus
	{
		get;
		set;
	}

	/// <summary>
	/// Adds 2 for each break-through node in the weapon and suit counts to the stats-tree health
	/// sum. Example: a sum of 30 with 3 weapon nodes and 2 suit nodes gives 30 + 10 = 40.
	/// </summary>
	public float healthTotalBonus
	{
		get
		{
			return healthUpgradesTotalBonus + ((weaponsBTNodesCount + suitBTNodesCount) * 2.0f);
		}
	}

	public int weaponsBTNodesCount
	{
		get;
		set;
	}

	public int suitBTNodesCount
	{
		get;
		set;
	}



	/// <summary>
	/// Replaced on each stats refresh by the player's summary from GetSummaryStatsUpgrade.
	/// </summary>
	public UpgradeTreeData.StatNodeData statsUpgradeSumNode
	{
		get;
		private set;
	}


	private void RefreshStatsUpgrades()
	{
		// -1 on the first refresh, so no suit is equipped then; after that it holds the previous
		// suitUnlock. Requires the "stats" tree to be built.
		int suitUnlockBefore = -1;
		if (statsUpgradeSumNode != null)
		{
			suitUnlockBefore = statsUpgradeSumNode.suitUnlock;
		}
		statsUpgradeSumNode = Main.Instance.PlayerInfo.upgrades.GetSummaryStatsUpgrade();

		UpgradeTreeData statsTree = null;
		upgradeTrees.TryGetValue(StatsTreeId, out statsTree);

		healthUpgradesTotal = statsTree.GetNodesCountOfType(UpgradeTreeData.UpgradeType.StatsHealth);
		scanUpgradesTotal = statsTree.GetNodesCountOfType(UpgradeTreeData.UpgradeType.StatsScan);
		pointShootingUpgradesTotal = statsTree.GetNodesCountOfType(UpgradeTreeData.UpgradeType.StatsTapToFire);

		healthUpgradesCompleted = statsTree.GetCompletedNodesCountOfType(UpgradeTreeData.UpgradeType.StatsHealth, Data.StatsEntityId);
		scanUpgradesCompleted = statsTree.GetCompletedNodesCountOfType(UpgradeTreeData.UpgradeType.StatsScan, Data.StatsEntityId);
		pointShootingUpgradesCompleted = statsTree.GetCompletedNodesCountOfType(UpgradeTreeData.UpgradeType.StatsTapToFire, Data.StatsEntityId);

		healthUpgradesTotalBonus = 0;
		suitBTNodesCount = 0;

		// healthUpgradesTotalBonus sums playerHealth over every stat node that GetAllNodes
		// returns.
		foreach (UpgradeTreeData.NodeData node in statsTree.GetAllNodes())
		{
			// suitBTNodesCount is reset above, so it counts the stats tree's break-through nodes
			// once per refresh.
			if(node.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough)
			{
				++suitBTNodesCount;
			}
			var statNode = node as UpgradeTreeData.StatNodeData;
			if (statNode != null)
			{
				healthUpgradesTotalBonus += statNode.playerHealth;
			}
		}

		// Example: suitUnlock rising from 2 to 3 equips the shop costume for unlock level 3; if
		// there is no shop item for that level, nothing is equipped.
		if (suitUnlockBefore >= 0 && statsUpgradeSumNode.suitUnlock > suitUnlockBefore)
		{
			// new suit unlock, equip the proper suit
			CostumeShopItem newUnlockedSuit = Main.Instance.ShopData.GetCostumeShopItemBySuitUnlockLevel(statsUpgradeSumNode.suitUnlock);
			if(newUnlockedSuit != null)
			{
				newUnlockedSuit.Equip();
			}
		}
	}
}
