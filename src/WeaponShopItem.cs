/*
 * Wraps one weapon entry of the store config. The weapon field is the key that links it to the
 * game's weapon table, the player's weapon inventory and the player's upgrade summaries. The
 * ownership, equip and purchase members read and change the player's weapon state, and Give also
 * requests the weapon model's asset bundle when it is not present locally. SetupShopPlate paints a
 * CommonShopItemPlate from that state. The many stat members turn weapon data into display
 * numbers, some with an upgrade node's bonuses added or removed. Most members look up the weapon
 * data again on every access instead of holding a copy.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

using System.Reflection;

public class WeaponShopItem : CommonShopItem
{
    public string weapon;
    public string lockedTextId;
    public bool isLTMGun;
	public bool isMysteryBoxGun;
    public string shopTag;
    
    /// <summary>
    /// Border tint that SetupShopPlate gives plates of weapons whose ammunition is not PLM or PLP.
    /// </summary>
    private Color normalBorderColor = new Color(0.26666668f, 0.26666668f, 0.26666668f);
    /// <summary>
    /// Border tint for PLM and PLP ammunition weapons, the same test that sets the star rating's
    /// plasma flag.
    /// </summary>
    private Color plasmaBorderColor = new Color(0.68235296f, 0.34509805f, 1f);
    
    public WeaponShopItem()
    {
    }

    public override string GetShopPrefabPath()
    {
        return "WeaponShopItemPlate";
    }

    /// <summary>
    /// Copies this item's values into other: base fields first, then lockedTextId and weapon. other
    /// must be a WeaponShopItem, because the result of the cast is used without a check.
    /// </summary>
    public override void Override(StoreConfigItem other)
    {
        base.Override(other);

        var otherWeaponShopItem = other as WeaponShopItem;
        otherWeaponShopItem.lockedTextId = this.lockedTextId;
        otherWeaponShopItem.weapon = this.weapon;
    }

    /// <summary>
    /// Builds a copy by creating an empty item and letting Override write this item's values into
    /// it.
    /// </summary>
    public override StoreConfigItem Clone()
    {
        var weaponShopItem = new WeaponShopItem();
        this.Override(weaponShopItem);

        return weaponShopItem;
    }

    public override string name
    {
        get { return nameId; }
    }

    public int tier
    {
        get
        {
            return GetWeaponData().tier;
        }
    }

    /// <summary>
    /// An equipped weapon gets priority 10 against 1 for the rest, so it wins when a plate has to
    /// be picked.
    /// </summary>
    public override int selectionPriority
    {
        get { return IsEquipped() ? 10 : 1; }
    }

    /// <summary>
    /// Owned weapons are always shown. Otherwise the base rules decide.
    /// </summary>
    public override bool readyToShow
    {
        get
        {
            if (IsBought())
                return true;

            return base.readyToShow;
        }
    }

    /// <summary>
    /// Adds the weapon to the player's inventory if it is missing. Then it makes sure the model
    /// bundle is present and, if asked, equips the weapon. overrideCount is not read here.
    /// </summary>
    public override void Give(bool equip, int overrideCount = 0)
    {
        if (!Main.Instance.PlayerInfo.weapons.HasWeapon(weapon))
        {
            WeaponData WD = null;
            Main.Instance.Data.weapons.TryGetValue(weapon, out WD);

            if (WD != null)
            {
                // Gives a whole parts-based weapon while the player has no parts of it. This trips
                // the assert but does not stop the grant.
                if (WD.weaponParts > 0 && Main.Instance.PlayerInfo.weapons.GetWeaponPartsCollected(weapon) <= 0) {
                    HdDebug.Assert(false , "Can not give weapon : [ " + WD.id +  "] as Reward as it contains parts, try giving parts as reward for this weapon.");
                }

                // When the weapon is newly granted and the player is logged into Facebook, posts
                // an unlock message. A successful post gives the unlock-post reward.
                var facebook = Singleton<PluginManager>.Instance.Facebook;
                if (facebook.Enabled && facebook.IsLoggedIn)
                {
                    facebook.PostWeaponUnlockedMessageToWall(WD.name, string.Empty, (bool success) =>
                    {
                        if (success)
                            FacebookManager.instance.RewardForWeaponUnlockPost();
                    });
                }
            }

            Main.Instance.PlayerInfo.weapons.AddWeapon(weapon);
        }

        // Runs whether or not the weapon was just added, so an owned weapon whose model bundle is
        // missing still gets downloaded here.
        var modelPath = Main.Instance.Data.weapons[weapon].modelPath;
        var modelBundleKey = BundleManager.Instance.GetBundleKeyForAssetPath(modelPath, ".fbx");
        var isPresent = Singleton<CacheManager>.Instance.IsFilePresentInLocalManifest(modelBundleKey);

        // Starts a download only when the bundle is neither in the local manifest nor already
        // downloading, and the cache is not in offline mode. This avoids starting the same fetch
        // twice.
        if (!isPresent && 
            !Singleton<CacheManager>.Instance.IsDownloading(modelBundleKey) &&
            !Singleton<CacheManager>.Instance.OfflineMode)
        {
            Singleton<CacheManager>.Instance.LoadFileAsync(modelBundleKey, OnDownloadCompleted, true, false);
        }

        if (equip)
        {
            this.Equip();
        }
    }

    void OnDownloadCompleted(string path)
    {

    }

    /// <summary>
    /// Adds itemPart parts and logs the reward, but only while the weapon itself is not owned. Once
    /// it is owned, parts are ignored.
    /// </summary>
    public override void GiveItemPart(int itemPart)
    {
        if (!Main.Instance.PlayerInfo.weapons.HasWeapon(weapon))
        {
            Main.Instance.PlayerInfo.weapons.AddWeaponParts(weapon, itemPart);
            GameAnalytics.LogRewardReceived(weapon + "_part", GetCategory(), "Shop", "Shop", itemPart, 0);
        }
    }

    public bool IsPartsWeapon()
    {
        WeaponData WD = null;
        Main.Instance.Data.weapons.TryGetValue(weapon, out WD);
        if (WD != null && WD.weaponParts > 0)
            return true;
        return false;
    }

    /// <summary>
    /// True only for a parts-based weapon whose collected count equals weaponParts exactly. For
    /// example, 5 of 5 is true, while 4 of 5 or a weapon with 0 parts is false.
    /// </summary>
    public override bool IsAllPartsCollected()
    {
        WeaponData WD = null;
        Main.Instance.Data.weapons.TryGetValue(weapon, out WD);
        if (WD != null) {
            if (WD.weaponParts > 0 && Main.Instance.PlayerInfo.weapons.GetWeaponPartsCollected(weapon) == WD.weaponParts) {
                return true;
            }
            if (WD.weaponParts == 0) {
                return false;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Builds three lines. Accuracy includes upgrades and is read by reflection. DPS and Firepower
    /// show the base value and then the upgrade gain in parentheses, for example "DPS: 60 (+12)".
    /// </summary>
    public override string GetShopDescription()
    {
        string description = string.Empty;
        description += "\nAccuracy: " + GetUpgradedAttributeValue("accuracy", "accuracyAdd");
        description += "\nDPS: " + baseDPS + " (+" + (upgradedDPS - baseDPS) + ")";
        description += "\nFirepower: " + baseFirepower + " (+" + (upgradedFirepower - baseFirepower) + ")";
        return description;
    }

    /// <summary>
    /// Equips for the currently equipped costume's type. It first takes out any inventory weapon of
    /// the same range for that costume, then adds this one, so each range keeps a single weapon.
    /// Equipping comes last.
    /// </summary>
    public override void Equip()
    {
        var costume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();

        //Remove weapon on currently equipped range
        if (Main.Instance.ShopData != null)
        {
            // The range is read from the shop item found by weapon id. If no such item exists,
            // nothing is removed but the weapon is still added.
            var item = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weapon);
            if (item != null)
            {
                Main.Instance.PlayerInfo.weapons.RemoveWeaponInInventoryOfRange(item.GetWeaponData().GetRange(), costume.CostumeType);
            }
            Main.Instance.PlayerInfo.weapons.AddWeaponToInventory(weapon, costume.CostumeType);
        }

        Main.Instance.PlayerInfo.weapons.EquipWeapon(weapon, costume.CostumeType);
    }

    /// <summary>
    /// Maps the weapon's range to a group key. A range other than Short, Medium or Long gives an
    /// empty string.
    /// </summary>
    public string GetWeaponRangeGroup()
    {
        var wd = GetWeaponData();
        if (wd.GetRange() == WeaponData.RangeType.Short)
            return "WeaponShortRange";
        if (wd.GetRange() == WeaponData.RangeType.Medium)
            return "WeaponMediumRange";
        if (wd.GetRange() == WeaponData.RangeType.Long)
            return "WeaponLongRange";
        return string.Empty;
    }

    /// <summary>
    /// Checks equip state for the equipped costume's type. With no costume equipped, it checks the
    /// Player costume type.
    /// </summary>
    public override bool IsEquipped()
    {
        var costume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
        if (costume != null)
        {
            return Main.Instance.PlayerInfo.weapons.IsEquipped(weapon, costume.CostumeType);
        }
        return Main.Instance.PlayerInfo.weapons.IsEquipped(weapon, CostumeData.eCostumeType.Player);
    }

    public override bool IsBought()
    {
        var retval = (Main.Instance.PlayerInfo.weapons.HasWeapon(weapon));
        return retval;
    }

    public override bool CanBeBought()
    {
        return !IsBought();
    }

    public override bool CanBeEquipped()
    {
        return IsBought() && !IsEquipped();
    }

    public override bool CanBeUpgraded()
    {
        return IsBought() ? true : false;
    }

    /// <summary>
    /// Blocks a soft-currency second-price purchase while the weapon's tier is above the player's
    /// story tier. The popup shows the tier and the soft and hard currency symbols, each coloured
    /// and followed by a reset to white. Every other case buys through the base class.
    /// </summary>
    public override void PurchaseForSecondPrice()
    {
        if (currency2 == "soft" &&
            tier > Main.Instance.PlayerInfo.missions.storyTier)
        {
            string color = UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white);
            string color2 = UIUtil.ToNGUIString(UIUtil.HcColor) + UIUtil.HcSymbol + UIUtil.ToNGUIString(Color.white);

            Main.Instance.Nui.ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_oops"),
                                            Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_you_must_reach_tier", new object[]
            { 
                this.tier,
                color,
                color2
            }), false);
        }
        else
        {
            base.PurchaseForSecondPrice();
        }
    }

    /// <summary>
    /// Runs base purchase handling first, then shows the reward view if the shop screen is open,
    /// then plays a voice line picked by range. Long range is checked first, then short, then
    /// medium.
    /// </summary>
    protected override void OnPurchase()
    {
        base.OnPurchase();

        if (Main.Instance.Nui.screen is ShopScreen)
        {
            ShopScreen shop = Main.Instance.Nui.screen as ShopScreen;
            shop.ShowReward();
        }

        // Weapon item purchase sound
        WeaponData data = this.GetWeaponData();
        if(data != null)
        {
            if(data.IsLongRange())
            {
                App.Instance.PlayArnoldUIVoice("PurchasedSR", App.VOPlayMethod.Normal);
            }
            else if(data.IsShortRange())
            {
                App.Instance.PlayArnoldUIVoice("PurchasedSG", App.VOPlayMethod.Normal);
            }
            else if(data.IsMediumRange())
            {
                App.Instance.PlayArnoldUIVoice("PurchasedAR", App.VOPlayMethod.Normal);
            }
        }
    }

    /// <summary>
    /// Looks up the weapon entry for the weapon field. When the id is missing it logs an error and
    /// returns null.
    /// </summary>
    public WeaponData GetWeaponData()
    {
        WeaponData WD = null;
        Main.Instance.Data.weapons.TryGetValue(weapon, out WD);
        if (WD == null) { Debug.LogError(string.Format("WeaponData not found for {0}", weapon)); }
        return WD;
    }

    /// <summary>
    /// Looks up this weapon's secondaryWeaponId and returns that weapon's data. The primary lookup
    /// result is dereferenced without a check.
    /// </summary>
    public WeaponData GetSecondaryWeaponData()
    {
        WeaponData WD = null;
        Main.Instance.Data.weapons.TryGetValue(weapon, out WD);
        string secWeaponID = WD.secondaryWeaponId;

        Main.Instance.Data.weapons.TryGetValue(secWeaponID, out WD);
        return WD;
    }

    /// <summary>
    /// Finds a pack visible at the player's story tier that contains this item. Only such a pack is
    /// returned.
    /// </summary>
    public string GetPackId()
    {
        int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
        List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig
            .FindGroupItems("packs")
            .Where(m => m.VisibleForCurrentTier(currentTier)).ToList();

        // Within each PackShopItem, each pack entry is resolved to a store item, and entries that
        // are not weapons are skipped.
        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (!(items[i].item is PackShopItem))
                    continue;

                PackShopItem pack = items[i].item as PackShopItem;
                var packItems = ShopPackData.GetPackById(pack.id);

                for (int j = 0; j < packItems.Count; j++)
                {
                    var packItem = Main.Instance.ShopData.GetStoreItem(packItems[j].item) as CommonShopItem;

                    if (packItem == null || !(packItem is WeaponShopItem)) 
                        continue;

                    var pItem = packItem as WeaponShopItem;
                    if (packItem.id == this.id)
                    {
                        // && binds tighter than ||. A match counts when the store item has both
                        // prices at 0 or below, or when the pack is special whatever the prices.
                        // With no match, the result is an empty string.
                        if (pItem.price <= 0 && pItem.price2 <= 0 || pack.isSpecialPack)
                            return pack.id;
                    }    
                }
            }
        }
        return string.Empty;
    }

    public override bool IsLockedByDLC()
    {
        return this.GetWeaponData().IsLockedByDLC();
    }

    /// <summary>
    /// Starts the weapon data's DLC download before the base class handles its own part.
    /// </summary>
    public override void DownloadDLC()
    {
        this.GetWeaponData().DownloadDLC();
        base.DownloadDLC();
    }

    /// <summary>
    /// Both this and GetUpgradeTreeEntity return the weapon data's upgradeTreeId.
    /// </summary>
    public override string GetUpgradeTreeId()
    {
        var wd = GetWeaponData();
        return wd.upgradeTreeId;
    }

    public override string GetUpgradeTreeEntity()
    {
        var wd = GetWeaponData();
        return wd.upgradeTreeId;
    }

    public override void Check()
    {
    }

    /// <summary>
    /// Fills the plate after the base setup, so the values set here replace any base values. The
    /// cast assumes a CommonShopItemPlate. The status block follows one of four states, checked in
    /// order: equipped, owned, parts-based, or for sale.
    /// </summary>
    public override void SetupShopPlate(BaseShopItemPlate plate_)
    {
        base.SetupShopPlate(plate_);

        var plate = plate_ as CommonShopItemPlate;
        var isEquipped = this.IsEquipped();
        var isBought = this.IsBought();
        plate.SetStatusActive(true);

        var wd = GetWeaponData();

        if (isEquipped)
        {
            plate.statusLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_equipped");
            plate.statusLabel.color = plate.equippedColor;
            plate.statusLabelBG.gameObject.SetActive(true);
            plate.statusLabelBG.color = plate.equippedColor;
            plate.SetStatusBackBlue(true);
        }
        else if (isBought)
        {
            plate.statusLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_owned");
            plate.statusLabel.color = plate.buyColor;
            plate.statusLabelBG.gameObject.SetActive(true);
            plate.statusLabelBG.color = plate.buyColor;
            plate.SetStatusBackBlue(false);
            // An owned weapon shows its upgrade count, for example "3/10", in place of prices.
            plate.alternativeLabel.text = string.Format("{0}:\n{1}", Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrades"), formattedUpgrades);
            plate.priceHardLabel.text = string.Empty;
            plate.priceSoftLabel.text = string.Empty;
        }
        else if(wd.weaponParts > 0) // part-based weapon group plate code
        {
            int collected = Main.Instance.PlayerInfo.weapons.GetWeaponPartsCollected(wd.id);
            // A parts weapon shows progress such as "2/5 parts". If the collected count is above
            // weaponParts, the status label is left as the base setup set it.
            if(collected <= wd.weaponParts)
            {
                plate.statusLabel.text = string.Format("{0}/{1} {2}", collected, wd.weaponParts, Singleton<HdLocalizationManager>.Instance.Localize("loc_parts"));
                plate.statusLabel.color = Color.white;
                plate.statusLabelBG.color = Color.white;
                plate.statusLabelBG.gameObject.SetActive(true);
                plate.SetStatusBackBlue(false);
            }
        }
        else
        {
            plate.statusLabel.text = string.Empty;
            plate.statusLabelBG.gameObject.SetActive(false);
            // The soft price label shows the second price only when one is available and the item
            // is not on sale.
            plate.priceSoftLabel.text = IsSecondPriceAvailable() && !IsOnSale() ? UIUtil.FormatCurrencyString(Price2, currency2, true) : string.Empty;
        }

        var isTwoHanded = wd.operation == WeaponData.OperationType.TwoHanded;
        var isSoftPurchase = currency == "rp";
        // Picks one special badge. EventOnly wins over a price in "rp" currency, which wins over a
        // two-handed weapon. Any other item gets None.
        var state = this.IsEventOnly
            ? CommonShopItemPlate.SpecialBlockState.EventOnly
            : (isSoftPurchase
                ? CommonShopItemPlate.SpecialBlockState.EventOnlySoft
                : (isTwoHanded ? CommonShopItemPlate.SpecialBlockState.TwoHanded : CommonShopItemPlate.SpecialBlockState.None));

        // A sale removes whatever badge was picked above.
        if (IsOnSale())
        {
            state = CommonShopItemPlate.SpecialBlockState.None;
        }

        plate.SetSpecialBlock(state);
        plate.SetStarRating(wd.ammunition == WeaponData.AmmoType.PLM || wd.ammunition == WeaponData.AmmoType.PLP, wd.stars);

        // Both branches pass attackPower as the current value, powerMax as the scale and
        // attackPowerBase as the base.
        if (Main.Instance.PlayerInfo.weapons.EnumerateWeapons().Length > 0)
        {
            var shopWeaponPower = attackPower;
            plate.SetPower(true, shopWeaponPower, powerMax, attackPowerBase);
        }
        else
        {
            plate.SetPower(true, attackPower, powerMax, attackPowerBase);
        }

        if (wd.ammunition == WeaponData.AmmoType.PLM || wd.ammunition == WeaponData.AmmoType.PLP)
        {
            plate.SetBorderColor(this.plasmaBorderColor);
        }
        else
        {
            plate.SetBorderColor(this.normalBorderColor);
        }
    }

    /// <summary>
    /// Tells whether this free weapon (price 0 or below) is the reward of the player's next VIP
    /// spender tier. Any paid item gives false, and so does having no active VIP event or no tier.
    /// </summary>
    public bool IsTierSpenderWeapon()
    {
        if (this.price > 0)
            return false;

        Dictionary<string, TierSpenderData> rewards = null;
        if (Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData() != null)
        {
            rewards = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData().GetAllRewards();

        }

        if (rewards == null)
            return false;

        // The tier is found from the total hard currency spent. When there is no next tier, for
        // example once the last tier is reached, the current tier is used instead.
        TierSpenderData nextTier = Singleton<MissionManager>.Instance.GetNextTierSpenderInfo(Main.Instance.PlayerInfo.stats.hardCurrencySpend);
        if (nextTier == null)
            nextTier = Singleton<MissionManager>.Instance.GetCurrentTierSpenderInfo(Main.Instance.PlayerInfo.stats.hardCurrencySpend);

        if (nextTier == null)
            return false;

        foreach(var reward in rewards)
        {
            if (reward.Value.rewardID == nextTier.rewardID)
            {
                var itemID = reward.Value.rewardItemID;
                RewardTableData rd = null;
                Main.Instance.Data.rewardTableData.TryGetValue(itemID, out rd);

                // A match needs a reward with the tier's rewardID, and a reward table entry for
                // its item whose weaponID equals this item's id.
                if ( rd != null && rd.weaponID == this.id)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reads a public field of the weapon data by name through reflection. The value is converted
    /// to text and then parsed as a double. A name with no matching field gives 0.
    /// </summary>
    public float GetBaseAttributeValue(string attributeName)
    {
        var wd = this.GetWeaponData();
        var field = wd.GetType().GetField(attributeName);

        if (field == null)
            return 0;
        else
            return (float)(System.Convert.ToDouble(field.GetValue(wd).ToString()));
    }

    /// <summary>
    /// Adds the player's upgrade bonus to the base value, both read by field name. For example,
    /// GetUpgradedAttributeValue("accuracy", "accuracyAdd") with a base of 1.2 and a bonus of -0.3
    /// gives 0.9. An unknown upgrade field adds 0.
    /// </summary>
    public float GetUpgradedAttributeValue(string attributeName, string attributeUpgradeName)
    {
        var userData = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(this.weapon);
        var field = userData.GetType().GetField(attributeUpgradeName);

        return GetBaseAttributeValue(attributeName) + (field != null ? float.Parse(field.GetValue(userData).ToString()) : 0f);
    }

    /// <summary>
    /// Checks ownership by the item id, whereas IsBought checks by the weapon field.
    /// </summary>
    public bool IsOwned()
    {
        return Main.Instance.PlayerInfo.weapons.HasWeapon(this.id);
    }

    /// <summary>
    /// Damage times shots per second, where a burst multiplies the rate and a burst of 0 or less
    /// counts as 1. For example, damage 10, rate 2 and burst 3 give 60, and with burst 0 they give
    /// 20. The cast to int drops any fraction.
    /// </summary>
    public int baseDPS
    {
        get
        {
            var wd = GetWeaponData();
            var dmg = wd.damageToHumans;
            var rate = wd.rateOfFire * (wd.burstNumShots > 0 ? wd.burstNumShots : 1);
            return (int)(dmg * rate);
        }
    }

    /// <summary>
    /// Same formula as baseDPS, with each term raised by the player's summed upgrade bonuses.
    /// </summary>
    public int upgradedDPS
    {
        get
        {
            var wd = GetWeaponData();
            var ud = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(this.weapon);

            var dmg_base = wd.damageToHumans;
            var rate_base = wd.rateOfFire;
            var burst_base = wd.burstNumShots;

            var dmg = dmg_base + ud.damageToHumansAdd;
            var rate = rate_base + ud.rateOfFireAdd;
            var burst = burst_base + ud.burstNumShotsAdd;
            return (int)(dmg * (rate * (burst > 0 ? burst : 1)));
        }
    }

    /// <summary>
    /// DPS times pellet count times heat ratio (cooling speed over heat per shot), divided by
    /// accuracy + 1. For example, damage 10, rate 2, burst 0, 1 pellet, cooling 2, heat per shot 1
    /// and accuracy 1 give 10·2·1·2/2 = 20.
    /// </summary>
    public int baseFirepower
    {
        get
        {
            var wd = GetWeaponData();
            var dmg = wd.damageToHumans;
            var rate = wd.rateOfFire * (wd.burstNumShots > 0 ? wd.burstNumShots : 1);
            var heat = wd.heatReduceSpeedUsual / wd.heatPerShot;
            return (int)(dmg * rate * wd.numPellets * heat / (wd.accuracy + 1));
        }
    }

    /// <summary>
    /// baseFirepower's formula with every term raised by the player's summed upgrade bonuses,
    /// including the accuracy term in the divisor.
    /// </summary>
    public int upgradedFirepower
    {
        get
        {
            var wd = GetWeaponData();
            var ud = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(this.weapon);

            var acc_base = wd.accuracy;
            var dmg_base = wd.damageToHumans;
            var rate_base = wd.rateOfFire;
            var burst_base = wd.burstNumShots;
            var heat_base = wd.heatReduceSpeedUsual;
            var heat_cost_base = wd.heatPerShot;
            var numPellet_base = wd.numPellets;

            var acc = acc_base + ud.accuracyAdd;
            var dmg = dmg_base + ud.damageToHumansAdd;
            var rate = rate_base + ud.rateOfFireAdd;
            var burst = burst_base + ud.burstNumShotsAdd;
            var heat = heat_base + ud.heatReduceSpeedAdd;
            var cost = heat_cost_base + ud.heatPerShotAdd;
            var numPellet = numPellet_base + ud.numPelletsAdd;

            return (int)(dmg * (rate * (burst > 0 ? burst : 1)) * numPellet * (heat / cost) / (acc + 1));
        }
    }

    /// <summary>
    /// Sums the three damage values and divides by coeff. For example, 30, 20 and 10 with coeff 3
    /// give 20.
    /// </summary>
    public static float GetDamage(float damageToHumans, float damageToRobots, float damageToCovers, float coeff)
    {
        // Note : calculates from average of damage on three target types
        return (damageToHumans + damageToRobots + damageToCovers) / coeff;
    }

    public static float GetSecondaryDamage(float damageToHumans, float damageToRobots, float damageToCovers, float coeff)
    {
        // Note : calculates from average of damage on three target types
        return (damageToHumans + damageToRobots + damageToCovers) / coeff;
    }

    public float criticalDamage
    {
        get
        {
            var wd = GetWeaponData();
            return (float)wd.criticalDamage;
        }
    }

    public float criticalDamageProbability
    {
        get
        {
            var wd = GetWeaponData();
            return (float)wd.criticalDamageProbability;
        }
    }

    /// <summary>
    /// Yields 3.0 whatever the second price or currency.
    /// </summary>
    public float magicDamageCoeff
    {
        get
        {
            if (Price2 > 0)
            {
                return (currency == "hard") ? 3.0f : 3.0f;
            }
            return 3.0f;
        }
    }

    public float damageBase
    {
        get
        {
            var wd = GetWeaponData();
            return wd.damageToHumansBase;
        }
    }

    public float damage
    {
        get
        {
            var wd = GetWeaponData();
            return wd.damageToHumans;
        }
    }

    public float damageMax { get; set; }
    public float criticalDamageMax { get; set; }
    public float criticalDamageProbabilityMax { get; set; }
    
    public float secondaryDamageBase
    {
        get
        {
            var wd = this.GetSecondaryWeaponData();
            return wd.damageToHumansBase;
        }
    }
    
    public float secondaryDamage
    {
        get
        {
            var wd = this.GetSecondaryWeaponData();
            return wd.damageToHumans;
        }
    }

    public float seconaryDamageMax { get; set; }

    /// <summary>
    /// This and the next three methods preview an upgrade node. They add the node's damage bonus to
    /// the current damage, or take it away. For example, damage 50 with a bonus of 5 gives 55 with
    /// the node and 45 without.
    /// </summary>
    public float GetDamageWithUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetWeaponData();
        return wd.damageToHumans + u.damageToHumansAdd;
    }

    public float GetDamageWithoutUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetWeaponData();
        return wd.damageToHumans - u.damageToHumansAdd;
    }

    public float GetSecondaryDamageWithUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetSecondaryWeaponData();
        return wd.damageToHumans + u.damageToHumansAdd;
    }

    public float GetSecondaryDamageWithoutUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetSecondaryWeaponData();
        return wd.damageToHumans - u.damageToHumansAdd;
    }

    /// <summary>
    /// Turns a spread value into a 0–100 score where less spread scores higher. For example, 1.65 /
    /// 3.3 = 0.5 gives 50. A value of 0 or less gives 100, and 3.3 or more gives 0.
    /// </summary>
    public static int GetAccuracy(float accuracy)
    {
        return Mathf.RoundToInt((1 - Mathf.Clamp01(accuracy / 3.3f)) * 100);
    }

    public float accuracyBase
    {
        get
        {
            var wd = GetWeaponData();
            return GetAccuracy(wd.accuracyBase);
        }
    }

    public float accuracy
    {
        get
        {
            var wd = GetWeaponData();
            return GetAccuracy(wd.accuracy);
        }
    }

    public int accuracyMax { get; set; }

    /// <summary>
    /// Previews accuracy with the node's bonus added to, or taken from, the current spread before
    /// scoring. A bonus that lowers spread raises the score.
    /// </summary>
    public float GetAccuracyWithUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetWeaponData();
        return GetAccuracy(wd.accuracy + u.accuracyAdd);
    }

    public float GetAccuracyWithoutUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetWeaponData();
        return GetAccuracy(wd.accuracy - u.accuracyAdd);
    }
    
	/// <summary>
	/// GetRateOfFire, GetAmmoClip and GetReloadTime return their input unchanged. They give each
	/// stat a single conversion point, as GetAccuracy does for accuracy.
	/// </summary>
	public static float GetRateOfFire(float rateOfFire)
	{
        return rateOfFire;
	}

    public static int GetAmmoClip(int ammoClip)
    {
        return ammoClip;
    }

    public static float GetReloadTime(float reload)
    {
        return reload;
    }

    public float rateOfFireBase
    {
        get
        {
            var wd = GetWeaponData();
            return GetRateOfFire(wd.rateOfFireBase);
        }
    }

    public float rateOfFire
    {
        get
        {
            var wd = GetWeaponData();
            return GetRateOfFire(wd.rateOfFire);
        }
    }

    public float rateOfFireMax { get; set; }

    public float GetRateOfFireWithUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetWeaponData();
        return GetRateOfFire(wd.rateOfFire + u.rateOfFireAdd);
    }

    public float GetRateOfFireWithoutUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetWeaponData();
        return GetRateOfFire(wd.rateOfFire - u.rateOfFireAdd);
    }
    
	/// <summary>
	/// Time until overheat is 1 over the net heat gain per second. For example, heat 0.1 per shot
	/// at 10 shots per second with cooling 0.5 gives 1/(1−0.5) = 2. When cooling is greater, the
	/// negative result becomes 0. When the gain is exactly 0, float division gives infinity.
	/// </summary>
	public static float GetOverheatTime(float heatPerShot, float rateOfFire, float heatReduceSpeed)
	{
        return Mathf.Max(0, 1 / (heatPerShot * rateOfFire - heatReduceSpeed));
	}

	public float overheatTimeBase
	{
		get 
		{
			var wd = GetWeaponData();
			return GetOverheatTime(wd.heatPerShotBase, wd.rateOfFireBase, wd.heatReduceSpeedUsualBase);
		}
	}

	public float overheatTime
	{
		get 
		{
			var wd = GetWeaponData();
			return GetOverheatTime(wd.heatPerShot, wd.rateOfFire, wd.heatReduceSpeedUsual);
		}
	}

    public float overheatTimeMax { get; set; }

	/// <summary>
	/// Previews overheat time with the node's heat-per-shot, fire-rate and cooling bonuses all
	/// applied, or all taken away, before the formula runs.
	/// </summary>
	public float GetOverheatTimeWithUpgrade (UpgradeTreeData.WeaponNodeData u)
	{
		var wd = GetWeaponData();
        return GetOverheatTime(wd.heatPerShot + u.heatPerShotAdd, wd.rateOfFire + u.rateOfFireAdd, wd.heatReduceSpeedUsual + u.heatReduceSpeedAdd);
	}

    public float GetOverheatTimeWithoutUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetWeaponData();
        return GetOverheatTime(wd.heatPerShot - u.heatPerShotAdd, wd.rateOfFire - u.rateOfFireAdd, wd.heatReduceSpeedUsual - u.heatReduceSpeedAdd);
    }

    /// <summary>
    /// A weapon that is not the root of its own upgrade tree (id differs from upgradeTreeId) takes
    /// its value from the shop item of the root weapon. That item must exist, because its result is
    /// used without a check. ammoClip, reloadTimeBase and reloadTime follow the same rule.
    /// </summary>
    public float attackPowerBase
    {
        get
        {
            WeaponData wd = GetWeaponData();
            if (wd.id == wd.upgradeTreeId)
            {
                return wd.attackPowerBase;
            }
            WeaponShopItem item = Main.Instance.ShopData.GetWeaponShopItemByWeapon(wd.upgradeTreeId);
            WeaponData wdBase = item.GetWeaponData();
            return wdBase.attackPowerBase;
        }
    }

    public float attackPower
    {
        get
        {
            WeaponData wd = GetWeaponData();
            if(wd.id == wd.upgradeTreeId)
            {
                return wd.attackPower;
            }
            WeaponShopItem item =  Main.Instance.ShopData.GetWeaponShopItemByWeapon(wd.upgradeTreeId);
            WeaponData wdBase = item.GetWeaponData();
			return wdBase.attackPower;
        }
    }

    public float powerMax { get; set; }

    /// <summary>
    /// Unlike ammoClip, this reads this weapon's own data even when another weapon is the upgrade
    /// tree root.
    /// </summary>
    public int ammoClipBase
    {
        get
        {
            var wd = GetWeaponData();
            return wd.ammoClipBase;
        }
    }

    public int ammoClip
    {
        get
        {
            WeaponData wd = GetWeaponData();
            if(wd.id == wd.upgradeTreeId)
            {
                return wd.ammoClip;
            }
            WeaponShopItem item =  Main.Instance.ShopData.GetWeaponShopItemByWeapon(wd.upgradeTreeId);
			return item.GetWeaponData().ammoClip;
        }
    }

    public int ammoClipMax { get; set; }

    /// <summary>
    /// Previews the clip size with the node's bonus. It uses this weapon's own ammoClip, not the
    /// root weapon's value that the ammoClip property returns.
    /// </summary>
    public float GetAmmoClipWithUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetWeaponData();
        return GetAmmoClip(wd.ammoClip + u.ammoClipAdd);
    }

    public float GetAmmoClipWithoutUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetWeaponData();
        return GetAmmoClip(wd.ammoClip - u.ammoClipAdd);
    }

    public float reloadTimeBase
    {
        get
        {
            WeaponData wd = GetWeaponData();
            if(wd.id == wd.upgradeTreeId)
            {
                return wd.reloadingTimeBase;
            }
            WeaponShopItem item =  Main.Instance.ShopData.GetWeaponShopItemByWeapon(wd.upgradeTreeId);
            return item.GetWeaponData().reloadingTimeBase;
        }
    }

    public float reloadTime
    {
        get
        {
            WeaponData wd = GetWeaponData();
            if(wd.id == wd.upgradeTreeId)
            {
                return wd.reloadingTime;
            }
            WeaponShopItem item =  Main.Instance.ShopData.GetWeaponShopItemByWeapon(wd.upgradeTreeId);
			return item.GetWeaponData().reloadingTime;
        }
    }

    public float reloadTimeMax { get; set; }
    public float heatReduceSpeedMax { get; set; }

    /// <summary>
    /// Previews reload time from this weapon's own reloadingTime plus or minus the node's bonus.
    /// The reloadTime property may instead return the root weapon's value.
    /// </summary>
    public float GetReloadTimeWithUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetWeaponData();
        return GetReloadTime(wd.reloadingTime + u.reloadingTimeAdd);
    }

    public float GetReloadTimeWithoutUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        var wd = GetWeaponData();
        return GetReloadTime(wd.reloadingTime - u.reloadingTimeAdd);
    }

    /// <summary>
    /// Builds on attackPower, so for a non-root weapon the node's power bonus is applied to the
    /// root weapon's power.
    /// </summary>
    public float GetPowerWithUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        return attackPower + u.powerAdd;
    }

    public float GetPowerWithoutUpgrade(UpgradeTreeData.WeaponNodeData u)
    {
        return attackPower - u.powerAdd;
    }

    /// <summary>
    /// The empty first argument leaves a leading space. The number is rounded with group
    /// separators, so 12345.6 becomes " 12,346" under a culture that uses commas.
    /// </summary>
    public string formattedPower
    {
        get { return string.Format("{0} {1:#,###0}", string.Empty, attackPower); }
    }

    /// <summary>
    /// Shows summed upgrade nodes over the maximum, for example "3/10".
    /// </summary>
    public string formattedUpgrades
    {
        get
        {
            var userData = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(this.weapon);
            return string.Format("{0}/{1}", userData.summedNodes, userData.summedNodesMax);
        }
    }

    /// <summary>
    /// Fraction of upgrade nodes taken, kept between 0 and 1. For example, 3 of 10 gives 0.3.
    /// </summary>
    public float upgradeProgress
    {
        get
        {
            var userData = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(this.weapon);
            return Mathf.Clamp01((float)userData.summedNodes / (float)userData.summedNodesMax);
        }
    }
    
}
