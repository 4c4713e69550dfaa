using System;
using Zenmetor.Localization;
using UnityEngine;

/// <summary>
/// Owns the loading prefab. Visibility is tracked by whether mGUI exists, and hiding destroys the
/// prefab.
/// </summary>
public class LoadingScreen
{
	public enum DisplayMode
	{
		Simple,
		DetailedHunt,
	}
	
	public delegate void OnButtonPress();
	
	private GameObject mRootGameObject;
	private Transform mParentTransform;
	private LoadingScreen_GUI mGUI;
	private DisplayMode mDisplayMode;
	
	private float mSceneProgress = 0f;
	private float mDataProgress = 0f;
    private float mProgress = 0f;

	/// <summary>
	/// Constructor
	/// </summary>
	public LoadingScreen()
	{
		mDisplayMode = DisplayMode.Simple;
		Create();
	}

	/// <summary>
	/// Set the loading page's parent
	/// </summary>
	public void SetParent( Transform parent )
	{
		mParentTransform = parent;
		if ( mRootGameObject != null )
		{
			mRootGameObject.transform.parent = parent;
			mRootGameObject.transform.localPosition = new Vector3( 0.0f, 0.0f, -1000.0f );
			mRootGameObject.transform.localScale = Vector3.one;
		}
	}
	
	public void RefreshData()
	{
		mGUI.RefreshData();		
	}
	
	public void UpdateSceneProgress(float progress)
	{
		// The scene contributes 30% of the bar and data contributes 70%, so both finishing gives
		// 1.0. For example, scene 1.0 plus data 0.5 gives 0.3 + 0.35 = 0.65.
		mSceneProgress = progress * 0.3f;
		UpdateProgess ();
	}
	
	public void UpdateDataProgress(float progress)
	{
		mDataProgress = progress * 0.7f;
		UpdateProgess ();
	}

	private void UpdateProgess()
	{
		// Leave through the back gate, if we're not setup yet
		if(mGUI == null)
		{
			return;
		}

		float pos = mSceneProgress + mDataProgress;

			// Clamping with the current value as the minimum keeps the bar from ever moving
			// backwards.
			mProgress = Mathf.Clamp(pos, mProgress, 1.0f);
			mGUI.SetLoadingValue(mProgress);
	}
	
	/// <summary>
	/// Display Mode (default is Simple, so progress bar will appear as to whilst loading)
	/// </summary>
	public DisplayMode Mode
	{
		get { return mDisplayMode; }
		set { mDisplayMode = value; }
	}	
	
	/// <summary>
	/// Visibility
	/// NOTE: Loading screen will delete/create itself which will free resources if deleted and create them again.
	/// Just alter the visibility as required, don't attempt to fiddle with the animations though, unless you know what you're doing.
	/// </summary>
	public bool Visible
	{
		get
		{
			return mGUI != null;
		}
		
		set
		{
			bool curVis = mGUI != null;
			
			if (value == curVis)
			{
				return;
			}

			// this variable checking makes sure that we dont reset it when the game is still loading initial assets before the anchors are found.
			if(Main.Exists && Main.Instance.CanResetLoadingBundleCount)
			{              
				// reset the progress
				mProgress = 0f;
				mSceneProgress = 0f;
				mDataProgress = 0f;				
			}
			
			if (value)
			{
				Create();
			}
			else
			{
				Destroy();
			}
		}
	}
	
	private void Create()
	{
		// Create an instance of the loading screen prefab if it doesn't already exist
		if (mRootGameObject == null)
		{	
			// An existing LoadingRoot in the scene is reused before the prefab is instantiated.
			mRootGameObject = GameObject.Find("LoadingRoot");
			if ( mRootGameObject == null )
			{	
				mRootGameObject = GameObject.Instantiate(Resources.Load("Prefabs/LoadingScreen/LoadingRoot")) as GameObject;			
			}
			
			if ( mRootGameObject != null )
			{
				if ( mParentTransform != null )
				{
					SetParent( mParentTransform );
				}

				// Renamed so that the next Find("LoadingRoot") locates this instance rather than
				// the "(Clone)" name.
				mRootGameObject.name = "LoadingRoot";
				mGUI = mRootGameObject.GetComponent<LoadingScreen_GUI>();
			}
		}		
	}
	
	private void Destroy()
	{
		// Destroy the currently loaded loading screen prefab
		if (mGUI != null)
		{
			// The root is destroyed only when a GUI component was found on it.
			GameObject.Destroy(mRootGameObject);
		}
		mGUI = null;
		
		// Runs collection after dropping the prefab so its resources can be freed.
		Main.GC();
	}
}
