using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One entry of a mystery box; a box is every entry sharing the same box id. The weight sets how
/// often the entry is drawn against the other entries of its box.
/// </summary>
public class BoxData : BaseData
{
	public string box;
	public string item;
	public int amount = 1;
	public float weight = 1f;
	public bool valuable;
	public string cardType;
	public int visibleFromTier;
	public int visibleTillTier = 1000;

	/// <summary>
	/// Item ids in this set are added straight to player stats; any other id is looked up as a shop
	/// item.
	/// </summary>
	public static HashSet<string> numerics = new HashSet<string> { "xp", "sc", "hc", "rp" };

	public bool IsItemWeapon
	{
		get
		{
			return Main.Instance.Data.weapons.ContainsKey(this.GetItem());
		}
	}

	public static IEnumerable<BoxData> AllInBox(string box)
	{
		return from b in Main.Instance.Data.boxes.Values
			where b.box == box
			select b;
	}

	public static BoxData GetById(string box, string id)
	{
		return BoxData.AllInBox(box).FirstOrDefault((BoxData b) => b.id == id);
	}

	/// <summary>
	/// Draws by weight among the entries shown for the current tier, the same entries the reel
	/// shows. The roll comes from the engine's Random, so the same seed draws the same entry.
	/// </summary>
	public static BoxData GetFromBox(string box)
	{
		List<BoxData> list = BoxData.AllInBox(box).Where((BoxData b) => b.VisibleForCurrentTier()).ToList();
		float roll = UnityEngine.Random.Range(0f, list.Sum((BoxData b) => b.weight));
		foreach (BoxData b in list)
		{
			if (roll < b.weight)
			{
				return b;
			}
			roll -= b.weight;
		}
		// A roll of exactly the total weight lands on the last entry that can be drawn.
		return list.LastOrDefault((BoxData b) => b.weight > 0f) ?? list.FirstOrDefault();
	}

	public static void PostCheckAll(IEnumerable<BoxData> data)
	{
	}

	public bool IsValuable()
	{
		return this.valuable;
	}

	public string GetItem()
	{
		return this.item;
	}

	public string GetItemName()
	{
		HdLocalizationManager loc = Singleton<HdLocalizationManager>.Instance;
		switch (this.item)
		{
		case "xp":
			return this.amount + " " + loc.Localize("loc_xp");
		case "sc":
			return this.amount + " " + loc.Localize("loc_cash");
		case "hc":
			return this.amount + " " + loc.Localize("loc_gold");
		case "rp":
			return this.amount + " " + loc.Localize("loc_plasma_cel");
		}
		BaseShopItem storeItem = Main.Instance.ShopData.GetStoreItem(this.GetItem());
		return (storeItem == null) ? this.item : storeItem.name;
	}

	/// <summary>
	/// Both tier bounds are inclusive.
	/// </summary>
	public bool VisibleForCurrentTier()
	{
		int storyTier = Main.Instance.PlayerInfo.missions.storyTier;
		return storyTier >= this.visibleFromTier && storyTier <= this.visibleTillTier;
	}
}
