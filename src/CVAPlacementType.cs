/// <summary>
/// Placement kinds; MissionComplete is an alias of MissionEnd (both 0), so TutorialEnd is 1.
/// </summary>
public enum CVAPlacementType
{
    MissionEnd = 0,
    MissionComplete = MissionEnd,
    TutorialEnd,
    LTMEnd1,
    LTMEnd2,
    Energy
}
