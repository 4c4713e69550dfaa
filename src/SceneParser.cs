/*
 * Gathers the gameplay objects of the loaded scene into lists that the rest of the game queries:
 * covers by side, spawn points, drone spawns, hostage spawns, destructibles and player paths.
 * ParseCurrentScene rebuilds all of them with scene-wide searches and also sets up
 * post-processing. ParseSpawnPoints later replaces only the spawn lists, using named roots for PVE
 * missions. Covers are handed out, marked occupied and reset through these same lists.
 * ClearAllData empties most lists and destroys the enemy parent objects. The getters return the
 * live lists themselves, so callers share them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SceneParser
{
    private List<Cover> mEnemyCovers;
    private List<Cover> mPlayerCovers;
    private List<Cover> mAllyCovers;
    private List<Cover> mAllCovers;
    private List<Spawn> mSpawns;
    private List<PlayerDroneSpawn> mPlayerDroneSpawn;
    private List<SpawnHostage> mSpawnHostages;
    private List<Destructible> mDestructibleObjects;
    private List<PlayerPath> mPlayerPaths;
    private LocatorManager mLocatorManager;
    private HdPenManager mPenManager;

    private GameObject mEnemyParent;
    private GameObject mAerialEnemyParent;	

    /// <summary>
    /// Copied from the scene's depth-of-field component before that component is disabled; keeps
    /// its default value when no such component is found.
    /// </summary>
    private DepthOfFieldPostEffectSettings.DOFSettings mStartDOFSettings;
    private PostProcessManager mPostProcessManager;
    private PostProcessConfiguration mPostProcessConfig;

    public SceneParser()
    {
        mAllCovers = new List<Cover>();
        mEnemyCovers = new List<Cover>();
        mPlayerCovers = new List<Cover>();
        mAllyCovers = new List<Cover>();
        mSpawns = new List<Spawn>();
        mPlayerDroneSpawn = new List<PlayerDroneSpawn>();
        mSpawnHostages = new List<SpawnHostage>();
        mDestructibleObjects = new List<Destructible>();
        mPlayerPaths = new List<PlayerPath>();
        mLocatorManager = new LocatorManager();
        mPenManager = new HdPenManager();
    }

    public List<Cover> EnemyCovers
    {
        get { return mEnemyCovers; }
    }

    public List<Cover> PlayerCover
    {
        get { return mPlayerCovers; }
    }

    public List<Cover> AllyCovers
    {
        get { return mAllyCovers; }
    }

    public List<Spawn> SpawnPoints
    {
        get { return mSpawns; }
    }

    public List<PlayerDroneSpawn> PlayerDroneSpawnPoints
    {
        get { return mPlayerDroneSpawn; }
    }

    public List<SpawnHostage> HostageSpawnPoints
    {
        get { return mSpawnHostages; }
    }

    public List<Destructible> DestructibleObjects
    {
        get { return mDestructibleObjects; }
    }

	public HdPenManager PenManager
	{
		get { return mPenManager; }
	}

    public GameObject EnemyParent
    {
        get {
            // Found or created on demand. Once a destroyed parent is gone, Unity's overloaded null
            // check makes this getter find or create a new one.
            if(mEnemyParent == null)
            {
                mEnemyParent = Util.FindOrCreate("/SpawnedAI");
            }
            return mEnemyParent;
        }
    }

    public GameObject AerialEnemyParent
    {
        get
        {
            if (mAerialEnemyParent == null)
            {
                mAerialEnemyParent = Util.FindOrCreate("/AerialSpawnedAI");
            }
            return mAerialEnemyParent;
        }
    }	

    public LocatorManager LocatorManager
    {
        get { return mLocatorManager; }
    }

    public PostProcessConfiguration PostProcessConfig
    {
        get { return mPostProcessConfig; }
    }

    public DepthOfFieldPostEffectSettings.DOFSettings StartDOFSettings
    {
        get { return mStartDOFSettings; }
    }	

    public void ParseCurrentScene()
    {
        // Every list is cleared first, so parsing again after a scene change leaves no entries
        // from the old scene.
        mEnemyCovers.Clear();
        mPlayerCovers.Clear();
        mAllyCovers.Clear();
        mAllCovers.Clear();
        mSpawns.Clear();
        mPlayerDroneSpawn.Clear();
        mSpawnHostages.Clear();
        mDestructibleObjects.Clear();
		mPlayerPaths.Clear();
        
		mPenManager.ParseScene();
		        
        Destructible[] destructibleObjects = UnityEngine.Object.FindObjectsOfType<Destructible>() as Destructible[];
        for (int i = 0; i < destructibleObjects.Length; ++i)
        {
            mDestructibleObjects.Add(destructibleObjects[i]);
        }

		mLocatorManager.Parse();

        Cover[] covers = UnityEngine.Object.FindObjectsOfType<Cover>();
        for (int i = 0; i < covers.Length; ++i)
        {
            mAllCovers.Add(covers[i]);

            // The three checks are separate ifs rather than else-if, so a cover type that is
            // several of these kinds lands in each matching list.
            if (covers[i] is EnemyCover)
            {
                mEnemyCovers.Add(covers[i]);
            }
            if (covers[i] is PlayerCover)
            {
                mPlayerCovers.Add(covers[i]);
            }
            if (covers[i] is AllyCover)
            {
                mAllyCovers.Add(covers[i]);
            }
        }

        Spawn[] spawns = UnityEngine.Object.FindObjectsOfType<Spawn>();
        for (int i = 0; i < spawns.Length; ++i)
        {
			// Drone spawns are kept apart from ordinary spawns; every other Spawn goes into
			// mSpawns.
			if(spawns[i] is PlayerDroneSpawn)
			{	
				mPlayerDroneSpawn.Add(spawns[i] as PlayerDroneSpawn);
			}
            else
			{
        	   mSpawns.Add(spawns[i]);
			}
        }

        PlayerPath[] paths = UnityEngine.Object.FindObjectsOfType<PlayerPath>();
        for (int i = 0; i < paths.Length; i++)
        {
			// Each path is initialised with whatever mission data MissionManager holds at this
			// moment, so this call depends on when the mission is chosen.
			paths[i].InitByMission(Singleton<MissionManager>.Instance.CurrentMissionData);
            mPlayerPaths.Add(paths[i]);
        }

        SpawnHostage[] hostages = UnityEngine.Object.FindObjectsOfType<SpawnHostage>() as SpawnHostage[];
        for (int i = 0; i < hostages.Length; i++)
        {
            mSpawnHostages.Add(hostages[i]);
        }

        // now we can populate the data.
        mEnemyParent = Util.FindOrCreate("/SpawnedAI");
        mAerialEnemyParent = Util.FindOrCreate("/AerialSpawnedAI");

        mPostProcessManager = UnityEngine.Object.FindObjectOfType<PostProcessManager>() as PostProcessManager;
        mPostProcessConfig = UnityEngine.Object.FindObjectOfType<PostProcessConfiguration>() as PostProcessConfiguration;
        // Post-processing is set up only when both the manager and a configuration exist. The
        // manager is then enabled only if the quality settings allow post effects.
        if (mPostProcessManager != null && mPostProcessConfig != null)
        {
            mPostProcessManager.defaultConfiguration = mPostProcessConfig;
            mPostProcessManager.enabled = Main.Instance.QualitySetter.PostEffects;

            DepthOfFieldPostEffectSettings dofSettings = mPostProcessConfig.GetComponent<DepthOfFieldPostEffectSettings>();
            if (dofSettings != null)
            {
                mStartDOFSettings = new DepthOfFieldPostEffectSettings.DOFSettings(dofSettings.blurSpread, dofSettings.focusDistance, dofSettings.nearPlane, dofSettings.farPlane);
                // The starting values are copied before the component is switched off, so
                // StartDOFSettings still reports them while the effect is disabled.
                dofSettings.enabled = false;
            }

            VignettingPostEffectSettings vignetting = mPostProcessConfig.GetComponent<VignettingPostEffectSettings>();
            if (vignetting != null)
            {
                // Vignette does not work on older PowerVR drivers (for example, on Samsung S3).
                // Deactivate it for now since we are focusing on performance vs fancy looking graphics in this update.
                vignetting.enabled = false;
            }
        }
        else
        {
            HdDebug.Assert (false, " No post process effects ");
        }

        Main.GC();
    }

    // PVE Spawning. We need custom spawn points for different missions
    public void ParseSpawnPoints(string playerDroneSpwan, string enemySpawnRoot)
    {
        // Only the spawn, drone and hostage lists are replaced; covers, destructibles and paths
        // from ParseCurrentScene stay as they are.
        mSpawns.Clear();
        mPlayerDroneSpawn.Clear();
        mSpawnHostages.Clear();

        HdDebug.Assert(!string.IsNullOrEmpty(enemySpawnRoot), string.Format("Provide valid Enemy Spawn Root"));

        // The enemy root may be inactive, which GameObject.Find cannot see, so the helper is used
        // here. The root is switched active right after.
        GameObject enemyRootObject = FindIncludingInactive(enemySpawnRoot);
        GameObject playerDroneRootObject = GameObject.Find(playerDroneSpwan);

        HdDebug.Assert( enemyRootObject != null, string.Format("{0} is not present in scene", enemySpawnRoot));

        enemyRootObject.SetActive(true);
        // Each direct child adds whatever Spawn component it has; deeper descendants are not
        // visited.
        for (int i = 0; i < enemyRootObject.transform.childCount; i++)
        {
            GameObject child = enemyRootObject.transform.GetChild(i).gameObject;
            Spawn spawn = child.GetComponent<Spawn>();
            mSpawns.Add(spawn);
        }

        // drone is optional. so if null, that's cool.
        if (playerDroneRootObject != null)
        {
            for (int i = 0; i < playerDroneRootObject.transform.childCount; i++)
            {
                GameObject child = playerDroneRootObject.transform.GetChild(i).gameObject;
                Spawn spawn = child.GetComponent<Spawn>();
                mPlayerDroneSpawn.Add(spawn as PlayerDroneSpawn);
            }
        }
        else 
        {
            // With no drone root, drone spawns come from a scene-wide search, as in
            // ParseCurrentScene. Because the root was looked up with GameObject.Find, an inactive
            // root also ends up here.
            Spawn[] spawns = UnityEngine.Object.FindObjectsOfType<Spawn>();
            for (int i = 0; i < spawns.Length; ++i)
            {
                if (spawns[i] is PlayerDroneSpawn)
                {
                    mPlayerDroneSpawn.Add(spawns[i] as PlayerDroneSpawn);
                }
            }
        }

        SpawnHostage[] hostages = UnityEngine.Object.FindObjectsOfType<SpawnHostage>() as SpawnHostage[];
        for (int i = 0; i < hostages.Length; i++)
        {
            mSpawnHostages.Add(hostages[i]);
        }
    }

    /// <summary>
    /// GameObject.Find skips inactive objects, so on a miss this finds the parent path and asks its
    /// Transform for the last segment, which does include inactive children. Example:
    /// 'Level/EnemySpawns', with 'Level' active and 'EnemySpawns' inactive, resolves through
    /// 'Level'. The parent must itself be active, and a path without '/' gets no second attempt.
    /// </summary>
    private static GameObject FindIncludingInactive(string path)
    {
        GameObject found = GameObject.Find(path);
        int slash = path.LastIndexOf('/');
        if (found != null || slash < 0)
        {
            return found;
        }
        GameObject parent = GameObject.Find(path.Substring(0, slash));
        Transform child = parent != null ? parent.transform.Find(path.Substring(slash + 1)) : null;
        return child != null ? child.gameObject : null;
    }

    /// <summary>
    /// Return filtered list of covers based on coverFilter
    /// </summary>
    /// <param name="coverFilter"></param>
    /// <returns></returns>
    public List<Cover> GetCovers(Mission1.CoverFilter coverFilter)
    {
        if (coverFilter == Mission1.CoverFilter.Enemy)
        {
            return mEnemyCovers;
        }
        if (coverFilter == Mission1.CoverFilter.Player)
        {
            return mPlayerCovers;
        }
        if (coverFilter == Mission1.CoverFilter.Ally)
        {
            return mAllyCovers;
        }
        if (coverFilter == Mission1.CoverFilter.All)
        {
            return mAllCovers;
        }
        // Unknown filters return null. Known filters return the live lists, so any change made by
        // the caller alters this class's own data.
        return null;
    }

    public void ChangeCoverStatus(Mission1.CoverFilter coverFilter, Cover cover)
    {
        // The filter argument is not used; the given cover is marked occupied whichever list it
        // came from.
        cover.MarkAsOccupied = true;
    }

    public void ResetCoverStatus()
    {
        // Only the three side lists are reset, so a cover held only in mAllCovers keeps its
        // occupied mark.
        for (int i = 0; i < mPlayerCovers.Count; ++i)
            mPlayerCovers[i].MarkAsOccupied = false;

        for (int i = 0; i < mEnemyCovers.Count; ++i)
            mEnemyCovers[i].MarkAsOccupied = false;

        for (int i = 0; i < mAllyCovers.Count; ++i)
            mAllyCovers[i].MarkAsOccupied = false;
    }

    public void ResetDestructibleObjects()
    {
        for (int i = 0; i < mDestructibleObjects.Count; ++i)
        {
            mDestructibleObjects[i].Reset();
        }
    }

    public EnemyCover GetRandomEnemyCover()
    {
        List<EnemyCover> freeCovers = new List<EnemyCover>();
        foreach (var cover in mEnemyCovers)
        {
            // ParseCurrentScene adds only covers that passed the EnemyCover check to this list, so
            // the cast succeeds for those.
            EnemyCover enemyCover = cover as EnemyCover;
			if(cover.IsFreeToOccupy() == false)
			{
				continue;
			}						
			freeCovers.Add(enemyCover);
        }
        // Returns null when every enemy cover is taken, and also when no covers were parsed.
        if (freeCovers.Count == 0)
        {
            return null;
        }
        return Util.RandomFrom<EnemyCover>(freeCovers);
    }	

    public void MarkDestructiblesAsObstacles(bool active)
    {
        foreach (Destructible destructible in mDestructibleObjects)
        {
            destructible.SetNavMeshObstaclesStatus(active);
        }
    }   

    public void ClearAllData()
    {
        // Destructibles and player paths are not cleared here; the next ParseCurrentScene clears
        // them.
        mEnemyCovers.Clear();
        mPlayerCovers.Clear();
        mAllyCovers.Clear();
        mAllCovers.Clear();
        mSpawns.Clear();
        mPlayerDroneSpawn.Clear();
        mSpawnHostages.Clear();

        if(mEnemyParent != null)
        {
            // Unity defers Destroy to the end of the frame; after that, the getters create the
            // parents again on demand.
            GameObject.Destroy(mEnemyParent);
        }
        
        if (mAerialEnemyParent != null)
        {
            GameObject.Destroy(mAerialEnemyParent);
        }        

        // These references are dropped so a later parse looks up the post-process objects again;
        // mStartDOFSettings keeps its last value.
        mPostProcessManager = null;
        mPostProcessConfig = null;
    }	
}
