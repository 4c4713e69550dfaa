/*
 * A shop entry that bundles several shop items. Its contents are looked up by id in ShopPackData
 * on first use and cached, and the bought state, DLC lock and uniqueness checks are all derived
 * from those contents. Visibility and sale state also depend on an optional timed window that
 * starts at the player's starter-pack begin time. On purchase, weapons whose model bundle is
 * present are equipped, as are helmets, and then either a popup listing the weapons appears or,
 * for costume packs, the open shop screen is reloaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Simple store item class for parsing from file.
/// </summary>
public class PackShopItem : CommonShopItem
{
    public string saleDescription = string.Empty;
    public string description = string.Empty;
    /// <summary>
    /// Minutes added to the start time in both SetupShopPlate and IsOnSpecialActive; with 0 the end
    /// equals the start, so the window is never active.
    /// </summary>
    public int timerInMinutes;
    public string iapProductId;

    public string imagePos;
    public string imageScale;
    public string imageColor;
    public bool _justOnStart;
    public bool isSpecialPack;

    /// <summary>
    /// When set, readyToShow and IsOnSale require IsOnSpecialActive to be true.
    /// </summary>
    public bool justOnStart { get { return _justOnStart; } }

    public string iapId;
    public string startDate;
    public string endDate;
    public string packsImage;

    private IAPShopItem _iapItem;
    public IAPShopItem IAPItem
    {
        get
        {
            // Looks the item up only while unresolved and iapId is non-empty; if the cast fails,
            // _iapItem stays null and the lookup runs again on the next access.
            if (_iapItem == null && !string.IsNullOrEmpty(iapId))
            {
                _iapItem = Main.Instance.ShopData.storeConfig.FindItemById(iapId) as IAPShopItem;
                HdDebug.Assert(_iapItem != null && _iapItem is IAPShopItem, "IAP variant for costume pack doesn't exists");
            }
            return _iapItem;
        }
    }

    /// <summary>
    /// Filled once by AllItemsInPack and never refreshed, so later changes to the pack data for
    /// this id are not seen.
    /// </summary>
    private List<CommonShopItem> _allItemsInPack = null;

    public override string GetShopPrefabPath()
    {
        return "WeaponShopItemPlate";
    }

    public override StoreConfigItem Clone()
    {
        var copy = new PackShopItem();
        Override(copy);
        return copy;
    }

    public override void Override(StoreConfigItem other)
    {
        base.Override(other);
        // Assumes other is a PackShopItem; any other type throws on the first assignment.
        // timerInMinutes, iapProductId, _justOnStart and packsImage are copied as well.
        var pOther = other as PackShopItem;

        pOther.saleDescription = saleDescription;
        pOther.description = description;
        pOther.imagePos = imagePos;
        pOther.imageScale = imageScale;
        pOther.imageColor = imageColor;
        pOther.isSpecialPack = isSpecialPack;
        pOther.iapId = iapId;
        pOther.startDate = startDate;
        pOther.endDate = endDate;
        pOther.timerInMinutes = timerInMinutes;
        pOther.iapProductId = iapProductId;
        pOther._justOnStart = _justOnStart;
        pOther.packsImage = packsImage;
    }

    public override bool readyToShow
    {
        // When justOnStart is false the middle term is simply true; otherwise it calls
        // IsOnSpecialActive, which may also set overrideEnd as a side effect.
        get { return (!IsBought() && (!justOnStart || (justOnStart && IsOnSpecialActive())) && base.readyToShow && VisibleForCurrentTier()); }
    }

    public List<CommonShopItem> AllItemsInPack
    {
        get
        {
            if (_allItemsInPack == null)
            {
                _allItemsInPack = ShopPackData.GetAllCommonItemsInPack(id);
            }
            return _allItemsInPack;
        }
    }

    public override bool IsLockedByDLC()
    {
        // An empty pack is never locked, since Any returns false on no elements.
        return AllItemsInPack.Any((ci) => ci.IsLockedByDLC());
    }

    /// <summary>
    /// Downloads only the contents that are still locked, then runs the base download for the pack
    /// itself.
    /// </summary>
    public override void DownloadDLC()
    {
        foreach (var item in AllItemsInPack)
        {
            if (item.IsLockedByDLC())
            {
                item.DownloadDLC();
            }
        }

        base.DownloadDLC();
    }

    /// <summary>
    /// True as soon as one weapon, costume or helmet in the pack is not owned; null entries and
    /// other item types are ignored.
    /// </summary>
    public bool IsHavingUniqueShopItem()
    {
        for (var i = 0; i < AllItemsInPack.Count(); i++)
        {
            var item = AllItemsInPack[i];
            if (item != null)
            {
                if (item is WeaponShopItem && !Main.Instance.PlayerInfo.weapons.HasWeapon(item.id))
                {
                    return true;
                }
                else if (item is CostumeShopItem && !Main.Instance.PlayerInfo.costumes.HasCostume(item.id))
                {
                    return true;
                }
                else if (item is HelmetShopItem && !Main.Instance.PlayerInfo.helmets.HasHelmet(item.id))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override void Give(bool equip, int overrideCount = 0)
    {
        // Grants from the raw pack entries rather than from AllItemsInPack; if no data is found
        // nothing is granted, but an open shop screen is still reloaded.
        var data = ShopPackData.GetPackById(id);
        if (data != null)
        {
            for (var i = 0; i < data.Count; i++)
            {
                var packData = data[i];
                ShopPackData.GivePackItem(packData);
            }
        }

        if (Main.Instance.Nui.screen is ShopScreen)
        {
            Main.Instance.Nui.ReloadShopScreen();
        }
    }

    public override void SetupShopPlate(BaseShopItemPlate plate_)
    {
        // Example: with the game started at 10:00 and a 30-minute timer, end is 10:30; at 10:10
        // overrideEnd becomes 10:30, while at 10:40 it keeps its earlier value. This uses local
        // time, unlike IsOnSpecialActive.
        var end = Main.Instance.PlayerInfo.statistics.startGameTime.AddMinutes(timerInMinutes);
        if (end > System.DateTime.Now)
        {
            overrideEnd = end;
        }

        base.SetupShopPlate(plate_);
        var plate = plate_ as CommonShopItemPlate;

        // The hard price label is set only when a prices block exists, and the soft price is
        // always cleared.
        if (plate.pricesBlock != null)
        {
            plate.priceHardLabel.text = UIUtil.FormatCurrencyString(priceOfItem, currency, true);
        }

        plate.priceSoftLabel.text = string.Empty;
        plate.SetStatusBackRed(true);
        plate.SetSpecialBlock(CommonShopItemPlate.SpecialBlockState.None);
        plate.SetStarRating(false, stars);
        plate.SetPower(false, 0f, 0f, 0f);
        string descr = Singleton<HdLocalizationManager>.Instance.LocalizeFormat(nameId);
        plate.SetDescriptions(descr, string.Empty);

    }

    public bool IsOnSpecialActive()
    {
        // MaxValue marks a begin time that was never set; adding minutes to it would overflow
        // DateTime and throw.
        if (Main.Instance.PlayerInfo.stats.staterPackBeginTime != System.DateTime.MaxValue)
        {
            var end = Main.Instance.PlayerInfo.stats.staterPackBeginTime.AddMinutes(timerInMinutes);
            if (end > Util.UnReliableUtcNow)
            {
                overrideEnd = end;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds a header line, the colored weapon list, and, when showGotoStore is set, a footer
    /// line.
    /// </summary>
    void OnWeaponPackPurchased(string WeaponNames, bool showGotoStore = false)
    {
        string greenHtmlString = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontText) + Singleton<HdLocalizationManager>.Instance.Localize("loc_pack_purchased_header");
        string greyHtmlString = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontText) + Singleton<HdLocalizationManager>.Instance.Localize("loc_pack_purchased_footer");

        var info = InfoPopup.Open();
        string message = string.Format("    {0} : \n{1}", greenHtmlString, WeaponNames);

        if (showGotoStore)
        {
            message += string.Format("     {0}", greyHtmlString);
        }

        info.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_from_sgt_mariam"), message);

        info.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"));
       
    }

    protected override void OnPurchase()
    {
        base.OnPurchase();

        // Set when any weapon's model bundle is missing; it makes the popup include the footer
        // text.
        bool NeedDownloadExtraContent =false;
        string buyedItems = string.Empty;


        var items = AllItemsInPack;
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (item != null)
            {
                if (item is WeaponShopItem)
                {
                    var wsItem = item as WeaponShopItem;
                    var wData = wsItem.GetWeaponData();
                    // Each weapon line starts with a color tag taken from its ammunition type.
                    Color currentWeaponColor =(UIUtil.GetAmmoColor(wData.ammunitionBase));
                    buyedItems += UIUtil.ToNGUIString(currentWeaponColor) + "          " + item.name + "\n";

                    // A weapon whose model bundle is absent is left unequipped instead of being
                    // equipped.
                    if (!BundleManager.Instance.IsBundlePresentForAsset(wData.modelPath + ".fbx"))
                    {
                        NeedDownloadExtraContent = true;
                    }
                    else
                    {
                        item.Equip();
                    }
                }
                else if (item is HelmetShopItem)
                {
                    item.Equip();
                }
            }
        }

        // Non-costume packs show the popup except on restore transactions; costume packs only
        // reload an open shop screen.
        if (!(this is CostumePackShopItem))
        {

            if (Singleton<PluginManager>.Instance.Iap.LastTransactionType == PluginIap.TransactionType.eRESTORE)
            {
                return;
            }
            else
            {
                OnWeaponPackPurchased(buyedItems, NeedDownloadExtraContent);
            }
        }
        else if (Main.Instance.Nui.screen is ShopScreen)
        {
            Main.Instance.Nui.ReloadShopScreen();
        }
    }

    public override bool IsOnSale()
    {
        // Because && binds tighter than ||, the first term is the active starter window for
        // justOnStart packs, which is OR-ed with the base sale and timed sale.
        return justOnStart && IsOnSpecialActive() || base.IsOnSale() || IsSaleWithTimer;
    }

    public override bool IsBought()
    {
        // An empty pack counts as not bought, which keeps it eligible for readyToShow.
        if (AllItemsInPack.Count == 0)
        {
            return false;
        }

        bool result = true;
        for (var i = 0; i < AllItemsInPack.Count; i++)
        {
            // Consumables count as bought. Example: [owned weapon, consumable] gives true, while
            // [unowned helmet, consumable] gives false.
            result &= (AllItemsInPack[i].IsBought() || AllItemsInPack[i] is ConsumableShopItem);
        }

        return result;
    }

    public override bool IsNew
    {
        get
        {
            // Reports new until the new tag for this id has been recorded as displayed.
            if (!Main.Instance.PlayerInfo.specials.IsNewTagDisplayed(id))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Packs perform no check here.
    /// </summary>
    public override void Check()
    {
    }
}
