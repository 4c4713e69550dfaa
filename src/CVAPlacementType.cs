public enum CVAPlacementType
{
    MissionEnd = 0,
    TutorialEnd,
    LTMEnd1,
    LTMEnd2,
    Energy
}
