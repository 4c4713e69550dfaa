/*
 * Loads asset bundles and the assets inside them, and tracks each loaded bundle by name as a
 * BundleData. LoadBundle either re-references a bundle that is already loaded or starts
 * LoadBundleCo. That coroutine has CacheManager fetch the zip, waits until it is in the local
 * manifest, opens it, registers it in mAssetBundleDataByBundleName and adds a reference for the
 * caller's BundleHandle. LoadAsset, LoadAllObjectsInBundle and LoadAssetFromBundle all need the
 * bundle to be registered already. UnLoadBundles and RemoveUnusedBundles unload bundles and drop
 * them from the map.
 */
using System;
using System.Linq;

using System.IO;

using System.Collections.Generic;

using UnityEngine;

public class AssetLoader : MonoBehaviour
{
	private static AssetLoader sInstance = null;
	private static GameObject sContainerObject = null;

	private Dictionary<string, BundleData> mAssetBundleDataByBundleName = new Dictionary<string, BundleData>();
	/// <summary>
	/// Holds the bundle keys of loads that are in progress, so a second LoadBundleCo for the same
	/// key waits for the first instead of loading the file again.
	/// </summary>
	private List<string> mBundleKeysBeingLoaded = new List<string>();

	/// <summary>
	/// Keys keep the leading dot because Path.GetExtension returns it. The dictionary uses the
	/// default ordinal comparer, so ".PNG" does not match ".png" and that asset falls back to
	/// UnityEngine.Object.
	/// </summary>
	private static readonly Dictionary<string, Type> sExtentionToTypeDictionary = new Dictionary<string, Type>
		{
			{ ".mat", typeof(Material) },
			{ ".tif", typeof(Texture2D) },
			{ ".tga", typeof(Texture2D) },
			{ ".png", typeof(Texture2D) },
			{ ".exr", typeof(Texture2D) },
			{ ".fbx", typeof(GameObject) },
			{ ".prefab", typeof(GameObject) },
		};

	public static AssetLoader Instance
	{
		get
		{
			// Creates the singleton lazily on first access, on a GameObject kept across scene
			// loads; the container is reused if the component alone has gone.
			if (sInstance == null)
			{
				if (sContainerObject == null)
				{
					sContainerObject = new GameObject("AssetLoader");
					DontDestroyOnLoad(sContainerObject);
				}
				sInstance = sContainerObject.AddComponent<AssetLoader>();
			}
			return sInstance;
		}
	}

	void OnDestroy()
	{
		// Only the registered instance clears the statics, so destroying a stray extra AssetLoader
		// does not orphan the live one.
		if (sInstance == this)
		{
			sInstance = null;
			sContainerObject = null;
		}
	}

	public UnityEngine.Object[] LoadAllObjectsInBundle(string bundleName, BundleHandle bundleHandle)
	{
		// Returns null rather than asserting when the bundle has not been loaded; the BundleData
		// load also adds a reference for bundleHandle when the handle is not null.
		BundleData bundleData = GetBundleData(bundleName);
		if (bundleData == null)
		{
			return null;
		}
		return bundleData.LoadAll(bundleHandle);
	}

	/// <summary>
	/// Synchronous load; the bundle must already have been loaded through LoadBundle, and the
	/// requested type comes from the path's extension.
	/// </summary>
	public UnityEngine.Object LoadAsset(string assetPath, string bundleName, BundleHandle bundleHandle)
	{
		HdDebug.Assert(bundleName != null, string.Format("Bundle name is null for asset '{0}'.", assetPath));

		BundleData bundleData = GetBundleData(bundleName);
		HdDebug.Assert(bundleData != null, string.Format("Cannot find bundle '{0}' in loaded bundles.", bundleName));

		Type assetType = GetAssetType(assetPath);
		UnityEngine.Object loadedObject = bundleData.Load(assetPath, assetType, bundleHandle);

		return loadedObject;
	}

