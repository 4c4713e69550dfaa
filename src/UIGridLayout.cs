using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays its items out in a grid of cells centred on itself: Width is shared by the columns and
/// Height by the rows, so a size left at 0 stacks everything on that axis. Items are reparented to
/// the grid and keep their z.
/// </summary>
public class UIGridLayout : NUIElement
{
	private class Item
	{
		public Transform transform;

		public int col;

		public int row;
	}

	public float Width;

	public float Height;

	private List<Item> _items = new List<Item>();

	public int colCount { get; private set; }

	public int rowCount { get; private set; }

	public int itemsCount
	{
		get
		{
			return _items.Count;
		}
	}

	public void AddItem(GameObject item, int col, int row)
	{
		AddItem(item.transform, col, row);
	}

	public void AddItem(Transform item, int col, int row)
	{
		float z = item.localPosition.z;
		Util.SetParentAndReset(item, cachedTransform);
		Util.SetLocalZ(item, z);
		Item entry = new Item();
		entry.transform = item;
		entry.col = col;
		entry.row = row;
		_items.Add(entry);
		colCount = Mathf.Max(colCount, col + 1);
		rowCount = Mathf.Max(rowCount, row + 1);
		UpdateLayout();
	}

	/// <summary>
	/// Adds the item after the last one in the row.
	/// </summary>
	public void AddItemInRow(GameObject item, int row = 0)
	{
		int col = 0;
		foreach (Item entry in _items)
		{
			if (entry.row == row)
			{
				col = Mathf.Max(col, entry.col + 1);
			}
		}
		AddItem(item, col, row);
	}

	/// <summary>
	/// Adds the item below the last one in the column.
	/// </summary>
	public void AddItemInCol(GameObject item, int col = 0)
	{
		int row = 0;
		foreach (Item entry in _items)
		{
			if (entry.col == col)
			{
				row = Mathf.Max(row, entry.row + 1);
			}
		}
		AddItem(item, col, row);
	}

	/// <summary>
	/// Places every item at the centre of its cell; the first row is the top one. Example: Width
	/// 1000 with two columns puts them at x -250 and 250.
	/// </summary>
	public void UpdateLayout()
	{
		float cellWidth = (colCount > 0) ? (Width / colCount) : 0f;
		float cellHeight = (rowCount > 0) ? (Height / rowCount) : 0f;
		foreach (Item entry in _items)
		{
			if (entry.transform == null)
			{
				continue;
			}
			Vector3 position = entry.transform.localPosition;
			position.x = (entry.col + 0.5f) * cellWidth - Width / 2f;
			position.y = Height / 2f - (entry.row + 0.5f) * cellHeight;
			entry.transform.localPosition = position;
		}
	}

	/// <summary>
	/// Sizes every UISimpleButton item to its cell, on the axes that have a size.
	/// </summary>
	public void SetMaxSizeForUISimpleButtons()
	{
		foreach (Item entry in _items)
		{
			UISimpleButton button = (entry.transform != null) ? entry.transform.GetComponent<UISimpleButton>() : null;
			if (button != null)
			{
				float width = (Width > 0f && colCount > 0) ? (Width / colCount) : button.width;
				float height = (Height > 0f && rowCount > 0) ? (Height / rowCount) : button.height;
				button.SetSize(width, height);
			}
		}
	}

	/// <summary>
	/// Forgets the items; they stay where they are.
	/// </summary>
	public void Clear()
	{
		_items.Clear();
		colCount = 0;
		rowCount = 0;
	}

	public void DestroyAll()
	{
		foreach (Item entry in _items)
		{
			if (entry.transform != null)
			{
				Object.Destroy(entry.transform.gameObject);
			}
		}
		Clear();
	}
}
