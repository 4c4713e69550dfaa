/*
 * Holds the loaded store configuration and keeps shop item state in step with equipment changes
 * and in-app purchase events. Init subscribes to weapon, costume and helmet equip events and to
 * IAP validation and transaction events, and Destroy removes the same handlers. On a reload,
 * LoadConfig marks current items obsolete and loads storeConfig, then CheckAndValidateData
 * computes fully upgraded weapon stats and per-type maxima, refreshes item states, raises
 * onConfigReload and sends the IAP product ids for validation. Completed transactions deliver the
 * item, report it, save the player and add the price in hundredths to a revenue total kept in
 * PlayerPrefs. The lookup helpers scan AllItemsList in order and return the first match, or null.
 */
using System.Linq;
using System.Collections.Generic;
using Zenmetor.IAP;
using UnityEngine;

public class ShopData
{
    /// <summary>
    /// Highest value of each stat among all weapon shop items of one WeaponData.Type, filled by
    /// RecalculateSummaryParameters with Mathf.Max over each weapon of that type; overheatTime is
    /// set to a fixed 3.0 rather than a maximum.
    /// </summary>
    public class WeaponShopStats
    {
        public float damage;
        public int accuracy;
        public float rateOfFire;
        public float overheatTime;
        public float power;
        public int ammoClip;
        public float reloadTime;
        public float secondaryDamage;
        public float criticalDamage;
        public float criticalDamageProbability;
        public float heatReduceSpeedMax;
    }
    
    public const float maxWeaponAccuracy = 3.3f;
    
    private byte[] mStoreItemsDataBytes;
    private byte[] mStoreItemsGroupDataBytes;

    /// <summary>
    /// Entries are created the first time a type is seen and are not cleared in this class, so
    /// after a second recalculation each value is the larger of the old and new maxima.
    /// </summary>
    public Dictionary<WeaponData.Type, WeaponShopStats> maxShopWeaponStatsByType = new Dictionary<WeaponData.Type, WeaponShopStats>();

    /// <summary>
    /// Raised after validation results have been applied to every IAPShopItem and transaction
    /// processing has started.
    /// </summary>
    public event System.Action onIAPsValidationUpdated;

    /// <summary>
    /// Raised by CheckAndValidateData after stats are recomputed and items refreshed, but before
    /// IAP validation is requested.
    /// </summary>
    public event System.Action onConfigReload;

    /// <summary>
    /// Revenue total in hundredths of defaultPrice, mirrored in PlayerPrefs under "totrev"; for
    /// example a stored 1000 and a defaultPrice of 2.5 give 1000 + 250 = 1250.
    /// </summary>
    private int m_totrev;

    public int Totrev
    {
      get { return m_totrev; }
    }


    /// <summary>
    /// TryReload reads this flag, reloads once when it is true and then clears it.
    /// </summary>
    public bool reloadRecommended;

    public StoreConfig storeConfig { get; private set; }

	public ShopData ()
	{
        storeConfig = new StoreConfig();
	}

    /// <summary>
    /// Calls only LoadConfig; recalculating stats, refreshing states and validating IAPs are the
    /// separate CheckAndValidateData step.
    /// </summary>
    public void TryReload()
    {
        if (reloadRecommended)
        {
            LoadConfig();
            reloadRecommended = false;
        }
    }

    public void PostLoad()
    {
        storeConfig.PostLoad();
    }

