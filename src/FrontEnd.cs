/*
 * Front-end game mode that, when constructed, starts asynchronous loads of per-tier mission map
 * textures and of store models: player store controllers, equipped short-range weapons, costume
 * and helmet. It keeps one BundleHandle per load in a shared dictionary, and the load callbacks
 * fill a texture array and a path-keyed GameObject cache. Base defense prefabs are loaded
 * synchronously from Resources into the same cache. When all assets are loaded, it chooses the
 * first screen from the tutorial state, the previous game mode and the last attempted mission.
 * Unless a PvE, invasion or trial screen was opened, it then releases the held handles.
 * FrontEndStore is an empty mode that only sets its mode value.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Zenmetor.Localization;


public class FrontEnd : GameMode
{
	public FrontEnd()
	{
		mMode = eMode.FrontEnd;
		// Both dictionaries must exist before the two loaders below run, because each loader adds
		// handles to mBundleHandleDict and the store callbacks write into mStoreResources.
		mBundleHandleDict = new Dictionary<string, BundleHandle>();
		mStoreResources = new Dictionary<string, GameObject>();
		// Map and store handles share one dictionary, keyed by map path, controller name, weapon
		// name or item id.
		LoadMapTextures();

		LoadStoreResources();
	}

	override public void OnAllAssetsLoaded()
    {   
		
		Main.Instance.QualitySetter.UpdateShaderLOD();

		Singleton<CacheManager>.Instance.ResumeDownload();

		Zenmetor.SoundManager.SoundManager.Instance.VolumeSounds = Main.Instance.RobocopSettings.SoundVolume;


        System.Action postBookendAction;
        
        // Coming back from gameplay, or while the tutorial runs, the screen depends on the last
        // missions; otherwise the daily bonus or home screen opens.
        if (Tutorial.IsRunning() || Main.Instance.PreviousGameMode == GameMode.eMode.MainGame)
        {
            // Default return path: turns on the missions screen's progress animations and then
            // opens that screen.
            postBookendAction = () =>
            {
				MissionsScreen.ShowProgressAnimations = true;
				Main.Instance.Nui.OpenMissionsScreen();
            };

			// This uses the indexer, so lastMission must be a key of the missions dictionary; the
			// attempted mission below uses TryGetValue and may stay null.
			MissionData lastCompletedMissionData = Main.Instance.Data.missions[Main.Instance.PlayerInfo.missions.lastMission];
			// We could have un-completed missions which are hack missions.
			MissionData lastAttemptedMissionData = null;
			// A null or empty lastAttemptedMission leaves lastAttemptedMissionData null, and
			// control falls through to the cut-scene branch.
			if (!string.IsNullOrEmpty(Main.Instance.PlayerInfo.missions.lastAttemptedMission))
			{
				Main.Instance.Data.missions.TryGetValue(Main.Instance.PlayerInfo.missions.lastAttemptedMission, out lastAttemptedMissionData);
			}

            // display PvE screen if the user was playing through the event.
			if(lastAttemptedMissionData != null && lastAttemptedMissionData.GetMissionClass() == MissionData.MissionClass.PVEEvent)
			{
				// Like the two branches below, this clears CurrentMissionData and returns without
				// running the cut-scene path.
				Main.Instance.Nui.OpenPvEScreen();
				Singleton<MissionManager>.Instance.CurrentMissionData = null;
				return;
			}
			else if(lastAttemptedMissionData != null && lastAttemptedMissionData.GetMissionClass() == MissionData.MissionClass.Invasion)
			{
                Main.Instance.Nui.OpenResistanceBaseScreen(null);
				Singleton<MissionManager>.Instance.CurrentMissionData = null;
				return;
			}
			else if(lastAttemptedMissionData != null && lastAttemptedMissionData.GetMissionClass() == MissionData.MissionClass.ArnoldTrial && Singleton<MissionManager>.Instance.CurrentMission.IsCompleted)
			{
				// This branch also requires the current mission to be completed; an incomplete
				// trial falls through to the cut-scene path.
				Main.Instance.Nui.OpenShopScreenAndSelectItem("costumePack", ABTestingParameters.ArnoldButtonRedirectToPack);
				Singleton<MissionManager>.Instance.CurrentMissionData = null;
				return;
			}
			else
			{
				// Passes the last completed mission's postBookend, not the last attempted one's,
				// together with postBookendAction.
				Main.Instance.Nui.CheckCutScenesAndOpen(lastCompletedMissionData.postBookend, postBookendAction);
			}
        }
        else if (!Tutorial.IsRunning() && DailyBonusManager.Exists() && DailyBonusManager.Instance.CheckForDailyBonus() )
        {
            // OpenHomeScreen is passed as the callback for after the bonus screen.
            Main.Instance.Nui.OpenDailyBonusScreen(Main.Instance.Nui.OpenHomeScreen);
        }
        else
        {
            Main.Instance.Nui.OpenHomeScreen();
        }

		// Entries whose handle is null are skipped.
		foreach (var kvp in mBundleHandleDict)
		{
			if (kvp.Value != null)
			{
				kvp.Value.Release();
			}
		}
		// Clearing the dictionary keeps Destroy from releasing these handles a second time.
		mBundleHandleDict.Clear();
    }
	
	public override void Update(float deltaTime)
	{		
	}	
	
	/// <summary>
	/// Releases whatever handles are still held and drops the texture array, so IsMapTextureLoaded
	/// reports false until LoadMapTextures runs again.
	/// </summary>
	public override void Destroy()
	{
		foreach (var kvp in mBundleHandleDict)
		{
			if (kvp.Value != null)
			{
				kvp.Value.Release();
			}
		}
		mBundleHandleDict.Clear();

		mMapTextures = null;

		mStoreResources.Clear();
	}

	// Called from cachemanager when it has refreshed it's data after a download
	public void OnCacheRefreshDone()
    {   
		//if a missions screen window is open find it and refresh the current tier
		MissionsScreen missionScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
		if (missionScreen != null)
		{
			missionScreen.RefreshCurrentTier ();
		}
    }

	/// <summary>
	/// Returns the object OnStoreAssetLoaded stored under path, or null when nothing has been
	/// stored for that path yet.
	/// </summary>
	public GameObject GetStoreResource(string path)
	{
		GameObject storeResource = null;
		if (mStoreResources.TryGetValue(path, out storeResource))
		{
			return storeResource;
		}

		return null;
	}

	/// <summary>
	/// Maps a 1-based tier to a texture, stepping down to the nearest lower slot that holds one.
	/// </summary>
	public Texture2D GetMapTextureForTier(int tier)
	{
		HdSettingsBool singleMapSetting = Main.Instance.Settings.GetBool("low_gen_mission_screen_single_map");
		if (Singleton<HdPlatform>.Instance.IsLowGeneration() && singleMapSetting != null && singleMapSetting.Value)
		{
			// The low-generation array has a single slot, so every tier resolves to index 0.
			tier = 1;
		}
		// Example: with tierMax 5, tier 7 clamps to index 4; if only indices 0 to 2 have loaded,
		// the loop below stops at 2.
		int tierTexture = Mathf.Clamp(tier - 1, 0, Main.Instance.Data.tierMax - 1);
		// Steps past indices beyond the array length (the one-slot array) and past slots whose
		// load has not finished.
		while (mMapTextures.Length <= tierTexture || mMapTextures[tierTexture] == null)
		{
			--tierTexture;
		}

		return mMapTextures[tierTexture];
	}
	
	/// <summary>
	/// index is 1-based like a tier; in low-generation single-map mode it is forced to 1, the
	/// single slot.
	/// </summary>
	public bool IsMapTextureLoaded(int index)
	{
		HdSettingsBool singleMapSetting = Main.Instance.Settings.GetBool("low_gen_mission_screen_single_map");
		if (Singleton<HdPlatform>.Instance.IsLowGeneration() && singleMapSetting != null && singleMapSetting.Value)
		{
			index = 1;
		}
	   	
	   	// This is null after Destroy.
	   	if(mMapTextures == null)
	   	{
	   		return false;
	   	}
	   	
	   	return mMapTextures[index - 1] != null;
	}
	
	/// <summary>
	/// Allocates tierMax slots and requests the map for each tier whose bundle is listed in the
	/// local manifest; OnAssetLoaded fills each slot later.
	/// </summary>
	public void LoadMapTextures()
	{
		HdSettingsBool singleMapSetting = Main.Instance.Settings.GetBool("low_gen_mission_screen_single_map");
		if (Singleton<HdPlatform>.Instance.IsLowGeneration() && singleMapSetting != null && singleMapSetting.Value)
		{
			LoadMapTexturesLowGeneration();
			return;
		}
		int numMaps = Main.Instance.Data.tierMax;
		mMapTextures = new Texture2D[numMaps];		

		for(int mapIndex = 0; mapIndex < numMaps; mapIndex++)
		{
			// Both placeholders take the same 1-based tier number, so mapIndex 0 gives
			// BundleData/UI/Maps/Tier1/map_1; OnAssetLoaded relies on the number after the
			// underscore.
			string mapPath = string.Format("BundleData/UI/Maps/Tier{0}/map_{1}", mapIndex + 1, mapIndex + 1);			

			// Perform a quick test here to see if we already have the specific map asset downloaded
			bool isLayerLoaded = true;	// Assume it's already loaded for initial boot
			string bundleKey = BundleManager.Instance.GetBundleKeyForAssetPath(mapPath, ".png");

			// Check if file if present in the Asset Bundle Bulk download manifest
			// Checking if files are present in filesBeingDownloaded list can give a wrong result on the first load of the missions screen since we may have downloaded the major bulk bundle
			isLayerLoaded = Singleton<CacheManager>.Instance.IsFilePresentInLocalManifest(bundleKey); 

			// For an unlisted tier, the else branch copies the previous slot at call time, so it
			// copies null while that slot's load is pending, and an unlisted tier 1 stays null.
			if(isLayerLoaded)
			{
				BundleHandle handle = null;

				// LoadMapTextures is public and can run again, so a handle from an earlier call is
				// released and removed; otherwise Add would throw on the duplicate key.
				if(mBundleHandleDict.ContainsKey(mapPath))
				{
					handle = mBundleHandleDict[mapPath];
					
					if(handle != null)
					{
						handle.Release();
					}

					mBundleHandleDict.Remove(mapPath);
				}


				handle = new BundleHandle(mapPath);
				mBundleHandleDict.Add(mapPath, handle);

				// The slot stays null until OnAssetLoaded runs for this path.
				BundleManager.Instance.LoadAssetAsync(mapPath + ".png", OnAssetLoaded, handle, BundleJob.AssetType.Image);
			}else if (mapIndex > 0)
			{
				// Use previous map texture if available
				mMapTextures[mapIndex] = mMapTextures[mapIndex - 1];
			}
		}			
	}

	/// <summary>
	/// Single-slot variant: requests the Tier 2 map into slot 0 through OnAssetLoadedLowGen, which
	/// writes slot 0 without parsing the file name.
	/// </summary>
	private void LoadMapTexturesLowGeneration()
	{
		int numMaps = 1;
		mMapTextures = new Texture2D[numMaps];		

		string mapPath = string.Format("BundleData/UI/Maps/Tier2/map_2");			

		// Perform a quick test here to see if we already have the specific map asset downloaded
		bool isLayerLoaded = true;	// Assume it's already loaded for initial boot
		string bundleKey = BundleManager.Instance.GetBundleKeyForAssetPath(mapPath, ".png");

		// Check if file if present in the Asset Bundle Bulk download manifest
		// Checking if files are present in filesBeingDownloaded list can give a wrong result on the first load of the missions screen since we may have downloaded the major bulk bundle
		isLayerLoaded = Singleton<CacheManager>.Instance.IsFilePresentInLocalManifest(bundleKey); 

		BundleHandle handle = null;

		if(mBundleHandleDict.ContainsKey(mapPath))
		{
			handle = mBundleHandleDict[mapPath];
			
			if(handle != null)
			{
				handle.Release();
			}

			mBundleHandleDict.Remove(mapPath);
		}


		handle = new BundleHandle(mapPath);
		mBundleHandleDict.Add(mapPath, handle);
		BundleManager.Instance.LoadAssetAsync(mapPath + ".png", OnAssetLoadedLowGen, handle, BundleJob.AssetType.Image);
				
	}
	
	/// <summary>
	/// Recovers the slot from the file name: ".../Tier3/map_3.png" becomes "map_3", the part after
	/// '_' is 3, and the texture goes to slot 2. An asset that is not a Texture2D stores null.
	/// </summary>
	private void OnAssetLoaded(Object asset, string filePath)
	{		
		string assetName = Path.GetFileNameWithoutExtension(filePath);
		int index = int.Parse(assetName.Split('_')[1]);
		
		mMapTextures[index-1] =	(asset as Texture2D);
	}

	private void OnAssetLoadedLowGen(Object asset, string filePath)
	{		
		mMapTextures[0] = (asset as Texture2D);
	}

	/// <summary>
	/// Every callback goes to OnStoreAssetLoaded, which keys the cache by file path, while handles
	/// are keyed by controller name, weapon name or item id.
	/// </summary>
	private void LoadStoreResources()
	{
		string playerStorePath = "PlayerStoreController";
		// {0} appears twice, so "PlayerStoreController" becomes
		// BundleData/Animations/Controllers/PlayerStoreController/PlayerStoreController.prefab.
		string controllerPath = string.Format("BundleData/Animations/Controllers/{0}/{0}.prefab", playerStorePath);
		BundleHandle handle = new BundleHandle(playerStorePath);
		BundleManager.Instance.LoadAssetAsync(controllerPath,  OnStoreAssetLoaded, handle, BundleJob.AssetType.Anim);
		mBundleHandleDict.Add(playerStorePath, handle);

		if (Main.Instance.Settings.GetBool("Arnold_enabled").Value)
		{
			playerStorePath = "PlayerArnoldStoreController";
			controllerPath = string.Format("BundleData/Animations/Controllers/{0}/{0}.prefab", playerStorePath);
			BundleHandle handle2 = new BundleHandle(playerStorePath);
			BundleManager.Instance.LoadAssetAsync(controllerPath, OnStoreAssetLoaded, handle2, BundleJob.AssetType.Anim);
			mBundleHandleDict.Add(playerStorePath, handle2);
		}

		// Loop values 1 to 3 are cast to CostumeData.eCostumeType; on low-generation devices only
		// the equipped costume's type is loaded.
		for (int currentWeaponType = 1; currentWeaponType <= 3; currentWeaponType++)
		{
			if (Singleton<HdPlatform>.Instance.IsLowGeneration() && Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData().CostumeType != (CostumeData.eCostumeType)currentWeaponType)
				continue;
			
			string eqippedWeaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(WeaponData.RangeType.Short, (CostumeData.eCostumeType)currentWeaponType);
			// Skips types with no short-range weapon and weapon names already in the dictionary,
			// where Add would throw.
			if (string.IsNullOrEmpty(eqippedWeaponName) || mBundleHandleDict.ContainsKey(eqippedWeaponName))
			{
				continue;
			}
			// This uses the indexer, so the weapon name must exist in the weapons data.
			WeaponData data = Main.Instance.Data.weapons[eqippedWeaponName];
			string path = data.modelPath + ".fbx";
			// Skips a model already present in the store cache under the same path.
			if (mStoreResources.ContainsKey(path))
			{
				continue;
			}
			BundleHandle itemHandle = new BundleHandle(eqippedWeaponName);	
			BundleManager.Instance.LoadAssetAsync(path, OnStoreAssetLoaded, itemHandle, BundleJob.AssetType.Item);
			mBundleHandleDict.Add(eqippedWeaponName, itemHandle);
		}

		// Equipped costume & helmet
		if (Main.Instance.PlayerInfo.costumes != null && Main.Instance.PlayerInfo.helmets != null)
		{
			CostumeData eqippedCostume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
			HelmetData eqippedHelmetData = Main.Instance.PlayerInfo.helmets.GetEquippedHelmetData(eqippedCostume.CostumeType);
			if (eqippedCostume != null)
			{
				string costumePath = eqippedCostume.homeModelPath + ".prefab";
				BundleHandle itemHandle = new BundleHandle(costumePath);	
				BundleManager.Instance.LoadAssetAsync(costumePath, OnStoreAssetLoaded, itemHandle, BundleJob.AssetType.Item);
				mBundleHandleDict.Add(eqippedCostume.id, itemHandle);
			}

			if (eqippedHelmetData != null && !string.IsNullOrEmpty(eqippedHelmetData.modelPath))
			{
				string helmetPath = eqippedHelmetData.modelPath + ".fbx";
				BundleHandle itemHandle = new BundleHandle(helmetPath);	
				BundleManager.Instance.LoadAssetAsync(helmetPath, OnStoreAssetLoaded, itemHandle, BundleJob.AssetType.Item);
				mBundleHandleDict.Add(eqippedHelmetData.id, itemHandle);
			}
		}

		LoadBaseDefenseAssets();	
	}

	/// <summary>
	/// The first object stored for a path wins, and later results for that path are ignored; a
	/// non-GameObject asset is stored as null and still occupies the key.
	/// </summary>
	private void OnStoreAssetLoaded(Object asset, string filePath)
	{
		if (!mStoreResources.ContainsKey(filePath))
		{
			mStoreResources.Add(filePath, (asset as GameObject));
		}
	}

	/// <summary>
	/// Uses synchronous Resources.Load rather than the bundle manager, so these entries exist as
	/// soon as the constructor returns and no handle is held for them.
	/// </summary>
	private void LoadBaseDefenseAssets()
	{
		if (Main.Instance.Data != null && Main.Instance.Data.baseDefenseModules != null)
		{
			string assetPath = string.Empty;
			foreach (string baseDefenseId in Main.Instance.Data.baseDefenseModules.Keys)
			{
				assetPath = Main.Instance.Data.baseDefenseModules[baseDefenseId].prefabPath;
				Object asset = Resources.Load(assetPath);
				OnStoreAssetLoaded(asset, assetPath);
			}
		}
		else
		{
			// Without data this only asserts, and the cache simply lacks the base defense prefabs.
			HdDebug.Assert(false, "Base defense modules are not loaded yet.");
		}
	}

	/// <summary>
	/// Index i holds the map for tier i + 1: tierMax slots normally, or one slot in low-generation
	/// single-map mode.
	/// </summary>
	private Texture2D[] mMapTextures;
	/// <summary>
	/// Owns every handle this mode has requested; Add throws on a duplicate key, so loaders check
	/// or remove an entry first.
	/// </summary>
	private Dictionary<string,BundleHandle> mBundleHandleDict;
	/// <summary>
	/// Maps a file path to the loaded store object and is filled by OnStoreAssetLoaded.
	/// </summary>
	private Dictionary<string,GameObject> mStoreResources;
}
public class FrontEndStore : GameMode
{
	public FrontEndStore()
	{
		mMode = eMode.Store;
	}

	override public void OnAllAssetsLoaded()
    {   
	}
	
	public override void Update(float deltaTime)
	{		
	}	
	
	public override void Destroy()
	{
	}
}
