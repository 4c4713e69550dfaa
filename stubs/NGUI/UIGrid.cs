// Stand-in for the UI widget library's (NGUI 2.x) grid, with the studio's ResetGrid and
// DestoryChildren: lays its children out in cells of the given size, in rows or columns.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical
	}

	public UIGrid.Arrangement arrangement;

	/// <summary>
	/// Cells per row (or per column when vertical); 0 puts them all on one line.
	/// </summary>
	public int maxPerLine;

	public float cellWidth = 200f;

	public float cellHeight = 200f;

	public bool sorted;

	public bool hideInactive = true;

	public bool repositionNow;

	private bool mStarted;

	private void Start()
	{
		this.mStarted = true;
		this.Reposition();
	}

	private void Update()
	{
		if (this.repositionNow)
		{
			this.repositionNow = false;
			this.Reposition();
		}
	}

	/// <summary>
	/// Places each child (active ones only when hideInactive) at its cell, keeping its z: x grows to
	/// the right and y downwards, in child order or by name when sorted.
	/// </summary>
	public void Reposition()
	{
		if (!this.mStarted)
		{
			this.repositionNow = true;
			return;
		}
		Transform myTrans = base.transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; i++)
		{
			Transform t = myTrans.GetChild(i);
			if (t != null && (!this.hideInactive || t.gameObject.activeSelf))
			{
				list.Add(t);
			}
		}
		if (this.sorted)
		{
			list.Sort((Transform a, Transform b) => string.CompareOrdinal(a.name, b.name));
		}
		int x = 0;
		int y = 0;
		foreach (Transform t in list)
		{
			float depth = t.localPosition.z;
			t.localPosition = (this.arrangement == UIGrid.Arrangement.Horizontal) ? new Vector3(this.cellWidth * (float)x, -this.cellHeight * (float)y, depth) : new Vector3(this.cellWidth * (float)y, -this.cellHeight * (float)x, depth);
			if (++x >= this.maxPerLine && this.maxPerLine > 0)
			{
				x = 0;
				y++;
			}
		}
	}

	/// <summary>
	/// Forgets any pending layout and treats the grid as started, so the next Reposition lays it out
	/// at once.
	/// </summary>
	public void ResetGrid()
	{
		this.mStarted = true;
		this.repositionNow = false;
	}

	/// <summary>
	/// Detaches and destroys every child.
	/// </summary>
	public void DestoryChildren()
	{
		Transform myTrans = base.transform;
		while (myTrans.childCount > 0)
		{
			Transform child = myTrans.GetChild(0);
			child.parent = null;
			Object.Destroy(child.gameObject);
		}
	}
}
