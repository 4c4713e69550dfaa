/*
 * Stores per-entity upgrade progress as a two-level map, from entity id to node id to Upgrade, and
 * answers queries over it. InitUpgrade and RunUpgrade write an entry whose finish moment is kept
 * as UTC DateTime ticks. Update, throttled unless forced, marks timed entries whose moment has
 * passed as completed, sets flush and raises the completion event. completePlayed and userInformed
 * are separate acknowledgement flags that the scan methods look for. Summary queries walk the
 * loaded upgrade tree and sum only the nodes this save marks completed, and CheckPersistance drops
 * entries whose tree or node is no longer in the loaded data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class UpgradesSave : BaseSave<UpgradesSave, UpgradesSave.Controller>
{
	/// <summary>
	/// One upgrade of one node. When hasBeenStartedContinuous is false the upgrade is untimed: it
	/// never reports time left and completes only through Complete.
	/// </summary>
	public class Upgrade
	{
		public string id;

		public string treeId;

		public string nodeId;

		public int groupId;

		/// <summary>
		/// Records deserialized without this element keep the true default and are treated as
		/// timed.
		/// </summary>
		public bool hasBeenStartedContinuous = true;

		public bool completed;

		/// <summary>
		/// Not serialized, so after a reload it is back to true and a completion not yet played
		/// before saving is not returned by GetJustCompletedUpgrade again.
		/// </summary>
		[XmlIgnore]
		public bool completePlayed = true;

		/// <summary>
		/// Ticks of the UTC finish moment; 0 for untimed upgrades and after Complete on a timed
		/// one.
		/// </summary>
		public long finishTime;

		public int numAttempts;

		public bool hasAwardedHP;

		public bool userInformed;

		public Upgrade()
		{
		}

		public Upgrade(string id, string treeId, int groupId, string nodeId, long finishTime, bool runContinuous)
		{
			this.id = id;
			this.treeId = treeId;
			this.nodeId = nodeId;
			this.finishTime = finishTime;
			this.groupId = groupId;
			this.hasBeenStartedContinuous = runContinuous;
		}

		public TimeSpan GetUpgradeTimeLeft()
		{
			if (completed || !hasBeenStartedContinuous)
			{
				return TimeSpan.Zero;
			}
			// Goes negative once the moment has passed, e.g. a finishTime 30 seconds in the past
			// gives minus 30 seconds, so callers compare Ticks with zero.
			return new DateTime(finishTime) - Util.UnReliableUtcNow;
		}

		public bool IsUpgrading()
		{
			return hasBeenStartedContinuous && !completed && GetUpgradeTimeLeft().Ticks > 0L;
		}

		public void Attempt()
		{
			numAttempts++;
		}

		public void Complete()
		{
			// A timed upgrade is not completed here; zeroing finishTime lets the next UpdateState
			// complete it, so Controller.Update still raises the completion event. An untimed one
			// completes at once with no event.
			if (hasBeenStartedContinuous)
			{
				finishTime = 0L;
			}
			else
			{
				CompleteEndUpgrade();
			}
		}

		public bool UpdateState()
		{
			if (hasBeenStartedContinuous && !completed && (GetUpgradeTimeLeft().Ticks <= 0L || finishTime == 0L))
			{
				return CompleteEndUpgrade();
			}
			return false;
		}

		public bool CompleteEndUpgrade()
		{
			completed = true;
			// Flags the completion as not yet played, which is what GetJustCompletedUpgrade looks
			// for.
			completePlayed = false;
			return completed;
		}

		public UpgradeTreeData.NodeData GetNodeData()
		{
			return Main.Instance.Data.upgradeTrees[treeId].GetNode(nodeId);
		}
	}

	public class Controller : BaseController
	{
		public bool IsUpgraded(string entityId, UpgradeTreeData.NodeData node)
		{
			Upgrade upgrade = GetUpgrade(entityId, node);
			if (upgrade != null && upgrade.completed)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The result is the largest remaining time, not a sum: with 5 and 12 minutes left it
		/// returns 12, and 0 when nothing is running.
		/// </summary>
		public float GetTotalUpgradeTimeLeftInMinutes()
		{
			float result = 0f;
			foreach (XmlDictionary<string, Upgrade> value in _save.upgrades.Values)
			{
				foreach (Upgrade value2 in value.Values)
				{
					if (value2.IsUpgrading())
					{
						TimeSpan upgradeTimeLeft = value2.GetUpgradeTimeLeft();
						float num = (float)upgradeTimeLeft.TotalMinutes;
						if (result < num)
						{
							result = num;
						}
					}
				}
			}
			return result;
		}

		public int GetMaxGroupNumberOfUpgradeTree(string treeId)
		{
			if (!_save.upgrades.ContainsKey(treeId))
			{
				return 0;
			}
			// The argument is looked up as an outer key; if that key holds an empty map, Max
			// throws InvalidOperationException.
			return Enumerable.Max(from m in _save.upgrades[treeId].Values
				select m.groupId);
		}

		public int GetMaxItemNumberOfUpgradeTree(string treeId)
		{
			if (!_save.upgrades.ContainsKey(treeId))
			{
				return 0;
			}
			// Each id is parsed before the Max, so ids compare as numbers.
			// int.Parse throws on an id that is not numeric.
			return Enumerable.Max(from m in _save.upgrades[treeId].Values
				select int.Parse(m.id));
		}

		public int GetMaxItemNodeNumberOfUpgradeTree(string treeId)
		{
			if (!_save.upgrades.ContainsKey(treeId))
			{
				return 0;
			}
			// A node id that is not numeric makes int.Parse throw FormatException.
			return Enumerable.Max(from m in _save.upgrades[treeId].Values
				select int.Parse(m.nodeId));
		}

		/// <summary>
		/// Returns the first match in enumeration order and writes its outer key to entityId, which
		/// is left unchanged when null is returned. No flag is cleared, so repeated calls return
		/// the same upgrade until the caller sets completePlayed.
		/// </summary>
		public Upgrade GetJustCompletedUpgrade(ref string entityId)
		{
			foreach (KeyValuePair<string, XmlDictionary<string, Upgrade>> upgrade in _save.upgrades)
			{
				foreach (Upgrade value in upgrade.Value.Values)
				{
					if (value.completed && !value.completePlayed)
					{
						entityId = upgrade.Key;
						return value;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Changes no flag; MarkAllCompletedUpgradesInfromedToUser is what clears these.
		/// </summary>
		public Upgrade GetUpgradeCompletedButNotInformedToUser()
		{
			foreach (KeyValuePair<string, XmlDictionary<string, Upgrade>> upgrade in _save.upgrades)
			{
				foreach (Upgrade value in upgrade.Value.Values)
				{
					if (value.completed && !value.userInformed)
					{
						return value;
					}
				}
			}
			return null;
		}

		public void MarkAllCompletedUpgradesInfromedToUser()
		{
			foreach (KeyValuePair<string, XmlDictionary<string, Upgrade>> upgrade in _save.upgrades)
			{
				foreach (Upgrade value in upgrade.Value.Values)
				{
					if (value.completed && !value.userInformed)
					{
						value.userInformed = true;
					}
				}
			}
			// Saved through PlayerInfo instead of by setting flush.
			Main.Instance.PlayerInfo.Save();
		}

		public void MarkAllUpgradesCompleted()
		{
			foreach (KeyValuePair<string, XmlDictionary<string, Upgrade>> upgrade in _save.upgrades)
			{
				foreach (Upgrade value in upgrade.Value.Values)
				{
					// Because completed is set here, Update later skips these entries and raises
					// no event for them, while completePlayed false makes each one show up in
					// GetJustCompletedUpgrade.
					value.completed = true;
					value.completePlayed = false;
				}
			}
		}

		public int GetTotalUpgradesInProcessCount()
		{
			int num = 0;
			foreach (XmlDictionary<string, Upgrade> value2 in _save.upgrades.Values)
			{
				foreach (Upgrade value in value2.Values)
				{
					if (value.IsUpgrading())
					{
						num++;
					}
				}
			}
			return num;
		}

		public int GetUpgradesInProcessCount(string entityId)
		{
			XmlDictionary<string, Upgrade> value = null;
			// A key mapped to null counts the same as a missing entity.
			if (_save.upgrades.TryGetValue(entityId, out value) && value != null)
			{
				return value.Count((KeyValuePair<string, Upgrade> u) => u.Value.IsUpgrading());
			}
			return 0;
		}

		public Upgrade GetUpgrade(string entityId, UpgradeTreeData.NodeData node)
		{
			XmlDictionary<string, Upgrade> value = null;
			if (_save.upgrades.TryGetValue(entityId, out value) && value != null)
			{
				Upgrade value2 = null;
				// Besides the key match, the stored nodeId and treeId must equal the node's, so an
				// entry from another tree under the same node id gives null.
				if (value.TryGetValue(node.nodeId, out value2) && value2 != null && value2.nodeId == node.nodeId && value2.treeId == node.treeId)
				{
					return value2;
				}
			}
			return null;
		}

		public List<Upgrade> GetCurrentUpgrades()
		{
			List<Upgrade> list = new List<Upgrade>();
			foreach (KeyValuePair<string, XmlDictionary<string, Upgrade>> upgrade in _save.upgrades)
			{
				foreach (Upgrade value in upgrade.Value.Values)
				{
					if (value.IsUpgrading())
					{
						list.Add(value);
					}
				}
			}
			return list;
		}

		public List<string> GetCurrentUpgradeKeys()
		{
			List<string> list = new List<string>();
			foreach (KeyValuePair<string, XmlDictionary<string, Upgrade>> upgrade in _save.upgrades)
			{
				foreach (Upgrade value in upgrade.Value.Values)
				{
					if (value.IsUpgrading())
					{
						// Entity id and node id are joined with no separator.
						string item = upgrade.Key + value.nodeId;
						list.Add(item);
					}
				}
			}
			return list;
		}

		public Upgrade InitUpgrade(string entityId, UpgradeTreeData.NodeData node, bool doRun)
		{
			XmlDictionary<string, Upgrade> value = null;
			// The entity's inner map is created on first use.
			if (!_save.upgrades.TryGetValue(entityId, out value) || value == null)
			{
				value = new XmlDictionary<string, Upgrade>();
				_save.upgrades.Add(entityId, value);
			}
			// The finish moment is now plus upgradeTime seconds; upgradeTime 90 gives a moment 1
			// min 30 s ahead. With doRun false, 0 is stored and the upgrade is untimed.
			long num = (doRun ? (Util.UnReliableUtcNow + new TimeSpan(0, 0, node.upgradeTime)).Ticks : 0);
			Upgrade upgrade = new Upgrade(node.id, node.treeId, node.group, node.nodeId, num, doRun);
			// Replaces any earlier entry for this node, so completed, numAttempts and the flags
			// start over.
			value[node.nodeId] = upgrade;
			flush = true;
			return upgrade;
		}

		public Upgrade RunUpgrade(string entityId, UpgradeTreeData.NodeData node)
		{
			Upgrade result = InitUpgrade(entityId, node, true);
			// The forced update right away lets an upgrade with upgradeTime 0 complete and raise
			// its event during this call.
			Update(true);
			flush = true;
			return result;
		}

		public void Update(bool force)
		{
			// Unforced calls pass only when Util.DoRarely, keyed by this controller and the
			// string, allows it.
			if (!force && !Util.DoRarely(this, "updating_upgrades", 1f))
			{
				return;
			}
			foreach (KeyValuePair<string, XmlDictionary<string, Upgrade>> upgrade in _save.upgrades)
			{
				foreach (KeyValuePair<string, Upgrade> item in upgrade.Value)
				{
					Upgrade value = item.Value;
					// Skipping completed entries means each completion raises the event only once.
					if (!value.completed && value.UpdateState())
					{
						flush = true;
						Main.Instance.Events.onUpgradeCompleted(upgrade.Key, value);
						App.Instance.PlayArnoldUIVoice("UpgradeComplete", App.VOPlayMethod.Normal);
					}
				}
			}
		}

		/// <summary>
		/// Like UpgradeTreeData.GetMaxUpgrade, but only the entity's completed nodes are summed;
		/// summedNodesMax still counts the whole tree, so summedNodes over summedNodesMax is the
		/// progress. An unknown tree gives an empty summary.
		/// </summary>
		public T GetSummaryUpgrade<T>(string treeId, string entityId) where T : UpgradeTreeData.NodeData, new()
		{
			T summary = new T();
			UpgradeTreeData tree = null;
			if (treeId == null || !Main.Instance.Data.upgradeTrees.TryGetValue(treeId, out tree))
			{
				return summary;
			}
			foreach (UpgradeTreeData.NodeData node in tree.GetAllNodes())
			{
				// BreakThrough nodes are neither counted toward summedNodesMax nor summed.
				if (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough)
				{
					continue;
				}
				if (node.ShouldCountThisNode())
				{
					summary.summedNodesMax++;
				}
				if (IsUpgraded(entityId, node))
				{
					summary.Sum(node);
				}
			}
			return summary;
		}

		public UpgradeTreeData.WeaponNodeData GetSummaryWeaponUpgrade(string weaponId)
		{
			return GetSummaryUpgrade<UpgradeTreeData.WeaponNodeData>(Main.Instance.Data.weapons[weaponId].upgradeTreeId, weaponId);
		}

		public UpgradeTreeData.CostumeNodeData GetSummaryCostumeUpgrade(string costumeId)
		{
			return GetSummaryUpgrade<UpgradeTreeData.CostumeNodeData>(Main.Instance.Data.costumes[costumeId].upgradeTreeId, costumeId);
		}

		public UpgradeTreeData.StatNodeData GetSummaryStatsUpgrade()
		{
			return GetSummaryUpgrade<UpgradeTreeData.StatNodeData>("stats", "player");
		}

		public int GetSuitUpgradesLevel()
		{
			// Read from the loaded data's statsUpgradeSumNode, not from this save.
			int summedNodes = Main.Instance.Data.statsUpgradeSumNode.summedNodes;
			return summedNodes;
		}

		public void CheckPersistance()
		{
			List<string> list = new List<string>();
			foreach (KeyValuePair<string, XmlDictionary<string, Upgrade>> upgrade in _save.upgrades)
			{
				foreach (KeyValuePair<string, Upgrade> item in upgrade.Value)
				{
					UpgradeTreeData value2 = null;
					// The inner key is the node id, and that key is what HasNode checks.
					if (!Main.Instance.Data.upgradeTrees.TryGetValue(item.Value.treeId, out value2) || value2 == null || !value2.HasNode(item.Key))
					{
						list.Add(item.Key);
					}
				}
				// Removal waits until the inner enumeration ends, since changing a collection
				// during enumeration invalidates its enumerator; an emptied entity map stays in
				// the outer map.
				for (int i = 0; i < list.Count; i++)
				{
					upgrade.Value.Remove(list[i]);
				}
				list.Clear();
			}
		}
	}

	/// <summary>
	/// Outer key is the entity id, such as a weapon id, a costume id or "player" for stats; inner
	/// key is the node id.
	/// </summary>
	public XmlDictionary<string, XmlDictionary<string, Upgrade>> upgrades = new XmlDictionary<string, XmlDictionary<string, Upgrade>>();
}
