// Stand-in for the engine's WWW: a local file (file:// URL, jar:file:// URL or plain path) is read
// at once. Any other URL is sent as a real HTTP request (GET, or POST with the data and headers
// given) when the host reports the network reachable (EngineHost.InternetReachability), and the
// answer is waited for at once, as frames run on a simulated clock; an HTTP error status gives its
// status line as the error, a success its status line as the response header STATUS. With no
// network such a URL fails with an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		private readonly string m_Url;

		private readonly byte[] m_Bytes;

		private readonly string m_Error;

		private AssetBundle m_AssetBundle;

		private readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();

		private static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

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
			if (path == null && EngineHost.InternetReachability != NetworkReachability.NotReachable)
			{
				m_Error = Send(url, postData, headers, out m_Bytes, m_ResponseHeaders);
			}
			else if (path == null)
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

		// Sends the request and waits for the answer: null and its body, or the error.
		private static string Send(string url, byte[] postData, Dictionary<string, string> headers, out byte[] body, Dictionary<string, string> responseHeaders)
		{
			body = null;
			HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
			}
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
					{
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
			}
			try
			{
				using (HttpResponseMessage response = s_Http.Send(request))
				{
					if (!response.IsSuccessStatusCode)
					{
						return (int)response.StatusCode + " " + response.ReasonPhrase;
					}
					responseHeaders["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					using (MemoryStream stream = new MemoryStream())
					{
						response.Content.ReadAsStream().CopyTo(stream);
						body = stream.ToArray();
					}
					return null;
				}
			}
			catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is IOException)
			{
				return e.Message;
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

		public Dictionary<string, string> responseHeaders
		{
			get { return m_ResponseHeaders; }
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
