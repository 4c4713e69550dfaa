/// <summary>
/// Data record linking one mission identifier to one achievement identifier.
/// </summary>
public class AchievemenConfigData : BaseData
{
    public string MissionID;
    public string AchievementID;
}
