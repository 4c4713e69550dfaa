using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A pen in the air for the aerial hunter-killer, joined to others by connectors and flight lanes.
/// </summary>
public class HKAerialPen : HdPen
{
	public bool CanHoverAndShoot;

	public bool CanMoveAndShoot;

	/// <summary>
	/// A free connected pen at random, other than the one last fled to when there is a choice; a
	/// pen to shoot from is preferred when shooting on the move.
	/// </summary>
	public HKAerialPen GetRandomConnectorHkPen(HKAerialPen lastEscapePen, bool shootOnMove)
	{
		List<HKAerialPen> free = connectors.OfType<HKAerialPen>().Where(p => p.IsFreeToOccupy()).ToList();
		if (free.Count > 1)
		{
			free.Remove(lastEscapePen);
		}
		if (shootOnMove && free.Any(p => p.CanMoveAndShoot))
		{
			free = free.Where(p => p.CanMoveAndShoot).ToList();
		}
		return (free.Count == 0) ? null : Util.RandomFrom(free);
	}

	/// <summary>
	/// A lane from this pen to target at random, other than lastEscapePath when there is a choice;
	/// null when there is none.
	/// </summary>
	public HKAerialPath GetPathToTargetPen(HKAerialPath lastEscapePath, HKAerialPen target)
	{
		List<HKAerialPath> paths = Object.FindObjectsOfType<HKAerialPath>().Where(p => p.StartPen == this && p.EndPen == target).ToList();
		if (paths.Count > 1)
		{
			paths.Remove(lastEscapePath);
		}
		return (paths.Count == 0) ? null : Util.RandomFrom(paths);
	}
}
