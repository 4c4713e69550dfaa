/// <summary>
/// Describes one daily bonus reward, identified by rewardId, and grants it to the player's saved
/// stats or shop inventory. GiveRewards picks one path by checking, in order, whether the id is a
/// currency code, a mystery box, or another store item. Each of those checks looks the id up again
/// through Main.Instance.ShopData. CanBeRewarded and the IsReward predicates let callers decide
/// beforehand whether a reward can be offered and how to present it.
/// </summary>
public class DailyBonusData : BaseData
{
    public string rewardId;
    public int rewardCount;
    public int priority;
    public int dropPercent;
    public int dayCount = -1;

    public void GiveRewards()
    {
        // An empty or null id means there is no reward, so nothing is granted.
        if (string.IsNullOrEmpty(this.rewardId))
        {
            return;
        }
        StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
        if (this.IsRewardCurrency())
        {
            // Each currency has two spellings: "hc" or "hard" credits hard money, and "sc" or
            // "soft" credits soft money. "rp" credits rp. IsRewardCurrency accepts exactly these
            // five codes.
            if (this.rewardId == "hc" || this.rewardId == "hard")
            {
                stats.EarnMoney("hard", this.rewardCount, "DailyBonus", "DailyBonus");
            }
            else
            {
                if (this.rewardId == "sc" || this.rewardId == "soft")
                {
                    stats.EarnMoney("soft", this.rewardCount, "DailyBonus", "DailyBonus");
                }
                else
                {
                    if (this.rewardId == "rp")
                    {
                        stats.EarnMoney("rp", this.rewardCount, "DailyBonus", "DailyBonus");
                    }
                }
            }
        }
        else
        {
            if (this.IsRewardMysteryBox())
            {
                // Mystery box rewards add free spins rather than items: with 2 stored spins and
                // rewardCount 3, the stored count becomes 5.
                int num = stats.GetMysteryBoxFreeSpinCount(this.rewardId);
                stats.SetMysteryBoxFreeSpinCount(this.rewardId, num += this.rewardCount);
            }
            else
            {
                if (this.IsRewardStoreItem())
                {
                    CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(this.rewardId) as CommonShopItem;
                    // Weapons, costumes and helmets can be granted piecewise: a positive
                    // rewardCount gives that many parts, while zero or less gives the whole item.
                    if (this.IsRewardWeapon() || this.IsRewardArmor() || this.IsRewardHelmet())
                    {
                        if (this.rewardCount > 0)
                        {
                            commonShopItem.GiveItemPart(this.rewardCount);
                        }
                        else
                        {
                            commonShopItem.Give(false, 0);
                        }
                    }
                    else
                    {
                        // Other store items, boxes excluded, receive rewardCount as Give's second
                        // argument. An id that matches no currency and no shop item falls through
                        // every branch and grants nothing.
                        commonShopItem.Give(false, this.rewardCount);
                    }
                }
            }
        }
    }

    public bool CanBeRewarded()
    {
        // A reward stops being offerable once its linked item is owned. Ids with no
        // CommonShopItem, such as an empty id, stay rewardable.
        return !this.IsUserOwningItem();
    }

    public bool IsUserOwningItem()
    {
        if (string.IsNullOrEmpty(this.rewardId))
        {
            return false;
        }
        CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem( this.rewardId ) as CommonShopItem;
        // Ownership counts either a full purchase or a complete set of collected parts.
        return commonShopItem != null && ( commonShopItem.IsBought() || commonShopItem.IsAllPartsCollected() );
    }

    public bool IsRewardCurrency()
    {
        return this.rewardId == "soft" || this.rewardId == "hard" || this.rewardId == "rp" || 
            this.rewardId == "sc" || this.rewardId == "hc";
    }

    public bool IsRewardConsumable()
    {
        CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem( this.rewardId ) as CommonShopItem;
        // Box items are excluded even when they are also consumables.
        return commonShopItem != null && commonShopItem is ConsumableShopItem && !( commonShopItem is BoxShopItem );
    }

    public bool IsRewardStoreItem()
    {
        CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem( this.rewardId ) as CommonShopItem;
        return commonShopItem != null && !( commonShopItem is BoxShopItem );
    }

    public bool IsRewardArmor()
    {
        CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem( this.rewardId ) as CommonShopItem;
        return commonShopItem != null && commonShopItem is CostumeShopItem;
    }

    public bool IsRewardHelmet()
    {
        CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem( this.rewardId ) as CommonShopItem;
        return commonShopItem != null && commonShopItem is HelmetShopItem;
    }

    public bool IsRewardMysteryBox()
    {
        CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem( this.rewardId ) as CommonShopItem;
        return commonShopItem != null && commonShopItem is BoxShopItem;
    }

    public bool IsRewardWeapon()
    {
        CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem( this.rewardId ) as CommonShopItem;
        return commonShopItem != null && commonShopItem is WeaponShopItem;
    }

    public bool IsRewardHaveParts()
    {
        CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem( this.rewardId ) as CommonShopItem;
		if ( commonShopItem != null )
		{
			// Mirrors the branch in GiveRewards that grants parts: true only for a weapon, costume
			// or helmet with a positive rewardCount.
			if ( commonShopItem is WeaponShopItem || commonShopItem is HelmetShopItem || commonShopItem is CostumeShopItem )
			{
				if ( this.rewardCount > 0 ) 
				{
					return true;
				}
			}
		}

		return false;
    }
}
