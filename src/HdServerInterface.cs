using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// REST requests to the game's servers, sent through the engine's WWW and finished from Update.
/// A request that fails, or gets no answer within the timeout, reports success false with the
/// HTTP status when there is one (0 otherwise).
/// </summary>
public static class HdServerInterface
{
	public delegate void RestRequestFinishedDelegate(bool success, int statusCode, string result);

	private class Request
	{
		public WWW www;
		public RestRequestFinishedDelegate callback;
		public float time;
	}

	private const float kTimeout = 30f;

	private static List<Request> sRequests = new List<Request>();

	public static void SendRestRequest(string method, string url, string content, RestRequestFinishedDelegate callback)
	{
		SendRestRequest(method, url, content, null, null, null, callback);
	}

	/// <summary>
	/// A signed request: nonce, signature and timestamp go in headers of those names. WWW sends
	/// GET without a body and every other method as POST; a method other than GET or POST is
	/// named in the X-HTTP-Method-Override header.
	/// </summary>
	public static void SendRestRequest(string method, string url, string content, string nonce, string signature, string timestamp, RestRequestFinishedDelegate callback)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");
		if (nonce != null)
		{
			headers.Add("nonce", nonce);
			headers.Add("signature", signature);
			headers.Add("timestamp", timestamp);
		}
		byte[] body = null;
		if (method != "GET")
		{
			body = Encoding.UTF8.GetBytes(content ?? string.Empty);
			if (method != "POST")
			{
				headers.Add("X-HTTP-Method-Override", method);
			}
		}
		Request request = new Request();
		request.www = new WWW(url, body, headers);
		request.callback = callback;
		sRequests.Add(request);
	}

	public static void Update(float deltaTime)
	{
		foreach (Request request in sRequests.ToArray())
		{
			request.time += deltaTime;
			if (request.www.isDone)
			{
				sRequests.Remove(request);
				if (string.IsNullOrEmpty(request.www.error))
				{
					Finish(request, true, GetStatusCode(request.www.responseHeaders), request.www.text);
				}
				else
				{
					Finish(request, false, GetStatusCode(request.www.error), request.www.error);
				}
			}
			else if (request.time > kTimeout)
			{
				sRequests.Remove(request);
				Finish(request, false, 0, "timeout");
			}
		}
	}

	/// <summary>
	/// A result handed in by the platform layer finishes the oldest request still waiting.
	/// </summary>
	public static void OnRestRequestFinished(string result)
	{
		if (sRequests.Count == 0)
		{
			return;
		}
		Request request = sRequests[0];
		sRequests.RemoveAt(0);
		Finish(request, true, 200, result);
	}

	private static void Finish(Request request, bool success, int statusCode, string result)
	{
		request.www.Dispose();
		if (request.callback != null)
		{
			request.callback(success, statusCode, result);
		}
	}

	/// <summary>
	/// The status of an answer, from its status line (e.g. "HTTP/1.1 204 No Content").
	/// </summary>
	private static int GetStatusCode(Dictionary<string, string> responseHeaders)
	{
		string status;
		int statusCode;
		if (responseHeaders.TryGetValue("STATUS", out status) && status.Split(' ').Length > 1 && int.TryParse(status.Split(' ')[1], out statusCode))
		{
			return statusCode;
		}
		return 200;
	}

	/// <summary>
	/// WWW reports an HTTP error as its status line, e.g. "404 Not Found".
	/// </summary>
	private static int GetStatusCode(string error)
	{
		int statusCode;
		if (error.Length >= 3 && int.TryParse(error.Substring(0, 3), out statusCode))
		{
			return statusCode;
		}
		return 0;
	}
}
