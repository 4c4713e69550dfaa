using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads scenes in steps driven by Update: optionally waits for the scene's bundle, frees the
/// unused assets of the current scene, then loads the listed scenes, the first one replacing the
/// current scene and the others added to it.
/// </summary>
public class SceneLoader
{
	public enum eState
	{
		Idle,
		WaitingForBunles,
		StartLoading,
		UnloadingCurrentScene,
		Loading,
		Finished
	}

	private eState mState = eState.Idle;
	private List<string> mSceneNames = new List<string>();
	private int mSceneIndex;
	private AsyncOperation mOperation;
	private BundleHandle mBundleHandle;

	/// <summary>
	/// True while the current scene is one where a mission is played.
	/// </summary>
	public static bool IsGameScene()
	{
		return Main.Instance != null && Main.Instance.CurrentSceneData != null && Main.Instance.CurrentSceneData.IsGameScene;
	}

	public void StartLoading(List<string> sceneNames)
	{
		mSceneNames = new List<string>(sceneNames);
		mSceneIndex = 0;
		mOperation = null;
		mState = eState.StartLoading;
	}

	public void StartLoadingFromBundles(string sceneName, List<string> sceneNames)
	{
		if (mBundleHandle != null)
		{
			mBundleHandle.Release();
		}
		mBundleHandle = new BundleHandle(sceneName + "_sceneBundle");
		mSceneNames = new List<string>(sceneNames);
		mState = eState.WaitingForBunles;
		BundleManager.Instance.LoadSceneBundleAsync(sceneName, OnSceneBundleLoaded, mBundleHandle, BundleJob.AssetType.Scene);
	}

	private void OnSceneBundleLoaded(string bundleName)
	{
		StartLoading(mSceneNames);
	}

	public void Update(float deltaTime)
	{
		switch (mState)
		{
		case eState.StartLoading:
			mOperation = Resources.UnloadUnusedAssets();
			mState = eState.UnloadingCurrentScene;
			break;
		case eState.UnloadingCurrentScene:
			if (mOperation == null || mOperation.isDone)
			{
				mOperation = Application.LoadLevelAsync(mSceneNames[0]);
				mSceneIndex = 0;
				mState = eState.Loading;
			}
			break;
		case eState.Loading:
			if (mOperation.isDone)
			{
				mSceneIndex++;
				if (mSceneIndex < mSceneNames.Count)
				{
					mOperation = Application.LoadLevelAdditiveAsync(mSceneNames[mSceneIndex]);
				}
				else
				{
					mOperation = null;
					mState = eState.Finished;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Fraction of the listed scenes loaded, from 0 to 1.
	/// </summary>
	public float GetProgress()
	{
		if (mState == eState.Finished || mState == eState.Idle)
		{
			return 1f;
		}
		if (mState != eState.Loading || mSceneNames.Count == 0)
		{
			return 0f;
		}
		return (mSceneIndex + mOperation.progress) / mSceneNames.Count;
	}

	public bool IsFinished()
	{
		return mState == eState.Finished;
	}

	public void SetIdle()
	{
		mState = eState.Idle;
	}

	public eState GetLoadState()
	{
		return mState;
	}
}
