/*
 * Loads one asset as a queued job and passes it to the caller's callback. When loading from
 * bundles, Start asks AssetLoader to load the owning bundle with OnBundleDownloaded as its
 * callback, and that callback requests the asset by mFullPath with OnCompleted as its callback.
 * Otherwise the first Update loads the asset through HdResources. Both paths end in Finish, which
 * stores the asset, runs and times the callback, and marks the job finished.
 */
using UnityEngine;

using System;

public class BundleJobLoadAsset : BundleJob
{
	public BundleJobLoadAsset( string bundleName, string bundlePath, string assetPath, BundleManager.LoadAssetCallback loadCallback, BundleHandle bundleHandle, bool bundleCompressed, BundleJob.AssetType assetType ) :
	base( assetPath, bundleName, bundlePath, bundleCompressed, assetType )
	{
		mAsset = null;
		mLoadCallback = loadCallback;
		mBundleHandle = bundleHandle;

		AddMessage( string.Format( "Created load asset job {0}({1})", assetPath, bundlePath ) );
	}

	public override void Start( BundleManager manager )
	{
		AddMessage( string.Format( "Loading asset {0}...", AssetPath ) );

		base.Start( manager );

		// The bundle lookup uses the project path, so "ui/icon.png" becomes
		// "Assets/Resources/ui/icon.png".
		mFullPath = "Assets/Resources/" + AssetPath;

		if( BundleManager.Instance.LoadAssetsFromBundles )
		{
			AssetLoader.Instance.LoadBundle(BundleName, BundlePath, OnBundleDownloaded, mBundleHandle, IsBundleCompressed() );
		}
	}

	public override void Update()
	{
		base.Update();

		if( BundleManager.Instance.LoadAssetsFromBundles == false )
		{
			// Resources-style loads take paths without an extension, so "ui/icon.png" is loaded as
			// "ui/icon".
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
		HdDebug.Assert(asset != null, string.Format("Failed to load {0}.", AssetPath));

		mAsset = asset;

		float startTime = Time.realtimeSinceStartup;

		DebugLog.Print( string.Format( "Running callback for {0}...", AssetPath ) );

		mLoadCallback( mAsset, AssetPath );
		
		DebugLog.Print( string.Format( "Ran callback for {0}.", AssetPath ) );

		float elapsed = Time.realtimeSinceStartup - startTime;

		// This field is static, so it sums callback time over every asset job of this class, not
		// per job.
		sTotalCallbackTime += elapsed;

		HdDebug.Log( string.Format( "{0} callback time: {1:0.00}. Total: {2:0.00}", AssetPath, elapsed, sTotalCallbackTime ) );

		SetFinished();
	}

	UnityEngine.Object mAsset;

	string mFullPath;
	BundleManager.LoadAssetCallback mLoadCallback;

	static float sTotalCallbackTime;

	private BundleHandle mBundleHandle;
}
