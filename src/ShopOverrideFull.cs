/*
 * Reads a set of timed, locale-specific shop overrides from XML and merges the ones active now
 * into a copy of a base shop config. Load registers every shop item type as an allowed array item
 * and maps each override's payload element name, so the serializer can read polymorphic items.
 * Override clones the base and applies each active payload in turn. It then resets the group
 * order, sorts the groups and their items, and links each group's item references to the merged
 * items. The base config itself is never modified.
 */
using System;
using System.IO;
using System.Xml.Serialization;

[XmlRoot("ShopOverride")]
public class ShopOverrideFull : LocaledTimedOverride<ShopConfig>
{
	public ShopOverrideFull() {}

	public static ShopOverrideFull Load(Stream stream)
	{
		XmlAttributeOverrides overrides = new XmlAttributeOverrides();
		XmlAttributes attrs = new XmlAttributes();
		foreach(var configType in ShopConfig.shopConfigItemTypes)
		{
			attrs.XmlArrayItems.Add(new XmlArrayItemAttribute(configType));
		}
		overrides.Add(typeof(ShopConfig), "items", attrs);
		attrs = new XmlAttributes();
		attrs.XmlElements.Add(new XmlElementAttribute("ShopConfig"));
		overrides.Add(typeof(LocaledTimedOverride<ShopConfig>.Override<ShopConfig>), "payload", attrs);

		var serializer = new XmlSerializer(typeof(ShopOverrideFull), overrides);
		var ret = (ShopOverrideFull)serializer.Deserialize(stream);
		return ret;
	}

	public ShopConfig Override(ShopOverrideFull overs, ShopConfig baseShopConfig)
	{
		var newConfig = baseShopConfig.Clone();
		DateTime now = ServerTime.GetCurrentUTCTime().ToLocalTime();
		foreach (var over in overs.GetOverrides(now, Main.Instance.RobocopSettings.MainLocale))
		{
			if (over.payload != null)
			{
				// The override end is its window start plus span, e.g. start 10:00 with span 2h
				// gives 12:00; only items that already existed record it.
				ApplyOverride(newConfig, over.payload, over.timeRange.start + over.timeRange.span);
			}
		}
		newConfig.SetDefaultGroupOrder();
		SortGroups(newConfig);
		ReferenceGroupItems(newConfig);
		return newConfig;
	}

	private void ApplyOverride(ShopConfig destConfig, ShopConfig sourceConfig, DateTime overrideEnd)
	{
		if (sourceConfig != null)
		{
			foreach (var sourceItem in sourceConfig.items)
			{
				var destItem = destConfig.FindItemById(sourceItem.id);
				if (destItem != null)
				{
					sourceItem.Override(destItem);
					destItem.overrideEnd = overrideEnd;
				}
				else
				{
					// Items missing from the destination are added as clones, so later edits to
					// the merged config leave the payload unchanged.
					destConfig.items.Add(sourceItem.Clone());
				}
			}
			foreach (var sourceGroup in sourceConfig.groups)
			{
				var destGroup = destConfig.FindGroup(sourceGroup.id);
				if (destGroup != null)
				{
					sourceGroup.Supplement(destGroup);
				}
				else
				{
					destConfig.groups.Add(sourceGroup.CloneUnbound());
				}
			}
		}
	}

	private static void SortGroups(ShopConfig config)
	{
		config.groups.Sort((a, b) =>
		{
			if (a.order < b.order)
				return -1;
			else if (a.order > b.order)
				return +1;
			else
				return 0;
		});

		foreach (var group in config.groups)
		{
			group.Sort(); // items inside the group
		}
	}

	private static void ReferenceGroupItems(ShopConfig config)
	{
		foreach (var group in config.groups)
		{
			if (group.rawItemRefs != null)
			{
				foreach (var refer in group.rawItemRefs)
				{
					// List.Find returns the type's default when no item has that id.
					var itemWithId = config.items.Find(x => x.id.Equals(refer.itemId));
					refer.item = itemWithId;
					refer.group = group;
				}
			}
		}
	}
}
