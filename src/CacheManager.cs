/*
 * Keeps a local folder of game data files in step with a server manifest, copying bundled files
 * from streaming assets and downloading missing or changed ones. Initialize reads the bundled
 * hashes and folder mapping, loads the local manifest, then runs an update check. Online, the
 * check fetches the manifest version file and then either loads the cached server manifest or
 * downloads a new one. The manifest callbacks move State forward, and the check then starts
 * SyncCacheCo, which copies bundled files, drops entries the server no longer lists and queues
 * downloads for stale files. File loads requested before State is Ready are queued and replayed
 * when SetState reaches Ready; cached files are stored with "_v{version}" inserted before the
 * extension.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using JsonFx.Json;
using System.IO;

/// <summary>
/// Update only forwards to the download manager, and this class calls that manager's Update nowhere
/// else, so download progress and callbacks depend on this method being called.
/// </summary>
public class CacheManager : Singleton<CacheManager>
{
	/// <summary>
	/// GetManifestVersion and GetServerManifest are the states NeedToUpdateCacheCo waits through.
	/// NeedToUpdateCacheFromServer follows a freshly parsed server manifest. SyncingCache blocks a
	/// second sync. Ready releases queued file requests through SetState.
	/// </summary>
	public enum eState
	{
		GetManifestVersion,
		GetServerManifest,
		NeedToUpdateCacheFromServer,
		SyncingCache,
		Ready,

		Count,
	}
	
	/// <summary>
	/// Keyed by full download URL, so repeated requests for one file share a single download and
	/// add extra completion handlers to it. Entries are removed on a successful download or an
	/// ignorable failure.
	/// </summary>
	private Dictionary<string, FileDownloadCallback> mFileDownloadCallbacksByUrl;
	/// <summary>
	/// Filled by LoadFileAsync while State is not Ready, and emptied by SetState(Ready) once the
	/// manifest fetch has not failed.
	/// </summary>
	private List<AssetRequest> mAssetRequestList;
	/// <summary>
	/// Null until the server manifest is read from the cache or parsed from a download. Online code
	/// paths reached in the Ready state dereference it without a null check.
	/// </summary>
	private CacheManifest mServerManifest;
	private CacheManifest mLocalManifest;
	private FileDownloadManager mFileDownloadManager;
	public eState State { get; private set; }
	/// <summary>
	/// Post-incremented for each normal request, so the first request gets int.MinValue, the next
	/// gets int.MinValue + 1, and so on. High-priority loads pass int.MinValue itself.
	/// </summary>
	private int mCurrentFilePriority = int.MinValue;
	/// <summary>
	/// Running total of bytes from successful version-file, manifest and file downloads.
	/// </summary>
	private int mDownloadedDataSize;
	
	public DateTime LastFileDownloadTime { get; private set; }
	/// <summary>
	/// Non-empty while a copy pass has work. IsCopyingCacheFiles polls it, and
	/// UpdateLocalCacheCopyJobsCo clears it when it finishes.
	/// </summary>
	private List<CopyJob> mCopyJobList;

	/// <summary>
	/// Numerator of CopyProgress; it is incremented once per file actually copied or unzipped.
	/// </summary>
	private int mCopiedCount;
	
	/// <summary>
	/// Checked before the decrement, so a bad version file restarts Initialize for the values 5
	/// down to 1, giving five retries; at 0 the manager gives up and goes Ready. A good parse
	/// resets it to 5.
	/// </summary>
	private int mReadManifestVersionRetriesRemaining = 5;
	
	/// <summary>
	/// Folder name read from s3mapping.json; it is passed to GetDownloadUrl for every manifest and
	/// file URL.
	/// </summary>
	private string mS3FolderName;
	/// <summary>
	/// SHA1 digest per lower-case file key of the bundled files, read from hashes.json. Lookups
	/// index it directly, so every bundled file key must be present.
	/// </summary>
	private Dictionary<string, string> mSHA1ByFileKey;
	/// <summary>
	/// Filled as an out parameter when IsLocallyCachedServerManifestUpToDate reads the cached
	/// version file. It is compared with the build version to decide whether bundled files need
	/// copying again.
	/// </summary>
	private int mLocalManifestBundleVersion;
	
	/// <summary>
	/// When true it forces OfflineMode, and it stops SetState(Ready) from replaying queued
	/// requests. NeedToUpdateCacheCo clears it before each online check.
	/// </summary>
	private bool mManifestVersionOrServerManifestReceiveFailed;
	
	/// <summary>
	/// Passed to HdConfigData.GetDownloadUrl wherever a download base URL is built.
	/// </summary>
	public bool UseChinaCDN
	{
		get;
		private set;
	}
	
	public CacheManager()
	{
		// Only the download manager and the request collections are created here; the manifests,
		// hashes and folder mapping stay unset until Initialize runs.
		mFileDownloadManager = new FileDownloadManager();

		mAssetRequestList = new List<AssetRequest>();
		mFileDownloadCallbacksByUrl = new Dictionary<string, FileDownloadCallback>();
			
		AddLogMessage(string.Format("Local version path {0}", LocalCachePath));
	}

	/// <summary>
	/// The order matters: hashes and the folder mapping must be loaded before any URL or copy job
	/// is built, and the cache directory must exist before the local manifest is loaded or saved.
	/// </summary>
	public void Initialize(bool useChinaCDN)
	{	
		UseChinaCDN = useChinaCDN;
		mSHA1ByFileKey = HdUtils.DeserializeJsonFile<Dictionary<string, string>>(Path.Combine(Application.streamingAssetsPath, "hashes.json"));
		mS3FolderName = ReadS3FolderMappingFile();
		
		Directory.CreateDirectory(LocalCachePath);
		mLocalManifest = CacheManifest.LoadManifestFromFile(LocalManifestFilePath);
		
		// The reported download size is ignored here. OfflineMode is read only when the callback
		// runs, so a failed manifest fetch leads to an offline sync.
		NeedToUpdateCacheAsync(downloadSize =>
		{
			// Stops every coroutine running on Main, including an earlier sync or copy pass,
			// before a fresh sync starts.
			Main.Instance.StopAllCoroutines();
			Main.Instance.StartCoroutine(SyncCacheCo(OfflineMode));
		});
	}

	public void NeedToUpdateCacheAsync(Action<int> onUpdateNeededCheckCompleted)
	{
		// With server loading off or no connection, the failure flag is set so OfflineMode stays
		// true, and 0 is reported at once without changing State.
		if (!HdConfigData.LoadDataFromServer || !Singleton<InternetReachability>.Instance.Reachable)
		{
			mManifestVersionOrServerManifestReceiveFailed = true;
			onUpdateNeededCheckCompleted(0);
		}
		else
		{
			Main.Instance.StartCoroutine(NeedToUpdateCacheCo(onUpdateNeededCheckCompleted));
		}
	}

	/// <summary>
	/// Starts a sync without stopping other coroutines. SyncCacheCo itself discards the attempt if
	/// State is already SyncingCache.
	/// </summary>
	public void ForceUpdateCache()
	{
		Main.Instance.StartCoroutine(SyncCacheCo(OfflineMode));
	}

	public void Update(float deltaTime)
	{
		mFileDownloadManager.Update();
	}

	public void PauseDownload()
	{
		mFileDownloadManager.PauseDownload();
	}

	public void ResumeDownload()
	{
		mFileDownloadManager.ResumeDownload();
	}

	/// <summary>
	/// Returns true only online and in the Ready state. It rebuilds the same
	/// base/files/versioned-name URL that LoadFromServerAsync registers, so RequestExists matches
	/// on the exact string.
	/// </summary>
	public bool IsDownloading(string fileKey)
	{
		if (!OfflineMode && (State == eState.Ready))
		{
			FileInfoInManifest serverManifestEntry = mServerManifest.GetFileInfo(fileKey);
			HdDebug.Assert(serverManifestEntry != null, string.Format("Could not find filekey {0} in the server manifest", fileKey));
			string versionedFilePath = GetVersionedFilePath(serverManifestEntry.GetFileKey(), serverManifestEntry.GetVersion());
			string url = HdUtils.Reduce(
                Path.Combine,
				HdConfigData.GetDownloadUrl(mS3FolderName, UseChinaCDN),
				"files",
				versionedFilePath);
			return mFileDownloadManager.RequestExists(url);
		}
		
		return false;
	}
		
	/// <summary>
	/// Has three outcomes once Ready: the cached path is returned, a server download is queued, or,
	/// offline with no cached copy, a non-ignorable request shows a popup. Requests made before
	/// Ready are queued with a lower-case key and are later replayed with canIgnore false and
	/// normal priority, whatever was passed here.
	/// </summary>
	public void LoadFileAsync(string fileKey, Action<string> onComplete, bool canIgnore, bool isHighPriority)
	{
		bool offline = OfflineMode;
		// If we want to download a file while the cache manager is still updating then
		// queue the request until after things have stabilized.
		if (State != eState.Ready)
		{
			AssetRequest request = new AssetRequest();
			request.mFileKey = fileKey.ToLower();
			request.mCallback = onComplete;
			mAssetRequestList.Add(request);
			return;
        }

		// Online, a cached file also has to match the server hash; offline, having a local entry
		// and the file on disk is enough.
		if (IsFileInLocalCache(fileKey, !offline))
		{
			HdDebug.Log("File already present in local manifest " + fileKey);
			if (onComplete != null)
			{
				onComplete(GetDownloadedFilePath(fileKey));
			}
		}
		else if (!offline)
		{
			HdDebug.Log("Asking to load from server " + fileKey);
			FileInfoInManifest serverManifestEntry = mServerManifest.GetFileInfo(fileKey);
			HdDebug.Assert(serverManifestEntry != null, string.Format("Could not find filekey {0} in the server manifest", fileKey));
			
			// High-priority loads all share int.MinValue; other loads take the next value of the
			// rising counter.
			if(isHighPriority == true)
				LoadFromServerAsync(serverManifestEntry, int.MinValue, onComplete, canIgnore);
			else
				LoadFromServerAsync(serverManifestEntry, mCurrentFilePriority++, onComplete, canIgnore);
		}
		else
		{
			// An ignorable request that can be neither served nor downloaded ends here without
			// calling onComplete.
			if (!canIgnore)
			{
				{
					AddLogMessage(string.Format("File corresponding to requested filekey: {0} not in cache, nor could it be loaded from the server.", fileKey));
					HdDebug.Assert(false, "This should never happen, this assert is to help find out during development if we are trying to download a file that is outside already downloaded packages.");	
					Main.Instance.ShowNetworkPopup(HdLocalizationManager.Instance.Localize("network_error"), HdLocalizationManager.Instance.Localize("popupNoInternetConnectionText"), null);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns 0 until a server manifest with a header has been loaded.
	/// </summary>
	public int GetServerManifestVersion()
	{
		if (mServerManifest == null)		
		{
			return 0;
		}
		
		CacheManifestHeader headerInfo = mServerManifest.HeaderInfo;
		if (headerInfo == null)
		{
			return 0;
		}
		
		return headerInfo.Version;
	}

  	/// <summary>
  	/// Uses the version from the local manifest, not the server one, so it points at the file
  	/// actually cached. It returns null for an unknown key and does not check that the file exists.
  	/// </summary>
  	public string GetDownloadedFilePath(string fileKey)
	{
		// look for the file info in the cache manifest
		FileInfoInManifest fileInfo = mLocalManifest.GetFileInfo(fileKey);
		if (fileInfo == null)
		{
			return null;
		}
		string versionedFilePath = GetVersionedFilePath(fileInfo.GetFileKey(), fileInfo.GetVersion());
        return Path.Combine(LocalCachePath, versionedFilePath);
	}

	public bool IsFileUptoDate(string fileKey)
	{
		return IsFileInLocalCache(fileKey, !OfflineMode);
	}

	/// <summary>
	/// Returns false before Ready, even when the local manifest already has the entry.
	/// </summary>
	public bool IsFilePresentInLocalManifest(string fileKey)
	{
		if (State != eState.Ready)
		{
			return false;
		}

		return (mLocalManifest.GetFileInfo(fileKey) != null);
	}
	
	/// <summary>
	/// Returns 0 when there is no manifest, before Ready, or for an unknown key.
	/// </summary>
	public int GetFileSizeFromServer(string fileKey)
	{
		if (mServerManifest == null)
		{
			return 0;
		}
		
		if (State != eState.Ready)
		{
			return 0;
		}
		
		FileInfoInManifest fileInfo = mServerManifest.GetFileInfo(fileKey);
		if (fileInfo == null)
		{
			return 0;
		}
		return fileInfo.GetSize();
	}

	/// <summary>
	/// Keys missing from the server manifest add nothing to the total.
	/// </summary>
	public int GetFilesSizeFromServer(string[] fileKeys)
	{
		if (mServerManifest == null)
		{
			return 0;
		}
		
		if (State != eState.Ready)
		{
			return 0;
		}
		
		int size = 0;
		foreach (string key in fileKeys)
		{
			FileInfoInManifest fileInfo = mServerManifest.GetFileInfo(key);
			if (fileInfo != null)
			{
				size += fileInfo.GetSize();
			}
		}
		return size;
	}

    /// <summary>
    /// Builds the path by string concatenation, which relies on LocalCachePath ending with '/'.
    /// FileMode.Create truncates any existing file, and the full destination path is returned.
    /// </summary>
    string SaveFileToCache(string fileKey, byte[] data)
    {
        // Create path to copy file to local cache
        string destPath = LocalCachePath + fileKey;
        string destFolderPath = Path.GetDirectoryName(destPath);

        // Make sure destination folder exists, if not create it
        Directory.CreateDirectory(destFolderPath);

        using (FileStream fileToCopyTo = File.Open(destPath, FileMode.Create, FileAccess.Write))
        {
			fileToCopyTo.Write(data, 0, data.Length);
        }
		
        return destPath;
    }
	
	/// <summary>
	/// A missing payload marks the fetch as failed and goes Ready. Because the flag is set, the
	/// queued requests are not replayed.
	/// </summary>
	public void OnServerManifestVersionReceived(string url, byte[] data, int dataSize)
	{
		if (data == null)
		{
			HdDebug.Warning("CacheManager Error: Failed to Recieve Server Manifest Version file: " + url);

			mManifestVersionOrServerManifestReceiveFailed = true;

			mFileDownloadManager.RemoveRequest(url);
			SetState(eState.Ready);
			
			return;
		}

		mDownloadedDataSize += dataSize;
		
		int rServerManifestVersion, rServerManifestBundleVerison;
		float rServerManifestTime;
		// Initialize reloads the hashes, mapping and local manifest, and it starts a new check
		// coroutine for the retry.
		if (!ReadManifestVersionData(data, dataSize, out rServerManifestVersion, out rServerManifestTime, out rServerManifestBundleVerison))
		{
			mManifestVersionOrServerManifestReceiveFailed = true;

			mFileDownloadManager.RemoveRequest(url);
			if (mReadManifestVersionRetriesRemaining-- > 0)
			{
				Initialize(UseChinaCDN);
			}
			else
			{
				SetState(eState.Ready);
			}
			return;
		}

		mReadManifestVersionRetriesRemaining = 5;
		
		// When the cached manifest matches, State goes straight to Ready, so NeedToUpdateCacheCo
		// reports a download size of 0 and SetState replays the queued requests.
		if (IsLocallyCachedServerManifestUpToDate(rServerManifestVersion, rServerManifestTime))
		{
			mServerManifest = CacheManifest.LoadManifestFromFile(GetLocallyCachedserverManifestPath(rServerManifestVersion));
			SetState(eState.Ready);
		}
		else
		{
			// The version file is saved before the manifest arrives. If the manifest download then
			// fails, the next check still returns false, because
			// IsLocallyCachedServerManifestUpToDate also requires the manifest file to exist.
			SaveFileToCache(HdConfigData.ManifestVersionFileName, data);

			DownloadServerManifestAsync(rServerManifestVersion);
		}
	}
	
	/// <summary>
	/// A null or unparsable manifest marks the fetch as failed and goes Ready without replaying
	/// queued requests. On success the manifest is cached under its header version, and State moves
	/// to NeedToUpdateCacheFromServer.
	/// </summary>
	public void OnServerManifestReceived(string url, byte[] data, int dataSize)
	{		
		if(data == null)
		{
			HdDebug.Warning("CacheManager : Error: Failed to Recieve manifest file from: " + url);

			mManifestVersionOrServerManifestReceiveFailed = true;

			mFileDownloadManager.RemoveRequest(url);
			SetState(eState.Ready);
			return;
		}

		mDownloadedDataSize += dataSize;

		DebugLog.Print(DebugLog.Type.Server, "Successfully downloaded manifest file from: "+url);
		
		// Load the new cache manifest into memory and verify it
		mServerManifest = new CacheManifest();
		if (!mServerManifest.ParseJson(data, dataSize))
		{
			HdDebug.Warning("Corrupted Manifest file !!");

			mManifestVersionOrServerManifestReceiveFailed = true;

			mFileDownloadManager.RemoveRequest(url);
			SetState(eState.Ready);	
			return;
		}
				
		// HACK: Delete existing cahced manifest files if the version is different. This is to fix support issue with a customer who had incompatible manifests locally.
		string[] existingCachedManifestPaths = Directory.GetFiles(LocalCachePath, "manifest_v*.json");
		// The pattern "manifest_v*.json" also matches the version file "manifest_version.json",
		// which the check below keeps.
		foreach (string path in existingCachedManifestPaths)
		{
			if (!HdUtils.Contains(path, "manifest_version.json", StringComparison.OrdinalIgnoreCase))
			{
				HdUtils.DeleteFileIfExists(path);
			}
		}

		SaveFileToCache(string.Format("manifest_v{0}.json", mServerManifest.HeaderInfo.Version), data);

		// Copies the server header onto the local manifest, so the next SaveLocalManifest writes
		// the new version information.
		mLocalManifest.HeaderInfo = mServerManifest.HeaderInfo;
		
		// This is not Ready, so queued requests wait. NeedToUpdateCacheCo sets State directly
		// rather than through SetState, so the replay only happens when the sync calls
		// SetState(Ready).
		SetState(eState.NeedToUpdateCacheFromServer);
		
		return;
	}
	
	/// <summary>
	/// A null payload returns before the URL's callback entry is removed, so that entry stays
	/// registered.
	/// </summary>
	public void OnFileDownloaded(string url, string fileKey, byte[] data, int dataSize, int version)
    {
		// This seems to be happening from click happy taps, came across this issue while doing softsubscription tests
        if (data == null)
        {
            return;
        }

		HdDebug.Assert(mFileDownloadCallbacksByUrl.ContainsKey(url));
		mFileDownloadCallbacksByUrl.Remove(url);
		
		mDownloadedDataSize += dataSize;
		
        // For "art/a.png" at version 3 the postfix is "_v3." and the result is "art/a_v3.png", the
        // same name GetVersionedFilePath produces. A key without '.' gives an index of -1, which
        // Substring rejects.
        string versionedPostfix = string.Format("_v{0}.", version);

        // Reverse find last occurence (extension part) of '.' in file name
        int endIndex = fileKey.LastIndexOf('.');
        String versionedFileKey = fileKey.Substring(0, endIndex) + versionedPostfix + fileKey.Substring(endIndex + 1);

		// Rejects keys such as ones containing ".." whose resolved path leaves the cache folder,
		// before anything is written.
		if (!IsInsideLocalCache(LocalCachePath + versionedFileKey))
		{
			HdDebug.Warning(string.Format("CacheManager : File key {0} resolves outside the cache folder, ignoring download from: {1}", fileKey, url));
			return;
		}

        String destPath = SaveFileToCache(versionedFileKey, data);
		
		// Ensure that .zip web resources are always unzipped when they reach the cache
		if (Path.GetExtension(fileKey).ToLower() == ".zip")
		{
            string unzippedPath = destPath + ".tmp";
			bool ret = HdNativeUtils.Unzip(destPath, unzippedPath);
			HdDebug.Assert(ret);

			HdUtils.DeleteFileIfExists(destPath);
			File.Move(unzippedPath, destPath);
		}
		
		// The new local entry is a copy of the server entry, so its hash matches the server on the
		// next IsFileInLocalCache check. The manifest is saved after every download.
		mLocalManifest.RemoveFileInfoIfExists(fileKey);  // If it is already in there remove the old entr
		FileInfoInManifest newManifestEntry = new FileInfoInManifest(mServerManifest.GetFileInfo(fileKey));
        
		mLocalManifest.AddFileInfo(newManifestEntry);
		SaveLocalManifest();
		
		LastFileDownloadTime = DateTime.Now;
		
		Main.Instance.DestroyNetworkPopup();
    }
		
	/// <summary>
	/// An ignorable failure drops both the request and the callback entry, so a later LoadFileAsync
	/// registers the download again. A non-ignorable failure leaves both in place and shows the
	/// network popup.
	/// </summary>
	public void OnFileDownloadFailed(string url, bool canIgnore)
	{
		Debug.Log (url);

		if (canIgnore)
		{
			HdDebug.Log(string.Format("Unable to Download Ignorable File:{0}  ", url));
			mFileDownloadManager.RemoveRequest(url);
			if(mFileDownloadCallbacksByUrl.ContainsKey(url))
			{
				mFileDownloadCallbacksByUrl.Remove(url);
			}
		}
		else
		{
			HdDebug.Warning(string.Format("Unable to Download File:{0}", url));
			Main.Instance.ShowNetworkPopup(HdLocalizationManager.Instance.Localize("network_error"), HdLocalizationManager.Instance.Localize("popupNoInternetConnectionText"), null);
        }
	}
	
	/// <summary>
	/// Files not yet requested count at their full manifest size, while files already in the
	/// download manager count only their remaining bytes. Every key must exist in the server
	/// manifest, because its entry is dereferenced.
	/// </summary>
	public int GetDownloadSizeRemainingBytesForUrls(string[] keys)
	{
		if (State != eState.Ready)
		{
			return 0;
		}
		
		List<string> urlsInDownloadManager = new List<string>();
		int size = 0;
		
		foreach(string key in keys)
		{
			FileInfoInManifest serverManifestEntry = mServerManifest.GetFileInfo(key);			
			string versionedFilePath = GetVersionedFilePath(serverManifestEntry.GetFileKey(), serverManifestEntry.GetVersion());
			
			string url = HdUtils.Reduce(
				Path.Combine,
				HdConfigData.GetDownloadUrl(mS3FolderName, UseChinaCDN),
				"files",
				versionedFilePath);
			
			if (!mFileDownloadManager.RequestExists(url))
			{
				size += serverManifestEntry.GetSize();
			}
			else
			{
				urlsInDownloadManager.Add(url);
			}
		}

		size += mFileDownloadManager.GetDownloadSizeRemainingBytesForFiles(urlsInDownloadManager);
		
		return size;
	}
	
	/// <summary>
	/// Only calls the download manager when it reports at least one job.
	/// </summary>
	public void InterruptDownloads()
	{
		if(this.GetDownloadJobCount() > 0)
		{
			mFileDownloadManager.InterruptDownloads();
		}
	}

	
	public int GetDownloadJobCount()
	{
		return mFileDownloadManager == null ? 0 : mFileDownloadManager.GetTotalJobCount();
	}
	
	public void ToggleCachingInfo()
	{
	}
	
	/// <summary>
	/// Converts bytes to megabytes, so 5,242,880 remaining bytes gives 5.0.
	/// </summary>
	float GetDownloadSizeRemainingMB()
	{
		return mFileDownloadManager == null ? 0 : mFileDownloadManager.GetDownloadSizeRemainingBytes() / 1024.0f / 1024.0f;
	}

	/// <summary>
	/// Snapshots taken at the end of a sync or by UpdateDownloadJobCount. The progress figures are
	/// these totals minus what remains now.
	/// </summary>
	int mLastSyncTimeTotalDownloadFileCount = 0;
	float mLastSyncTimeTotalUpdateSizeMB = 0;

	/// <summary>
	/// With a snapshot of 10 jobs and 4 still pending, the file string receives 6 and 10; the size
	/// string works the same way in megabytes.
	/// </summary>
	public string GetDownloadProgressString()
	{

		string fileCountString = string.Format(Singleton<HdLocalizationManager>.Instance.Localize("download_files"), mLastSyncTimeTotalDownloadFileCount - GetDownloadJobCount(), mLastSyncTimeTotalDownloadFileCount);
		string fileSizeString = string.Format(Singleton<HdLocalizationManager>.Instance.Localize("download_size"), mLastSyncTimeTotalUpdateSizeMB - GetDownloadSizeRemainingMB(), mLastSyncTimeTotalUpdateSizeMB);

		return string.Format("{0} {1}", fileCountString, fileSizeString);
    }
	
	public void UpdateDownloadJobCount()
	{
		mLastSyncTimeTotalDownloadFileCount = GetDownloadJobCount();
		mLastSyncTimeTotalUpdateSizeMB = GetDownloadSizeRemainingMB();
	}
	
	public void RenderDebugInfo()
	{
	}
	
	/// <summary>
	/// The cached manifest counts as current only if the cached version file exists and parses, its
	/// version and time equal the server values, and manifest_v{version}.json is on disk. Parsing
	/// also stores the cached bundle version as a side effect.
	/// </summary>
	private bool IsLocallyCachedServerManifestUpToDate(int serverManifestVersion, float serverManifestTime)
	{
		// Version and time are only present in manifests fetched from server
		string localCachedServerManifestVersionPath = LocalCachePath + HdConfigData.ManifestVersionFileName;
		if (!File.Exists(localCachedServerManifestVersionPath))
		{
			return false;
		}

		HdInputFile manifestFile = new HdInputFile(localCachedServerManifestVersionPath);
		int rCachedServerManifestVersion;
		float rCachedServerManifestTime;
		if (!ReadManifestVersionData(manifestFile.Data, manifestFile.Length, out rCachedServerManifestVersion, out rCachedServerManifestTime, out mLocalManifestBundleVersion))
		{
			return false;
		}
		DebugLog.Print(DebugLog.Type.Server, string.Format("Local Manifest version:{0} time:{1}. Server Manifest version:{2} time:{3}.", rCachedServerManifestVersion, rCachedServerManifestTime, serverManifestVersion, serverManifestTime));
		
		if (rCachedServerManifestVersion != serverManifestVersion || rCachedServerManifestTime != serverManifestTime)
		{
			return false;
		}
		
		if (!File.Exists(GetLocallyCachedserverManifestPath(serverManifestVersion)))
		{
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Waits one end of frame, clears the failure flag, and starts the version download. It then
	/// polls until the callbacks move State out of the two fetching states.
	/// </summary>
	private IEnumerator NeedToUpdateCacheCo(Action<int> onUpdateNeededCheckCompleted)
	{
		// Fetch version and time of server manifest if there is a change (yields until then)
		SetState(eState.GetManifestVersion);
		yield return new WaitForEndOfFrame();
		
		mManifestVersionOrServerManifestReceiveFailed = false;
		DownloadServerManifestVersionAsync();
		
		while (State == eState.GetManifestVersion || State == eState.GetServerManifest)
		{
			yield return null;
		}

		if (State == eState.NeedToUpdateCacheFromServer)
		{
			// Assigned directly rather than through SetState, so queued requests are not replayed
			// yet. The size is the sum of the manifest sizes of the files GetFilesThatNeedUpdation
			// selects.
			State = eState.Ready;
			int downloadSize = GetFilesThatNeedUpdation(mServerManifest).Select(x => x.GetSize()).Sum();
            onUpdateNeededCheckCompleted(downloadSize);
		}
		else if (State == eState.Ready)
		{
			onUpdateNeededCheckCompleted(0);
		}
		else
		{
			// Any other state, such as SyncingCache, gets no callback.
			Debug.LogError(string.Format("CacheManger went into unexpected state {0} when asked whether an update to the cache is needed.", State));
		}
	}

	private void DownloadServerManifestVersionAsync()
	{
		SetState(eState.GetManifestVersion);
		
		string url = HdUtils.Reduce(
			Path.Combine,
			HdConfigData.GetDownloadUrl(mS3FolderName, UseChinaCDN),
			HdConfigData.ManifestVersionFileName);
		mFileDownloadManager.AddRequest(url, mCurrentFilePriority++, 32, new CacheManagerManifestVersionCallback(this));
	}
	
	/// <summary>
	/// The manifest sits at the root of the download URL, not under "files", and is named after the
	/// version read from the version file.
	/// </summary>
	private void DownloadServerManifestAsync(int version)
	{
		SetState(eState.GetServerManifest);
		
		string manifestFileName = string.Format("manifest_v{0}.json", version);
		string url = HdUtils.Reduce(
			Path.Combine,
			HdConfigData.GetDownloadUrl(mS3FolderName, UseChinaCDN),
			manifestFileName);

		DebugLog.Print(DebugLog.Type.Server, "Getting manifest file from url: "+url);

		mFileDownloadManager.AddRequest(url, mCurrentFilePriority++, 0, new CacheManagerManifestCallback(this));
	}
    
	private string GetLocallyCachedserverManifestPath(int serverManifestVersion)
	{
		string fileName = string.Format("manifest_v{0}.json", serverManifestVersion);
        return Path.Combine(LocalCachePath, fileName);
	}
	
	/// <summary>
	/// Fills in a missing local header from the server manifest before writing. The whole local
	/// manifest is rewritten as UTF-8 JSON on every call.
	/// </summary>
	private void SaveLocalManifest()
	{
		if (mServerManifest != null)
		{
			HdDebug.Warning("mServerManifest.HeaderInfo != null");
			if (mLocalManifest.HeaderInfo == null && mServerManifest.HeaderInfo != null)
			{
				mLocalManifest.HeaderInfo = mServerManifest.HeaderInfo;
			}
		}

		string manifestValue = mLocalManifest.GetManifestAsJSONString();
		byte[] data = Encoding.UTF8.GetBytes(manifestValue);

		// Write manifest json to file
		SaveFileToCache(HdConfigData.LocalManifestFileName, data);
	}	
	
	/// <summary>
	/// The local entry is removed first, so the file counts as absent until OnFileDownloaded adds
	/// it back; that removal is not saved here. A URL already in flight is only given the new
	/// priority and extra handlers, so no second download starts.
	/// </summary>
	private void LoadFromServerAsync(FileInfoInManifest info, int priority, Action<String> onCompleted, bool canIgnore)
	{
		HdDebug.Assert(info != null);
					
		// Remove anything currently in the local manifest matching the key we wish to load
		mLocalManifest.RemoveFileInfoIfExists(info.GetFileKey());

		string versionedFilePath = GetVersionedFilePath(info.GetFileKey(), info.GetVersion());
		string url = HdUtils.Reduce(
			Path.Combine,
			HdConfigData.GetDownloadUrl(mS3FolderName, UseChinaCDN),
			"files",
			versionedFilePath);
				
		string fileKey = info.GetFileKey();
			
		FileDownloadCallback callback = null;
		if (mFileDownloadCallbacksByUrl.ContainsKey(url))
		{
			callback = mFileDownloadCallbacksByUrl[url];
			mFileDownloadManager.SetPriority(url, priority);
		}
		else
		{
			// The size for the callback comes from the server manifest by key, so the entry must
			// exist there.
			int size = mServerManifest.GetFileInfo(fileKey).GetSize();
			callback = new FileDownloadCallback(this, url, fileKey, info.GetVersion(), canIgnore, size);
			mFileDownloadCallbacksByUrl.Add(url, callback);

			mFileDownloadManager.AddRequest(url, priority, info.GetSize(), callback);

			DebugLog.Print(DebugLog.Type.Server, "File download request added for :"+url);
		}

		// The sync paths pass null, so they only fill the cache and attach no handler.
		if (onCompleted != null)
		{
			callback.AddCallback(new CacheManagerAssetCallback(onCompleted, this));
		}
	}
	
	/// <summary>
	/// The outputs are zeroed first, so any false return leaves them at 0. "version" and "time" are
	/// required. "bundle_version" is optional and has its dots removed, so "1.2.3" becomes 123. The
	/// numeric parses run outside the try block.
	/// </summary>
	bool ReadManifestVersionData(byte[] data, int dataSize, out int rVersion, out float rTime, out int rbundleVersion)
	{
		// Parse the json into a dictionary
		rVersion = 0;
		rTime = 0;
		rbundleVersion = 0;
		if (data == null || dataSize == 0)
		{
			return false;
		}

		string jsonString = Encoding.UTF8.GetString(data);

		JsonReaderSettings settings = new JsonReaderSettings();
		settings.AllowNullValueTypes = true;
		JsonReader reader = new JsonReader(jsonString, settings);
		Dictionary<string, object> dict = null;
		try
		{
			dict = reader.Deserialize() as Dictionary<string, object>;
		}
		catch (System.Exception e)
		{
			HdDebug.Warning("Error reading JSON " + e.ToString());

			// This also flags the server fetch as failed when the cached version file is the one
			// being read.
			mManifestVersionOrServerManifestReceiveFailed = true;
            dict = null;
		}

		if (dict == null)
		{
			return false;
		}
		
		object versionObj;
		if (!dict.TryGetValue("version", out versionObj))
		{
			return false;
		}
		
		object timeObj;
		if (!dict.TryGetValue("time", out timeObj))
		{
			return false;
		}

		object bundleVersionObj;
		if(dict.TryGetValue("bundle_version", out bundleVersionObj))
		{			
            HdDebug.Log(" Found Bundle Verion " + bundleVersionObj.ToString());
			rbundleVersion = int.Parse(bundleVersionObj.ToString().Replace(".", string.Empty));
		}
		
		rVersion = int.Parse(versionObj.ToString());
		rTime = float.Parse(timeObj.ToString());	
        HdDebug.Log("Manifest Version :" + rVersion.ToString() +  ", Manifest Time:" + rTime.ToString() +  ", Bundle Version:" + rbundleVersion);
		return true;
	}
	
	/// <summary>
	/// A file counts as cached only if the local manifest has an entry and the versioned file
	/// exists on disk. When checkServerVersion is set, its hash must also match the server
	/// manifest.
	/// </summary>
	private bool IsFileInLocalCache(string fileKey, bool checkServerVersion)
	{
		FileInfoInManifest localManifestEntry = mLocalManifest.GetFileInfo(fileKey);
		if (localManifestEntry == null)
		{
			// File is not present in the local cache manifest at all
			return false;
		}

		string localPath = GetDownloadedFilePath(fileKey);

		if (!File.Exists(localPath))
		{
			// File is not present on the disk according to the local cache manifest
			return false;
		}

		if (checkServerVersion)
		{
			HdDebug.Assert(mServerManifest != null);
			FileInfoInManifest serverManifestEntry = mServerManifest.GetFileInfo(fileKey);
			HdDebug.Assert(serverManifestEntry != null);
			bool sameHash = HdUtils.CompareSha1Hash(localManifestEntry.GetSha1HashDigest(), serverManifestEntry.GetSha1HashDigest());
        	if (!sameHash)
			{
				// The local manifest doesn't agree with the mServerManifest.  Return false to queue up re-downloading it
				return false;
			}
		}

		return true;
	}
    
	/// <summary>
	/// Only Ready has side effects. The replayed LoadFileAsync calls see the Ready state, so they
	/// act at once instead of re-queuing, and the list is cleared after the loop.
	/// </summary>
	private void SetState(eState newState)
	{
		AddLogMessage("Setting state from " + State + " to " + newState + ".\n");
		State = newState;
		switch (State)
		{
		case eState.Ready:
			// Now that we have done the initial loading of stuff we should run through the operations queue
			if (!mManifestVersionOrServerManifestReceiveFailed) // Would be a shame to queue stuff like we already had, endless download attempts (for a few seconds that got on my nerves)
			{
				// We had an initial issue with downloading this file in a foreigh language and not having
				// it ignored as all others,  this fix should resolve it
				foreach (AssetRequest request in mAssetRequestList)
				{
					LoadFileAsync(request.mFileKey, request.mCallback, false, false);
				}
				mAssetRequestList.Clear();
				
				LastFileDownloadTime = DateTime.Now;
            }
            break;
		}
	}
	
	/// <summary>
	/// Offline with a matching client version, there is nothing to copy, so it goes Ready at once.
	/// Otherwise it checks free space, runs the copy pass and, online, removes dropped files and
	/// queues downloads.
	/// </summary>
	private IEnumerator SyncCacheCo(bool offlineSwitch)
	{
		if (State == eState.SyncingCache)
		{
			HdDebug.Warning("A cache sync job is already in progress, discarding this attempt.");
			yield break;
		}

		SetState(eState.SyncingCache);

		HdDebug.Assert(mLocalManifest != null);

		if (offlineSwitch)
		{
			// Make sure the build version matches the local manifest version (in the event they turn off network caching after using it, we enter local cache mode and we need to ensure a copy from local cache folder to the network cache folder
			if (ClientAppVersion == mLocalManifest.ClientVersion)
			{
				SetState(eState.Ready);	
				yield break;
			}
		
			// If the local HD cache client version doesn't match the build version then with out a internet connection the game is useless, the art mod will crash.
			if (mLocalManifest.ClientVersion == null)
			{
				AddLogMessage(string.Format("Detected new install so copying local cache across. Client version {0}.", ClientAppVersion));
			}
			// Don't perform the copy if the build version is different from the local cache verison as we can't guarantee all the files will be there
			else if (ClientAppVersion != null && (ClientAppVersion != mLocalManifest.ClientVersion))
			{
				// On dismissal the popup calls OnNetworkPopupDismissed, which runs Initialize
				// again.
				AddLogMessage(string.Format("Detected updated client. Client version {0} is different to the local manifest client version {1} cannot proceed in offline mode.", ClientAppVersion, mLocalManifest.ClientVersion));
				Main.Instance.ShowNetworkPopup(HdLocalizationManager.Instance.Localize("network_error"), HdLocalizationManager.Instance.Localize("popupnointernetconnectiontext"), OnNetworkPopupDismissed);

				yield break;
			}
		}		
		
		// 5*1024*1024 is 5,242,880 bytes; below that the sync stops with a popup.
		long minimumFreeSpace = 5*1024*1024;
		long freeSpace = AJavaTools.DeviceInfo.GetFreeSpace(AJavaTools.GameInfo.GetExternalFilesPath());
		if (freeSpace < minimumFreeSpace)
		{
			string msg = "You ran out of storage space! Please clean up space on your device and restart the game.";
			Main.Instance.Nui.ShowInfoPopup(msg, false);
			yield break;
		}
		
		// The copy coroutine calls SetState(Ready) itself, which replays queued requests before
		// this method queues the stale-file downloads. Unity runs a new coroutine up to its first
		// yield, so an empty job list finishes here at once.
		CopyNewLocalFilestoCacheAsync(offlineSwitch);
		while (IsCopyingCacheFiles)
		{
			yield return null;
		}

		// Remove HD Cache entries that have since been removed from the server
		if (!offlineSwitch)
		{
			RemoveLocalFilesDeletedFromServer();
		}

		// Update the local files that need it
		if (!offlineSwitch)
		{		
			UpdateLocalFilesBasedOnServerManifestAsync();
		}
		
		// Taken after the downloads are queued, so the progress totals include them.
		mLastSyncTimeTotalDownloadFileCount = GetDownloadJobCount();
		mLastSyncTimeTotalUpdateSizeMB = GetDownloadSizeRemainingMB();

		SetState(eState.Ready);
	}

	void OnNetworkPopupDismissed()
	{
		Initialize(UseChinaCDN);
	}
	
	/// <summary>
	/// Builds the full job list synchronously by walking streaming assets, then leaves the copying
	/// to a coroutine that yields between files.
	/// </summary>
	private void CopyNewLocalFilestoCacheAsync(bool offlineSwitch)
	{		
		string rootDir = Path.Combine(Application.streamingAssetsPath, "Cache");
			
		mCopyJobList = new List<CopyJob>();
		SetupLocalCacheCopyJobs_r(new DirectoryInfo(rootDir), rootDir, offlineSwitch);

		Main.Instance.StartCoroutine(UpdateLocalCacheCopyJobsCo(offlineSwitch));
	}

	/// <summary>
	/// Each file key is its path relative to the root, in lower case: root ".../Cache" and file
	/// ".../Cache/Art/A.png" give "art/a.png". Files already cached are skipped when the build
	/// version equals the cached bundle version or the stored hash equals the bundled one.
	/// </summary>
	private void SetupLocalCacheCopyJobs_r(DirectoryInfo dir, string srcRootDirectory, bool offline)
	{
		HdDebug.Assert(mLocalManifest != null);
		// The build version with its dots removed, so "1.2.3" becomes 123, in the same form as the
		// manifest's bundle_version.
		int currentBundleVersion = int.Parse(HdBuildInfo.kVersion.Replace(".", string.Empty));
		
		FileInfo[] fis = dir.GetFiles("*")
			.Where(x => x.Extension.ToLower() != ".meta")
			.Where(x => (x.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)  // Ignore any hidden files (Android copies the .DS_Store file and iOS copies irrelevant version folders
			.ToArray();
		foreach (FileInfo fi in fis)
		{
			string srcFilePath = fi.FullName;
			string localFileKey = srcFilePath.Substring(srcRootDirectory.Length + 1).ToLower();
			// Online, files that the server manifest does not list are not copied.
			if (!offline && mServerManifest.GetFileInfo(localFileKey) == null)
			{
				DebugLog.Print(string.Format("File '{0}' not found in the server manifest while populating the cache locally. Ignoring.", fi.FullName));
				continue;
			}

			
			FileInfoInManifest localManifest = mLocalManifest.GetFileInfo(localFileKey);
			
			if (localManifest != null)
			{
				if(currentBundleVersion == mLocalManifestBundleVersion || localManifest.GetSha1HashDigest() == mSHA1ByFileKey[localFileKey])
				{
					continue;
				}
			}
			
			CopyJob job = new CopyJob();
			job.mFileKey = localFileKey;
			job.mSrcPath = srcFilePath;
			mCopyJobList.Add(job);
		}
		
		DirectoryInfo[] dis = dir.GetDirectories();
		foreach (DirectoryInfo di in dis)
		{
			SetupLocalCacheCopyJobs_r(di, srcRootDirectory, offline);
		}
	}
	
	/// <summary>
	/// Repeats the skip test from setup, then routes each file. Online, a bundled hash that differs
	/// from the server hash sends the file to download instead of being copied. Copies are named
	/// with the server version online and version 0 offline, and one frame is yielded per file.
	/// </summary>
	private IEnumerator UpdateLocalCacheCopyJobsCo(bool offline)
	{
		int currentBundleVersion = int.Parse(HdBuildInfo.kVersion.Replace(".", string.Empty));

		List<TimeSpan> unzipTimes = new List<TimeSpan>();
		DateTime startTime = DateTime.Now;
		foreach (CopyJob job in mCopyJobList)
		{
			FileInfoInManifest localManifest = mLocalManifest.GetFileInfo(job.mFileKey);
			if(localManifest != null && (currentBundleVersion == mLocalManifestBundleVersion || localManifest.GetSha1HashDigest() == mSHA1ByFileKey[job.mFileKey]))
			{
				continue;
            }
			
			string dstFilePath;
			int fileVersion;
			// Figure out where we are going to copy the file to  
			if (!offline)
			{
				// We can be more picky if online because we can download the files back from the server
				FileInfoInManifest serverFileInfo = mServerManifest.GetFileInfo(job.mFileKey);
				string serverHash = serverFileInfo.GetSha1HashDigest();
				string localHash = mSHA1ByFileKey[job.mFileKey];
				if (!HdUtils.CompareSha1Hash(localHash, serverHash))
				{
					DebugLog.Print(string.Format("File '{0}' hash mismatch with server manifest, downloading from server.", job.mSrcPath));
					LoadFromServerAsync(serverFileInfo, mCurrentFilePriority++, null, false);
					continue;
				}
				
				dstFilePath = Path.Combine(
					LocalCachePath,
					GetVersionedFilePath(serverFileInfo.GetFileKey(), serverFileInfo.GetVersion()));
				fileVersion = serverFileInfo.GetVersion();
			}
			else
			{
				dstFilePath = Path.Combine(
					LocalCachePath,
					GetVersionedFilePath(job.mFileKey, 0));
				fileVersion = 0;
			}
				
			// Asserts that every copied source has the bundle file extension.
			HdDebug.Assert(Path.GetExtension(job.mSrcPath).ToLower() == HdBundleConfigData.BundleFileExtension, string.Format("Extensions don't match: '{0}' and '{1}'.", job.mSrcPath, HdBundleConfigData.BundleFileExtension));
			Directory.CreateDirectory(Path.GetDirectoryName(dstFilePath));
			// Any existing destination is deleted before it is copied or unzipped over.
			HdUtils.DeleteFileIfExists(dstFilePath);
			
			mCopiedCount++;

			// Zip sources are extracted straight to the destination path instead of being copied.
			if (Path.GetExtension(job.mSrcPath).ToLower() == ".zip")
			{
				DateTime unzipStartTime = DateTime.Now;
				HdNativeUtils.Unzip(job.mSrcPath, dstFilePath);
				unzipTimes.Add(DateTime.Now - unzipStartTime);
				HdDebug.Log(string.Format("unzipped {0} in {1}", job.mSrcPath, (DateTime.Now - unzipStartTime).ToString()));
			}
			else
			{
				HdUtils.CopyFile(job.mSrcPath, dstFilePath);
			}
			yield return null;
			
			// Remove any information we have currently in the local manifest
			mLocalManifest.RemoveFileInfoIfExists(job.mFileKey);
			
			// The size is checked against int.MaxValue before the cast to int. The entry records
			// the bundled hash, so later checks compare it with the server hash.
			long fileSize = new FileInfo(dstFilePath).Length;
			HdDebug.Assert(fileSize < int.MaxValue);
			FileInfoInManifest localManifestEntry = new FileInfoInManifest(
				job.mFileKey,
				mSHA1ByFileKey[job.mFileKey], 
				fileVersion,
				-1,
				(int)fileSize);
			mLocalManifest.AddFileInfo(localManifestEntry);
			
			// Save the manifest everytime we add an entry because saving the manifest is the most time consuming task in this funciton
			SaveLocalManifest();
			
			DebugLog.Print(string.Format("Copied local cache file {0} to the cache folder {1}.", job.mSrcPath, dstFilePath));
		}
		
		// Clearing the list ends IsCopyingCacheFiles. Recording the build as ClientVersion lets
		// later offline syncs skip the copy.
		mCopyJobList.Clear();
		mLocalManifest.ClientVersion = ClientAppVersion;
		SaveLocalManifest();

		if (unzipTimes.Any())
		{
			HdDebug.Log("Unzip time total = " + unzipTimes.Aggregate((A, B) => A + B));
		}

		HdDebug.Log(string.Format("Initial cache copy completed in {0}.", (DateTime.Now - startTime).ToString()));
		
		SetState(eState.Ready);
	}

	/// <summary>
	/// Iterates over a copy of the dictionary, because entries are removed from the local manifest
	/// during the loop. Files are deleted only when their path resolves inside the cache folder,
	/// and the manifest is saved once at the end.
	/// </summary>
	private void RemoveLocalFilesDeletedFromServer()
	{
		Dictionary<string, FileInfoInManifest> localFileInfosByFileKey = new Dictionary<string, FileInfoInManifest>(mLocalManifest.GetFileInfosByFileKey());
		foreach (KeyValuePair<string, FileInfoInManifest> pair in localFileInfosByFileKey)
		{
			FileInfoInManifest localFileInfo = pair.Value;
			string fileKey = localFileInfo.GetFileKey();
			string localPath = Path.Combine(LocalCachePath, GetVersionedFilePath(localFileInfo.GetFileKey(), localFileInfo.GetVersion()));
			
			if (mServerManifest.GetFileInfo(fileKey) == null)
			{
				AddLogMessage(string.Format("{0} is no longer in the server cache manifest.", fileKey));
				mLocalManifest.RemoveFileInfoIfExists(fileKey);
				if (IsInsideLocalCache(localPath))
				{
					HdUtils.DeleteFileIfExists(localPath);
				}
			}
		}
		SaveLocalManifest();
	}

    /// <summary>
    /// Skips files that are already current. A negative manifest priority marks a file as not
    /// downloadable, which is still refreshed if a stale local entry exists and is skipped
    /// otherwise.
    /// </summary>
    List<FileInfoInManifest> GetFilesThatNeedUpdation(CacheManifest serverManifest)
    {
        HdDebug.Assert(serverManifest != null);

        List<FileInfoInManifest> infos = new List<FileInfoInManifest>();

		foreach (KeyValuePair<string, FileInfoInManifest> pair in mServerManifest.GetFileInfosByFileKey())
		{
			FileInfoInManifest fileInfoInManifest = pair.Value;

			// If the local copy of the file and the server match then
			// we don't need to update the file.
            if (IsFileInLocalCache(fileInfoInManifest.GetFileKey(), !OfflineMode))
			{
				continue;
            }

            int priority = fileInfoInManifest.GetPriority();
            bool downloadable = priority >= 0;

            // If it's not downloadable and not already downloaded then ignore it.
            if (!downloadable && mLocalManifest.GetFileInfo(fileInfoInManifest.GetFileKey()) == null)
            {
                continue;
            }

            infos.Add(fileInfoInManifest);
        }

        return infos;
    }
	
	/// <summary>
	/// Each stale file is queued with the priority from its server manifest entry.
	/// </summary>
	private void UpdateLocalFilesBasedOnServerManifestAsync()
	{
        List<FileInfoInManifest> updatedFiles = GetFilesThatNeedUpdation(mServerManifest);
        foreach (FileInfoInManifest info in updatedFiles)
        {
            LoadFromServerAsync(info, info.GetPriority(), null, false);
        }
    }

	/// <summary>
	/// The trailing separator stops a sibling such as ".../GameData2/x" from matching
	/// ".../GameData/". Both paths are fully resolved first, so ".." segments cannot pass.
	/// </summary>
	private static bool IsInsideLocalCache(string path)
	{
		string basePath = Path.GetFullPath(LocalCachePath);
		if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
		{
			basePath += Path.DirectorySeparatorChar;
		}
		string fullPath = Path.GetFullPath(path);
		return fullPath.StartsWith(basePath, StringComparison.Ordinal);
	}

	/// <summary>
	/// Inserts the postfix before the last '.', so "ui/menu.bundle" at version 2 becomes
	/// "ui/menu_v2.bundle". A path without '.' gives an index of -1, which Insert rejects.
	/// </summary>
	private string GetVersionedFilePath(string filePath, int version)
	{
		HdDebug.Assert(version >= 0);
		string versionedPostfix = string.Format("_v{0}", version);
		return filePath.Insert(filePath.LastIndexOf('.'), versionedPostfix);
	}
	
	//We read the folder mapping file (if it exists) to determine what S3 folder name we should read from
	public static string ReadS3FolderMappingFile()
	{
		string mappingFilePath = Path.Combine(Application.streamingAssetsPath, "s3mapping.json");
		Dictionary<string, string> s3Maping = HdUtils.DeserializeJsonFile<Dictionary<string, string>>(mappingFilePath);
		return s3Maping["s3build"];
	}
	
	/// <summary>
	/// A deferred LoadFileAsync call, holding only the key and completion handler.
	/// </summary>
	struct AssetRequest
	{
		public string mFileKey;
	    public Action<string> mCallback;
	}
	
	/// <summary>
	/// Compared with the local manifest's ClientVersion, which is set after a full copy pass.
	/// </summary>
	string ClientAppVersion //Repurposed to ensure we have the same build version as we just downloaded
	{
		get { return HdBuildInfo.kVersion; }
	}
	
	static string LocalManifestFilePath
	{
		get { return LocalCachePath + HdConfigData.LocalManifestFileName; }
	}
	
    struct CopyJob
    {
		public string mFileKey;
        public string mSrcPath;
    }    
	
    /// <summary>
    /// True only while a copy pass still holds jobs.
    /// </summary>
    public bool IsCopyingCacheFiles
    {
		get { return mCopyJobList != null && mCopyJobList.Count > 0; }
	}

	/// <summary>
	/// Copied files over the job count, so 3 of 12 gives 0.25; it reports 1 when no pass is
	/// running.
	/// </summary>
	public float CopyProgress
	{
		get { return !IsCopyingCacheFiles ? 1 : (float)mCopiedCount / mCopyJobList.Count; }
	}

	/// <summary>
	/// Offline if server loading is off, there is no connection, or the last manifest fetch failed.
	/// </summary>
	public bool OfflineMode
	{
		get { return !HdConfigData.LoadDataFromServer || !Singleton<InternetReachability>.Instance.Reachable || mManifestVersionOrServerManifestReceiveFailed; }
	}
	
	/// <summary>
	/// Ends with '/', which every concatenated cache path here relies on.
	/// </summary>
	public static string LocalCachePath 
	{
		get { return string.Format("{0}/GameData/", Application.temporaryCachePath); }
	}

	private void AddLogMessage(string message)
	{
		DebugLog.Print(DebugLog.Type.Cache, string.Format("Cache State: {0} | Cache: {1}", this.State.ToString(), message));
	}
}
