// Stand-in for the engine's WWW: a local file (file:// URL, jar:file:// URL or plain path) is read
// at once; any other URL fails with an error, as on a device with no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		private readonly string m_Url;

		private readonly byte[] m_Bytes;

		private readonly string m_Error;

		private AssetBundle m_AssetBundle;

		public WWW(string url)
			: this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData)
			: this(url, postData, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			string path = LocalPath(url);
			if (path == null)
			{
				m_Error = "Could not resolve host: no network";
			}
			else if (!File.Exists(path))
			{
				m_Error = "Couldn't open file " + path;
			}
			else
			{
				m_Bytes = File.ReadAllBytes(path);
			}
		}

		// The file a URL names, or null for a remote URL.
		private static string LocalPath(string url)
		{
			if (url == null)
			{
				return null;
			}
			foreach (string prefix in new string[] { "jar:file://", "file://" })
			{
				if (url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				{
					string path = Uri.UnescapeDataString(url.Substring(prefix.Length));
					int bang = path.IndexOf("!/");
					return bang >= 0 ? path.Remove(bang, 1) : path;
				}
			}
			return url.Contains("://") ? null : url;
		}

		public string url
		{
			get { return m_Url; }
		}

		public bool isDone
		{
			get { return true; }
		}

		public float progress
		{
			get { return 1f; }
		}

		public string error
		{
			get { return m_Error; }
		}

		public byte[] bytes
		{
			get { return m_Bytes ?? new byte[0]; }
		}

		public string text
		{
			get { return m_Bytes == null ? string.Empty : Encoding.UTF8.GetString(m_Bytes); }
		}

		public AssetBundle assetBundle
		{
			get
			{
				if ((object)m_AssetBundle == null && m_Bytes != null)
				{
					m_AssetBundle = AssetBundle.FromBytes(m_Bytes, Path.GetFileNameWithoutExtension(m_Url));
				}
				return m_AssetBundle;
			}
		}

		public void Dispose()
		{
		}

		public static string EscapeURL(string s)
		{
			return Uri.EscapeDataString(s ?? string.Empty).Replace("%20", "+");
		}

		public static string UnEscapeURL(string s)
		{
			return Uri.UnescapeDataString((s ?? string.Empty).Replace('+', ' '));
		}

		public static string UnEscapeURL(string s, Encoding e)
		{
			return System.Web.HttpUtility.UrlDecode(s ?? string.Empty, e);
		}
	}
}
