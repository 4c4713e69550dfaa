/*
 * Queues 3D lines until Render3d passes them to Debug.DrawLine and empties the queue, and draws 2D
 * boxes and labels at once, shifted by SetPosition; the scale changes only the TextHeight and
 * CalculateTextWidth measures.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Immediate debug drawing: 3D lines queued and drawn by Render3d, and 2D text and boxes drawn at
/// once from OnGUI, offset by SetPosition and scaled by SetScale.
/// </summary>
public class DebugRenderer : Singleton<DebugRenderer>
{
	private struct Line
	{
		public Vector3 start;
		public Vector3 end;
		public Color color;
	}

	private const float kTextHeight = 20f;
	private const float kCharWidth = 10f;

	private List<Line> mLines = new List<Line>();
	private float mScale = 1f;
	private Vector2 mPosition;

	public float TextHeight
	{
		get
		{
			return kTextHeight * mScale;
		}
	}

	public void SetScale(float scale)
	{
		mScale = scale;
	}

	public void SetPosition(float x, float y)
	{
		mPosition = new Vector2(x, y);
	}

	public float CalculateTextWidth(string text)
	{
		// Assumes a fixed width per character: five letters at scale 2 give 5 * 10 * 2 = 100.
		return text.Length * kCharWidth * mScale;
	}

	public void Line3d(Vector3 start, Vector3 end, Color color)
	{
		Line line = new Line();
		line.start = start;
		line.end = end;
		line.color = color;
		mLines.Add(line);
	}

	public void Render3d()
	{
		foreach (Line line in mLines)
		{
			Debug.DrawLine(line.start, line.end, line.color);
		}
		// Each queued line is drawn by one Render3d call only, so it must be queued again to be
		// drawn again.
		mLines.Clear();
	}

	public void Rect2d(Rect rect, Color color, bool outline)
	{
		// Restoring GUI.color afterwards keeps the tint off later GUI calls.
		Color previous = GUI.color;
		GUI.color = color;
		GUI.Box(Offset(rect), string.Empty);
		GUI.color = previous;
	}

	public void Text2d(Rect rect, string text)
	{
		GUI.Label(Offset(rect), text);
	}

	private Rect Offset(Rect rect)
	{
		// Only the origin moves: a position of (10, 20) draws a rect at (5, 5) at (15, 25), with
		// its size unchanged.
		return new Rect(mPosition.x + rect.x, mPosition.y + rect.y, rect.width, rect.height);
	}
}
