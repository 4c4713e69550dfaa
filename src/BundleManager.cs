/*
 * Runs asset and bundle loading through one BundleManager and two JSON-backed maps.
 * HdBundleMapData maps asset paths to owning bundle names and bundle names to paths, and
 * HdPackageMapData maps package names to file lists. Both are filled from text delivered to
 * OnDataLoaded by a load-text job. BundleManager queues jobs; once SetSystemUpdateFinished sets it
 * Running, each Update steps current jobs through Initialise, Start and Update and moves queued
 * jobs into at most four current slots. Jobs that still need bundle details wait in Initialise
 * until IsReady reports both maps loaded.
 */
using System.Collections.Generic;

using UnityEngine;

// bundles loaded from server
// bundles loaded from resource
//  bundles loaded from cache
//  bundles from streaming asset path in disk
//  bundles from resource in build.

using System.Text;

// class to manage package file data. loaded from BundleData/BundleMaps/PackageMap.json.txt - compiled from json files
public class HdPackageMapData
{
	public class PackageData
	{
		public PackageData( string[] data )
		{
			// copy the strings in.
			mFileList = new List<string>( data );
		}
		public	List<string>	FileList
		{
			get { return mFileList; }
		}

		private	List<string>	mFileList;
	}

	public HdPackageMapData()
	{
		mPackageMap	  = new Dictionary<string, PackageData>();
		
		mIsLoaded = false;
	}

	public	PackageData		GetPackageData( string packageName )
	{
		PackageData package = null;
		// Keys are stored lower-cased, so the lookup lower-cases the name too; a null name throws
		// on ToLower.
		if( !mPackageMap.TryGetValue( packageName.ToLower(), out package ) )
		{
			return null;
		}

		return package;
	}

	public List<string>		GetPackageFileList( string packageName )
	{
		if( mPackageMap != null )
		{
			PackageData package = GetPackageData( packageName );

			if( package != null )
			{
				return package.FileList;
			}
		}
		
		return null;
	}


	public List<PackageData>		GetPackageList()
	{
		if( mPackageMap != null )
		{
			// Each call returns a new list, so callers can change it without touching the map.
			return new List<PackageData>( mPackageMap.Values );
		}

		return null;
	}

	/// <summary>
	/// Linear search through every package's files with an exact, case-sensitive compare; returns
	/// the first matching package key, or null when no package lists the file.
	/// </summary>
	public	string	GetPackageNameForFile( string filePath )
	{
		foreach( KeyValuePair< string, PackageData> entry in mPackageMap )
		{
			// get the filenames
			string[] filenames = entry.Value.FileList.ToArray();

			foreach( string filename in filenames )
			{
				if( filename == filePath )
				{
					return entry.Key;
				}
			}
		}

		return null;
	}

	public void		OnDataLoaded( System.Object data, string filePath )
	{
		TextAsset txtAsset = data as TextAsset;
		
		HdDebug.Assert( txtAsset != null );
		
		// The flag is set only after parsing, so IsLoaded stays false until the map is filled.
		LoadedFromJson( txtAsset.bytes );
		
		mIsLoaded = true;
	}
	
	public bool		IsLoaded()
	{
		return mIsLoaded;
	}

	private bool		LoadedFromJson ( byte [] bytes )
	{
		string strJson = System.Text.Encoding.UTF8.GetString( bytes ); // this is for JsonFx
		
		JsonFx.Json.JsonReaderSettings settings = new JsonFx.Json.JsonReaderSettings();
		settings.AllowNullValueTypes = true;
		JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader( strJson, settings );
		
		Dictionary<string, System.Object> data = null;
		
		try
		{
			// A parse failure is logged as a warning and leaves data null, which the assert below
			// reports.
			data = reader.Deserialize() as Dictionary<string, System.Object>;
		}
		catch( System.Exception e )
		{
			data = null;
			HdDebug.Warning( e.ToString() );
		}
		
		HdDebug.Assert( data != null );
		
		// Each entry under "packages" becomes a PackageData keyed by its lower-cased name, built
		// from the value cast to a string array.
		Dictionary<string, System.Object> packages = data["packages"] as Dictionary<string, System.Object>;
		HdDebug.Assert( packages != null );
		
		foreach( KeyValuePair<string, System.Object> entry in packages )
		{
			if( !mPackageMap.ContainsKey( entry.Key ))
			{
				PackageData package = new PackageData( entry.Value as string[] );

				mPackageMap.Add( entry.Key.ToLower(), package );
			}
		}
			
		return true;
	}
		
	private Dictionary<string, PackageData>	mPackageMap;
	
	private	bool					mIsLoaded;
}

