using System;

/// <summary>
/// Gives a caller of CacheManager.LoadFileAsync the local path of its file once downloaded.
/// </summary>
public class CacheManagerAssetCallback
{
	private Action<string> mOnCompleted;
	private CacheManager mCacheManager;

	public CacheManagerAssetCallback(Action<string> onCompleted, CacheManager cacheManager)
	{
		mOnCompleted = onCompleted;
		mCacheManager = cacheManager;
	}

	public void Invoke(string fileKey)
	{
		mOnCompleted(mCacheManager.GetDownloadedFilePath(fileKey));
	}
}

/// <summary>
/// The end of the download of the server's manifest version file.
/// </summary>
public class CacheManagerManifestVersionCallback : IFileDownloadCallback
{
	private CacheManager mCacheManager;

	public CacheManagerManifestVersionCallback(CacheManager cacheManager)
	{
		mCacheManager = cacheManager;
	}

	public void OnDownloadFinished(string url, byte[] data, int dataSize)
	{
		mCacheManager.OnServerManifestVersionReceived(url, data, dataSize);
	}
}

/// <summary>
/// The end of the download of the server's manifest.
/// </summary>
public class CacheManagerManifestCallback : IFileDownloadCallback
{
	private CacheManager mCacheManager;

	public CacheManagerManifestCallback(CacheManager cacheManager)
	{
		mCacheManager = cacheManager;
	}

	public void OnDownloadFinished(string url, byte[] data, int dataSize)
	{
		mCacheManager.OnServerManifestReceived(url, data, dataSize);
	}
}
