using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Receives the end of a download: the data, or null when the download failed.
/// </summary>
public interface IFileDownloadCallback
{
	void OnDownloadFinished(string url, byte[] data, int dataSize);
}

/// <summary>
/// Downloads files through the engine's WWW, a few at a time, lowest priority value first (ties
/// in the order they were asked for). A failed request stays listed, not retried, until the
/// callback removes it or downloads are resumed or interrupted.
/// </summary>
public class FileDownloadManager
{
	private class Request
	{
		public string url;
		public int priority;
		public int size;
		public long order;
		public IFileDownloadCallback callback;
		public WWW www;
		public bool failed;
	}

	private const int kMaxConcurrentDownloads = 2;

	private List<Request> mRequests = new List<Request>();
	private long mNextOrder;
	private bool mIsPaused;

	public void AddRequest(string url, int priority, int size, IFileDownloadCallback callback)
	{
		Request request = new Request();
		request.url = url;
		request.priority = priority;
		request.size = size;
		request.order = mNextOrder++;
		request.callback = callback;
		mRequests.Add(request);
	}

	public bool RequestExists(string url)
	{
		return FindRequest(url) != null;
	}

	public void RemoveRequest(string url)
	{
		Request request = FindRequest(url);
		if (request != null)
		{
			StopDownload(request);
			mRequests.Remove(request);
		}
	}

	public void SetPriority(string url, int priority)
	{
		Request request = FindRequest(url);
		if (request != null)
		{
			request.priority = priority;
		}
	}

	/// <summary>
	/// Stops the running downloads; nothing starts until ResumeDownload.
	/// </summary>
	public void PauseDownload()
	{
		mIsPaused = true;
		foreach (Request request in mRequests)
		{
			StopDownload(request);
		}
	}

	/// <summary>
	/// Lets downloads start again, failed ones included.
	/// </summary>
	public void ResumeDownload()
	{
		mIsPaused = false;
		foreach (Request request in mRequests)
		{
			request.failed = false;
		}
	}

	/// <summary>
	/// Restarts every download from the beginning, e.g. after the connection was lost in the
	/// background.
	/// </summary>
	public void InterruptDownloads()
	{
		foreach (Request request in mRequests)
		{
			StopDownload(request);
			request.failed = false;
		}
	}

	public int GetTotalJobCount()
	{
		return mRequests.Count;
	}

	public int GetDownloadSizeRemainingBytes()
	{
		int size = 0;
		foreach (Request request in mRequests)
		{
			size += GetRemainingBytes(request);
		}
		return size;
	}

	public int GetDownloadSizeRemainingBytesForFiles(List<string> urls)
	{
		int size = 0;
		foreach (string url in urls)
		{
			Request request = FindRequest(url);
			if (request != null)
			{
				size += GetRemainingBytes(request);
			}
		}
		return size;
	}

	public void Update()
	{
		foreach (Request request in mRequests.ToArray())
		{
			if (request.www == null || !request.www.isDone)
			{
				continue;
			}
			WWW www = request.www;
			request.www = null;
			if (string.IsNullOrEmpty(www.error))
			{
				byte[] data = www.bytes;
				www.Dispose();
				mRequests.Remove(request);
				request.callback.OnDownloadFinished(request.url, data, data.Length);
			}
			else
			{
				DebugLog.Print(DebugLog.Type.Network, string.Format("Download of {0} failed: {1}", request.url, www.error));
				www.Dispose();
				request.failed = true;
				request.callback.OnDownloadFinished(request.url, null, 0);
			}
		}
		if (mIsPaused)
		{
			return;
		}
		int running = 0;
		foreach (Request request in mRequests)
		{
			if (request.www != null)
			{
				running++;
			}
		}
		while (running < kMaxConcurrentDownloads)
		{
			Request next = null;
			foreach (Request request in mRequests)
			{
				if (request.www != null || request.failed)
				{
					continue;
				}
				if (next == null || request.priority < next.priority || (request.priority == next.priority && request.order < next.order))
				{
					next = request;
				}
			}
			if (next == null)
			{
				break;
			}
			next.www = new WWW(next.url);
			running++;
		}
	}

	private Request FindRequest(string url)
	{
		return mRequests.Find(x => x.url == url);
	}

	private static void StopDownload(Request request)
	{
		if (request.www != null)
		{
			request.www.Dispose();
			request.www = null;
		}
	}

	private static int GetRemainingBytes(Request request)
	{
		if (request.www == null)
		{
			return request.size;
		}
		return request.size - (int)(request.www.progress * request.size);
	}
}
