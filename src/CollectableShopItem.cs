/*
 * Shop entry that grants an amount of a collectable and records an optional reward source with the
 * grant. It is always buyable, stays showable once bought, and ranks higher for selection when
 * equipped.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

[XmlType("collectableItem")]
public class CollectableShopItem : CommonShopItem
{
    [XmlAttribute("collectable")]
    public string collectable;

    public int value;

    private string _rewardSourceType;
    private string _rewardSourceName;

	public CollectableShopItem()
 	{
 	}

	public override string GetShopPrefabPath()
	{
		return "WeaponShopItemPlate";
	}

	public override void Override(StoreConfigItem other)
	{
		base.Override(other);

        var castedOther = (CollectableShopItem)other;

        // collectable and nameId are copied only when the source sets them, while value is always
        // copied, even when it is zero.
        OverrideValue(ref castedOther.collectable, collectable);
        OverrideValue(ref castedOther.nameId, nameId);
        castedOther.value = value;
	}	
	
	public override StoreConfigItem Clone ()
	{
		var newItem = new CollectableShopItem ();
		Override(newItem);
		return newItem;
	}

    public override bool readyToShow
    {
        get
        {
            // Bought items skip the event, hidden and level checks in CommonShopItem.
            if (IsBought())
                return true;
            else
                return base.readyToShow;
        }
    }
	
	public override int selectionPriority
	{
		// Equipped items get 10 so they outrank the default of 1.
		get { return IsEquipped() ? 10 : 1; }
	}

    /// <summary>
    /// The source stays on the instance and is reused by every later Give until it is set again.
    /// </summary>
    public void SetRewardSource(string strSourceType, string strSourceName)
    {
        _rewardSourceType = strSourceType;
        _rewardSourceName = strSourceName;
    }

    public override void Give(bool equip, int overrideCount = 0)
    {
        // Unset sources are passed as empty strings. An overrideCount of 3 gives 3 even when value
        // is 5.
        string strSourceType = _rewardSourceType != null ? _rewardSourceType : string.Empty;
        string strSourceName = _rewardSourceName != null ? _rewardSourceName : string.Empty;
        // A count of 0 (a base upgrade's reward) gives the item's own value.
        Main.Instance.PlayerInfo.collectables.AddCollectable(collectable, strSourceType, strSourceName, overrideCount > 0 ? overrideCount : value);
    }

	public override string GetShopDescription()
	{
		string localizedText =  "Some Description TBD" ;
		return localizedText;
	}

	public override bool CanBeBought()
	{
		return true;
	}

	public override bool CanBeEquipped()
	{
		return IsBought() && !IsEquipped();
	}

    public CollectableData GetCollectableData()
    {
        CollectableData data;
        Main.Instance.Data.collectables.TryGetValue(collectable, out data);
        return data;
    }

    public override void SetupShopPlate(BaseShopItemPlate plate_)
	{
		base.SetupShopPlate(plate_);
	}	
}