    /// <summary>
    /// The transaction source is chosen by IsUsingGVS, and Destroy makes the same check to
    /// unsubscribe, so the flag has to give the same answer at both calls for the handler to be
    /// removed. The revenue total starts from PlayerPrefs, or 0 when nothing is stored.
    /// </summary>
    public void Init()
    {
        Main.Instance.PlayerInfo.weapons.onWeaponEquipped += OnWeaponEquipped;
        Main.Instance.PlayerInfo.costumes.onCostumeEquipped += OnCostumeEquipped;
        Main.Instance.PlayerInfo.helmets.onHelmetEquipped += OnHelmetEquipped;

        PluginIap._iap.onProductsValidated += OnProductsValidated;

        if (Singleton<PluginManager>.Instance.Iap.IsUsingGVS)
        {
            Singleton<PluginManager>.Instance.Iap.onTransactionCompleted += OnTransactionCompleted;
        }
        else
        {
            PluginIap._iap.onTransactionCompleted += OnTransactionCompleted;
        }

        m_totrev = PlayerPrefs.GetInt("totrev", 0);
    }

    /// <summary>
    /// IAP processing is stopped before the IAP handlers are removed; equip handlers are removed
    /// only while Main still exists.
    /// </summary>
    public void Destroy()
    {        
        PluginIap._iap.StopProcessing();
        
        PluginIap._iap.onProductsValidated -= OnProductsValidated;

        if (Singleton<PluginManager>.Instance.Iap.IsUsingGVS)
        {
            Singleton<PluginManager>.Instance.Iap.onTransactionCompleted -= OnTransactionCompleted;
        }
        else
        {
            PluginIap._iap.onTransactionCompleted -= OnTransactionCompleted;
        }

        if (Main.Exists)
        {
            Main.Instance.PlayerInfo.weapons.onWeaponEquipped -= OnWeaponEquipped;
            Main.Instance.PlayerInfo.costumes.onCostumeEquipped -= OnCostumeEquipped;
            Main.Instance.PlayerInfo.helmets.onHelmetEquipped -= OnHelmetEquipped;
        }
    }

    /// <summary>
    /// Static list searched by subId in GetIAPShopItemByProductId when no item in storeConfig has
    /// the requested productId.
    /// </summary>
    public static List<IAPShopItem> m_subList = new List<IAPShopItem>();

    public void ValidateIAPs()
    {
        // Sends the productId of every IAPShopItem in the config; results come back through
        // OnProductsValidated.
        PluginIap._iap.ValidateProducts(storeConfig.AllItemsList.OfType<IAPShopItem>().Select(item => item.productId).ToArray());
    }

    /// <summary>
    /// The changed flag is not used: item states are refreshed first, so handlers of
    /// onIAPsValidationUpdated see the updated items, and only then are transactions processed.
    /// </summary>
    private void OnProductsValidated(bool changed)
    {
        RefreshIAPs();   
        PluginIap._iap.StartProcessing();
        if (onIAPsValidationUpdated != null)
        {
            onIAPsValidationUpdated();
        }
    }

    private void RefreshIAPs()
    {
        foreach (IAPShopItem item in storeConfig.AllItemsList.OfType<IAPShopItem>())
        {
            item.RefreshState();
        }
    }

    private void OnTransactionRestored(string productId, string transactionId, string receipt)
    {
        
    }
    
