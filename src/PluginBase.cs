/*
 * Base class for plugins that share a name, a log channel and an enabled flag. Parse reads the
 * common flags from a config node, subclasses read their own keys after it, and AddMessage routes
 * log lines under the plugin's name.
 */
using System.Xml;

public abstract class PluginBase
{
    private string      mName;
    private DebugLog.Type mLogType;
    private bool        mEnabled;
    private bool        mInitPostConfigLoad;

    public abstract void Initialize();

    public abstract void DebugPrint();

    public PluginBase(DebugLog.Type logType, string name)
    {
        mLogType = logType;
        mName = name;
        mEnabled = true;
        mInitPostConfigLoad = false;
    }

    ~PluginBase()
    {
    }

    public virtual void ApplicationEnteredForeground()
    {
    }

    public virtual void ApplicationEnteredBackground()
    {
    }

    public virtual void Update(float deltaTime)
    {
    }

    public virtual void Parse(XmlNode node)
    {
        // A missing "enabled" attribute counts as enabled, which matches the constructor's
        // default.
        mEnabled = HdXmlUtils.GetBool(node, "enabled", true);
        if (!mEnabled)
        {
            AddMessage("Disabled.");
        }

        // This flag is only stored and exposed through InitPostConfigLoad; this class does not act
        // on it.
        mInitPostConfigLoad = HdXmlUtils.GetBool(node, "init_post_config_load", false);
        if (mInitPostConfigLoad)
        {
            AddMessage("init_post_config_load = true.");
        }
    }

    public virtual void Destroy()
    {
    }

    public bool Enabled
    {
        get { return mEnabled; }
    }

    public string Name
    {
        get { return mName; }
    }

    public bool InitPostConfigLoad
    {
        get { return mInitPostConfigLoad; }
    }

    protected void AddMessage(string message)
    {
        // Prefixes each line with the plugin name, for example "Facebook: Initialized.".
        DebugLog.Print(mLogType, string.Format("{0}: {1}", mName, message));
    }

    /// <summary>
    /// Subclasses can turn themselves off at any time, and guarded methods then return early.
    /// </summary>
    protected void Disable()
    {
        mEnabled = false;
    }
}
