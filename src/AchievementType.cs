/// <summary>
/// Achievement categories, with Invalid at -1 standing for no category.
/// </summary>
public enum AchievementType
{
	Invalid = -1,
	MissionComplete = 0,
	EnemiesKilled = 1,
	AllMissionsComplete = 2
}