    /// <summary>
    /// A productId that matches no item returns at once, so no delivery, finalization, reporting or
    /// revenue update happens for it.
    /// </summary>
    private void OnTransactionCompleted(string productId, int quantity, string transactionId, string receipt)
    {
        IAPShopItem item = GetIAPShopItemByProductId(productId);

        if (item == null)
        {
            return;
        }
        PluginIap iap = Singleton<PluginManager>.Instance.Iap;

        // Only ePURCHASE delivers with true; any other LastTransactionType delivers with false.
        bool isPurchase = iap.LastTransactionType == PluginIap.TransactionType.ePURCHASE;
        item.Deliver(isPurchase);
        
        // Finalized after Deliver, so the item is granted before the store closes the transaction.
        Singleton<PluginManager>.Instance.Iap.FinalizeTransaction(productId);

        Main.Instance.PlayerInfo.statistics.globalStatistics.ReportIAPPurchased(item);
        // Saves after the statistics report so the delivered item and the updated statistics are
        // persisted together.
        Main.Instance.PlayerInfo.Save();
        // The first argument is true only when the item's currency is "hard".
        Main.Instance.Events.onIapPurchased(item.currency.Equals("hard"), item.amount, item.GetPrice());

        Zenmetor.Plugins.AStats.Adjust.TrackRevenueInUsd(item.defaultPrice);
        if (Singleton<PluginManager>.Instance.IsInitialized)
            Singleton<PluginManager>.Instance.PlayHaven.SendIapTrackingRequest(productId, PluginIap.Result.Success);

        // The price is passed in hundredths, truncated by the int cast.
        GameAnalytics.LogIAPPurchaseSucceed(productId, (int)(item.defaultPrice * 100), transactionId, productId, item.currency);
        // Re-read from PlayerPrefs so the addition builds on the stored value rather than only on
        // the in-memory copy.
        m_totrev = PlayerPrefs.GetInt("totrev", 0);
        m_totrev += (int)(item.defaultPrice * 100);
        PlayerPrefs.SetInt("totrev", m_totrev);
    }

    /// <summary>
    /// Each equip handler ignores the equipped id and refreshes every item of that kind, so the old
    /// and new equipped items both update.
    /// </summary>
    private void OnWeaponEquipped(string weapon)
    {
        RefreshWeapons();
    }

    private void RefreshWeapons()
    {
        foreach (WeaponShopItem item in storeConfig.AllItemsList.OfType<WeaponShopItem>())
        {
            item.RefreshState();
        }
    }

    private void OnCostumeEquipped(string costume)
    {
        RefreshCostumes();   
    }

    private void RefreshCostumes()
    {
        foreach (CostumeShopItem item in storeConfig.AllItemsList.OfType<CostumeShopItem>())
        {
            item.RefreshState();
        }
    }

    private void OnHelmetEquipped(string helmet)
    {
        RefreshHelmet();
    }

    private void RefreshHelmet()
    {
        foreach (HelmetShopItem item in storeConfig.AllItemsList.OfType<HelmetShopItem>())
        {
            item.RefreshState();
        }
    }

    /// <summary>
    /// Refreshes only items that are BaseShopItem; other StoreConfigItem types in the list are left
    /// as they are.
    /// </summary>
    private void RefreshAll()
    {
        foreach (StoreConfigItem item in storeConfig.AllItemsList)
        {
            if (item is BaseShopItem)
            {
                item.RefreshState();
            }
        }
    }

    /// <summary>
    /// Called before storeConfig.Load so items from the previous load are flagged obsolete before
    /// new data arrives.
    /// </summary>
    private void MarkAllItemsObsolete()
    {
        if (storeConfig == null)
        {
            return;
        }
        foreach (StoreConfigItem item in storeConfig.AllItemsList)
        {
            if (item is BaseShopItem)
            {
                item.MarkObsolete();
            }
        }
    }

    public void LoadConfig()
    {
        MarkAllItemsObsolete();
        storeConfig.Load();
    }

    /// <summary>
    /// Order matters: stats are computed, states refreshed and listeners told, and only then is
    /// validation requested; its result comes later through OnProductsValidated.
    /// </summary>
    public void CheckAndValidateData()
    {
        CheckData();
        RecalculateSummaryParameters();
        RefreshAll();
        
        if (onConfigReload != null)
        {
            onConfigReload();
        }
        ValidateIAPs();
    }
    
  /// <summary>
  /// Returns the first item whose id matches exactly, or null.
  /// </summary>
  public StoreConfigItem GetStoreItem(string shopItemId)
  {
    return storeConfig.AllItemsList.Find(shopItem =>
    {
      if (shopItem.id == shopItemId)
      {
        return true;
      }
      return false;
    });
  }

