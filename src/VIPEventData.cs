using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class VIPEventData : BaseDataWithDLC
{
	public string         startDate;
	public string         endDate;
	public string         rewardID;
	public int            visibleFromTier;
	public int            visibleTillTier = 1000;
	public string         name;

	/// <summary>
	/// MaxValue marks the start date as not yet parsed; the getter parses on first read and caches
	/// the result.
	/// </summary>
	private DateTime      _StartDate = DateTime.MaxValue;
	/// <summary>
	/// MinValue marks the end date as not yet parsed, mirroring the start date sentinel.
	/// </summary>
	private DateTime      _EndDate   = DateTime.MinValue;

	public DateTime       StartDate
	{
		get
		{
			if(_StartDate == DateTime.MaxValue)
			{
				// Installed events take their dates from the player's saved mission data instead
				// of this record, so each player can have their own window.
				if(IsInstalledEvent)
				{
					string installedEventDate = Main.Instance.PlayerInfo.missions.InstalledVIPEventStartDate;
					if(string.IsNullOrEmpty(installedEventDate))
					{
						HdDebug.Assert(false, "Installed VIP event dates are not set or saved.");
						// Returns MinValue without caching, so a later read retries once the saved
						// date exists.
						return DateTime.MinValue;
					}
					// AdjustToUniversal keeps the cached date comparable with the UTC clock used
					// by IsValidEvent and GetRemainingTime.
					_StartDate = DateTime.Parse(installedEventDate, null, DateTimeStyles.AdjustToUniversal);
				}
				else
				{
					_StartDate = DateTime.Parse(this.startDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
				}
			}

			return _StartDate;
		}

		set
		{
			_StartDate = value;
		}
	}

	public DateTime       EndDate
	{
		get
		{
			if(_EndDate == DateTime.MinValue)
			{
				if(IsInstalledEvent)
				{
					string installedEventDate = Main.Instance.PlayerInfo.missions.InstalledVIPEventEndDate;
					if(string.IsNullOrEmpty(installedEventDate))
					{
						HdDebug.Assert(false, "Installed VIP event dates are not set or saved.");
						return DateTime.MinValue;
					}
					_EndDate = DateTime.Parse(installedEventDate, null, DateTimeStyles.AdjustToUniversal);
				}
				else
				{
					_EndDate = DateTime.Parse(this.endDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
				}
			}

			return _EndDate;
		}

		set
		{
			_EndDate = value;
		}
	}

	/// <summary>
	/// Checks if the current player tier is in valid tier range.
	/// </summary>
	public bool IsInValidTier()
	{
		int currentPlayerTier = Main.Instance.PlayerInfo.missions.storyTier;
		HdDebug.Assert(visibleTillTier >= visibleFromTier, "visibleTillTier has less value than visibleFromTier for VIPEventData: " + name);
		return currentPlayerTier >= this.visibleFromTier && currentPlayerTier <= visibleTillTier;
	}

	public bool IsValidEvent()
	{
		DateTime now = Util.UnReliableUtcNow;
		long nowTicks = now.Ticks;
		long startTick, endTick;
		startTick = StartDate.Ticks;
		endTick = EndDate.Ticks;
		// Both ends are inclusive, so the event counts as valid at exactly its start and end tick.
		if(nowTicks >= startTick && nowTicks <= endTick)
		{
			return true;
		}

		return false;
	}

	public bool IsInstalledEvent
	{
		get
		{
			// Any id containing "install" in any letter case is treated as an installed event.
			return this.id.ToLower().Contains("install"); //this is about the best way besides adding a token in data for this purpose
		}
	}

	public TimeSpan GetRemainingTime()
	{
		// Goes negative once the end date has passed; callers get no clamping to zero.
		TimeSpan remainingEventTime = EndDate - Util.UnReliableUtcNow;
		return remainingEventTime;
	}

	/// <summary>
	/// Generates the free reward index.
	/// It checks the player's current reward loop which reward ids left.
	/// </summary>
	/// <returns>The free reward index.</returns>
	public int GenerateFreeRewardIndex()
	{
		// rewardID is a comma-separated list of reward table ids in loop order, for example
		// "3,4,5".
		string[] allRewardIds = rewardID.Split(',');
		for(int i = 0; i < allRewardIds.Length; i++)
		{
			if(!Main.Instance.PlayerInfo.stats.ExistsInVIPEventRewardList(allRewardIds[i]))
			{
				// The first table not yet in the player's completed list is the current one.
				return i;
			}
		}

		//if reached this point means player finished all the reward list and needs to start the loop again
		for(int i = 0; i < allRewardIds.Length; i++)
		{
			// Every table is done, so the list is cleared and spending is reset to restart the
			// loop from the first table.
			Main.Instance.PlayerInfo.stats.RemoveFromVIPEventRewardList(allRewardIds[i]);
		}

		Main.Instance.PlayerInfo.stats.hardCurrencySpend = 0;
		Main.Instance.PlayerInfo.stats.savedCurrentTierSpenderLevel =
			Singleton<MissionManager>.Instance.GetCurrentTierSpenderInfo(Main.Instance.PlayerInfo.stats.hardCurrencySpend).level;
		// Previous and current levels are set equal so the reset does not look like a level
		// change.
		Main.Instance.PlayerInfo.stats.savedPrevTierSpenderLevel = Main.Instance.PlayerInfo.stats.savedCurrentTierSpenderLevel;
		return 0;
	}

	public Dictionary<string, TierSpenderData> GetAllRewards()
	{
		string[] allRewardIds = rewardID.Split(',');
		Dictionary<string, TierSpenderData> allRewards = new Dictionary<string, TierSpenderData>();

		for(int i = 0; i < allRewardIds.Length; i++)
		{
			Dictionary<string, TierSpenderData> reward = Main.Instance.Data.tierSpenderData.Where(x => x.Value.rewardID == allRewardIds[i]).ToDictionary(m => m.Key, m => m.Value);
			foreach(KeyValuePair<string, TierSpenderData> pair in reward)
			{
				allRewards.Add(pair.Key, pair.Value);
			}
		}

		return allRewards;
	}

	public Dictionary<string, TierSpenderData> GetRewards(bool addPrevLabel)
	{
		// This call can reset the player's loop progress as a side effect when every table is
		// complete.
		int rewardIndex         = GenerateFreeRewardIndex();
		string[] allRewardIds   = rewardID.Split(',');
		Dictionary<string, TierSpenderData> reward =
			Main.Instance.Data.tierSpenderData.Where(x => x.Value.rewardID == allRewardIds[rewardIndex]).ToDictionary(m => m.Key, m => m.Value);

		//to allow the user to see 1 previus reward
		if(addPrevLabel && rewardIndex > 0)
		{
			List<TierSpenderData>  prevList =
				(from pair in Main.Instance.Data.tierSpenderData
					where(pair.Value.rewardID == allRewardIds[rewardIndex - 1])
					select pair.Value).ToList();
			prevList.Sort((a, b) =>
			{
				return a.level.CompareTo(b.level);
			});
			TierSpenderData lastOfPrev = prevList[prevList.Count - 1];
			Dictionary<string, TierSpenderData> modifiedReward = new Dictionary<string, TierSpenderData>();
			modifiedReward.Add(lastOfPrev.id, lastOfPrev);
			foreach(KeyValuePair<string, TierSpenderData> pair in reward)
			{
				modifiedReward.Add(pair.Key, pair.Value);
			}

			return modifiedReward;
		}

		return reward;
	}

	public int GetMaxRewardCount()
	{
		return GetAllRewards().Count;
	}

	/// <summary>
	/// Modified the amount of level that shows how much spent inside an event
	/// Event levels are starts from 1 then continue from the maxlevel of previous list
	/// For example if 1,2,3,4(max is 4 on this list) are
	/// set for first reward rable, 5,6,7,8(max is 8) are for second etc...
	/// </summary>
	/// <param name="currentLevel">Current level.</param>
	/// <param name="tableIndex">Table index.</param>
	public int GetModifiedLevel(int currentLevel, int tableIndex)
	{
		string[] allRewardIds = rewardID.Split(',');

		int index       = -1;
		for(int i = 0; i < allRewardIds.Length; i++)
		{
			// tableIndex is a reward table id from the list, not a position; any entry that is not
			// an integer makes int.Parse throw.
			if(tableIndex == int.Parse(allRewardIds[i]))
			{
				index   = i;
				break;
			}
		}

		HdDebug.Assert(index != -1, "Wrong reward table info.");
		if(index == 0)
		{
			return currentLevel;
		}

		int modifiedLevel = 0;
		// Adds the max level of every earlier table, so with tables of max 4 and 4, level 2 in the
		// third table becomes 10.
		for(int i = 0; i < index; i++)
		{
			Dictionary<string, TierSpenderData> reward =
				Main.Instance.Data.tierSpenderData.Where(x => x.Value.rewardID == allRewardIds[i]).ToDictionary(m => m.Key, m => m.Value);
			if(reward != null)
			{
				int maxLevel    = FindMaxLevelInTieredSpenderList(reward.Values.ToList());
				if(i == 0)
				{
					modifiedLevel   += maxLevel;
				}
				else
				{
					modifiedLevel   += maxLevel;
				}
			}
		}

		modifiedLevel   += currentLevel;
		return modifiedLevel;
	}

	private int FindMaxLevelInTieredSpenderList(List<TierSpenderData> tsd)
	{
		// An empty list returns int.MinValue, which would break the level sum in GetModifiedLevel.
		int maxLevel    = int.MinValue;
		foreach(TierSpenderData t in tsd)
		{
			if(t.level > maxLevel)
			{
				maxLevel    = t.level;
			}
		}

		return maxLevel;
	}

	private int FindMaxTargetHCInTieredSpenderList(List<TierSpenderData> tsd)
	{
		int maxTargetHC    = int.MinValue;
		foreach(TierSpenderData t in tsd)
		{
			if(t.targetHC > maxTargetHC)
			{
				maxTargetHC    = t.targetHC;
			}
		}

		return maxTargetHC;
	}

	private int FindMinLevelInTieredSpenderList(List<TierSpenderData> tsd)
	{
		int minLevel    = int.MaxValue;
		foreach(TierSpenderData t in tsd)
		{
			if(t.level < minLevel)
			{
				minLevel    = t.level;
			}
		}

		return minLevel;
	}

	/// <summary>
	/// Checks if there is change in table after hardcurrency spend
	/// if yes add to the current table to the player event stats
	/// </summary>
	/// <param name="prevHCSpend">Previous HC spend.</param>
	/// <param name="currentHCSpend">Current HC spend.</param>
	public void CheckChangeInTable(int prevHCSpend, int currentHCSpend)
	{
		TierSpenderData prevData =
			Singleton<MissionManager>.Instance.GetCurrentTierSpenderInfo(prevHCSpend);
		TierSpenderData currentData =
			Singleton<MissionManager>.Instance.GetCurrentTierSpenderInfo(currentHCSpend);

		// Only a move into a different reward table is recorded.
		if(prevData.rewardID != currentData.rewardID)
		{
			string[] allRewardIds = rewardID.Split(',');
			for(int i = 0; i < allRewardIds.Length; i++)
			{
				// Every table listed before the one just reached is marked as completed.
				if(currentData.rewardID == allRewardIds[i])
				{
					break;
				}

				Main.Instance.PlayerInfo.stats.AddToVIPEventRewardList(allRewardIds[i]);
			}
		}
	}
}
