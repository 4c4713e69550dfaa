// Stand-in for the engine's Application: the Android player's facts (the network as the host
// reports it, EngineHost.InternetReachability; not the editor; the URLs it is asked to open are
// kept in EngineHost.OpenedUrls),
// folders set by EngineHost, and level loading (levels are not written: loading one destroys the
// objects not kept by DontDestroyOnLoad and lets the host build the level's objects).
using System;
using System.Collections.Generic;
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
		private static string s_LoadedLevelName = string.Empty;

		private static int s_LoadedLevel = -1;

		private sealed class PendingLoad
		{
			public string Name;

			public bool Additive;

			public AsyncOperation Operation;
		}

		private static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();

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

		public static NetworkReachability internetReachability
		{
			get { return EngineHost.InternetReachability; }
		}

		public static string unityVersion
		{
			get { return "4.x stand-in"; }
		}

		public static int targetFrameRate { get; set; } = -1;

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

		// The player's own call that extracts a streaming asset from the package into
		// streamingAssetsPath (overwriting a copy already there when asked). The package's files are
		// under EngineHost.PackagedStreamingAssetsFolder; when the host sets none, the streaming
		// assets are used in place and nothing is copied.
		public static void PreCacheStreamingAssets(string path, bool overwrite)
		{
			string target = Path.Combine(streamingAssetsPath, path);
			string package = EngineHost.PackagedStreamingAssetsFolder;
			string source = package == null ? null : Path.Combine(package, path);
			if (source != null && File.Exists(source) && (overwrite || !File.Exists(target)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(source, target, true);
			}
			else if (!File.Exists(target))
			{
				Debug.LogWarning("Streaming asset not found: " + path);
			}
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
			EngineHost.OpenedUrls.Add(url);
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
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

		// Loads happen in turn at the end of the frame.
		private static AsyncOperation Queue(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			if (name == null)
			{
				op.m_Done = true;
				return op;
			}
			s_Pending.Add(new PendingLoad { Name = name, Additive = additive, Operation = op });
			return op;
		}

		internal static void RunPendingLoad()
		{
			while (s_Pending.Count > 0 && s_Pending[0].Operation.allowSceneActivation)
			{
				PendingLoad load = s_Pending[0];
				s_Pending.RemoveAt(0);
				int index = EngineHost.Levels.IndexOf(load.Name);
				if (index < 0)
				{
					EngineHost.Levels.Add(load.Name);
					index = EngineHost.Levels.Count - 1;
				}
				if (!load.Additive)
				{
					foreach (GameObject go in GameObject.SceneObjects())
					{
						if (!go.m_Destroyed && (object)go.transform.parent == null && !go.m_DontDestroyOnLoad)
						{
							go.DestroyTree();
						}
					}
					s_LoadedLevelName = load.Name;
					s_LoadedLevel = index;
					Time.s_LevelLoadTime = Time.s_Time;
				}
				EngineHost.RaiseLevelLoading(load.Name);
				load.Operation.m_Done = true;
				if (!load.Additive)
				{
					EngineHost.SendToAll("OnLevelWasLoaded", index);
				}
			}
		}

		internal static void ResetLevel()
		{
			s_LoadedLevelName = string.Empty;
			s_LoadedLevel = -1;
			s_Pending.Clear();
		}
	}
}