    /// <summary>
    /// Returns the weapon string of the WeaponShopItem with this id, or an empty string when none
    /// matches.
    /// </summary>
    public string GetShopWeaponWeapon(string id)
    {
        var wpn = storeConfig.AllItemsList.OfType<WeaponShopItem>().FirstOrDefault(i => i.id == id);
        return wpn == null ? string.Empty : wpn.weapon;
    }

    /// <summary>
    /// Looks up the shop item for the weapon, takes its upgrade tree's node list and returns the
    /// weaponModelId of the first node that is a third-currency, non-block WeaponNodeData with a
    /// non-empty model id; returns null when the item, the list or such a node is missing.
    /// </summary>
    public string GetUpgradedWeaponId(string weaponId)
    {
        WeaponShopItem weaponShopItem = GetWeaponShopItemByWeapon(weaponId);
        if (weaponShopItem != null)
        {
            string treeId = weaponShopItem.GetUpgradeTreeId();
            List<UpgradeTreeData.NodeData> weaponsTree = Main.Instance.Data.nodesList[treeId];
            if (weaponsTree != null)
            {
                for (int n = 0; n < weaponsTree.Count; n++)
                {
                    if (weaponsTree[n].isThirdCurrencyNode && !weaponsTree[n].isBlockNode)
                    {
                        UpgradeTreeData.WeaponNodeData wnd = weaponsTree[n] as UpgradeTreeData.WeaponNodeData;
                        if (wnd != null && !string.IsNullOrEmpty(wnd.weaponModelId))
                        {
                            return wnd.weaponModelId;
                        }
                    }
                }
            }
        }
        return null;
    }
    
	public IAPShopItem GetIAPShopItemByProductId(string productId)
	{
	    // Items in storeConfig are matched by productId first; only when none matches is m_subList
	    // searched by subId.
	    StoreConfigItem item = storeConfig.AllItemsList.Find(shopItem =>
	    {
	        if (shopItem is IAPShopItem)
	        {
	            if ((shopItem as IAPShopItem).productId == productId)
	            {
	                return true;
	            }
	        }
	        return false;
	    });
        if (item == null)
        {
            item = m_subList.Find(shopItem =>
            {
                if (productId == shopItem.subId)
                {
                    return true;
                }
                return false;
            });
        }

        return (item == null) ? null : item as IAPShopItem;
    }

    /// <summary>
    /// Like the finders below, returns the first item of the type whose field matches, cast to that
    /// type, or null.
    /// </summary>
    public CollectableShopItem GetCollectableShopItemByCollectable(string collectable)
    {
      return storeConfig.AllItemsList.Find(item =>
      {
        if (item is CollectableShopItem)
        {
          return (item as CollectableShopItem).collectable == collectable;
        }
        return false;
      }) as CollectableShopItem;
    }

  public WeaponShopItem GetWeaponShopItemByWeapon(string weapon)
  {
    return storeConfig.AllItemsList.Find(item =>
    {
      if (item is WeaponShopItem)
      {
        return (item as WeaponShopItem).weapon == weapon;
      }
      return false;
    }) as WeaponShopItem;
  }

    /// <summary>
    /// Returns every matching costume item in list order, or an empty list.
    /// </summary>
    public List<StoreConfigItem> GetCostumeShopItemByCostumeType(string costumeType)
    {
        return storeConfig.AllItemsList.Where(item =>
        {
            if (item is CostumeShopItem)
            {
                return (item as CostumeShopItem).costumeType == costumeType;
            }
            return false;
        }).ToList();
    }

    /// <summary>
    /// Matches HelmetShopItem entries on their costumeType field; returns an empty list when none
    /// match.
    /// </summary>
    public List<StoreConfigItem> GetHelmetShopItemByCostumeType(string costumeType)
    {
        return storeConfig.AllItemsList.Where(item =>
        {
            if (item is HelmetShopItem)
            {
                return (item as HelmetShopItem).costumeType == costumeType;
            }
            return false;
        }).ToList();
    }
    
