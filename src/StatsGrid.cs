/*
 * A vertical list of stat rows backed by a reusable pool of StatsInfoElement objects. Init grows
 * the pool, ClearStats hides every row and rewinds the fill count, and each AddStat variant fills
 * the next hidden row and re-spaces the grid so that the visible rows share a fixed total height.
 * Rows are never destroyed, only hidden and reused.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class StatsGrid : MonoBehaviour {
	private List<StatsInfoElement> _statsInfoElements = new List<StatsInfoElement>();

	private UIGrid _grid;

	public float height = 200f;

	private int _statsCount;

	/// <summary>
	/// Only grows the pool, so a smaller maxCount on a later call keeps the existing rows. It must
	/// run before any AddStat, since it also creates the grid.
	/// </summary>
	public void Init(int maxCount) {
		_grid = this.gameObject.GetOrAddComponent<UIGrid>();
		_grid.arrangement = UIGrid.Arrangement.Vertical;

		while (_statsInfoElements.Count < maxCount) {
			StatsInfoElement e = Util.CreateGameObject("StatsInfoElement").GetComponent<StatsInfoElement>();
			e.transform.SetParentAndReset(_grid.transform);
			float scale = Screen.height / Screen.dpi > 2.7f ? 1.2f : 1f;
			scale = 1f;
			e.transform.localScale = new Vector3(scale, scale, 1);
			_statsInfoElements.Add(e);
		}
	}

	/// <summary>
	/// Call this before refilling; otherwise new stats are placed after the ones already shown.
	/// </summary>
	public void ClearStats() {
		_statsInfoElements.ForEach(e => {
			e.gameObject.SetActive(false);
		});

		_statsCount = 0;
	}

	public void AddStat(string name, float val, float alternativeVal, float maxVal, StatsInfoElement.Mode mode) {
		AddStat(name, val, alternativeVal, maxVal, mode, null, Color.white, false);
	}
	
	public void AddStat(string name, float val, float alternativeVal, float maxVal, StatsInfoElement.Mode mode, bool blueMinus) {
		AddStat(name, val, alternativeVal, maxVal, mode, null, Color.white, blueMinus);
	}

	public void AddStat(string name, float val, float alternativeVal, float maxVal, StatsInfoElement.Mode mode, string iconSprite, Color iconColor, bool blueMinus) {
		// Stats beyond the pool size are dropped without notice.
		if (_statsCount >= _statsInfoElements.Count) {
			return;
		}

		_statsInfoElements[_statsCount].gameObject.SetActive(true);

		// Zero substitutes turn off value remapping, so a row reused after a substitution call
		// does not keep the old range.
		_statsInfoElements[_statsCount].SetSubstituteValues(0f, 0f);
		_statsInfoElements[_statsCount].SetInfo(name, val, alternativeVal, maxVal, mode, iconSprite, iconColor, blueMinus);

		_statsCount++;

		Reposition();
	}

	public void AddStatWithSubstitutions(string name, float val, float alternativeVal, float maxVal, float minSub, float maxSub, StatsInfoElement.Mode mode) {
		AddStatWithSubstitutions(name, val, alternativeVal, maxVal, minSub, maxSub, mode, null, Color.white, false);
	}

	public void AddStatWithSubstitutions(string name, float val, float alternativeVal, float maxVal, float minSub, float maxSub, StatsInfoElement.Mode mode, bool blueMinus) {
		AddStatWithSubstitutions(name, val, alternativeVal, maxVal, minSub, maxSub, mode, null, Color.white, blueMinus);
	}

	public void AddStatWithSubstitutions(string name, float val, float alternativeVal, float maxVal, float minSub, float maxSub, StatsInfoElement.Mode mode, string iconSprite, Color iconColor, bool blueMinus) {
		if (_statsCount >= _statsInfoElements.Count) {
			return;
		}

		_statsInfoElements[_statsCount].gameObject.SetActive(true);

		_statsInfoElements[_statsCount].SetSubstituteValues(minSub, maxSub);
		_statsInfoElements[_statsCount].SetInfo(name, val, alternativeVal, maxVal, mode, iconSprite, iconColor, blueMinus);

		_statsCount++;

		Reposition();
	}

	void Reposition() {
		// The total height is split evenly: 200 across four stats gives cells of 50. With no
		// stats, a cell height of 1 avoids dividing by zero.
		float cellHeight = _statsCount <= 0 ? 1f : height / _statsCount;
		
		float h = Screen.height / Screen.dpi > 2.7f ? 1.5f : 1f;
		h = 1f;
		_grid.cellHeight = cellHeight * h;
		_grid.Reposition();
	}

	/// <summary>
	/// Skipped when advanced UI animations are off. Otherwise each visible row starts 0.15 s after
	/// the previous one, giving delays of 0, 0.15, 0.3 and so on.
	/// </summary>
	public void PlayAppearAnimation() {
		if (!Main.Instance.QualitySetter.AdvancedUIAnimations) {
			return;
		}
		
		float delay = 0;
		foreach (var e in _statsInfoElements) {
			if (e.gameObject.activeSelf) {
				e.PlayAppearAnimation(delay);
				delay += 0.15f;
			}
		}
	}

	private void Update() {
	}
}
