using System;
using UnityEngine;

/// <summary>
/// The sale countdown on a shop plate: shown while the plate's item is on a timed sale, as hours,
/// minutes and seconds left, e.g. "26:03:09".
/// </summary>
public class ShopTimer : MonoBehaviour
{
	public UILabel timeLabel;

	private CommonShopItem _item;

	private void Awake()
	{
		if (timeLabel == null)
		{
			timeLabel = GetComponentInChildren<UILabel>();
		}
	}

	public void SetTime(CommonShopItem item)
	{
		_item = item;
		base.gameObject.SetActive(item != null && item.IsSaleWithTimer && item.IsOnSale());
		Refresh();
	}

	/// <summary>
	/// Types the time in after delay, when the timer is shown.
	/// </summary>
	public void AddAppearAnimations(ref UIAnimationList anims, float delay)
	{
		if (timeLabel != null && base.gameObject.activeInHierarchy)
		{
			anims.Add(timeLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay, 0.4f, Interpolators.EasingType.Linear));
		}
	}

	private void Update()
	{
		if (Util.DoRarely(this, "Refresh", 0.5f))
		{
			Refresh();
		}
	}

	private void Refresh()
	{
		if (_item == null || timeLabel == null)
		{
			return;
		}
		TimeSpan left = _item.overrideTimeLeft;
		if (left < TimeSpan.Zero)
		{
			left = TimeSpan.Zero;
		}
		string text = string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
		if (timeLabel.text != text)
		{
			timeLabel.text = text;
		}
	}
}