	public void LoadBundle(string bundleName, string bundlePath, System.Action onComplete, BundleHandle bundleHandle, bool bundleCompressed)
	{
		HdDebug.Assert(bundlePath.EndsWith(".zip"));

		BundleData data = null;
		// A bundle that is already loaded completes synchronously, with onComplete called before
		// LoadBundle returns; the handle's AddRef ignores a bundle it already holds.
		if (mAssetBundleDataByBundleName.TryGetValue(bundleName, out data))
		{
			bundleHandle.AddRef(data);
			onComplete();
			return;
		}

		// For example, bundlePath "ui.zip" gives the key "{ServerBundleFolder}/ui.zip", which is
		// the name CacheManager knows the file by.
		string bundleKey = string.Format("{0}/{1}", HdBundleConfigData.ServerBundleFolder, bundlePath);

		StartCoroutine(LoadBundleCo(bundleName, bundleKey, onComplete, bundleHandle, bundleCompressed));
	}

	public void LoadAssetFromBundle(string assetPath, string bundleName, System.Action<UnityEngine.Object> onComplete, BundleHandle bundleHandle)
	{
		BundleData bundleData;
		if (!mAssetBundleDataByBundleName.TryGetValue(bundleName, out bundleData))
		{
			HdDebug.Assert(false, string.Format("Bundle '{0}' does not exist or not downloaded", bundleName));
			onComplete(null);
			return;
		}

		StartCoroutine(InternalLoadAssetAsync(assetPath, bundleData, onComplete, bundleHandle));
	}

	public void UnLoadBundles(bool force = false)
	{
		string bundleName;
		// Iterates over a copy of the keys because entries are removed inside the loop. Every
		// bundle is dropped whatever its reference count; force also unloads the objects that were
		// already loaded from it.
		foreach (var item in new List<string>(mAssetBundleDataByBundleName.Keys))
		{
			bundleName = item;

			if (force == true)
			{
				mAssetBundleDataByBundleName[bundleName].ReleaseAllAssets();
			}
			else
			{
				mAssetBundleDataByBundleName[bundleName].ReleaseUnusedAssets();
			}

			mAssetBundleDataByBundleName.Remove(bundleName);
		}
	}

	public void RemoveUnusedBundles()
	{
		// Materialised with ToList before any removal so the dictionary is not changed while it is
		// queried; only bundles that no handle references are released.
		List<string> bundlesToRemove = (
			from x in mAssetBundleDataByBundleName
			where (x.Value.RefCount == 0)
			select x.Key
		).ToList();

		string bundleName;
		foreach (var item in bundlesToRemove)
		{
			bundleName = item;
			mAssetBundleDataByBundleName[bundleName].ReleaseUnusedAssets();
			mAssetBundleDataByBundleName.Remove(bundleName);
		}
	}

	private BundleData GetBundleData(string bundleName)
	{
		HdDebug.Assert(!string.IsNullOrEmpty(bundleName), string.Format("Bundle name is empty or null."));

		BundleData bundleData;
		if (mAssetBundleDataByBundleName.TryGetValue(bundleName, out bundleData))
		{
			return bundleData;
		}
		return null;
	}

	private Type GetAssetType(string assetPath)
	{
		Type type;
		// "Props/Chair.fbx" gives ".fbx" and so GameObject; "notes.txt" has no entry and gives
		// UnityEngine.Object.
		string ext = Path.GetExtension(assetPath);
		if (!sExtentionToTypeDictionary.TryGetValue(ext, out type))
		{
			return typeof(UnityEngine.Object);
		}
		return type;
	}

