/*
 * Drives the Global Assault event home screen: header labels (fury cost, win streak, victory-point
 * multiplier and total, event countdown), a list of up to three weighted-random event missions,
 * and a tabbed panel that shows leaderboard prizes, the leaderboard or milestone rewards. The
 * selected tab lives in alreadyHereIndex (1 prizes, 2 leaderboard, 3 milestones).
 * RefreshTabContent does nothing for the tab already showing, so RefreshCurrentTab sets the index
 * to 0 first to force a redraw. Opening the leaderboard starts a chain of server callbacks
 * (SetScore, OnSetScore, GetRank, GetRankCallback, GetRange, OnGetFirstSixRanks, possibly a second
 * GetRange and OnGetRankRange). Each step fills the shared 25-row leaderBoardPlayers list before
 * PopulateLeaderboard draws it, while queryingRankAlready and a 10-second static timer hold back
 * overlapping or repeated queries. Update waits for data and popups, handles lost connectivity
 * with a popup, ticks the countdown and plays the win-streak animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class GlobalAssaultScreen : BaseHomeScreen
{
	/// <summary>
	/// Length in seconds of the window after a leaderboard query during which reopening the tab
	/// redraws the rows already held instead of querying again; copied into waitTarget when a query
	/// starts.
	/// </summary>
	private const float waitTimeInSeconds = 10.0f;
	public GameObject Left;
	public GameObject TopLeft;
	/// <summary>
	/// True from the moment a leaderboard query is sent until the chain ends or fails; choosing the
	/// prizes or milestones tab also clears it, so a later visit to the leaderboard may query
	/// again.
	/// </summary>
	private bool queryingRankAlready;
	/// <summary>
	/// Static, so the retry window survives the screen being reopened; holds realtimeSinceStartup
	/// at the start of the last query and is reset to 0 by Update once waitTarget seconds have
	/// passed.
	/// </summary>
	private static float waitTimer;
	private static float waitTarget;
	/// <summary>
	/// Set when a query starts and cleared by Update after waitTarget seconds; together with
	/// isLeaderboardDataFetchedAtleastOnce it decides whether the leaderboard tab reuses cached
	/// rows.
	/// </summary>
	private bool waitBeforeYouRetry = false;
	
	private GameObject homeOverlay;
	/// <summary>
	/// The nick popup shown by OnEnable or Update; Update treats null as "no popup open" when
	/// offline and opens a new one.
	/// </summary>
	private GlobalAssaultNickPopup noInternetPopup;
	private HomeOverlay _homeoverlayCached;
	/// <summary>
	/// Set by OnEnable when the network is unreachable, so the popup is opened from Update once
	/// data is loaded and no other popup is showing.
	/// </summary>
	private bool isSpecialCase = false;
	
	/// <summary>
	/// Static timestamp stamped when the offline popup's retry action runs; Update compares against
	/// it in 2-second steps.
	/// </summary>
	private static float retryStartTime = 0f;
	
	// Center label
	public UILabel eventTitle;
	
	// Center info
	public UILabel time;
	public UILabel seconds;
	public UILabel furySpendInfo;
	public UILabel streakInfoCount;
	public UILabel victoryPointMultiplier;
	public UILabel victoryPointAmount;
	
	// Grids and list values
	public UIGrid missionListPivot;
	public UIGrid rewardListPivot;
	public UIGrid leaderboardListPivot;
	
	public GameObject missionItem;
	public GameObject rewardItem;
	public GameObject prizeItem;
	public GameObject leaderboardItem1;
	public GameObject leaderboardItem2;
	public GameObject leaderboardItemPlayer;
	
	public GameObject spinner;
	public GameObject spinnerCircle;
	
	public GameObject input;
	public GameObject inputForLeaderboard;
	public UILabel spinnerText;
	public UILabel premiumPrizesText;
	
	public GameObject topRanker;
	public GameObject tableText;
	
	// Buttons
	public UISimpleButton prizeButton;
	public UISimpleButton leaderboardButton;
	public UISimpleButton milestoneButton;
	public UIMainButton detailsButton;
	/// <summary>
	/// Static so cached leaderboard rows can be reused across openings of the screen; set only when
	/// a query chain finishes successfully.
	/// </summary>
	private static bool isLeaderboardDataFetchedAtleastOnce = false;

	/// <summary>
	/// Selected tab: 1 prizes, 2 leaderboard, 3 milestones; 0 means none, which makes the next
	/// RefreshTabContent redraw. Starts at 1 because Start draws the prizes.
	/// </summary>
	int alreadyHereIndex = 1;
	
	/// <summary>
	/// RefreshTabContent switches on these three strings and throws for any other value.
	/// </summary>
	const string prizesTabName = "prizes";
	const string LeaderboardTabName = "leaderboard";
	const string milestonesTabName = "milestones";
	
	/// <summary>
	/// The grid last filled: ClearGrid points it at the reward grid and PopulateLeaderboard at the
	/// leaderboard grid, and the populate methods lay it out through this field.
	/// </summary>
	private UIGrid grid;
	
	/// <summary>
	/// 25 rows filled by the server callbacks: rows 0 to 5 come from the top of the board, and row
	/// 6 onward holds the player and their neighbours. Rows still named "fix me" or with rank 0 are
	/// not drawn.
	/// </summary>
	private List<RDSWrapper.LeaderBoardPlayer> leaderBoardPlayers;
	
	public static GlobalAssaultScreen Open()
	{
		return NUIWindow.Open<GlobalAssaultScreen>();
	}
	
	public bool CanPopulateNewMissions { get; set; }
	
	/// <summary>
	/// Every tab button routes here with the tab name in userInfo.
	/// </summary>
	void OnPressTab(UIBaseButton button, string buttonID, string userInfo)
	{
		RefreshTabContent(userInfo);
	}
	
	/// <summary>
	/// Switches the panel to the named tab. Each case first sets the premium-prizes label, then
	/// returns early if that tab is already selected, so pressing the current tab again does not
	/// rebuild its content.
	/// </summary>
	void RefreshTabContent(string tabName)
	{

		switch (tabName) 
		{
		case prizesTabName:
			this.premiumPrizesText.enabled = true;
			
			if (alreadyHereIndex == 1)
			{
				return;
			}

			alreadyHereIndex = 1;
			
			RefreshTabVisual(tabName);
			queryingRankAlready = false;

			spinner.SetActive(false);		
			PopulatePrizes();
			
			break;
		case LeaderboardTabName:
			this.premiumPrizesText.enabled = false;

			if (alreadyHereIndex == 2)
			{
				return;
			}

			alreadyHereIndex = 2;
			

			RefreshTabVisual(tabName);
			// A query is already in flight; its callbacks will draw the board because
			// alreadyHereIndex is now 2, so only the tab visuals change.
			if (queryingRankAlready)
			{
				return;
			}
			// Within waitTimeInSeconds of the last query, the rows from that query are redrawn
			// without contacting the server.
			if (isLeaderboardDataFetchedAtleastOnce && waitBeforeYouRetry)
			{
				// let that SetScore from ServerResult run
				// dont query again for time being
				// else that first ranking does not matter out.
				queryingRankAlready = false;
				spinner.SetActive(false);		
				PopulateLeaderboard();
				return;
			}

			// Marked before sending so another tab press, or Update's reconnect check, does not
			// start a second chain.
			queryingRankAlready = true;
			
		{
				var eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();

				var bucketId = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;
				var nickName = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();

				// Submits the player's current victoryPointPerEvent under their nickname and
				// bucket; OnSetScore continues the chain with a rank request.
				Singleton<RDSWrapper>.Instance.SetScore(eventData.id, bucketId, nickName, Main.Instance.PlayerInfo.stats.victoryPointPerEvent, OnSetScore);
		}
			
			// Opens the 10-second window checked here and in Update.
			waitBeforeYouRetry = true;
			waitTimer = Time.realtimeSinceStartup;
			waitTarget = GlobalAssaultScreen.waitTimeInSeconds;

			// Empties the reward grid and hides the leaderboard grid, so only the spinner shows
			// until a callback calls PopulateLeaderboard or reports the connection error.
			ClearGrid();
			ShowSpinner( Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_populating_leaderboard"));

			break;
		case milestonesTabName:
			this.premiumPrizesText.enabled = false;

			if (alreadyHereIndex == 3)
			{
				return;
			}

			alreadyHereIndex = 3;

			RefreshTabVisual(tabName);
			queryingRankAlready = false;

			spinner.SetActive(false);		
			PopulateMilestoneRewards();

			break;
		default:
			// Reached only for a tab name other than the three constants.
			throw new System.NotImplementedException("Should'nt have come here ever");
		}

	}
	
	/// <summary>
	/// Highlights the tab named and dims the other two.
	/// </summary>
	void RefreshTabVisual(string tabName)
	{
		SetTabVisual(prizesTabName == tabName, prizeButton.gameObject);
		SetTabVisual(LeaderboardTabName == tabName, leaderboardButton.gameObject);
		SetTabVisual(milestonesTabName == tabName, milestoneButton.gameObject);
	}
	
	void SetTabVisual(bool isSelected, GameObject tab)
	{
		// Selected tab at full opacity, others at 0.4. The SelectionGlow child is optional, but
		// Label1, Border and Glow are looked up without a null check.
		float alpha = isSelected ? 1.0f : 0.4f;
		GameObject glow = Util.FindChildInHierarchy(tab, "SelectionGlow");
        if(glow != null)
			glow.SetActive(isSelected);

		UILabel label = Util.FindChildInHierarchy (tab, "Label1").GetComponent<UILabel>();
		UISprite border = Util.FindChildInHierarchy (tab, "Border").GetComponent<UISprite>();
		UISprite sprite = Util.FindChildInHierarchy(tab, "Glow").GetComponent<UISprite>();

		label.color = isSelected ? Main.Instance.Nui.colors.fontText : Main.Instance.Nui.colors.fontHeading1;
		border.alpha = alpha;
		sprite.alpha = alpha;
	}

	/// <summary>
	/// Puts the selection back on prizes and drops the sprite animation callback that OnEnable
	/// attaches again.
	/// </summary>
	private void OnDisable()
	{
		alreadyHereIndex = 1;
		paperFlySpriteAnimation.OnLastFrame = null;
	}
	
	/// <summary>
	/// Redraws whichever tab is selected: setting the index to 0 gets past RefreshTabContent's
	/// "already here" return.
	/// </summary>
	void RefreshCurrentTab()
	{
		if (alreadyHereIndex == 1) {
			alreadyHereIndex = 0;
			RefreshTabContent(prizesTabName);
		}
		else if (alreadyHereIndex == 2) {
			alreadyHereIndex = 0;
			RefreshTabContent(LeaderboardTabName);
		}
		else if (alreadyHereIndex == 3) {
			alreadyHereIndex = 0;
			RefreshTabContent(milestonesTabName);
		}
		
	}
	
	/// <summary>
	/// Second step of the leaderboard chain. It resets all 25 rows to "fix me" entries (rank and
	/// score equal to the row index) so names from an earlier query are not shown. It then asks for
	/// the player's rank, answered in GetRankCallback.
	/// </summary>
	void OnSetScore(bool success, RDSWrapper.ServerResult result)
	{
		
		GlobalAssaultEventData eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
		var bucketId = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;
		var nickName = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();
		
		leaderBoardPlayers.Clear();
		int i;
		for(i = 0; i < 25; i++)
		{
			leaderBoardPlayers.Add(new RDSWrapper.LeaderBoardPlayer((uint)i, "fix me", i));
		}
		Singleton<RDSWrapper>.Instance.GetRank (eventData.id, bucketId, nickName, GetRankCallback);
		
	}
	
	/// <summary>
	/// Wires the tab and details buttons and builds the 25 leaderboard rows before any callback can
	/// index into them. It records the starting win streak so Update can detect a change.
	/// </summary>
	void Awake ()
	{
		prizeButton.SetDelegateForButtonClicked(OnPressTab, prizeButton.gameObject.name);
		leaderboardButton.SetDelegateForButtonClicked(OnPressTab, leaderboardButton.gameObject.name);
		milestoneButton.SetDelegateForButtonClicked(OnPressTab, milestoneButton.gameObject.name);

		detailsButton.SetDelegateForButtonClicked(OnPressDetails, detailsButton.gameObject.name);

		leaderBoardPlayers = new List<RDSWrapper.LeaderBoardPlayer> (25);
		for(int i = 0; i < 25; i++) {
			leaderBoardPlayers.Add(new RDSWrapper.LeaderBoardPlayer((uint)i, "fix me", i));
		}
		spinner.SetActive(false);
		CanPopulateNewMissions = true;
		prevWinstreakCount = Main.Instance.PlayerInfo.stats.pveWinningStreak;
		// The four animations that Update plays together when the win streak changes: the scale of
		// each of the three labels plus the multiplier's colour.
		winstreakUpdateAnimList = new UIAnimationList(4);
		winstreakUpdateAnimList.Add(this.streakInfoCount.GetComponent<UIAnimationScaleAbsolute>());
		winstreakUpdateAnimList.Add(this.victoryPointMultiplier.GetComponent<UIAnimationScaleAbsolute>());
		winstreakUpdateAnimList.Add(this.victoryPointMultiplier.GetComponent<UIAnimationColor>());
		winstreakUpdateAnimList.Add(this.victoryPointAmount.GetComponent<UIAnimationScaleAbsolute>());

		if (this.fbInviteButton != null) {
			this.fbInviteButton.onClick = OnFbInviteButtonClicked;
		}
	}

	void OnPressDetails(UIBaseButton button, string buttonID, string userInfo)
    {
        VIPEventDetailPopUp.Open(true);
    }
	
	/// <summary>
	/// Draws the prizes tab once and fills the header labels; _homeOverlay is cached here so later
	/// handlers can reach it.
	/// </summary>
	void Start()
	{
		GlobalAssaultEventData eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
		TopLeft.SetActive(true);
		Left.SetActive(true);

		PopulatePrizes();

		_homeoverlayCached = _homeOverlay;
		_homeoverlayCached.SetVisibilityOfFuryEnergyBar(true);
		float furyPerPVE = Main.Instance.Settings.GetFloat ("fury_per_pve").Value;
		furySpendInfo.text = String.Format( "{0} {1} {2}", Singleton<HdLocalizationManager>.Instance.Localize("spend"), furyPerPVE, Singleton<HdLocalizationManager>.Instance.Localize("energy_to_play"));
		// A streak of 0 or less counts as 1 for the multiplier, which is capped by the event's
		// maxWinStreak (5 without event data). For example, a streak of 7 with maxWinStreak 5
		// shows a multiplier of 5, while the streak label still shows the raw 7.
		int curPVEWinningStreak = Main.Instance.PlayerInfo.stats.pveWinningStreak <= 0 ? 1 : Main.Instance.PlayerInfo.stats.pveWinningStreak;
		streakInfoCount.text = Main.Instance.PlayerInfo.stats.pveWinningStreak.ToString() ;
		if( eventData != null )
			victoryPointMultiplier.text = string.Format( "{0}", Mathf.Clamp( curPVEWinningStreak, 1, eventData.maxWinStreak) );
		else
			victoryPointMultiplier.text = string.Format( "{0}", Mathf.Clamp( curPVEWinningStreak, 1, 5) );
		
		victoryPointAmount.text = string.Format( "{0:0}", Main.Instance.PlayerInfo.stats.victoryPointPerEvent );
		if( eventData != null )
			eventTitle.text = eventData.eventType;
	}

	/// <summary>
	/// Each activation shows the robot view and fury bar, tries to reroll missions, and returns to
	/// the prizes tab. Setting the index to 1 here makes RefreshCurrentTab rebuild prizes whichever
	/// tab was open.
	/// </summary>
	protected override void OnActivate()
	{
		base.OnActivate();

		if (!(Home.instance.robocopView.gameObject.activeSelf)) {
			Home.instance.robocopView.gameObject.SetActive (true);
		}

		if (_homeoverlayCached != null)
		{
			_homeoverlayCached.SetVisibilityOfFuryEnergyBar(true);
		}

		PopulateMissionItems();
		alreadyHereIndex = 1;
		RefreshCurrentTab();
		// Cancels the pending first-show animation and stops any animation still running from
		// before.
		bAutoplayWinstreakAnimation = false;
		if( winstreakUpdateAnimList.IsPlaying() )
			winstreakUpdateAnimList.Stop();
		
	}
	
	/// <summary>
	/// Refreshes the same header labels as Start each time the screen is enabled, first with the
	/// default cap of 5 and then with the event's cap when event data exists.
	/// </summary>
	void OnEnable()
	{
		GlobalAssaultEventData eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
		if (_homeoverlayCached != null)
		{
			_homeoverlayCached.SetVisibilityOfFuryEnergyBar(true);
		}
		
		float furyPerPVE = Main.Instance.Settings.GetFloat ("fury_per_pve").Value;
		furySpendInfo.text = String.Format( "{0} {1} {2}", Singleton<HdLocalizationManager>.Instance.Localize("spend"), furyPerPVE, Singleton<HdLocalizationManager>.Instance.Localize("energy_to_play"));
		int curPVEWinningStreak = Main.Instance.PlayerInfo.stats.pveWinningStreak <= 0 ? 1 : Main.Instance.PlayerInfo.stats.pveWinningStreak;
		streakInfoCount.text = Main.Instance.PlayerInfo.stats.pveWinningStreak.ToString() ;
		
		victoryPointAmount.text = string.Format( "{0:0}", Main.Instance.PlayerInfo.stats.victoryPointPerEvent );
		victoryPointMultiplier.text = string.Format( "{0}", Mathf.Clamp( curPVEWinningStreak, 1, 5) );
		if( eventData != null )
		{
			eventTitle.text = eventData.eventType;
			victoryPointMultiplier.text = string.Format( "{0}", Mathf.Clamp( curPVEWinningStreak, 1, eventData.maxWinStreak) );
		}

		// Offline: the popup is deferred to Update. Online: the nick popup opens at once.
		if (!Singleton<InternetReachability>.Instance.Reachable)
		{
			isSpecialCase = true; 
		}
		else
		{
			noInternetPopup = GlobalAssaultNickPopup.Open();
		}

		// Hides the paper sprite and stops its animation when it reaches its last frame; Update
		// re-enables both each time the streak animation plays.
		paperFlySpriteAnimation.OnLastFrame = delegate () {
			paperFlySpriteAnimation.enabled = false;
			paperFlySprite.enabled = false;
			};
	}
	
	/// <summary>
	/// Runs nothing until bundles are idle and data is loaded, and pauses while any popup is open,
	/// so the steps below never stack popups.
	/// </summary>
	void Update()
	{
		if (BundleManager.Instance.IsBusy() || !Main.Instance.Data.IsFullyLoaded)
		{
			return; // nothing to do until data system is ready
		}
		
		var activePopups = Main.Instance.Nui.GetActivePopupsCount();

		if (activePopups > 0) {
			return;
		}

		if (isSpecialCase)
		{
			//special case when server is down or we are not reachable, but we still want to open this screen. Done only on first open
			noInternetPopup = GlobalAssaultNickPopup.Open();
			isSpecialCase = false;
			return;
		}

		if (!Singleton<InternetReachability>.Instance.Reachable)
		{
			// Opens the offline popup when none is held. Its first action closes it and leaves the
			// screen via the back action. Its retry action closes it, clears the field and stamps
			// retryStartTime, so the next frame opens a new one if still offline.
			if ((Time.realtimeSinceStartup - retryStartTime) > 2.0f || noInternetPopup == null) //After first error, every 2 seconds recheck
			{
				if (noInternetPopup == null)
				{
					noInternetPopup = GlobalAssaultNickPopup.Open();
					noInternetPopup.onSuccessRegistration = null;
					noInternetPopup.Init(
						() =>
						{
							noInternetPopup.Close();
							if (_homeoverlayCached != null)
							{
								_homeoverlayCached.PopAndExecuteBackButtonAction();
							}
						}, 
						true, 
						() => 
						{
						noInternetPopup.Close();
						noInternetPopup = null;
						retryStartTime = Time.realtimeSinceStartup; 
					},
						Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_no_internet"),
						Singleton<HdLocalizationManager>.Instance.Localize("loc_no_internet"));
				}
			}
		}
		else
		{
			// No query running, leaderboard selected and spinner still visible means the last
			// query failed. Setting the index to 0 lets RefreshTabContent run again, which queries
			// or, within the 10-second window, redraws cached rows.
			if (queryingRankAlready == false && alreadyHereIndex == 2 && spinner.gameObject.activeSelf == true) {
				//reget the data if we entered offline due to network fluctuation during the query and then came back online and want to see the leaderboard screen
				alreadyHereIndex = 0;
				RefreshTabContent(LeaderboardTabName);
			}
		}
		
		// Countdown shown as days:hours:minutes with seconds in a separate label; for example 1
		// day 3 h 5 m 9 s gives "01:03:05" and "09". With no valid event the screen backs out.
		if( Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData() != null && Singleton<MissionManager>.Instance.CheckIfSavedPVEEventIsValid())
		{
			var remainingTime = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData().GetRemainingTime();
			time.text = String.Format( "{0:00}:{1:00}:{2:00}", remainingTime.Days, remainingTime.Hours, remainingTime.Minutes);
			seconds.text = String.Format( "{0:00}", remainingTime.Seconds);

		}
		else if (_homeoverlayCached != null)
		{
			_homeoverlayCached.PopAndExecuteBackButtonAction();
		}
		// Ends the retry window so the next leaderboard visit queries the server.
		if (Time.realtimeSinceStartup - waitTimer > waitTarget)
		{
			waitTimer = 0;
			waitBeforeYouRetry = false;
		}




		// Plays once on the first frame after Awake unless OnActivate cancelled it, or whenever a
		// mission is current and the streak differs from the last seen value. A falling streak
		// animates the multiplier colour back to its start colour; otherwise it goes to red
		// (200/255, 0, 0).
		if( bAutoplayWinstreakAnimation || Singleton<MissionManager>.Instance.CurrentMission != null ) {
			int curWinstreak = Main.Instance.PlayerInfo.stats.pveWinningStreak;
			if( bAutoplayWinstreakAnimation || curWinstreak != prevWinstreakCount ) {
				paperFlySprite.enabled = true;
				paperFlySpriteAnimation.enabled = true;
				paperFlySpriteAnimation.Reset();
				
				UIAnimationColor colorAnim = victoryPointMultiplier.GetComponent<UIAnimationColor>();
				if( curWinstreak < prevWinstreakCount )
					colorAnim.to = colorAnim.from;
				else
					colorAnim.to = new Color(200.0f/255.0f, 0, 0, 1);

				winstreakUpdateAnimList.Play();
				prevWinstreakCount = curWinstreak;
				bAutoplayWinstreakAnimation = false;
			}
		}
	}
	
	
	/// <summary>
	/// The spinner stays up until a callback hides it; on failure only its text changes.
	/// </summary>
	private void ShowSpinner(string msg)
	{
		spinnerText.text = msg;
		spinner.SetActive( true );
	}

	/// <summary>
	/// Rolls up to three event missions and rebuilds the mission list. It runs only while
	/// CanPopulateNewMissions is true and clears that flag at the end, so it runs once per screen
	/// instance unless something outside sets it again.
	/// </summary>
	public void PopulateMissionItems() {

		if(CanPopulateNewMissions == false)
		{
			return;
		}

		UnityEngine.Transform t;
		// Each child is unparented before Destroy, because Unity destroys at end of frame and
		// childCount would otherwise never drop inside this loop.
		for (; missionListPivot.gameObject.transform.childCount > 0; )
		{
			t = missionListPivot.gameObject.transform.GetChild(0);
			t.parent = null;
			GameObject.Destroy(t.gameObject);
		}

		// First : collect only the missions with GO as class

	List<MissionData> allMissions = Main.Instance.Data.missions.Values.ToList();

		// The assert fires when the data holds no PVEEvent missions.
		List<MissionData> eventMissions = allMissions.FindAll(m => m.GetMissionClass() == MissionData.MissionClass.PVEEvent).ToList();
		HdDebug.Assert(eventMissions.Count != 0, "No Global Assault event is available.");

		int storyTier = Main.Instance.PlayerInfo.missions.storyTier;


		// Walks backwards so removing the current mission does not shift entries still to be
		// visited.
		for(int i = eventMissions.Count - 1; i >= 0; i--)
		{
			MissionData curMission = eventMissions[i];

			// hide if story was not unlocked to a desired stage which was set in tier level of mission
			if (curMission.tier > storyTier)
			{
					eventMissions.Remove(curMission);
					continue; //Stop filtering for this!
			}
			if (!Singleton<PackageDataManager>.Instance.IsPackageDownloadedForScene(eventMissions[i].scene_name))
				{
					eventMissions.Remove(curMission);
					continue; //Package of some scene was not downloaded, dont show
				}
			
			// While more than 4 candidates remain, missions of weight 15 or less are dropped. The
			// weight update below still runs on them.
			if(curMission.PVEMissionWeight <= 15.0f && eventMissions.Count > 4)
				eventMissions.Remove(curMission);
			
			// A negative weight becomes 2*i+50 (index 3 gives 56); a weight under 100 grows by 5
			// and is clamped to 1..100 (12 gives 17). Weights are written back into the shared
			// MissionData, so they keep rising across rolls.
			if(curMission.PVEMissionWeight < 0 )
				curMission.PVEMissionWeight = 2 * i + 50; // measn no weightage given from server
			else if(curMission.PVEMissionWeight < 100)
				curMission.PVEMissionWeight = Mathf.Clamp(curMission.PVEMissionWeight + 5.0f, 1.0f, 100.0f); // let's not demo the same missions
			
			
		}

		// Same list instance as eventMissions, not a copy.
		List<MissionData> eventMissionsToDecidePossibleUndisplayedEvents = eventMissions;
		List<MissionData> eventMissionsToDecidePossibleCompletedEvents = eventMissionsToDecidePossibleUndisplayedEvents.FindAll(m => !Main.Instance.PlayerInfo.missions.IsMissionCompleted(m.id)).ToList();
		// With 3 or fewer uncompleted candidates left, every candidate is removed from the
		// player's finished Global Assault list.
		if( eventMissionsToDecidePossibleCompletedEvents.Count <= 3)
		{
			//Player is done with everything on GA Event easily and he wants more challenge
			//So we remove all finished ones
			eventMissions = eventMissionsToDecidePossibleUndisplayedEvents;
			for(int i = 0; i < eventMissions.Count; i++)
			{
				Main.Instance.PlayerInfo.missions.RemoveFromFinishedGlobalAssaultMissionsList(eventMissions[i].id);
			}
		}
		
		
		// Pick 3 random ones
		List<MissionData> pickedMissionItems = new List<MissionData>();
		
		MissionData pickedMission;
		// Easy
		pickedMission = Util.RandomByWeights<MissionData>(eventMissions.ToDictionary(b => b, b => b.PVEMissionWeight));
		eventMissions.Remove(pickedMission);
		if (pickedMission != null){ pickedMissionItems.Add(pickedMission);}
		// Med
		pickedMission = Util.RandomByWeights<MissionData>(eventMissions.ToDictionary(b => b, b => b.PVEMissionWeight));
		eventMissions.Remove(pickedMission);
		if (pickedMission != null){ pickedMissionItems.Add(pickedMission);}
		// Hard
		pickedMission = Util.RandomByWeights<MissionData>(eventMissions.ToDictionary(b => b, b => b.PVEMissionWeight));
		eventMissions.Remove(pickedMission);
		if (pickedMission != null){ pickedMissionItems.Add(pickedMission);}
		
		// Instantiate UI items
		for(int i = pickedMissionItems.Count - 1; i >= 0; i--) 
		{
			GameObject go = GameObject.Instantiate(missionItem) as GameObject;
			
			go.SetActive(true);
			MissionItemUI mui = go.GetComponent<MissionItemUI>();
			if(mui != null) 
			{
				mui.MissionData = pickedMissionItems[i];
				mui.Difficulty = (Mission.Difficulty)i;
				mui.SetData();

			}
			
			go.transform.parent = missionListPivot.transform;
			go.transform.localPosition = new Vector3(0,0,-1);
			go.transform.localScale = Vector3.one;
			
		}
		
		missionListPivot.ResetGrid();
		missionListPivot.Reposition();
		
		CanPopulateNewMissions = false;
	}

	/// <summary>
	/// Lists milestone rewards from highest to lowest target VP, marking which ones the player has
	/// reached and badging the highest.
	/// </summary>
	public void PopulateMilestoneRewards()
	{
		var eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
		
		if(eventData == null)
			return;

		ClearGrid();

		List<PVERewardData> rewardList = eventData.GetRewards().Values.ToList();

		rewardList.Sort((PVERewardData a, PVERewardData b) => 
		                {
			return b.targetVP.CompareTo(a.targetVP);
		});

		var maxTargetVP = FindMaxTargetVPInPVERewardData(  rewardList );
		// Reward info for the player's current victory points; a milestone counts as achieved when
		// this is non-null and its level is at least the milestone's level (level 3 reaches levels
		// 1 to 3 but not 4).
		var localEventData = Singleton<MissionManager>.Instance.GetPVERewardInfo(eventData.id, Main.Instance.PlayerInfo.stats.victoryPointPerEvent);


		foreach (PVERewardData data in rewardList) {

			// Rows with no target or of any type other than "Milestone" are skipped.
			if ( data.targetVP == 0 || data.rewardType != "Milestone")
				continue;

			// Ignore unknown types

			GameObject go = GameObject.Instantiate(rewardItem) as GameObject;
			
			go.SetActive(true);
			PVERewardItemUI rewardItemUI = go.GetComponentInChildren<PVERewardItemUI>();
			rewardItemUI.Data = data;

			rewardItemUI.isRewardAchieved = (localEventData == null || (localEventData.level) < data.level) == false;

			// More than one row gets the badge if several share the highest target.
			rewardItemUI.SetVisibilityOfTopRewardBadge( data.targetVP == maxTargetVP ? true: false );
			
			go.transform.parent = rewardListPivot.transform;
			go.transform.localPosition = new Vector3(0,0,-2);
			go.transform.localScale = Vector3.one;
		}
		grid.ResetGrid();
		grid.Reposition();
		
	}
	
	/// <summary>
	/// Switches the panel to the reward grid, hides the leaderboard-only objects and destroys the
	/// current reward items (detached first, as in PopulateMissionItems).
	/// </summary>
	void ClearGrid()
	{
		inputForLeaderboard.SetActive (false);
		input.SetActive (true);
		
		topRanker.SetActive (false);
		tableText.SetActive (false);
		leaderboardListPivot.transform.parent.gameObject.SetActive (false);
		rewardListPivot.transform.parent.gameObject.SetActive (true);

		grid = rewardListPivot.GetComponent<UIGrid> ();

		for (; rewardListPivot.transform.childCount > 0; )
		{
			Transform t = rewardListPivot.transform.GetChild(0);
			t.parent = null;
			GameObject.Destroy(t.gameObject);
		}
	}
	
	/// <summary>
	/// Lists leaderboard prizes by ascending minRank; rows whose minRank is 1 get the top badge,
	/// and rows whose type is not "Leaderboard" are skipped.
	/// </summary>
	public void PopulatePrizes()
	{
		var eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
		
		if(eventData == null)
			return;

		ClearGrid ();

		List<PVERewardData> rewardList = eventData.GetLeaderboardPrizes().Values.ToList();

		rewardList.Sort((PVERewardData a, PVERewardData b) => 
        {
			return a.minRank.CompareTo(b.minRank);
        });

		for (int i = 0; i < rewardList.Count; i++) {

			PVERewardData data = rewardList[i];

			// Ignore unknown types
			if(data.rewardType != "Leaderboard")
				continue;
			
			GameObject go = GameObject.Instantiate(prizeItem) as GameObject;
			
			go.SetActive(true);

			PVELeaderboardPrizeItemUI rewardItemUI = go.GetComponentInChildren<PVELeaderboardPrizeItemUI>();
			rewardItemUI.Data = data;
			rewardItemUI.CanUsePanelsInChildren = false;
			rewardItemUI.SetVisibilityOfTopRewardBadge( data.minRank == 1 ? true : false);
			go.transform.parent = rewardListPivot.transform;
			go.transform.localPosition = new Vector3(0,0,-2);
			go.transform.localScale = Vector3.one;

		}

		grid.ResetGrid();
		grid.Reposition();

	}
	
	/// <summary>
	/// Callbacks can arrive after the player has switched tabs, so drawing happens only while the
	/// leaderboard tab is still selected.
	/// </summary>
	public void PopulateLeaderboard()
	{
		if (alreadyHereIndex != 2)
		{
            return;
		}
        var eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();

        if (eventData == null)
		{
			return;
		}

		rewardListPivot.transform.parent.gameObject.SetActive (false);
		leaderboardListPivot.transform.parent.gameObject.SetActive (true);
		
		grid = leaderboardListPivot.GetComponent<UIGrid> ();
		for (; leaderboardListPivot.transform.childCount > 0; )
		{
			Transform t = leaderboardListPivot.transform.GetChild(0);
			t.parent = null;
			GameObject.Destroy(t.gameObject);
		}

		inputForLeaderboard.SetActive (true);
		input.SetActive (false);

		var playerName = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();

		LeaderboardItemUI uiItem;
		// Row 0 goes in the separate topRanker widget; it and the table header show only when the
		// row has been filled.
		if (leaderBoardPlayers[0].Name != "fix me") {
			//we have data of firstTop
			uiItem = topRanker.GetComponent<LeaderboardItemUI>();
			uiItem.Initialize(leaderBoardPlayers[0].Rank, leaderBoardPlayers[0].Name, leaderBoardPlayers[0].Score);
			
			topRanker.SetActive(true);
			tableText.SetActive(true);

			// The share button appears only on the player's own row, matched by nickname, and only
			// while Facebook is enabled.
			if(leaderBoardPlayers[0].Name == playerName)
			{
				UISimpleButton fbShareButtonSimple = Util.FindChild(uiItem.gameObject, "FbShareButton").GetComponent<UISimpleButton>();
				bool isFbEnabled = Singleton<PluginManager>.Instance.Facebook.Enabled;
				fbShareButtonSimple.gameObject.SetActive(isFbEnabled);
				if(isFbEnabled) {
					fbShareButtonSimple.onClick = OnFbShareButtonClicked;
						}
			}

		} else {
			topRanker.SetActive(false);
			tableText.SetActive(false);
		}
		
		
		GameObject go = null;
		// Rows from 1 on: the player's row uses its own prefab with a share button, other rows
		// alternate two prefabs by index parity.
		for (int i = 1; i < leaderBoardPlayers.Count; i++)
		{
			if (leaderBoardPlayers[i].Name == "fix me" || leaderBoardPlayers[i].Rank == 0)
			{
				continue;
			}
			
			if (leaderBoardPlayers[i].Name == playerName)
			{
				go = GameObject.Instantiate(leaderboardItemPlayer) as GameObject;
				
				UISimpleButton fbShareButtonSimple = Util.FindChild(go, "FbShareButton").GetComponent<UISimpleButton>();
				bool isFbEnabled = Singleton<PluginManager>.Instance.Facebook.Enabled;
				fbShareButtonSimple.gameObject.SetActive(isFbEnabled);
				if(isFbEnabled) {
					fbShareButtonSimple.onClick = OnFbShareButtonClicked;
				}
				
				
			} 
			else if (i % 2 == 0 )
			{
				go = GameObject.Instantiate(leaderboardItem2) as GameObject;
			}
			else
			{
				go = GameObject.Instantiate(leaderboardItem1) as GameObject;
			}
			
			uiItem = go.GetComponent<LeaderboardItemUI>();
			uiItem.Initialize(leaderBoardPlayers[i].Rank, leaderBoardPlayers[i].Name, leaderBoardPlayers[i].Score);
			
			go.SetActive(true);
			go.transform.parent = leaderboardListPivot.transform;
			go.transform.localPosition = new Vector3(0, 0, -2);
			go.transform.localScale = Vector3.one;
		}
		
		grid.ResetGrid();
		grid.Reposition();
		
	}
	
	/// <summary>
	/// Highest targetVP among "Milestone" rows only; Double.MinValue when there are none.
	/// </summary>
	double FindMaxTargetVPInPVERewardData(List<PVERewardData> rewardData)
	{
		double maxTargetVP = Double.MinValue;
		foreach (PVERewardData data in rewardData) {
			if (data.rewardType == "Milestone") {
				if( data.targetVP > maxTargetVP ) {
					maxTargetVP = data.targetVP;
				}
			}
		}
		return maxTargetVP;
	}
	
	/// <summary>
	/// Lowest targetVP over every row regardless of type; double.MaxValue for an empty list.
	/// </summary>
	double FindMinTargetVPInPVERewardData(List<PVERewardData> rewardData)
	{
		double minTargetVP = double.MaxValue;
		foreach (PVERewardData data in rewardData) {
			if (data.targetVP < minTargetVP) {
				minTargetVP = data.targetVP;
			}
		}
		return minTargetVP;
	}
	
	/// <summary>
	/// On success, saves the rank, puts the player into row 6 and requests ranks 0 to 5. On failure
	/// the spinner remains showing an error, and Update's reconnect check can retry.
	/// </summary>
	void GetRankCallback (bool success, long rank)
	{
		// if response fails, server is busy, keep trying after timeout
		if (success) 
		{
			Main.Instance.PlayerInfo.stats.SetGlobalAssaultRank(rank);
			Main.Instance.PlayerInfo.Save();

			leaderBoardPlayers[6].Rank = rank;
			leaderBoardPlayers[6].Name = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();
			leaderBoardPlayers[6].Score = Main.Instance.PlayerInfo.stats.victoryPointPerEvent;
			
			GlobalAssaultEventData eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
			var bucketId = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;

			Singleton<RDSWrapper>.Instance.GetRange(eventData.id, bucketId, 0, 5, OnGetFirstSixRanks);
		}
		else
		{
			queryingRankAlready = false;
			spinnerText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_cannot_connect_to_server");
		}
	}
	
	/// <summary>
	/// Copies the returned rows into the start of the list. Fewer than 6 means the board is small:
	/// row 6 is cleared and the board drawn. Otherwise a window around the player is fetched: rank
	/// 40 asks for 35 to 45, and any rank under 12 asks for 6 to 16 so it does not overlap the top
	/// six.
	/// </summary>
	void OnGetFirstSixRanks(bool success, List<RDSWrapper.LeaderBoardPlayer> playerList)
	{
		int count = 0;
		if (success) 
		{
			count = playerList.Count;
			for(int i=0; i<count; i++) {
				leaderBoardPlayers[i].Rank = playerList[i].Rank;
				leaderBoardPlayers[i].Name = playerList[i].Name;
				leaderBoardPlayers[i].Score = playerList[i].Score;
			}
			
			if (count < 6) {
				queryingRankAlready = false;
				spinner.SetActive(false);
				
				leaderBoardPlayers[6].Name = "fix me";
				
				isLeaderboardDataFetchedAtleastOnce = true;
				PopulateLeaderboard();
			} else {
				var playerRank = Main.Instance.PlayerInfo.stats.GetGlobalAssaultRank();
				long rangeStart = (playerRank >= 12) ? playerRank - 5 : 6;

				GlobalAssaultEventData eventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
				var bucketId = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;
				
				Singleton<RDSWrapper>.Instance.GetRange(eventData.id, bucketId, rangeStart, rangeStart + 10, OnGetRankRange);
			}
		}
		else
		{
			queryingRankAlready = false;
			spinnerText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_cannot_connect_to_server");
		}
	}
	
	/// <summary>
	/// Writes the window into rows 6 onward (11 rows fill 6 to 16), clears row 6 when nothing came
	/// back, then ends the chain and draws.
	/// </summary>
	void OnGetRankRange (bool success, List<RDSWrapper.LeaderBoardPlayer> playerList)
	{
		if (success) 
		{
			if(playerList.Count == 0)
			{
				leaderBoardPlayers[6].Name = "fix me";
			}
			
			for( int i = 0 ; i < playerList.Count; i++) {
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
			queryingRankAlready = false;
			spinnerText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_cannot_connect_to_server");
		}
	}
	
	/// <summary>
	/// Hides the fury bar on the active overlay, looked up again rather than taken from the cache.
	/// </summary>
	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		HomeOverlay homeOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
		if (homeOverlay != null)
		{
			homeOverlay.SetVisibilityOfFuryEnergyBar(false);
		}
	}

	/// <summary>
	/// Posts the player's rank and score, found by nickname among the current rows, to Facebook and
	/// grants a reward when the post succeeds. When not logged in it logs in first and posts only
	/// if the login left it logged in.
	/// </summary>
	void OnFbShareButtonClicked()
	{
		var leaderboard = GetLeaderboardForLocalPlayer ();
		
		if (leaderboard != null) {
			// setup a callback on a post to Facebook. this will reward the player as well.
			PluginFacebook.FbPostCallback callback = delegate (bool success) {
				if (success) {
					FacebookManager.instance.RewardForPVEResultsPost();
				}
			};

			GlobalAssaultEventData pveData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();

			// make sure we're logged in first.
			PluginFacebook fb = Singleton<PluginManager>.Instance.Facebook;
			if(fb.IsLoggedIn){
				fb.PostPVEEventsLeaderboardRankToWall(pveData.eventType, leaderboard.Rank, leaderboard.Score, callback);
			} else {
				fb.Login(PluginFacebook.DefaultScopes, delegate(bool bError) {
					if(fb.IsLoggedIn){
						// this should only happen if the user logged in from that request.
						fb.PostPVEEventsLeaderboardRankToWall(pveData.eventType, leaderboard.Rank, leaderboard.Score, callback);
					}
				});
			}
		}
	}

	/// <summary>
	/// Sends a Facebook friend challenge for the event, logging in first when needed, and grants a
	/// reward on success.
	/// </summary>
	void OnFbInviteButtonClicked()
	{
		PluginFacebook fb = Singleton<PluginManager>.Instance.Facebook;
		PluginFacebook.FbInviteCallback callback = delegate (bool success) {
			if (success) {
				// reward here.
				FacebookManager.instance.RewardForFriendInviteToPVEEvent();
			}
		};

		if (fb.IsLoggedIn) {
			fb.ChallengeFriends(Singleton<HdLocalizationManager>.Instance.Localize("loc_fb_invite_pve_title"), "pve_event", string.Empty, string.Empty, callback);
		} else {
			fb.Login(PluginFacebook.DefaultScopes, new PluginFacebook.FbLoginCallback((bool bError) => {
				if (fb.IsLoggedIn) {
					fb.ChallengeFriends(Singleton<HdLocalizationManager>.Instance.Localize("loc_fb_invite_pve_title"), "pve_event", string.Empty, string.Empty, callback);
				}
			}));
		}
	}

	/// <summary>
	/// First row whose name matches, or null.
	/// </summary>
	RDSWrapper.LeaderBoardPlayer GetLeaderboardForPlayer(string strPlayerName) {
		for(int i=0; i<leaderBoardPlayers.Count; i++) {
			if(leaderBoardPlayers[i].Name == strPlayerName) {
				return leaderBoardPlayers[i];
			}
		}
		return null;
	}

	RDSWrapper.LeaderBoardPlayer GetLeaderboardForLocalPlayer() {
		string playerName = Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName();
		if(playerName != null) {
			return GetLeaderboardForPlayer(playerName);
		}
		return null;
	}

	public UIMainButton fbInviteButton;
	public UISprite paperFlySprite;
	public UISpriteAnimation paperFlySpriteAnimation;
	/// <summary>
	/// Streak value last animated; Update compares the live streak against it.
	/// </summary>
	int prevWinstreakCount;
	/// <summary>
	/// True until OnActivate clears it; while true, Update plays the streak animation once without
	/// a streak change.
	/// </summary>
	bool bAutoplayWinstreakAnimation = true;

	UIAnimationList winstreakUpdateAnimList = null;
}
