// Stand-in for the engine's Debug: log lines go to the console (errors to standard error); the
// drawing helpers draw nothing. This is a release build: isDebugBuild is false.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		public static bool isDebugBuild
		{
			get { return false; }
		}

		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		/// <summary>
		/// context is ignored in this stub, unlike Unity, which uses it to highlight that object
		/// when the console entry is selected.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogWarning(object message, Object context)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogError(object message, Object context)
		{
			Write(LogType.Error, message);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception);
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
		{
		}

		internal static void Write(LogType type, object message)
		{
			if (type == LogType.Exception)
			{
				EngineHost.Exceptions.Add((Exception)message);
			}
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Log)
			{
				Console.WriteLine(text);
			}
			else
			{
				Console.Error.WriteLine(type + ": " + text);
			}
		}
	}
}