// class to manage bundle file data. loaded from BundleData/BundleMaps/FileMap.json.txt - compiled from json files
public class HdBundleMapData
{
	public HdBundleMapData()
	{
		mBundleMap	  = new Dictionary<string, string>();
		mBundlePathDict  = new Dictionary<string, string>();
		
		mIsLoaded = false;
	}

	public	string	GetBundlePath( string bundleName )
	{
		string bundlePath = null;
		// Lower-cases the name to match the keys stored lower-cased in LoadedFromJson.
		if( !mBundlePathDict.TryGetValue(bundleName.ToLower(), out bundlePath ) )
		{
			return null;
		}
		
		return bundlePath;
	}

	public	string	GetOwningBundle( string filePath )
	{
		string bundle = null;
		// File paths are matched case-insensitively this way, so "UI/Icon.png" and "ui/icon.png"
		// find the same bundle.
		if( !mBundleMap.TryGetValue( filePath.ToLower(), out bundle ) )
		{
			return null;
		}
		
		return bundle;
	}


	public	List<string>		GetFileList()
	{
		if( mBundleMap != null )
		{
			return new List<string>( mBundleMap.Keys );
		}
		
		return null;
	}

	public	List<string>		GetBundleList()
	{
		if( mBundleMap != null )
		{
			// Built from the values, so a bundle appears once per file it owns; duplicates are
			// kept.
			return new List<string>( mBundleMap.Values );
		}
		
		return null;
	}

	public void		OnDataLoaded( System.Object data, string filePath )
	{
		TextAsset txtAsset = data as TextAsset;
		
		HdDebug.Assert( txtAsset != null );
		
		LoadedFromJson( txtAsset.bytes );
		
		mIsLoaded = true;
	}
	
	public bool		IsLoaded()
	{
		return mIsLoaded;
	}

	private bool		LoadedFromJson ( byte [] bytes )
	{
		string strJson = System.Text.Encoding.UTF8.GetString( bytes ); // this is for JsonFx
		
		JsonFx.Json.JsonReaderSettings settings = new JsonFx.Json.JsonReaderSettings();
		settings.AllowNullValueTypes = true;
		JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader( strJson, settings );

		Dictionary<string, System.Object> data = null;
		
		try
		{
			data = reader.Deserialize() as Dictionary<string, System.Object>;
		}
		catch( System.Exception e )
		{
			data = null;
			HdDebug.Warning( e.ToString() );
		}
		
		HdDebug.Assert(  data != null );
				
		// "files" maps each asset path to its bundle name; keys are lower-cased and values are
		// stored through ToString.
		Dictionary<string, System.Object> files = data[ "files" ] as Dictionary<string, System.Object>;
		HdDebug.Assert( files != null );
		
		foreach( KeyValuePair<string, System.Object> entry in files ) 
		{
			if( !mBundleMap.ContainsKey( entry.Key ))
			{
				mBundleMap.Add( entry.Key.ToLower(), entry.Value.ToString() );
			}
		}
		
		// "paths" maps each bundle name to its path without the bundle extension; callers such as
		// BundleJob.Initialise append HdBundleConfigData.BundleFileExtension.
		Dictionary<string, System.Object> paths = data[ "paths" ] as Dictionary<string, System.Object>;
		HdDebug.Assert( paths != null );
		foreach( KeyValuePair<string, System.Object> entry in paths ) 
		{
			// There is no duplicate check here, so the same lower-cased bundle name twice makes
			// Add throw. Lookups in GetBundlePath lower-case the name.
			mBundlePathDict.Add( entry.Key.ToLower(), entry.Value.ToString() );
		}
		
		return true;
	}
		
	private Dictionary<string, string>		mBundleMap;
	private Dictionary<string, string>		mBundlePathDict;
	
	private	bool							mIsLoaded;
}

//====================================================================================
/// <summary>
/// High level class to manage asset loading. This is the way to load assets.
/// <para/>
/// The singleton BundleManager will provide single link access for programmers. 
/// It also will contain any data needed to manage the piece meal downloading of remote bundles.
/// </summary>

public class BundleManager : MonoBehaviour
{
	/// <summary>
	/// In WaitingForUpdate every job stays queued; Running lets Update process jobs each frame.
	/// </summary>
	private enum eState
	{
		WaitingForUpdate,
		Running,
	}

	public static BundleManager Instance
	{
		get { return sInstance; }
	}

	public bool LoadAssetsFromBundles
	{
		get { return mLoadAssetsFromBundles; }
	}

	public bool LoadFromServer
	{
		get { return mLoadFromServer; }
	}

