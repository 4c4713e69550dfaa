/// <summary>
/// Caches the server UTC time on each Update and treats DateTime.MinValue from
/// ServerTime.GetCurrentUTCTime as not yet known. Initialize passes the enabled flag to
/// ServerTime.Init. UtcTime asserts that the value cached at the last Update was valid, so callers
/// should check IsValid first.
/// </summary>
public class PluginServerTime : PluginBase
{
    public PluginServerTime() : base(DebugLog.Type.Network, "ServerTime")
    {
    }

    ~PluginServerTime()
    {

    }

    public override void Initialize()
    {
        ServerTime.Init(Enabled);

        AddMessage(string.Format("Initialized.", new object[0]));
    }

    public override void DebugPrint()
    {
        AddMessage(string.Format("Enabled: {0}.", Enabled));
    }

    public override void Update(float deltaTime)
    {
        mUtcTime = ServerTime.GetCurrentUTCTime();
        mIsValid = (mUtcTime != System.DateTime.MinValue);
    }

    public bool IsValid
    {
        get 
        {
            return mIsValid;
        }
    }

    public System.DateTime UtcTime
    {
        get
        {
            bool isValid = true;
            HdDebug.Assert(mIsValid == isValid);
            return mUtcTime;
        }
    }

    private ServerTime mServerTime;
    private System.DateTime mUtcTime;
    private bool mIsValid;
}
