using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The start as a test drives it: the game's static state as in a new process, a fresh data folder
/// (holding, when named, a profile that the game saved, kept under Profiles/), the time server, the
/// boot of the first scene, then frames and the messages that a player's taps send to a widget's
/// object. Dispose puts the engine's folders back and removes the data folder.
/// </summary>
public sealed class GameRun : IDisposable
{
	private readonly string m_Data = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));

	private readonly string[] m_Folders = { EngineHost.ProjectFolder, EngineHost.ResourcesFolder, EngineHost.StreamingAssetsFolder, EngineHost.PersistentDataFolder, EngineHost.TemporaryCacheFolder, EngineHost.PackagedStreamingAssetsFolder };

	private readonly SntpServer m_TimeServer;

	public GameRun(string profile = null)
	{
		EngineHost.Reset();
		ResetGameStatics();
		Program.SetUp(Program.FindProjectFolder(AppContext.BaseDirectory), m_Data, false);
		if (profile != null)
		{
			string saved = Path.Combine(AppContext.BaseDirectory, "Profiles", profile);
			foreach (string file in Directory.GetFiles(saved))
			{
				File.Copy(file, Path.Combine(EngineHost.PersistentDataFolder, Path.GetFileName(file)));
			}
		}
		m_TimeServer = Program.StartTimeServer();
		Assert.True(Program.Boot(Program.FrameLimit) > 0, "boot did not reach the first scene's game mode");
		AssertNoExceptions();
	}

	// Each run of the start is a new process for the game: its singletons are made anew.
	private static void ResetGameStatics()
	{
		foreach (Type type in typeof(Main).Assembly.GetTypes())
		{
			Type singleton = type.BaseType;
			while (singleton != null && !(singleton.IsGenericType && singleton.GetGenericTypeDefinition() == typeof(Singleton<>)))
			{
				singleton = singleton.BaseType;
			}
			if (singleton != null && !singleton.ContainsGenericParameters)
			{
				singleton.GetField("mInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			}
		}
	}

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
		m_TimeServer.Dispose();
		EngineHost.Reset();
		EngineHost.ProjectFolder = m_Folders[0];
		EngineHost.ResourcesFolder = m_Folders[1];
		EngineHost.StreamingAssetsFolder = m_Folders[2];
		EngineHost.PersistentDataFolder = m_Folders[3];
		EngineHost.TemporaryCacheFolder = m_Folders[4];
		EngineHost.PackagedStreamingAssetsFolder = m_Folders[5];
		Directory.Delete(m_Data, true);
	}
}
