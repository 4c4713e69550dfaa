/// <summary>
/// Base runtime action: Start and Destroy do nothing and Update returns true, so a plain action
/// completes on its first Update; subclasses override these.
/// </summary>
public class HdEventAction
{
    public HdEventAction( HdEventActionData data )
    {
        mData = data;
    }

    public virtual void Start()
    {
    }

    public virtual bool Update( float deltaTime )
    {
        return true;
    }

    public virtual void Destroy()
    {
    }

    // Accessors.
    public HdEventActionData Data
    {
        get { return mData; }
    }

    protected void AddMessage( string message )
    {
        DebugLog.Print( DebugLog.Type.Action, string.Format( "{0}: {1}", GetType().Name, message ) );
    }

    protected HdEventActionData mData;
}
