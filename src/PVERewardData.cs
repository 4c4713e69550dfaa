/*
 * Describes one PVE reward row and turns its reward table entry into item counts. GetRewards looks
 * up rewardItemID in the reward table and adds one entry for each positive amount under a fixed
 * key, plus a weapon entry when weaponID is set. GetRewardTableData returns the same table row
 * without conversion.
 */
using UnityEngine;
using System.Collections.Generic;

public class PVERewardData : BaseDataWithDLC
{
    public string rewardID;
    public double targetVP;
    public string rewardItemID;
    public bool lastReward;
    public int level;
    public int minRank;
    public int maxRank;
    public string rewardType;
    /// <summary>
    /// Every GetRewards call clears and refills this dictionary and returns the same instance, so a
    /// caller that keeps an earlier result sees it replaced by the next call.
    /// </summary>
    Dictionary<string, int> mRewards = new Dictionary<string, int>();

    public Dictionary<string, int> GetRewards()
    {
        mRewards.Clear();

        RewardTableData t = Main.Instance.Data.rewardTableData[rewardItemID];
        HdDebug.Assert(t != null, string.Format("Reawrd u have specified is not in RewardTable.xml {0}", rewardItemID));

        if (t.medKit > 0)
        {
            mRewards.Add("Medkit0", t.medKit);
        }
        if (t.emp > 0)
        {
            mRewards.Add("EMPSingle", t.emp);
        }
        if (t.grenade > 0)
        {
            mRewards.Add("GrenadeSingle", t.grenade);
        }
        if (t.rocket > 0)
        {
            mRewards.Add("RocketSingle", t.rocket);
        }
        if (t.thirdCurrency > 0)
        {
            mRewards.Add("rp", t.thirdCurrency);
        }
        if (t.softCurrency > 0)
        {
            mRewards.Add("soft", t.softCurrency);
        }
        if (t.hardCurrency > 0)
        {
            mRewards.Add("hard", t.hardCurrency);
        }
        if (t.mysteryBoxSpin > 0)
        {
            mRewards.Add("mysteryBoxSpin", t.mysteryBoxSpin);
        }
		
        if (!string.IsNullOrEmpty(t.weaponID))
        {
            // The key is the weapon id and the count is weaponParts, even when weaponParts is 0.
            // Dictionary.Add throws if the id equals one of the fixed keys above.
            mRewards.Add(t.weaponID , t.weaponParts);
        }

        return mRewards;
    }

    public RewardTableData GetRewardTableData()
    {
        return Main.Instance.Data.rewardTableData[rewardItemID];
    }

}
