/*
 * Wraps one loaded AssetBundle with a reference count. Every load registers the caller's
 * BundleHandle, and a handle counts a given BundleData once, so RefCount is the number of handles
 * holding the bundle, which AssetLoader checks before releasing it. A null handle loads the asset
 * without adding a reference.
 */
using System;

using UnityEngine;

public class BundleData
{
	private AssetBundle mBundle;
	private int mRefCount;
	private string mName;
	private bool mReleasedUnusedAssets;

	public BundleData(AssetBundle b, string name)
	{
		HdDebug.Assert(b != null, string.Format("Bundle {0} failed to load.", name));
		mBundle = b;
		mName = name;
		mRefCount = 0;
		mReleasedUnusedAssets = false;
	}

	public UnityEngine.Object Load(string filePath, Type type, BundleHandle bundleHandle)
	{
		InternalAddRef(bundleHandle);
		UnityEngine.Object loadObject = mBundle.Load(filePath, type);
		return loadObject;
	}

	public AssetBundleRequest LoadAsync(string filePath, Type type, BundleHandle bundleHandle)
	{
		InternalAddRef(bundleHandle);
		AssetBundleRequest request = mBundle.LoadAsync(filePath, type);
		return request;
	}

	public UnityEngine.Object[] LoadAll(BundleHandle bundleHandle)
	{
		InternalAddRef(bundleHandle);
		UnityEngine.Object[] objects = mBundle.LoadAll();
		return objects;
	}

	public void ReleaseAllAssets()
	{
		mBundle.Unload(true);
		AddMessage("Released all assets.");
	}

	/// <summary>
	/// The flag makes any later call a no-op. Unload(false) keeps the objects already loaded,
	/// whereas ReleaseAllAssets' Unload(true) destroys them as well.
	/// </summary>
	public void ReleaseUnusedAssets()
	{
		if (mReleasedUnusedAssets)
		{
			return;
		}

		mBundle.Unload(false);
		mReleasedUnusedAssets = true;
		AddMessage("Released unused assets.");
	}

	public void AddRef()
	{
		mRefCount++;
	}

	public void DecRef()
	{
		mRefCount--;
		HdDebug.Assert(mRefCount >= 0);
	}

	public void DebugPrint(int index)
	{
		DebugLog.Print(DebugLog.Type.Bundle, string.Format("{0}: {1} - References:{2}", index, mName, mRefCount));
	}

	public string Name
	{
		get { return mName; }
	}

	public int RefCount
	{
		get { return mRefCount; }
	}

	private void InternalAddRef(BundleHandle bundleHandle)
	{
		if (bundleHandle != null)
			bundleHandle.AddRef(this);
	}

	private void AddMessage(string text)
	{}
}
