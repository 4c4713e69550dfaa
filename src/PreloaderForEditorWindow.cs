/*
 * Editor-side data for dropdowns. Load starts asynchronous reads of seven config XML files. Each
 * callback fills one dictionary keyed by id, and the public properties expose those dictionaries.
 * They stay null until their callback has run. The mission dictionary is built from three files.
 * The two sound lists are not cached; they walk the Assets folder on every read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class PreloaderForEditorWindow : Singleton<PreloaderForEditorWindow>
{
	public List<string> BGMList
	{
		get
		{
			List<string> list = new List<string>();
			// Path is relative to Application.dataPath, so it points into the project's Assets
			// folder.
			string filepath = Path.Combine(UnityEngine.Application.dataPath, "Resources/BundleData/Audio/Ingame");
			DirectoryInfo di = new DirectoryInfo(filepath);
			// Two-level recursive search: every folder whose name starts with BGM, then every
			// folder starting with Effects anywhere below each of those. Only files directly in
			// the Effects folders are listed.
			DirectoryInfo[] dirinfo = di.GetDirectories("BGM*", SearchOption.AllDirectories);

			List<DirectoryInfo> dirlist = new List<DirectoryInfo>();
			foreach (DirectoryInfo dir in dirinfo)
			{
				DirectoryInfo[] effectsDir = dir.GetDirectories("Effects*", SearchOption.AllDirectories);
				foreach (DirectoryInfo effdir in effectsDir)
				{
					dirlist.Add(effdir);
				}
			}
			foreach (DirectoryInfo dir in dirlist)
			{
				FileInfo[] fileinfo = dir.GetFiles();
				foreach (FileInfo file in fileinfo)
				{
					// Skips Unity's .meta sidecar files. The lowercase check also matches any name
					// containing ".meta" with other letter cases.
					if (file.Name.ToLower().Contains(".meta"))
						continue;
					// Keeps the text before the first dot. For example, "boss.intro.wav" becomes
					// "boss".
					string str = file.Name.Split('.')[0];
					list.Add(str);
				}
			}
			return list;
		}
	}
	public List<string> AmbienceSoundList
	{
		get
		{
			List<string> list = new List<string>();
			string filepath = Path.Combine(UnityEngine.Application.dataPath, "Resources/BundleData/Audio/Ingame/Ambience");
			DirectoryInfo di = new DirectoryInfo(filepath);
			// Same walk as BGMList, starting at the Ambience folder and looking for Tier* folders
			// instead of BGM*.
			DirectoryInfo[] dirinfo = di.GetDirectories("Tier*", SearchOption.AllDirectories);
			
			List<DirectoryInfo> dirlist = new List<DirectoryInfo>();
			foreach (DirectoryInfo dir in dirinfo)
			{
				DirectoryInfo[] effectsDir = dir.GetDirectories("Effects*", SearchOption.AllDirectories);
				foreach (DirectoryInfo effdir in effectsDir)
				{
					dirlist.Add(effdir);
				}
			}
			foreach (DirectoryInfo dir in dirlist)
			{
				FileInfo[] fileinfo = dir.GetFiles();
				foreach (FileInfo file in fileinfo)
				{
					if (file.Name.ToLower().Contains(".meta"))
						continue;
					string str = file.Name.Split('.')[0];
					list.Add(str);
				}
			}
			return list;
		}
	}

    /// <summary>
    /// Returns at once. The dictionaries are filled later, by the callbacks, as each file finishes
    /// loading.
    /// </summary>
    public void Load()
    {
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("EnemiesMain.xml"), OnEnemiesLoaded, BundleJob.AssetType.Config);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("GenericFighters.xml"), OnNPCsLoaded, BundleJob.AssetType.Config);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("Firearms.xml"), OnFireArmsLoaded, BundleJob.AssetType.Config);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("Prisoners.xml"), OnPrisonersLoaded, BundleJob.AssetType.Config);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("MissionList.xml"), OnMissionListLoaded, BundleJob.AssetType.Config);
		// The LTM and grind callbacks add into mAllMissionData. They need the MissionList.xml
		// callback to have created it first, and Dictionary.Add throws if an id repeats one
		// already present.
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("LTMList.xml"), OnLTMMissionListLoaded, BundleJob.AssetType.Config);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("GrindList.xml"), OnGrindMissionListLoaded, BundleJob.AssetType.Config);
    }
	
	/// <summary>
	/// Has no body. The Weapon dropdown calls it just before reading AllWeaponData.
	/// </summary>
	public void LoadLocal()
	{
	}

	public Dictionary<string, EnemyData> AllEnemies   { get { return mAllEnemies;   } }
	public Dictionary<string, WeaponData> AllWeaponData { get { return mAllWeaponData; } }
	public Dictionary<string, GenericFighterData> AllNPCs     { get { return mAllNPCs;     } }
	public Dictionary<string, MissionData> AllMissions { get { return mAllMissionData;}}
	
	public Dictionary<string, PrisonerData> AllPrisoners { get { return mPrisonerData;} }

    private void OnEnemiesLoaded(object assetData, string filePath)
    {
        mAllEnemies = Data.LoadIntoDictionary<EnemyData, EnemyData>(assetData, filePath, "enemy");
    }

	private void OnNPCsLoaded(object assetData, string filePath)
    {
        mAllNPCs = Data.LoadIntoDictionary<GenericFighterData, GenericFighterData>(assetData, filePath, "generic_fighter");
    }
	
	private void OnPrisonersLoaded(object assetData, string filePath)
	{
		mPrisonerData = Data.LoadIntoDictionary<PrisonerData, PrisonerData>(assetData, filePath, "prisoner");
	}

    private void OnFireArmsLoaded(object assetData, string filePath)
    {
        firearmsByName = Data.LoadIntoDictionary<FirearmData, WeaponData>(assetData, filePath, "firearm");
        // A null result leaves any earlier weapon dictionary in place instead of replacing it.
        if (firearmsByName != null)
            mAllWeaponData = firearmsByName;
    }
	
	private void OnMissionListLoaded(object assetData, string filePath)
	{
		mAllMissionData = Data.LoadIntoDictionary<MissionData, MissionData>(assetData, filePath, "mission");
	}
	
	private void OnLTMMissionListLoaded(object assetData, string filePath)
	{
		Dictionary<string, MissionData> ltmList = Data.LoadIntoDictionary<MissionData, MissionData>(assetData, filePath, "mission");
		foreach(KeyValuePair<string, MissionData> kvp in ltmList)
		{
			mAllMissionData.Add(kvp.Key, kvp.Value);
		}
	}
	
	private void OnGrindMissionListLoaded(object assetData, string filePath)
	{
		Dictionary<string, MissionData> grindList = Data.LoadIntoDictionary<MissionData, MissionData>(assetData, filePath, "mission");
		foreach(KeyValuePair<string, MissionData> kvp in grindList)
		{
			mAllMissionData.Add(kvp.Key, kvp.Value);
		}
	}
	
	private Dictionary<string, BaseType> LoadIntoDictionary<ActualType, BaseType>(string from, string grain) where ActualType : BaseData, BaseType, new() where BaseType : BaseData
	{
		List<ActualType> allData = DataLoader.Load<ActualType>(from, grain);
		return allData.ToDictionary(x => x.id, x => (BaseType)x);
	}

	private Dictionary<string, EnemyData> mAllEnemies;
	private Dictionary<string, GenericFighterData> mAllNPCs; 
	private Dictionary<string, WeaponData> mAllWeaponData;
	private Dictionary<string, MissionData> mAllMissionData;
	private Dictionary<string, PrisonerData> mPrisonerData;

	private Dictionary<string, WeaponData> firearmsByName;
	private Dictionary<string, WeaponData> launchersByName;
}
