/*
 * Base shop item: it holds display data (an image and a localized name), an inclusive story-tier
 * visibility range and optional sale end times, and it declares the virtual purchase, lock, equip
 * and sale hooks that subclasses override. Clone builds a fresh instance, and Override copies this
 * item's fields onto that instance, so data flows from the source into the target. MarkObsolete
 * sets a flag and then raises onBecomeObsolete.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.Reflection;

public class BaseShopItem : BaseData
{

	/// <summary>
	/// Values after hard are implicit: soft is 1 and rp is 2.
	/// </summary>
	public enum CurrencyType
	{
		hard = 0,
		soft,
		rp
	}

	public string image;
	public string nameId;
	public int visibleFromTier;
	/// <summary>
	/// Defaults to 1000, so items without an upper bound stay visible up to that tier.
	/// </summary>
	public int visibleTillTier = 1000;

	public DateTime? overrideEnd;
	public DateTime? saleShowCaseEnd;

	[XmlIgnore]
	public bool isObsolete;

	/// <summary>
	/// Starts as an empty delegate so it can be invoked without a null check, and XmlIgnore keeps
	/// it out of the serialized data.
	/// </summary>
	[XmlIgnore]
	public Action onStateChange = delegate { };

	[XmlIgnore]
	public Action onActualPurchase = delegate { };

	public event Action onBecomeObsolete;

	/// <summary>
	/// Time from the current UTC clock until overrideEnd. It is zero when no end is set and
	/// negative once the end has passed, e.g. an end 90 minutes ago gives minus 90 minutes.
	/// </summary>
	public TimeSpan overrideTimeLeft
	{
		get
		{
			if (overrideEnd != null && overrideEnd.HasValue)
				return overrideEnd.Value - Util.UnReliableUtcNow;
			else
				return TimeSpan.Zero;
		}
	}

	public TimeSpan saleShowCaseTimeLeft
	{
		get
		{
			if (saleShowCaseEnd != null && saleShowCaseEnd.HasValue)
				return saleShowCaseEnd.Value - Util.UnReliableUtcNow;
			else
				return TimeSpan.Zero;
		}
	}

	public Texture imageTexture
	{
		get { return Util.LoadFromResourcesOrBundles<Texture> ("Assets/UI/Shop/Textures/Bundles", image); }
	}

	public string imageTexturePath 
	{
		get { return image; }
	}

	public virtual int selectionPriority
	{
		get { return 1; }
	}

	public virtual string GetShopPrefabPath()
	{
		return string.Empty;
	}
	
	public virtual void Override(StoreConfigItem other)
	{
		var castedOther = (BaseShopItem)other; // cast base type only

		// Only image is copied here, and only when it is non-null, so a null image on the source
		// keeps the target's value.
		OverrideValue (ref castedOther.image, image);
	}

	public virtual string name
	{
		get { return Singleton<HdLocalizationManager>.Instance.Localize(nameId); }
	}

	public StoreConfigGroup GetShopGroup ()
	{
		return Main.Instance.ShopData.FindGroupWithStoreItem (this);
	}	

	// overriding 
	public static void OverrideValue<T> (ref T? otherValue, T? thisValue) where T : struct
	{
		// A null source value leaves the target untouched; this overload and the class overload
		// below let Override copy only what the source actually sets.
		if (thisValue != null)
			otherValue = thisValue;
	}
	
	public static void OverrideValue<T> (ref T otherValue, T thisValue) where T : class
	{
		if (thisValue != null)
			otherValue = thisValue;
	}

	public virtual void RefreshState()
	{
	}

	public override void Check()
	{
	}

	public virtual void SetupShopPlate(BaseShopItemPlate plate)
	{
	}

	public void MarkObsolete()
	{
		// The flag is set before the event fires so handlers already see the item as obsolete.
		isObsolete = true;
		if (onBecomeObsolete != null)
			onBecomeObsolete();
	}

	public virtual bool readyToShow
	{
		get
		{
			return true;
		}
	}

	public virtual StoreConfigItem Clone ()
	{
		// The runtime type needs a public parameterless constructor; without one ci is null and
		// Invoke throws. Override then copies this item's fields into the new instance.
		ConstructorInfo ci = GetType().GetConstructor(new Type[] {});
		StoreConfigItem newItem = ci.Invoke(null) as StoreConfigItem;
		Override(newItem);		
		
		return newItem;
	}

	public virtual bool IsPurchasedWhenGiven()
	{
		return false;
	}

	public virtual bool CanBeBought()
	{
		return !IsLocked();
	}

	public virtual bool CanBeEquipped()
	{
		return false;
	}

	public virtual bool CanBeUpgraded()
	{
		return false;
	}

	public virtual bool IsLocked()
	{
		// Short-circuits in order: event, then DLC, then level.
		return IsLockedByEvent() || IsLockedByDLC() || IsLockedByLevel();
	}

	public virtual bool IsBought()
	{
		return false;
	}

	public virtual bool IsEquipped()
	{
		return false;
	}

	public virtual void Upgrade()
	{
	}

	public virtual void Equip()
	{
	}

	public virtual bool IsUIUpdateRequiredOnStateChange()
	{
		return true;
	}

	public virtual void Give(bool equip, int overrideCount = 0)
	{
	}

	public virtual void GiveItemPart(int itemPart)
	{
	}

	public virtual bool IsAllPartsCollected()
	{
		return false;
	}

	public virtual void PurchaseFree()
	{
		OnPurchase();
	}

	public virtual void Purchase()
	{
	}

	protected virtual void OnPurchase()
	{
	}

	public virtual void PurchaseForSecondPrice()
	{
	}

	public virtual bool IsOnSale()
	{
		return false;
	}

	public virtual bool IsOnSaleShowCase()
	{
		return false;
	}

	public virtual bool IsSaleItemVisibleForTier(int tier)
	{
		return  false;
	}

	public virtual bool IsLockedByDLC()
	{
		return false;
	}

	public virtual bool IsLockedByEvent()
	{
		return false;
	}

	public virtual bool IsLockedByLevel()
	{
		return false;
	}

	public virtual void DownloadDLC()
	{
	}
	
	public virtual string GetUpgradeTreeId()
	{
		return string.Empty;
	}
	
	public virtual string GetUpgradeTreeEntity()
	{
		return string.Empty;
	}

	public virtual string GetShopDescription()
	{
		return string.Empty;
	}

	public bool VisibleForCurrentTier()
	{
		int tier = Main.Instance.PlayerInfo.missions.storyTier;
		HdDebug.Assert(visibleTillTier >= visibleFromTier, "visibleTillTier has less value than visibleFromTier for : " + this.nameId);

		// Both bounds are inclusive, e.g. visibleFromTier 2 and visibleTillTier 5 show the item on
		// tiers 2 through 5 and hide it on tier 6.
		if (tier >= this.visibleFromTier && tier <= this.visibleTillTier)
			return true;
		else
			return false;
	}

	public virtual bool IsNew {
		get { return false; }
	}
}
