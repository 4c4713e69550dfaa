using System;
using System.Collections.Generic;
using System.Linq;
using static StatsSave;

/// <summary>
/// One row of a shop pack; a pack is every row sharing the same pack id.
/// </summary>
public class ShopPackData : BaseData
{
	public string pack;
	public string item;
	public int amount = 1;
	public int isExclusive;

	/// <summary>
	/// Item ids in this set are added straight to player stats; any other id is looked up as a shop
	/// item.
	/// </summary>
	public static HashSet<string> numerics = new HashSet<string>{"xp","soft","hard","rp","max_energy"};

	public static List<ShopPackData> GetPackById(string pack)
	{
		// Runs a full scan of all pack rows on every call; never returns null, an unknown id gives
		// an empty list.
		var packresult = from item in Main.Instance.Data.ftbPacks.Values
						 where item.pack == pack
						 select item;
		return packresult.ToList();
	}
	
	public static void GivePackItem(ShopPackData item)
	{
		if(numerics.Contains(item.item))
		{
			Controller stats = Main.Instance.PlayerInfo.stats;
			if(item.item == "xp")
			{
				stats.xp += item.amount;
			}
			else if(item.item == "soft")
			{
				stats.EarnMoney("soft",item.amount,"Shop","BuyFTBPack");
			}
			else if(item.item == "hard")
			{
				stats.EarnMoney("hard",item.amount,"Shop","BuyFTBPack");
			}
			else if(item.item == "rp")
			{
				stats.EarnMoney("rp",item.amount,"Shop","BuyFTBPack");
			}
			else if(item.item == "max_energy")
			{
				// Raising max energy is followed by refilling, so the pack also leaves energy
				// full.
				stats.AddToMaxEnergy(item.amount);
				stats.FulfillEnergy();
			}

			return;
		}
		
		CommonShopItem storeItem = Main.Instance.ShopData.GetStoreItem(item.item) as CommonShopItem;
		if (storeItem == null)
			return;
		// Common items are given one at a time, amount times, with one analytics event per unit.
		for(int i = 0; i < item.amount; ++i)
		{//not numeric, common item
			storeItem.Give(false, 0);
			GameAnalytics.LogRewardReceived(storeItem.nameId,storeItem.GetCategory(),"Packs","Packs",0,0);
		}
	}

	/// <summary>
	/// Returns every common (non-numeric) shop item registered in the pack.
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	public static List<CommonShopItem> GetAllCommonItemsInPack(string id)
	{
		List<CommonShopItem> reCommonItems = new List<CommonShopItem>();
		var tmpData = GetPackById(id);
		if (tmpData != null)
		{
			for(int i = 0 ; i < tmpData.Count ;  i++)
			{
				ShopPackData aData = tmpData[i];
				if (!numerics.Contains(aData.item))
				{
					// Ids that aren't CommonShopItem are skipped here, as in GivePackItem.
					CommonShopItem storeItem = Main.Instance.ShopData.GetStoreItem(aData.item) as CommonShopItem;
					if (storeItem != null)
						reCommonItems.Add(storeItem);
				}
			}
		}

		return reCommonItems;
	}

	/// <summary>
	/// we need to know how mush have it ... 
	/// in this method we look into packID and give all registered commonitem 
	/// and their amount.
	/// </summary>
	/// <returns>The amounts.</returns>
	/// <param name="id">Identifier. is pack ID</param>
	public static Dictionary<CommonShopItem, int> GetAllCommonItemsWithAmount (string id)
	{
		Dictionary<CommonShopItem, int> allCommonitemwithamout = new  Dictionary<CommonShopItem, int>();
		var tmpData = GetPackById(id);
		if (tmpData != null)
		{
			for(int i = 0 ; i < tmpData.Count ;  i++)
			{
				ShopPackData aData = tmpData[i];
				if (!numerics.Contains(aData.item))
				{
					CommonShopItem storeItem = Main.Instance.ShopData.GetStoreItem(aData.item) as CommonShopItem;
					if (storeItem != null)
						allCommonitemwithamout.Add(storeItem , aData.amount);
				}
			}
		}
		
		return allCommonitemwithamout;
	}
	
	/// <summary>
	/// this item will show how miuch we give hard currency for FTB Pack
	/// FTB pack singularity have just hard amount.
	/// </summary>
	/// <returns>The hC amount in FT b pack.</returns>
	/// <param name="id">Identifier.</param>
	public static int GetHCAmountInFTBPack(string id)
	{
        List<ShopPackData> tmpData = GetPackById(id);
        // Only the first "hard" row counts; -1 means the pack has no hard currency.
        ShopPackData reData = tmpData.Find(packdata => packdata.item == "hard");
		if (reData != null)
		{
			return reData.amount;
		}
		else
		{
			return -1;
		}
	}
}
