/*
 * Adds a badge child with its own label to the main button; the badge is shown only while its text
 * is non-empty.
 */
using UnityEngine;

public class UIMainButtonWithBadge : UIMainButton
{
	private Transform _badge;

	private UILabel _badgeLabel;
	protected override void Awake()
	{
		base.Awake();

		this.GetComponent(ref _badge, "Badge");

		Util.GetComponent(_badge, ref _badgeLabel, "Label");
	}

	public void SetBadgeText(string text)
	{
		_badge.gameObject.SetActive(!string.IsNullOrEmpty(text));

		_badgeLabel.text = text;
	}

}
