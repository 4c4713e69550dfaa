/*
 * Represents a costume sold in the shop and links its entry to the player's costume store, the
 * costume data table and the upgrade tree. Give adds the costume if it is missing, makes sure the
 * player has a weapon of each of the three ranges for that costume type, then equips it and
 * refills chassis health. GiveItemPart and IsAllPartsCollected cover costumes gained in parts. The
 * remaining members answer bought, equipped, upgradeable and DLC questions for the shop UI by
 * reading the player's costume store. SetupShopPlate marks the plate as equipped when a costume of
 * the same type is worn.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlType( "costumeItem" )]
public class CostumeShopItem : CommonShopItem
{
    [XmlAttribute( "costume" )]
    public string costume;
    /// <summary>
    /// Defaults to "Player", which makes isDefaultAvatar true unless the data supplies another
    /// value.
    /// </summary>
    public string costumeType = "Player";
    [XmlAttribute( "playerNameId" )]
    public string playerNameId;
    [XmlAttribute( "playerImage" )]
    public string playerImage;
    public string mainScreenTexture;

    /// <summary>
    /// Filled by miniIcon on first successful load and reused afterwards.
    /// </summary>
    private UnityEngine.Texture _miniIcon;

    public string playername
    {
        get { return Singleton<HdLocalizationManager>.Instance.Localize( playerNameId ); }
    }

    public override string GetShopPrefabPath()
    {
        return prefab;
    }

    public bool isDefaultAvatar
    {
        get { return costumeType == "Player"; }
    }

    public override void Override( StoreConfigItem other )
    {
        base.Override( other );
        var o = other as CostumeShopItem;
        // Beyond the base fields, only the costume id and name id are carried into the target.
        OverrideValue( ref o.costume, costume );
        OverrideValue( ref o.nameId, nameId );
    }

    public override StoreConfigItem Clone()
    {
        var clone = new CostumeShopItem();
        Override( clone );
        return clone;
    }

    public override string name
    {
        get { return Singleton<HdLocalizationManager>.Instance.Localize( nameId ); }
    }

    public override bool readyToShow
    {
        get
        {
            // Bought costumes are always shown; unbought ones defer to the base rule.
            if ( IsBought() )
                return true;
            else
                return base.readyToShow;
        }
    }

    public override int selectionPriority
    {
        // The equipped costume gets priority 10, every other costume 1.
        get { return IsEquipped() ? 10 : ( 1 ); }
    }

    public override void GiveItemPart(int itemPart)
    {
        // Parts are added only while the costume is not yet owned; once it is owned, further parts
        // are ignored.
        if(!Main.Instance.PlayerInfo.costumes.HasCostume(costume))
        {
            Main.Instance.PlayerInfo.costumes.AddCostumeParts( costume, itemPart );
            GameAnalytics.LogRewardReceived(costume + "_part", GetCategory(), "Shop", "Shop", 0, 0);
        }
    }

    public override void Give(bool equip, int overrideCount = 0)
    {
        // Adding, weapon checks and analytics happen only on the first grant, while the equip and
        // health refill below run every time, including for an already owned costume.
        if ( !Main.Instance.PlayerInfo.costumes.HasCostume( costume ) )
        {
            Main.Instance.PlayerInfo.costumes.AddCostume( costume );
            CostumeData costumeData = Main.Instance.Data.costumes[costume];
            CheckAndAddWeaponToPlayer(costumeData.CostumeType, WeaponData.RangeType.Short);
            CheckAndAddWeaponToPlayer(costumeData.CostumeType, WeaponData.RangeType.Medium);
            CheckAndAddWeaponToPlayer(costumeData.CostumeType, WeaponData.RangeType.Long);

            GameAnalytics.LogRewardReceived(costume, GetCategory(), "Shop", "Shop", 0, 0);
        }


        Equip();

        Main.Instance.PlayerInfo.stats.FulfillChasisHealth();
    }

    /// <summary>
    /// For one range: if the player has no weapon of that range for the new costume type, picks the
    /// owned weapon of that range with the highest attack power, keeping the earlier one on ties,
    /// and adds it for this costume type. With none of that range owned, it falls back to the
    /// weapon the equipped costume uses for that range.
    /// </summary>
    private void CheckAndAddWeaponToPlayer(CostumeData.eCostumeType costumeType, WeaponData.RangeType range)
    {
        string weaponMatchForRange = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(range, costumeType);
        if (string.IsNullOrEmpty(weaponMatchForRange))
        {
            // Give calls this before Equip, so this is still the costume worn before the new one.
            CostumeData equipedCostumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
            string equipedCostWeaponMatchForRange = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(range, equipedCostumeData.CostumeType);

            string[] weaponNames = Main.Instance.PlayerInfo.weapons.EnumerateWeapons();
            WeaponData selectedWeaponData = null;
            foreach (string weaponName in weaponNames)
            {
                WeaponData weaponData = Main.Instance.Data.weapons[weaponName];

                if (weaponData.GetRange() == range)
                {
                    if (selectedWeaponData != null)
                        selectedWeaponData = (selectedWeaponData.attackPower < weaponData.attackPower) ? weaponData : selectedWeaponData;
                    else
                        selectedWeaponData = weaponData;
                }
            }
            equipedCostWeaponMatchForRange = (selectedWeaponData != null) ? selectedWeaponData.id : equipedCostWeaponMatchForRange;

            Main.Instance.PlayerInfo.weapons.AddWeaponToInventory(equipedCostWeaponMatchForRange, costumeType);
        }
    }

    /// <summary>
    /// True only when the costume is in the data table and needs at least one part.
    /// </summary>
    public bool IsPartsCostume()
    {
        CostumeData data = null;
        Main.Instance.Data.costumes.TryGetValue(costume, out data);
        if(data != null)
        {
            if(data.costumeParts > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true only when the costume has parts and the collected count equals the required
    /// count exactly; part progress is read from the costumes store by costume id.
    /// </summary>
    public override bool IsAllPartsCollected()
    {
        CostumeData data = null;
        Main.Instance.Data.costumes.TryGetValue(costume, out data);
        if(data != null)
        {
            if(data.costumeParts > 0 && Main.Instance.PlayerInfo.costumes.GetCostumePartsCollected(costume) == data.costumeParts)
            {
                return true;
            }
            else if(data.costumeParts == 0)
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

    public override void Equip()
    {
        if ( !Main.Instance.PlayerInfo.costumes.HasCostume( costume ) )
        {
            // Equipping an unowned costume is reported by the assertion, and the costume is then
            // added so EquipCostume is given an owned costume.
            HdDebug.Assert( false, " Add costume before equiping " + costume );
            Main.Instance.PlayerInfo.costumes.AddCostume( costume );
        }

        Main.Instance.PlayerInfo.costumes.EquipCostume( costume );
    }

    public override bool IsEquipped()
    {
        return Main.Instance.PlayerInfo.costumes.IsEquipped( costume );
    }

    public bool IsAnyOfTheSiblingCostumesEquipped()
    {
        // Matches on costume type only, so any worn costume of the same type counts, this one
        // included.
        CostumeData equippedCostumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
        CostumeData data = Main.Instance.Data.costumes[costume];

        //Compare the avatar class (Arnold / T800)
        if(equippedCostumeData.CostumeType == data.CostumeType)
        {
            return true;
        }


        return false;
    }

    public override bool IsBought()
    {
        return Main.Instance.PlayerInfo.costumes.HasCostume( costume );
    }

    public override bool CanBeBought()
    {
        // Costumes unlocked through stat upgrades cannot be bought even while not owned.
        return !IsBought() && !GetCostumeData().IsUnlockedThroughStatsUpgrades() && base.CanBeBought();
    }

    public override bool CanBeEquipped()
    {
        return IsBought() && !IsEquipped();
    }

    public override bool CanBeUpgraded()
    {
        return IsBought() && GetCostumeData().HasUpgrades();
    }

    public CostumeData GetCostumeData()
    {
        CostumeData data;

        // Leaves data null when the id is not in the data table.
        Main.Instance.Data.costumes.TryGetValue( costume, out data );

        return data;
    }

    public override bool IsLockedByDLC()
    {
        return GetCostumeData().IsLockedByDLC();
    }

    public override void DownloadDLC()
    {
        // Costume data downloads first, then the base download runs.
        GetCostumeData().DownloadDLC();
        base.DownloadDLC();
    }

    public override string GetUpgradeTreeId()
    {
        return GetCostumeData().upgradeTreeId;
    }

    public override string GetUpgradeTreeEntity()
    {
        return costume;
    }

    public override void Check()
    {
    }

    public UnityEngine.Texture miniIcon
    {
        get
        {
            // Loads by image name from the shop bundle path; a failed load leaves the cache null,
            // so the next read tries again.
            if ( _miniIcon == null )
                _miniIcon = Util.LoadFromResourcesOrBundles<UnityEngine.Texture>( "Assets/UI/Shop/Textures/Bundles", image );
            return _miniIcon;
        }
    }

    public override void SetupShopPlate( BaseShopItemPlate plate_ )
    {
        base.SetupShopPlate( plate_ );
        var plate = plate_ as CommonShopItemPlate;

        // Equipped status is shown when a costume of the same type is worn; otherwise the status
        // set by the base plate setup is left unchanged.
        bool isOwned = IsAnyOfTheSiblingCostumesEquipped();
        if ( isOwned )
        {
            plate.statusLabel.text = Singleton<HdLocalizationManager>.Instance.Localize( "loc_equipped" );
            plate.statusLabel.color = plate.equippedColor;
            plate.statusLabelBG.gameObject.SetActive(true);
            plate.statusLabelBG.color = plate.equippedColor;
            plate.SetStatusBackBlue( true );
            plate.SetStatusActive( true );
        }

        plate.SetStarRating( false, -1 );
    }

    public bool IsOwned()
    {
        return Main.Instance.PlayerInfo.costumes.HasCostume( this.id );
    }

    public string formattedUpgrades
    {
        get
        {
            UpgradeTreeData.CostumeNodeData data = Main.Instance.PlayerInfo.upgrades.GetSummaryCostumeUpgrade(costume);
            // For example, 4 of 10 summed upgrade nodes formats as "4/10".
            return string.Format("{0}/{1}", data.summedNodes, data.summedNodesMax);
        }
    }

    public float upgradeProgress
    {
        get
        {
            UpgradeTreeData.CostumeNodeData data = Main.Instance.PlayerInfo.upgrades.GetSummaryCostumeUpgrade( costume );
            // For example, 4 of 10 nodes gives 0.4; the result is clamped to the 0..1 range.
            return Mathf.Clamp01( (float)data.summedNodes / (float)data.summedNodesMax );
        }
    }
}
