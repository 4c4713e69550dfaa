using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class FrameworkTests
{
	[Fact]
	public void DebugSettingsLoadsItsFileAndHandlesFollowAReload()
	{
		string folder = Path.Combine(Path.GetTempPath(), "fw_settings_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(folder, "Debug"));
		File.WriteAllText(Path.Combine(folder, "Debug", "DebugSettings.xml"),
			"<settings><ShowFps>true</ShowFps><ShowMemory>0</ShowMemory><fury_per_pve>2.5</fury_per_pve><grind_stack_size>4</grind_stack_size></settings>");
		// ResourcesFolder is process-wide, so it is put back in finally even when an assertion
		// fails.
		string previousFolder = EngineHost.ResourcesFolder;
		EngineHost.ResourcesFolder = folder;
		try
		{
			Singleton<DebugSettings>.Instance.Initialize();
			HdSettings settings = Singleton<DebugSettings>.Instance.Settings;
			HdSettingsFloat fury = settings.GetFloat("fury_per_pve");

			Assert.True(settings.GetBool("ShowFps").Value);
			// "0" reads as false.
			Assert.False(settings.GetBool("ShowMemory").Value);
			Assert.Equal(2.5f, fury.Value);
			Assert.Equal(4, settings.GetInt("grind_stack_size").Value);
			// A key the file lacks gives null, not a handle holding a default.
			Assert.Null(settings.GetBool("ShowConsole"));

			// A later load (the cache update reloads Settings.xml) reaches handles already taken.
			File.WriteAllText(Path.Combine(folder, "Debug", "Settings.xml"), "<settings><fury_per_pve>7</fury_per_pve></settings>");
			settings.Load("Debug/Settings.xml");
			Assert.Equal(7f, fury.Value);
			Assert.Same(fury, settings.GetFloat("fury_per_pve"));
		}
		finally
		{
			EngineHost.ResourcesFolder = previousFolder;
		}
	}

	[Fact]
	public void ServerTimeComesFromTheSntpServerAndIsMinValueWithoutAnswer()
	{
		// Port 0 lets the OS pick a free port, and Port reports the one bound.
		using (SntpServer server = new SntpServer(0))
		{
			server.Start();
			ServerTime.Init(true, new ServerTimeDefaultSNTPClient("127.0.0.1:" + server.Port));
			DateTime deadline = DateTime.UtcNow.AddSeconds(10);
			// The time arrives asynchronously, so this polls for up to 10 s instead of sleeping a
			// fixed time.
			while (!Util.IsServerTimeAvailable() && DateTime.UtcNow < deadline)
			{
				Thread.Sleep(20);
			}
			Assert.True(Util.IsServerTimeAvailable());
			// The local server's time must agree with the local clock within a second.
			Assert.InRange((Util.ReliableUtcNow - DateTime.UtcNow).TotalSeconds, -1.0, 1.0);
		}

		int silentPort;
		// Disposing the server at once leaves a port that nothing answers on.
		using (SntpServer closed = new SntpServer(0))
		{
			silentPort = closed.Port;
		}
		ServerTime.Init(true, new ServerTimeDefaultSNTPClient("127.0.0.1:" + silentPort));
		// Calling Init again must drop the time got above, and after 300 ms without an answer the
		// time is still MinValue.
		Thread.Sleep(300);
		Assert.Equal(DateTime.MinValue, ServerTime.GetCurrentUTCTime());
		Assert.False(Util.IsServerTimeAvailable());
	}

	[Fact]
	public void CacheManifestRoundTripsThroughItsFile()
	{
		CacheManifest manifest = new CacheManifest();
		manifest.HeaderInfo = new CacheManifestHeader();
		manifest.HeaderInfo.Version = 12;
		manifest.ClientVersion = "3.0.0";
		manifest.AddFileInfo(new FileInfoInManifest("bundles/local/config_core.zip", "a1b2c3", 3, -1, 2048));
		manifest.AddFileInfo(new FileInfoInManifest("bundles/tier2/map_2.zip", "d4e5f6", 1, 5, 4096));
		// Removing the second entry leaves only config_core.zip.
		manifest.RemoveFileInfoIfExists("bundles/tier2/map_2.zip");
		string path = Path.Combine(Path.GetTempPath(), "fw_manifest_" + Guid.NewGuid().ToString("N") + ".json");
		File.WriteAllText(path, manifest.GetManifestAsJSONString());

		CacheManifest loaded = CacheManifest.LoadManifestFromFile(path);

		Assert.Equal(12, loaded.HeaderInfo.Version);
		Assert.Equal("3.0.0", loaded.ClientVersion);
		Assert.Single(loaded.GetFileInfosByFileKey());
		// Boot looks the settings bundle up as "Bundles/local/config_core.zip".
		FileInfoInManifest info = loaded.GetFileInfo("Bundles/local/config_core.zip");
		Assert.Equal("a1b2c3", info.GetSha1HashDigest());
		Assert.Equal(3, info.GetVersion());
		Assert.Equal(-1, info.GetPriority());
		Assert.Equal(2048, info.GetSize());

		File.WriteAllText(path, "{ not json");
		// A file that is not JSON loads as an empty manifest instead of throwing.
		CacheManifest corrupted = CacheManifest.LoadManifestFromFile(path);
		Assert.Null(corrupted.ClientVersion);
		Assert.Empty(corrupted.GetFileInfosByFileKey());
		File.Delete(path);
	}
}
