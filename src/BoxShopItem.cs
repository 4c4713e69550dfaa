/*
 * Mystery box shop entry. Giving it opens a MysteryBoxPopup with the box's localized name,
 * description and three prices instead of adding anything to the inventory. Optional start and end
 * date strings decide when the box is shown and when it carries a new badge. IsPurchasedWhenGiven
 * returns true, which makes CommonShopItem.Purchase skip its confirmation popup and call
 * MakePurchase directly.
 */
using System;
using System.Xml.Serialization;

public class BoxShopItem : ConsumableShopItem
{
	public int price3;

	public MysteryBoxPopup popup;

	public string startDate; 
	public string endDate;

	public string itemTypeOnSale;
	public string saleText;

	public BoxShopItem()
	{
	}

	public int Price3{ get { return price3; } }

	public override StoreConfigItem Clone ()
	{
		var newItem = new BoxShopItem ();
		Override (newItem);
		return newItem;
	}

	public override void Give(bool equip, int overrideCount = 0)
    {
		// A popup already open for this box is left alone. Hard boxes fill the last three price
		// slots of Init and rp boxes fill the first three, with zeros in the rest; other
		// currencies open nothing.
		if (currency == "hard")
		{
			MysteryBoxPopup mysteryBoxPopup = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MysteryBoxPopup>();
			if (mysteryBoxPopup == null || id != mysteryBoxPopup.BoxName)
			{
				popup = MysteryBoxPopup.Open();
				popup.Init(id, Singleton<HdLocalizationManager>.Instance.Localize(nameId), Singleton<HdLocalizationManager>.Instance.Localize(description), 0, 0, 0, priceOfItem, price2,Price3);
			}
		}
		else if (currency == "rp")
		{
			MysteryBoxPopup mysteryBoxPopup = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MysteryBoxPopup>();
			if (mysteryBoxPopup == null || id != mysteryBoxPopup.BoxName) 
			{
				popup = MysteryBoxPopup.Open();    
				popup.Init(id, Singleton<HdLocalizationManager>.Instance.Localize(nameId), Singleton<HdLocalizationManager>.Instance.Localize(description), priceOfItem, price2, Price3, 0, 0, 0);
			}
		}
    }

	public override void Check()
	{
	}

	public override int GetCountInPlayersInventory()
	{
		return 0;
	}

	public override bool IsPurchasedWhenGiven ()
	{
		return true;
	}

	public bool IsShowTime()
	{
		long timeNow = Util.UnReliableUtcNow.Ticks;
		long timeShowStart = StartShowDate.Ticks;
		long timeShowEnd = EndShowDate.Ticks;
		
		// Both bounds are inclusive. A missing startDate gives DateTime.MinValue and a missing
		// endDate gives DateTime.MaxValue, which leaves that side open.
		if (timeNow>=timeShowStart && timeNow<=timeShowEnd)
			return true;

		return false;		
	}

	public DateTime StartShowDate
	{
		get
		{
			if (!string.IsNullOrEmpty(startDate))
			{
				// Only the text before the first '.' is parsed, and it is adjusted to UTC.
				string[] splittedDate = startDate.Split('.');
				if (splittedDate.Length>0)
					return DateTime.Parse(splittedDate[0], null, System.Globalization.DateTimeStyles.AdjustToUniversal);
				else				
					return DateTime.Parse(startDate, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
			}
			else
				return DateTime.MinValue;				
		}
	}

	public DateTime EndShowDate
	{
		get
		{
			if (!string.IsNullOrEmpty(endDate))
			{
				string[] splittedDate = endDate.Split('.');
				if (splittedDate.Length>0)
					return DateTime.Parse(splittedDate[0], null, System.Globalization.DateTimeStyles.AdjustToUniversal);
				else
					return DateTime.Parse(endDate, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
			}
			else
				return DateTime.MaxValue;				
		}
	}

	public override bool IsNew {
		get {
			// Both dates are required. The badge shows from just after the start for
			// newBadgeShowTimer days, until the player has seen it; e.g. with a 3-day timer, a box
			// that started 2 days ago is new and one that started 4 days ago is not.
			if (StartAndEndDatesAreSet)
			{
				long newTimeNow = Util.UnReliableUtcNow.Ticks;
				long timeShowStart = StartShowDate.Ticks;

				if (newTimeNow > timeShowStart)
				{
					TimeSpan newBadgeTime = TimeSpan.FromDays(Main.Instance.Data.common.newBadgeShowTimer);

					if (newTimeNow - timeShowStart < newBadgeTime.Ticks && !Main.Instance.PlayerInfo.specials.IsNewTagDisplayed(id))
						return true;
				}				
			}

			return false;
		}
	}

	public bool StartAndEndDatesAreSet 
	{
		get { return (!string.IsNullOrEmpty(startDate) && !string.IsNullOrEmpty(endDate)); }
	}
}