	public int DoneJobCount
	{
		get { return mDoneJobCountForLoad;  }
		set { mDoneJobCountForLoad = value; }
	}

	public int ActualJobCountForLoad
	{
		get { return mActualJobCountForLoad;  }
	}
	
	public int PresumedJobCountForLoad
	{
		get { return mPresumedJobCountForLoad;  }
		set { mPresumedJobCountForLoad = value; }
	}

	private void AddMessage(string text)
	{
	}

	void Awake()
	{
		// Only the first instance becomes the singleton; later ones stop here, so their lists stay
		// null, and Start, Update and OnDestroy ignore them.
		if( sInstance != null )
		{
			return;
		}

		sInstance = this;
		
		// Bundles are always used after Awake; only server loading follows
		// HdConfigData.LoadDataFromServer.
		mLoadAssetsFromBundles = true;
		mLoadFromServer = true;

		// pick up the load from server setting from configdata
		if( !HdConfigData.LoadDataFromServer )
		{
			mLoadFromServer = false;
		}

		mState = eState.WaitingForUpdate;
		
		mCurrentJobs	= new List<BundleJob>();
		mJobQueue	= new List<BundleJob>();
		// At most four jobs are current at once, and ProcessJobs fills free slots from the queue.
		mMaxConcurrentJobs = 4;
	}

	public void Initialize()
	{
		BundleJob.DebugInitialise();

		// Both maps sit in the same "bundlemaps" bundle. Its path is passed directly so these jobs
		// skip the map lookups in Initialise, which could not succeed before the maps load.
		if( mLoadAssetsFromBundles )
		{
			string bundlemapsBundleName = "bundlemaps";
			string bundlePath = string.Format( "local/{0}{1}", bundlemapsBundleName, HdBundleConfigData.BundleFileExtension );
			
			// load the file map
			mBundleMapData = new HdBundleMapData();
			// LoadTextAsyncInternal queues this job without going through AddJobAndIncLoadCount,
			// so the map loads are not counted toward ActualJobCountForLoad.
			LoadTextAsyncInternal(  bundlemapsBundleName, bundlePath, "BundleData/BundleMaps/FileMap.json.txt" ,
									mBundleMapData.OnDataLoaded, BundleJob.AssetType.Misc );
		
			// load the package map
			LoadTextAsyncInternal(  bundlemapsBundleName, bundlePath, "BundleData/BundleMaps/PackageMap.json.txt" ,
									Singleton<PackageDataManager>.Instance.PackageMapData.OnDataLoaded, BundleJob.AssetType.Misc );
		}
	}

	void Start()
	{
		if( this != sInstance )
		{
			return;
		}
	}

	void OnDestroy()
	{
		if( this != sInstance )
		{
			return;
		}

		sInstance = null;
	}

	/// <summary>
	/// Synchronous method, use this method to load an asset.    
	/// <para/>
	/// If we are NOT loading assets from asset bundles (ie in the editor )
	/// we do a synchronous load through HdResources.
	/// <para/>
	/// If we are loading assets from bundles, the asset is loaded from its owning bundle through the AssetLoader.
	/// </summary>
	public Object LoadAsset( string assetPath, BundleHandle bundleHandle, BundleJob.AssetType assetType )
	{
		Object asset = null;

		// On the bundle path, GetOwningBundle asserts IsReady, so the maps must already be loaded
		// before this synchronous call.
		if( BundleJob.LoadAssetsFromBundles( assetType ) )
		{
			// get the bundle is
			string bundleName = GetOwningBundle( assetPath.ToLower() );

			// Combine gives "Assets/Resources/ui/icon.png", the same form the load jobs use for
			// mFullPath.
			string loadPath = System.IO.Path.Combine( "Assets/Resources", assetPath );

			asset = AssetLoader.Instance.LoadAsset( loadPath, bundleName, bundleHandle );
		}
		else
		{
			string loadPathNoExtension = HdUtils.GetFilePathWithoutExtension( assetPath );

			asset = HdResources.Load( loadPathNoExtension, null );

		}

		return asset;
	}
	
	public void LoadTextAsync(string assetPath, LoadAssetCallback loadCallback, BundleJob.AssetType assetType )
	{
		// The null bundle name and path make Initialise look both up from the maps once IsReady is
		// true.
		BundleJobLoadText job = new BundleJobLoadText( null, null, assetPath, loadCallback, false, assetType  );
		AddJobAndIncLoadCount(job);
	}

	public void LoadAssetAsync(string assetPath, LoadAssetCallback loadCallback, BundleHandle bundleHandle, BundleJob.AssetType assetType )
	{
		BundleJobLoadAsset job = new BundleJobLoadAsset( null, null, assetPath, loadCallback, bundleHandle, false, assetType  );
		AddJobAndIncLoadCount( job );
	}
	
