/*
 * Keeps reusable copies of one particle template, which is either loaded from a Resources path or
 * taken from an existing emitter object. The template feeds two separate pools. Plain GameObject
 * copies count as free when the ParticleSystem on the root, or on one chosen child, has stopped.
 * ParticlePoolObject copies count as free when that component's own alive flag is false. When no
 * copy is free, a new one is instantiated, recorded here and handed to the ParticlePool singleton,
 * which parents it under its shared root. Update, ClearPool and the two pause methods then work
 * over these same lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manage Instances
/// </summary>
public class InstanceList
{
    //constant: type to instances
    List<GameObject> mInstances;

    //non-constant: timestamp to instances
    List<ParticlePoolObject> mObjectInstances;

    GameObject mRootObject;

    public InstanceList(string particlePath)
    {
        mInstances = new List<GameObject>();
        mObjectInstances = new List<ParticlePoolObject>();
        mRootObject = Resources.Load(particlePath) as GameObject;
        HdDebug.Assert(mRootObject != null, string.Format("Particle path is wrong. {0}", particlePath));
    }

    public InstanceList(GameObject emitter)
    {
        mInstances = new List<GameObject>();
        mObjectInstances = new List<ParticlePoolObject>();
        mRootObject = emitter;
        HdDebug.Assert(mRootObject != null, "emitter is null");
    }

    //constant-version
    public GameObject GetAvailableInstance(int index)
    {
        GameObject availableParticle = null;
        for (int i = 0; i < mInstances.Count; ++i)
        {
            // A non-negative index picks that child of each copy, and a negative index tests the
            // copy's own root. Each index is judged on its own, so a copy whose child 0 has
            // finished can be handed out for index 0 while its child 1 is still playing.
            Transform target = (index >= 0) ? mInstances[i].transform.GetChild(index) : mInstances[i].transform;
            if (target == null)
            {
                return null;
            }

            ParticleSystem particles = target.GetComponent<ParticleSystem>();
            if (particles.IsAlive() == false)
            {
                availableParticle = target.gameObject;
                break;
            }
        }

        if (availableParticle == null)
        {
            // When nothing is free, a fresh clone is kept and the selected child is returned, not
            // the clone's root.
            GameObject particleInstance = UnityEngine.Object.Instantiate(mRootObject) as GameObject;
            mInstances.Add(particleInstance);

            Singleton<ParticlePool>.Instance.AddChild(particleInstance);

            Transform target = (index >= 0) ? particleInstance.transform.GetChild(index) : particleInstance.transform;
            if (target == null)
            {
                return null;
            }
            availableParticle = target.gameObject;
        }

        return availableParticle;
    }

    public ParticlePoolObject GetAvailableObjectInstance()
    {
        ParticlePoolObject availableParticle = null;
        for (int i = 0; i < mObjectInstances.Count; ++i)
        {
            // Reuse depends only on the component's flag, which ParticlePoolObject clears once its
            // lifetime or its particles have run out.
            if (mObjectInstances[i].IsAlive() == false)
            {
                availableParticle = mObjectInstances[i];
                break;
            }
        }

        if (availableParticle == null)
        {
            GameObject particleInstance = UnityEngine.Object.Instantiate(mRootObject) as GameObject;
            ParticlePoolObject poolObject = particleInstance.GetComponent<ParticlePoolObject>();
            HdDebug.Assert(poolObject != null, "poolObject is null for "+particleInstance.name);

            mObjectInstances.Add(poolObject);
            Singleton<ParticlePool>.Instance.AddChild(particleInstance);
            availableParticle = poolObject;
        }

        return availableParticle;
    }

    public void Update()
    { 
        // Walks backwards so that removing an entry does not shift an unvisited one into the
        // current slot and skip it.
        for (int i = mObjectInstances.Count-1; i >=0; --i)
        {
            ParticlePoolObject poolObject = mObjectInstances[i];
            if (poolObject.CanDestroy() == true)
            {
                GameObject poolInstance = poolObject.gameObject;
                // Only objects that have m_canDestroyAfterTime set and are no longer alive reach
                // this point; the rest stay pooled for reuse.
                mObjectInstances.Remove(poolObject);
                UnityEngine.Object.Destroy(poolInstance);
            }
        }
    }

    public void ClearPool()
    {
        while (mInstances.Count > 0)
        {
            // The copy is detached before Destroy, because Unity defers Destroy to the end of the
            // frame and the copy would otherwise stay under the shared pool root until then.
            mInstances[0].transform.parent = null;
            UnityEngine.Object.Destroy(mInstances[0]);
            mInstances.RemoveAt(0);
        }
        mInstances.Clear();

        while (mObjectInstances.Count > 0)
        {
            mObjectInstances[0].transform.parent = null;
            UnityEngine.Object.Destroy(mObjectInstances[0].gameObject);
            mObjectInstances.RemoveAt(0);
        }
        mObjectInstances.Clear();
    }

    public void Pause(bool pause)
    {
        for (int i = 0; i < mInstances.Count; ++i)
        {
            ParticleSystem[] particleArray = mInstances[i].GetComponentsInChildren<ParticleSystem>();
            for (int j = 0; j < particleArray.Length; ++j)
            {
                // On resume, only systems still alive (children included) are played, so effects
                // that had finished before the pause do not start again.
                if (pause == true)
                    particleArray[j].Pause(true);
                else if (particleArray[j].IsAlive(true))
                    particleArray[j].Play(true);
            }
        }
    }

    public void PauseObjects(bool pause)
    {
        for (int i = 0; i < mObjectInstances.Count; ++i)
        {
            // Pooled objects follow the same rule but use their own alive flag instead of querying
            // the particle systems.
            if (pause == true)
                mObjectInstances[i].Pause();
            else if (mObjectInstances[i].IsAlive())
                mObjectInstances[i].Play();
        }
    }    
}
