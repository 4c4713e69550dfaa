using System;

using UnityEngine;

/// <summary>
/// Similar to UnityEngine Resources, but providing calls that track memory usage
/// before and after the operation
/// </summary>
public static class HdResources
{
    
    /// <summary>
    /// A zero difference is skipped. A negative one is logged as negative MB.
    /// </summary>
    private static void LogMemoryCost(int costInBytes, string resourcePath)
    {
        if (costInBytes == 0)
        {
            return;
        }
        
        const int mToBytes = 1024 * 1024;
        // E.g. 3145728 bytes logs as 3 MB.
        float loaded = (float)costInBytes / (float)mToBytes;
        DebugLog.Print(string.Format("Loaded resource:{0} MB:{1}.", resourcePath, loaded));
    }

    // Load something, totally generic
    public static UnityEngine.Object Load(string path, Type type = null)
    {
        int usedBefore = HdNativeUtils.CurrentUsedMemory();
        // A null type uses the untyped overload.
        UnityEngine.Object loaded = (type != null) ? UnityEngine.Resources.Load(path, type) : UnityEngine.Resources.Load(path);
        if (loaded == null)
        {
            Debug.LogError(string.Format("Loading resource [{0}] failed", path));
        }
        LogMemoryCost(HdNativeUtils.CurrentUsedMemory() - usedBefore, path);
        return loaded;
    }

    // Loads all resources of a type, totally generic
    public static UnityEngine.Object[] LoadAll(string path)
    {
        int usedBefore = HdNativeUtils.CurrentUsedMemory();
        UnityEngine.Object[] loadedResources = UnityEngine.Resources.LoadAll(path);
        LogMemoryCost(HdNativeUtils.CurrentUsedMemory() - usedBefore, path);
        return loadedResources;
    }

    // Instantiate class with type <T> as a prefab.
    public static T Instantiate<T>(string path) where T : UnityEngine.Object
    {
        // A failed Load logs an error and returns null, which Instantiate rejects.
        return UnityEngine.Object.Instantiate(Load(path, typeof(T))) as T;
    }

    // Instantiates the new gameobject, and returns its component of type <T>
    public static T InstantiateAndGetComponent<T>(string path) where T : UnityEngine.Component
    {
        return (Instantiate<GameObject>(path) as GameObject).GetComponent<T>();
    }
    
    /// <summary>
    /// A resource that is not a GameObject gives null here, and GetComponent then throws.
    /// </summary>
    public static T LoadAndGetComponent<T>(string path) where T : UnityEngine.Component
    {
        return (Load(path) as GameObject).GetComponent<T>();
    }
    
    
    
}