	public void LoadSceneBundleAsync(string sceneName, LoadBundleCallback loadCallback, BundleHandle bundleHandle, BundleJob.AssetType assetType )
	{
		// Right now convert them all to legacy .unity here.
		string assetPath = sceneName.ToLower() + ".unity";
	
		// Of all the jobs this class creates, only scene bundle jobs are marked compressed.
		BundleJobLoadBundle job = new BundleJobLoadBundle( null, null, assetPath, loadCallback, bundleHandle, true, assetType );
		AddJobAndIncLoadCount( job );
	}
	// used to preload all assets in a bundle before loading any views that will try to load them.
	public void LoadBundleAsync(string bundleName, LoadBundleCallback loadCallback, BundleHandle bundleHandle, BundleJob.AssetType assetType )
	{
		HdDebug.Assert( mLoadAssetsFromBundles == true, "should not call this if not loading from bundles" );

		AddMessage(string.Format("Loading bundle: {0}", bundleName));

		// The name is given but not the path, so Initialise fills in only the path; the job has no
		// asset path.
		BundleJobLoadBundle job = new BundleJobLoadBundle( bundleName, null, null, loadCallback, bundleHandle, false, assetType );
		AddJobAndIncLoadCount( job );
	}

	public void SetSystemUpdateFinished()
	{
		// Call this once, while still waiting; until then no queued job runs, including the map
		// loads queued by Initialize.
		HdDebug.Assert( mState == eState.WaitingForUpdate );
		mState = eState.Running;
	}

	void Update()
	{
		if( this != sInstance )
		{
			return;
		}

		switch(mState)
		{
			case eState.WaitingForUpdate:
			break;

			case eState.Running:
				ProcessJobs();
			break;
		}

	}

	public bool IsBusy()
	{
		return ( mCurrentJobs.Count > 0 || mJobQueue.Count > 0 );
	}

	// jobs are doing stuff that requires the Package and File maps to be loaded
	public bool IsReady()
	{
		// Reports ready when Initialize never created a bundle map, since then there is nothing to
		// wait for; otherwise both the file map and the package map must be loaded.
		return ( mBundleMapData == null || ( mBundleMapData.IsLoaded() && Singleton<PackageDataManager>.Instance.PackageMapData.IsLoaded() ) );
	}

	private void ProcessJobs()
	{
		// First pass steps each current job by its state. An Idle job whose Initialise returns
		// false stays Idle and retries on the next frame.
		for( int i = 0; i < mCurrentJobs.Count; i++ )
		{
			BundleJob job = mCurrentJobs[i];
			switch( job.State )
			{
				case BundleJob.eState.Idle:
				{
					if( job.Initialise( this ) )
					{
						job.Start( this );
					}
				}
				break;
				
				case BundleJob.eState.Running:
				{
					job.Update();
				}
				break;
				
				case BundleJob.eState.Finished:
				{
					// remove the job so can update th emain loop.
					mCurrentJobs.Remove( job );
					// Removing the job shifts later jobs down one slot, so i steps back to visit
					// the job that moved into it. A job is removed on the frame after it finishes.
					i--;
					break;
				}
			}
		}
		
		// Counts free slots, capped by queue size: with 3 current and 5 queued, one job moves
		// over; with 0 current and 2 queued, both move.
		int MaxStarting = mMaxConcurrentJobs - mCurrentJobs.Count;
		
		if( MaxStarting > mJobQueue.Count )
		{
			MaxStarting = mJobQueue.Count;
		}
		
		for( int i=0; i < MaxStarting; i++ )
		{
			BundleJob job = mJobQueue[0];
			
			// A blocking job waits at the head of the queue until no job is current, and the jobs
			// behind it wait with it because they are always taken from index 0.
			if( job.IsBlocking() && mCurrentJobs.Count > 0 )
			{
				break;
			}
			
			// Moved jobs are not stepped until the next ProcessJobs pass.
			mJobQueue.Remove( job );
			mCurrentJobs.Add( job );
		}

		// unbundle things we don't need to keep it tight in low memory device.
		AssetLoader.Instance.RemoveUnusedBundles();
	}

	private void LoadTextAsyncInternal(string bundleName, string bundlePath, string assetPath, LoadAssetCallback loadCallback, BundleJob.AssetType assetType )
	{
		BundleJobLoadText job = new BundleJobLoadText( bundleName, bundlePath, assetPath, loadCallback, false, assetType  );
		// Goes straight into the queue without raising ActualJobCountForLoad.
		mJobQueue.Add(job);
	}

