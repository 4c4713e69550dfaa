// Stand-in for the engine's Application: the Android player's facts (no network, not the editor),
// folders set by EngineHost, and level loading (levels are not written: loading one destroys the
// objects not kept by DontDestroyOnLoad and lets the host build the level's objects).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		private static LogCallback s_LogCallback;

		private static string s_LoadedLevelName = string.Empty;

		private static int s_LoadedLevel = -1;

		private static string s_PendingLevel;

		private static bool s_PendingAdditive;

		private static AsyncOperation s_PendingOperation;

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isMobilePlatform
		{
			get { return true; }
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.NotReachable; }
		}

		public static string unityVersion
		{
			get { return "4.x stand-in"; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static string dataPath
		{
			get { return Path.Combine(EngineHost.ProjectFolder, "Assets"); }
		}

		public static string streamingAssetsPath
		{
			get { return EngineHost.StreamingAssetsFolder; }
		}

		public static string persistentDataPath
		{
			get { return Folder(EngineHost.PersistentDataFolder); }
		}

		public static string temporaryCachePath
		{
			get { return Folder(EngineHost.TemporaryCacheFolder); }
		}

		private static string Folder(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}

		// The player's own call that extracts a streaming asset from the package so that it can be
		// read as a file under streamingAssetsPath; here the streaming assets are already plain files.
		public static void PreCacheStreamingAssets(string path, bool overwrite)
		{
			if (!File.Exists(Path.Combine(streamingAssetsPath, path)))
			{
				Debug.LogWarning("Streaming asset not found: " + path);
			}
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			s_LogCallback = handler;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = s_LogCallback;
			if (handler != null)
			{
				handler(condition, stackTrace, type);
			}
		}

		// Levels

		public static string loadedLevelName
		{
			get { return s_LoadedLevelName; }
		}

		public static int loadedLevel
		{
			get { return s_LoadedLevel; }
		}

		public static int levelCount
		{
			get { return EngineHost.Levels.Count; }
		}

		public static bool isLoadingLevel
		{
			get { return s_PendingLevel != null; }
		}

		public static void LoadLevel(int index)
		{
			Queue(LevelName(index), false);
		}

		public static void LoadLevel(string name)
		{
			Queue(name, false);
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			return Queue(LevelName(index), false);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return Queue(levelName, false);
		}

		public static void LoadLevelAdditive(int index)
		{
			Queue(LevelName(index), true);
		}

		public static void LoadLevelAdditive(string name)
		{
			Queue(name, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(int index)
		{
			return Queue(LevelName(index), true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return Queue(levelName, true);
		}

		private static string LevelName(int index)
		{
			if (index < 0 || index >= EngineHost.Levels.Count)
			{
				Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			return EngineHost.Levels[index];
		}

		// The load happens at the end of the current frame.
		private static AsyncOperation Queue(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			if (name == null)
			{
				op.m_Done = true;
				return op;
			}
			if (s_PendingOperation != null)
			{
				s_PendingOperation.m_Done = true;
			}
			s_PendingLevel = name;
			s_PendingAdditive = additive;
			s_PendingOperation = op;
			return op;
		}

		internal static void RunPendingLoad()
		{
			if (s_PendingLevel == null || !s_PendingOperation.allowSceneActivation)
			{
				return;
			}
			string name = s_PendingLevel;
			bool additive = s_PendingAdditive;
			AsyncOperation op = s_PendingOperation;
			s_PendingLevel = null;
			s_PendingOperation = null;
			int index = EngineHost.Levels.IndexOf(name);
			if (index < 0)
			{
				EngineHost.Levels.Add(name);
				index = EngineHost.Levels.Count - 1;
			}
			if (!additive)
			{
				foreach (GameObject go in GameObject.SceneObjects())
				{
					if (!go.m_Destroyed && (object)go.transform.parent == null && !go.m_DontDestroyOnLoad)
					{
						go.DestroyTree();
					}
				}
				s_LoadedLevelName = name;
				s_LoadedLevel = index;
				Time.s_LevelLoadTime = Time.s_Time;
			}
			EngineHost.RaiseLevelLoading(name);
			op.m_Done = true;
			if (!additive)
			{
				EngineHost.SendToAll("OnLevelWasLoaded", index);
			}
		}

		internal static void ResetLevel()
		{
			s_LoadedLevelName = string.Empty;
			s_LoadedLevel = -1;
			s_PendingLevel = null;
			s_PendingOperation = null;
		}
	}
}
