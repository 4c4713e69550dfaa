/*
 * Priced shop entry. It stores up to three prices with their currencies, sale and showcase flags,
 * level gates and dynamic tags, and it drives buying. Purchase either asks for confirmation or
 * calls MakePurchase, which spends the price and runs OnPurchase; OnPurchase gives the item, logs
 * the reward, raises the purchase and state events and saves. PurchaseForSecondPrice picks the
 * soft or rp price and can first buy a shortfall with hard currency. SetItemOnSale sets the sale
 * state from a SaleItemData window, and IsOnSale, priceOfItem and SetupShopPlate then read that
 * state.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;

public class CommonShopItem : StoreConfigItem
{
	public int price;
	public int originalPrice;
	public string currency;
	public int price2;
	public string currency2;
	public int priceAdd2;
	public string currencyAdd2;
	public bool hidden;
	public bool isSale;
	public bool isSaleWithTimer;
	public bool isSaleShowCase;
	public bool isEventOnly;
	public int salePrice;
	public int saleDiscount;
	/// <summary>
	/// Used for tier checks in IsSaleItemVisibleForTier; it is null when the item has no sale.
	/// </summary>
	private SaleItemData saleItemData;

	public int unlockLevel;
	public int minLevel;
	/// <summary>
	/// Together with minLevel this forms an inclusive player-level range for readyToShow; left at
	/// 0, it hides the item from every player above level 0.
	/// </summary>
	public int maxLevel;
	public bool notifyWhenAvailable;

	public float stars;

    /// <summary>
    /// Passed to the hard-currency conversion when PurchaseForSecondPrice covers a shortfall.
    /// Override does not copy it.
    /// </summary>
    public int unlockTier;

    /// <summary>
    /// Each tag is wrapped in semicolons and appended, e.g. adding PVE and then VIP gives
    /// ";PVE;;VIP;".
    /// </summary>
    private string m_dynamicShopItemTags;

	public CommonShopItem()
	{
	}
	
	public int basePrice {
		get { return price; }
	}
	
	public int Price2 {
		get { return price2; }
	}
	
	public int PriceAdd2 {
		get { return priceAdd2; }
	}
	
	public bool Hidden {
		get { return hidden; }
	}
	
	public bool IsSale {
		get { return isSale; }
	}
		
	public bool IsSaleWithTimer
	{
		get { return isSaleWithTimer; }
	}
	
	public bool IsSaleShowCase
	{
		get { return isSaleShowCase; }
	}
	
	public bool IsEventOnly {
		get { return isEventOnly; }
	}
	
	public int SalePrice
	{
		// Derived from price and saleDiscount rather than from the salePrice field, e.g. price 99
		// with a 10 percent discount gives 89.1, which rounds to 89.
		get { return Mathf.RoundToInt(basePrice - basePrice * (SaleDiscount / 100.0f)); }
	}
	
	public int SaleDiscount
	{
		get { return saleDiscount; }
	}
	
	public int UnlockLevel {
		get { return unlockLevel; }
	}
	
	public int MinLevel {
		get { return minLevel; }
	}
	
	public int MaxLevel {
		get { return maxLevel; }
	}

	public bool NotifyWhenAvailable
	{
		get { return notifyWhenAvailable; }
	}

	public void ClearDynamicShopItemTags()
    {
        //Clear all previous tags
        m_dynamicShopItemTags = string.Empty;
    }

    public void AddDynamicShopItemTag(string tag)
    {
        // The field starts null, and concatenation turns null into the first tag, so adding works
        // before any clear.
        m_dynamicShopItemTags += ";" + tag + ";";
    }

    public bool IsDynamicShopItemTagPresent(string tag)
    {
        // Wrapping the lookup in semicolons matches whole tags only, so PVE does not match PVE1.
        // Until a tag is added or the list is cleared, the field is null and this throws.
        return m_dynamicShopItemTags.Contains(";" + tag + ";");
    }

    public bool IsTagged()
    {
        // True once any tag has been added since the last clear.
        return m_dynamicShopItemTags.Contains(";");
    }

	public override void Override (StoreConfigItem other)
	{
		base.Override (other);
		CommonShopItem castedOther = (CommonShopItem)other; // cast base type only
		// Every price, sale and level field is copied unconditionally, but stars, unlockTier, the
		// dynamic tags and the sale end times are not.
		castedOther.price = price;
		castedOther.originalPrice = originalPrice;
		castedOther.currency = currency;
		castedOther.price2 = price2;
		castedOther.priceAdd2 = priceAdd2;
		castedOther.currency2 = currency2;
		castedOther.currencyAdd2 = currencyAdd2;
		castedOther.isSale = isSale;
		castedOther.isSaleWithTimer = isSaleWithTimer;
		castedOther.isSaleShowCase = isSaleShowCase;
		castedOther.isEventOnly = isEventOnly;
		castedOther.hidden = hidden;
		castedOther.salePrice = salePrice;
		castedOther.saleItemData = saleItemData;
		castedOther.saleDiscount = saleDiscount;
		castedOther.unlockLevel = unlockLevel;
		castedOther.minLevel = minLevel;
		castedOther.maxLevel = maxLevel;
		castedOther.notifyWhenAvailable = notifyWhenAvailable;
	}
	
	public int priceOfItem {
		
		get
		{
			// Boxes keep their base price even while on sale.
			return IsOnSale() && !(this is BoxShopItem) ? SalePrice : basePrice;
		}
	}
	
	public override bool readyToShow
	{
		get
		{
			// Event-only items show while their event is upcoming or running. Hidden items show
			// only while on sale, and the player's level must lie between MinLevel and MaxLevel
			// inclusive.
			if (IsEventOnly)
			{
				var missionEvent = Main.Instance.Data.missionEvent;
				if (!missionEvent.IsUpcoming () && !missionEvent.IsRunning ()) {
					return false;
				}
			}
			
			if (Hidden && !IsOnSale())
				return false;
			
			if (Main.Instance.PlayerInfo.stats.level < MinLevel)
				return false;
			
			if (Main.Instance.PlayerInfo.stats.level > MaxLevel)
				return false;
			
			return true;
		}
	}

	
	public override bool IsPurchasedWhenGiven()
	{
		return false;
	}

	public override bool CanBeBought()
	{
		return !IsLocked();
	}

	public override bool CanBeEquipped()
	{
		return false;
	}

	public override bool CanBeUpgraded()
	{
		return false;
	}

	public override bool IsLocked()
	{
		return IsLockedByEvent() || IsLockedByDLC() || IsLockedByLevel();
	}

	public override bool IsBought()
	{
		return false;
	}

	public override bool IsEquipped()
	{
		return false;
	}

	public override void Upgrade()
	{
	}

	public override void Equip()
	{
	}

	public bool IsDefaultPriceAvailable()
	{
		return priceOfItem > 0;
	}
		
	public bool IsSecondPriceAvailable()
	{
		return Price2 > 0;
	}
	
	public bool IsAdditionalSecondPriceAvailable()
	{
		return IsSecondPriceAvailable() && PriceAdd2 > 0;
	}

	public string formattedPrice
	{
		get { return UIUtil.FormatCurrencyString(priceOfItem, currency, true); }
	}
	
	public string formattedPrice2
	{
		// When both second prices are set, the text joins them with " + "; otherwise only the
		// second price is formatted.
		get { return UIUtil.FormatCurrencyString(Price2, currency2, true) + (IsAdditionalSecondPriceAvailable() ? " + " + UIUtil.FormatCurrencyString(PriceAdd2, currencyAdd2, true) : string.Empty); }
    }
	
	/// <summary>
	/// Spends priceOfItem in the item's currency; nothing is given if spending fails.
	/// </summary>
	public void MakePurchase()
	{
		if (Main.Instance.PlayerInfo.stats.SpendMoney(currency, priceOfItem, nameId, GetCategory())) {
			OnPurchase ();
		}
	}

	protected override void OnPurchase()
	{
		// Give runs first and the save runs last, so analytics, events and state handlers see the
		// item already granted, and the save holds everything they changed.
		Give(true);

		// log that the reward was received by the player
		var weaponId = nameId;

		GameAnalytics.LogRewardReceived(weaponId, GetCategory(), "Shop", "Shop", 0, 0);

		Main.Instance.Events.onItemPurchased(id);
		
		if (onStateChange != null)
			onStateChange();		
		
		if (onActualPurchase != null)
			onActualPurchase();
		
		Main.Instance.PlayerInfo.SaveImmediate();
	}

	public override void Give(bool equip, int overrideCount = 0)
	{
	}

	public override bool IsAllPartsCollected()
	{
		return false;
	}

	public override void PurchaseFree()
	{
		// Skips spending and any confirmation; the item is granted as if it were bought.
		OnPurchase();
	}

	public string GetCategory() {
		// The first matching type wins, so a BoxShopItem, which derives from ConsumableShopItem,
		// reports Consumable. New checks for subclasses must go before the checks for their base
		// types.
		if (this is WeaponShopItem) {
			return "Weapon";
		}
		
		if (this is ConsumableShopItem) {
			return "Consumable";	
		}
		
		if (this is BoxShopItem) {
			return "MysteryBox";	
		}
		
		if (this is AbilityShopItem) {
			return "Ability";	
		}
		
		if (this is CostumePackShopItem) {
			return "CostumePack";	
		}
		
		if (this is HelmetShopItem) {
			return "Helmet";	
		}

        if (this is CollectableShopItem)
        {
            return "Collectable";
        }

		if(this is PackShopItem){
			return "WeaponPack";
		}

		return "Abstract";
	}

	public override void Purchase()
	{
		// Confirmation is asked only for items that are not purchased on give, after the menu
		// tutorial, with a positive price. Boxes, tutorial purchases and free purchases go
		// straight to MakePurchase.
		if (!IsPurchasedWhenGiven() && Tutorial.IsMenuTutorialFinished() && priceOfItem>0f)
		{
			if (Main.Instance.PlayerInfo.stats.IsEnoughMoney(currency, priceOfItem))
			{
                // The confirmation's callback is MakePurchase, so money is spent only once the
                // player accepts.
                Main.Instance.Nui.ShowConfirmationPopup(currency, priceOfItem, MakePurchase, null, string.Empty);
			}
			else
			{
                Main.Instance.Nui.ShowNotEnoughMoney(currency, priceOfItem);
			}
		}
		else
		{
			MakePurchase();
		}
	}
	
	public override void PurchaseForSecondPrice()
	{
		StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
		string choosenCurrency = string.Empty;
		// A soft second price wins over an rp additional price; with neither, the call does
		// nothing.
		int choosenPrice;
		
		// Select second/additional second price
		if (currency2 == "soft") {
			choosenCurrency = currency2;
			choosenPrice = Price2;
		} else if (currencyAdd2 == "rp") {
			choosenCurrency = currencyAdd2;
			choosenPrice = PriceAdd2;
		} else {
			return;
		}
		
		if (stats.IsEnoughMoney(choosenCurrency, choosenPrice))
		{
			// A positive price, or any price during the tutorial, is spent at once. A zero price
			// outside the tutorial goes through a confirmation popup first.
			if (Tutorial.IsRunning() || (choosenPrice > 0f))
			{
				if (stats.SpendMoney(choosenCurrency, choosenPrice, nameId, GetCategory()))
				{
					OnPurchase();					
				}										
			}
			else
			{
				Main.Instance.Nui.ShowConfirmationPopup(choosenCurrency, choosenPrice, 
				                       delegate () {
					if (stats.SpendMoney(choosenCurrency, choosenPrice, nameId, GetCategory()))
					{
						OnPurchase();					
					}										
				}, null, string.Empty);
			}
		}
		else
		{
			// The negated MoneyDelta is the amount shown as missing and later earned. It is
			// converted to a hard-currency cost using unlockTier.
			int requiredDiff = (-stats.MoneyDelta(choosenCurrency, choosenPrice));
			int requiredHCToCompensate = stats.GetConvertCurrencyToHC(choosenCurrency, requiredDiff, unlockTier);
            Main.Instance.Nui.ShowNotEnoughCurrencyButHC(choosenCurrency, requiredHCToCompensate, requiredDiff, 
			                           delegate () {
				// The shortfall is bought with hard currency, then the item for its chosen price.
				if (stats.IsEnoughMoney("hard", requiredHCToCompensate))
				{
					stats.SpendMoney("hard", requiredHCToCompensate, "soft currency", "money");
					stats.EarnMoney(choosenCurrency, requiredDiff, "hard currency", "money");
					if (stats.SpendMoney(choosenCurrency, choosenPrice, nameId, GetCategory()))
					{
						OnPurchase();
					}
				}
				else
				{
                    // When even the hard currency falls short, nothing is spent and a
                    // hard-currency shortage popup opens.
                    Main.Instance.Nui.ShowNotEnoughMoney("hard", requiredHCToCompensate);
				}
			}, null);
		}
	}
	
	public long GetSaleTimeLeft()
	{
		// Negative once overrideEnd has passed, and zero when it is unset.
		return overrideTimeLeft.Ticks;
	}
	
	public long GetSaleShowCaseTimeLeft()
	{
		return saleShowCaseTimeLeft.Ticks;
	}
	
	public override bool IsOnSale()
	{
		// Untimed sales count as long as the item can be bought; timed ones also need time left
		// before overrideEnd.
		if (CanBeBought() && IsSale)
		{
			if (!IsSaleWithTimer)
				return true;
			if (GetSaleTimeLeft()>0)
				return true;
		}
		
		return false;
	}
	
	public override bool IsOnSaleShowCase()
	{
		// Uses the same isSaleWithTimer flag. SetItemOnSale clears that flag in the showcase-only
		// state, so there the showcase counts without reading saleShowCaseEnd.
		if (CanBeBought() && IsSaleShowCase)
		{
			if (!IsSaleWithTimer)
				return true;
			if (GetSaleShowCaseTimeLeft()>0)
				return true;
		}
		
		return false;
	}
	
	public override bool IsSaleItemVisibleForTier(int tier)
	{
		if (saleItemData == null) return false;
		return saleItemData.IsAvailableOnTier(tier);
	}

	public override bool IsLockedByDLC()
	{
		return false;
	}

	public override bool IsLockedByEvent()
	{
		// Items already bought stay unlocked after their event ends.
		return IsEventOnly && !IsBought() && !Main.Instance.Data.missionEvent.IsRunning();
	}

	public override bool IsLockedByLevel()
	{
		return Main.Instance.PlayerInfo.stats.level < UnlockLevel;
	}

	public override void DownloadDLC()
	{
	}

	public override void RefreshState()
	{
		// base.RefreshState runs only when onStateChange is non-null, which holds unless the
		// delegate has been cleared.
		if (onStateChange != null)
		{
			onStateChange();
			
			base.RefreshState();
		}
	}
	
	public override string GetUpgradeTreeId()
	{
		return string.Empty;
	}
	
	public override string GetUpgradeTreeEntity()
	{
		return string.Empty;
	}

	public override string GetShopDescription()
	{
		return string.Empty;
	}

	public virtual string GetMysteryBoxId()
	{
		// Scans every box and each of its contents and returns the first box that holds an item
		// with this id, or null when none does.
		Dictionary<string, BoxShopItem> boxInConfig = Main.Instance.ShopData.storeConfig.AllBoxItems;

		foreach (BoxShopItem box in boxInConfig.Values) 
		{
			IEnumerable<BoxData> boxStuff = BoxData.AllInBox (box.id);
			foreach (BoxData boxData in boxStuff) {

				BaseShopItem helper = Main.Instance.ShopData.GetStoreItem(boxData.item);
				if(helper is CommonShopItem)
				{
					var item = helper as CommonShopItem;
					if (item.id == this.id)
					{
						return box.id;
					}
				}
			}
		}
	
		return null;
	}

	public override void SetupShopPlate(BaseShopItemPlate plate_)
	{
		bool isSaleItem = false;

		base.SetupShopPlate(plate_);
		
		// The plate must be a CommonShopItemPlate; any other plate leaves plate null, and the next
		// line throws.
		var plate = plate_ as CommonShopItemPlate;
		
		plate.SetStatusActive(false);

		// Without a sale block the tag logic is skipped, but the resets below still run.
		if (plate.saleBlock != null)
		{		
				// Bought items never show the sale tag; bought featured event guns only get the
				// event gun text.
				if (IsBought())
				{
					bool isPVEFWeapon = ((this is WeaponShopItem) && ((this as WeaponShopItem).IsDynamicShopItemTagPresent("PVEF")));
					if (isPVEFWeapon)
					{
                        plate.saleText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_event_gun");
					}
					plate.saleTag.SetActive(false);
				}
				else
				{
					isSaleItem = IsOnSale(); 
					// A timed sale whose time has run out is shown as no sale when the plate has a
					// timer.
					if (isSaleItem && IsSaleWithTimer)
					{
						long saleLeft = GetSaleTimeLeft();
						if (IsSaleWithTimer && saleLeft <=0 && plate.timerShop != null)
						{
							isSaleItem = false;
						}
					}

					bool isPVEWeapon = ((this is WeaponShopItem) && ((this as WeaponShopItem).IsDynamicShopItemTagPresent("PVE")));
					bool isVIPWeapon = ((this is WeaponShopItem) && ((this as WeaponShopItem).IsDynamicShopItemTagPresent("VIP")));
                    bool isPVEFWeapon = ((this is WeaponShopItem) && ((this as WeaponShopItem).IsDynamicShopItemTagPresent("PVEF")));
                    bool isPVE1Weapon = ((this is WeaponShopItem) && ((this as WeaponShopItem).IsDynamicShopItemTagPresent("PVE1")));
                    bool isPVE2Weapon = ((this is WeaponShopItem) && ((this as WeaponShopItem).IsDynamicShopItemTagPresent("PVE2")));

                    // Featured event guns take priority over sales, then sales over the other PVE,
                    // VIP and plain weapon cases. Every shown tag stays hidden while the tutorial
                    // runs.
                    if ((this is WeaponShopItem) && isPVEFWeapon == true)
                    {
                        HdDebug.Assert(isPVEWeapon , "SetUpShopPlate : this weapon is assumed to be PVE weapon but Its not. Please check");
                        GlobalAssaultEventData activeGlobalAssaultEvent = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
                        HdDebug.Assert(activeGlobalAssaultEvent != null, "SetUpShopPlate : this weapon is assumed to be PVE weapon but there is no event active");
                        if (activeGlobalAssaultEvent != null)
                        {
                            if (isPVEFWeapon)
                            {
                                // A positive weaponMod adds a multiplier to the text, e.g.
                                // weaponMod 2 appends " ( 2x VP )".
                                if (activeGlobalAssaultEvent.weaponMod > 0)
                                {
                                    plate.saleText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_event_gun") + " ( " + activeGlobalAssaultEvent.weaponMod+ "x VP )";
                                }
                                else
                                {
                                    plate.saleText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_event_gun");
                                }

                                plate.saleTag.SetActive((isPVEFWeapon) && (Tutorial.IsRunning() == false));
                            }
                        }
                        else
                        {
                            plate.saleTag.SetActive(false);
                        }
                    }
                    else
					if (isSaleItem)
					{
						if (this is BoxShopItem)
						{
							BoxShopItem boxShopItem = (this as BoxShopItem);
							plate.saleText.text = boxShopItem.saleText;
						}
						else
						{
                            plate.saleText.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_item_sale", SaleDiscount);
						}
						// Days, hours and minutes as two digits each, e.g. 1 day, 5 hours and 7
						// minutes gives 01:05:07.
						plate.saleTimerText.text = string.Format("{0:00}:{1:00}:{2:00}", overrideTimeLeft.Days, overrideTimeLeft.Hours, overrideTimeLeft.Minutes);
						plate.saleTag.SetActive((isSaleItem) && (Tutorial.IsRunning() == false));
					}
					else
					if (this is WeaponShopItem)
					{
                        if (isPVEWeapon)
						{
                            GlobalAssaultEventData activeGlobalAssaultEvent = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
                            HdDebug.Assert(activeGlobalAssaultEvent != null, "SetUpShopPlate : this weapon is assumed to be PVE weapon but there is no event active");
                            if (activeGlobalAssaultEvent != null)
                            {
                                if (isPVEFWeapon)
                                {
                                    // Featured guns should NOT reach here->!"."
                                    HdDebug.Assert(false, "SetUpShopPlate : Featured guns should be handled in above If Clause. Shouldnt come here");
                                }
                                else if (isPVE1Weapon)
                                {
                                    // PVE1 marks the top event prize and PVE2 the regular one; a
                                    // PVE weapon with neither tag gets no sale tag.
                                    plate.saleText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_top_event_prize");
                                plate.saleTag.SetActive((isPVEWeapon) && (Tutorial.IsRunning() == false));
                            }
                                else
                                if (isPVE2Weapon)
                                {
                                    plate.saleText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_event_prize");
                                plate.saleTag.SetActive((isPVEWeapon) && (Tutorial.IsRunning() == false));
                            }
                                else
                                {
                                    plate.saleTag.SetActive(false);
                                }
                            }
                            else
                            {
                                plate.saleTag.SetActive(false);
                            }
						}
                    	else
                    	if (isVIPWeapon)
                    	{
                            // VIP weapons show their tag only while a VIP event is active.
                            VIPEventData vipEventData = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
                            HdDebug.Assert(vipEventData != null, "SetUpShopPlate : this weapon is assumed to be tier spender weapon but there is no event active");
                                
                            if (vipEventData != null)
                            {
                                // Ok this is the tier spender gun
                                plate.saleText.text = Singleton<HdLocalizationManager>.Instance.Localize("vip_event");
                                plate.saleTag.SetActive((isVIPWeapon) && (Tutorial.IsRunning() == false));
                            }
                            else
                            {
                                plate.saleTag.SetActive(false);
                            }
						}
						else
						{
							plate.saleTag.SetActive(false);
						}
					}
					else
					{
						plate.saleTag.SetActive(false);
					}
				}
			
		}

		// These resets, the new badge and the timer run for every plate, whatever the sale state.
		plate.SetStatusBackBlue(false);
		plate.SetHexagonEnabled(false);
		plate.SetMiniIcon(null);
		plate.newBadge.Init((BaseShopItem)this);

		plate.timerShop.SetTime(this);
	}
	
	public void SetItemOnSale(SaleItemData saleData)
	{
		// originalPrice is saved first, even when the sale is being removed.
		originalPrice = price;
		saleItemData = saleData;
		// A null sale clears all three flags but leaves saleDiscount and the end times as they
		// were.
		if (saleData == null)
		{
			isSale = false;
			isSaleWithTimer = false;
			isSaleShowCase = false;
			return;
		}
		DateTime now = Util.UnReliableUtcNow;
        // Both windows are inclusive, and a running sale also counts as showcase time.
        bool isSaleOnTime = (now.Ticks >= saleData.StartSaleDate.Ticks) && (now.Ticks <= saleData.EndSaleDate.Ticks);

        bool isSaleShowcaseOnTime = isSaleOnTime ||
                ((now.Ticks >= saleData.StartSaleShowCaseDate.Ticks) && (now.Ticks <= saleData.EndSaleShowCaseDate.Ticks));
		
		if (isSaleOnTime)// Sale & Sale showcase both.Set both flags...
		{
			isSale = true;
			isSaleWithTimer = true;
			isSaleShowCase = true;
			saleDiscount = saleData.Discount;
			
			// overrideEnd drives GetSaleTimeLeft, and saleShowCaseEnd drives the showcase timer.
			overrideEnd = saleData.EndSaleDate;
			saleShowCaseEnd = saleData.EndSaleShowCaseDate;

            HdDebug.Log("..........................Setting item " + id + " ON SALE !! ");
		}
		else
		{
			if (isSaleShowcaseOnTime)
			{
				// Showcase only: the item is shown without a discount in priceOfItem, since isSale
				// is false.
				isSale = false;
				isSaleWithTimer = false;
				isSaleShowCase = true;
				
				saleShowCaseEnd = saleData.EndSaleShowCaseDate;
			}
			else
			{
				isSale = false;
				isSaleWithTimer = false;
				isSaleShowCase = false;
			}
		}
	}
}	
