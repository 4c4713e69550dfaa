/*
 * Shows the end-of-event reward popup for a PVE event. It has three tabs (leaderboard prizes, a
 * live leaderboard and victory-point milestones) and a row of the rewards the player earned. Init
 * loads the event data, draws the current tab and lays out the earned items, whose icons arrive
 * through SetTextureAndAmount and OnAssetLoaded. The leaderboard tab runs a chain of server
 * callbacks: submit the score, fetch the player's rank, fetch the first six ranks, then fetch a
 * window around the player. This fills a fixed 25-slot list before PopulateLeaderboard draws it.
 * alreadyHereIndex, queryingRankAlready and the timed waitBeforeYouRetry flag, which Update
 * clears, decide whether a tab press redraws, waits or fetches again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.SoundManager;

public class PVERewardsScreen : NUIPopup
{
    private const float waitTimeInSeconds = 10f; // wait this much time before actually pulling new stats from the web
    private const string prizesTabName = "prizes";
    private const string LeaderboardTabName = "leaderboard";
    private const string milestonesTabName = "milestones";


    public UIMainButton mOkButton;
    public UILabel OKButtonText;

    /// <summary>
    /// Holds the no-internet popup while it is open; Update opens a new one only while this is
    /// null, and the popup's retry callback sets it back to null.
    /// </summary>
    private GlobalAssaultNickPopup noInternetPopup = null;

    /// <summary>
    /// Static, so it outlives any one instance of the screen; Init resets it to false and the
    /// leaderboard callbacks set it once a fetch completes, letting later visits inside the wait
    /// window reuse the cached rows.
    /// </summary>
    private static bool isLeaderboardDataFetchedAtleastOnce;

    /// <summary>
    /// Points at whichever list's UIGrid was filled last; ClearGrid and PopulateLeaderboard assign
    /// it, so one of them must run before ResetGrid and Reposition are called on it.
    /// </summary>
    private UIGrid grid;

    /// <summary>
    /// Fixed 25 slots: 0 to 5 hold the top six ranks and slots from 6 onward hold the window of
    /// ranks around the player; a slot still named "fix me" or with rank 0 is not drawn as a list
    /// row.
    /// </summary>
    private List<RDSWrapper.LeaderBoardPlayer> leaderBoardPlayers;
    /// <summary>
    /// Realtime at which the player last chose retry in the no-internet popup.
    /// </summary>
    private static float retryStartTime;
    
    private string pveEventName;
    private GlobalAssaultEventData pveEvent;

    public UIGrid rewardListPivot;
    public UIGrid leaderboardListPivot;
    public UnityEngine.GameObject rewardItem;
    public UnityEngine.GameObject prizeItem;
    public UnityEngine.GameObject leaderboardItem1;
    public UnityEngine.GameObject leaderboardItem2;
    public UnityEngine.GameObject leaderboardItemPlayer;

    public UnityEngine.GameObject input;
    public UnityEngine.GameObject inputForLeaderboard;
    public UnityEngine.GameObject tableText;

    public UISimpleButton prizeButton;
    public UISimpleButton leaderboardButton;
	public UISimpleButton milestoneButton;
    public UnityEngine.GameObject topRanker;
    public UnityEngine.GameObject spinner;
    public UILabel spinnerText;
    /// <summary>
    /// True while the leaderboard request chain is in flight; a leaderboard tab press during that
    /// time draws nothing new, and the chain's final callbacks clear it.
    /// </summary>
    private bool queryingRankAlready;
    private bool waitBeforeYouRetry;  // dont pull leaderboard stats too quickly
    /// <summary>
    /// waitTimer is the realtime at which the last score submission started and waitTarget the
    /// seconds after which Update clears waitBeforeYouRetry; both are static.
    /// </summary>
    private static float waitTimer;
    private static float waitTarget;
 
    /// <summary>
    /// Which tab is shown: 1 prizes, 2 leaderboard, 3 milestones; 0 forces the next
    /// RefreshTabContent call to redraw. A second press on the visible tab is ignored by comparing
    /// against this value.
    /// </summary>
    int alreadyHereIndex;

    public UILabel nameLabel;             
    public UnityEngine.GameObject itemsPivot;
    public UnityEngine.GameObject consumable;
    public UnityEngine.GameObject weapon;
    public UnityEngine.GameObject weaponParts;
    public UnityEngine.GameObject currency;
    public UnityEngine.GameObject mysteryBoxSpin;
    public UnityEngine.GameObject noRewardsTxt;
    public UnityEngine.GameObject RewardsGrp;
	public UILabel victoryPointsTxt;

    /// <summary>
    /// Both are set by Init and together choose which rank PopulateRewards uses to look up the
    /// earned reward.
    /// </summary>
    private bool isLeaderboardRewardGiven;
    private bool isConsolationPrizeGiven;

    private BundleHandle mBundleHandle = null;
    /// <summary>
    /// One entry per reward item drawn, pairing its GameObject with its texture path and amount so
    /// OnAssetLoaded can find where a loaded texture belongs.
    /// </summary>
    private List<ImageData> mAllItemImages = null;


    /// <summary>
    /// Only opens the window; callers follow with Init to supply the event, since every populate
    /// method returns early while pveEvent is null.
    /// </summary>
    public static PVERewardsScreen Open()
    {
        PVERewardsScreen screen = NUIWindow.Open<PVERewardsScreen>();
        return screen;
    }

    /// <summary>
    /// userInfo is matched against the three tab-name constants; any other value leaves the screen
    /// as it is.
    /// </summary>
    private void OnPressTab(UIBaseButton button, string buttonID, string userInfo)
    {
        RefreshTabContent(userInfo);
    }

	private void RefreshTabContent(string tabName) {
		if (pveEvent == null) {
			return;
		}
		switch (tabName) {
		case prizesTabName:
			if (alreadyHereIndex == 1) {
				return;
			}

			alreadyHereIndex = 1;
			// Leaving the leaderboard hides the spinner and clears the in-flight flag; rows that
			// arrive later are not drawn because PopulateLeaderboard checks the tab index.
			queryingRankAlready = false;
			spinner.SetActive(false);
			
			PopulatePrizes();
			RefreshTabVisual(tabName);
			break;
		case LeaderboardTabName:
			if (alreadyHereIndex == 2) {
				return;
			}

			// The index is set before the in-flight check, so pressing leaderboard during a fetch
			// marks it as the current tab and the pending chain draws it when the data arrives.
			alreadyHereIndex = 2;

			if (queryingRankAlready) {
				return;
			}

			// Inside the wait window after a completed fetch, the cached rows in
			// leaderBoardPlayers are redrawn without contacting the server.
			if (isLeaderboardDataFetchedAtleastOnce && waitBeforeYouRetry) {
				queryingRankAlready = false;
				spinner.SetActive(false);
				PopulateLeaderboard();
				RefreshTabVisual(tabName);
				return;
			}

			// Starts the chain SetScore, OnSetScore, GetRank, GetRankCallback, GetRange,
			// OnGetFirstSixRanks and, when needed, OnGetRankRange; the last step that runs clears
			// this flag and draws the table.
			queryingRankAlready = true;
			var bucketId = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;
			var playerName = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();
			Singleton<RDSWrapper>.Instance.SetScore(pveEvent.id, bucketId, playerName,
				Main.Instance.PlayerInfo.stats.victoryPointPerEvent, OnSetScore);

			// Opens a window of waitTimeInSeconds (10 s) of realtime from now; until Update clears
			// the flag, returning to this tab reuses the cached data once a fetch has completed.
			waitBeforeYouRetry = true;

			waitTimer = UnityEngine.Time.realtimeSinceStartup;
			waitTarget = waitTimeInSeconds;

            // Empties the prize or milestone list and shows the spinner while the server chain
            // runs.
            ClearGrid();
			ShowSpinner(Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_populating_leaderboard"));
			RefreshTabVisual(tabName);
			break;
		case milestonesTabName:
			if (alreadyHereIndex == 3)
                return;

			alreadyHereIndex = 3;
			queryingRankAlready = false;
			spinner.SetActive(false);
			PopulateMilestoneRewards();
			RefreshTabVisual(tabName);
			break;
		}
	}

    private void RefreshCurrentTab()
    {
        // Zeroing alreadyHereIndex before the call defeats RefreshTabContent's same-tab check, so
        // the current tab is rebuilt; with an index of 0 nothing is redrawn.
        if (alreadyHereIndex == 1)
        {
            alreadyHereIndex = 0;
            RefreshTabContent(prizesTabName);
        }
        else if (alreadyHereIndex == 2)
        {
            alreadyHereIndex = 0;
            RefreshTabContent(LeaderboardTabName);
        }
        else if (alreadyHereIndex == 3)
        {
            alreadyHereIndex = 0;
            RefreshTabContent(milestonesTabName);
        }
    }

    private void RefreshTabVisual(string tabName)
    {
        SetTabVisual(prizesTabName == tabName, prizeButton.gameObject);
        SetTabVisual(LeaderboardTabName == tabName, leaderboardButton.gameObject);
		SetTabVisual(milestonesTabName == tabName, milestoneButton.gameObject);
    }

    private void SetTabVisual(bool isSelected, UnityEngine.GameObject tab)
    {
        // Unselected tabs draw their border and glow sprites at 40% opacity.
        float tabAlpha = isSelected ? 1.0f : 0.4f;

        // SelectionGlow is optional, but Label1, Border and Glow are used without null checks, so
        // every tab needs those children.
        UnityEngine.GameObject tabGlow = Util.FindChildInHierarchy(tab, "SelectionGlow");
        if (tabGlow != null)
        {
            tabGlow.SetActive(isSelected);
        }

        UILabel tabLabel = Util.FindChildInHierarchy(tab, "Label1").GetComponent<UILabel>();
        UISprite tabBorderSprite = Util.FindChildInHierarchy(tab, "Border").GetComponent<UISprite>();
        UISprite tabButtonSprite = Util.FindChildInHierarchy(tab, "Glow").GetComponent<UISprite>();

        tabLabel.color = isSelected ? Main.Instance.Nui.colors.fontText : Main.Instance.Nui.colors.fontHeading1;

        tabBorderSprite.alpha = tabAlpha;
        tabButtonSprite.alpha = tabAlpha;
    }

    private void OnSetScore(bool success, RDSWrapper.ServerResult result)
    {
        var bucketId = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;
        var playerName = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();

        // Every slot is reset to its placeholder before the new fetch so rows from an earlier
        // fetch are not mixed in. The success flag is not read; the rank query follows every
        // SetScore response.
        leaderBoardPlayers.Clear();

        // use "fix me" name to denote that user has not got rank and name from server
        for (int i = 0; i < 25; i++)
        {
            leaderBoardPlayers.Add(new RDSWrapper.LeaderBoardPlayer((uint)i, "fix me", i));
        }

        Singleton<RDSWrapper>.Instance.GetRank(pveEvent.id, bucketId, playerName, GetRankCallback);


    }

     public void PopulateMilestoneRewards()
    {
         if (pveEvent == null)
         {
             return;
         }
        ClearGrid();
		// Sorted by targetVP in descending order; for example, milestones at 100, 500 and 1000 VP
		// are listed 1000, 500, 100.
		List<PVERewardData> rewardData = pveEvent.GetRewards().Values.ToList();
        rewardData.Sort((PVERewardData a, PVERewardData b) => b.targetVP.CompareTo(a.targetVP));
        // The highest Milestone target gets the top-reward badge; with no Milestone entries this
        // is double.MinValue and no row gets the badge.
        double targetMaxVP = FindMaxTargetVPInPVERewardData(rewardData);

        // Looked up from the player's VP for this event; its level is what each milestone is
        // compared with to mark it as reached.
        var rewards = Singleton<MissionManager>.Instance.GetPVERewardInfo(pveEvent.id,Main.Instance.PlayerInfo.stats.victoryPointPerEvent);
        if (rewards == null)
        {
            HdDebug.Error("ERROR. rewards are null in PVERewardsScreen");
            return;
        }
        foreach (PVERewardData reward in rewardData)
        {

            if (reward.targetVP == 0 || reward.rewardType != "Milestone")
            {
                continue;
            }

            UnityEngine.GameObject listItem = (UnityEngine.Object.Instantiate(rewardItem) as UnityEngine.GameObject);
            listItem.SetActive(true);

            PVERewardItemUI itemUi = listItem.GetComponentInChildren<PVERewardItemUI>();
            itemUi.Data = reward;
            // A milestone counts as reached when the player's reward level is at least its own, so
            // level 3 marks the milestones with levels 1 to 3.
            itemUi.isRewardAchieved = rewards.level >= reward.level;
            itemUi.SetVisibilityOfTopRewardBadge(reward.targetVP == targetMaxVP);

            listItem.transform.parent = rewardListPivot.transform;
            listItem.transform.localPosition = new UnityEngine.Vector3(0, 0, -2);
            listItem.transform.localScale = UnityEngine.Vector3.one;
        }

        // ClearGrid above pointed grid at the reward list's UIGrid; ResetGrid and Reposition lay
        // out the new items.
        grid.ResetGrid();
        grid.Reposition();
    }

    /// <summary>
    /// Besides emptying the reward list, it puts the panel into reward-list mode by hiding the
    /// leaderboard panel, the column header text and the top-ranker row.
    /// </summary>
    private void ClearGrid()
    {
        if (pveEvent == null)
        {
            return;
        }
        inputForLeaderboard.SetActive(false);
        input.SetActive(true);
        tableText.SetActive(false);
        topRanker.SetActive(false);
        leaderboardListPivot.transform.parent.gameObject.SetActive(false);
        rewardListPivot.transform.parent.gameObject.SetActive(true);

        grid = rewardListPivot.GetComponent<UIGrid>();

        // Each child is detached before Destroy because Unity removes destroyed objects only at
        // the end of the frame; without detaching, childCount would never fall and the loop would
        // not end.
        while (rewardListPivot.transform.childCount > 0)
        {
            UnityEngine.Transform l = rewardListPivot.transform.GetChild(0);
            l.parent = null;
            UnityEngine.Object.Destroy(l.gameObject);
        }

    }
     public void PopulatePrizes()
    {
        if (pveEvent == null)
        {
            return;
        }
        ClearGrid();
        // Sorted by minRank in ascending order, so the prize for rank 1 comes first and is the
        // only one with the top badge.
        List<PVERewardData> rewardData = pveEvent.GetLeaderboardPrizes().Values.ToList();
        rewardData.Sort((PVERewardData a, PVERewardData b) =>
            a.minRank.CompareTo(b.minRank));

        for (int i = 0; i < rewardData.Count; i++)
        {
            PVERewardData reward = rewardData[i];
            // Only entries of type Leaderboard become rows.
            if (reward.rewardType != "Leaderboard")
            {
                continue;
            }

            UnityEngine.GameObject listItem = (UnityEngine.Object.Instantiate(prizeItem) as UnityEngine.GameObject);
            listItem.SetActive(true);

            PVELeaderboardPrizeItemUI itemUi = listItem.GetComponentInChildren<PVELeaderboardPrizeItemUI>();
            itemUi.Data = reward;
            itemUi.CanUsePanelsInChildren = false;
            itemUi.SetVisibilityOfTopRewardBadge(reward.minRank == 1);

            listItem.transform.parent = rewardListPivot.transform;
            listItem.transform.localPosition = new UnityEngine.Vector3(0, 0, -2);
            listItem.transform.localScale = UnityEngine.Vector3.one;
        }

        grid.ResetGrid();
        grid.Reposition();

    }
    
         public void PopulateLeaderboard()
    {
        if (pveEvent == null)
        {
            return;
        }
        // Server callbacks can arrive after the player has moved to another tab; the data then
        // stays in leaderBoardPlayers but is not drawn.
        if (alreadyHereIndex != 2)
        {
            return;
        }

        // Switches the panel to leaderboard mode, the reverse of what ClearGrid sets.
        rewardListPivot.transform.parent.gameObject.SetActive(false);
        leaderboardListPivot.transform.parent.gameObject.SetActive(true);
        tableText.SetActive(true);
        grid = leaderboardListPivot.GetComponent<UIGrid>();

        while (leaderboardListPivot.transform.childCount > 0)
        {
            UnityEngine.Transform l = leaderboardListPivot.transform.GetChild(0);
            l.parent = null;
            UnityEngine.Object.Destroy(l.gameObject);
        }
    

        inputForLeaderboard.SetActive(true);
        input.SetActive(false);

        // Slot 0, the current first place, goes into the separate topRanker row instead of the
        // list, so the loop below starts at 1.
        LeaderboardItemUI itemUi = topRanker.GetComponent<LeaderboardItemUI>();
        itemUi.Initialize(leaderBoardPlayers[0].Rank, leaderBoardPlayers[0].Name, leaderBoardPlayers[0].Score);
        topRanker.SetActive(true);

        UnityEngine.GameObject listItem = null;
        for (int i = 1; i < leaderBoardPlayers.Count; ++i)
        {
            // Slots still holding placeholders or rank 0 were never filled and are left out, so
            // fewer than 24 rows can appear.
            if (leaderBoardPlayers[i].Name == "fix me")
            {
                continue;
            }

            if (leaderBoardPlayers[i].Rank == 0)
            {
                continue;
            }

            string playerName = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();
            // The player's own row, found by nickname, uses the highlighted prefab; the other rows
            // alternate prefabs by slot parity to stripe the list.
            if(leaderBoardPlayers[i].Name == playerName)
            {
                listItem = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(leaderboardItemPlayer);
            }
            else if (i % 2 == 0)
            {
                listItem = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(leaderboardItem2);
            }
            else
            {
                listItem = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(leaderboardItem1);
            }

            itemUi = listItem.GetComponent<LeaderboardItemUI>();
            itemUi.Initialize(leaderBoardPlayers[i].Rank, leaderBoardPlayers[i].Name, leaderBoardPlayers[i].Score);

            listItem.SetActive(true);

            listItem.transform.parent = leaderboardListPivot.transform;
            listItem.transform.localPosition = new UnityEngine.Vector3(0, 0, -2);
            listItem.transform.localScale = UnityEngine.Vector3.one;
        }

        grid.ResetGrid();
        grid.Reposition();
    }
    private void GetRankCallback(bool success, long rank)
    {
        if (success)
        {
            // update player rank
            Main.Instance.PlayerInfo.stats.SetGlobalAssaultRank(rank);
            // Saved to player info because OnGetFirstSixRanks and PopulateRewards read the rank
            // back from there.
            Main.Instance.PlayerInfo.Save();
            // For now, slot 6 holds the player's own row. It is later overwritten by the rank
            // window, or hidden again when the board is too small or the window comes back empty.
            leaderBoardPlayers[6].Rank = rank;
            leaderBoardPlayers[6].Name = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();
            leaderBoardPlayers[6].Score = Main.Instance.PlayerInfo.stats.victoryPointPerEvent;

            var bucketId = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;
            // Requests ranks 0 through 5, the first six places, for slots 0 to 5.
            Singleton<RDSWrapper>.Instance.GetRange(pveEvent.id, bucketId, 0, 5, OnGetFirstSixRanks);
        }
        else
        {
            // On failure the spinner stays visible and shows a connection error.
            spinnerText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_cannot_connect_to_server");
        }
    }

    private void OnGetFirstSixRanks(bool success, List<RDSWrapper.LeaderBoardPlayer> playerList)
    {
        int num = 0;
        if (success)
        {
            // Copies playerList.Count entries into the slots from 0 onward.
            num = playerList.Count;
            for (int i = 0; i < num; i++)
            {
                leaderBoardPlayers[i].Rank = playerList[i].Rank;
                leaderBoardPlayers[i].Name = playerList[i].Name;
                leaderBoardPlayers[i].Score = playerList[i].Score;
            }

            // With fewer than six players, the whole board fits in the top block, so no window
            // around the player is fetched and slot 6 is hidden.
            if (num < 6)
            {
                queryingRankAlready = false;
                spinner.SetActive(false);
                leaderBoardPlayers[6].Name = "fix me";
                isLeaderboardDataFetchedAtleastOnce = true;
                PopulateLeaderboard();
            }
            else
            {
                long myRank, lowerLimit;
                myRank = Main.Instance.PlayerInfo.stats.GetGlobalAssaultRank();
                // The window starts five places above the player but never overlaps the top six.
                // Rank 20 gives ranks 15 to 25, while any rank below 12 gives 6 to 16.
                lowerLimit = myRank < 12 ? 6 : myRank - 5;

                var bucketId = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;
                // The returned entries fill the slots from 6 onward, up to eleven of them, ending
                // by slot 16 of the 25.
                Singleton<RDSWrapper>.Instance.GetRange(pveEvent.id, bucketId, lowerLimit, lowerLimit + 10, OnGetRankRange);

            }
        }
        else
        {
            spinnerText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_cannot_connect_to_server");
            queryingRankAlready = false;
        }

    }

    private void OnGetRankRange(bool success, List<RDSWrapper.LeaderBoardPlayer> playerList)
    {
        if (success)
        {
            // An empty window hides slot 6, which otherwise still holds the player's own row from
            // GetRankCallback.
            if (playerList.Count == 0)
            {
                leaderBoardPlayers[6].Name = "fix me";
            }
            for (int i = 0; i < playerList.Count; i++)
            {
                leaderBoardPlayers[6 + i].Rank = playerList[i].Rank;
                leaderBoardPlayers[6 + i].Name = playerList[i].Name;
                leaderBoardPlayers[6 + i].Score = playerList[i].Score;
            }

            queryingRankAlready = false;
            spinner.SetActive(false);
            isLeaderboardDataFetchedAtleastOnce = true;
            PopulateLeaderboard();
        }
        else
        {
            spinnerText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_cannot_connect_to_server");
            queryingRankAlready = false;
        }
    }

    private double FindMaxTargetVPInPVERewardData(List<PVERewardData> rewardData)
    {
        // Only Milestone entries count; an empty or milestone-free list returns double.MinValue.
        double maxVPTargetVP = double.MinValue;

        foreach (PVERewardData reward in rewardData)
        {
            if (reward.rewardType == "Milestone" && reward.targetVP > maxVPTargetVP)
            {
                maxVPTargetVP = reward.targetVP;
            }
        }
        return maxVPTargetVP;
    }

    private double FindMinTargetVPInPVERewardData(List<PVERewardData> rewardData)
    {
        // Every entry counts regardless of type; an empty list returns double.MaxValue.
        double minTargetVP = double.MaxValue;

        foreach (PVERewardData reward in rewardData)
        {
            if (reward.targetVP < minTargetVP)
            {
                minTargetVP = reward.targetVP;
            }
        }
        return minTargetVP;
    }

    private void ShowSpinner(string msg)
    {
        spinnerText.text = msg;
        spinner.SetActive(true);
    }

    /// <summary>
    /// Fills the earned-rewards section: a title, the VP total, and a row of reward items placed
    /// left to right with spacing that depends on the item type.
    /// </summary>
    private void PopulateRewards()
    {
		if (nameLabel != null && pveEvent != null)
		{
			nameLabel.text = pveEvent.eventType + " " + Singleton<HdLocalizationManager>.Instance.Localize("loc_complete");
		}

		if (mAllItemImages == null)
		{
			mAllItemImages = new List<ImageData>();
		}
        // The level-up sting plays here, ahead of the pveEvent check below.
        ISoundEffect congratSFX = SoundManager.Instance.GetEffect("STING_levelup");
        if (congratSFX != null)
        {
            congratSFX.Play();
            congratSFX.Dispose();
        }

        if (pveEvent == null)
        {
            return;
        }

		if (victoryPointsTxt != null)
		{
			// The format string "{0:0}" rounds to a whole number, so 1234.6 shows as 1235.
			victoryPointsTxt.text = string.Format("{0:0}", Main.Instance.PlayerInfo.stats.victoryPointPerEvent);
		}

		PVERewardData rewardData = null;
		// No reward is shown unless Init said a leaderboard reward was given. A consolation prize
		// is looked up with rank -1; otherwise the player's saved rank is used.
		if (isLeaderboardRewardGiven) {
			if (isConsolationPrizeGiven) {
				rewardData = Singleton<MissionManager>.Instance.GetPVERewardInfoFromRank(-1,
                    pveEvent.id);
			} else {
				rewardData = Singleton<MissionManager>.Instance.GetPVERewardInfoFromRank(
					Main.Instance.PlayerInfo.stats.GetGlobalAssaultRank(),
                    pveEvent.id);
			}
		} else {
			rewardData = null;
		}

		if (rewardData != null)
		{
			if (noRewardsTxt != null)
			{
				noRewardsTxt.SetActive(false);
			}

			if (OKButtonText != null)
			{
				OKButtonText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_mysterybox_button_claim");
			}

			if (RewardsGrp != null)
			{
				RewardsGrp.SetActive(true);
			}
			
			Dictionary<string, int> allRewards = rewardData.GetRewards();

			// After each key, itemPositionOffset.x grows by offsetInc: 350 for currency, 600 for
			// weapons, parts and spins, and 150 for consumables. For example, a currency and then
			// a consumable sit at x 0 and 350, and the next item at 500.
			UnityEngine.Vector3 itemPositionOffset = UnityEngine.Vector3.zero;
			float offsetInc = 0;

            mAllItemImages.Clear();

			while (itemsPivot.transform.childCount > 0)
			{
				UnityEngine.Transform child = itemsPivot.transform.GetChild(0);
				child.parent = null;
				UnityEngine.Object.Destroy(child.gameObject);
			}

			UnityEngine.GameObject item = null;
			foreach (var kvp in allRewards)
			{
				// The mysteryBoxSpin entry is never drawn on its own; it is shown only in place of
				// a weapon the player already owns or has all parts for.
				if (kvp.Key == "mysteryBoxSpin")
					continue;
				
				var shopItem = Main.Instance.ShopData.GetStoreItem(kvp.Key) as CommonShopItem;

				// Keys with no store item are treated as currency. The icon is a glyph from the
				// currency font and the label shows the amount.
				if (shopItem == null)
				{
					item = (UnityEngine.Object.Instantiate(currency) as UnityEngine.GameObject);
					offsetInc = 350;
					item.SetActive(true);

					UnityEngine.GameObject iconObj = HdGameObjectUtils.FindChildRecursively(item, "icon");
					if (iconObj != null)
					{
						UILabel icon = iconObj.GetComponentInChildren<UILabel>();
						if (icon != null)
						{
							icon.text = UIUtil.FormatCurrencyIconFromFont(kvp.Key);
						}
					}

					UnityEngine.GameObject nameObj = HdGameObjectUtils.FindChildRecursively(item, "Name");
					if (nameObj != null)
					{
						UILabel name = nameObj.GetComponentInChildren<UILabel>();
						if (name != null)
						{
							name.text = kvp.Value.ToString();
						}
					}

					item.SetActive(true);

					item.transform.parent = itemsPivot.transform;
					item.transform.localPosition = itemPositionOffset;
					item.transform.localScale = UnityEngine.Vector3.one;
				}

				
				// Spin items get no texture request; every other shop item does.
				bool textureAssetDownloaded = true;
				if (shopItem != null)
				{
					item = null;

					if (shopItem is WeaponShopItem)
					{
						// An owned or fully collected weapon is replaced by mystery box spins.
						// Otherwise a value of 0 shows the whole weapon and a positive value shows
						// that many parts.
						if (shopItem.IsBought() || shopItem.IsAllPartsCollected())
						{
							if (allRewards.ContainsKey("mysteryBoxSpin"))
							{
								item = (UnityEngine.Object.Instantiate(mysteryBoxSpin) as UnityEngine.GameObject);
								offsetInc = 600;
								textureAssetDownloaded = false;
								item.SetActive(true);

								UnityEngine.GameObject nameObj = HdGameObjectUtils.FindChildRecursively(item, "Name");
								if (nameObj != null)
								{
									UILabel name = nameObj.GetComponent<UILabel>();
									name.text = string.Format("x{0} {1}", allRewards["mysteryBoxSpin"].ToString(),
										Singleton<HdLocalizationManager>.Instance.Localize("loc_mystery_box_spin"));
								}
							}
							else
							{
                                UnityEngine.Debug.LogError("MysteryBoxSpin is not setup in the xml for : " + kvp.Key);                               
							}
						}
						else if (kvp.Value == 0)
						{
							item = (UnityEngine.Object.Instantiate(weapon) as UnityEngine.GameObject);
							offsetInc = 600;
							UnityEngine.GameObject nameObj = HdGameObjectUtils.FindChildRecursively(item, "Name");
							if (nameObj != null)
							{
								UILabel name = nameObj.GetComponent<UILabel>();
								name.text = shopItem.name;
							}
						}
						else if (kvp.Value > 0)
						{
							item = (UnityEngine.Object.Instantiate(weaponParts) as UnityEngine.GameObject);
							offsetInc = 600;

							UnityEngine.GameObject nameObj = HdGameObjectUtils.FindChildRecursively(item, "Name");
							if (nameObj != null)
							{
								UILabel name = nameObj.GetComponent<UILabel>();
								name.text = shopItem.name;
							}

							nameObj = HdGameObjectUtils.FindChildRecursively(item, "PartCount");
							if (nameObj != null)
							{
								UILabel name = nameObj.GetComponent<UILabel>();
								name.text = string.Format("x{0}", kvp.Value.ToString());
							}
						}
					}
					else
					{
						item = (UnityEngine.Object.Instantiate(consumable) as UnityEngine.GameObject);
						offsetInc = 150;
					}
					
					if (item != null)
					{
						item.SetActive(true);
						item.transform.parent = itemsPivot.transform;
						item.transform.localPosition = itemPositionOffset;
						item.transform.localScale = UnityEngine.Vector3.one;

						if (textureAssetDownloaded)
						{
							SetTextureAndAmount(item, shopItem, kvp.Value);
						}
					}
				}
				// This runs for every key except mysteryBoxSpin, including keys that produced no
				// item, and uses the most recent offsetInc.
				itemPositionOffset.x = itemPositionOffset.x + offsetInc;
			}
		}
		else
		{
			// With no reward, the item row is emptied, the no-rewards text is shown and the button
			// reads OK instead of claim.
			if (noRewardsTxt != null)
			{
				noRewardsTxt.SetActive(true);
			}

			if (OKButtonText != null)
			{
				OKButtonText.text = Singleton<HdLocalizationManager>.Instance.Localize("generic_ok");
			}

			while (itemsPivot.transform.childCount > 0)
			{
				UnityEngine.Transform child = itemsPivot.transform.GetChild(0);
				child.parent = null;
				UnityEngine.Object.Destroy(child.gameObject);
			}

			if (RewardsGrp != null)
			{
				RewardsGrp.SetActive(false);
			}
		}
    }

	/// <summary>
	/// Records the item, then starts loading its texture. Weapons download and call OnAssetLoaded
	/// later; other items load from Resources and call it at once.
	/// </summary>
	private void SetTextureAndAmount(UnityEngine.GameObject go, BaseShopItem item, int amount)
	{
		mAllItemImages.Add(new ImageData(go, item.imageTexturePath, amount, item));

		if (mBundleHandle != null)
		{
			mBundleHandle.Release();
			mBundleHandle = null;
		}
		if (string.IsNullOrEmpty(item.imageTexturePath))
			return;

        // The entry used is the first recorded one whose path is contained in this item's path,
        // which can be an earlier item sharing that texture.
        ImageData textureImageData = mAllItemImages.Find(
            delegate(ImageData m)
            {
                return !string.IsNullOrEmpty(m.imagePath) && item.imageTexturePath.Contains(m.imagePath);
            });

		if (textureImageData != null)
		{
			UITexture icon = textureImageData.currentGameObject.GetComponentInChildren<UITexture>();
			if (icon != null && !string.IsNullOrEmpty(item.imageTexturePath))
			{
				if (item is WeaponShopItem)
				{
					ItemTextureDownload itemDownload = ItemTextureDownload.SetTexture(item, icon, Util.GetParent(icon.gameObject), true, string.Empty);
					if (itemDownload != null)
					{
						itemDownload.SetCallBack(OnAssetLoaded);
					}
				}
				else
				{
					OnAssetLoaded(UnityEngine.Resources.Load (item.imageTexturePath), item.imageTexturePath);
				}
			}
		}
	}

    /// <summary>
    /// Finds the reward item by checking whether the loaded file path contains its recorded path,
    /// then applies the texture and either the bounce-in animation or the amount label.
    /// </summary>
    private void OnAssetLoaded(UnityEngine.Object asset, string filePath)
    {
        HdDebug.Assert(asset != null, string.Format("Cannot load object {0}", filePath));

        ImageData imageData = mAllItemImages.Find(
            delegate(ImageData m)
            {
                return !string.IsNullOrEmpty(m.imagePath) && filePath.Contains(m.imagePath);
            });

        if (imageData != null && imageData.currentGameObject != null)
        {
            UITexture icon = imageData.currentGameObject.GetComponentInChildren<UITexture>();
            if (icon != null)
            {
                UIUtil.SetTexture(icon, asset as UnityEngine.Texture);
                icon.color = UnityEngine.Color.white;
                icon.MakePixelPerfect();

                if (imageData.baseShopItem is WeaponShopItem)
                {
                    UnityEngine.Vector3 desiredScale = new UnityEngine.Vector3(UIUtil.GetWidth(icon), UIUtil.GetHeight(icon), 1f);
                    // Weapon icons bounce in from twice their natural width and height down to
                    // natural size over one second, unaffected by Time.timeScale.
                    TweenScale tweenScale = TweenScale.Begin(icon.gameObject, 1f, desiredScale);
                    tweenScale.to = desiredScale;
                    tweenScale.from = new UnityEngine.Vector3(UIUtil.GetWidth(icon) * 2, UIUtil.GetHeight(icon) * 2, 1f);
                    tweenScale.method = UITweener.Method.BounceIn;
                    tweenScale.ignoreTimeScale = true;
                }
                else
                {
                    UILabel amount = imageData.currentGameObject.GetComponentInChildren<UILabel>();
                    // Other items show "x" and the amount, such as x5; an amount of 0 leaves the
                    // label empty.
                    if (imageData.amount > 0)
                    {
                        amount.text = string.Format("x{0}", imageData.amount);
                    }
                    else
                    {
                        amount.text = string.Empty;
                    }
                }
            }
        }
    }

    // Use this for initialization
    void Awake()
    {
		// Each tab's GameObject name is registered with its click delegate; RefreshTabContent
		// reacts only to the three tab-name constants.
		prizeButton.SetDelegateForButtonClicked(OnPressTab, prizeButton.gameObject.name);
        leaderboardButton.SetDelegateForButtonClicked(OnPressTab, leaderboardButton.gameObject.name);
        milestoneButton.SetDelegateForButtonClicked(OnPressTab, milestoneButton.gameObject.name);

        // Filled with 25 placeholder slots up front so the server callbacks can write by index
        // without growing the list.
        leaderBoardPlayers = new List<RDSWrapper.LeaderBoardPlayer>(25);
        // use "fix me" name to denote that user has not got rank and name from server
        for (int i = 0; i < 25; i++)
        {
            leaderBoardPlayers.Add(new RDSWrapper.LeaderBoardPlayer((uint)i, "fix me", i));
        }
    }


    void Start()
    {
        // Returns at once while pveEvent is null; after Init has set the index to 1, it switches
        // to prizes only if another tab is current by then.
        RefreshTabContent(prizesTabName);
        mOkButton.onClick += OnOkButtonPressed;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
    }
   public void Init(string eventName,bool isLeaderboardRewardP = false,bool isConsolationPrizeP = false)
    {
        isLeaderboardRewardGiven = isLeaderboardRewardP;
        isConsolationPrizeGiven = isConsolationPrizeP;
        pveEventName = eventName;
        // Every populate method depends on this lookup; for an unknown name it stays null and they
        // all return early, leaving the assert as the only signal.
        pveEvent = Singleton<MissionManager>.Instance.GetPVEEventData(pveEventName);
		// Index 1 plus RefreshCurrentTab draws the prizes tab; resetting the static fetch flag
		// makes the leaderboard fetch again for this event.
		alreadyHereIndex = 1;
		isLeaderboardDataFetchedAtleastOnce = false;

		HdDebug.Assert(pveEvent != null," PVE Reward Screen is trigged with name :"+ pveEventName + " but its not found in xml");
		
		spinner.SetActive(false);
        RefreshCurrentTab();
		PopulateRewards();
    }
    // Update is called once per frame
    void Update()
    {
		// Nothing below runs while bundles load, game data is incomplete or another popup is open,
		// and that includes the wait-window expiry check.
		if (BundleManager.Instance.IsBusy() || !Main.Instance.Data.IsFullyLoaded)
			return;

		int popups = Main.Instance.Nui.GetActivePopupsCount();
		
		if (popups > 0)
			return;
		
		if (!Singleton<InternetReachability>.Instance.Reachable)
		{
			// A new popup opens only after the previous one has been dismissed and its reference
			// cleared.
			if ((UnityEngine.Time.realtimeSinceStartup - retryStartTime > 2 || noInternetPopup == null))
			{
				if(noInternetPopup == null)
				{
					noInternetPopup = GlobalAssaultNickPopup.Open();
					noInternetPopup.onSuccessRegistration = null; //don't actually close current popup if success
					// The first callback closes the popup and goes to the home screen; the second
					// closes it, clears the reference and records the retry time.
					noInternetPopup.Init(
						() =>
						{
							noInternetPopup.Close();
							Main.Instance.Nui.OpenHomeScreen();
						},
						true,
						() =>
						{
							noInternetPopup.Close();
							noInternetPopup = null;
							retryStartTime = UnityEngine.Time.realtimeSinceStartup;
						} 
						,Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_no_internet"),
						Singleton<HdLocalizationManager>.Instance.Localize("loc_no_internet"));
				}
			}
		}
		// Once 10 seconds of realtime have passed since the last score submission, the next
		// leaderboard tab visit submits the score and fetches again.
		if (UnityEngine.Time.realtimeSinceStartup - waitTimer > waitTarget)
		{
			waitTimer = 0;
			waitBeforeYouRetry = false;	
		}

	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
        //if user returns to home screen before populating rewards, then set furyenergybar of HomeOverlapped to false
        HomeOverlay homeOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
        if (homeOverlay != null)
        {
            homeOverlay.SetVisibilityOfFuryEnergyBar(false);
        }

	}

	protected void OnOkButtonPressed()
	{
		Close();
	}
}
