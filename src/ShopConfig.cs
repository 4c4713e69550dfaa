using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A shop configuration as one XML document: the items and the groups that list them by id. Shop
/// overrides carry one as their payload and apply it to a clone of the base configuration.
/// </summary>
public class ShopConfig
{
	/// <summary>
	/// The item types an items list may hold, the same list the store config builds.
	/// </summary>
	public static List<Type> shopConfigItemTypes = new StoreConfig().ShopConfigItemTypes;

	public List<StoreConfigItem> items = new List<StoreConfigItem>();

	public List<ShopConfigGroup> groups = new List<ShopConfigGroup>();

	/// <summary>
	/// Items are cloned and groups copied unbound, so changing the clone leaves this config as it
	/// is; the copied groups are bound again once the references are resolved.
	/// </summary>
	public ShopConfig Clone()
	{
		ShopConfig shopConfig = new ShopConfig();
		shopConfig.items = items.ConvertAll((StoreConfigItem x) => x.Clone());
		shopConfig.groups = groups.ConvertAll((ShopConfigGroup x) => x.CloneUnbound());
		return shopConfig;
	}

	public StoreConfigItem FindItemById(string id)
	{
		return items.Find((StoreConfigItem x) => x.id == id);
	}

	public ShopConfigGroup FindGroup(string id)
	{
		return groups.Find((ShopConfigGroup x) => x.id == id);
	}

	public void SetDefaultGroupOrder()
	{
	}
}

/// <summary>
/// A shop group of a ShopConfig: its order among the groups and the ids of the items it lists.
/// </summary>
public class ShopConfigGroup
{
	public class ItemRef
	{
		[XmlAttribute]
		public string itemId;

		[XmlAttribute]
		public int order;

		[XmlIgnore]
		public StoreConfigItem item;

		[XmlIgnore]
		public ShopConfigGroup group;
	}

	[XmlAttribute]
	public string id;

	[XmlAttribute]
	public int order;

	[XmlArray("items")]
	[XmlArrayItem("item")]
	public List<ItemRef> rawItemRefs = new List<ItemRef>();

	/// <summary>
	/// Orders the listed items by their order value.
	/// </summary>
	public void Sort()
	{
		rawItemRefs.Sort((ItemRef a, ItemRef b) => a.order.CompareTo(b.order));
	}

	/// <summary>
	/// Adds to dest every item this group lists that dest does not list yet.
	/// </summary>
	public void Supplement(ShopConfigGroup dest)
	{
		foreach (ItemRef rawItemRef in rawItemRefs)
		{
			if (!dest.rawItemRefs.Exists((ItemRef x) => x.itemId == rawItemRef.itemId))
			{
				ItemRef itemRef = new ItemRef();
				itemRef.itemId = rawItemRef.itemId;
				itemRef.order = rawItemRef.order;
				dest.rawItemRefs.Add(itemRef);
			}
		}
	}

	/// <summary>
	/// A copy whose item references are not bound to items or to a group yet.
	/// </summary>
	public ShopConfigGroup CloneUnbound()
	{
		ShopConfigGroup shopConfigGroup = new ShopConfigGroup();
		shopConfigGroup.id = id;
		shopConfigGroup.order = order;
		Supplement(shopConfigGroup);
		return shopConfigGroup;
	}
}
