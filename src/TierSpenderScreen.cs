/*
 * Shows a tier-based spending event screen. OnActivate places a marker for each tier along a
 * progress bar, fills the bar from the player's hard-currency spend, and lists the reward items.
 * After that, Update refreshes the countdown every frame. PopulateProgressBar and
 * UpdateProgressbar both map targetHC values linearly between the smallest and largest targetHC in
 * GetRewards(true), found with the two Find helpers. Update switches between the reward list and a
 * "coming soon" panel depending on whether MissionManager reports a valid active event. The other
 * methods read the current event from MissionManager again each time and return early when it is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class TierSpenderScreen : BaseHomeScreen
{
	/// <summary>
	/// Minimum targetHC gap between two tier labels that both stay visible; PopulateProgressBar
	/// hides a label that is closer than this to the last label shown.
	/// </summary>
	public int scoreDiffToRender = 500;

	/// <summary>
	/// Its local x and width set the span that tier markers are placed along, and its fillAmount
	/// shows the actual spend.
	/// </summary>
	public UISprite progressBarYellowForeground;

	/// <summary>
	/// Its fillAmount is set to where the next target lies within the min-to-max span.
	/// </summary>
	public UISprite progressBarGreyForeground;

	public UIImageButton tierSpenderDetailButton;

	/// <summary>
	/// Prototype cloned once per tier by PopulateProgressBar; only the clones are activated and
	/// repositioned.
	/// </summary>
	public GameObject verticalLineInProgressBar;

	public GameObject hcForEachTier;

	/// <summary>
	/// Parent of the cloned tier lines and labels; all of its children are destroyed before each
	/// rebuild.
	/// </summary>
	public GameObject pivot;

	public UILabel spentAmount;

	public UILabel requiredAmount;

	public UILabel time;

	public UILabel seconds;

	public GameObject topLeftPivot;

	public UILabel spentLabel;

	public UILabel detailButtonLabel;

	public UILabel topleftTitle;

	/// <summary>
	/// Holds the UIGrid of reward items; Update hides it while no valid event exists.
	/// </summary>
	public GameObject rewardRoot;

	public GameObject rewardItem;

	public GameObject comingSoonBG;

	public UILabel comingSoonLabel;

	public UILabel topTextOfList;

	public static TierSpenderScreen Open()
	{
		return NUIWindow.Open<TierSpenderScreen>();
	}

	private void Awake()
	{
	}

	private void Start()
	{
		this.comingSoonBG.gameObject.SetActive(false);
		this.comingSoonLabel.text = string.Empty;
		this.topTextOfList.text = Singleton<HdLocalizationManager>.Instance.Localize("COLLECT_ALL_REWARDS_BY_SPENDING");
		// Detail clicks open the event detail popup through OnDetailButtonClicked.
		this.tierSpenderDetailButton.SetDelegateForButtonClicked(new UIImageButton.OnButtonClicked(this.OnDetailButtonClicked), this.tierSpenderDetailButton.gameObject.name);
	}

	private void Update()
	{
		// Does nothing while bundles are loading or game data is not fully loaded.
		if (BundleManager.Instance.IsBusy() || !Main.Instance.Data.IsFullyLoaded)
		{
			return;
		}
		if (Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData() != null && Singleton<MissionManager>.Instance.CheckIfSavedVIPEventIsValid())
		{
			TimeSpan remainingTime = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData().GetRemainingTime();
			// Days, hours and minutes go in one label and seconds in another; for example, 1 day 2
			// h 5 min 9 s shows "01:02:05" and "09".
			this.time.text = string.Format("{0:00}:{1:00}:{2:00}", remainingTime.Days, remainingTime.Hours, remainingTime.Minutes);
			this.seconds.text = string.Format("{0:00}", remainingTime.Seconds);
			// The activeSelf checks keep the panels from being toggled and the text from being
			// re-localized on every frame.
			if (this.comingSoonBG.gameObject.activeSelf)
			{
				this.comingSoonBG.gameObject.SetActive(false);
				this.comingSoonLabel.text = string.Empty;
			}
			if (!this.rewardRoot.activeSelf)
			{
				this.rewardRoot.SetActive(true);
			}
			return;
		}
		if (!this.comingSoonBG.gameObject.activeSelf)
		{
			this.comingSoonBG.gameObject.SetActive(true);
			this.comingSoonLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("coming_soon");
		}
		if (this.rewardRoot.activeSelf)
		{
			this.rewardRoot.SetActive(false);
		}
		// While no valid event exists, MissionManager is asked to set the active event again on
		// every frame.
		Singleton<MissionManager>.Instance.SetCurrentActiveVIPEventData();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		this.SetBackButtonAction(new Action(Main.Instance.Nui.OpenHomeScreen));
		this.PopulateProgressBar();
		this.UpdateProgressbar();
		this.PopulateRewardItems();
		if (!Home.instance.robocopView.gameObject.activeSelf)
		{
			Home.instance.robocopView.gameObject.SetActive(true);
		}
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
	}

	public void OnDetailButtonClicked(UIImageButton button, string buttonID, string data)
	{
		VIPEventDetailPopUp.Open(false);
	}

	private void PopulateProgressBar()
	{
		VIPEventData currentActiveVIPEventData = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
		if (currentActiveVIPEventData == null)
		{
			return;
		}
		// Each child is detached before Destroy because Destroy only takes effect at the end of
		// the frame; without detaching, childCount would never drop and this loop would not end.
		while (this.pivot.transform.childCount > 0)
		{
			Transform child = this.pivot.transform.GetChild(0);
			child.parent = null;
			UnityEngine.Object.Destroy(child.gameObject);
		}
		this.spentLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("spent");
		this.detailButtonLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("details");
		this.topleftTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("vip_event");
		float barStartX = this.progressBarYellowForeground.transform.localPosition.x;
		float barEndX = this.progressBarYellowForeground.transform.localPosition.x + UIUtil.GetWidth(this.progressBarYellowForeground);
		int maxTargetHC = this.FindMaxTargetHCInTieredSpenderData(currentActiveVIPEventData.GetRewards(true).Values.ToList<TierSpenderData>());
		int minTargetHC = this.FindMinTargetHCInTieredSpenderData(currentActiveVIPEventData.GetRewards(true).Values.ToList<TierSpenderData>());
		// Starting one gap below zero means the first tier's label passes the gap check whenever
		// its targetHC is not negative.
		int lastShownTargetHC = -this.scoreDiffToRender;
		using (Dictionary<string, TierSpenderData>.Enumerator enumerator = currentActiveVIPEventData.GetRewards(true).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<string, TierSpenderData> entry = enumerator.Current;
				TierSpenderData tierData = entry.Value;
				// Linear placement: with min 0, max 2000 and a target of 500, the ratio is 0.25,
				// so the marker sits a quarter of the bar width right of barStartX.
				int offset = tierData.targetHC - minTargetHC;
				float ratio = (float)offset / (float)(maxTargetHC - minTargetHC);
				float posX = barStartX + (barEndX - barStartX) * ratio;
				GameObject line = UnityEngine.Object.Instantiate(this.verticalLineInProgressBar) as GameObject;
				line.SetActive(true);
				GameObject hcLabelObject = UnityEngine.Object.Instantiate(this.hcForEachTier) as GameObject;
				hcLabelObject.SetActive(true);
				Vector3 localPosition = line.transform.localPosition;
				localPosition.x = posX;
				UILabel hcLabel = hcLabelObject.GetComponentInChildren<UILabel>();
				hcLabel.text = tierData.targetHC.ToString();
				line.transform.parent = this.pivot.transform;
				line.transform.localPosition = localPosition;
				line.transform.localScale = this.verticalLineInProgressBar.transform.localScale;
				localPosition = hcLabelObject.transform.localPosition;
				localPosition.x = posX;
				hcLabelObject.transform.parent = this.pivot.transform;
				hcLabelObject.transform.localPosition = localPosition;
				hcLabelObject.transform.localScale = this.hcForEachTier.transform.localScale;
				// Compares against the last label shown, in GetRewards(true) enumeration order.
				// With a gap of 500 and targets 0, 300, 600 and 1000, the labels for 0 and 600
				// stay visible while 300 and 1000 are hidden.
				if (tierData.targetHC - lastShownTargetHC < this.scoreDiffToRender)
				{
					hcLabelObject.SetActive(false);
				}
				else
				{
					lastShownTargetHC = tierData.targetHC;
				}
			}
		}
	}

	/// <summary>
	/// Linear scan; an empty list returns int.MinValue.
	/// </summary>
	private int FindMaxTargetHCInTieredSpenderData(List<TierSpenderData> tsd)
	{
		int max = int.MinValue;
		foreach (TierSpenderData tierSpenderData in tsd)
		{
			if (tierSpenderData.targetHC > max)
			{
				max = tierSpenderData.targetHC;
			}
		}
		return max;
	}

	/// <summary>
	/// Linear scan; an empty list returns int.MaxValue.
	/// </summary>
	private int FindMinTargetHCInTieredSpenderData(List<TierSpenderData> tsd)
	{
		int min = int.MaxValue;
		foreach (TierSpenderData tierSpenderData in tsd)
		{
			if (tierSpenderData.targetHC < min)
			{
				min = tierSpenderData.targetHC;
			}
		}
		return min;
	}

	public void UpdateProgressbar()
	{
		// The spent label is updated even when no event is active.
		this.spentAmount.text = Main.Instance.PlayerInfo.stats.hardCurrencySpend.ToString();
		VIPEventData currentActiveVIPEventData = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
		if (currentActiveVIPEventData == null)
		{
			return;
		}
		int maxTargetHC = this.FindMaxTargetHCInTieredSpenderData(currentActiveVIPEventData.GetRewards(true).Values.ToList<TierSpenderData>());
		int minTargetHC = this.FindMinTargetHCInTieredSpenderData(currentActiveVIPEventData.GetRewards(true).Values.ToList<TierSpenderData>());
		// Spend is measured from the lowest tier, so all bar fractions below share the same
		// min-to-max span.
		int spentAboveMin = Main.Instance.PlayerInfo.stats.hardCurrencySpend - minTargetHC;
		List<TierSpenderData> allRewards = currentActiveVIPEventData.GetAllRewards().Values.ToList<TierSpenderData>();
		int nextTargetHC = allRewards[allRewards.Count - 1].targetHC;
		// Takes the upper target of the first consecutive pair in GetAllRewards where lower ≤
		// spend < upper, shifted by minTargetHC.
		for (int i = 0; i < allRewards.Count - 1; i++)
		{
			if (Main.Instance.PlayerInfo.stats.hardCurrencySpend >= allRewards[i].targetHC && Main.Instance.PlayerInfo.stats.hardCurrencySpend < allRewards[i + 1].targetHC)
			{
				nextTargetHC = allRewards[i + 1].targetHC;
				nextTargetHC -= minTargetHC;
				break;
			}
		}
		float barStartX = this.progressBarYellowForeground.transform.localPosition.x;
		// Example with tiers 0, 500, 1000 and 2000 and a spend of 700: the pair (500, 1000) gives
		// a next target of 1000, the yellow fill is 0.35, the remaining label reads 300 and the
		// grey fill is 0.5.
		float fillAmount = (float)spentAboveMin / (float)(maxTargetHC - minTargetHC);
		this.progressBarYellowForeground.fillAmount = fillAmount;
		Vector3 localPosition = this.requiredAmount.gameObject.transform.localPosition;
		// Places the remaining-amount label 10 units right of the yellow fill's end.
		localPosition.x = barStartX + fillAmount * UIUtil.GetWidth(this.progressBarYellowForeground) + 10f;
		this.requiredAmount.gameObject.transform.localPosition = localPosition;
		this.requiredAmount.text = (nextTargetHC - spentAboveMin).ToString();
		fillAmount = (float)nextTargetHC / (float)(maxTargetHC - minTargetHC);
		this.progressBarGreyForeground.fillAmount = fillAmount;
	}

	public void PopulateRewardItems()
	{
		VIPEventData currentActiveVIPEventData = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
		if (currentActiveVIPEventData == null)
		{
			return;
		}
		UIGrid grid = this.rewardRoot.GetComponent<UIGrid>();
		// Children are detached before Destroy for the same deferred-destroy reason as in
		// PopulateProgressBar.
		while (this.rewardRoot.transform.childCount > 0)
		{
			Transform child = this.rewardRoot.transform.GetChild(0);
			child.parent = null;
			UnityEngine.Object.Destroy(child.gameObject);
		}
		List<TierSpenderData> targetHCList = currentActiveVIPEventData.GetRewards(false).Values.ToList<TierSpenderData>();
		// Sorted by targetHC from highest to lowest, so the grid lists the top reward first.
		targetHCList.Sort(delegate (TierSpenderData a, TierSpenderData b)
		{
			return b.targetHC.CompareTo(a.targetHC);
		});
		int maxTargetHC = this.FindMaxTargetHCInTieredSpenderData(targetHCList);
		using (List<TierSpenderData>.Enumerator enumerator = targetHCList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				TierSpenderData reward = enumerator.Current;
				// Entries with a targetHC of 0 get no item.
				if (reward.targetHC != 0)
				{
					GameObject item = UnityEngine.Object.Instantiate(this.rewardItem) as GameObject;
					item.SetActive(true);
					TierSpenderRewardItemUI itemUI = item.GetComponentInChildren<TierSpenderRewardItemUI>();
					itemUI.Data = reward;
					// Every entry that ties for the highest targetHC shows the top-reward badge.
					itemUI.SetVisibilityOfTopRewardBadge(reward.targetHC == maxTargetHC);
					item.transform.parent = this.rewardRoot.transform;
					item.transform.localPosition = new Vector3(0f, 0f, -2f);
					item.transform.localScale = Vector3.one;
				}
			}
		}
		// The grid is reset and repositioned only after all items are parented, so it lays out the
		// new children.
		grid.ResetGrid();
		grid.Reposition();
	}
}
