/*
 * Loads a text asset as a queued job. It takes the same two steps as the asset job: the bundle
 * first, then the asset from it. It differs by owning its BundleHandle: Start creates one for the
 * asset path when loading from bundles, and Finish releases and clears it after the callback and
 * SetFinished. BundleManager uses this job to read its JSON map files before any map exists,
 * passing the bundle name and path in directly.
 */
using UnityEngine;

using System;

public class BundleJobLoadText : BundleJob
{
	public BundleJobLoadText( string bundleName, string bundlePath, string assetPath, BundleManager.LoadAssetCallback loadCallback, bool bundleCompressed, BundleJob.AssetType assetType ) :
	base( assetPath, bundleName, bundlePath, bundleCompressed, assetType )
	{
		mAsset = null;
		mLoadCallback = loadCallback;

		AddMessage( string.Format( "Created load text asset job {0}({1})", assetPath, bundleName ) );
	}

	public override void Start( BundleManager manager )
	{
		AddMessage( string.Format( "Loading asset {0}...", AssetPath ) );

		base.Start( manager );

		mFullPath = "Assets/Resources/" + AssetPath;

		if( BundleManager.Instance.LoadAssetsFromBundles )
		{
			// Start may run only once per job, so no handle should exist yet.
			HdDebug.Assert( mBundleHandle == null );
			mBundleHandle = new BundleHandle( AssetPath );
			
			// launch the request to download the bundle
	
			// but check the basic info first
			HdDebug.Assert( !string.IsNullOrEmpty( BundleName ), string.Format( "Invalid bundle name for asset {0}", AssetPath ) );
			// Initialise fills these from the maps when they were not passed in. The map-loading
			// jobs pass both, so they never need the maps.
			HdDebug.Assert( !string.IsNullOrEmpty( BundlePath ), string.Format( "Invalid bundle path for asset {0}", AssetPath ) );

			AssetLoader.Instance.LoadBundle(BundleName, BundlePath, OnBundleDownloaded, mBundleHandle, IsBundleCompressed() );

		}

	}

	public override void Update()
	{
		base.Update();

		if( BundleManager.Instance.LoadAssetsFromBundles == false )
		{
			string loadPathNoExtension = System.IO.Path.ChangeExtension( AssetPath, null );

			UnityEngine.Object asset = null;
			asset = HdResources.Load( loadPathNoExtension, null );
			
			Finish( asset );
		}
	}

	private void OnBundleDownloaded()
	{
		AssetLoader.Instance.LoadAssetFromBundle( mFullPath, BundleName, OnCompleted, mBundleHandle );
	}

	private void OnCompleted( UnityEngine.Object asset )
	{
		Finish( asset );
	}

	private void Finish( UnityEngine.Object asset )
	{
		HdDebug.Assert( asset != null, string.Format( "Failed to load {0} from bundle '{1}'.", AssetPath, BundleName ) );

		mAsset = asset;

		DebugLog.Print( string.Format( "Running callback for {0}...", AssetPath ) );

		float startTime = Time.realtimeSinceStartup;

		mLoadCallback( mAsset, AssetPath );
		
		DebugLog.Print( string.Format( "Ran callback for {0}.", AssetPath ) );

		float elapsed = Time.realtimeSinceStartup - startTime;

		sTotalCallbackTime += elapsed;

		SetFinished();

		// A handle exists only on the bundle path; on the Resources path Start never made one, so
		// nothing is released.
		if( mBundleHandle != null )
		{
			mBundleHandle.Release();
			mBundleHandle = null;
		}
	}

	UnityEngine.Object mAsset;

	BundleJob.eState mState;

	string mFullPath;
	BundleManager.LoadAssetCallback mLoadCallback;

	static float sTotalCallbackTime;

	BundleHandle mBundleHandle;
}
