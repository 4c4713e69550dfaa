using UnityEngine;

/// <summary>
/// A place on an HdPath, placed below it. The path tells it, on Init, the nearest piece of the
/// path: the points before and after it and how far it lies from the next one.
/// </summary>
public class HdPathLocator : MonoBehaviour
{
	public int PreviousPathPointIndex
	{
		get;
		private set;
	}

	public int NextPathPointIndex
	{
		get;
		private set;
	}

	public float DistanceToNextPoint
	{
		get;
		private set;
	}

	public void PlaceOnPath(HdPath path)
	{
		Vector3 position = transform.position;
		float best = float.MaxValue;
		for (int i = 0; i + 1 < path.GetNumberOfPoints(); i++)
		{
			Vector3 a = path.GetPointPositionByIndex(i);
			Vector3 b = path.GetPointPositionByIndex(i + 1);
			float distance = (Util.ClosestPointOnSegment(position, a, b) - position).magnitude;
			if (distance < best)
			{
				best = distance;
				PreviousPathPointIndex = i;
				NextPathPointIndex = i + 1;
				DistanceToNextPoint = (b - position).magnitude;
			}
		}
	}
}
