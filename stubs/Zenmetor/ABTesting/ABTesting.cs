// Stand-in for the maker's A/B testing SDK (Zenmetor.ABTesting): reads the decision table that boot
// loads and resolves its values for this player from the parameters the game sets.
//
// Decision table format (DecisionTable.xml):
//   <DecisionTable>
//     <Entry key="AssetBundlesUrls" value="A">
//       <When parameter="__StoryMissionsCompleted" min="5" max="10" value="B" />
//     </Entry>
//   </DecisionTable>
// Each Entry resolves to the value of its first When whose parameter is set and lies in
// [min, max) (either bound may be left out), else to its own value. "AssetBundlesUrls" resolves to
// "A" when the table has no entry for it.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Zenmetor.ABTesting
{
	public static class ABTesting
	{
		private const string AssetBundlesUrlsKey = "AssetBundlesUrls";
		private const string DefaultGroup = "A";

		private static readonly Parameters sParameters = new Parameters();
		private static IABTestingResolver sResolver;

		public static Parameters parameters
		{
			get { return sParameters; }
		}

		public static void Init(IABTestingResolver resolver)
		{
			sResolver = resolver;
		}

		public static ABTestingResolution Resolve()
		{
			ABTestingResolution resolution = (sResolver != null) ? sResolver.Resolve() : new ABTestingResolution();
			if (!resolution.ContainsKey(AssetBundlesUrlsKey))
			{
				resolution.Add(AssetBundlesUrlsKey, DefaultGroup);
			}
			return resolution;
		}

		/// <summary>
		/// The player's values the table's conditions are checked against.
		/// </summary>
		public class Parameters
		{
			private readonly Dictionary<string, double> _values = new Dictionary<string, double>();

			public void Set(string name, double value)
			{
				_values[name] = value;
			}

			public bool TryGet(string name, out double value)
			{
				return _values.TryGetValue(name, out value);
			}
		}
	}

	/// <summary>
	/// The resolved values by key.
	/// </summary>
	public class ABTestingResolution : Dictionary<string, string>
	{
	}

	public class DecisionTable : IABTestingResolver
	{
		private class Condition
		{
			public string parameter;
			public double? min;
			public double? max;
			public string value;
		}

		private class Entry
		{
			public string key;
			public string value;
			public List<Condition> conditions = new List<Condition>();
		}

		private readonly List<Entry> _entries = new List<Entry>();

		public static DecisionTable Load(byte[] data)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(new MemoryStream(data));
			DecisionTable table = new DecisionTable();
			foreach (XmlElement entryNode in doc.DocumentElement.SelectNodes("Entry"))
			{
				Entry entry = new Entry();
				entry.key = entryNode.GetAttribute("key");
				entry.value = entryNode.GetAttribute("value");
				foreach (XmlElement whenNode in entryNode.SelectNodes("When"))
				{
					Condition condition = new Condition();
					condition.parameter = whenNode.GetAttribute("parameter");
					condition.min = ReadBound(whenNode, "min");
					condition.max = ReadBound(whenNode, "max");
					condition.value = whenNode.GetAttribute("value");
					entry.conditions.Add(condition);
				}
				table._entries.Add(entry);
			}
			return table;
		}

		public ABTestingResolution Resolve()
		{
			ABTestingResolution resolution = new ABTestingResolution();
			foreach (Entry entry in _entries)
			{
				string value = entry.value;
				foreach (Condition condition in entry.conditions)
				{
					double parameter;
					if (ABTesting.parameters.TryGet(condition.parameter, out parameter)
						&& (!condition.min.HasValue || parameter >= condition.min.Value)
						&& (!condition.max.HasValue || parameter < condition.max.Value))
					{
						value = condition.value;
						break;
					}
				}
				resolution[entry.key] = value;
			}
			return resolution;
		}

		private static double? ReadBound(XmlElement node, string name)
		{
			if (!node.HasAttribute(name))
			{
				return null;
			}
			return double.Parse(node.GetAttribute(name), CultureInfo.InvariantCulture);
		}
	}
}
