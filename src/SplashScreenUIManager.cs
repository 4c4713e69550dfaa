using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the queued splash screens (prefabs) and intro videos one after another, each for the
/// display time, as Update is called every frame. Screens are stacked: each stays under the next
/// until DestroyStack, unless destroyOnFinish removes it when its time is up. Videos are not
/// decoded here; a video entry only takes its turn.
/// </summary>
public class SplashScreenUIManager
{
	private class Entry
	{
		public string path;
		public Transform parent;
		public bool isVideo;
	}

	private float mDisplayTime;
	private bool mDestroyOnFinish;
	private Queue<Entry> mQueue = new Queue<Entry>();
	private Entry mCurrent;
	private GameObject mCurrentObject;
	private float mTimer;
	private List<GameObject> mStack = new List<GameObject>();

	public bool m_IsVideoPlayed;

	public SplashScreenUIManager(float displayTime, bool destroyOnFinish)
	{
		mDisplayTime = displayTime;
		mDestroyOnFinish = destroyOnFinish;
	}

	/// <summary>
	/// True once every queued entry has had its time.
	/// </summary>
	public bool IsFinished
	{
		get
		{
			return mCurrent == null && mQueue.Count == 0;
		}
	}

	/// <summary>
	/// True while the last entry is showing, and after.
	/// </summary>
	public bool IsFinishing
	{
		get
		{
			return mQueue.Count == 0;
		}
	}

	public void AddVideo(string fileName)
	{
		Entry entry = new Entry();
		entry.path = fileName;
		entry.isVideo = true;
		mQueue.Enqueue(entry);
	}

	public void AddScreen(string prefabPath, Transform parent)
	{
		Entry entry = new Entry();
		entry.path = prefabPath;
		entry.parent = parent;
		mQueue.Enqueue(entry);
	}

	public void Update(float deltaTime)
	{
		if (mCurrent != null)
		{
			mTimer += deltaTime;
			if (mTimer < mDisplayTime)
			{
				return;
			}
			if (mDestroyOnFinish && mCurrentObject != null)
			{
				mStack.Remove(mCurrentObject);
				Object.Destroy(mCurrentObject);
			}
			mCurrent = null;
			mCurrentObject = null;
		}
		if (mQueue.Count > 0)
		{
			Show(mQueue.Dequeue());
		}
	}

	public void DestroyStack()
	{
		foreach (GameObject screen in mStack)
		{
			if (screen != null)
			{
				Object.Destroy(screen);
			}
		}
		mStack.Clear();
		mQueue.Clear();
		mCurrent = null;
		mCurrentObject = null;
	}

	private void Show(Entry entry)
	{
		mCurrent = entry;
		mTimer = 0f;
		if (entry.isVideo)
		{
			DebugLog.Print(DebugLog.Type.Screen, string.Format("Splash video {0}.", entry.path));
			m_IsVideoPlayed = true;
			return;
		}
		GameObject prefab = Resources.Load(entry.path) as GameObject;
		if (prefab == null)
		{
			Debug.LogError(string.Format("Splash screen {0} not found.", entry.path));
			return;
		}
		mCurrentObject = Object.Instantiate(prefab) as GameObject;
		if (entry.parent != null)
		{
			Util.SetParentAndReset(mCurrentObject.transform, entry.parent);
		}
		mStack.Add(mCurrentObject);
	}
}
