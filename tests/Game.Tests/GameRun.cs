using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// The start as a test drives it: a fresh data folder (holding, when named, a profile that the game
/// saved, kept under Profiles/), the time server (a run's own: the package's settings name its
/// port; a run may go without it, as when it does not answer), the boot of the first scene
/// (Fe_Bootup, or the scene named), then frames and the messages that a player's taps send to a widget's object.
/// Given debug settings, the run's resources are a copy of the project's with that
/// Debug/DebugSettings.xml, as a build ships it. Each run starts with the game's static state as a
/// new process has it. Online, the network is reachable and the content server (serving a copy of
/// the build's server folder, which publish may change first) and the game servers run too.
/// Dispose puts the engine's folders back and removes the data folder.
/// </summary>
public sealed class GameRun : IDisposable
{
	private readonly string m_Data = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));

	private readonly string[] m_Folders = { EngineHost.ProjectFolder, EngineHost.ResourcesFolder, EngineHost.StreamingAssetsFolder, EngineHost.PersistentDataFolder, EngineHost.TemporaryCacheFolder, EngineHost.PackagedStreamingAssetsFolder };

	// The content and game servers' ports are this machine's: one online run at a time, in any
	// checkout, holds them.
	private FileStream m_PortsLock;

	private readonly SntpServer m_TimeServer;

	// The time server's clock when a run starts, whatever this machine's date: just after the
	// times that the saved profiles hold.
	public static readonly DateTime Started = new DateTime(2026, 12, 14, 6, 0, 0, DateTimeKind.Utc);

	private readonly TimeSpan m_Clock;

	private readonly string m_Scene;

	public GameRun(string profile = null, string scene = Program.FirstScene, string debugSettings = null, bool online = false, Action<string> publish = null, bool timeServer = true)
	{
		m_Scene = scene;
		try
		{
			Quit();
			Program.SetUp(Program.FindProjectFolder(AppContext.BaseDirectory), m_Data, false);
			if (debugSettings != null)
			{
				string resources = Path.Combine(m_Data, "Resources");
				Copy(EngineHost.ResourcesFolder, resources);
				File.WriteAllText(Path.Combine(resources, "Debug", "DebugSettings.xml"), debugSettings);
				EngineHost.ResourcesFolder = resources;
			}
			if (profile != null)
			{
				Copy(Path.Combine(AppContext.BaseDirectory, "Profiles", profile), EngineHost.PersistentDataFolder);
			}
			// The run's own time server (started unless the run goes without one, as when it does
			// not answer), on a port of its own that the package's settings name.
			m_TimeServer = new SntpServer(0);
			m_TimeServer.Offset = Started - DateTime.UtcNow;
			m_Clock = m_TimeServer.Offset;
			if (timeServer)
			{
				m_TimeServer.Start();
			}
			byte[] settings = NameTimeServer(m_TimeServer.Port);
			if (online)
			{
				m_PortsLock = LockPorts();
				ContentFolder = Path.Combine(m_Data, "ContentServer");
				Copy(Path.Combine(AppContext.BaseDirectory, "ContentServer"), ContentFolder);
				Serve(settings);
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

	public ContentServer Content { get; }

	public GameServer Servers { get; }

	// The time server (its Offset moves the server's clock on for the next run); for a run without
	// one, bound and not answering.
	public SntpServer TimeServer
	{
		get { return m_TimeServer; }
	}

	// The run's clock: Started and the time since, before the time server's clock is moved on.
	public DateTime Now
	{
		get { return DateTime.UtcNow + m_Clock; }
	}

	// The content server's folder (online runs).
	public string ContentFolder { get; }

	/// <summary>
	/// Quits the game and starts it again on the same data folder (as the start's --keep-data
	/// does), on the same network: whether the boot reached its first scene's game mode within the
	/// frames.
	/// </summary>
	public bool Restart(int frameLimit = Program.FrameLimit)
	{
		NetworkReachability network = EngineHost.InternetReachability;
		Quit();
		EngineHost.InternetReachability = network;
		bool booted = Program.Boot(frameLimit, m_Scene) > 0;
		AssertNoExceptions();
		return booted;
	}

	// The engine's world is emptied and the game's static state put back as a new process has it.
	// The old plug-ins' finalizers would clear the static that their successors set
	// (PluginZenmetorRDS.Get), so they do not run.
	private static void Quit()
	{
		for (PluginManager.Type plugin = 0; Singleton<PluginManager>.Exists && plugin < PluginManager.Type.Count; plugin++)
		{
			GC.SuppressFinalize(Singleton<PluginManager>.Instance.GetPlugin(plugin));
		}
		EngineHost.Reset();
		ResetStatics();
	}

	private void Boot()
	{
		Assert.True(Program.Boot(Program.FrameLimit, m_Scene) > 0, "boot did not reach the first scene's game mode");
		AssertNoExceptions();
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

	// The package as a build ships it whose settings name the time server at localhost:<port>
	// (the shipped one is shared by the runs on this machine): a copy of the packaged streaming
	// assets, its config bundle holding that Settings.xml, with the bundle's digest. The bundle's
	// file.
	private byte[] NameTimeServer(int port)
	{
		string package = Path.Combine(m_Data, "Package");
		Copy(EngineHost.PackagedStreamingAssetsFolder, package);
		string zip = Path.Combine(package, "Cache", "Bundles", "local", "config_core.zip");
		byte[] packed = ChangeEntry(File.ReadAllBytes(zip), "config_core.bundle", bundle => ChangeEntry(bundle, "Assets/Resources/BundleData/Config/Core/Settings.xml",
			data => Encoding.UTF8.GetBytes(Regex.Replace(Encoding.UTF8.GetString(data), "<servertime_plugin_sntp_url>[^<]*", "<servertime_plugin_sntp_url>localhost:" + port))));
		File.WriteAllBytes(zip, packed);
		string hashes = Path.Combine(package, "hashes.json");
		Dictionary<string, string> digests = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(hashes));
		digests[ConfigCore] = Digest(packed);
		File.WriteAllText(hashes, JsonSerializer.Serialize(digests));
		EngineHost.PackagedStreamingAssetsFolder = package;
		return packed;
	}

	private const string ConfigCore = "bundles/local/config_core.zip";

	// The content server's copy serves that config bundle as its version 1, with its manifest entry.
	private void Serve(byte[] packed)
	{
		string root = Path.GetDirectoryName(Directory.GetFiles(ContentFolder, "manifest_v1.json", SearchOption.AllDirectories)[0]);
		File.WriteAllBytes(Path.Combine(root, "files", "bundles", "local", "config_core_v1.zip"), packed);
		CacheManifest manifest = CacheManifest.LoadManifestFromFile(Path.Combine(root, "manifest_v1.json"));
		manifest.AddFileInfo(new FileInfoInManifest(ConfigCore, Digest(packed), 1, 0, packed.Length));
		File.WriteAllText(Path.Combine(root, "manifest_v1.json"), manifest.GetManifestAsJSONString());
	}

	// A file's SHA-1 digest as the manifests write it.
	internal static string Digest(byte[] data)
	{
		return Convert.ToHexString(SHA1.HashData(data)).ToLowerInvariant();
	}

	// The zip with the named entry's bytes changed.
	internal static byte[] ChangeEntry(byte[] zip, string name, Func<byte[], byte[]> change)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			stream.Write(zip, 0, zip.Length);
			using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Update, true))
			{
				ZipArchiveEntry old = archive.GetEntry(name);
				byte[] data;
				using (MemoryStream content = new MemoryStream())
				{
					using (Stream s = old.Open())
					{
						s.CopyTo(content);
					}
					data = change(content.ToArray());
				}
				old.Delete();
				using (Stream s = archive.CreateEntry(name).Open())
				{
					s.Write(data, 0, data.Length);
				}
			}
			return stream.ToArray();
		}
	}

	// Waits up to a minute for the other runs' lock, then goes on without it.
	private static FileStream LockPorts()
	{
		for (int wait = 0; wait < 1200; wait++)
		{
			try
			{
				return new FileStream(Path.Combine(Path.GetTempPath(), "game-ports.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
			}
			catch (IOException)
			{
				Thread.Sleep(50);
			}
		}
		return null;
	}

	// The game's static fields (singletons, the Main instance, caches, events) as the test process
	// loaded them, and the contents of the collections they held then.
	private static readonly List<KeyValuePair<FieldInfo, object>> s_Statics = new List<KeyValuePair<FieldInfo, object>>();

	private static readonly Dictionary<object, object[]> s_Contents = new Dictionary<object, object[]>();

	[ModuleInitializer]
	internal static void CaptureStatics()
	{
		foreach (Type type in typeof(Main).Assembly.GetTypes())
		{
			if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type.GetConstructor(Type.EmptyTypes) != null)
			{
				s_Statics.Add(new KeyValuePair<FieldInfo, object>(typeof(Singleton<>).MakeGenericType(type).GetField("mInstance", BindingFlags.Static | BindingFlags.NonPublic), null));
			}
			if (type.ContainsGenericParameters)
			{
				continue;
			}
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (field.IsLiteral)
				{
					continue;
				}
				object value = field.GetValue(null);
				s_Statics.Add(new KeyValuePair<FieldInfo, object>(field, value));
				if (value is IEnumerable && !s_Contents.ContainsKey(value) && (value is IDictionary || Add(value) != null))
				{
					List<object> items = new List<object>();
					IDictionary dictionary = value as IDictionary;
					for (IEnumerator e = dictionary != null ? dictionary.GetEnumerator() : ((IEnumerable)value).GetEnumerator(); e.MoveNext();)
					{
						items.Add(e.Current);
					}
					s_Contents[value] = items.ToArray();
				}
			}
		}
	}

	/// <summary>
	/// Puts the game's static state back as a new process has it, as a device starts each run.
	/// </summary>
	private static void ResetStatics()
	{
		foreach (KeyValuePair<FieldInfo, object> pair in s_Statics)
		{
			if (!pair.Key.IsInitOnly)
			{
				pair.Key.SetValue(null, pair.Value);
			}
		}
		foreach (KeyValuePair<object, object[]> pair in s_Contents)
		{
			IDictionary dictionary = pair.Key as IDictionary;
			pair.Key.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(pair.Key, null);
			foreach (object item in pair.Value)
			{
				if (dictionary != null)
				{
					dictionary.Add(((DictionaryEntry)item).Key, ((DictionaryEntry)item).Value);
				}
				else
				{
					Add(pair.Key).Invoke(pair.Key, new object[] { item });
				}
			}
		}
	}

	// The one-argument Add of a collection (list, set), with its Clear.
	private static MethodInfo Add(object collection)
	{
		if (collection.GetType().GetMethod("Clear", Type.EmptyTypes) == null)
		{
			return null;
		}
		return Array.Find(collection.GetType().GetMethods(), (MethodInfo m) => m.Name == "Add" && m.GetParameters().Length == 1);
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

	// The text of the label at the path.
	public string Text(string path)
	{
		return Find(path).GetComponent<UILabel>().text;
	}

	// The text of the first element of that name in the saved profile.
	public string Saved(string element)
	{
		XmlDocument save = new XmlDocument();
		save.Load(Path.Combine(PersistentFolder, Const.SaveFileName));
		return save.GetElementsByTagName(element)[0].InnerText;
	}

	/// <summary>
	/// A tap on the widget at the path: the press, the release and the click, then a frame.
	/// </summary>
	public void Tap(string path)
	{
		Tap(Find(path));
	}

	public void Tap(GameObject go)
	{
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
		Directory.Delete(m_Data, true);
		m_PortsLock?.Dispose();
	}
}
