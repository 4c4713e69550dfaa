using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The start as a test drives it: a fresh data folder (holding, when named, a profile that the game
/// saved, kept under Profiles/), the time server, the boot of the first scene, then frames and the
/// messages that a player's taps send to a widget's object. Online, the network is reachable and
/// the content server (serving a copy of the build's server folder, which publish may change
/// first) and the game servers run too. Dispose puts the engine's folders back and removes the
/// data folder.
/// </summary>
public sealed class GameRun : IDisposable
{
	private readonly string m_Data = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));

	private readonly string[] m_Folders = { EngineHost.ProjectFolder, EngineHost.ResourcesFolder, EngineHost.StreamingAssetsFolder, EngineHost.PersistentDataFolder, EngineHost.TemporaryCacheFolder, EngineHost.PackagedStreamingAssetsFolder };

	// The servers' ports are this machine's: one run at a time, in any checkout, holds them.
	private readonly FileStream m_PortsLock = LockPorts();

	private readonly SntpServer m_TimeServer;

	public GameRun(string profile = null, bool online = false, Action<string> publish = null)
	{
		try
		{
			Quit();
			Program.SetUp(Program.FindProjectFolder(AppContext.BaseDirectory), m_Data, false);
			if (profile != null)
			{
				Copy(Path.Combine(AppContext.BaseDirectory, "Profiles", profile), EngineHost.PersistentDataFolder);
			}
			m_TimeServer = Program.StartTimeServer();
			if (online)
			{
				ContentFolder = Path.Combine(m_Data, "ContentServer");
				Copy(Path.Combine(AppContext.BaseDirectory, "ContentServer"), ContentFolder);
				publish?.Invoke(ContentFolder);
				Content = Program.StartContentServer(ContentFolder);
				Servers = Program.StartGameServer();
				EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			}
			Boot();
		}
		catch
		{
			Dispose();
			throw;
		}
	}

	// Copies the files under one folder to another.
	private static void Copy(string from, string to)
	{
		foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(to, Path.GetRelativePath(from, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
	}

	/// <summary>
	/// Quits the game and starts it again on the same data folder (as the start's --keep-data
	/// does), on the same network.
	/// </summary>
	public void Restart()
	{
		NetworkReachability network = EngineHost.InternetReachability;
		Quit();
		EngineHost.InternetReachability = network;
		Boot();
	}

	private static FileStream LockPorts()
	{
		for (int wait = 0; ; wait++)
		{
			try
			{
				return new FileStream(Path.Combine(Path.GetTempPath(), "game-ports.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
			}
			catch (IOException) when (wait < 1200)
			{
				Thread.Sleep(50);
			}
		}
	}

	// The engine's world is emptied and, as in a new process, the game's singletons are made anew.
	private static void Quit()
	{
		EngineHost.Reset();
		// The old plug-ins' finalizers would clear the static that their successors set
		// (PluginZenmetorRDS.Get), so they do not run.
		for (PluginManager.Type plugin = 0; Singleton<PluginManager>.Exists && plugin < PluginManager.Type.Count; plugin++)
		{
			GC.SuppressFinalize(Singleton<PluginManager>.Instance.GetPlugin(plugin));
		}
		foreach (Type type in typeof(Main).Assembly.GetTypes())
		{
			if (type.BaseType != null && type.BaseType.IsGenericType && !type.BaseType.ContainsGenericParameters && type.BaseType.GetGenericTypeDefinition() == typeof(Singleton<>))
			{
				type.BaseType.GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
		}
	}

	private void Boot()
	{
		Assert.True(Program.Boot(Program.FrameLimit) > 0, "boot did not reach the first scene's game mode");
		AssertNoExceptions();
	}

	public ContentServer Content { get; }

	public GameServer Servers { get; }

	// The content server's folder (online runs).
	public string ContentFolder { get; }

	public string PersistentFolder
	{
		get { return EngineHost.PersistentDataFolder; }
	}

	public void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.RunFrame();
		}
	}

	/// <summary>
	/// Runs frames until done says so; fails past the limit or on a script's exception.
	/// </summary>
	public void RunUntil(Func<bool> done, string what, int limit = 3000)
	{
		for (int i = 0; i < limit && !done(); i++)
		{
			EngineHost.RunFrame();
			AssertNoExceptions();
		}
		Assert.True(done(), what + " did not happen in " + limit + " frames");
	}

	/// <summary>
	/// The active object at the path (as GameObject.Find takes it); fails when there is none.
	/// </summary>
	public GameObject Find(string path)
	{
		GameObject go = GameObject.Find(path);
		Assert.True(go != null, "no active object " + path);
		return go;
	}

	/// <summary>
	/// A tap on the widget at the path: the press, the release and the click, then a frame.
	/// </summary>
	public void Tap(string path)
	{
		GameObject go = Find(path);
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		Frames(1);
		AssertNoExceptions();
	}

	public void AssertNoExceptions()
	{
		Assert.True(EngineHost.Exceptions.Count == 0, "a script threw: " + string.Join("\n", EngineHost.Exceptions));
	}

	public void Dispose()
	{
		m_TimeServer?.Dispose();
		Content?.Dispose();
		Servers?.Dispose();
		EngineHost.Reset();
		EngineHost.ProjectFolder = m_Folders[0];
		EngineHost.ResourcesFolder = m_Folders[1];
		EngineHost.StreamingAssetsFolder = m_Folders[2];
		EngineHost.PersistentDataFolder = m_Folders[3];
		EngineHost.TemporaryCacheFolder = m_Folders[4];
		EngineHost.PackagedStreamingAssetsFolder = m_Folders[5];
		if (Directory.Exists(m_Data))
		{
			Directory.Delete(m_Data, true);
		}
		m_PortsLock.Dispose();
	}
}
