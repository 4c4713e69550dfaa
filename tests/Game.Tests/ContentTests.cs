using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class ContentTests
{
	private const string CommonEntry = "Assets/Resources/BundleData/Config/Core/Common.xml";

	/// <summary>
	/// A boot with the content server holding a newer config_core (a changed start balance):
	/// the game downloads that bundle alone, keeps the shipped copies of the rest, records the new
	/// version in its local manifest, and the new profile gets the server's table.
	/// </summary>
	[Fact]
	public void BootDownloadsTheNewerConfigBundleAndReadsItsTable()
	{
		using (GameRun run = new GameRun(online: true, publish: PublishStartSoft))
		{
			Assert.Equal(1234, Main.Instance.Data.common.startSoft);
			Assert.Equal(1234, Main.Instance.PlayerInfo.stats.softCurrency);
			CacheManifest local = CacheManifest.LoadManifestFromFile(CacheManager.LocalCachePath + "manifest_local.json");
			Assert.Equal(2, local.GetFileInfo("bundles/local/config_core.zip").GetVersion());
			Assert.Equal(1, local.GetFileInfo("bundles/local/config_a.zip").GetVersion());
			Assert.True(File.Exists(CacheManager.LocalCachePath + "bundles/local/config_core_v2.zip"));
			Assert.False(File.Exists(CacheManager.LocalCachePath + "bundles/local/config_core_v1.zip"));
		}
	}

	/// <summary>
	/// The content server stops after a boot that downloaded the newer config_core; the game started
	/// again falls back to what it has: it says that it got no manifest version from the server,
	/// goes on offline and reads the downloaded table.
	/// </summary>
	[Fact]
	public void WithTheServerStoppedTheGameFallsBackToItsDownloadedContent()
	{
		using (GameRun run = new GameRun(online: true, publish: PublishStartSoft))
		{
			run.Content.Stop();
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try
			{
				Assert.True(run.Restart());
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("CacheManager Error: Failed to Recieve Server Manifest Version file: http://localhost:", log.ToString());
			Assert.True(CacheManager.Instance.OfflineMode);
			Assert.Equal(1234, Main.Instance.Data.common.startSoft);
			Assert.Equal(2, CacheManifest.LoadManifestFromFile(CacheManager.LocalCachePath + "manifest_local.json").GetFileInfo("bundles/local/config_core.zip").GetVersion());
		}
	}

	/// <summary>
	/// The next boot applies the server's manifest to the cache it has: a cached bundle whose digest
	/// differs from the server's entry (same version) is refused and fetched again, a bundle the
	/// server no longer lists is removed, the rest stays.
	/// </summary>
	[Fact]
	public void TheNextBootAppliesTheManifestDiffToTheCache()
	{
		using (GameRun run = new GameRun(online: true))
		{
			Publish(run.ContentFolder, (manifest, root) =>
			{
				ChangeStartSoft(manifest, root, 1);
				manifest.RemoveFileInfoIfExists("bundles/local/scene_mission01.zip");
			});
			Assert.True(run.Restart());
			Assert.Equal(1234, Main.Instance.Data.common.startSoft);
			CacheManifest local = CacheManifest.LoadManifestFromFile(CacheManager.LocalCachePath + "manifest_local.json");
			Assert.Null(local.GetFileInfo("bundles/local/scene_mission01.zip"));
			Assert.False(File.Exists(CacheManager.LocalCachePath + "bundles/local/scene_mission01_v1.zip"));
			Assert.Equal(1, local.GetFileInfo("bundles/local/config_a.zip").GetVersion());
			Assert.True(File.Exists(CacheManager.LocalCachePath + "bundles/local/config_a_v1.zip"));
		}
	}

	/// <summary>
	/// A cache that another client version wrote (the app was updated since) is not used offline:
	/// with the content server gone the game says it has no connection and goes no further.
	/// </summary>
	[Fact]
	public void ACacheOfAnotherClientVersionIsNotUsedOffline()
	{
		using (GameRun run = new GameRun(online: true))
		{
			run.Content.Stop();
			string path = CacheManager.LocalCachePath + "manifest_local.json";
			File.WriteAllText(path, File.ReadAllText(path).Replace("\"client_version\": \"3.0.0\"", "\"client_version\": \"2.9.0\""));
			Assert.False(run.Restart(600));
			InfoPopup popup = (InfoPopup)UnityEngine.Object.FindObjectOfType(typeof(InfoPopup));
			Assert.Equal("NETWORK ERROR", popup.transform.Find("Title").GetComponent<UILabel>().text);
			Assert.Equal("No internet connection. Please check your connection and try again.", popup.transform.Find("TextLabel").GetComponent<UILabel>().text);
		}
	}

	/// <summary>
	/// A/B testing by progress: the server's decision table puts a player past a story mission in
	/// group B. Boot gives the A/B testing the story missions that the last session saved, so the
	/// profile saved after Mission01 boots in group B (the debug overlay shows it), one with none
	/// saved in A.
	/// </summary>
	[Fact]
	public void TheDecisionTablesGroupFollowsTheProfilesStoryMissions()
	{
		foreach (string profile in new[] { "BaseTutorial", "PastTutorial" })
		{
			using (GameRun run = new GameRun(profile, debugSettings: DebugModeTests.SwitchesOn, online: true, publish: served => Publish(served, (manifest, root) => ChangeConfigCore(manifest, root, 2,
				"Assets/Resources/BundleData/Config/Core/DecisionTable.xml", text => text.Replace("value=\"A\" />", "value=\"A\"><When parameter=\"__StoryMissionsCompleted\" min=\"1\" value=\"B\" /></Entry>")))))
			{
				run.Frames(1);
				Assert.Contains("AB Group :" + (profile == "BaseTutorial" ? "B" : "A"), string.Join("\n", EngineHost.GuiText));
			}
		}
	}

	/// <summary>
	/// The content server's settings require an older game version than the one installed: the
	/// installed build is up to date, so boot goes on to the first scene's game mode.
	/// </summary>
	[Fact]
	public void ABuildNewerThanTheRequiredVersionBoots()
	{
		using (GameRun run = new GameRun(online: true, publish: served => Publish(served, (manifest, root) => ChangeConfigCore(manifest, root, 2,
			"Assets/Resources/BundleData/Config/Core/Settings.xml", text => text.Replace("<required_game_version>3.0.0<", "<required_game_version>2.9.0<")))))
		{
			Assert.True(Main.Instance.IsVersionUptoDate);
		}
	}

	private const string Map = "Main/UI Root/Camera/MissionsScreen(Clone)/";

	/// <summary>
	/// Tier 3's pack (its mission's scene) is on the content server alone: a player past the story
	/// of tiers 1 and 2 opens the map on tier 3, which says its region is not downloaded; the
	/// download button fetches the pack and the tier's missions are on the map.
	/// </summary>
	[Fact]
	public void TheMapsDownloadButtonFetchesTheTierPackAndItsMissionsUnlock()
	{
		using (GameRun run = OpenTier3())
		{
			run.Tap(Map + "Center/LockIcon/DownloadButton");
			run.RunUntil(() => !Singleton<PackageDataManager>.Instance.IsDownloadingPackage, "the tier pack's download");
			Assert.True(Singleton<PackageDataManager>.Instance.IsPackageDownloaded(3));
			// The missions new on the map are revealed by the walk through.
			run.Frames(1);
			run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
			Assert.Equal(new[] { "T3_Mission01" }, run.Find(Map + "Center/Map").GetComponentsInChildren<MapIcon>().Where(icon => icon.missionClass == "Story").Select(icon => icon.missionId));
			Assert.Null(GameObject.Find(Map + "Center/LockIcon"));
		}
	}

	/// <summary>
	/// The content server stops while the player is on the map: the tier pack's download fails, the
	/// game says there is no connection, and the map keeps what it has (tier 3 not downloaded, no
	/// mission on it).
	/// </summary>
	[Fact]
	public void WithTheServerStoppedMidWayTheMapKeepsWhatItHasAndSaysSo()
	{
		using (GameRun run = OpenTier3())
		{
			run.Content.Stop();
			run.Tap(Map + "Center/LockIcon/DownloadButton");
			run.Frames(10);
			InfoPopup popup = (InfoPopup)UnityEngine.Object.FindObjectOfType(typeof(InfoPopup));
			Assert.Equal("NETWORK ERROR", popup.transform.Find("Title").GetComponent<UILabel>().text);
			Assert.Equal("No internet connection. Please check your connection and try again.", popup.transform.Find("TextLabel").GetComponent<UILabel>().text);
			Assert.False(Singleton<PackageDataManager>.Instance.IsPackageDownloaded(3));
			Assert.Empty(run.Find(Map + "Center/Map").GetComponentsInChildren<MapIcon>());
		}
	}

	// An online run with the profile past the story of tiers 1 and 2, its map open on tier 3, whose
	// pack is not downloaded.
	private static GameRun OpenTier3()
	{
		GameRun run = new GameRun("PastTier2", online: true);
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
		run.Tap("Main/UI Root/Camera/ShopOverlay(Clone)/Bottom/root/MissionsButton");
		run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
		Assert.Equal(3, MissionsScreen.CurrentTier);
		Assert.False(Singleton<PackageDataManager>.Instance.IsPackageDownloaded(3));
		Assert.Empty(run.Find(Map + "Center/Map").GetComponentsInChildren<MapIcon>());
		return run;
	}

	private static void PublishStartSoft(string served)
	{
		Publish(served, (manifest, root) => ChangeStartSoft(manifest, root, 2));
	}

	/// <summary>
	/// Publishes the next manifest on the content server as the maker's build does: the latest one
	/// edited, as manifest_v(N+1).json, and manifest_version.json naming it.
	/// </summary>
	internal static void Publish(string served, Action<CacheManifest, string> edit)
	{
		string root = Path.GetDirectoryName(Directory.GetFiles(served, "manifest_version.json", SearchOption.AllDirectories)[0]);
		int version = JsonDocument.Parse(File.ReadAllText(Path.Combine(root, "manifest_version.json"))).RootElement.GetProperty("version").GetInt32() + 1;
		CacheManifest manifest = CacheManifest.LoadManifestFromFile(Path.Combine(root, "manifest_v" + (version - 1) + ".json"));
		edit(manifest, root);
		manifest.HeaderInfo.Version = version;
		File.WriteAllText(Path.Combine(root, "manifest_v" + version + ".json"), manifest.GetManifestAsJSONString());
		File.WriteAllText(Path.Combine(root, "manifest_version.json"), "{\"version\": " + version + ", \"time\": 0, \"bundle_version\": \"3.0.0\"}");
	}

	// Puts config_core with a start balance of 1234 on the server as the given version.
	private static void ChangeStartSoft(CacheManifest manifest, string root, int version)
	{
		ChangeConfigCore(manifest, root, version, CommonEntry, text => text.Replace("startSoft=\"1000\"", "startSoft=\"1234\""));
	}

	// Puts config_core with one of its files changed on the server as the given version, with its
	// manifest entry (digest and size of the new file).
	private static void ChangeConfigCore(CacheManifest manifest, string root, int version, string entry, Func<string, string> change)
	{
		string files = Path.Combine(root, "files", "bundles", "local");
		byte[] packed = GameRun.ChangeEntry(File.ReadAllBytes(Path.Combine(files, "config_core_v1.zip")), "config_core.bundle",
			inner => GameRun.ChangeEntry(inner, entry, data => Encoding.UTF8.GetBytes(change(Encoding.UTF8.GetString(data)))));
		File.WriteAllBytes(Path.Combine(files, "config_core_v" + version + ".zip"), packed);
		manifest.AddFileInfo(new FileInfoInManifest("bundles/local/config_core.zip", GameRun.Digest(packed), version, 0, packed.Length));
	}
}
