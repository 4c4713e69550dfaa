/*
 * Periodically checks for downloadable content updates and reloads game data afterwards, as a
 * state machine that Update advances each frame. In Idle a timer sets mIsCacheUpdating once the
 * configured interval passes; the check itself runs when a caller invokes CheckAndDownloadUpdates
 * or ForceUpdateCacheOnMenu. CheckAndDownloadUpdates first makes sure the equipped costume's
 * weapon models are cached; after that it asks CacheManager for the update size, and
 * HasCacheBeenUpdated downloads at once or asks the player. Downloading moves to Updating once
 * CacheManager is idle, ReloadData then reloads config and data, and RunCallback fires the stored
 * callback once and returns everything to Idle.
 */
using System.Collections.Generic;

using UnityEngine;

public class AssetValidator : Singleton<AssetValidator>
{
	public delegate void OnCacheUpdate(string sceneName);

	public enum eState
	{
		Idle,           // do nothing
		Checking,       // checking for files that need to update
		Downloading,    // downloading new files
		Updating,       // update files that are downloaded
	};

	private class Entry
	{
		public string fileKey;
		public BundleJob.AssetType assetType;
		public BundleManager.LoadAssetCallback callback;

		public Entry(string file, BundleManager.LoadAssetCallback callback, BundleJob.AssetType type)
		{
			fileKey = file;
			this.callback = callback;
			this.assetType = type;
		}
	}

	private bool mIsCacheUpdating;
	private OnCacheUpdate mCacheUpdateCallback;
	private string mCacheUpdateCallbackArg;
	/// <summary>
	/// Check interval in minutes, read as Value * 60 against the accumulated deltaTime.
	/// </summary>
	private HdSettingsFloat mCacheUpdateTime;

	private bool mIsActive;
	private float mCacheUpdateTimer = -1.0f;
	private float mUpdateCount;
	private float mTotalDownloadSizeMb;
	private eState mState;

	private bool mIsRefreshingCacheOnly;

	private Dictionary<string, Entry> mUpdateFileDictionary;

	public AssetValidator()
	{
		mIsActive = false;
		// The constructor replaces the field's initial -1, so the timer starts at zero.
		mCacheUpdateTimer = 0;
		mUpdateCount = 0;
		mUpdateFileDictionary = new Dictionary<string, Entry>();
		mState = eState.Idle;
	}

	/// <summary>
	/// Activates the validator as well as storing the interval, and Update does nothing until
	/// mIsActive is true.
	/// </summary>
	public void Start(HdSettingsFloat setting)
	{
		mIsActive = true;
		mCacheUpdateTime = setting;
		HdDebug.Assert(mCacheUpdateTime != null, " cache update time is null ");
	}

	public void SetActive(bool active)
	{
		mIsActive = active;
	}

	public void Update(float deltaTime)
	{
		if (mIsActive == false) return;

		switch (mState)
		{
			case eState.Idle:
				{
					// Accumulates time only while no check is pending. For example, with deltaTime
					// in seconds and a setting of 10, the flag is set after 600 seconds and stays
					// set until RunCallback clears it.
					if (!mIsCacheUpdating)
					{
						mCacheUpdateTimer += deltaTime;
						if (mCacheUpdateTimer >= mCacheUpdateTime.Value * 60f)
						{
							mIsCacheUpdating = true;
						}
					}
				}
				break;
			case eState.Checking:
				{
					//nothing to check here
				}
				break;
			case eState.Downloading:
				{
					// Waits until CacheManager is ready and has no download jobs left before
					// reloading data.
					if (CacheManager.Instance.State == CacheManager.eState.Ready && CacheManager.Instance.GetDownloadJobCount() == 0)
					{
						CheckForFilesTobeUpdated();
					}
				}
				break;
			case eState.Updating:
				{
					// Waits for the BundleManager loads that ReloadData queued to finish before
					// post-initialising data and completing the cycle.
					if (BundleManager.Instance.IsBusy() == false && mUpdateCount == 0)
					{
						OnDataReloaded();
						RunCallback();
					}
				}
				break;
		}
	}

