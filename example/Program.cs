// Does the engine's part and no more: points the engine stand-in at the project's assets and at a
// data folder, starts the stand-ins of the time server, the content server (serving the build's
// server copy of the bundles) and the game servers on this machine and reports the network
// reachable, creates the objects of the first scene (Fe_Bootup, or the scene named) with the game's
// own components that boot looks up, and runs frames until boot has finished and the game mode of
// the scene it chose exists. The game's own log lines show the way.
//
//   dotnet run --project example [-- [--keep-data] [<first scene>]]
//
// --keep-data keeps the data folder of the last run (persistent data, cache, streaming assets), so
// the saved profile is loaded instead of created. A first scene other than Fe_Bootup is one of
// SceneData.xml's (such as the debug LevelSelect), as when the engine's player starts at the scene
// open in the editor: the game boots from there and builds that scene's game mode.
using System;
using System.IO;
using System.Xml;
using UnityEngine;

public static class Program
{
	public const string FirstScene = "Fe_Bootup";

	public const int FrameLimit = 5000;

	// The layout of a mission scene's objects, shared by the mission scenes.
	public const string MissionLevel = "Levels/MissionLevel";

	public static int Main(string[] args)
	{
		bool keepData = Array.IndexOf(args, "--keep-data") >= 0;
		string firstScene = Array.Find(args, (string arg) => !arg.StartsWith("--")) ?? FirstScene;
		string dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
		SetUp(FindProjectFolder(AppContext.BaseDirectory), dataFolder, keepData);
		string profile = Path.Combine(EngineHost.PersistentDataFolder, Const.SaveFileName);
		bool hadProfile = File.Exists(profile);
		using (SntpServer timeServer = StartTimeServer())
		using (ContentServer contentServer = StartContentServer(Path.Combine(AppContext.BaseDirectory, "ContentServer")))
		using (GameServer gameServer = StartGameServer())
		{
			EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			int frames = Boot(FrameLimit, firstScene);
			if (frames < 0)
			{
				Console.WriteLine("Boot did not reach the game mode of its first scene in {0} frames.", FrameLimit);
				return 1;
			}
			if (EngineHost.Exceptions.Count > 0)
			{
				Console.WriteLine("Boot finished with {0} exceptions thrown by scripts.", EngineHost.Exceptions.Count);
				return 1;
			}
			Console.WriteLine("Boot finished in {0} frames: scene {1}, game mode {2}; profile {3} {4}.", frames, Application.loadedLevelName, global::Main.Instance.CurrentGameMode.Mode, profile, hadProfile ? "loaded" : "created");
		}
		return 0;
	}