    /// <summary>
    /// Concatenates matches in the order of costumeTypes, so a type repeated in the array adds its
    /// items again.
    /// </summary>
    public List<StoreConfigItem> GetCostumeShopItemByCostumeType(string[] costumeTypes)
    {
        List<StoreConfigItem> result = new List<StoreConfigItem>();
        for (int n = 0; n < costumeTypes.Length; n++)
        {
            List<StoreConfigItem> current = GetCostumeShopItemByCostumeType(costumeTypes[n]);
            result.AddRange(current);
        } 
        return result;
    }

    public CostumeShopItem GetCostumeShopItemByCostume(string costume)
    {
        return storeConfig.AllItemsList.Find(item =>
        {
            if (item is CostumeShopItem)
            {
                return (item as CostumeShopItem).costume == costume;
            }
            return false;
        }) as CostumeShopItem;
    }

    public ConsumableShopItem GetConsumableShopItemByConsumable(string consumable)
    {
        return storeConfig.AllItemsList.Find(item =>
        {
            if (item is ConsumableShopItem)
            {
                return (item as ConsumableShopItem).consumable == consumable;
            }
            return false;
        }) as ConsumableShopItem;
    }
    
    public StoreConfigGroup GetShopGroupOfWeaponsWithTheSameType(WeaponData.Type type)
    {
        return null;
    }

    /// <summary>
    /// Matches only an UnlockLevel equal to level, not items unlocked at lower levels.
    /// </summary>
    public List<StoreConfigItem> GetItemsUnlockedOnLevel(int level)
    {
       return  storeConfig.AllItemsList.FindAll(shopItem =>
            {
                if (shopItem is CommonShopItem)
                {
                    if ((shopItem as CommonShopItem).UnlockLevel == level)
                    {
                        return true;
                    }
                }
                return false;
            });
    }    

    public StoreConfigGroup FindGroupWithStoreItem(BaseShopItem item)
    {
        return FindGroupWithStoreItem(item.id);
    }

