/*
 * Path queries over point lists and navmesh paths: the nearest point on a polyline together with
 * its segment index, and the summed corner-to-corner length of a NavMeshPath from any corner
 * onward.
 */
using UnityEngine;

using System.Collections.Generic;

public static class PathHelper
{
	/// <summary>
	/// Checks each segment path[i]..path[i+1] and keeps the one whose offset from
	/// Util.DistanceToSegment has the smallest squared length. With fewer than two points, no
	/// segment is checked, and the result is Vector3.zero with index 0.
	/// </summary>
	public static Vector3 FindNearestPointOnPath(List<Vector3> path, Vector3 point, out int index)
	{
		Vector3 ret = Vector3.zero;
		float nearest = float.MaxValue;
		index = 0;

		for (int i = 0; i < path.Count - 1; ++i)
		{
			bool isSegmentStart;
			Vector3 dt = Util.DistanceToSegment(point, path[i], path[i + 1], out isSegmentStart);

			if (dt.sqrMagnitude < nearest)
			{
				// The result is the query point minus the winning offset, and index is where the
				// winning segment starts.
				ret = point - dt;
				index = i;
				nearest = dt.sqrMagnitude;
			}
		}

		return ret;
	}

	public static float GetPathLength(UnityEngine.NavMeshPath path)
	{
		return GetPathLength(path, 0);
	}

	public static float GetPathLength(UnityEngine.NavMeshPath path, int startIndex)
	{
		float dt = 0.0f;

		// If startIndex is at or past the last corner, the loop never runs and the length is 0.
		for (int i = startIndex; i < path.corners.Length - 1; ++i)
		{
			dt += (path.corners[i + 1] - path.corners[i]).magnitude;
		}

		return dt;
	}
}
