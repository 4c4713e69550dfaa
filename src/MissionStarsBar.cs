/*
 * Shows a mission's star count as a row of sprites. Awake collects the child sprites and sorts
 * them left to right by local x.
 */
using UnityEngine;
using System;

public class MissionStarsBar : MonoBehaviour
{
	UISprite[] _stars = null;
	public Color colorEmpty;
	public Color colorFull;

	private void Awake()
	{
		_stars = gameObject.GetComponentsInChildren<UISprite>();
		Array.Sort(_stars, (UISprite b1, UISprite b2) => {
		return b1.transform.localPosition.x.CompareTo(b2.transform.localPosition.x); });
	}

	/// <summary>
	/// Fills the first count stars. A count of 0 or less empties all of them, and a count above the
	/// sprite number fills all.
	/// </summary>
	public void SetStars(int count)
	{
        for (int i = 0; i < _stars.Length; i++)
		{
			ToggleStar(_stars[i], i < count);
		}
	}

	private void ToggleStar(UISprite star, bool on)
	{
		star.spriteName = on ? "MissionStarFull" : "MissionStarEmpty";
		star.color = on ? colorFull : colorEmpty;
	}
}
