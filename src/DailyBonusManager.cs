/*
 * Chooses, stores and pays out a rotating daily reward schedule. Bonus entries from the game data
 * are grouped by day number, and a seven-slot schedule for the current week is rolled from those
 * groups and saved in the player's stats. CheckForDailyBonus decides from the last claim time
 * whether a claim is due. GiveDailyReward pays the current day's saved reward, advances the reward
 * count and rolls the next week after a week's last day. NotifyDailyBonusDataLoaded must run
 * whenever the data changes so the groups match it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class DailyBonusManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later duplicates destroy their own GameObject in Awake.
    /// </summary>
    private static DailyBonusManager sInstance;

    public static DailyBonusManager Instance
    {
        get { return sInstance; }
    }

    public static bool Exists()
    {
        return sInstance != null;
    }

    // smaller number always has higher priority. 
    // Only the highest priority rewards will have the randomness. 
    
    private Dictionary<int, List<DailyBonusData>> DailyBonuses = new Dictionary<int, List<DailyBonusData>>();

    /// <summary>
    /// Distinct reward ids across all bonus entries, filled alongside the groups and read by
    /// IsRewardAvailable.
    /// </summary>
    private List<string> m_allRewardList = new List<string>();
    /// <summary>
    /// Data is grouped immediately, so Main.Instance.Data must already be available when this
    /// component wakes.
    /// </summary>
    void Awake()
    {
        if (sInstance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            sInstance = this;
            NotifyDailyBonusDataLoaded();
        }
    }

    /// <summary>
    /// Only the registered instance clears the static, so destroying a rejected duplicate leaves it
    /// intact.
    /// </summary>
    void OnDestroy()
    {
        if (sInstance == this)
        {
            sInstance = null;
        }
    }

    /// <summary>
    /// Never changes the reward count or pays out. It may regenerate the schedule and, on the first
    /// run, stamp the claim time.
    /// </summary>
    public bool CheckForDailyBonus()
    {
        if (!Util.IsServerTimeAvailable() || DailyBonuses.Count == 0)
        {
            return false;
        }

        if (!Main.Instance.PlayerInfo.stats.IsSavedDailyBonusValid())
        {
            // 7 days have passed, create the next 7 days
            PopulateNextSevenDaysRewards(Main.Instance.PlayerInfo.stats.DailyBonusRewardCount);
        }

        StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
        DateTime currentTime = Util.ReliableUtcNow;
        DateTime lastClaimedTime = stats.DailyBonusLastRewardedAt;

        bool shouldClaim = false;

        // MinValue means no claim was ever recorded. The current time is stored and saved so the
        // interval starts now. A claim is offered only if a VIP event start date is recorded and
        // lies more than one day in the past.
        if (lastClaimedTime == DateTime.MinValue)
        {
            stats.DailyBonusLastRewardedAt = currentTime;
            // persist the data
            Main.Instance.PlayerInfo.Save();

            string eventStartDateString = Main.Instance.PlayerInfo.missions.InstalledVIPEventStartDate;
            if (!string.IsNullOrEmpty(eventStartDateString))
            {
                // The stored date string is parsed and adjusted to UTC so it can be subtracted
                // from ReliableUtcNow.
                DateTime installedVIPEventStartDate = DateTime.Parse(eventStartDateString, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
                var diffResult = Util.ReliableUtcNow - installedVIPEventStartDate;
                if (diffResult.TotalDays > 1)
                {
                    shouldClaim = true;
                }
            }
        }
        else
        {
            // determine if the player can claim
            int dailyBonusTimeIntervalInMinutes = Main.Instance.Settings.GetInt("dailyBonusTimeIntervalInMinutes").Value;
            // Minutes become seconds: a setting of 1440 gives 86400, so a claim opens only when
            // strictly more than 24 hours have passed since the last one.
            Double diffTime = dailyBonusTimeIntervalInMinutes * 60;
            
            if ((currentTime - lastClaimedTime).TotalSeconds > diffTime)
            {
                shouldClaim = true;
            }
        }
                
        return shouldClaim;        
    }

    /// <summary>
    /// Requires server time, a loaded data table and at least one day group.
    /// </summary>
    public bool IsValid()
    {
        return Util.IsServerTimeAvailable() && Main.Instance.Data.dailyBonusData != null && DailyBonuses.Count > 0;
    }

    /// <summary>
    /// Returns early and keeps the previous grouping when the data table is null or empty.
    /// Otherwise it rebuilds the day groups and reward id list from scratch and recomputes the
    /// schedule length.
    /// </summary>
    public void NotifyDailyBonusDataLoaded()
    {
        // When Daily Bonus data is reloaded, daily bonus should reload itself 
        if (Main.Instance.Data.dailyBonusData == null || Main.Instance.Data.dailyBonusData.Count == 0)
        {
            return;
        }

        if (DailyBonuses.Count > 0)
        {
            foreach (List<DailyBonusData> rewardList in DailyBonuses.Values)
            {
                rewardList.Clear();
            }
        }

        DailyBonuses.Clear();
        m_allRewardList.Clear();

        foreach (DailyBonusData bonusData in Main.Instance.Data.dailyBonusData.Values)
        {
            var dayCount = bonusData.dayCount;
            if (DailyBonuses.ContainsKey(dayCount))
            {
                DailyBonuses[dayCount].Add(bonusData);
            }
            else
            {
                var tmp = new List<DailyBonusData>();
                tmp.Add(bonusData);
                DailyBonuses.Add(dayCount, tmp);
            }

            if (!m_allRewardList.Contains(bonusData.rewardId))
            {
                m_allRewardList.Add(bonusData.rewardId);
            }
        }

        // _totalDays is the span between the smallest and largest day keys, gaps included: keys 1
        // to 14 give 14, and keys 1, 2 and 10 give 10.
        int largestKey = int.MinValue;
        int smallestKey = int.MaxValue;
        foreach (int day in DailyBonuses.Keys)
        {
            if (day < smallestKey)
            {
                smallestKey = day;
            }
            if (day > largestKey)
            {
                largestKey = day;
            }
        }
        _totalDays = largestKey - smallestKey + 1;
    }

    /// <summary>
    /// Stays at seven until data is loaded; GetBonusCountWithinRange uses it as the cycle length.
    /// </summary>
    private int _totalDays = 7;

    /// <summary>
    /// A reward count of 0 is treated as day 1; larger counts pass through unwrapped.
    /// </summary>
    public int GetCurrentDay()
    {
        int day = Math.Max(Main.Instance.PlayerInfo.stats.DailyBonusRewardCount, 1);
        return day; 
    }

    /// <summary>
    /// Rounds a 1-based day down to the first day of its seven-day block: 1 to 7 give 1, 8 to 14
    /// give 8, and 15 gives 15. Zero and negative days clamp to 1; for example, -7 gives (-8/7)*7+1
    /// = -6, which then becomes 1.
    /// </summary>
    public int GetStartOfWeek(int day)
    {
        int startOfWeek = ((day - 1) / 7) * 7 + 1;
        int clampedStartOfWeek = Math.Max(startOfWeek, 1);
        return clampedStartOfWeek;
    }

    public DailyBonusData GetCurrentDayRewardData()
    {
        int day = GetCurrentDay();
        return GetDailyBonusReward(day);
    }

    /// <summary>
    /// Wraps day into the data's cycle, then uses its 0-based offset within its week to read the
    /// saved slot. With _totalDays 14 and day 17: (16 % 14) + 1 = 3, week start 1, slot 2. Returns
    /// null if that slot is empty or its id is not in the data.
    /// </summary>
    public DailyBonusData GetDailyBonusReward(int day)
    {
        var dayCount = GetBonusCountWithinRange(day);
        var dayOfSavedBonus = dayCount - GetStartOfWeek(dayCount);
        var currentBonusIndex = Main.Instance.PlayerInfo.stats.GetSavedDailyBonusForDay(dayOfSavedBonus);
        if (string.IsNullOrEmpty(currentBonusIndex))
        {
            return null;
        }
        
        DailyBonusData data = null;
        Main.Instance.Data.dailyBonusData.TryGetValue(currentBonusIndex, out data);
        return data;
    }

    public bool IsRewardAvailable(string shopItemID)
    {
        return m_allRewardList.Contains(shopItemID);
    }

    /// <summary>
    /// Pays the current day's reward if one was saved. If this was the last day of a week it rolls
    /// the next week, then stamps the claim time, increments the count and saves.
    /// </summary>
    public void GiveDailyReward()
    {
        if (!Util.IsServerTimeAvailable() || DailyBonuses.Count == 0)
        {
            return;
        }

        // Give rewards and save player data
        StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
        DateTime currentTime = Util.ReliableUtcNow;

        DailyBonusData data = GetCurrentDayRewardData();
        if (data != null)
        {
            data.GiveRewards();
        }

        // Without a saved reward, the day falls back to the wrapped reward count, so the week
        // boundary is still detected.
        int day = data == null ? GetBonusCountWithinRange(stats.DailyBonusRewardCount) : data.dayCount;

        int dayCountWithinRange = day - GetStartOfWeek(day);
        // Offset 6 is the seventh day of its block, such as day 7 or 14. The next week is rolled
        // from day + 1 before the count advances.
        if (dayCountWithinRange >= 6)
        {
            PopulateNextSevenDaysRewards(day + 1);
        }

        stats.DailyBonusLastRewardedAt = currentTime;
        stats.DailyBonusRewardCount += 1;
        
        Main.Instance.PlayerInfo.Save();
    }

    // With respect to data bonus
    private int GetBonusCountWithinRange(int count)
    {
        // Maps a 1-based count into 1 to _totalDays: with 7 days, 7 stays 7 and both 8 and 15
        // become 1. The C# remainder keeps the sign, so 0 gives 0.
        return (count - 1) % _totalDays + 1; 
    }

    /// <summary>
    /// Clears the saved schedule, then fills slots 0 to 6 from the day groups that start at the
    /// wrapped day's week start. A day with no group or no rewardable entry leaves its slot empty.
    /// Saves once at the end.
    /// </summary>
    private void PopulateNextSevenDaysRewards(int day)
    {
        int dayCount = GetBonusCountWithinRange(day);
        int firstDayThisWeek = GetStartOfWeek(dayCount);

        Main.Instance.PlayerInfo.stats.ClearSavedDailyBonus();
        
        for (int i = 0; i < 7; i++)
        {
            List<DailyBonusData> bonuses;
            DailyBonuses.TryGetValue(firstDayThisWeek + i, out bonuses);
            if (bonuses != null)
            {
                // filter out rewards that do not meet requirements                
                bonuses = bonuses.Where(r => r != null && r.CanBeRewarded()).ToList();
                if (bonuses.Count < 1)
                {
                    // cannot find a reward for this day, dont mark the day as saved
                    continue;
                }

                // find bonuses with highest priority
                List<DailyBonusData> eligibleBonuses = new List<DailyBonusData>();
                // Keeps every bonus tied for the smallest priority value and drops the list
                // whenever a smaller one appears; priorities 2, 1, 1, 3 keep the two 1s.
                foreach (DailyBonusData bonus in bonuses)
                {
                    if (eligibleBonuses.Count == 0)
                    {
                        eligibleBonuses.Add(bonus);
                    }
                    else
                    {
                        if (bonus.priority < eligibleBonuses[0].priority)
                        {
                            eligibleBonuses.Clear();
                            eligibleBonuses.Add(bonus);
                        }
                        else if (bonus.priority == eligibleBonuses[0].priority)
                        {
                            eligibleBonuses.Add(bonus);
                        }
                    }
                }

                // sum up all the percentages
                int totalPercent = 0;
                foreach (DailyBonusData data in eligibleBonuses)
                {
                    totalPercent += data.dropPercent;
                }

                string id = null;
                // When all weights are zero the pick is uniform. Random.Range with ints excludes
                // the max, and the Math.Min clamp also keeps the index within the list.
                if (totalPercent == 0)
                {
                    int index = Math.Min(UnityEngine.Random.Range(0, eligibleBonuses.Count), eligibleBonuses.Count - 1);
                    id = eligibleBonuses[index].id;
                }
                else
                {
                    // choose a random reward based on percentages
                    int value = UnityEngine.Random.Range(0, totalPercent);
                    // Weighted pick: with percents 20, 30 and 50 and a value of 35, the first band
                    // covers 0 to 19 and the second 20 to 49, so the second bonus is chosen.
                    int baseValue = 0;
                    foreach (DailyBonusData data in eligibleBonuses)
                    {
                        if (value < baseValue + data.dropPercent)
                        {
                            id = data.id;
                            break;
                        }
                        else
                        {
                            baseValue += data.dropPercent;
                        }
                    }
                }

                // The slot index is the offset within the week, which matches what
                // GetDailyBonusReward reads.
                Main.Instance.PlayerInfo.stats.SetSavedDailyBonusForDay(i, id);
            }
        }
        Main.Instance.PlayerInfo.Save();
    }

    // used to fix a bug? in the case where player gained access to all the row in the same day
    public void CheckAllRewards()
    {
        // checks all 7 days in the current daily bonus schedule
        for (int i = 0; i < 7; i++)
        {
            
            // Skips slots with no id or with an id missing from the data, as well as saved rewards
            // that can still be given.
            var savedDailyBonus = Main.Instance.PlayerInfo.stats.GetSavedDailyBonusForDay(i);
            DailyBonusData dailyBonus;
            if (string.IsNullOrEmpty(savedDailyBonus) || !Main.Instance.Data.dailyBonusData.TryGetValue(savedDailyBonus, out dailyBonus))
            {
                continue;
            }
            // only checks when the reward is unobtainable.
            if (!dailyBonus.CanBeRewarded())
            {
                List<DailyBonusData> bonuses;
                // Re-rolls from the saved reward's own day group, using the same priority and
                // weight rules as PopulateNextSevenDaysRewards. If nothing in that group is
                // rewardable, the old id stays.
                DailyBonuses.TryGetValue(dailyBonus.dayCount, out bonuses);
                if (bonuses != null)
                {
                    // filter out rewards that do not meet requirements                
                    bonuses = bonuses.Where(r => r != null && r.CanBeRewarded()).ToList();
                    if (bonuses.Count < 1)
                    {
                        // cannot find a reward for this day, do nothing here
                        continue;
                    }

                    // find bonuses with highest priority
                    List<DailyBonusData> eligibleBonuses = new List<DailyBonusData>();
                    foreach (DailyBonusData bonus in bonuses)
                    {
                        if (eligibleBonuses.Count == 0)
                        {
                            eligibleBonuses.Add(bonus);
                        }
                        else
                        {
                            if (bonus.priority < eligibleBonuses[0].priority)
                            {
                                eligibleBonuses.Clear();
                                eligibleBonuses.Add(bonus);
                            }
                            else if (bonus.priority == eligibleBonuses[0].priority)
                            {
                                eligibleBonuses.Add(bonus);
                            }
                        }
                    }

                    // sum up all the percentages
                    int totalPercent = 0;
                    foreach (DailyBonusData data in eligibleBonuses)
                    {
                        totalPercent += data.dropPercent;
                    }

                    string id = null;
                    if (totalPercent == 0)
                    {
                        int index = Math.Min(UnityEngine.Random.Range(0, eligibleBonuses.Count), eligibleBonuses.Count - 1);
                        id = eligibleBonuses[index].id;
                    }
                    else
                    {
                        // choose a random reward based on percentages
                        int value = UnityEngine.Random.Range(0, totalPercent);
                        int baseValue = 0;
                        foreach (DailyBonusData data in eligibleBonuses)
                        {
                            if (value < baseValue + data.dropPercent)
                            {
                                id = data.id;
                                break;
                            }
                            else
                            {
                                baseValue += data.dropPercent;
                            }
                        }
                    }

                    Main.Instance.PlayerInfo.stats.SetSavedDailyBonusForDay(i, id);
                }
                
            }
        }
    }
}
