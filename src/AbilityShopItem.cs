/*
 * Shop entry for an ability. It counts as bought once the player's ability list holds its id, and
 * it can be bought only before then. Giving it adds the id to that list.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlType("abilityItem")]
public class AbilityShopItem : CommonShopItem
{

	public AbilityShopItem()
	{
	}

	public override string GetShopPrefabPath()
	{
		return "AbilityShopItemPlate";
	}

	public override StoreConfigItem Clone ()
	{
		var newItem = new AbilityShopItem ();
		Override (newItem);
		return newItem;
	}

	public override void Override (StoreConfigItem other)
	{
		base.Override (other);
	}

	public override bool CanBeBought()
	{
		return !IsBought();
	}

	public override bool IsBought()
	{
		return Main.Instance.PlayerInfo.abilities.HasAbility(id);
	}
	
	public override void Give(bool equip, int overrideCount = 0)
	{
		Main.Instance.PlayerInfo.abilities.AddAbility(id);
	}
}
