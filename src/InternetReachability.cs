using UnityEngine;

/// <summary>
/// Caches whether the internet can be reached, refreshed every few real-time seconds while not
/// paused, or at once by ForceUpdate.
/// </summary>
public class InternetReachability : Singleton<InternetReachability>
{
	private const float kCheckInterval = 2f;

	private bool mReachable;
	private bool mIsPaused;
	private float mLastCheckTime = float.MinValue;

	public InternetReachability()
	{
		ForceUpdate();
	}

	public bool Reachable
	{
		get
		{
			return mReachable;
		}
	}

	public void Update()
	{
		if (!mIsPaused && Time.realtimeSinceStartup - mLastCheckTime >= kCheckInterval)
		{
			ForceUpdate();
		}
	}

	public void ForceUpdate()
	{
		mReachable = Application.internetReachability != NetworkReachability.NotReachable;
		mLastCheckTime = Time.realtimeSinceStartup;
	}

	public void Pause()
	{
		mIsPaused = true;
	}

	public void Resume()
	{
		mIsPaused = false;
	}
}
