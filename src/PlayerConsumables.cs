/*
 * Builds the player's usable consumables and their store entries from the saved consumable ids,
 * then answers lookups on that list. The constructor walks the saved ids once. An id creates and
 * initialises a live Consumable only when its data id is medkit. It adds a store entry whenever
 * the store config holds a ConsumableShopItem under that id. Both lists are filled only here and
 * are handed out directly by the two properties.
 */
using System;
using System.Collections.Generic;

public class PlayerConsumables
{
    private Player _player;

    private List<Consumable> _consumables = new List<Consumable>();

    private List<ConsumableShopItem> _consumableShopItems = new List<ConsumableShopItem>();

    public PlayerConsumables(Player player)
    {
        _player = player;

        XmlDictionary<string, int> playerConsumables = Main.Instance.PlayerInfo.consumables.GetConsumables();
        // Only the keys of the saved entries are read below, so the stored counts do not affect
        // what gets created.
        Dictionary<string, int> mutableConsumablesDict = new Dictionary<string, int>();
        foreach (var item in playerConsumables)
        {
            mutableConsumablesDict.Add(item.Key, item.Value);
        }

        foreach (var item in mutableConsumablesDict)
        {
            string id = item.Key;
            ConsumableData consumableData;
            Main.Instance.Data.consumables.TryGetValue(id, out consumableData);
            if (consumableData != null && consumableData.id == "medkit")
            {
                Consumable consumable = consumableData.Create();
                consumable.Init(_player);
                _consumables.Add(consumable);
            }

            StoreConfigItem item2 = Main.Instance.ShopData.storeConfig.FindItemById(id);
            if ((item2 != null) && (item2 is ConsumableShopItem))
            {
                _consumableShopItems.Add(item2 as ConsumableShopItem);
            }
        }
    }

    public Consumable GetConsumable(string consumableId)
    {
        // List.Find returns null when no consumable has the id; with duplicates, the first one
        // added wins.
        return this._consumables.Find(c => c.id == consumableId);
    }

    public Consumable GetConsumable(Predicate<Consumable> match)
    {
        return this._consumables.Find(match);
    }

    public T GetConsumable<T>() where T : Consumable
    {
        // Compares runtime types exactly, so an instance of a subclass of T is not returned.
        Consumable c = this.GetConsumable(c1 => (c1.GetType() == typeof(T)));
        if (c == null)
        {
            return null;
        }
        return c as T;
    }

    public List<Consumable> consumables
    {
        get { return this._consumables; }
    }

    public List<ConsumableShopItem> consumableShopItems
    {
        get { return this._consumableShopItems; }
    }

    public void Consume(string itemName)
    {
    }
}
