/*
 * Chooses and shows a placement. Mission-complete placements turn the exit reason into a success
 * or failure end option, and other placement types pass Invalid. The first placement in the data
 * whose TryShow accepts stops the search.
 */
using System;

public class CVAManager
{
	public static bool TryShowCVA(CVAPlacementType type, Mission1.ExitReason exitReason, MissionData mission)
	{
		if (type == CVAPlacementType.MissionComplete)
		{
			if (exitReason == Mission1.ExitReason.Success)
			{
				return CVAManager.TryShowCVA(type, MissionEndOptions.Success, mission);
			}
			// Any exit reason whose enum name contains "Failure" counts as failure. Any other
			// non-success reason returns false without checking placements.
			if (exitReason.ToString().Contains("Failure"))
			{
				return CVAManager.TryShowCVA(type, MissionEndOptions.Failure, mission);
			}
		}
		else
		{
			return CVAManager.TryShowCVA(type, MissionEndOptions.Invalid, mission);
		}
		return false;
	}

	public static bool TryShowCVA(CVAPlacementType type, MissionEndOptions endoption, MissionData mission)
	{
		foreach (CVAPlacementData current in Main.Instance.Data.cvaPlacements.Values)
		{
			if (current.TryShow(type, endoption, mission))
			{
				return true;
			}
		}
		return false;
	}
}
