using System.Collections.Generic;

/// <summary>
/// The end of one cache file download: hands the data to the CacheManager, then tells each
/// waiting asset callback.
/// </summary>
public class FileDownloadCallback : IFileDownloadCallback
{
	private CacheManager mCacheManager;
	private string mFileKey;
	private int mVersion;
	private bool mCanIgnore;
	private List<CacheManagerAssetCallback> mCallbacks = new List<CacheManagerAssetCallback>();

	public FileDownloadCallback(CacheManager cacheManager, string url, string fileKey, int version, bool canIgnore, int size)
	{
		mCacheManager = cacheManager;
		mFileKey = fileKey;
		mVersion = version;
		mCanIgnore = canIgnore;
	}

	public void AddCallback(CacheManagerAssetCallback callback)
	{
		mCallbacks.Add(callback);
	}

	public void OnDownloadFinished(string url, byte[] data, int dataSize)
	{
		if (data == null)
		{
			mCacheManager.OnFileDownloadFailed(url, mCanIgnore);
			return;
		}
		mCacheManager.OnFileDownloaded(url, mFileKey, data, dataSize, mVersion);
		foreach (CacheManagerAssetCallback callback in mCallbacks)
		{
			callback.Invoke(mFileKey);
		}
	}
}
