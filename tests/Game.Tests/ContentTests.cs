using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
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
				run.Restart();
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

	private static void PublishStartSoft(string served)
	{
		Publish(served, "config_core", CommonEntry, xml => xml.Replace("startSoft=\"1000\"", "startSoft=\"1234\""));
	}

	/// <summary>
	/// Puts a newer version of a shipped bundle on the content server, as the maker's build
	/// publishes one: the bundle with one file changed as files/.../bundle_v2.zip, its manifest
	/// entry at version 2 with the new digest and size, the manifest as manifest_v2.json and
	/// manifest_version.json naming it.
	/// </summary>
	private static void Publish(string served, string bundle, string entry, Func<string, string> change)
	{
		string root = Path.GetDirectoryName(Directory.GetFiles(served, "manifest_version.json", SearchOption.AllDirectories)[0]);
		string files = Path.Combine(root, "files", "bundles", "local");
		byte[] packed = ChangeEntry(File.ReadAllBytes(Path.Combine(files, bundle + "_v1.zip")), bundle + ".bundle",
			inner => ChangeEntry(inner, entry, data => Encoding.UTF8.GetBytes(change(Encoding.UTF8.GetString(data)))));
		File.WriteAllBytes(Path.Combine(files, bundle + "_v2.zip"), packed);
		CacheManifest manifest = CacheManifest.LoadManifestFromFile(Path.Combine(root, "manifest_v1.json"));
		string sha1 = string.Concat(SHA1.HashData(packed).Select(b => b.ToString("x2")));
		manifest.AddFileInfo(new FileInfoInManifest("bundles/local/" + bundle + ".zip", sha1, 2, 0, packed.Length));
		manifest.HeaderInfo.Version = 2;
		File.WriteAllText(Path.Combine(root, "manifest_v2.json"), manifest.GetManifestAsJSONString());
		File.WriteAllText(Path.Combine(root, "manifest_version.json"), "{\"version\": 2, \"time\": 0, \"bundle_version\": \"3.0.0\"}");
	}

	// The zip with the named entry's bytes changed.
	private static byte[] ChangeEntry(byte[] zip, string name, Func<byte[], byte[]> change)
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
}
