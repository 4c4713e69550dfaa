// Stand-in for the engine's asset bundles, in the stand-in's own format: a zip archive of plain
// files (the build makes it, e.g. with MSBuild's ZipDirectory task). An entry's path in the archive
// is its asset name. Load(name) finds the entry whose path equals the name, or whose path and
// the name end one with the other after a '/' (with or without the extensions), or whose file
// name without extension equals the name (case ignored); the entry is read as under Resources (Resources.cs): *.prefab as a
// GameObject, other files as TextAssets, art as placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		private readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		private readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		private AssetBundle()
		{
		}

		internal static AssetBundle FromBytes(byte[] data, string name)
		{
			try
			{
				AssetBundle bundle = new AssetBundle();
				bundle.name = name;
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						if (entry.FullName.EndsWith("/"))
						{
							continue;
						}
						using (Stream s = entry.Open())
						{
							MemoryStream copy = new MemoryStream();
							s.CopyTo(copy);
							bundle.m_Entries[entry.FullName.Replace('\\', '/')] = copy.ToArray();
						}
					}
				}
				// A bundle packed once more (an archive whose one entry is a bundle) is read through.
				if (bundle.m_Entries.Count == 1)
				{
					foreach (byte[] inner in bundle.m_Entries.Values)
					{
						if (inner.Length > 4 && inner[0] == 'P' && inner[1] == 'K' && inner[2] == 3 && inner[3] == 4)
						{
							return FromBytes(inner, name);
						}
					}
				}
				return bundle;
			}
			catch (InvalidDataException)
			{
				Debug.LogError("The asset bundle '" + name + "' can't be loaded because it is not a valid bundle.");
				return null;
			}
		}

		public static AssetBundle CreateFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			return FromBytes(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path));
		}

		private List<string> Find(string name)
		{
			string wanted = name.Replace('\\', '/');
			string wantedBare = StripExtension(wanted);
			List<string> found = new List<string>();
			for (int pass = 0; pass < 4; pass++)
			{
				foreach (string entry in m_Entries.Keys)
				{
					string bare = StripExtension(entry);
					bool match = pass == 0 ? string.Equals(entry, wanted, StringComparison.OrdinalIgnoreCase)
						: pass == 1 ? IsSuffix(entry, wanted) || IsSuffix(wanted, entry)
						: pass == 2 ? string.Equals(bare, wantedBare, StringComparison.OrdinalIgnoreCase) || IsSuffix(bare, wantedBare) || IsSuffix(wantedBare, bare)
						: string.Equals(Path.GetFileNameWithoutExtension(entry), wantedBare, StringComparison.OrdinalIgnoreCase);
					if (match)
					{
						found.Add(entry);
					}
				}
				if (found.Count > 0)
				{
					break;
				}
			}
			return found;
		}

		// True when `path` ends with "/" + `tail`.
		private static bool IsSuffix(string path, string tail)
		{
			return path.EndsWith("/" + tail, StringComparison.OrdinalIgnoreCase);
		}

		private static string StripExtension(string path)
		{
			return path.Substring(0, path.Length - Path.GetExtension(path).Length);
		}

		public bool Contains(string name)
		{
			return Find(name).Count > 0;
		}

		public Object Load(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			if (m_Destroyed)
			{
				return null;
			}
			type = type ?? typeof(Object);
			List<string> entries = Find(name);
			if (entries.Count == 0 && !Assets.IsArt(type))
			{
				return null;
			}
			string key = (entries.Count > 0 ? entries[0] : name) + "|" + type.FullName;
			Object cached;
			if (m_Loaded.TryGetValue(key, out cached) && Object.IsAlive(cached))
			{
				return cached;
			}
			Object result = Assets.Load(entries, Path.GetFileNameWithoutExtension(name), type, (string entry) => m_Entries[entry]);
			if ((object)result != null)
			{
				m_Loaded[key] = result;
			}
			return result;
		}

		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			return new AssetBundleRequest(Load(name, type));
		}

		public Object[] LoadAll()
		{
			return LoadAll(typeof(Object));
		}

		public Object[] LoadAll(Type type)
		{
			List<Object> result = new List<Object>();
			foreach (string entry in new List<string>(m_Entries.Keys))
			{
				Object o = Load(entry, type);
				if ((object)o != null)
				{
					result.Add(o);
				}
			}
			return result.ToArray();
		}

		// Unload(true) also destroys the assets loaded from it.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object o in m_Loaded.Values)
				{
					DestroyImmediate(o);
				}
			}
			m_Loaded.Clear();
			m_Entries.Clear();
			m_Destroyed = true;
		}
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		private readonly Object m_Asset;

		internal AssetBundleRequest(Object asset)
		{
			m_Asset = asset;
			m_Done = true;
		}

		public Object asset
		{
			get { return m_Asset; }
		}
	}
}
