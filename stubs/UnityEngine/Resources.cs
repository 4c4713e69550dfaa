// Stand-in for the engine's Resources: assets are files under EngineHost.ResourcesFolder, loaded
// by path without extension. A *.prefab file (PrefabFormat.cs) is a GameObject, and so is a model
// file (.fbx, .obj), which holds its placeholder hierarchy in the same format; any other file is
// a TextAsset (text and bytes), or, for a file with an art extension (.png, .mat, .wav, ...), a
// blank placeholder of that art type (but a controller file is read, see
// RuntimeAnimatorController). A load that asks for an art type (textures, materials, shaders,
// meshes, audio and animation clips, fonts, ...) gets a blank placeholder of that type even when no
// file holds it. Anything else that is not there is null, as in the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public sealed class Resources
	{
		private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
			{
				return null;
			}
			Type type = systemTypeInstance ?? typeof(Object);
			path = path.Replace('\\', '/').Trim('/');
			string key = path + "|" + type.FullName;
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && Object.IsAlive(cached))
			{
				return cached;
			}
			Object result = Assets.Load(FindFiles(path), Path.GetFileName(path), type, (string file) => File.ReadAllBytes(file));
			if ((object)result != null)
			{
				s_Cache[key] = result;
			}
			return result;
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			path = (path ?? string.Empty).Replace('\\', '/').Trim('/');
			List<Object> result = new List<Object>();
			string folder = Path.Combine(EngineHost.ResourcesFolder, path);
			List<string> names = new List<string>();
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				{
					string relative = Path.GetRelativePath(EngineHost.ResourcesFolder, file).Replace('\\', '/');
					string name = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
					if (!names.Contains(name))
					{
						names.Add(name);
					}
				}
			}
			else
			{
				names.Add(path);
			}
			foreach (string name in names)
			{
				Object o = Load(name, systemTypeInstance);
				if ((object)o != null && FindFiles(name).Count > 0)
				{
					result.Add(o);
				}
			}
			return result.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { m_Done = true };
		}

		internal static void ClearCache()
		{
			s_Cache.Clear();
		}

		// Files under Resources named path + an extension.
		private static List<string> FindFiles(string path)
		{
			List<string> result = new List<string>();
			string full = Path.Combine(EngineHost.ResourcesFolder, path);
			string folder = Path.GetDirectoryName(full);
			string name = Path.GetFileName(full);
			if (!Directory.Exists(folder))
			{
				return result;
			}
			foreach (string file in Directory.GetFiles(folder))
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase) && !file.EndsWith(".meta"))
				{
					result.Add(file);
				}
			}
			return result;
		}
	}

	// Turns a stored file (under Resources or in a bundle) into the asset a caller asks for.
	internal static class Assets
	{
		// Art file extensions and the engine type each is read as (by name: the types live in the
		// engine's holder files).
		private static readonly Dictionary<string, string> s_ArtExtensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".png", "Texture2D" }, { ".jpg", "Texture2D" }, { ".jpeg", "Texture2D" }, { ".tga", "Texture2D" },
			{ ".psd", "Texture2D" }, { ".tif", "Texture2D" }, { ".bmp", "Texture2D" }, { ".exr", "Texture2D" },
			{ ".mat", "Material" }, { ".shader", "Shader" }, { ".wav", "AudioClip" }, { ".ogg", "AudioClip" },
			{ ".mp3", "AudioClip" }, { ".aif", "AudioClip" }, { ".anim", "AnimationClip" }, { ".ttf", "Font" },
			{ ".controller", "RuntimeAnimatorController" }, { ".fbx", "Mesh" }, { ".obj", "Mesh" }
		};

		// `entries` are the stored files named like the asset (any extension); `read` gets one's bytes.
		internal static Object Load(List<string> entries, string name, Type type, Func<string, byte[]> read)
		{
			// A model file (.fbx, .obj) holds its placeholder hierarchy in the prefab format: its main
			// asset is the model's GameObject, as the engine imports it.
			string prefab = entries.Find((string e) => e.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase))
				?? entries.Find((string e) => s_ArtExtensions.TryGetValue(Path.GetExtension(e), out string art) && art == "Mesh");
			string other = entries.Find((string e) => !e.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase));
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || (type == typeof(Object) && prefab != null))
			{
				if (prefab == null)
				{
					return null;
				}
				GameObject go = PrefabFormat.Parse(System.Text.Encoding.UTF8.GetString(read(prefab)), prefab);
				if ((object)go == null || type == typeof(GameObject) || type == typeof(Object))
				{
					return go;
				}
				return go.GetComponent(type);
			}
			if (type == typeof(RuntimeAnimatorController) && other != null && other.EndsWith(".controller", StringComparison.OrdinalIgnoreCase))
			{
				return RuntimeAnimatorController.Parse(System.Text.Encoding.UTF8.GetString(read(other)), name);
			}
			if (IsArt(type))
			{
				return Placeholder(type, name);
			}
			if (other == null)
			{
				return null;
			}
			string artType;
			if (s_ArtExtensions.TryGetValue(Path.GetExtension(other), out artType))
			{
				Type art = Types.Find(artType);
				return art != null && type.IsAssignableFrom(art) ? Placeholder(art, name) : null;
			}
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				return new TextAsset(name, read(other));
			}
			return null;
		}

		internal static bool IsArt(Type type)
		{
			if (!typeof(Object).IsAssignableFrom(type) || type == typeof(Object) || type.Assembly != typeof(Object).Assembly)
			{
				return false;
			}
			return !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && !typeof(TextAsset).IsAssignableFrom(type)
				&& !typeof(ScriptableObject).IsAssignableFrom(type) && !typeof(AssetBundle).IsAssignableFrom(type);
		}

		// A blank instance of an art type (an abstract type gets its concrete kind with the shortest name).
		internal static Object Placeholder(Type type, string name)
		{
			if (type.IsAbstract)
			{
				Type concrete = null;
				foreach (Type t in typeof(Object).Assembly.GetTypes())
				{
					if (!t.IsAbstract && t.IsPublic && type.IsAssignableFrom(t) && (concrete == null || t.Name.Length < concrete.Name.Length))
					{
						concrete = t;
					}
				}
				if (concrete == null)
				{
					return null;
				}
				type = concrete;
			}
			Object o = null;
			foreach (ConstructorInfo ctor in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				ParameterInfo[] ps = ctor.GetParameters();
				if (ps.Length == 0)
				{
					o = (Object)ctor.Invoke(null);
					break;
				}
			}
			if ((object)o == null)
			{
				o = (Object)RuntimeHelpers.GetUninitializedObject(type);
				o.NewIdentity();
			}
			o.name = name;
			return o;
		}
	}
}
