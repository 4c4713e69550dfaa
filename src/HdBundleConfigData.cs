using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

public class HdBundleConfigData
{
    public static string BundleSaveDirectory
    {
        // This is the same location as LocalBundleFolder, but built with Path.Combine instead of a
        // "/" format.
        get { return Path.Combine(Application.streamingAssetsPath, "Cache/Bundles"); }
    }

    public static string DataBundlePrefabPath
    {
        get { return "Assets/Content/DataBundlePrefab.prefab"; }
    }

    public static string ServerBundleFolder
    {
        // Together with BundleFileExtension, this forms the "bundles/<path>.zip" keys checked
        // against the local manifest.
        get { return "bundles"; }
    }

    public static string BundleFileExtension
    {
        get { return ".zip"; }
    }

    /// <summary>
    /// Gets the local cache folder.
    /// </summary>
    /// <value>
    /// The local cache folder.
    /// </value>
    public static string LocalCacheFolder
    {
        get { return string.Format("{0}/Cache", Application.streamingAssetsPath); }
    }


    /// <summary>
    /// Gets the local bundle folder.
    /// </summary>
    /// <value>
    /// The local bundle folder.
    /// </value>
    public static string LocalBundleFolder
    {
        // No trailing separator, so callers add one before appending file names.
        get { return string.Format("{0}/{1}", Application.streamingAssetsPath, BundleFolder); }
    }

    /// <summary>
    /// Gets the bundle folder.
    /// </summary>
    /// <value>
    /// The bundle folder.
    /// </value>
    public static string BundleFolder
    {
        get { return "Cache/Bundles"; }
    }

    /// <summary>
    /// Gets the custom asset file extension.
    /// </summary>
    /// <value>
    /// The custom asset file extension.
    /// </value>
    public static string CustomAssetFileExtension
    {
        get { return ".asset"; }
    }

    public static string VersionKey
    {
        get { return "UnityVersion"; }
    }
    
    public static bool UncompressedLocalAssetBundles
    {
        get { return true; }
    }

    public static TimeSpan ServerPollInterval
    {
        // 30 minutes.
        get { return new TimeSpan(0, 30, 0); }
    }
}