	public bool IsBundlePresentForAsset( string pathWithExtension )
	{
		HdDebug.Assert(!string.IsNullOrEmpty(pathWithExtension));

		// The path keeps its extension here; the map lower-cases it before lookup.
		string bundleName = Instance.GetOwningBundle( pathWithExtension );

		HdDebug.Assert( !string.IsNullOrEmpty( bundleName ) , "Bundle not found for :" + pathWithExtension);

		string bundlePath = string.Format( "{0}{1}", Instance.GetBundlePath( bundleName ), HdBundleConfigData.BundleFileExtension );

		// The key is ServerBundleFolder, then "/", then the bundle path with its extension; this
		// string is what the cache manifest is checked for.
		string bundleKey = string.Format( "{0}/{1}", HdBundleConfigData.ServerBundleFolder, bundlePath );

		return Singleton<CacheManager>.Instance.IsFilePresentInLocalManifest( bundleKey );
	}

	/// <summary>
	/// Appends the extension before the lookup. After an assert, it returns string.Empty when the
	/// path is empty or no bundle owns it.
	/// </summary>
	public string GetBundleKeyForAssetPath(string assetPath , string extension )
	{
		string bundleKey = string.Empty;

		if(!string.IsNullOrEmpty(assetPath))
		{
			assetPath += extension;
			string bundleName = Instance.GetOwningBundle( assetPath );
			
			if( !string.IsNullOrEmpty( bundleName ) )
			{ 
				string bundlePath = string.Format( "{0}{1}", Instance.GetBundlePath( bundleName ), HdBundleConfigData.BundleFileExtension );
				
				bundleKey = string.Format( "{0}/{1}", HdBundleConfigData.ServerBundleFolder, bundlePath );
			}
		}

		HdDebug.Assert( !string.IsNullOrEmpty( bundleKey ),  " cannot find bundle path for " + assetPath );
		
		return bundleKey;
	}
	
	public string GetOwningBundle( string assetPath )
	{
		if( !mLoadAssetsFromBundles ) return null;
		
		// if this fires then we are trying to load via bundles before BundleMap json has been loaded.
		if( mBundleMapData == null ) Debug.LogError( assetPath );

		// IsReady is also true when no map was created, in which case the lookup below is made on
		// a null map.
		HdDebug.Assert( IsReady() );
		
		string owningBundle = mBundleMapData.GetOwningBundle( assetPath );

		return owningBundle;
	}

	public string GetBundlePath( string bundleName )
	{
		if( !mLoadAssetsFromBundles ) return null;

		HdDebug.Assert( IsReady() );

		string bundlePath = mBundleMapData.GetBundlePath( bundleName );

		return bundlePath;
	}

	public void CloseAll()
	{
		// clear all bundles
		AssetLoader loader = AssetLoader.Instance;
		loader.UnLoadBundles( false );
	}

	/// <summary>
	/// Starts a new load phase. Done jobs count up in BundleJob.SetFinished and actual jobs in
	/// AddJobAndIncLoadCount, so the done count can be compared against the actual count or the
	/// presumed estimate.
	/// </summary>
	public void ClearLoadJobCounts( int presumedCount )
	{
		mActualJobCountForLoad = 0;
		mDoneJobCountForLoad = 0;
		mPresumedJobCountForLoad = presumedCount;
	}

	private void AddJobAndIncLoadCount( BundleJob job )
	{
		mActualJobCountForLoad++;
		mJobQueue.Add( job );
	}

	public void DebugPrint()
	{
		AssetLoader loader = AssetLoader.Instance;
		loader.DebugPrint();
	}

	public delegate void	LoadAssetCallback( Object obj, string assetPath );
	public delegate void	LoadBundleCallback( string bundleName );

	private static				BundleManager	sInstance;

	private int					mMaxConcurrentJobs;
	/// <summary>
	/// Holds jobs in any state; finished jobs stay here until the next ProcessJobs pass removes
	/// them.
	/// </summary>
	private	List<BundleJob>		mCurrentJobs;
	/// <summary>
	/// Worked in order; only the head is ever taken.
	/// </summary>
	private	List<BundleJob>		mJobQueue;

	private eState				mState;

	private	bool				mLoadAssetsFromBundles;
	private bool				mLoadFromServer;

	private	HdBundleMapData		mBundleMapData;

	private int                 mActualJobCountForLoad;
	private int					mDoneJobCountForLoad;
	/// <summary>
	/// This default estimate of jobs per load stays in place until ClearLoadJobCounts or the setter
	/// replaces it.
	/// </summary>
	private int					mPresumedJobCountForLoad = 85;
}
