/*
 * Caches loaded character, item, controller and player assets and hands out pooled scene instances
 * by name. Asynchronous loads go through AssetLoader, whose callback carries the character id,
 * asset type and index back to the caller, who then registers the results with the Add and
 * InitializePool methods. Regular pools live in mAllObjects and breakable ones in
 * mAllBreakableObjects, each keyed by name, and created instances are parented under two root
 * objects made on first use. ResetAll destroys the player copy, resets and clears both pool sets,
 * drops cached items and controllers, releases remaining bundle handles and then runs a
 * collection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CharacterPool : Singleton<CharacterPool>
{
    /// <summary>
    /// Loads one asset asynchronously and passes it to a callback together with the id, type and
    /// index given up front; the caller keeps no reference to the loader.
    /// </summary>
    public class AssetLoader
    {
        public enum AssetType
        {
            Player,
            Character,
            BreakableObject,
            AnimController,
            Item,
        }

        /// <summary>
        /// These values are captured at construction only so they can be passed back through
        /// loadCallback when the load completes.
        /// </summary>
        private string charId;
        private AssetType assetType;
        private int index;

        private OnCharacterAssetLoaded loadCallback;

        public AssetLoader(string path, string charId, BundleHandle handle, AssetType assetType, int index, OnCharacterAssetLoaded loadCallback)
        {
            this.charId = charId;
            this.assetType = assetType;
            this.index = index;
            this.loadCallback = loadCallback;
            // Starting the load in the constructor makes creating an AssetLoader the request
            // itself. Item assets use the ITEM job type; Player, Character, BreakableObject and
            // AnimController all use MODEL.
            BundleManager.Instance.LoadAssetAsync(path, OnAssetLoaded, handle, assetType == AssetType.Item ? BundleJob.AssetType.ITEM : BundleJob.AssetType.MODEL);
        }

        /// <summary>
        /// The new instance is discarded because the completion callback is what delivers the
        /// result.
        /// </summary>
        public static void LoadAsset(string path, string charId, BundleHandle handle, AssetType assetType, int index, OnCharacterAssetLoaded loadCallback)
        {
            new AssetLoader(path, charId, handle, assetType, index, loadCallback);
        }

        /// <summary>
        /// Asserts that the asset loaded, then hands it to loadCallback with the stored charId,
        /// assetType and index.
        /// </summary>
        void OnAssetLoaded(Object asset, string filePath)
        {
            HdDebug.Assert(asset != null, string.Format("Cannot load object {0}", filePath));
            loadCallback(asset, charId, assetType, index);
        }
    }

    public delegate void OnPlayerInitialized();
    /// <summary>
    /// The string parameter receives the loader's charId, whatever kind of asset was loaded.
    /// </summary>
    public delegate void OnCharacterAssetLoaded(Object asset, string enemy, AssetLoader.AssetType type, int index);

    /// <summary>
    /// Keyed by the name passed to InitializePoolForGameObject; the name-based methods below index
    /// this directly, so an unregistered name ends in KeyNotFoundException after the assert.
    /// </summary>
    Dictionary<string, PoolObject> mAllObjects;
    /// <summary>
    /// Keyed by each breakable root GameObject's own name rather than a caller-chosen string.
    /// </summary>
    Dictionary<string, BreakableObjectPool> mAllBreakableObjects;

    /// <summary>
    /// ReleaseBundle releases and removes handles from here one name at a time;
    /// ResetAllBundleHandles releases whatever is left.
    /// </summary>
    Dictionary<string, BundleHandle> mBundleHandles;
    
    /// <summary>
    /// GetLoadedItem looks up id + "_Item", so an entry is only found there if its key carries that
    /// suffix.
    /// </summary>
    Dictionary<string, GameObject> mItemResourceDict;
    Dictionary<string, GameObject> mControllerDict;

    /// <summary>
    /// mPlayerResource is the loaded prefab; mPlayerInstance is the single scene copy made from it
    /// on demand.
    /// </summary>
    GameObject mPlayerResource;
    GameObject mPlayerInstance;

    /// <summary>
    /// Parents for pooled instances, created on first use by the Create methods.
    /// </summary>
    GameObject mRootObject;
    GameObject mRootForBreakableObjects;

    public CharacterPool()
    {
        mAllObjects = new Dictionary<string, PoolObject>();
        mAllBreakableObjects = new Dictionary<string, BreakableObjectPool>();
        mBundleHandles = new Dictionary<string, BundleHandle>();
        mItemResourceDict = new Dictionary<string, GameObject>();
        mControllerDict = new Dictionary<string, GameObject>();
    }

    /// <summary>
    /// The first registration for a name wins, and later calls with the same name leave the
    /// existing pool unchanged. The handle is released in both cases, so the caller gives up
    /// ownership of it here.
    /// </summary>
    public void InitializePoolForGameObject(GameObject[] rootObjects, BundleHandle handle, string name, int[] count)
    {
        if (!mAllObjects.ContainsKey(name))
        {
            mAllObjects.Add(name, new PoolObject(count, rootObjects));
        }
        handle.Release();
    }

    /// <summary>
    /// Single-root variant of the overload above, with the same first-wins and release rules.
    /// </summary>
    public void InitializePoolForGameObject(GameObject rootObject, BundleHandle handle, string name, int count)
    {
        if (!mAllObjects.ContainsKey(name))
        {
            mAllObjects.Add(name, new PoolObject(count, rootObject));
        }
        handle.Release();
    }

    /// <summary>
    /// Null entries are skipped. A name seen before does not get a second pool; instead its
    /// existing pool receives count through UpdateMaxInstance.
    /// </summary>
    public void InitializePoolForBreakableGameObject(GameObject[] breakableRootObject, int count)
    {
        for (int i = 0; i < breakableRootObject.Length; ++i)
        {
            if (breakableRootObject[i] != null && !mAllBreakableObjects.ContainsKey(breakableRootObject[i].name))
            {
                mAllBreakableObjects.Add(breakableRootObject[i].name, new BreakableObjectPool(count, breakableRootObject[i]));
            }
            else if (breakableRootObject[i] != null && mAllBreakableObjects.ContainsKey(breakableRootObject[i].name))
            { 
                mAllBreakableObjects[breakableRootObject[i].name].UpdateMaxInstance(count); 
            }
        }
    }

    /// <summary>
    /// Indexes without a check, so a name that was never registered throws KeyNotFoundException.
    /// </summary>
    public bool IsLODAvailable(string name, PoolObject.eLOD lod)
    {
        PoolObject pObject = mAllObjects[name];
        return pObject.IsLODAvailable(lod);
    }

    /// <summary>
    /// The pool decides whether to reuse or create an instance and reports this through created and
    /// characterPoolObject. The returned object is reparented under the shared root and
    /// deactivated, so callers must activate it themselves. A null result skips both steps.
    /// </summary>
    public GameObject CreateInstance(string name,   BaseData enemyData, Vector3 position, Quaternion quaternion, PoolObject.eLOD lod, PoolObject.OnObjectReset onObjectCreated, ref bool created, ref LODObject characterPoolObject)
    {
        HdDebug.Assert(mAllObjects.ContainsKey(name), string.Format("First initialize the pool for {0}.", name));
        PoolObject pObject = mAllObjects[name];
        GameObject obj = pObject.Instantiate(enemyData, position, quaternion, lod, onObjectCreated, ref created, ref characterPoolObject);
        
        // Made at the origin with unit scale on the first instance. Because Unity treats a
        // destroyed object as null, it is also recreated if it was destroyed.
        if (mRootObject == null)
        {
            mRootObject = new GameObject("character_pool");
            mRootObject.transform.position = Vector3.zero;
            mRootObject.transform.rotation = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
            mRootObject.transform.localScale = Vector3.one;
        }

        if(obj != null)
        {
            obj.transform.parent = mRootObject.transform;
            obj.SetActive(false);
        }
        
        return obj;
    }

    /// <summary>
    /// Returns null when no breakable pool is registered at all. Unlike CreateInstance, this
    /// reparents the object but leaves its active state to the pool.
    /// </summary>
    public GameObject CreateBreakableObjectInstance(string name, EnemyData enemyData, Vector3 position, Quaternion quaternion)
    {
        if (mAllBreakableObjects.Count == 0) 
            return null;

        HdDebug.Assert(mAllBreakableObjects.ContainsKey(name), string.Format("First initialize the pool for {0}.", name));
        BreakableObjectPool pObject = mAllBreakableObjects[name];
        GameObject obj = pObject.Instantiate(enemyData, position, quaternion);

        if (mRootForBreakableObjects == null)
        {
            mRootForBreakableObjects = new GameObject("breakable_objects_pool");
            mRootForBreakableObjects.transform.position = Vector3.zero;
            mRootForBreakableObjects.transform.rotation = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
            mRootForBreakableObjects.transform.localScale = Vector3.one;
        }
        obj.transform.parent = mRootForBreakableObjects.transform;
        return obj;
    }
    
    /// <summary>
    /// Returns true only once the player prefab is set and the controller for the requested role is
    /// cached: "PlayerController" for the player and "PlayerArnoldController" otherwise.
    /// </summary>
    public bool IsModelAndControllerLoaded(bool isPlayer)
    {
        if (mPlayerResource != null)
        {
            if (isPlayer)
                return mControllerDict.ContainsKey("PlayerController");
            else
                return mControllerDict.ContainsKey("PlayerArnoldController");
        }
        return false;
    }

    /// <summary>
    /// The copy is created and shaders are applied only on the first call, or after the previous
    /// copy was destroyed. Later calls return the same object. AddPlayerToPool must have run first.
    /// </summary>
    public GameObject GetPlayerInstance()
    {
        if (mPlayerInstance == null)
        {
            mPlayerInstance = Instantiate(mPlayerResource) as GameObject;
            Singleton<HdShaderManager>.Instance.ApplyShaders_r(mPlayerInstance);
        }
        return mPlayerInstance;
    }
    
    public List<string> GetAllObjectKeys()
    {
        return mAllObjects.Keys.ToList();
    }

    /// <summary>
    /// Resets one pool and releases its bundle handle but keeps the pool registered in mAllObjects.
    /// </summary>
    public void ResetAllInstancesOfPoolObject(string name)
    {
        HdDebug.Assert(mAllObjects.ContainsKey(name), string.Format("First initialize the pool for {0}.", name));
        PoolObject pObject = mAllObjects[name];
        pObject.Reset();
        ReleaseBundle(name);
    }

    public void ResetAllBreakableInstancesOfPoolObject(string name)
    {
        HdDebug.Assert(mAllBreakableObjects.ContainsKey(name), string.Format("First initialize the pool for {0}.", name));
        BreakableObjectPool pObject = mAllBreakableObjects[name];
        pObject.Reset();
        ReleaseBundle(name);
    }

    /// <summary>
    /// Pools are reset before their dictionaries are cleared, and per-name bundles are released
    /// before the remaining handles are released in bulk. Main.GC runs last, after the references
    /// above have been dropped.
    /// </summary>
    public void ResetAll()
    {
        if (mPlayerInstance != null)
        {
            Destroy(mPlayerInstance);
        }
        mPlayerInstance = null;
        mPlayerResource = null;
        
        
        ResetAllInstances();
        ResetAllBreakableInstances();
        DestroyBreakableObjectInstance();
        mItemResourceDict.Clear();
        mControllerDict.Clear();

        ResetAllBundleHandles();

        Main.GC();
    }

    /// <summary>
    /// Each pool is reset and its bundle released during the loop. Clearing waits until after the
    /// loop because a Dictionary cannot be modified during foreach.
    /// </summary>
    public void ResetAllInstances()
    {
        foreach (KeyValuePair<string, PoolObject> pair in mAllObjects)
        {
            pair.Value.Reset();
            ReleaseBundle(pair.Key);
        }
        mAllObjects.Clear();
    }

    public void ResetAllBreakableInstances()
    {
        foreach (KeyValuePair<string, BreakableObjectPool> pair in mAllBreakableObjects)
        {
            pair.Value.Reset();
            ReleaseBundle(pair.Key);
        }
        mAllBreakableObjects.Clear();
    }

    public void ResetAllBundleHandles()
    {
        foreach (KeyValuePair<string, BundleHandle> pair in mBundleHandles)
        {
            pair.Value.Release();
        }
        mBundleHandles.Clear();
    }

    /// <summary>
    /// Reparents the object under the pool root before handing it back, so returned instances
    /// collect there.
    /// </summary>
    public void DestroyInstance(GameObject obj, string name)
    {
        HdDebug.Assert(mAllObjects.ContainsKey(name), string.Format("First initialize the pool for {0}.", name));
        Util.SetParentAndReset(obj, mRootObject);
        PoolObject pObject = mAllObjects[name];
        pObject.Destroy(obj);
    }

    /// <summary>
    /// Only deactivates the children of the breakable root; they stay in the scene, and the
    /// breakable pools are left untouched.
    /// </summary>
    public void DestroyBreakableObjectInstance()
    {
        if (mRootForBreakableObjects != null)
        {
            for (int i = 0; i < mRootForBreakableObjects.transform.childCount; i++)
            {
                mRootForBreakableObjects.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Parks the player under the pool root and deactivates it without destroying it, so
    /// GetPlayerInstance returns this same object next time.
    /// </summary>
    public void DestroyPlayerInstance()
    {
        if (mPlayerInstance != null)
        {
            Util.SetParentAndReset(mPlayerInstance, mRootObject);
            mPlayerInstance.SetActive(false);
        }
    }
    
    /// <summary>
    /// Keeps only the prefab reference and releases the handle right away.
    /// </summary>
    public void AddPlayerToPool(string playerId, GameObject asset, BundleHandle playerBundleHandle)
    {
        mPlayerResource = asset as GameObject;
        
        playerBundleHandle.Release();
    }
    
    /// <summary>
    /// Only the first asset for an id is stored, and the handle is released only when it is stored.
    /// </summary>
    public void AddItemToPool(string weaponId, GameObject asset, BundleHandle handle)
    {
        if (!mItemResourceDict.ContainsKey(weaponId))
        {
            mItemResourceDict.Add(weaponId, asset as GameObject);
            handle.Release();
        }
    }

    /// <summary>
    /// A duplicate id is asserted against; the controller is then stored and the handle released.
    /// </summary>
    public void AddControllerToPool(string weaponId, GameObject asset, BundleHandle handle)
    {
        HdDebug.Assert(!mControllerDict.ContainsKey(weaponId), string.Format("Already contains {0}", weaponId));
        mControllerDict.Add(weaponId, asset as GameObject);
        
        handle.Release();
    }

    public GameObject GetLoadedItem(string itemId)
    {
        GameObject item;
        if (mItemResourceDict.TryGetValue(itemId + "_Item", out item))
        {
            return item;
        }
        return null;
    }

    public GameObject GetLoadedController(string controller)
    {
        GameObject animController;
        if (mControllerDict.TryGetValue(controller, out animController))
        {
            return animController;
        }
        return null;
    }

    /// <summary>
    /// Items are added first, then each pool's non-null root objects that are not already in the
    /// list. Contains is a linear scan, so the work grows quadratically with the number of roots.
    /// </summary>
    public GameObject[] GetResourceListForPrecaching()
    {
        List<GameObject> resourceList = new List<GameObject>();
        
        resourceList.AddRange(mItemResourceDict.Values);
        foreach (PoolObject poolObj in mAllObjects.Values)
        {
            GameObject[] obj = poolObj.GetRootObjects();
            if (obj == null)
                continue;
            foreach (GameObject rootObj in obj)
            {
                if (rootObj != null && !resourceList.Contains(rootObj))
                {
                    resourceList.Add(rootObj);
                }
            }
        }
        
        return resourceList.ToArray();
    }

    /// <summary>
    /// Removing the handle after releasing it means a second call for the same name finds nothing
    /// and does nothing.
    /// </summary>
    void ReleaseBundle(string name)
    {
        BundleHandle handle;
        if (mBundleHandles.TryGetValue(name, out handle))
        {
            handle.Release();
            mBundleHandles.Remove(name);
        }
    }
}
