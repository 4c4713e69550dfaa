/// <summary>
/// The way the player runs from one cover to the next: the start cover hands it out for the
/// destination (Cover.GetPathToCover).
/// </summary>
public class PlayerPath : HdPath
{
	public Cover StartCover;

	public Cover DestinationCover;

	public void InitByMission(MissionData missionData)
	{
		Init();
		if (StartCover != null)
		{
			StartCover.AddPath(this);
		}
	}
}
