using UnityEngine;

/// <summary>
/// One leaderboard prize row: the rank range, e.g. "#4 - #10" or "#1", and its rewards. Without
/// CanUsePanelsInChildren the row's own panels are removed, so the list's panel draws it.
/// </summary>
public class PVELeaderboardPrizeItemUI : PVERewardItemUI
{
	public bool CanUsePanelsInChildren = true;

	protected override void Start()
	{
		base.Start();
		if (!this.CanUsePanelsInChildren)
		{
			foreach (UIPanel uIPanel in base.GetComponentsInChildren<UIPanel>())
			{
				UnityEngine.Object.Destroy(uIPanel);
			}
		}
	}

	protected override string GetAmountText()
	{
		if (this.Data.maxRank <= this.Data.minRank)
		{
			return string.Format("#{0}", this.Data.minRank);
		}
		return string.Format("#{0} - #{1}", this.Data.minRank, this.Data.maxRank);
	}
}
