/*
 * Holds one step, with a level and a hard currency target, and expands the RewardTableData entry
 * named by rewardItemID into a map from item ids to amounts.
 */
using System.Collections.Generic;
using UnityEngine;

public class TierSpenderData : BaseDataWithDLC {
	public string		rewardID;
	public int			level;
	public int			targetHC;
	public string		rewardItemID;
	public bool			lastReward;
	
	/// <summary>
	/// Reused by every GetRewards call, which clears and refills it, so a map returned earlier
	/// changes on the next call.
	/// </summary>
	private Dictionary<string, int> mRewards = new Dictionary<string, int>();
	
	/// <summary>
	/// Returns the rewards of the linked reward table entry,
	/// hard currency included, keyed by item id.
	/// </summary>
	/// <returns>The rewards.</returns>
	public Dictionary<string, int> GetRewards()
	{
		mRewards.Clear();

		RewardTableData reTableData = null;
		Main.Instance.Data.rewardTableData.TryGetValue(rewardItemID , out reTableData);
		// The entry must exist: the reads below dereference reTableData.
		HdDebug.Assert(reTableData != null , string.Format("Reawrd u have specified is not in RewardTable.xml {0}" , rewardItemID));
		// Zero or negative counts are left out; for example medKit 2 and softCurrency 500 give
		// Medkit0 → 2 and soft → 500.
		if (reTableData.medKit > 0)
		{
			mRewards.Add("Medkit0", reTableData.medKit);
		}
		if (reTableData.emp > 0)
		{
			mRewards.Add("EMPSingle", reTableData.emp);
		}
		if (reTableData.grenade > 0)
		{
			mRewards.Add("GrenadeSingle", reTableData.grenade);
		}
		if (reTableData.rocket > 0)
		{
			mRewards.Add("RocketSingle", reTableData.rocket);
		}
		if (reTableData.thirdCurrency > 0)
		{
			mRewards.Add("rp", reTableData.thirdCurrency);
		}
		if (reTableData.softCurrency > 0)
		{
			mRewards.Add("soft", reTableData.softCurrency);
		}
		if (reTableData.hardCurrency > 0)
		{
			mRewards.Add("hard", reTableData.hardCurrency);
		}
		if (reTableData.mysteryBoxSpin > 0)
		{
			mRewards.Add("mysteryBoxSpin", reTableData.mysteryBoxSpin);
		}
		// The weapon is added whenever weaponID is set, even with weaponParts 0; Add throws if
		// weaponID equals a key already added, such as "soft".
		if (!string.IsNullOrEmpty(reTableData.weaponID))
		{
			mRewards.Add(reTableData.weaponID, reTableData.weaponParts);
		}

		return mRewards;
	}
	
	/// <summary>
	/// Returns the reward table data.
	/// </summary>
	/// <returns>The reward table data.</returns>
	public RewardTableData GetRewardTableData()
	{
		// Returns null when the id is not in the table, so callers must check the result.
		RewardTableData reTableData = null;
		Main.Instance.Data.rewardTableData.TryGetValue(rewardItemID , out reTableData);
		return reTableData;		
	}
}
