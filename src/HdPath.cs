using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A curve through the HdPathPoint children, in their order, cubic between neighbours through
/// their control points. The path locators below it learn on Init between which points they lie.
/// Points can be added for one trip (AddPathPoint) and taken away again (RemoveAddedPathPoints).
/// </summary>
public class HdPath : MonoBehaviour
{
	private const float StepOfTime = 0.001f;

	public bool mDrawGizmos = true;

	public bool mDrawControlPoints = true;

	public Color mColor = Color.white;

	protected List<HdPathPoint> mPoints = new List<HdPathPoint>();

	private List<HdPathPoint> mAddedFirst = new List<HdPathPoint>();

	private List<HdPathPoint> mAddedLast = new List<HdPathPoint>();

	private List<HdPathLocator> mPathLocators = new List<HdPathLocator>();

	public List<HdPathLocator> PathLocators
	{
		get
		{
			return mPathLocators;
		}
	}

	public virtual void Init()
	{
		mPoints.Clear();
		mPoints.AddRange(mAddedFirst);
		foreach (HdPathPoint point in GetComponentsInChildren<HdPathPoint>())
		{
			if (!mAddedFirst.Contains(point) && !mAddedLast.Contains(point))
			{
				mPoints.Add(point);
			}
		}
		mPoints.AddRange(mAddedLast);
		mPathLocators.Clear();
		mPathLocators.AddRange(GetComponentsInChildren<HdPathLocator>());
		foreach (HdPathLocator locator in mPathLocators)
		{
			locator.PlaceOnPath(this);
		}
	}

	public int GetNumberOfPoints()
	{
		return mPoints.Count;
	}

	public Vector3 GetPointPositionByIndex(int index)
	{
		return mPoints[Mathf.Clamp(index, 0, mPoints.Count - 1)].transform.position;
	}

	/// <summary>
	/// t runs from 0 at the first point to 1 at the last, each piece between two points taking an
	/// equal share.
	/// </summary>
	public Vector3 GetPointAt(float t)
	{
		if (mPoints.Count < 2)
		{
			return (mPoints.Count == 0) ? transform.position : mPoints[0].transform.position;
		}
		int pieces = mPoints.Count - 1;
		float scaled = Mathf.Clamp01(t) * pieces;
		int i = Mathf.Min(Mathf.FloorToInt(scaled), pieces - 1);
		float u = scaled - i;
		HdPathPoint a = mPoints[i];
		HdPathPoint b = mPoints[i + 1];
		float v = 1f - u;
		return v * v * v * a.transform.position + 3f * v * v * u * a.NextControl + 3f * v * u * u * b.PrevControl + u * u * u * b.transform.position;
	}

	/// <summary>
	/// Walks on from time until the curve is distance away from position; rTime is where it
	/// stopped, 1 at the end of the path.
	/// </summary>
	public Vector3 GetNextPointByTimeAndDistance(Vector3 position, float time, float distance, out float rTime)
	{
		float t = Mathf.Clamp01(time);
		Vector3 point = GetPointAt(t);
		while (t < 1f && (point - position).magnitude < distance)
		{
			t = Mathf.Min(1f, t + StepOfTime);
			point = GetPointAt(t);
		}
		rTime = t;
		return point;
	}

	/// <summary>
	/// Adds a point for the coming trip, ahead of the others or, when last is set, after them.
	/// Call Init afterwards.
	/// </summary>
	public void AddPathPoint(Vector3 position, Vector3 direction, float magnitude, string name, bool last = false)
	{
		GameObject obj = new GameObject(name);
		obj.transform.parent = transform;
		obj.transform.position = position;
		HdPathPoint point = obj.AddComponent<HdPathPoint>();
		point.SetControlPointsMagnitudeAndDirection(magnitude, direction);
		if (last)
		{
			mAddedLast.Add(point);
		}
		else
		{
			mAddedFirst.Insert(0, point);
		}
	}

	public void RemoveAddedPathPoints()
	{
		foreach (HdPathPoint point in mAddedFirst)
		{
			mPoints.Remove(point);
			Destroy(point.gameObject);
		}
		foreach (HdPathPoint point in mAddedLast)
		{
			mPoints.Remove(point);
			Destroy(point.gameObject);
		}
		mAddedFirst.Clear();
		mAddedLast.Clear();
	}
}
