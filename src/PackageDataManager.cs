using System.Collections.Generic;

/// <summary>
/// Content packages: named lists of bundles from the package map (a tier's package is named
/// "tier{N}"), whether each is in the local cache, the download of a whole tier package with its
/// progress (the mission map is told when a tier's pack is in), and the store items whose model
/// bundle is being downloaded.
/// </summary>
public class PackageDataManager : Singleton<PackageDataManager>
{
	private const float kBytesPerMb = 1024f * 1024f;

	private HdPackageMapData mPackageMapData = new HdPackageMapData();
	private string mDownloadingPackage;
	private int mDownloadingTier;
	private string[] mDownloadingKeys;
	private int mTotalSize;
	private int mDownloadedSize;
	private Dictionary<string, string> mStoreItemBundleKeys = new Dictionary<string, string>();

	public HdPackageMapData PackageMapData
	{
		get
		{
			return mPackageMapData;
		}
	}

	public bool IsDownloadingPackage
	{
		get
		{
			return mDownloadingPackage != null;
		}
	}

	public float DownloadedSizeMb
	{
		get
		{
			return mDownloadedSize / kBytesPerMb;
		}
	}

	public float TotalSizeMb
	{
		get
		{
			return mTotalSize / kBytesPerMb;
		}
	}

	public void Update(float deltaTime)
	{
		if (mDownloadingPackage == null)
		{
			return;
		}
		if (IsPackageDownloaded(mDownloadingPackage))
		{
			DebugLog.Print(DebugLog.Type.Cache, string.Format("Package {0} downloaded.", mDownloadingPackage));
			mDownloadingPackage = null;
			mDownloadingKeys = null;
			mDownloadedSize = mTotalSize;
			MissionsScreen map = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
			if (map != null)
			{
				map.OnPackageDownloadFinish(mDownloadingTier);
			}
			return;
		}
		mDownloadedSize = mTotalSize - Singleton<CacheManager>.Instance.GetDownloadSizeRemainingBytesForUrls(mDownloadingKeys);
	}

	public List<string> GetPackageFileList(string packageName)
	{
		return mPackageMapData.GetPackageFileList(packageName);
	}

	/// <summary>
	/// The package holding the scene's bundle, or null when the scene ships with the game.
	/// </summary>
	public string GetPackageForScene(string sceneName)
	{
		string bundleName = BundleManager.Instance.GetOwningBundle(sceneName.ToLower() + ".unity");
		if (string.IsNullOrEmpty(bundleName))
		{
			return null;
		}
		return mPackageMapData.GetPackageNameForFile(bundleName);
	}

	public bool IsPackageDownloadedForScene(string sceneName)
	{
		string packageName = GetPackageForScene(sceneName);
		return packageName == null || IsPackageDownloaded(packageName);
	}

	public bool IsPackageDownloaded(int tier)
	{
		return IsPackageDownloaded(GetTierPackageName(tier));
	}

	/// <summary>
	/// True when every bundle of the package is in the local cache; a package the map does not
	/// hold has nothing to download.
	/// </summary>
	public bool IsPackageDownloaded(string packageName)
	{
		List<string> files = mPackageMapData.GetPackageFileList(packageName);
		if (files == null)
		{
			return true;
		}
		foreach (string file in files)
		{
			if (!Singleton<CacheManager>.Instance.IsFilePresentInLocalManifest(GetBundleKey(file)))
			{
				return false;
			}
		}
		return true;
	}

	public bool IsDownloading(int tier)
	{
		return mDownloadingPackage != null && mDownloadingPackage == GetTierPackageName(tier);
	}

	/// <summary>
	/// Queues every missing bundle of the tier's package; the download counts as running until
	/// all of them are in the local cache.
	/// </summary>
	public void DownloadPackage(int tier)
	{
		string packageName = GetTierPackageName(tier);
		List<string> files = mPackageMapData.GetPackageFileList(packageName);
		if (files == null)
		{
			return;
		}
		List<string> keys = new List<string>();
		foreach (string file in files)
		{
			string key = GetBundleKey(file);
			if (!Singleton<CacheManager>.Instance.IsFilePresentInLocalManifest(key))
			{
				keys.Add(key);
			}
		}
		mDownloadingPackage = packageName;
		mDownloadingTier = tier;
		mDownloadingKeys = keys.ToArray();
		mTotalSize = Singleton<CacheManager>.Instance.GetFilesSizeFromServer(mDownloadingKeys);
		mDownloadedSize = 0;
		foreach (string key in keys)
		{
			if (!Singleton<CacheManager>.Instance.IsDownloading(key))
			{
				Singleton<CacheManager>.Instance.LoadFileAsync(key, null, false, true);
			}
		}
		Singleton<CacheManager>.Instance.UpdateDownloadJobCount();
	}

	public bool IsDownloadingItem(string itemId)
	{
		return mStoreItemBundleKeys.ContainsKey(itemId);
	}

	public void AddToStoreDownloadingItem(string itemId, string bundleKey)
	{
		mStoreItemBundleKeys[itemId] = bundleKey;
	}

	public string GetStoreItemBundleKey(string itemId)
	{
		string bundleKey;
		mStoreItemBundleKeys.TryGetValue(itemId, out bundleKey);
		return bundleKey;
	}

	/// <summary>
	/// Takes off the item whose bundle has just been downloaded to path and returns its id, or
	/// null when no listed item owns that download.
	/// </summary>
	public string RemoveStoreItemFromDownloadingList(string path)
	{
		foreach (KeyValuePair<string, string> pair in mStoreItemBundleKeys)
		{
			if (pair.Value == path || Singleton<CacheManager>.Instance.GetDownloadedFilePath(pair.Value) == path)
			{
				mStoreItemBundleKeys.Remove(pair.Key);
				return pair.Key;
			}
		}
		return null;
	}

	private static string GetTierPackageName(int tier)
	{
		return string.Format("tier{0}", tier);
	}

	private static string GetBundleKey(string bundleName)
	{
		return string.Format("{0}/{1}{2}", HdBundleConfigData.ServerBundleFolder, BundleManager.Instance.GetBundlePath(bundleName), HdBundleConfigData.BundleFileExtension);
	}
}
