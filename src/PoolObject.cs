/*
 * Pools character instances per level of detail, with one template and one instance cap per LOD.
 * Instantiate creates a new instance while that LOD is under its cap, and turret enemy data skips
 * the cap. Otherwise it reuses an inactive instance of that LOD or of the nearest lower one, or
 * queues a request and returns null. Destroy only deactivates an instance so later calls can reuse
 * it. Reset destroys every instance and clears the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This class is for handling character's object suck as Root, or LODs
/// </summary>
public class RequestObject
{
    public PoolObject.OnObjectReset onObjectReset;
    public Vector3 position;
    public Quaternion rotation;
}

public class LODObject
{
    public PoolObject.eLOD objectLOD;
    public GameObject lodObject;
    /// <summary>
    /// Objects that PoolObject.Instantiate reactivates and then forgets when it reuses this
    /// instance.
    /// </summary>
    public List<GameObject> hiddenObjects;

    public LODObject(PoolObject.eLOD lod, GameObject gc)
    {
        objectLOD = lod;
        lodObject = gc;
        hiddenObjects = new List<GameObject>();

        // New instances start with physics off on every rigidbody.
        ResetRagDoll();
    }

    /// <summary>
    /// Kinematic rigidbodies are not moved by physics, so this turns off the ragdoll simulation for
    /// the whole hierarchy.
    /// </summary>
    public void ResetRagDoll() 
    {
        Rigidbody[] rigidbodies = lodObject.GetComponentsInChildren<Rigidbody>();

        if (rigidbodies.Length ==0)
            return;

        foreach (Rigidbody rb in rigidbodies)
        {
            rb.isKinematic = true;
        }
    }
}

public class PoolObject
{
    public enum eLOD
    {
        Low = 0,
        High,
        Count,
    }
    List<GameObject> mLODResourceObjects;
    List<LODObject> mInstances;
    /// <summary>
    /// Indexed by eLOD and compared against each LOD's current instance count.
    /// </summary>
    int[] mMaxInstances;

    List<RequestObject> mRequestQueue;

    /// <summary>
    /// The whole cap goes to Low and High gets 0, so only Low instances are ever created under the
    /// cap. The one template fills every LOD slot. Unlike the other constructor, this one does not
    /// deactivate the template.
    /// </summary>
    public PoolObject(int maxInstance, GameObject rootObject)
    {
        // Only one type of resource to process
        mMaxInstances = new int[(int)eLOD.Count];
        mMaxInstances[0] = maxInstance;

        for (int i = 1 ; i < (int)eLOD.Count ; ++i)
        {
            mMaxInstances[i] = 0;
        }

        mInstances = new List<LODObject>();
        mRequestQueue = new List<RequestObject>();
        mLODResourceObjects = new List<GameObject>();
        
        for (int i = 0; i < (int)eLOD.Count; i++ )
        {
            mLODResourceObjects.Add(rootObject);
        }
    }

    /// <summary>
    /// Both arrays need at least eLOD.Count entries. A null template falls back to entry 0.
    /// Non-null templates are deactivated so their clones start inactive.
    /// </summary>
    public PoolObject(int[] maxInstance, GameObject[] rootObject)
    {
        mMaxInstances = new int[(int)eLOD.Count];
        
        for(int i = 0 ; i < (int)eLOD.Count ; ++i)
        {
            mMaxInstances[i] = maxInstance[i];
        }

        mInstances = new List<LODObject>();
        mRequestQueue = new List<RequestObject>();
        mLODResourceObjects = new List<GameObject>();

        for(int i = 0 ; i < (int)eLOD.Count ; ++i)
        {
            if (rootObject[i] != null)
            {
                rootObject[i].SetActive(false);
                mLODResourceObjects.Add(rootObject[i]);
            }
            else
            {
                mLODResourceObjects.Add(rootObject[0]);
            }
        }
    }

	/// <summary>
	/// Checks only the exact LOD, not the lower-LOD fallback that Instantiate uses.
	/// </summary>
	public bool IsLODAvailable(PoolObject.eLOD lod) {
		List<LODObject> objectByLOD = mInstances.Where(c => c.objectLOD == lod && !c.lodObject.activeSelf).ToList();
		if (objectByLOD.Count > 0) {
			return true;
		}

		return false;
	}

    public delegate void OnObjectReset(GameObject go);
    /// <summary>
    /// created is true only when a new instance is made. characterPoolObject is set on creation or
    /// reuse and left unchanged when the request is queued and null is returned.
    /// </summary>
    public GameObject Instantiate(BaseData enemyData, Vector3 position, Quaternion quaternion, eLOD lod, OnObjectReset onObjectReset, ref bool created, ref LODObject characterPoolObject)
    {
        int instanceCountByLOD = 0;
        // Counts both active and inactive instances, so the cap limits the total created for this
        // LOD.
        instanceCountByLOD = mInstances.Where(c => c.objectLOD == lod).Count();

        if (instanceCountByLOD < mMaxInstances[(int)lod])
        {           
            // create new instance
            GameObject characterPoolInstance = Create(position, quaternion, lod);
            LODObject lodpoolObject = new LODObject(lod, characterPoolInstance);
            mInstances.Add(lodpoolObject);

            characterPoolObject = lodpoolObject;
            created = true;
            
            return characterPoolInstance;
        }
        
        // turrets get priority over ReusePoolObjects
        EnemyData data = enemyData as EnemyData;
        // Turrets always get a new instance, so a LOD's count can grow past its cap.
        if (data != null && data.CharacterType == CharacterData.eCharacterType.Turret) {
          GameObject characterPoolInstance = Create( position, quaternion, lod );
          LODObject lodpoolObject = new LODObject( lod, characterPoolInstance );
          mInstances.Add( lodpoolObject );
          characterPoolObject = lodpoolObject;
          created = true;
          return characterPoolInstance;
        }

        // reuse inactive ones
        List<LODObject> inactiveInstances = mInstances.Where(c => c.objectLOD == lod && !c.lodObject.activeSelf).ToList();

        // For example, a High request with no inactive High instance tries Low (lowLod 0). The
        // reused object keeps its own objectLOD, so the caller may get a Low instance.
        if (inactiveInstances.Count == 0 && lod > eLOD.Low)
        {
            int lowLod = (int)(lod - 1);
            while(inactiveInstances.Count == 0 && lowLod >= 0)
            {  
                inactiveInstances = mInstances.Where(c => c.objectLOD == (eLOD)lowLod && !c.lodObject.activeSelf).ToList();
                lowLod--;
            }
        }
        
        for(int i = 0 ; i < inactiveInstances.Count ; i++)
        {            
            if (!inactiveInstances[i].lodObject.activeSelf)
            {
                created = false;
                
                inactiveInstances[i].lodObject.transform.position = position;
                inactiveInstances[i].lodObject.transform.rotation = quaternion;

                for (int j = 0; j < inactiveInstances[i].hiddenObjects.Count; j++)
                {
                    // Hidden parts are shown again and the list is cleared below, so each reuse
                    // starts with the full model.
                    inactiveInstances[i].hiddenObjects[j].SetActive(true);
                }

                inactiveInstances[i].ResetRagDoll();

                // Returned inactive so that the caller's later activation runs OnEnable on its
                // components.
                inactiveInstances[i].lodObject.SetActive(false);
                
                // The callback sees the instance already moved, rebuilt and inactive.
                if (onObjectReset != null)
                    onObjectReset(inactiveInstances[i].lodObject);

                characterPoolObject = inactiveInstances[i];

                inactiveInstances[i].hiddenObjects.Clear();

                return inactiveInstances[i].lodObject;
            }
        }

        // if none... queue up in request queue.

        created = false;
        RequestObject request = new RequestObject();
        request.position = position;
        request.rotation = quaternion;
        request.onObjectReset = onObjectReset;

        // A null return tells the caller that nothing could be created or reused.
        mRequestQueue.Add(request);

        return null;
    }

    /// <summary>
    /// The instance stays in mInstances, so Instantiate can reuse it once it is inactive.
    /// </summary>
    public void Destroy(GameObject instance)
    {
        instance.transform.rotation = new Quaternion(0f, 0f, 0f, 0f);
        instance.SetActive(false);
    }

    public void Reset()
    {
        while( mInstances.Count > 0 )
        {
            mInstances[0].hiddenObjects.Clear();
            // Detached before the end-of-frame Destroy so the parent no longer holds it during the
            // rest of the frame.
            mInstances[0].lodObject.transform.parent = null;
            GameObject.Destroy(mInstances[0].lodObject);
            mInstances.RemoveAt(0);
        }

        mInstances.Clear();
        mRequestQueue.Clear();
    }

    /// <summary>
    /// One template per LOD. With the single-template constructor, every entry is the same object.
    /// </summary>
    public GameObject[] GetRootObjects()
    {
        if (mLODResourceObjects != null)
        {
            return mLODResourceObjects.ToArray();
        }

        return null;
    }

    private GameObject Create( Vector3 position, Quaternion quaternion, eLOD lod) 
    {
        // Clones the template for the requested LOD and applies shaders recursively. The caller
        // adds the result to mInstances.
        GameObject characterPoolInstance = GameObject.Instantiate( mLODResourceObjects[(int)lod] ) as GameObject;
        Singleton<HdShaderManager>.Instance.ApplyShaders_r( characterPoolInstance );
        characterPoolInstance.transform.position = position;
        characterPoolInstance.transform.rotation = quaternion;
        
        return characterPoolInstance;
    }
}
