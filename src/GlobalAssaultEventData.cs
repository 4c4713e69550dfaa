/*
 * Configures one timed assault event: its weapon requirement, tier visibility, balance constants,
 * date window and reward lookups. updateDateData has to convert the date strings before StartDate,
 * EndDate, the remaining-time methods or the validity checks give meaningful results. Until then
 * the backing DateTime fields keep their default value. The time-based checks come in pairs, one
 * using Util.ReliableUtcNow and one using Util.UnReliableUtcNow. The reward methods filter
 * Main.Instance.Data.pveRewardData by reward type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class GlobalAssaultEventData : BaseDataWithDLC
{
    public string eventWeapon;
    public int eventWeaponCost;
    public string requiredUpgradeType;
    public string rewardID;
    public int weaponMod;
    public int ammoMod;
    public int hiddenBeforeTier;
    public int hiddenAfterTier;
    public int attackPower;
    public long poolSize = 1000L;
    public string eventType;
    public float easyDiffConstant;
    public float medDiffConstant;
    public float hardDiffConstant;
    public float aFe;
    public float aFm;
    public float aFh;
    public float bAf;
    public float balanceVar;
    public int maxWinStreak;
    public float lossPercent;
    public float vpGrowthFactor;
    public string header;
    public string text1;
    public string text2;
    public string position;

    public string startDate;
    public string endDate;

    private DateTime _startDate;
    private DateTime _endDate;

    public WeaponData.AmmoType ammoUpgradeEnumType
    {
        get
        {
            WeaponData.AmmoType ammoType;
            // Parses requiredUpgradeType into an ammo type; stringToEnum writes the result through
            // its out parameter.
            HdUtils.stringToEnum<WeaponData.AmmoType>( this.requiredUpgradeType, out ammoType );
            return ammoType;
        }
    }

    public bool IsValidUpgrade()
    {
        if (!string.IsNullOrEmpty( this.eventWeapon ))
        {
            // Only the upgraded form of the event weapon counts here; the base weapon alone does
            // not make the upgrade valid.
            string upgradedWeaponId = Main.Instance.ShopData.GetUpgradedWeaponId( this.eventWeapon );
            CostumeData costumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
            // The inventory is enumerated for the equipped costume's type, so weapons held under
            // other costume types are not considered. Ids are compared case-insensitively.
            string[] array = Main.Instance.PlayerInfo.weapons.EnumerateWeaponsInInventory(costumeData.CostumeType);
            foreach (string text in array)
            {
                if (upgradedWeaponId.ToLower() == text.ToLower())
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool PlayerHasValidWeapon()
    {
        if (!string.IsNullOrEmpty(this.eventWeapon))
        {
            string upgradedWeaponId = Main.Instance.ShopData.GetUpgradedWeaponId(this.eventWeapon);
            // The player has to own the base event weapon first. After that, either the base or
            // the upgraded id in the equipped costume's inventory is enough.
            bool flag = Main.Instance.PlayerInfo.weapons.HasWeapon(this.eventWeapon);
            if (!flag)
            {
                return false;
            }
            CostumeData costumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
            string[] array = Main.Instance.PlayerInfo.weapons.EnumerateWeaponsInInventory(costumeData.CostumeType);
            foreach (string text in array)
            {
                if (text.ToLower() == this.eventWeapon.ToLower() || upgradedWeaponId.ToLower() == text.ToLower())
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool EventTypeMatchesWeaponType()
    {
        // Short, medium and long range weapons match the mission types "ShortRange", "MidRange"
        // and "LongRange" respectively; any other pairing returns false.
        if (Main.Instance.Data.weapons[this.eventWeapon].GetRange() == WeaponData.RangeType.Short)
        {
            if (Singleton<MissionManager>.Instance.CurrentMissionData.missionType == "ShortRange")
            {
                return true;
            }
        }
        else
        {
            if (Main.Instance.Data.weapons[this.eventWeapon].GetRange() == WeaponData.RangeType.Medium)
            {
                if (Singleton<MissionManager>.Instance.CurrentMissionData.missionType == "MidRange")
                {
                    return true;
                }
            }
            else
            {
                if (Main.Instance.Data.weapons[this.eventWeapon].GetRange() == WeaponData.RangeType.Long && Singleton<MissionManager>.Instance.CurrentMissionData.missionType == "LongRange")
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool IsValidTier()
    {
        // Both bounds are inclusive: with hiddenBeforeTier 2 and hiddenAfterTier 5, story tiers 2
        // through 5 are valid.
        return Main.Instance.PlayerInfo.missions.storyTier <= this.hiddenAfterTier && Main.Instance.PlayerInfo.missions.storyTier >= this.hiddenBeforeTier;
    }

    public TimeSpan GetRemainingTime()
    {
        // The span turns negative once the end date has passed.
        TimeSpan timeSpan = this.EndDate - Util.ReliableUtcNow;
        return timeSpan;
    }

    public TimeSpan GetRemainingTimeUnreliable()
    {
        TimeSpan timeSpan = this.EndDate - Util.UnReliableUtcNow;
        return timeSpan;
    }

    /// <summary>
    /// Dates are parsed with the invariant culture and converted to UTC.
    /// </summary>
    public void updateDateData()
    {
        // DateTime.Parse throws on a null or unparsable string. If only the end date fails, the
        // start date has already been updated.
        DateTimeStyles dateTimeStyle = DateTimeStyles.AdjustToUniversal;
        this._startDate = DateTime.Parse(this.startDate, CultureInfo.InvariantCulture, dateTimeStyle);
        this._endDate = DateTime.Parse(this.endDate, CultureInfo.InvariantCulture, dateTimeStyle);
    }

    public DateTime StartDate
    {
        get
        {
            return this._startDate;
        }
        set
        {
            this._startDate = value;
        }
    }

    public DateTime EndDate
    {
        get
        {
            return this._endDate;
        }
        set
        {
            this._endDate = value;
        }
    }

    public bool IsValidEventUnreliableTime()
    {
        long ticks = Util.UnReliableUtcNow.Ticks;
        // Both ends of the window are inclusive and compared in ticks.
        if (ticks >= this.StartDate.Ticks && ticks <= this.EndDate.Ticks)
        {
            return true;
        }
        return false;
    }

    public bool IsValidEvent()
    {
        // Without server time the event always reads as inactive; IsValidEventUnreliableTime is
        // the variant that does not need it.
        if (!Util.IsServerTimeAvailable())
        {
            return false;
        }
        long ticks = Util.ReliableUtcNow.Ticks;
        if (ticks >= this.StartDate.Ticks && ticks <= this.EndDate.Ticks)
        {
            return true;
        }
        return false;
    }

    public Dictionary<string, PVERewardData> GetRewards()
    {
        // Milestone rewards are not filtered by this event's rewardID, so every milestone entry is
        // returned in a new dictionary.
        Dictionary<string, PVERewardData> dictionary = Main.Instance.Data.pveRewardData.Where(
            (KeyValuePair<string, PVERewardData> m) => m.Value.rewardType == "Milestone").ToDictionary(
            (KeyValuePair<string, PVERewardData> m) => m.Key, (KeyValuePair<string, PVERewardData> m) => m.Value);
        return dictionary;
    }

    public Dictionary<string, PVERewardData> GetLeaderboardPrizes()
    {
        // rewardID is split on commas without trimming. "a,b" yields "a" and "b", while "a, b"
        // yields " b", which matches no reward id.
        string[] allRewardIds = this.rewardID.Split(new char[]
		{
			','
		});
        Dictionary<string, PVERewardData> dictionary = Main.Instance.Data.pveRewardData.Where(
            (KeyValuePair<string, PVERewardData> m) => m.Value.rewardType == "Leaderboard"
        && allRewardIds.Contains(m.Value.rewardID)).ToDictionary(
        (KeyValuePair<string, PVERewardData> m) => m.Key, (KeyValuePair<string, PVERewardData> m) => m.Value);

        return dictionary;
    }

    public Dictionary<string, PVERewardData> GetAllRewards()
    {
        Dictionary<string, PVERewardData> pveRewardData = Main.Instance.Data.pveRewardData;
        return pveRewardData;
    }

    public GlobalAssaultEventData()
    {
    }
}
