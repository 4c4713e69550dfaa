/// <summary>
/// A Singleton that owns one named log channel; subclasses name it and set its level in their
/// constructor.
/// </summary>
public class LoggerSingleton<T> : Singleton<T> where T : class, new()
{
	private Logging.ILogger mLogger;

	protected void SetLoggerName(string name)
	{
		mLogger = Logging.GetLogger(name);
	}

	protected void SetLevel(int level)
	{
		mLogger.SetLevel(level);
	}

	protected void SetLevel(Logging.Level level)
	{
		mLogger.SetLevel((int)level);
	}
}
