/*
 * Shows a mission difficulty as a row of bar sprites and a text label. Awake collects the child
 * sprites and sorts them left to right. Setting difficulty fills bars up to that difficulty's
 * position in its tier color and empties the rest.
 */
using UnityEngine;
using System;

public class MissionDifficultyBar : MonoBehaviour
{
	private UISprite[] _bars;

	public Color colorEmpty;
	public Color colorEasy;
	public Color colorNormal;
	public Color colorHard;

	private UILabel _label;

	private Mission.Difficulty _difficulty;

	private void Awake()
	{
		_bars = gameObject.GetComponentsInChildren<UISprite>();
		Array.Sort(_bars, (UISprite b1, UISprite b2) => {
			return b1.transform.localPosition.x.CompareTo(b2.transform.localPosition.x);
		});
		Util.GetComponent(this, ref _label, "Label");
	}

	/// <summary>
	/// The setter also repaints the bars and label. The getter returns the stored value and does
	/// not read the bars.
	/// </summary>
	public Mission.Difficulty difficulty
	{
		set
		{
			_difficulty = value;
			SetDifficulty(difficulty);
		}
		get
		{
			return _difficulty;
		}
	}

	private void SetDifficulty(Mission.Difficulty difficulty)
	{
		for (int i = 0; i < _bars.Length; i++)
		{
			// Bar i is filled when i is at most the enum's integer value, so each higher value
			// fills one more bar from the left.
			ToggleBar(_bars[i], i <= (int)difficulty, difficulty);
		}
		_label.text = Mission.DifficultyToString(difficulty);
	}

	private void ToggleBar(UISprite bar, bool on, Mission.Difficulty difficulty)
	{
		bar.spriteName = on ? "DifficultyFull" : "DifficultyEmpty";
		// All filled bars share one color: colorEasy for Easy, colorNormal for Normal, and
		// colorHard for any other value.
		bar.color = on ? (difficulty == Mission.Difficulty.Easy ? colorEasy : (difficulty == Mission.Difficulty.Normal ? colorNormal : colorHard)) : colorEmpty;
	}
}