	/// <summary>
	/// The folder that holds Assets/, found upwards from the given one.
	/// </summary>
	public static string FindProjectFolder(string start)
	{
		for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
		{
			if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "Resources")))
			{
				return dir.FullName;
			}
		}
		throw new DirectoryNotFoundException("No Assets/Resources above " + start);
	}

	/// <summary>
	/// The engine's folders: the project's assets, the package's streaming assets (built beside
	/// this program), and under the data folder the persistent data, the cache and the installed
	/// copy of the streaming assets. A fresh data folder unless keepData.
	/// </summary>
	public static void SetUp(string projectFolder, string dataFolder, bool keepData)
	{
		if (!keepData && Directory.Exists(dataFolder))
		{
			Directory.Delete(dataFolder, true);
		}
		EngineHost.ProjectFolder = projectFolder;
		EngineHost.ResourcesFolder = Path.Combine(projectFolder, "Assets", "Resources");
		EngineHost.PackagedStreamingAssetsFolder = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		EngineHost.StreamingAssetsFolder = Path.Combine(dataFolder, "StreamingAssets");
		EngineHost.PersistentDataFolder = Path.Combine(dataFolder, "Persistent");
		EngineHost.TemporaryCacheFolder = Path.Combine(dataFolder, "Cache");
		Directory.CreateDirectory(EngineHost.StreamingAssetsFolder);
		Directory.CreateDirectory(EngineHost.PersistentDataFolder);
		Directory.CreateDirectory(EngineHost.TemporaryCacheFolder);
	}

	/// <summary>
	/// The time server on the port that the shipped settings name (servertime_plugin_sntp_url).
	/// </summary>
	public static SntpServer StartTimeServer()
	{
		string url = Setting("Settings.xml", "servertime_plugin_sntp_url");
		SntpServer server = new SntpServer(int.Parse(url.Substring(url.LastIndexOf(':') + 1)));
		server.Start();
		return server;
	}

	private static string s_FirstScene;

	/// <summary>
	/// The content server on the port of the shipped setting cloud_front_url, serving the folder
	/// (the build's copy: ContentServer beside this program).
	/// </summary>
	public static ContentServer StartContentServer(string folder)
	{
		ContentServer server = new ContentServer(folder, new Uri(Setting("Settings.xml", "cloud_front_url")).Port);
		server.Start();
		return server;
	}

	/// <summary>
	/// The game servers (RDS and attribute service) on the port of rds_baseUrl in the shipped
	/// Plugins.xml, with the API path and the secrets that it gives the plug-ins.
	/// </summary>
	public static GameServer StartGameServer()
	{
		GameServer server = new GameServer(new Uri(Setting("Plugins.xml", "rds_baseUrl")).Port, Setting("Plugins.xml", "rds_api_path"), Setting("Plugins.xml", "secret"), Setting("Plugins.xml", "prod_secret"));
		server.Start();
		return server;
	}

	// The text of the first element of that name in a shipped config table.
	private static string Setting(string table, string name)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(Path.Combine(EngineHost.ResourcesFolder, "BundleData", "Config", "Core", table));
		return doc.GetElementsByTagName(name)[0].InnerText.Trim();
	}

	/// <summary>
	/// Loads the first scene and runs frames until boot has finished and the game mode of the
	/// scene it chose exists: the number of frames, or -1 past the limit.
	/// </summary>
	public static int Boot(int frameLimit, string firstScene = FirstScene)
	{
		s_FirstScene = firstScene;
		EngineHost.Levels.Clear();
		EngineHost.Levels.Add(firstScene);
		EngineHost.LevelLoading -= CreateLevelObjects;
		EngineHost.LevelLoading += CreateLevelObjects;
		Application.LoadLevel(firstScene);
		for (int frame = 1; frame <= frameLimit; frame++)
		{
			EngineHost.RunFrame();
			if (global::Main.Instance != null && global::Main.Instance.CurrentGameMode != null && global::Main.Instance.CurrentSceneData != null
				&& Application.loadedLevelName == global::Main.Instance.CurrentSceneData.Scene)
			{
				return frame;
			}
		}
		return -1;
	}

	// Scenes are not written: the first scene's objects are made here. Main (kept across scenes)
	// holds the UI root with NUI (its effects, colours and map icon settings), its orthographic
	// camera and one anchor per side, and the bundle manager; Bootup_Root runs the boot with Boot,
	// the boot scene's driver (timers, App, the A/B testing parameters; Main makes a Bootup_Root
	// alone when the first scene is another). Another level gets the objects of its layout prefab
	// (Resources/Levels/<level>) when there is one, and its scene's root object, which the game
	// mode looks up by the level's name: for a mission scene (mode MainGame in SceneData.xml) the
	// mission level layout shared by the mission scenes. Levels loaded after boot get theirs the
	// same way.
	private static void CreateLevelObjects(string levelName)
	{
		if (levelName != s_FirstScene || global::Main.Exists)
		{
			GameObject layout = Resources.Load("Levels/" + levelName) as GameObject;
			if (layout != null)
			{
				UnityEngine.Object.Instantiate(layout).name = layout.name;
			}
			GameObject root = IsMissionScene(levelName) ? (GameObject)UnityEngine.Object.Instantiate(Resources.Load(MissionLevel)) : new GameObject();
			root.name = levelName + "_Root";
			return;
		}
		GameObject main = new GameObject("Main");
		main.SetActive(false);
		GameObject uiRoot = AddChild(main, "UI Root");
		uiRoot.AddComponent<UIRoot>();
		uiRoot.AddComponent<NUI>();
		uiRoot.AddComponent<NUIEffectsManager>();
		uiRoot.AddComponent<UIColors>();
		uiRoot.AddComponent<MapIconsSetting>();
		GameObject camera = AddChild(uiRoot, "Camera");
		Camera uiCamera = camera.AddComponent<Camera>();
		uiCamera.orthographic = true;
		uiCamera.orthographicSize = 1f;
		camera.AddComponent<UICamera>();
		foreach (UIAnchor.Side side in Enum.GetValues(typeof(UIAnchor.Side)))
		{
			AddChild(camera, side + "Anchor").AddComponent<UIAnchor>().side = side;
		}
		AddChild(main, "BundleManager").AddComponent<BundleManager>();
		main.AddComponent<global::Main>();
		main.SetActive(true);
		if (levelName == FirstScene)
		{
			GameObject bootup = new GameObject("Bootup_Root");
			bootup.AddComponent<Boot>();
			bootup.AddComponent<Bootup_Root>();
		}
	}

	private static bool IsMissionScene(string levelName)
	{
		XmlDocument scenes = new XmlDocument();
		scenes.Load(Path.Combine(EngineHost.ResourcesFolder, "BundleData", "Config", "Core", "SceneData.xml"));
		foreach (XmlNode scene in scenes.DocumentElement.SelectNodes("scene"))
		{
			if (scene["Scene"].InnerText.Trim() == levelName)
			{
				return scene["Mode"].InnerText.Trim() == "MainGame";
			}
		}
		return false;
	}

	private static GameObject AddChild(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}
}
