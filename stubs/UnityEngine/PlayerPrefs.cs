// Stand-in for the engine's PlayerPrefs: kept in memory and written to the file "PlayerPrefs.txt"
// under persistentDataPath on every change (one line per key: kind, key and value, tab separated,
// with backslash escapes).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		private static Dictionary<string, object> s_Values;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
		}

		private static Dictionary<string, object> Values
		{
			get
			{
				if (s_Values == null)
				{
					s_Values = new Dictionary<string, object>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							string[] parts = line.Split('\t');
							if (parts.Length != 3)
							{
								continue;
							}
							string key = Unescape(parts[1]);
							string value = Unescape(parts[2]);
							switch (parts[0])
							{
							case "i":
								s_Values[key] = int.Parse(value, CultureInfo.InvariantCulture);
								break;
							case "f":
								s_Values[key] = float.Parse(value, CultureInfo.InvariantCulture);
								break;
							default:
								s_Values[key] = value;
								break;
							}
						}
					}
				}
				return s_Values;
			}
		}

		internal static void Unload()
		{
			s_Values = null;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
			// Unity writes to disk only on Save or at quit. Here every setter rewrites the whole
			// file.
			Save();
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = value;
			Save();
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? string.Empty;
			Save();
		}

		public static string GetString(string key)
		{
			return GetString(key, string.Empty);
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string kind = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				string value = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				sb.Append(kind).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString());
		}

		private static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}
