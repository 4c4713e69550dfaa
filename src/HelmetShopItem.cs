/*
 * Represents a helmet sold in the shop, tied to the player's helmet store and to a costume type
 * held as text. Give adds the helmet on the first grant and equips it for its own costume type.
 * IsEquipped checks the helmet against the type of the costume currently worn. GiveItemPart and
 * IsAllPartsCollected cover helmets gained in parts. Equip without a costume type only logs a
 * warning, so equipping has to go through the overload that takes one.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlType("helmetItem")]
public class HelmetShopItem : CommonShopItem
{
    //Since this item would not accpet requests from other shopItems, so required attributes are made public
    [XmlAttribute("helmet")]
    public string helmet;
    public string costumeType = "Player";

    public CostumeData.eCostumeType CostumeType
    {
        // Parsed from the costumeType string on every read rather than stored.
        get { return HdUtils.stringToEnum<CostumeData.eCostumeType>(costumeType); }
    }

    public override string GetShopPrefabPath()
    {
        return "WeaponShopItemPlate";
    }

    public override void Override(StoreConfigItem other)
    {
        base.Override(other);
        var o = other as HelmetShopItem;
        // Beyond the base fields, the helmet id, costume type and name id are carried into the
        // target.
        OverrideValue(ref o.helmet, helmet);
        OverrideValue(ref o.costumeType, costumeType);
        OverrideValue(ref o.nameId, nameId);
    }

    public override StoreConfigItem Clone()
    {
        var clone = new HelmetShopItem();
        Override(clone);
        return clone;
    }
    public override bool readyToShow
    {
        get
        {
            // Bought helmets are always shown; unbought ones defer to the base rule.
            if (IsBought())
                return true;
            else
                return base.readyToShow;
        }
    }
    public override int selectionPriority
    {
        get { return IsEquipped() ? 10 : (1); }
    }

    public override void Give(bool equip, int overrideCount = 0)
    {
        // Only the first grant adds the helmet and logs analytics; the equip below runs every
        // time.
        if (!Main.Instance.PlayerInfo.helmets.HasHelmet(helmet))
        {
            Main.Instance.PlayerInfo.helmets.AddHelmet(helmet);
            GameAnalytics.LogRewardReceived(helmet, GetCategory(), "Shop", "Shop", 0, 0);
        }
        Equip(CostumeType);
    }

    public override void GiveItemPart(int itemPart)
    {
        // Parts stop being added once the helmet is owned; the part count is also passed to the
        // analytics reward log.
        if (!Main.Instance.PlayerInfo.helmets.HasHelmet(helmet))
        {
            Main.Instance.PlayerInfo.helmets.AddHelmetParts(helmet, itemPart);
            GameAnalytics.LogRewardReceived(helmet + "_part", GetCategory(), "Shop", "Shop", itemPart, 0);
        }
    }

    public bool IsPartsHelmet()
    {
        HelmetData data = null;
        Main.Instance.Data.helmets.TryGetValue(helmet, out data);
        if (data != null)
        {
            if (data.helmetParts > 0)
            {
                return true;
            }
        }
        return false;
    }

    public override bool IsAllPartsCollected()
    {
        // Unknown helmets and helmets needing no parts give false; otherwise the collected count
        // must equal the required count exactly.
        HelmetData data = null;
        Main.Instance.Data.helmets.TryGetValue(helmet, out data);
        if (data != null)
        {
            // Helmet part progress is read from the helmets store under the helmet id.
            if (data.helmetParts > 0 && Main.Instance.PlayerInfo.helmets.GetHelmetPartsCollected(helmet) == data.helmetParts)
            {
                return true;
            }
            else if (data.helmetParts == 0)
            {
                return false;
            }
        }
        return false;
    }

    public override string GetShopDescription()
    {
        string description = "Some Description TBD";
        return description;
    }

    public void Equip(CostumeData.eCostumeType forCostumeType)
    {
        if (!Main.Instance.PlayerInfo.helmets.HasHelmet(helmet))
        {
            // The assertion reports equipping an unowned helmet, and the helmet is then added so
            // EquipHelmet is given an owned one.
            HdDebug.Assert(false, " Add helmet before equiping " + helmet);
            Main.Instance.PlayerInfo.helmets.AddHelmet(helmet);
        }

        Main.Instance.PlayerInfo.helmets.EquipHelmet(helmet, forCostumeType);
    }

    public override void Equip()
    {
        HdDebug.Log("Warning : For Helmets use the overloaded Equip method. ");
    }

    public override bool IsEquipped()
    {
        // Helmets are equipped per costume type, so the answer changes when a costume of another
        // type is worn.
        CostumeData equippedCostumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
        return Main.Instance.PlayerInfo.helmets.IsEquipped(helmet, equippedCostumeData.CostumeType);
    }

    public override bool IsBought()
    {
        return Main.Instance.PlayerInfo.helmets.HasHelmet(helmet);
    }

    public override bool CanBeBought()
    {
        // Owned helmets can never be bought again; unowned ones defer to the base rule.
        return !IsBought() && base.CanBeBought();
    }

    public override bool CanBeEquipped()
    {
        return IsBought() && !IsEquipped();
    }

    public bool IsOwned()
    {
        return Main.Instance.PlayerInfo.helmets.HasHelmet(this.id);
    }

    public HelmetData GetHelmetData()
    {
        HelmetData data;
        Main.Instance.Data.helmets.TryGetValue(helmet, out data);
        return data;
    }

    public override void SetupShopPlate(BaseShopItemPlate plate_)
    {
        base.SetupShopPlate(plate_);
    }
}