	/// <summary>
	/// Keyed by file, and a second registration for the same file is ignored, so the first callback
	/// wins.
	/// </summary>
	public void AddForCaching(string file, BundleManager.LoadAssetCallback callback, BundleJob.AssetType type)
	{
		if (!mUpdateFileDictionary.ContainsKey(file))
		{
			mUpdateFileDictionary.Add(file, new Entry(file, callback, type));
		}
	}

	public void RemoveFromCaching(string file)
	{
		if (mUpdateFileDictionary.ContainsKey(file))
		{
			mUpdateFileDictionary.Remove(file);
		}
	}

	/// <summary>
	/// The callback and argument are stored so that retries from the popup or from finished
	/// downloads can re-enter with the same values. Missing weapon files take priority over the
	/// content-update check.
	/// </summary>
	public void CheckAndDownloadUpdates(OnCacheUpdate callback, string callbackArg)
	{
		mCacheUpdateCallback = callback;
		mCacheUpdateCallbackArg = callbackArg;
		mIsRefreshingCacheOnly = false;

		CostumeData equippedCostume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();

		bool isFileMissing = false;
		{
			// Check for weapon files
			string[] weapons = Main.Instance.PlayerInfo.weapons.EnumerateWeaponsInInventory(equippedCostume.CostumeType);

			foreach (string weapon in weapons)
			{
				string weaponModelPath = Main.Instance.Data.weapons[weapon].modelPath;
				string weaponModelKey = BundleManager.Instance.GetBundleKeyForAssetPath(weaponModelPath, ".fbx");

				// Each weapon's bundle key is built from its model path with ".fbx", the form the
				// local manifest uses.
				bool fileMissing = !CacheManager.Instance.IsFilePresentInLocalManifest(weaponModelKey);
				if (fileMissing)
				{
					isFileMissing = true;
					// A download starts only if one is not already running for that key and the
					// network is reachable, so repeated checks do not queue the same file twice.
					if (!CacheManager.Instance.IsDownloading(weaponModelKey) && InternetReachability.Instance.Reachable)
					{
						CacheManager.Instance.LoadFileAsync(weaponModelKey, OnDownloadCompleted, false, true);
					}
				}
			}
		}

		if (isFileMissing)
		{
			// Offline with files missing, the popup's OK button runs the whole check again.
			if (!InternetReachability.Instance.Reachable)
			{
				Main.Instance.ShowNetworkPopup(Singleton<HdLocalizationManager>.Instance.Localize("network_error"),
					Singleton<HdLocalizationManager>.Instance.Localize("popupNoInternetConnectionText"), OnOkButtonPressed);
			}

			// Stays in Checking, where Update does nothing; each finished weapon download calls
			// OnDownloadCompleted, which repeats this check until nothing is missing.
			mState = eState.Checking;
		}
		else if (mIsCacheUpdating && InternetReachability.Instance.Reachable && !PackageDataManager.Instance.IsDownloadingPackage)
		{
			// Downloads paused by an earlier RunCallback are resumed before the update size is
			// requested.
			HdDebug.Log(" ========== Checking Update ========== ");
			mState = eState.Checking;
			CacheManager.Instance.ResumeDownload();
			CacheManager.Instance.NeedToUpdateCacheAsync(HasCacheBeenUpdated);
		}
		else
		{
			RunCallback();
		}
	}

	public string GetDownloadStatusString()
	{
		return CacheManager.Instance.GetDownloadProgressString();
	}

	/// <summary>
	/// Starts the update check directly, without the weapon-file check; the refresh-only flag makes
	/// RunCallback hide the loading screen instead of pausing downloads.
	/// </summary>
	public void ForceUpdateCacheOnMenu()
	{
		mIsCacheUpdating = true;
		Main.Instance.ShowLoadingScreen(true);
		mState = eState.Checking;
		mIsRefreshingCacheOnly = true;
		CacheManager.Instance.NeedToUpdateCacheAsync(HasCacheBeenUpdated);
	}

	public eState State
	{
		get { return mState; }
	}

