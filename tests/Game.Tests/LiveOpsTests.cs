using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Live ops and the resistance base as a player gets them from the home hub, with the game servers
/// running: the Global Assault event with its leaderboard and the VIP event past the tutorial
/// (profile PastTutorial); the resistance base once the mission that enables it is done and its
/// tutorial finished (profile BaseUnlocked, saved by the game after Mission01 and that tutorial).
/// </summary>
public class LiveOpsTests
{
	private const string Hub = "Main/UI Root/Camera/";

	internal const string Event = Hub + "GlobalAssaultScreen(Clone)/";

	private const string Nick = Hub + "GlobalAssaultNickPopup(Clone)/";

	// Types into the nickname field (after clearing it) and submits.
	private static void SubmitNick(GameRun run, string nick)
	{
		GameObject input = run.Find(Nick + "Nickname/Input/Label");
		input.SendMessage("OnInput", new string('\b', input.GetComponent<UILabel>().text.Length) + nick);
		run.Tap(Nick + "SubmitButton");
	}

	// The home hub's Global Assault button, shown once the running event is taken up by server time.
	internal static void OpenEventScreen(GameRun run)
	{
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && GameObject.Find(Hub + "HomeScreen(Clone)/Buttons/GlobalAssault") != null, "the Global Assault button");
		run.Tap(Hub + "HomeScreen(Clone)/Buttons/GlobalAssault");
	}

	// Home, the Global Assault button, the nickname registered and the how-to-play popup closed.
	internal static GameRun OpenGlobalAssault()
	{
		GameRun run = new GameRun("PastTutorial", online: true);
		OpenEventScreen(run);
		SubmitNick(run, "Rambo");
		run.RunUntil(() => GameObject.Find(Hub + "PVEHowtoPlay(Clone)") != null, "the registration");
		run.Frames(1);
		run.Tap(Hub + "PVEHowtoPlay(Clone)/OkButton");
		return run;
	}

	/// <summary>
	/// The player quits and comes back when the server's clock is the offset past the run's.
	/// </summary>
	private static void ComeBackLater(GameRun run, TimeSpan offset)
	{
		run.TimeServer.Offset = run.Now - DateTime.UtcNow + offset;
		Assert.True(run.Restart());
		run.RunUntil(() => Util.IsServerTimeAvailable(), "the server time");
		Assert.True(Math.Abs((Util.ReliableUtcNow - run.Now - offset).TotalMinutes) < 1, "the server's clock");
	}

	// The daily bonus that a start a day or more after the last one shows first, claimed.
	private static void ClaimTheDailyBonusIfDue(GameRun run)
	{
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen || Main.Instance.Nui.screen is DailyBonusScreen, "the home screen");
		if (Main.Instance.Nui.screen is DailyBonusScreen)
		{
			run.Tap(Hub + "DailyBonusScreen(Clone)/ClaimButton");
			run.Tap(Hub + "DailyBonusRewardPopup(Clone)/mOkButton");
		}
	}

	// Holds the HUD's fire button until the mission is won and its final popup is up.
	private static void WinTheMission(GameRun run)
	{
		GameObject fire = run.Find(Hub + "HudScreen(Clone)/BottomRight/FireButton");
		fire.SendMessage("OnPress", true);
		run.RunUntil(() => GameObject.Find(Hub + "EventMissionFinalPopUp(Clone)/ContinueButton") != null, "the mission's end", 6000);
		fire.SendMessage("OnPress", false);
	}

	/// <summary>
	/// C8: the event screen lists the event's two missions (easy and normal, with their victory
	/// points); Play on one charges the fury energy a Global Assault mission costs and loads its
	/// level at the difficulty id the event gives; won through the HUD's fire button, its final
	/// popup credits the mission's victory points times the win streak, which the leaderboard gets;
	/// back on the event screen the first milestone's reward is given.
	/// </summary>
	[Fact]
	public void AGlobalAssaultMissionWonCreditsItsVictoryPointsAndTheMilestone()
	{
		using (GameRun run = OpenGlobalAssault())
		{
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			MissionItemUI[] missions = run.Find(Event + "Left/Missions/Grid").GetComponentsInChildren<MissionItemUI>();
			Assert.Equal(new[] { "GA_LONG_01", "GA_SHORT_01" }, missions.Select(m => m.MissionData.id).OrderBy(id => id));
			Assert.Equal(new[] { "10", "15" }, missions.OrderBy(m => m.Difficulty).Select(m => m.victoryPoints.text));

			float fury = stats.furyEnergy;
			MissionItemUI normal = missions.Single(m => m.Difficulty == Mission.Difficulty.Normal);
			run.Tap(normal.playButton.gameObject);
			run.RunUntil(() => Application.loadedLevelName == "Mission01" && Scene.Exists() && Scene.Player != null && Scene.Enemies.Count > 0, "the mission's first wave", 6000);
			Assert.Equal(fury - Main.Instance.Settings.GetFloat("fury_per_pve").Value, stats.furyEnergy, 2);
			Assert.Equal(normal.MissionData.id, Singleton<MissionManager>.Instance.CurrentMissionData.id);
			Assert.Equal("1", Singleton<MissionManager>.Instance.CurrentMissionData.diffID);

			WinTheMission(run);
			run.RunUntil(() => run.Text(Hub + "EventMissionFinalPopUp(Clone)/Total") != "", "the victory points");
			Assert.Equal("X 1", run.Text(Hub + "EventMissionFinalPopUp(Clone)/Streak"));
			Assert.Equal("15", run.Text(Hub + "EventMissionFinalPopUp(Clone)/Total"));
			Assert.Equal(15, stats.victoryPointPerEvent);
			Assert.Equal(1, stats.pveWinningStreak);

			int soft = stats.softCurrency;
			run.Tap(Hub + "EventMissionFinalPopUp(Clone)/ContinueButton");
			run.RunUntil(() => Main.Instance.Nui.screen is GlobalAssaultScreen && Main.Instance.CurrentGameMode.Mode == GameMode.eMode.FrontEnd, "the event screen", 4000);
			run.Tap(Hub + "CVAInfoPopupNew(Clone)/CloseButton");
			run.RunUntil(() => GameObject.Find(Hub + "TierSpenderLevelUp(Clone)") != null, "the milestone");
			Assert.Equal(2, stats.earnedVPLevel_Prev);
			Assert.Equal(soft + Main.Instance.AppGame.lastMissionReward.sc + 300, stats.softCurrency);

			long rank = -2;
			Singleton<RDSWrapper>.Instance.GetRank(stats.PveEventName, stats.GlobalAssaultBucketId, "Rambo", (success, value) => rank = value);
			run.RunUntil(() => rank != -2, "the rank");
			Assert.Equal(0, rank);
		}
	}

	/// <summary>
	/// C8: the connection lost during a Global Assault mission abandons it: the lost-connection
	/// popup, whose OK gives the mission's failure payout and goes back; the win streak is lost.
	/// </summary>
	[Fact]
	public void ALostConnectionAbandonsTheGlobalAssaultMission()
	{
		using (GameRun run = OpenGlobalAssault())
		{
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			stats.pveWinningStreak = 2;
			MissionItemUI easy = run.Find(Event + "Left/Missions/Grid").GetComponentsInChildren<MissionItemUI>().Single(m => m.Difficulty == Mission.Difficulty.Easy);
			run.Tap(easy.playButton.gameObject);
			run.RunUntil(() => Application.loadedLevelName == "Mission01" && Scene.Exists() && Scene.Player != null && Scene.Enemies.Count > 0, "the mission's first wave", 6000);

			EngineHost.InternetReachability = NetworkReachability.NotReachable;
			run.RunUntil(() => GameObject.Find(Hub + "PVEEventsError(Clone)/OkButton") != null, "the lost connection's popup", 6000);
			Assert.Equal(Mission1.ExitReason.Failure_NoInternetPVE, Main.Instance.AppGame.lastMissionReward.reason);
			Assert.Equal(0, stats.pveWinningStreak);
			Assert.Equal(1, stats.pveLoosingCount);
			int soft = stats.softCurrency;
			run.Tap(Hub + "PVEEventsError(Clone)/OkButton");
			Assert.Equal(soft + Main.Instance.AppGame.lastMissionReward.sc, stats.softCurrency);
			run.RunUntil(() => Application.loadedLevelName == "Home" && Main.Instance.CurrentGameMode != null && Main.Instance.CurrentGameMode.Mode == GameMode.eMode.FrontEnd, "the way back", 4000);
		}
	}

	/// <summary>
	/// C9: a profane nickname is refused by the popup and the next is registered with the name
	/// service and the event; the leaderboard tab ranks the player under another player of the
	/// bucket by score, and a row's info shows that player's loadout as the servers keep it.
	/// </summary>
	[Fact]
	public void TheNicknameIsRegisteredAndTheLeaderboardRanksThePlayers()
	{
		using (GameRun run = new GameRun("PastTutorial", online: true))
		{
			OpenEventScreen(run);
			SubmitNick(run, "BigDamnHero");
			Assert.True(run.Find(Nick + "Nickname/Error").activeSelf);
			Assert.Equal("", Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName());

			SubmitNick(run, "Rambo");
			run.RunUntil(() => GameObject.Find(Hub + "PVEHowtoPlay(Clone)") != null, "the registration");
			run.Tap(Hub + "PVEHowtoPlay(Clone)/OkButton");
			Assert.Equal("Rambo", Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName());
			long bucket = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;
			Assert.True(bucket >= 0);

			// Another player of the bucket (on another device), with a better score and a loadout.
			string eventId = Main.Instance.PlayerInfo.stats.PveEventName;
			RDSWrapper rds = Singleton<RDSWrapper>.Instance;
			int answers = 0;
			rds.SetPlayerInfo("Sarge", new Dictionary<string, string> { { "LongRangeWeapon", "SR_T1_DU_SRT1DU" } }, success => answers++);
			rds.RegisterNameWithEvent(eventId, bucket, "Sarge", (success, error) => answers++);
			run.RunUntil(() => answers == 2, "the other player's registration");
			rds.SetScore(eventId, bucket, "Sarge", 120, (success, result) => answers++);
			run.RunUntil(() => answers == 3, "the other player's score");

			run.Tap(Event + "Right/Tabs/leaderboard");
			run.RunUntil(() => GameObject.Find(Event + "Right/TopRanker") != null, "the leaderboard");
			Assert.Equal("Sarge", run.Text(Event + "Right/TopRanker/Name"));
			Assert.Equal("120", run.Text(Event + "Right/TopRanker/VP"));
			Assert.Equal(1, Main.Instance.PlayerInfo.stats.GetGlobalAssaultRank());
			LeaderboardItemUI own = run.Find(Event + "Right/Leaderboard/Grid").GetComponentsInChildren<LeaderboardItemUI>().Single();
			Assert.Equal(new[] { "2", "Rambo" }, new[] { own.ranklabel.text, own.namelabel.text });

			run.Tap(Event + "Right/TopRanker/InfoButton");
			run.RunUntil(() => GameObject.Find(Hub + "UserLeaderboardInfoPopup(Clone)/Grid") != null, "the player's info");
			Assert.Equal("Sarge", run.Text(Hub + "UserLeaderboardInfoPopup(Clone)/Name"));
			Assert.Null(GameObject.Find(Hub + "UserLeaderboardInfoPopup(Clone)/Grid/Weapon1"));
			Assert.Equal(Main.Instance.ShopData.GetWeaponShopItemByWeapon("SR_T1_DU_SRT1DU").name, run.Text(Hub + "UserLeaderboardInfoPopup(Clone)/Grid/Weapon3/Name"));
		}
	}

	/// <summary>
	/// C9: past the event's end (by server time) the next start asks the player's rank and the
	/// rewards screen gives the prize of that rank; the event is settled and left.
	/// </summary>
	[Fact]
	public void AtTheEventsEndTheRankPrizeIsGiven()
	{
		using (GameRun run = OpenGlobalAssault())
		{
			MissionItemUI easy = run.Find(Event + "Left/Missions/Grid").GetComponentsInChildren<MissionItemUI>().Single(m => m.Difficulty == Mission.Difficulty.Easy);
			run.Tap(easy.playButton.gameObject);
			run.RunUntil(() => Application.loadedLevelName == "Mission01" && Scene.Exists() && Scene.Player != null && Scene.Enemies.Count > 0, "the mission's first wave", 6000);
			WinTheMission(run);
			run.RunUntil(() => run.Text(Hub + "EventMissionFinalPopUp(Clone)/Total") != "", "the victory points");
			run.Tap(Hub + "EventMissionFinalPopUp(Clone)/ContinueButton");
			run.RunUntil(() => Main.Instance.Nui.screen is GlobalAssaultScreen, "the event screen", 4000);

			ComeBackLater(run, Main.Instance.Data.globalAssaultEventData["GA_EVENT_01"].EndDate.AddHours(1) - run.Now);
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			ClaimTheDailyBonusIfDue(run);
			// The milestone reached in the mission is given first.
			run.RunUntil(() => GameObject.Find(Hub + "TierSpenderLevelUp(Clone)/OkButton") != null, "the milestone");
			run.Tap(Hub + "TierSpenderLevelUp(Clone)/OkButton");
			int hard = stats.hardCurrency;
			run.RunUntil(() => GameObject.Find(Hub + "PVERewardsScreen(Clone)/OkButton") != null, "the event's rewards");
			Assert.Equal("10", run.Text(Hub + "PVERewardsScreen(Clone)/VictoryPoints"));
			Assert.Equal(hard + 100, stats.hardCurrency);
			Assert.Equal(5, stats.pveRankQueryState);
			Assert.Equal("", stats.PveEventName);
			run.Frames(1);
			run.Tap(Hub + "PVERewardsScreen(Clone)/OkButton");
			Assert.Null(GameObject.Find(Hub + "PVERewardsScreen(Clone)"));
		}
	}

	/// <summary>
	/// The rules under the event: the difficulty id and victory points that its factors give by
	/// the mission's difficulty and the missions played (capped at the highest id), the prize of a
	/// rank (the first for the rank the server gives as 0, the consolation when there is none, none
	/// past the table), the milestone of the points earned, and the multiplier shown for a streak
	/// past the event's cap. Past its end and the gap after it the event runs again, a whole cycle
	/// of weeks later.
	/// </summary>
	[Fact]
	public void TheEventsDifficultyPointsRanksStreakAndDatesFollowItsTables()
	{
		using (GameRun run = new GameRun("PastTutorial", online: true))
		{
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && GameObject.Find(Hub + "HomeScreen(Clone)/Buttons/GlobalAssault") != null, "the Global Assault button");
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			PVEConfig pve = Singleton<PVEConfig>.Instance;
			Assert.Equal(new[] { 1, 1, 2 }, new[] { Mission.Difficulty.Easy, Mission.Difficulty.Normal, Mission.Difficulty.Hard }.Select(pve.CalculateDifficultyID));
			Assert.Equal(10, pve.GetBaseVictoryPoints(Mission.Difficulty.Easy));
			stats.numberOfPVEMissionsPlayed = 10;
			Assert.Equal(15, pve.GetBaseVictoryPoints(Mission.Difficulty.Easy));
			Assert.Equal(2, pve.CalculateDifficultyID(Mission.Difficulty.Hard));

			MissionManager missions = Singleton<MissionManager>.Instance;
			Assert.Equal("GA_LB_1", missions.GetPVERewardInfoFromRank(0, "GA_EVENT_01").id);
			Assert.Equal("GA_LB_2", missions.GetPVERewardInfoFromRank(9, "GA_EVENT_01").id);
			Assert.Equal("GA_LB_2", missions.GetPVERewardInfoFromRank(-1, "GA_EVENT_01").id);
			Assert.Null(missions.GetPVERewardInfoFromRank(10, "GA_EVENT_01"));
			Assert.Equal(new[] { 1, 2, 3 }, new double[] { 9, 10, 500 }.Select(vp => missions.GetPVERewardInfo("GA_EVENT_01", vp).level));

			stats.pveWinningStreak = 5;
			run.Tap(Hub + "HomeScreen(Clone)/Buttons/GlobalAssault");
			Assert.Equal("3", run.Text(Event + "Left/Multiplier"));

			GlobalAssaultEventData ga = Main.Instance.Data.globalAssaultEventData["GA_EVENT_01"];
			DateTime start = ga.StartDate;
			DateTime end = ga.EndDate;
			ComeBackLater(run, end.AddDays(3) - run.Now);
			ga = Main.Instance.Data.globalAssaultEventData["GA_EVENT_01"];
			run.RunUntil(() => ga.StartDate != start, "the event's next cycle");
			TimeSpan cycle = ga.StartDate - start;
			Assert.Equal(0, cycle.TotalHours % 168);
			Assert.True(cycle > end - start && cycle - (end - start) < TimeSpan.FromDays(7));
			Assert.True(ga.IsValidEvent());
		}
	}

	private const string Base = Hub + "ResistanceBaseScreen(Clone)/";

	private const string Upgrade = Hub + "ResistanceBaseUpgradeScreen(Clone)/";

	// Home past Mission01: the message that the base is active, its OK, and the base screen.
	private static GameRun OpenBase()
	{
		GameRun run = new GameRun("BaseUnlocked", online: true);
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && GameObject.Find(Hub + "InfoPopup(Clone)") != null, "the base's message");
		run.Tap(Hub + "InfoPopup(Clone)/Button1");
		Assert.True(Singleton<InvasionManager>.Instance.IsInvasionEnabled());
		// The vault has filled since the profile was saved (by server time, up to its cap).
		run.RunUntil(() => Main.Instance.PlayerInfo.stats.currency3SupplyValue >= 40, "the vault's fill");
		run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/BaseDefenseButton");
		return run;
	}

	// The vault claimed on the base screen, the barracks' upgrade screen and its first upgrade paid.
	private static void UpgradeBarracks(GameRun run)
	{
		run.Tap(Base + "Resources/ClaimButton");
		run.Tap(Base + "Modules/Barracks/Button");
		run.Tap(Upgrade + "Right/UpgradeButton");
	}

	/// <summary>
	/// G1: the base screen shows the three modules with their levels, the vault's cap and rate from
	/// its perks and the tier's progression; the vault's claim pays its third currency into the bank;
	/// the base's tier cannot be upgraded before its modules are.
	/// </summary>
	[Fact]
	public void TheBaseScreenShowsItsModulesClaimsTheVaultAndRefusesTheTierUpgrade()
	{
		using (GameRun run = OpenBase())
		{
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			Assert.Contains("0 of 2", run.Text(Base + "Modules/Barracks/Level"));
			Assert.Equal("50 Max", run.Text(Base + "Resources/Max"));
			Assert.Equal("60", run.Text(Base + "Resources/PerHour"));
			Assert.Equal("Progress 0/6", run.Text(Base + "Tier/Progression"));

			int vault = (int)stats.currency3SupplyValue;
			run.Tap(Base + "Resources/ClaimButton");
			Assert.Equal(vault, stats.rp);
			Assert.True(stats.currency3SupplyValue < 1);

			run.Tap(Base + "Tier/UpgradeButton");
			Assert.Equal("CAN'T BUILD YET", run.Text(Hub + "InfoPopup(Clone)/Title"));
			Assert.Equal(1, Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel());
		}
	}

	/// <summary>
	/// G2, G5: a module's upgrade is paid in third currency and runs its timer by server time; hard
	/// currency finishes it at once (the notice gives its perks and its reward, scrap metal); the
	/// next upgrade needs that scrap metal and takes it, and finishes by server time while the
	/// player is away, noticed on the next start.
	/// </summary>
	[Fact]
	public void AModuleUpgradeRunsItsTimerAndItsRewardPaysForTheNext()
	{
		using (GameRun run = OpenBase())
		{
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			int hard = stats.hardCurrency;
			UpgradeBarracks(run);
			int rp = stats.rp;
			Assert.True(Main.Instance.PlayerInfo.baseDefenseUpgrades.IsUpdating("BARRACKS_1"));
			Assert.StartsWith("00:00:04:", run.Text(Upgrade + "Right/Timer"));

			run.Tap(Upgrade + "Right/FinishButton");
			Assert.Equal(hard - 10, stats.hardCurrency);
			Assert.Equal("Barracks upgraded", run.Text(Hub + "BaseDefenseNodeUpgradeInfoPopup(Clone)/Title"));
			run.Tap(Hub + "BaseDefenseNodeUpgradeInfoPopup(Clone)/ContinueButton");
			Assert.True(Main.Instance.PlayerInfo.baseDefenseUpgrades.HasUpgradeNodeID("BARRACKS_1"));
			Assert.Equal(2, Main.Instance.PlayerInfo.collectables.GetCollectableCount("scrap_metal_1"));

			run.Tap(Upgrade + "Center/NextButton");
			Assert.Equal("2[ffff00]/2", run.Text(Upgrade + "Right/Requirements/Count"));

			// An hour later the vault has refilled: claimed, it pays the second upgrade.
			ComeBackLater(run, TimeSpan.FromHours(1));
			stats = Main.Instance.PlayerInfo.stats;
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && stats.currency3SupplyValue >= 40, "the vault's refill");
			run.Tap(Hub + "HomeScreen(Clone)/Buttons/3cCurrency/ClaimButton");
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/BaseDefenseButton");
			run.Tap(Base + "Modules/Barracks/Button");
			Assert.Contains("[ffb900]2[-]", run.Text(Upgrade + "Center/Level"));
			rp = stats.rp;
			run.Tap(Upgrade + "Right/UpgradeButton");
			Assert.Equal(rp - 40, stats.rp);
			Assert.Equal(0, Main.Instance.PlayerInfo.collectables.GetCollectableCount("scrap_metal_1"));
			Assert.True(Main.Instance.PlayerInfo.baseDefenseUpgrades.IsUpdating("BARRACKS_2"));

			// Its hour passes while the game is closed.
			ComeBackLater(run, TimeSpan.FromHours(2.1));
			run.RunUntil(() => GameObject.Find(Hub + "BaseDefenseNodeUpgradeInfoPopup(Clone)") != null, "the upgrade's notice");
			run.Tap(Hub + "BaseDefenseNodeUpgradeInfoPopup(Clone)/ContinueButton");
			Assert.True(Main.Instance.PlayerInfo.baseDefenseUpgrades.HasUpgradeNodeID("BARRACKS_2"));
			Assert.Equal(1, Main.Instance.PlayerInfo.perks.GetPerkCount("PERK_PLAYER_HEALTH_1"));
		}
	}

	/// <summary>
	/// F2: in the VIP event's month the home hub shows its button; its screen lists the two tiers
	/// with the hard currency each takes, its details and the weapon of its second tier; hard
	/// currency spent (finishing a base upgrade) reaches the first tier, whose level-up popup gives
	/// its reward.
	/// </summary>
	[Fact]
	public void SpendingHardCurrencyClimbsTheVipTiersAndGivesTheirRewards()
	{
		using (GameRun run = OpenBase())
		{
			run.Tap(Base + "Resources/ClaimButton");
			ComeBackLater(run, new DateTime(2031, 1, 10, 0, 0, 0, DateTimeKind.Utc) - run.Now);
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			ClaimTheDailyBonusIfDue(run);
			run.RunUntil(() => GameObject.Find(Hub + "HomeScreen(Clone)/Buttons/TierSpender") != null && stats.currency3SupplyValue >= 40, "the VIP event's button");
			run.Tap(Hub + "HomeScreen(Clone)/Buttons/TierSpender");
			const string Vip = Hub + "TierSpenderScreen(Clone)/";
			TierSpenderRewardItemUI[] tiers = run.Find(Vip + "Rewards/Grid").GetComponentsInChildren<TierSpenderRewardItemUI>();
			Assert.Equal(new[] { "10", "30" }, tiers.Select(t => t.amount.text).OrderBy(a => a.Length).ThenBy(a => a));
			Assert.Equal("10", run.Text(Vip + "Progress/Required"));
			run.Tap(Vip + "TopLeft/DetailButton");
			run.Tap(Hub + "VIPEventDetailPopUp(Clone)/OkButton");
			run.Tap(run.Find(Vip + "Rewards/Grid").GetComponentInChildren<UIImageButton>().gameObject);
			Assert.Equal("Assault rifle", run.Text(Hub + "TierSpenderDetailPopUp(Clone)/WeaponName"));
			run.Tap(Hub + "TierSpenderDetailPopUp(Clone)/OkButton");

			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/BackButton");
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/BaseDefenseButton");
			UpgradeBarracks(run);
			int soft = stats.softCurrency;
			run.Tap(Upgrade + "Right/FinishButton");
			run.Tap(Hub + "BaseDefenseNodeUpgradeInfoPopup(Clone)/ContinueButton");
			Assert.Equal(10, stats.hardCurrencySpend);
			run.RunUntil(() => GameObject.Find(Hub + "TierSpenderLevelUp(Clone)/OkButton") != null, "the tier's level-up");
			Assert.Equal(1, stats.savedCurrentTierSpenderLevel);
			Assert.Equal(soft + 500, stats.softCurrency);
			run.Tap(Hub + "TierSpenderLevelUp(Clone)/OkButton");
		}
	}

	// The base under attack: profile BaseInvaded, saved by the game after it showed (past a
	// mission played) that the base is invaded, with the invasion system's start and the last visit.
	// Invasions come after 8 hours of preparation and last 4 hours; the start is an hour into one,
	// the days later.
	private static GameRun OpenInvadedBase(int days)
	{
		GameRun run = new GameRun("BaseInvaded", online: true);
		TimeSpan cycle = TimeSpan.FromHours(12);
		TimeSpan elapsed = run.Now - DateTime.Parse(Main.Instance.PlayerInfo.stats.InvasionSystemStartTime);
		ComeBackLater(run, TimeSpan.FromHours(9) - TimeSpan.FromTicks(elapsed.Ticks % cycle.Ticks) + cycle + TimeSpan.FromDays(days));
		ClaimTheDailyBonusIfDue(run);
		return run;
	}

	/// <summary>
	/// C10: an hour into an invasion the base screen's deploy button starts the base's defense
	/// (fury energy charged, the base defense mission at the invasion's difficulty id); won, the
	/// invasion is over until the next one.
	/// </summary>
	[Fact]
	public void TheInvadedBaseIsDefendedFromItsDeployButton()
	{
		using (GameRun run = OpenInvadedBase(0))
		{
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			TimeSpan left;
			Assert.True(Singleton<InvasionManager>.Instance.IsBeingInvaded(out left));
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/BaseDefenseButton");
			Assert.Equal(0, Singleton<InvasionManager>.Instance.GetBasePowerCondition());
			float fury = stats.furyEnergy;
			run.Tap(Base + "Invasion/DeployButton");
			run.RunUntil(() => Application.loadedLevelName == "Mission01" && Scene.Exists() && Scene.Player != null && Scene.Enemies.Count > 0, "the base's defense", 6000);
			Assert.Equal("BD_DEFENSE_01", Singleton<MissionManager>.Instance.CurrentMissionData.id);
			Assert.Equal(Singleton<InvasionManager>.Instance.GetDiffId(), Singleton<MissionManager>.Instance.CurrentMissionData.diffID);
			Assert.Equal(fury - 1, stats.furyEnergy, 1);

			GameObject fire = run.Find(Hub + "HudScreen(Clone)/BottomRight/FireButton");
			fire.SendMessage("OnPress", true);
			run.RunUntil(() => GameObject.Find(Hub + "MissionFinalPopup(Clone)/All/OkButton") != null, "the defense's end", 6000);
			fire.SendMessage("OnPress", false);
			Assert.Equal(1, stats.invasionWinningCount);
			Assert.False(Singleton<InvasionManager>.Instance.IsBeingInvaded(out left));
			Assert.True(left > TimeSpan.FromHours(7.9));
		}
	}

	/// <summary>
	/// C10: back to the game (from the background) more than a day after the last visit to the
	/// invaded base, the home hub shows the penalty; its OK takes the tier's share of the bank's
	/// and the vault's third currency.
	/// </summary>
	[Fact]
	public void ALateReturnToTheInvadedBaseCostsThePenalty()
	{
		using (GameRun run = OpenInvadedBase(2))
		{
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			EngineHost.ApplicationPause(true);
			run.Frames(1);
			EngineHost.ApplicationPause(false);
			run.Frames(2);
			Assert.True(Singleton<InvasionManager>.Instance.mShowLateReturnPopup);

			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/BackButton");
			run.RunUntil(() => GameObject.Find(Hub + "InfoPopup(Clone)/Button1") != null, "the penalty");
			Assert.Equal("PENALTY", run.Text(Hub + "InfoPopup(Clone)/Title"));
			int rp = stats.rp;
			float vault = stats.currency3SupplyValue;
			run.Tap(Hub + "InfoPopup(Clone)/Button1");
			Assert.Equal(rp - rp / 10, stats.rp);
			Assert.Equal(vault - (int)(vault * 0.2f), stats.currency3SupplyValue, 1);
		}
	}

	/// <summary>
	/// G3: the perks of the upgrades owned apply (profile BaseUpgraded, saved by the game with the
	/// barracks' two upgrades and the vault's first given): the bank's cap and the vault's size on
	/// the home hub, the squad mates' stats on the barracks' upgrade screen, the player's health in
	/// a mission.
	/// </summary>
	[Fact]
	public void TheBaseUpgradesPerksApplyOnTheScreensAndInTheMission()
	{
		using (GameRun run = new GameRun("BaseUpgraded", online: true))
		{
			ClaimTheDailyBonusIfDue(run);
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			run.RunUntil(() => stats.currency3SupplyValue > 0, "the vault's fill");
			Assert.Equal(400, Main.Instance.perkManager.rpMax);
			Assert.EndsWith(" 400", run.Text(Hub + "HomeOverlay(Clone)/TopRight/Stats/RPMaxLabel"));
			Assert.EndsWith("/80", run.Text(Hub + "HomeScreen(Clone)/Buttons/3cCurrency/VaultStatusTxt"));

			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/BaseDefenseButton");
			run.Tap(Base + "Modules/Barracks/Button");
			Assert.Equal(10, Main.Instance.perkManager.GetStat(PerkPropsTableData.ePerkTypes.SQUAD_MATE_DAMAGE));
			Assert.Equal(20, Main.Instance.perkManager.GetStat(PerkPropsTableData.ePerkTypes.SQUAD_MATE_HEALTH));
			Assert.Equal(new[] { "10", "20" }, new[] { run.Text(Upgrade + "Right/Stats/Stat1/ValLabel"), run.Text(Upgrade + "Right/Stats/Stat2/ValLabel") });
			Assert.Equal(1, Singleton<InvasionManager>.Instance.GetSquadMatesForCurrentLevel());

			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/BackButton");
			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/BackButton");
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
			run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
			run.Tap(Hub + "MissionsScreen(Clone)/Center/Map/MapIcon_LTM(Clone)");
			run.Tap(Hub + "MissionsScreen(Clone)/TopRight/LTMPanel/Play/PlayButton");
			run.RunUntil(() => Scene.Exists() && Scene.Player != null, "the mission's player", 6000);
			CostumeData costume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
			float health = costume.baseHealth + Main.Instance.PlayerInfo.helmets.GetEquippedHelmetData(costume.CostumeType).baseHealth;
			Assert.Equal(health + 10, Scene.Player.health);
		}
	}

	/// <summary>
	/// The rules under the base's upgrades: the second upgrade of a module is locked until the first
	/// is done; an upgrade whose collectables are short is refused with what it needs, and nothing
	/// is taken; the vault fills by server time up to its cap and no further.
	/// </summary>
	[Fact]
	public void AnUpgradeNeedsItsPredecessorAndItsCollectablesAndTheVaultStopsAtItsCap()
	{
		using (GameRun run = OpenBase())
		{
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			run.Tap(Base + "Resources/ClaimButton");
			run.Tap(Base + "Modules/Fortification/Button");
			run.Tap(Upgrade + "Center/NextButton");
			Assert.True(run.Find(Upgrade + "Center/Locked").activeSelf);
			Assert.True(run.Find(Upgrade + "Right/UpgradeButton").GetComponent<UIMainButton>().isDisabled);

			run.Tap(Upgrade + "Center/PreviousButton");
			run.Tap(Upgrade + "Right/UpgradeButton");
			run.Tap(Upgrade + "Right/FinishButton");
			run.Tap(Hub + "BaseDefenseNodeUpgradeInfoPopup(Clone)/ContinueButton");
			run.Tap(Upgrade + "Center/NextButton");
			Assert.Equal("0[ffff00]/1", run.Text(Upgrade + "Right/Requirements/Count"));
			int rp = stats.rp;
			run.Tap(Upgrade + "Right/UpgradeButton");
			Assert.Equal("FROM SGT. MARIAM", run.Text(Hub + "InfoPopup(Clone)/Title"));
			Assert.Equal(rp, stats.rp);
			Assert.False(Main.Instance.PlayerInfo.baseDefenseUpgrades.IsUpdating("FORTIFICATION_2"));

			ComeBackLater(run, TimeSpan.FromHours(10));
			stats = Main.Instance.PlayerInfo.stats;
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && stats.currency3SupplyValue > 0, "the vault's fill");
			run.Frames(60);
			Assert.Equal(50, stats.currency3SupplyValue);
			Assert.Equal("50/50", run.Text(Hub + "HomeScreen(Clone)/Buttons/3cCurrency/VaultStatusTxt"));
		}
	}
}