    /// <summary>
    /// Returns the first group, in AllGroups.Values order, whose GroupList holds an entry with this
    /// itemId, or null.
    /// </summary>
    public StoreConfigGroup FindGroupWithStoreItem(string itemId)
    {
        foreach (StoreConfigGroup group in storeConfig.AllGroups.Values.ToList())
        {
            if (group.GroupList.Find(obj =>
            {
                if (obj.itemId == itemId)
                {
                    return true;
                }
                return false;
            }) != null)
            {
                return group;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Returns the first costume whose data unlocks through stats upgrades at exactly this suit
    /// level, or null.
    /// </summary>
    public CostumeShopItem GetCostumeShopItemBySuitUnlockLevel(int level)
    {
        foreach (StoreConfigItem item in storeConfig.AllItemsList)
        {
            if (item is CostumeShopItem)
            {
                CostumeData costumeData = (item as CostumeShopItem).GetCostumeData();
                if (costumeData.IsUnlockedThroughStatsUpgrades())
                {
                    if (costumeData.statsSuitLevelToUnlock == level)
                    {
                        return item as CostumeShopItem;
                    }
                }
            }
        }
        return null;   
    }



    /// <summary>
    /// Keeps items that are readyToShow, on sale and on a timed sale; an item listed in several
    /// groups is added once per group.
    /// </summary>
    public List<CommonShopItem> GetItemsWithSale()
    {
        List<CommonShopItem> result = new List<CommonShopItem>();
        foreach (StoreConfigGroup item in storeConfig.AllGroups.Values.ToList())
        {
            foreach (StoreConfigGroupItem listItem in item.GroupList)
            {
                CommonShopItem commonShopItem = listItem.item as CommonShopItem;
                if (commonShopItem != null && commonShopItem.readyToShow)
                {
                    if (commonShopItem.IsOnSale())
                    {
                        if (commonShopItem.IsSaleWithTimer)
                        {
                            result.Add(commonShopItem);
                        }
                    }
                }
            }
        }
        return result;
    }

    void CheckData()
    {

    }

    /// <summary>
    /// Runs only when the story tier is above the "new_weapons_visible_from_tier" setting. It keeps
    /// weapons from the three weapon groups and "consumables" that are not gated by player level,
    /// not bought and first visible at exactly the current tier. For example, at tier 3 with the
    /// setting at 2, a weapon first visible at tier 3 with unlockAtPlayerLevel 10 is skipped for a
    /// level 8 player. Returns null rather than an empty list.
    /// </summary>
    public List<WeaponShopItem> GetAllNewWeaponsUnlocked()
    {
      int currentTier = Main.Instance.PlayerInfo.missions.storyTier;

      int visibleFromTier = Main.Instance.Settings.GetInt("new_weapons_visible_from_tier").Value;

      if (currentTier > visibleFromTier)
      {
        List<WeaponShopItem> result = new List<WeaponShopItem>();

        List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig.FindGroupItems("WeaponShortRange").Where(m => m.VisibleForCurrentTier(currentTier)).ToList();
        items.AddRange(Main.Instance.ShopData.storeConfig.FindGroupItems("WeaponMediumRange").Where(m => m.VisibleForCurrentTier(currentTier)).ToList());
        items.AddRange(Main.Instance.ShopData.storeConfig.FindGroupItems("WeaponLongRange").Where(m => m.VisibleForCurrentTier(currentTier)).ToList());
        items.AddRange(Main.Instance.ShopData.storeConfig.FindGroupItems("consumables").Where(m => m.VisibleForCurrentTier(currentTier)).ToList());

        if (items != null)
        {
          int currentPlayerLevel = Main.Instance.PlayerInfo.stats.level;
          for (int n = 0; n < items.Count; n++)
          {
            if (items[n].item is WeaponShopItem)
            {
              WeaponShopItem weapon = items[n].item as WeaponShopItem;

              WeaponData weaponData = null;
              // When no WeaponData exists for the weapon, the player level check is skipped and
              // the other checks still apply.
              Main.Instance.Data.weapons.TryGetValue(weapon.weapon, out weaponData);
              if (weaponData != null)
              {
                if (weaponData.unlockAtPlayerLevel > currentPlayerLevel)
                {
                  continue;
                }
              }
              if (weapon.IsBought())
              {
                continue;
              }
              if (items[n].visibleFromTier != currentTier)
              {
                continue;
              }
              result.Add(weapon);
            }
          }
        }

        if (result.Count > 0)
        {
          return result;
        }
      }
      return null;
    }

    /// <summary>
    /// From the "packs" group it keeps PackShopItem and BoxShopItem entries that are not
    /// level-locked, not bought, first visible at the current tier and flagged IsNew, logs them and
    /// returns them, or returns null when there are none.
    /// </summary>
    public List<StoreConfigItem> GetAllNewSpecialsUnlocked()
    {
        int currentTier = Main.Instance.PlayerInfo.missions.storyTier;

        
        List<StoreConfigItem> result = new List<StoreConfigItem>();

        List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig.FindGroupItems("packs").Where(m => m.VisibleForCurrentTier(currentTier)).ToList();

        if (items != null)
        {
          foreach (StoreConfigGroupItem item in items)
          {
            StoreConfigItem storeConfigItem = item.item;
            if (storeConfigItem is PackShopItem || storeConfigItem is BoxShopItem)
            {
              
              if (storeConfigItem.IsLockedByLevel())
              {
                continue;
              }
              if (storeConfigItem.IsBought())
              {
                continue;
              }
              if (item.visibleFromTier != currentTier)
              {
                continue;
              }
              if (!storeConfigItem.IsNew)
              {
                continue;
              }
              result.Add(item.item);
            }
          }
        }
        if (result.Count > 0)
        {
            Debug.Log("Unlocked Items : " + result.Count);
      foreach(StoreConfigItem str in result)
            Debug.Log("UNLOCKED : " + str.id);
          return result;
        }
      
      return null;
    }

    /// <summary>
    /// Finds the highest attackPower among the player's weapons at the current tier, then among
    /// unbought shop weapons of that tier with more power picks those with the highest soft price
    /// still below the player's soft currency, and returns one of them at random. For example, with
    /// 1000 soft and prices 400, 700, 700 and 1200: 1200 is too expensive, 400 is added, the first
    /// 700 clears it, the second 700 joins, and one of the two 700s is chosen.
    /// </summary>
    public WeaponShopItem GetNewAvailableWeaponToNotify()
    {
        int tier = Main.Instance.PlayerInfo.missions.storyTier;
        float maxPowerAvailable = 0;
        foreach (string w in Main.Instance.PlayerInfo.weapons.EnumerateWeapons())
        {
          WeaponData weaponData = null;
          Main.Instance.Data.weapons.TryGetValue(w, out weaponData);
          if (weaponData != null && weaponData.tier == tier)
          {
            maxPowerAvailable = Mathf.Max(maxPowerAvailable, weaponData.attackPower);
          }
        }

        int priceOfWeapon = 0;
        List<WeaponShopItem> weapons = new List<WeaponShopItem>();
        for (int n = 0; n < storeConfig.AllGroups.Values.Count; n++)
        {
          for (int m = 0; m < storeConfig.AllGroups.Values.ToList()[n].GroupList.Count; m++)
          {
            WeaponShopItem weapon = storeConfig.AllGroups.Values.ToList()[n].GroupList[m].item as WeaponShopItem;
            if (weapon == null || weapon.IsBought() || weapon.tier != tier)
            {
              continue;
            }

            if (weapon.attackPower <= maxPowerAvailable)
            {
              continue;
            }
            
            int wp = 0;
            // The soft price comes from the first currency, or else from the second; when neither
            // is "soft", wp stays 0 and the weapon is skipped.
            if (weapon.currency == "soft")
            {
              wp = weapon.priceOfItem;
            }
            else
            {
              if (weapon.currency2 == "soft")
              {
                wp = weapon.Price2;
              }
            }
            
            if (wp <= 0)
            {
              continue;
            }
            if (wp >= priceOfWeapon)
            {
              if (wp < Main.Instance.PlayerInfo.stats.softCurrency)
              {
                // A strictly higher price drops the earlier candidates; an equal price adds to
                // them.
                if (wp > priceOfWeapon)
                {
                  weapons.Clear();
                }
                priceOfWeapon = wp;
                weapons.Add(weapon);
              }
            }
          }
        }
        if (weapons.Count > 0)
        {
          return Util.RandomFrom(weapons);
        }
        return null;
    }

  /// <summary>
  /// Resets the break-through node count and recounts it over every weapon's tree. For each weapon
  /// it adds all tree nodes into one WeaponNodeData and adds those totals to the base WeaponData
  /// values, giving fully upgraded stats; it then raises the per-type maxima.
  /// </summary>
  private void RecalculateSummaryParameters()
  {
      Main.Instance.Data.weaponsBTNodesCount = 0; // count whole amount of break through weapons upgrade nodes

    foreach (StoreConfigItem item in storeConfig.AllItemsList)
    {
      WeaponShopItem weaponShopItem = item as WeaponShopItem;
      if (weaponShopItem == null)
      {
        continue;
      }
      
      WeaponData wData = weaponShopItem.GetWeaponData();
      string treeId = weaponShopItem.GetUpgradeTreeId();
      if (!Main.Instance.Data.upgradeTrees.ContainsKey(treeId))
      {
        Debug.LogError(string.Format("Missing data {0}", treeId));
      }
      UpgradeTreeData tree = Main.Instance.Data.upgradeTrees[treeId];
      UpgradeTreeData.WeaponNodeData sum = new UpgradeTreeData.WeaponNodeData();
      foreach (var node in tree.GetAllNodes())
      {
        sum.Sum(node);

          if (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough)
              Main.Instance.Data.weaponsBTNodesCount++;
      }
      weaponShopItem.damageMax = wData.damageToHumansBase + sum.damageToHumansAdd;
      WeaponData wDataSecondary = weaponShopItem.GetSecondaryWeaponData();
      if (wDataSecondary != null)
      {
          // The secondary weapon's maximum reuses the primary tree's damageToHumansAdd total.
          weaponShopItem.seconaryDamageMax = wDataSecondary.damageToHumansBase + sum.damageToHumansAdd;
      }
      weaponShopItem.accuracyMax = WeaponShopItem.GetAccuracy(wData.accuracyBase + sum.accuracyAdd);
      weaponShopItem.rateOfFireMax = WeaponShopItem.GetRateOfFire(wData.rateOfFireBase + sum.rateOfFireAdd);
      // Overheat time is derived from the upgraded heat per shot, rate of fire and heat reduction
      // speed together.
      weaponShopItem.overheatTimeMax = WeaponShopItem.GetOverheatTime(wData.heatPerShotBase + sum.heatPerShotAdd, wData.rateOfFireBase + sum.rateOfFireAdd, wData.heatReduceSpeedUsualBase + sum.heatReduceSpeedAdd);
      weaponShopItem.powerMax = wData.attackPowerBase + sum.powerAdd;
      weaponShopItem.ammoClipMax = wData.ammoClipBase + sum.ammoClipAdd;
        weaponShopItem.reloadTimeMax = wData.reloadingTimeBase + sum.reloadingTimeAdd;
      weaponShopItem.criticalDamageMax = wData.criticalDamageBase + sum.criticalDamageAdd;
      weaponShopItem.criticalDamageProbabilityMax = wData.criticalDamageProbabilityBase + sum.criticalDamageProbabilityAdd;

      weaponShopItem.heatReduceSpeedMax = wData.heatReduceSpeedUsualBase + sum.heatReduceSpeedAdd;

      WeaponData.Type type = wData.type;
      WeaponShopStats shopStats;
      // The first weapon of a type creates its stats entry with zeroed fields, so its values
      // become the starting maxima.
      if (!maxShopWeaponStatsByType.TryGetValue(type, out shopStats))
      {
        shopStats = new WeaponShopStats();
        maxShopWeaponStatsByType[type] = shopStats;
      }

      shopStats.secondaryDamage = Mathf.Max(shopStats.secondaryDamage, weaponShopItem.seconaryDamageMax);
      shopStats.damage = Mathf.Max(shopStats.damage, weaponShopItem.damageMax);
      shopStats.accuracy = Mathf.Max(shopStats.accuracy, weaponShopItem.accuracyMax);
      shopStats.rateOfFire = Mathf.Max(shopStats.rateOfFire, weaponShopItem.rateOfFireMax);
      shopStats.overheatTime = 3.0f;
      shopStats.power = Mathf.Max(shopStats.power, weaponShopItem.powerMax);
      shopStats.ammoClip = Mathf.Max(shopStats.ammoClip, weaponShopItem.ammoClipMax);
      shopStats.reloadTime = Mathf.Max(shopStats.reloadTime, weaponShopItem.reloadTimeMax);
      shopStats.criticalDamage = Mathf.Max(shopStats.criticalDamage, weaponShopItem.criticalDamageMax);
      shopStats.criticalDamageProbability = Mathf.Max(shopStats.criticalDamageProbability, weaponShopItem.criticalDamageProbabilityMax);

      shopStats.heatReduceSpeedMax = Mathf.Max(shopStats.heatReduceSpeedMax, weaponShopItem.heatReduceSpeedMax);
    }
  }

}
