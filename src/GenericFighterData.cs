/// <summary>
/// Enemy data with a gender field; IsFemale matches exactly "female", and Regular shares Generic's
/// value 0.
/// </summary>
public class GenericFighterData : EnemyData
{
    public enum eType
    {
        Generic = 0,
        Regular = Generic,
        Squadmate,
        MiniTurret,
        Count
    }
    public string gender;
    
    public bool IsFemale { get { return gender == "female"; } }
}
