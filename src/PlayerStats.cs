/// <summary>
/// Names used by the player's statistics: eAdType names the kinds of ads shown, under which
/// GlobalStatistics counts them.
/// </summary>
public static class PlayerStats
{
	public enum eAdType
	{
		interstitial,
	}
}
