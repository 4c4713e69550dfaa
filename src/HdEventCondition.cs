/// <summary>
/// Base runtime condition whose IsMet returns true, so an event using it moves to its action on the
/// first Update.
/// </summary>
public class HdEventCondition
{
    public HdEventCondition( HdEventConditionData data )
    {
        mData = data;
    }


    public virtual void Start()
    {
    }

    public virtual void Update( float deltaTime )
    {
    }

    public virtual void Destroy()
    {
    }

    public virtual bool IsMet()
    {
        return true;
    }

    // Accessors.
    public HdEventConditionData Data
    {
        get { return mData; }
    }

    protected HdEventConditionData mData;
}