	private System.Collections.IEnumerator LoadBundleCo(string bundleName, string bundleKey, System.Action onComplete, BundleHandle bundleHandle, bool compressed)
	{
		HdDebug.Assert(!string.IsNullOrEmpty(bundleName));
		// Polls once per frame while another coroutine loads the same key.
		while (mBundleKeysBeingLoaded.Contains(bundleKey))
		{
			yield return null;
		}

		// Another load may have finished while waiting; that path adds a reference for this handle
		// and calls onComplete.
		if (mAssetBundleDataByBundleName.ContainsKey(bundleName))
		{
			bundleHandle.AddRef(mAssetBundleDataByBundleName[bundleName]);
			onComplete();
			yield break;
		}
		// Marks the key as in progress before the first yield of the download, so coroutines
		// started later wait above.
		mBundleKeysBeingLoaded.Add(bundleKey);

		CacheManager.Instance.LoadFileAsync(bundleKey, null, false, false);
		// LoadFileAsync is given no callback, so completion is found by polling the local manifest
		// each frame.
		while (!CacheManager.Instance.IsFilePresentInLocalManifest(bundleKey))
		{
			yield return null;
		}

		string bundlePath = CacheManager.Instance.GetDownloadedFilePath(bundleKey);
		HdDebug.Assert(!string.IsNullOrEmpty(bundlePath));

		UnityEngine.AssetBundle bundle = null;

		string url;
		if (compressed)
		{
			url = string.Format("file://{0}", bundlePath);
			DebugLog.Print(string.Format("Loading compressed bundle {0}", url));

			WWW wwwBundle = new WWW(url);
			yield return wwwBundle;

			bundle = wwwBundle.assetBundle;
			wwwBundle.Dispose();
		}
		else
		{
			url = bundlePath;
			DebugLog.Print(string.Format("Loading uncompressed bundle {0}", url));
			bundle = UnityEngine.AssetBundle.CreateFromFile(url);
			HdDebug.Assert(bundle, string.Format("Failed to load bundle from url {0}", url));
		}

		HdDebug.Assert(bundle, string.Format("Failed to load bundle from: {0}", bundlePath));

		// The handle's reference is added before the bundle is registered and before onComplete,
		// so RemoveUnusedBundles never sees it here with a count of zero.
		BundleData bundleData = new BundleData(bundle, bundleName);
		bundleHandle.AddRef(bundleData);

		mAssetBundleDataByBundleName.Add(bundleName, bundleData);

		// Clearing the key releases any coroutine waiting on it; that coroutine then finds the
		// bundle in the dictionary and only adds its own reference.
		mBundleKeysBeingLoaded.Remove(bundleKey);

		DebugLog.Print(string.Format("Loaded bundle {0}", bundlePath));
		onComplete();
	}

	private System.Collections.IEnumerator InternalLoadAssetAsync(string assetPath, BundleData bundleData, System.Action<UnityEngine.Object> onComplete, BundleHandle bundleHandle)
	{
		UnityEngine.Object loadedObject = null;

		Type assetType = GetAssetType(assetPath);

		HdDebug.Assert(bundleData != null, string.Format("BundleData is null."));

		// LoadAsync adds the handle's reference; yielding the request resumes this coroutine once
		// Unity has finished the load.
		AssetBundleRequest request = bundleData.LoadAsync(assetPath, assetType, bundleHandle);

		yield return request;

		loadedObject = request.asset;
		HdDebug.Assert(loadedObject != null, string.Format("Cannot load {0} from bundle {1}.", assetPath, bundleData.Name));

		DebugLog.Print(string.Format("Loaded asset {0} from {1}.", assetPath, bundleData.Name));

		onComplete(loadedObject);
	}

	public void DebugPrint()
	{
		List<BundleData> bundleList = new List<BundleData>(mAssetBundleDataByBundleName.Values);
		// Sorted by name ignoring case, and numbered from 1 in the log.
		bundleList.Sort((BundleData p1, BundleData p2) => string.Compare(p1.Name, p2.Name, true));

		int count = 0;
		foreach (BundleData bundle in bundleList)
		{
			bundle.DebugPrint(++count);
		}
	}
}
