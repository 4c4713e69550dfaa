using UnityEngine;

/// <summary>
/// Base for queued load work. BundleManager drives it Idle, then Running, then Finished, and drops
/// it from the current list once Finished.
/// </summary>
public class BundleJob
{
	public enum eState
	{
		Idle,
		Running,
		Finished,
	}

	public enum AssetType
	{
		Config = 0,
		Item,
		Character,
		Scene,
		Anim,
		Audio,
		Misc,
		Image,
		ITEM = Item,
		MODEL = Character,
	}

	public static void DebugInitialise()
	{
	}

	/// <summary>
	/// The asset type is not looked at, so every type follows the manager's single bundle setting.
	/// </summary>
	public static bool LoadAssetsFromBundles( BundleJob.AssetType assetType )
	{
		BundleManager manager = BundleManager.Instance;

		if( !manager.LoadAssetsFromBundles )
		{
			return false;
		}

		return true;
	}

	public BundleJob( string assetPath, string bundleName, string bundlePath, bool bundleCompressed, BundleJob.AssetType assetType )
	{
		// Ids come from a static counter that only grows, so each job made in the session gets a
		// different id.
		mJobId = sJobId++;
		mState = eState.Idle;

		mAssetPath = assetPath;
		mBundleName = bundleName;
		mBundlePath = bundlePath;
		mIsBundleCompressed = bundleCompressed;
		mAssetType = assetType;

		AddMessage( "Created." );
	}

	public bool LoadAssetsFromBundles()
	{
		return LoadAssetsFromBundles( mAssetType );
	}

	// returns if can go to Start.
	public virtual bool Initialise( BundleManager manager )
	{
		HdDebug.Assert( mState == eState.Idle );

		// not loading from bundles, we are in the editor
		if( !BundleManager.Instance.LoadAssetsFromBundles )
		{
			// yup we can go straight to start
			return true;
		}

		// they want to load from resources, in which case we don't need to worry about bundle details
		if( !this.LoadAssetsFromBundles() )
		{
			// we can go straight to start
			return true;
		}

		// info is all filled in
		if( mBundlePath != null && mBundleName != null )
		{
			return true;
		}

		// Names that must be looked up wait here, and the job stays Idle and is retried each frame
		// until both maps have loaded.
		if( !manager.IsReady() )
		{
			return false;
		}

		// fill in our bundle name by getting the bundle info via the asset info map
		if( mBundleName == null )
		{
			mBundleName = manager.GetOwningBundle( mAssetPath );
			// A missing entry comes back null. Only the assert reports it, so the path lookup
			// below then runs with a null bundle name.
			HdDebug.Assert( !string.IsNullOrEmpty( mBundleName ), string.Format( "Cannot find bundle for asset {0}.", mAssetPath ) );
		}

		// fill in our bundle path by getting it from the bundle info
		if( mBundlePath == null )
		{
			string bundleFilename = manager.GetBundlePath( mBundleName );
			HdDebug.Assert( !string.IsNullOrEmpty( bundleFilename ), string.Format( "Cannot find bundle path for bundle {0}.", mBundleName ) );
			// The map keeps paths without the extension, so it is added here to give the file name
			// to load.
			mBundlePath = string.Format( "{0}{1}", bundleFilename, HdBundleConfigData.BundleFileExtension );
		}

		return true;
	}

	public virtual void Start( BundleManager manager )
	{
		HdDebug.Assert( mState == eState.Idle );
		
		mState = eState.Running;
		
		AddMessage( "Starting..." );
	}

	public virtual void Update()
	{
		// Subclasses call this first, so Update on a job that is not Running trips the assert.
		HdDebug.Assert( mState == eState.Running );
	}
	
	public bool IsBlocking()
	{
		return mIsBlocking;
	}

	public bool IsBundleCompressed()
	{
		return mIsBundleCompressed;
	}

	public eState State
	{
		get { return mState;  }
	}

	public int JobId
	{
		get
		{
			return mJobId;
		}
	}

	public string AssetPath
	{
		get
		{
			return mAssetPath;
		}
	}

	public string BundleName
	{
		get
		{
			return mBundleName;
		}
	}

	public string BundlePath
	{
		get
		{
			return mBundlePath;
		}
	}

	protected void SetBlocking()
	{
		mIsBlocking = true;
	}

	protected void SetFinished()
	{
		// Finishing twice trips the assert and would also count the job twice towards the load
		// progress.
		HdDebug.Assert( mState == eState.Running );

		mState = eState.Finished;
				
		AddMessage( "Finished." );

		// Counted against ActualJobCountForLoad for load progress. ClearLoadJobCounts sets it back
		// to zero.
		BundleManager.Instance.DoneJobCount += 1;
	}

	protected void AddMessage(string text)
	{
	}

	static int sJobId;

		private string mAssetPath;
		private string mBundleName;
		private string mBundlePath;
		private eState mState;
		private int mJobId;
		private bool mIsBlocking;
		private bool mIsBundleCompressed;

		private AssetType mAssetType;
}