	private void OnOkButtonPressed()
	{
		Main.Instance.DestroyNetworkPopup();
		CheckAndDownloadUpdates(mCacheUpdateCallback, mCacheUpdateCallbackArg);
	}

	/// <summary>
	/// The path is ignored; any finished download just repeats the full check.
	/// </summary>
	private void OnDownloadCompleted(string path)
	{
		CheckAndDownloadUpdates(mCacheUpdateCallback, mCacheUpdateCallbackArg);
	}

	private bool CheckForMovieLink()
	{

		string texName = "ui_movielinkbutton_";
		BannerConfigData bannerConfigData = Main.Instance.Data.movieBanners["US"];
		string path = "BundleData/UI/MovieLinkButton/" + bannerConfigData.BannerTex;
		string movieLinkTexKey = BundleManager.Instance.GetBundleKeyForAssetPath(path, ".png");
		if (CacheManager.Instance.IsFilePresentInLocalManifest(movieLinkTexKey))
		{
			return false;
		}
		if (!CacheManager.Instance.IsDownloading(movieLinkTexKey) && InternetReachability.Instance.Reachable)
		{
			Debug.Log("Need to Download icon for movie link " + texName);
			CacheManager.Instance.LoadFileAsync(movieLinkTexKey, OnDownloadCompleted, false, true);
		}
		return true;

	}

	private bool CheckForSubTierDownloads()
	{
		bool p01IsDownloaded = PackageDataManager.Instance.IsPackageDownloaded("subtier1");
		bool p02IsDownloaded = PackageDataManager.Instance.IsPackageDownloaded("subtier2");
		if (!p01IsDownloaded)
		{
			List<string> files = PackageDataManager.Instance.PackageMapData.GetPackageFileList("subtier1");
			for (int i = 0; i < files.Count; i++)
			{
				string currentPackageFile = files[i];
				string bundlePath = string.Format("{0}{1}", BundleManager.Instance.GetBundlePath(currentPackageFile), HdBundleConfigData.BundleFileExtension);
				string subtierKey = string.Format("{0}/{1}", HdBundleConfigData.ServerBundleFolder, bundlePath);
				if (!CacheManager.Instance.IsFilePresentInLocalManifest(subtierKey) && !CacheManager.Instance.IsDownloading(subtierKey) && InternetReachability.Instance.Reachable)
				{
					CacheManager.Instance.LoadFileAsync(subtierKey, OnDownloadCompleted, false, true);
				}
			}
		}
		if (!p02IsDownloaded)
		{
			List<string> files = PackageDataManager.Instance.PackageMapData.GetPackageFileList("subtier2");
			for (int i = 0; i < files.Count; i++)
			{
				string currentPackageFile = files[i];
				string bundlePath = string.Format("{0}{1}", BundleManager.Instance.GetBundlePath(currentPackageFile), HdBundleConfigData.BundleFileExtension);
				string subtier2Key = string.Format("{0}/{1}", HdBundleConfigData.ServerBundleFolder, bundlePath);
				if (!CacheManager.Instance.IsFilePresentInLocalManifest(subtier2Key) && !CacheManager.Instance.IsDownloading(subtier2Key) && InternetReachability.Instance.Reachable)
				{
					CacheManager.Instance.LoadFileAsync(subtier2Key, OnDownloadCompleted, false, true);
				}
			}
		}
		return (!p01IsDownloaded || p02IsDownloaded == false);
	}

