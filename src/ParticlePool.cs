/*
 * Singleton front end that maps a key to one InstanceList, so each particle template gets its own
 * reuse pool. The key is the last segment of a Resources path or the emitter object's name, and
 * both kinds of key share one dictionary. Whichever template first creates a key keeps serving it.
 * Every pooled copy is parented under one root object that is created on demand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object pool/wrapper for particle.
/// </summary>
public class ParticlePool : Singleton<ParticlePool>
{
    Dictionary<string, InstanceList> mParticlePool;
    GameObject mRootObject;

    public ParticlePool()
    {
        mParticlePool = new Dictionary<string, InstanceList>();
    }

    public GameObject GetParticle(string path, int index = 0)
    {
        // Only the text after the final '/' is used as the key, so 'Effects/Sparks' becomes
        // 'Sparks'. An empty path, or one ending in '/', yields an empty key and the method
        // returns null.
        string[] subStrings = path.Split('/');
        string name = subStrings[subStrings.Length - 1];
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        if (mParticlePool.ContainsKey(name) == false)
        {
            InstanceList lst = new InstanceList(path);
            mParticlePool.Add(subStrings[subStrings.Length - 1], lst);
        }

        return mParticlePool[name].GetAvailableInstance(index);
    }

    //recommended usage for particleSystem.cs
    public ParticlePoolObject GetParticleObject(GameObject emitter)
    {
        // Keyed by the emitter's name, so two emitters with the same name share the pool built
        // from the first one.
        if (mParticlePool.ContainsKey(emitter.name) == false)
        {
            InstanceList lst = new InstanceList(emitter);
            mParticlePool.Add(emitter.name, lst);
        }
        return mParticlePool[emitter.name].GetAvailableObjectInstance();
    }

    public ParticlePoolObject GetParticleObject(string path)
    {
        string[] subStrings = path.Split('/');
        string name = subStrings[subStrings.Length - 1];
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        if (mParticlePool.ContainsKey(name) == false)
        {
            InstanceList lst = new InstanceList(path);
            mParticlePool.Add(subStrings[subStrings.Length - 1], lst);
        }

        return mParticlePool[subStrings[subStrings.Length - 1]].GetAvailableObjectInstance();
    }

    //non-constant version
    public GameObject GetParticle(GameObject emitter, int index = 0)
    {
        if (mParticlePool.ContainsKey(emitter.name) == false)
        {
            InstanceList lst = new InstanceList(emitter);
            mParticlePool.Add(emitter.name, lst);
        }

        return mParticlePool[emitter.name].GetAvailableInstance(index);
    }

    public void AddChild(GameObject child)
    {
        // The shared root is created on first use, and again after ClearPool has destroyed it.
        if (mRootObject == null)
        {
            mRootObject = new GameObject("particle_pool");
            mRootObject.transform.position = Vector3.zero;
            mRootObject.transform.rotation = new Quaternion(0, 0, 0, 0);
            mRootObject.transform.localScale = Vector3.one;
        }

        Util.SetParentAndReset(child, mRootObject);
    }

    public void Update()
    {
        //update handling timestamp objects
        foreach (KeyValuePair<string, InstanceList> instances in mParticlePool)
        {
            // Timed pool objects are destroyed only when something outside this class calls this
            // method.
            instances.Value.Update();
        }
    }

    public void ClearParticle(string path)
    {
        string[] subStrings = path.Split('/');
        // Destroys the copies in that list but keeps its dictionary entry, so later requests build
        // new copies from the same template.
        if (mParticlePool.ContainsKey(subStrings[subStrings.Length - 1]))
        { 
            //clear the pool
            mParticlePool[subStrings[subStrings.Length - 1]].ClearPool();
        }
    }
    
    public void ClearPool()
    {
        foreach (KeyValuePair<string, InstanceList> instances in mParticlePool)
        {
            instances.Value.ClearPool();
        }
        mParticlePool.Clear();

        // Set to null after Destroy so that AddChild creates a new root on the next request.
        GameObject.Destroy(mRootObject);
        mRootObject = null;
    }

    public void Pause(bool pause)
    { 
        //enumerate it from hashmap
        foreach (KeyValuePair<string, InstanceList> instances in mParticlePool)
        {
            // Forwards only to InstanceList.Pause, which handles the plain GameObject copies;
            // ParticlePoolObject copies are not paused by this call.
            instances.Value.Pause(pause);
        }
    }
}
