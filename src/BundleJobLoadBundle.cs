/*
 * Loads a whole bundle as a queued job and reports only its name back. Start moves the job to
 * Running. When loading from bundles, it also asks AssetLoader to load the bundle with OnCompleted
 * as the callback. Otherwise the first Update calls OnCompleted directly, so the callback still
 * runs once and the job finishes.
 */
using UnityEngine;

public	class	BundleJobLoadBundle	:	BundleJob
{
	public	BundleJobLoadBundle
	(
		string					bundleName,
		string					bundlePath,
		string					assetPath,
		BundleManager.LoadBundleCallback	loadCallback,
		BundleHandle			bundleHandle,
		bool					bundleCompressed,
		BundleJob.AssetType		assetType
	)	:
	base( assetPath, bundleName, bundlePath, bundleCompressed, assetType )
	{
		mLoadCallback			=	loadCallback;
		mBundleHandle			=	bundleHandle;
	}

	public override void Start( BundleManager manager )
	{
		AddMessage(string.Format("Loading Bundle {0}...", BundleName));
		
		base.Start(manager);

		if( BundleManager.Instance.LoadAssetsFromBundles )
		{
			AssetLoader.Instance.LoadBundle(BundleName, BundlePath, OnCompleted, mBundleHandle, IsBundleCompressed() );
		}
	}

	public override void Update()
	{
		base.Update();
		
		if( BundleManager.Instance.LoadAssetsFromBundles == false )
		{
			OnCompleted();
		}
	}

	private void OnCompleted()
	{
		float startTime = Time.realtimeSinceStartup;
		
		DebugLog.Print( string.Format( "Running callback for {0}...", BundleName ) );

		mLoadCallback( BundleName );
		
		DebugLog.Print( string.Format( "Ran callback for {0}.", BundleName ) );

		float elapsed = Time.realtimeSinceStartup - startTime;

		// This static total is kept apart from the asset job's total, so it covers only bundle-job
		// callbacks.
		sTotalCallbackTime += elapsed;

		HdDebug.Log( string.Format( "{0} callback time: {1:0.00}. Total: {2:0.00}", BundleName, elapsed, sTotalCallbackTime ) );

		SetFinished();
	}

	private	BundleManager.LoadBundleCallback	mLoadCallback;
	private					BundleHandle				mBundleHandle;

	static float sTotalCallbackTime;
}
