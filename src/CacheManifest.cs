/*
 * Reads, writes and edits a manifest of cached files held in one case-insensitive table keyed by
 * file key. LoadManifestFromFile feeds a file's bytes to ParseJson, which rebuilds the header,
 * client version and table from the JSON. GetManifestAsJSONString writes the same shape back, so a
 * parsed manifest can be saved and read again. Between the two, callers look up, add and remove
 * entries by key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

/// <summary>
/// A list of cached files, kept as JSON:
/// {"header": {"version": 3}, "client_version": "3.0.0",
///  "files": {"bundles/local/config_core.zip": {"sha1": "...", "version": 1, "priority": 0, "size": 1234}}}.
/// The server publishes one (manifest_v{N}.json); the client keeps its own (manifest_local.json)
/// for what is in its cache folder. Both header and client_version may be absent. File keys are
/// matched without regard to case.
/// </summary>
public class CacheManifest
{
	/// <summary>
	/// OrdinalIgnoreCase makes "Bundles/A.zip" and "bundles/a.zip" one entry, so adding either
	/// replaces the other.
	/// </summary>
	private Dictionary<string, FileInfoInManifest> mFileInfosByFileKey = new Dictionary<string, FileInfoInManifest>(StringComparer.OrdinalIgnoreCase);

	public CacheManifestHeader HeaderInfo { get; set; }

	public string ClientVersion { get; set; }

	/// <summary>
	/// The manifest in the file, or an empty manifest when there is no file or it cannot be read.
	/// </summary>
	public static CacheManifest LoadManifestFromFile(string path)
	{
		CacheManifest manifest = new CacheManifest();
		if (File.Exists(path))
		{
			byte[] data = File.ReadAllBytes(path);
			// A missing file gives an empty manifest; unreadable content is logged and replaced
			// with a fresh empty one, dropping anything ParseJson had set before it failed.
			if (!manifest.ParseJson(data, data.Length))
			{
				DebugLog.Print(DebugLog.Type.Cache, string.Format("Cache manifest {0} is corrupted, starting from an empty one.", path));
				manifest = new CacheManifest();
			}
		}
		return manifest;
	}

	public bool ParseJson(byte[] data, int dataSize)
	{
		// Reset first so that a reused object keeps nothing from an earlier parse.
		mFileInfosByFileKey.Clear();
		HeaderInfo = null;
		ClientVersion = null;
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(new ReadOnlyMemory<byte>(data, 0, dataSize)))
			{
				JsonElement root = doc.RootElement;
				JsonElement element;
				if (root.TryGetProperty("header", out element))
				{
					HeaderInfo = new CacheManifestHeader();
					// A header without a numeric version throws, which fails the whole parse.
					HeaderInfo.Version = element.GetProperty("version").GetInt32();
				}
				if (root.TryGetProperty("client_version", out element) && element.ValueKind == JsonValueKind.String)
				{
					ClientVersion = element.GetString();
				}
				// files is required. Each entry needs sha1, version, priority and size, and a size
				// beyond the int range throws, failing the parse.
				foreach (JsonProperty file in root.GetProperty("files").EnumerateObject())
				{
					JsonElement info = file.Value;
					AddFileInfo(new FileInfoInManifest(
						file.Name,
						info.GetProperty("sha1").GetString(),
						info.GetProperty("version").GetInt32(),
						info.GetProperty("priority").GetInt32(),
						info.GetProperty("size").GetInt32()));
				}
			}
		}
		catch (Exception e)
		{
			HdDebug.Warning("Error reading cache manifest: " + e.Message);
			// Entries added before the error are dropped, so a false result always comes with an
			// empty table.
			mFileInfosByFileKey.Clear();
			return false;
		}
		return true;
	}

	public string GetManifestAsJSONString()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
			{
				writer.WriteStartObject();
				if (HeaderInfo != null)
				{
					writer.WriteStartObject("header");
					writer.WriteNumber("version", HeaderInfo.Version);
					writer.WriteEndObject();
				}
				if (ClientVersion != null)
				{
					writer.WriteString("client_version", ClientVersion);
				}
				writer.WriteStartObject("files");
				foreach (FileInfoInManifest info in mFileInfosByFileKey.Values)
				{
					writer.WriteStartObject(info.GetFileKey());
					writer.WriteString("sha1", info.GetSha1HashDigest());
					writer.WriteNumber("version", info.GetVersion());
					writer.WriteNumber("priority", info.GetPriority());
					writer.WriteNumber("size", info.GetSize());
					writer.WriteEndObject();
				}
				writer.WriteEndObject();
				writer.WriteEndObject();
			}
			// The writer's using has closed by here, so its buffered output is flushed into the
			// stream before ToArray reads it.
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	public FileInfoInManifest GetFileInfo(string fileKey)
	{
		FileInfoInManifest info;
		mFileInfosByFileKey.TryGetValue(fileKey, out info);
		// Null when the key is absent.
		return info;
	}

	public void AddFileInfo(FileInfoInManifest info)
	{
		mFileInfosByFileKey[info.GetFileKey()] = info;
	}

	public void RemoveFileInfoIfExists(string fileKey)
	{
		mFileInfosByFileKey.Remove(fileKey);
	}

	public Dictionary<string, FileInfoInManifest> GetFileInfosByFileKey()
	{
		// This is the live table, not a copy, so changes made through it change this manifest.
		return mFileInfosByFileKey;
	}
}
