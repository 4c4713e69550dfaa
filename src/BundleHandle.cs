using System.Collections.Generic;

//NOTE:  THIS CLASS IS DESIGNED TO BE ADDED AS A MEMBER VARIABLE, DO NOT EXTEND IT IF POSSIBLE
public class BundleHandle
{
	List<BundleData> mBundleDataList;

	string mDebugName = null;

	public BundleHandle(string debugName)
	{
		mDebugName = debugName;
		mBundleDataList = new List<BundleData>();
	}

	/// <summary>
	/// Finalizer releases references on the GC thread, at an undetermined time after the handle is
	/// dropped.
	/// </summary>
	~BundleHandle()
	{
		Release();
	}

	public void AddRef(BundleData data)
	{
		// A handle counts each bundle once, no matter how many assets it loads from it.
		if (mBundleDataList.Contains(data))
		{
			return;
		}
		mBundleDataList.Add(data);
		data.AddRef();
	}

	/// <summary>
	/// Decrements every held bundle once and empties the list, so a second call does nothing.
	/// </summary>
	public void Release()
	{
		foreach (BundleData data in mBundleDataList)
		{
			data.DecRef();
		}
		mBundleDataList.Clear();
	}

	public string DebugName
	{
		get { return mDebugName; }
	}
};