	/// <summary>
	/// when the cache update callback has been called to inform us of the available downloads, clear the local timer 
	/// </summary>
	/// <param name="downloadSize"></param>
	private void HasCacheBeenUpdated(int downloadSize)
	{
		mCacheUpdateTimer = 0;
		// downloadSize is in bytes: 3,145,728 gives 3.0 MB and downloads at once, while 10,485,760
		// gives 10.0 MB and shows the popup.
		if (downloadSize > 0)
		{
			//tell the shop/store that they need to update
			Main.Instance.Data.reloadRecommended = true;
			Main.Instance.ShopData.reloadRecommended = true;

			// get download size in MB
			mTotalDownloadSizeMb = ((float)downloadSize / (1024 * 1024));

			//autodownload if less than 5MB
			if (mTotalDownloadSizeMb < 5)
			{
				mState = eState.Downloading;
				CacheManager.Instance.ForceUpdateCache();
			}
			else
			{
				//show a popup asking whether or not they want to download
				string text = string.Format(Singleton<HdLocalizationManager>.Instance.Localize("download_data_required"), mTotalDownloadSizeMb);
				// The state stays Checking until the player presses the popup button, and that
				// button is the only one given.
				Main.Instance.ShowNetworkPopup(Singleton<HdLocalizationManager>.Instance.Localize("update_version_title"), text, OnDownloadPressed);
			}
		}
		else
		{
			RunCallback();
		}
	}

	/// <summary>
	/// Same outcome as the automatic path: the download starts and Update then waits for
	/// CacheManager to finish.
	/// </summary>
	private void OnDownloadPressed()
	{
		CacheManager.Instance.ForceUpdateCache();
		mState = eState.Downloading;
		Main.Instance.DestroyNetworkPopup();
	}

	/// <summary>
	/// Updating is set before the reloads are queued, so Update waits on BundleManager being busy
	/// from the next frame on.
	/// </summary>
	private void CheckForFilesTobeUpdated()
	{
		mState = eState.Updating;
		ReloadData();
	}

	//call back for updating files
	private void OnFileLoadCallback(UnityEngine.Object data, string filePath)
	{
		Entry entry = mUpdateFileDictionary[filePath];
		mUpdateFileDictionary.Remove(entry.fileKey);
		entry.callback(data, filePath);
		mUpdateCount--;

		//if all files have been updated run the callback
		if (mUpdateCount == 0 && Main.Instance.IsVersionUptoDate)
		{
			RunCallback();
		}
	}

	private void RunCallback()
	{
		if (mCacheUpdateCallback != null)
		{
			// The callback is one-shot: it is cleared after it runs, so a later completion does
			// not call it again.
			mCacheUpdateCallback(mCacheUpdateCallbackArg);
			mCacheUpdateCallbackArg = string.Empty;
			mCacheUpdateCallback = null;
		}

		// The menu refresh ends by hiding the loading screen; otherwise downloads are paused until
		// the next check resumes them.
		if (mIsRefreshingCacheOnly)
		{
			OnCacheRefreshDone();
		}
		else
		{
			CacheManager.Instance.PauseDownload();
		}

		// Resets the interval timer and pending flag so the next periodic check starts counting
		// from now.
		mCacheUpdateTimer = 0;
		mIsCacheUpdating = false;
		mState = eState.Idle;
		mIsRefreshingCacheOnly = false;
	}

	/// <summary>
	/// Runs only after the reloads from ReloadData have completed, so post-processing sees the new
	/// data.
	/// </summary>
	private void OnDataReloaded()
	{
		Main.Instance.Data.PostInit();
		Main.Instance.ShopData.PostLoad();

		Main.Instance.PlayerInfo.missions.Refresh();
	}

	private void OnCacheRefreshDone()
	{
		Main.Instance.OnCacheRefreshDone();

		Main.Instance.ShowLoadingScreen(false);
	}

	/// <summary>
	/// Reloads localisation, three config files, game and shop data, and profanity names; the
	/// BundleManager jobs queued here are what the Updating state waits on.
	/// </summary>
	private void ReloadData()
	{
		// Reload localized strings
		Singleton<HdLocalizationManager>.Instance.StartLoad(true);

		// Reload config data
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("Settings.xml"), Main.Instance.OnSettingsLoaded, BundleJob.AssetType.Config);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("SceneData.xml"), Singleton<HdSceneDataManager>.Instance.OnDataLoaded, BundleJob.AssetType.Config);
		BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigPath("PlatformSettings.xml"), Singleton<HdPlatform>.Instance.OnDataLoaded, BundleJob.AssetType.Config);

		Main.Instance.Data.TryReload();
		Main.Instance.ShopData.TryReload();

		Singleton<ProfanityChecker>.Instance.LoadProfaneNames();
	}
}
