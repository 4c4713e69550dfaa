/*
 * Shows a sale badge when an item in the given store groups is on sale. Init scans the matching
 * groups and skips bought weapons, bought or tier-locked packs, and items not on sale. Common
 * items must also be visible for the current story tier. It tracks the last qualifying item and
 * the highest common-item discount. A box shows a for-sale text and hides outside its show time;
 * anything else shows the discount. Update re-runs Init when the tracked item's remaining time
 * runs out, and OnEnable also re-runs it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SaleBadge : MonoBehaviour
{
	public UILabel saleLabel;
	public UISprite saleBadge;

    CommonShopItem _commonShopItem;
    IAPShopItem _iapShopItem;
    List<string> _availableGroupsNames;

	public void Init(List<string> groupsNames)
	{
        // The group names are stored so Refresh can repeat the scan. Null or empty input clears
        // the tracked items and returns without changing the object's active state, which leaves
        // Update idle.
        _availableGroupsNames = groupsNames;
        _commonShopItem = null;
        _iapShopItem = null;
        if (groupsNames == null || groupsNames.Count == 0)
        {
            return;
        }

        StoreConfigItem itemOnSale = null;
        int itemOnSaleCount = 0;
        int maxDiscount = 0;
		int storyTier = Main.Instance.PlayerInfo.missions.storyTier;
		// The groups are copied into a list before iteration.
		foreach (StoreConfigGroup group in Main.Instance.ShopData.storeConfig.AllGroups.Values.ToList())
        {
            if (!_availableGroupsNames.Contains(group.GroupId))
            {
                continue;
            }
            foreach (StoreConfigGroupItem item in group.GroupList)
            {
                WeaponShopItem weaponItem = item.item as WeaponShopItem;
                PackShopItem packItem = item.item as PackShopItem;
                CommonShopItem commonItem = item.item as CommonShopItem;
                IAPShopItem iapItem = item.item as IAPShopItem;

				if (weaponItem != null && weaponItem.IsBought())
				{
					continue;
				}
				if (packItem != null && (packItem.IsBought() || storyTier < packItem.unlockTier))
						{
					continue;
				}
				if ( !( (commonItem != null && commonItem.IsOnSale() && commonItem.IsSaleItemVisibleForTier(storyTier) )
				        || (iapItem != null && iapItem.IsOnSale())))
				{
					continue;
				}

                itemOnSaleCount++;
                // The last qualifying item wins and decides the label type, while maxDiscount
                // spans all common items; discounts of 20 and 50 show 50.
                itemOnSale = item.item;
                _commonShopItem = itemOnSale as CommonShopItem;
                _iapShopItem = itemOnSale as IAPShopItem;
                if (_commonShopItem != null && _commonShopItem.SaleDiscount > maxDiscount)
                {
                    maxDiscount = _commonShopItem.SaleDiscount;
                }
            }
        }
		// When nothing qualified, itemOnSale is null, so the discount text is set with 0 and the
		// object is then hidden below.
		if (itemOnSale is BoxShopItem)
		{
			saleLabel.text = HdLocalizationManager.Instance.Localize("loc_for_sale");
			BoxShopItem boxItem = itemOnSale as BoxShopItem;
			if (!boxItem.IsShowTime())
			{
				_commonShopItem = null;
				_iapShopItem = null;
				itemOnSale = null;
			}
		}
		else
		{
			saleLabel.text = HdLocalizationManager.Instance.LocalizeFormat("loc_sale_x_off", maxDiscount);
		}
        gameObject.SetActive(itemOnSale != null);
	}

    void OnEnable()
    {
        Refresh();
    }

    void Refresh()
    {
        Init(_availableGroupsNames);
    }

    void Update()
    {
        // Nothing is polled while the badge is inactive or no item is tracked.
        if (!gameObject.activeInHierarchy || (_commonShopItem == null && _iapShopItem == null))
        {
            return;
        }

        long tiks;
        if (_commonShopItem != null)
        {
            tiks = _commonShopItem.overrideTimeLeft.Ticks;
        }
        else
        {
            tiks = _iapShopItem.overrideTimeLeft.Ticks;
        }

        // Once the tracked item's remaining time reaches zero, a fresh scan may hide the badge or
        // track another item.
        if (tiks <= 0)
        {
            Refresh();
        }
    }
}
