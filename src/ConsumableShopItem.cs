/*
 * Describes a shop entry that grants a stacked quantity of one named consumable, along with the
 * model and display data used to present it. Its display name is localized and gets a count
 * suffix. Give adds the units to the player's consumable store and then fires the state-change
 * callback. Clone builds a fresh instance and copies the fields across through Override.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlTypeAttribute( "consumableItem" )]
public class ConsumableShopItem : CommonShopItem
{
    public string consumable;
    public string description;
    public int count;
    public string model;
    public string modelPos;
    public string modelRot;
    public string modelColor;
    public string modelPosInPack;
    public string modelScaleInPack;
    public float mysteryBoxImageScale = 1f;

    public override string GetShopPrefabPath()
    {
        return "WeaponShopItemPlate";
    }

    public override string name
    {
        // For a count of 3 the localized name gets " (x3)" appended; a count of 0 or 1 shows the
        // bare name.
        get { return Singleton<HdLocalizationManager>.Instance.Localize( nameId ) + ( count > 1 ? string.Format( " (x{0})", count ) : string.Empty ); }
    }

    public override void Override( StoreConfigItem other )
    {
        base.Override( other );

        // Copies flow from this item into the target, which must be a ConsumableShopItem;
        // otherwise the as-cast yields null and the field writes below throw.
        var o = other as ConsumableShopItem;

        o.consumable = consumable;
        o.description = description;
        o.count = count;
        o.model = model;
        o.modelPos = modelPos;
        o.modelRot = modelRot;
        o.modelColor = modelColor;
        o.modelPosInPack = modelPosInPack;
        o.modelScaleInPack = modelScaleInPack;
        o.mysteryBoxImageScale = mysteryBoxImageScale;
    }

    public override StoreConfigItem Clone()
    {
        var clone = new ConsumableShopItem();
        Override( clone );
        return clone;
    }

    public override void Give(bool equip, int overrideCount = 0)
    {
        // An overrideCount of 0 means the configured count is used; any other value, negative
        // included, is passed straight to AddConsumable instead.
        if (overrideCount == 0)
            Main.Instance.PlayerInfo.consumables.AddConsumable(consumable, count);
        else
            Main.Instance.PlayerInfo.consumables.AddConsumable(consumable, overrideCount);

        if (onStateChange != null)
        {
            onStateChange();
        }
    }

    public override string GetShopDescription()
    {
        return Singleton<HdLocalizationManager>.Instance.Localize(description);
    }

    public virtual int GetCountInPlayersInventory()
    {
        return Main.Instance.PlayerInfo.consumables.GetConsumableCount(consumable);
    }

    public override void SetupShopPlate( BaseShopItemPlate plate_ )
    {
        base.SetupShopPlate( plate_ );
        var plate = plate_ as CommonShopItemPlate;

        plate.priceSoftLabel.text = string.Empty;
        plate.SetStatusActive( false );

        // The plate's first description line shows the localized name id, not the description
        // field and not the count suffix that name adds.
        string description = Singleton<HdLocalizationManager>.Instance.LocalizeFormat( this.nameId );
        plate.SetDescriptions( description, string.Empty );

        plate.SetSpecialBlock( CommonShopItemPlate.SpecialBlockState.None );
        plate.SetPower( false, 0, 0, 0 );
        plate.SetTier( -1 );
    }
}
