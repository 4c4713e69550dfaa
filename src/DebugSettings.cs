/// <summary>
/// Singleton for debug settings; Settings stays null until Initialize loads
/// "Debug/DebugSettings.xml".
/// </summary>
public class DebugSettings : Singleton<DebugSettings>
{
	private HdSettings mSettings;

	public DebugSettings()
	{
	}

	public void Initialize()
	{
		mSettings = new HdSettings();
		mSettings.Load("Debug/DebugSettings.xml");
	}

	~DebugSettings()
	{
	}

	public HdSettings Settings
	{
		get
		{
			return mSettings;
		}
	}
}
