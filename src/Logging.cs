using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named log channels, each with its own level. A record that passes its channel's level goes to
/// the handler, which by default writes to the engine console.
/// </summary>
public static class Logging
{
	/// <summary>
	/// Gaps allow custom levels through SetLevel. A channel passes records at or above its own
	/// level, so 25 lets WARN and higher through.
	/// </summary>
	public enum Level
	{
		NOTSET = 0,
		DEBUG = 10,
		INFO = 20,
		WARN = 30,
		ERROR = 40,
		CRITICAL = 50
	}

	public struct LogRecord
	{
		public string name;
		public Level level;
		public UnityEngine.Object context;
		public string format;
		public object[] args;
	}

	public interface ILogger
	{
		void SetLevel(int level);
		void Debug(UnityEngine.Object context, string format, params object[] args);
		void Debug(string format, params object[] args);
		void Info(UnityEngine.Object context, string format, params object[] args);
		void Info(string format, params object[] args);
		void Warn(UnityEngine.Object context, string format, params object[] args);
		void Warn(string format, params object[] args);
		void Error(UnityEngine.Object context, string format, params object[] args);
		void Error(string format, params object[] args);
		void Critical(UnityEngine.Object context, string format, params object[] args);
		void Critical(string format, params object[] args);
	}

	public abstract class HandlerBase
	{
		/// <summary>
		/// Passed by ref so the struct is not copied per handler call.
		/// </summary>
		public abstract void Emit(ref LogRecord record);

		protected string Format(ref LogRecord record)
		{
			// Without args the format is printed as is, so braces in a plain message are not
			// parsed. Info("{x}") prints "{x}".
			string message = (record.args == null || record.args.Length == 0) ? record.format : string.Format(record.format, record.args);
			if (record.context != null)
			{
				// The engine's overloaded null check treats a destroyed context as null. The
				// context's name is appended in parentheses.
				return string.Format("[{0}] {1}: {2} ({3})", record.name, record.level, message, record.context.name);
			}
			return string.Format("[{0}] {1}: {2}", record.name, record.level, message);
		}
	}

	private class ConsoleHandler : HandlerBase
	{
		public override void Emit(ref LogRecord record)
		{
			string message = Format(ref record);
			// ERROR and CRITICAL go to the error log, WARN to the warning log, and everything
			// lower to the plain log.
			if (record.level >= Level.ERROR)
			{
				UnityEngine.Debug.LogError(message);
			}
			else if (record.level >= Level.WARN)
			{
				UnityEngine.Debug.LogWarning(message);
			}
			else
			{
				UnityEngine.Debug.Log(message);
			}
		}
	}

	private class Logger : ILogger
	{
		private string mName;
		/// <summary>
		/// DEBUG and INFO are dropped until SetLevel lowers this. 0 passes everything, and anything
		/// above 50 passes nothing.
		/// </summary>
		private int mLevel = (int)Level.WARN;

		public Logger(string name)
		{
			mName = name;
		}

		public void SetLevel(int level)
		{
			mLevel = level;
		}

		private void Log(Level level, UnityEngine.Object context, string format, object[] args)
		{
			if ((int)level < mLevel)
			{
				return;
			}
			LogRecord record = new LogRecord();
			record.name = mName;
			record.level = level;
			record.context = context;
			record.format = format;
			record.args = args;
			// Every channel shares this one handler.
			msHandler.Emit(ref record);
		}

		public void Debug(UnityEngine.Object context, string format, params object[] args) { Log(Level.DEBUG, context, format, args); }
		public void Debug(string format, params object[] args) { Log(Level.DEBUG, null, format, args); }
		public void Info(UnityEngine.Object context, string format, params object[] args) { Log(Level.INFO, context, format, args); }
		public void Info(string format, params object[] args) { Log(Level.INFO, null, format, args); }
		public void Warn(UnityEngine.Object context, string format, params object[] args) { Log(Level.WARN, context, format, args); }
		public void Warn(string format, params object[] args) { Log(Level.WARN, null, format, args); }
		public void Error(UnityEngine.Object context, string format, params object[] args) { Log(Level.ERROR, context, format, args); }
		public void Error(string format, params object[] args) { Log(Level.ERROR, null, format, args); }
		public void Critical(UnityEngine.Object context, string format, params object[] args) { Log(Level.CRITICAL, context, format, args); }
		public void Critical(string format, params object[] args) { Log(Level.CRITICAL, null, format, args); }
	}

	/// <summary>
	/// One logger per name, shared by all callers, so SetLevel on any holder affects them all.
	/// </summary>
	private static Dictionary<string, Logger> msLoggers = new Dictionary<string, Logger>();
	private static HandlerBase msHandler = new ConsoleHandler();

	/// <summary>
	/// Returns the channel of that name, creating it at level WARN on first use.
	/// </summary>
	public static ILogger GetLogger(string name)
	{
		Logger logger;
		if (!msLoggers.TryGetValue(name, out logger))
		{
			logger = new Logger(name);
			msLoggers[name] = logger;
		}
		return logger;
	}
}
