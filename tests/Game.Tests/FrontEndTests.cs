using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The front end (Home scene) as a player past the tutorial gets it: the profile PastTutorial was
/// saved by the game (see README), so boot goes to Home and its FrontEnd game mode.
/// </summary>
public class FrontEndTests
{
	private const string Profile = "PastTutorial";

	private const string Hub = "Main/UI Root/Camera/";

	private static T Label<T>(GameRun run, string path) where T : Component
	{
		return run.Find(Hub + path).GetComponent<T>();
	}

	/// <summary>
	/// B1: the Home level's objects, the home screen with the top bar (currencies, energy, rank)
	/// and the bottom bar with its five buttons.
	/// </summary>
	[Fact]
	public void BootPastTheTutorialOpensTheHomeHub()
	{
		using (GameRun run = new GameRun(Profile))
		{
			Assert.Equal("Home", Application.loadedLevelName);
			Assert.Equal(GameMode.eMode.FrontEnd, Main.Instance.CurrentGameMode.Mode);
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
			run.Frames(30);
			run.AssertNoExceptions();

			Assert.True(Home.Exists());
			Assert.False(Home.instance.mapView.gameObject.activeSelf);
			Assert.True(Home.instance.robocopView.gameObject.activeSelf);
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			Assert.Equal(stats.softCurrency.ToString(), Label<UILabel>(run, "HomeOverlay(Clone)/TopRight/Stats/SCLabel").text);
			Assert.Equal(stats.hardCurrency.ToString(), Label<UILabel>(run, "HomeOverlay(Clone)/TopRight/Stats/HCLabel").text);
			Assert.Equal(string.Format("{0:0}/{1}", stats.energy, stats.maxEnergy), Label<UILabel>(run, "HomeOverlay(Clone)/TopLeft/Energy/Label").text);
			foreach (string button in new string[] { "WeaponsButton", "SpecialsButton", "MissionsButton", "SkinsButton", "BaseDefenseButton" })
			{
				run.Find(Hub + "ShopOverlay(Clone)/Bottom/root/" + button);
			}
		}
	}

	private const string Map = Hub + "MissionsScreen(Clone)/";

	private static GameRun OpenMap()
	{
		GameRun run = new GameRun(Profile);
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
		run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
		Assert.True(Main.Instance.Nui.screen is MissionsScreen);
		// A mission new on the map is revealed by the walk through.
		run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
		return run;
	}

	private static MapIcon[] Icons(GameRun run)
	{
		return run.Find(Map + "Center/Map").GetComponentsInChildren<MapIcon>();
	}

	/// <summary>
	/// B3: the map opens on the story tier with its story, grind, limited-time and hero trial
	/// icons; the next tier is locked and says why (the first tier's story is not done).
	/// </summary>
	[Fact]
	public void TheMissionMapShowsTheStoryTierAndSaysWhyTheNextIsLocked()
	{
		using (GameRun run = OpenMap())
		{
			Assert.Equal(1, MissionsScreen.CurrentTier);
			Assert.Equal(new string[] { "ArnoldTrial", "Grind", "LTM", "Story" }, Icons(run).Select(i => i.missionClass).OrderBy(c => c));
			Assert.Equal("Mission01", Icons(run).Single(i => i.missionClass == "Story").missionId);
			Assert.Equal("First Region", run.Find(Map + "Top/MissionInfoLabel").GetComponent<UILabel>().text);

			run.Tap(Map + "Right/NextButton");
			run.Frames(10);
			Assert.Equal(2, MissionsScreen.CurrentTier);
			Assert.Empty(Icons(run));
			Assert.Equal("Region locked", run.Find(Map + "Center/LockIcon/LockInfo").GetComponent<UILabel>().text);
			Assert.Contains("Complete all missions of [F9BC3E]First Region", run.Find(Map + "Center/LockIcon/UnlockInfo/text_info").GetComponent<UILabel>().text);
		}
	}

	/// <summary>
	/// The map shows the Home level's map view (its camera and tiers) in place of the hero's.
	/// </summary>
	[Fact]
	public void TheMissionMapShowsTheMapView()
	{
		using (GameRun run = OpenMap())
		{
			Assert.True(Home.instance.mapView.gameObject.activeSelf);
			Assert.False(Home.instance.robocopView.gameObject.activeSelf);
		}
	}

	/// <summary>
	/// From the map into a mission: the story icon's panel, Play, the energy charged and the
	/// mission's scene with its game mode loaded.
	/// </summary>
	[Fact]
	public void PlayOnTheMissionPanelChargesEnergyAndLoadsTheMission()
	{
		using (GameRun run = OpenMap())
		{
			float energy = Main.Instance.PlayerInfo.stats.energy;
			run.Tap(Map + "Center/Map/MapIcon_Story(Clone)");
			run.Tap(Map + "TopRight/InfoPanel/Play/PlayButton");
			run.RunUntil(() => Application.loadedLevelName == "Mission01" && Main.Instance.CurrentGameMode != null && Main.Instance.CurrentGameMode.Mode == GameMode.eMode.MainGame, "the mission's level");
			Assert.Equal(energy - Data.Mission("Mission01").energy, Main.Instance.PlayerInfo.stats.energy);
		}
	}

	private const string Pause = Hub + "PausePopup/";

	private const string Menu = Pause + "SettingsContainer/SettingsScreen(Clone)/Top/Menu/";

	private static GameRun OpenSettings(bool online = false)
	{
		GameRun run = new GameRun(Profile, online: online);
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
		run.Tap(Hub + "HomeScreen(Clone)/Left/Objects/SettingsButton");
		run.Find(Pause + "SettingsContainer");
		return run;
	}

	// A press and release at a point of the screen on the widget (its touch position is the
	// point), with or without the click that a release on the widget sends.
	private static void Press(GameRun run, GameObject widget, Vector2 screenPoint, bool click)
	{
		UICamera.currentTouch.pos = screenPoint;
		widget.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		widget.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		if (click)
		{
			widget.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
		run.Frames(1);
		run.AssertNoExceptions();
	}

	// The settings menu's entry of that id (its entries all sit in objects named Container).
	private static GameObject MenuEntry(GameRun run, string id)
	{
		return run.Find(Pause + "UIGridLayout").GetComponentsInChildren<UIPopupTitle>().Single(t => t.name == id).gameObject;
	}

	/// <summary>
	/// A6: the sound slider pressed at its middle and the notification toggle tapped are saved when
	/// the menu closes (Settings.Save) and read back on the next start.
	/// </summary>
	[Fact]
	public void SettingsAreSavedOnCloseAndReadBackOnTheNextStart()
	{
		using (GameRun run = OpenSettings())
		{
			GameObject slider = run.Find(Menu + "Sound/SettingSlider");
			Vector3 middle = slider.transform.TransformPoint(new Vector3(slider.GetComponent<UIProgressBar>().barMaxWidth / 2f, 0f, 0f));
			Press(run, slider, UICamera.currentCamera.WorldToScreenPoint(middle), false);
			run.RunUntil(() => !slider.GetComponent<UISimpleSlider>().IsDamping(), "the slider's easing");
			Assert.True(Main.Instance.RobocopSettings.Notifications);
			run.Tap(Menu + "SettingToggle");
			run.Tap(Pause + "CloseButton(Clone)");
			Assert.Null(Main.Instance.Nui.windowManager.FindActiveWindowOfType<PausePopup>());

			Assert.True(run.Restart());
			Assert.Equal(Mathf.Pow(0.5f, 2.5f), (float)Main.Instance.RobocopSettings.SoundVolume, 3);
			Assert.False(Main.Instance.RobocopSettings.Notifications);
		}
	}

	/// <summary>
	/// A6: the about and credits pages, the privacy and licences links opened on the device, and
	/// the hidden diagnostics page after two releases in the screen's bottom right corner.
	/// </summary>
	[Fact]
	public void SettingsPagesLinksAndTheHiddenDiagnosticsPage()
	{
		using (GameRun run = OpenSettings())
		{
			run.Tap(Hub + "PausePopup/UIGridLayout/Container/SettingsContainer");
			Press(run, MenuEntry(run, "AboutContainer"), Vector2.zero, true);
			run.Find(Pause + "AboutContainer");
			Press(run, MenuEntry(run, "CreditsContainer"), Vector2.zero, true);
			run.Find(Pause + "CreditsContainer");
			Press(run, MenuEntry(run, "privacy"), Vector2.zero, true);
			Press(run, MenuEntry(run, "licences"), Vector2.zero, true);
			Assert.Equal(2, EngineHost.OpenedUrls.Count);
			Assert.EndsWith("/legal", EngineHost.OpenedUrls[0]);
			Assert.Contains("/attributions", EngineHost.OpenedUrls[1]);

			GameObject close = run.Find(Pause + "CloseButton(Clone)");
			Vector2 corner = new Vector2(Screen.width - 1, 1);
			Press(run, close, corner, false);
			Assert.Null(GameObject.Find(Pause + "SecretContainer"));
			Press(run, close, corner, false);
			Assert.Contains("Bundle Id: ", run.Find(Pause + "SecretContainer").GetComponentInChildren<UILabel>().text);
		}
	}

	/// <summary>
	/// A6: restoring purchases (online): the restoring popup, and as the store reports no owned
	/// item and no end of the restore, the result at the restore's timeout; nothing is marked
	/// restored and the button can be tapped again.
	/// </summary>
	[Fact]
	public void RestorePurchasesEndsWithNothingRestored()
	{
		using (GameRun run = OpenSettings(true))
		{
			run.Tap(Menu + "IapRestoreButton");
			Assert.Equal("Restoring your purchases...", run.Find(Hub + "IAPRestorePopup(Clone)/Text").GetComponent<UILabel>().text);
			Assert.True(run.Find(Menu + "IapRestoreButton").GetComponent<UIMainButton>().isDisabled);
			int frames = (int)(Singleton<PluginManager>.Instance.Iap.RestoreTimeout * 60f / EngineHost.FrameTime) + 30;
			run.RunUntil(() => GameObject.Find(Hub + "IAPRestorePopup(Clone)/Button1") != null, "the restore's result", frames);
			Assert.Equal("The store did not answer in time. Please try again.", run.Find(Hub + "IAPRestorePopup(Clone)/Text").GetComponent<UILabel>().text);
			Assert.False(Main.Instance.PlayerInfo.stats.IapItemsRestored);
			Assert.False(run.Find(Menu + "IapRestoreButton").GetComponent<UIMainButton>().isDisabled);
		}
	}

	// Saved by the game past the tutorial, its clock (the time server's) two days behind, with its
	// daily bonus timer started and its energy and fury energy spent then (see README).
	private const string AwayProfile = "BackAfterTwoDays";

	private static GameObject Window(string name)
	{
		return GameObject.Find(Hub + name + "(Clone)");
	}

	/// <summary>
	/// F1 and A7: two days after the last start, the time server's clock gives a daily bonus: the
	/// start opens its screen, the claim gives today's reward and saves it; a second claim in the
	/// same interval gives nothing.
	/// </summary>
	[Fact]
	public void TheDailyBonusIsClaimedOncePerInterval()
	{
		using (GameRun run = new GameRun(AwayProfile))
		{
			run.RunUntil(() => Main.Instance.Nui.screen is DailyBonusScreen, "the daily bonus screen");
			Assert.InRange((Util.ReliableUtcNow - run.Now).TotalSeconds, -5, 5);
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			int soft = stats.softCurrency;
			int count = stats.DailyBonusRewardCount;
			DailyBonusData today = DailyBonusManager.Instance.GetCurrentDayRewardData();

			run.Tap(Hub + "DailyBonusScreen(Clone)/ClaimButton");
			run.Find(Hub + "DailyBonusRewardPopup(Clone)");
			Assert.Equal(soft + today.rewardCount, stats.softCurrency);
			Assert.Equal(count + 1, stats.DailyBonusRewardCount);
			run.Frames(2);
			Assert.Contains("<softCurrency>" + stats.softCurrency + "</softCurrency>", File.ReadAllText(Path.Combine(run.PersistentFolder, Const.SaveFileName)));
			run.Tap(Hub + "DailyBonusRewardPopup(Clone)/mOkButton");
			Assert.True(Main.Instance.Nui.screen is HomeScreen);
			Assert.Null(GameObject.Find(Hub + "HomeOverlay(Clone)/TopLeft/TimeErrorBlock"));

			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/DailyBonusButton");
			Assert.True(Main.Instance.Nui.screen is DailyBonusScreen);
			run.Tap(Hub + "DailyBonusScreen(Clone)/ClaimButton");
			Assert.True(Main.Instance.Nui.screen is HomeScreen);
			Assert.Null(Window("DailyBonusRewardPopup"));
			Assert.Equal(soft + today.rewardCount, stats.softCurrency);
			Assert.Equal(count + 1, stats.DailyBonusRewardCount);
		}
	}

	/// <summary>
	/// F1: each currency day of the bonus week names its own currency, with its symbol, under the
	/// amount (day 3 plasma cells, day 7 gold).
	/// </summary>
	[Fact]
	public void TheDailyBonusCardsNameTheirCurrency()
	{
		using (GameRun run = new GameRun(AwayProfile))
		{
			run.RunUntil(() => Main.Instance.Nui.screen is DailyBonusScreen, "the daily bonus screen");
			const string Grid = Hub + "DailyBonusScreen(Clone)/Grid/";
			Assert.Equal("20", run.Text(Grid + "Day3/CurrencyCard(Clone)/mCurrencyAmount"));
			Assert.Equal("plasma cells", run.Text(Grid + "Day3/CurrencyCard(Clone)/mCurrencyText"));
			Assert.Equal(UIUtil.FormatCurrencyIconFromFont("rp"), run.Text(Grid + "Day3/CurrencyCard(Clone)/mCurrencyIcon"));
			Assert.Equal("gold", run.Text(Grid + "Day7/CurrencyCard(Clone)/mCurrencyText"));
			Assert.Equal(UIUtil.FormatCurrencyIconFromFont("hc"), run.Text(Grid + "Day7/CurrencyCard(Clone)/mCurrencyIcon"));
		}
	}

	/// <summary>
	/// E12: energy and fury energy spent two days ago have come back in full by the time server's
	/// clock.
	/// </summary>
	[Fact]
	public void SpentEnergyRegeneratesByServerTime()
	{
		using (GameRun run = new GameRun(AwayProfile))
		{
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			run.RunUntil(() => stats.energy == stats.maxEnergy && stats.furyEnergy == stats.maxFuryEnergy, "the regeneration");
		}
	}

	/// <summary>
	/// A7 with the time server not answering: energy does not come back and the clock mark opens
	/// the time error popup.
	/// </summary>
	[Fact]
	public void WithoutServerTimeTheClockMarkOpensTheTimeErrorPopup()
	{
		using (GameRun run = new GameRun(AwayProfile, timeServer: false))
		{
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
			run.Frames(60);
			Assert.False(Util.IsServerTimeAvailable());
			Assert.Equal(0f, Main.Instance.PlayerInfo.stats.energy);
			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/TimeErrorBlock");
			Assert.Equal("The game time could not be checked. Connect to the internet and try again.", run.Find(Hub + "InfoPopup(Clone)/TextLabel").GetComponent<UILabel>().text);
		}
	}

	// Home, the map (on the tier before the one it opens on, when asked) and its limited-time icon:
	// the panel.
	private static LTMInfoPanel OpenTheLimitedTimePanel(GameRun run, bool tierBefore = false)
	{
		// Energy spent before the time server's first answer would not be stamped with its time.
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && Util.IsServerTimeAvailable(), "the home screen with the server's time");
		run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
		if (tierBefore)
		{
			run.Tap(Map + "Left/PrevButton");
		}
		run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
		run.Tap(Map + "Center/Map/MapIcon_LTM(Clone)");
		return run.Find(Map + "TopRight/LTMPanel").GetComponent<LTMInfoPanel>();
	}

	private static void PlayTheLimitedTimeMission(GameRun run)
	{
		Assert.Equal("LTM_CHALLENGE1_01", OpenTheLimitedTimePanel(run).SelectedMission.id);
		run.Tap(Map + "TopRight/LTMPanel/Play/PlayButton");
	}

	// The panel's tab and Play, up to the mission's level, then a new start: the mission played.
	private static string PlayTheLimitedTimeTab(GameRun run, string tab, bool tierBefore)
	{
		LTMInfoPanel panel = OpenTheLimitedTimePanel(run, tierBefore);
		run.Tap(Map + "TopRight/LTMPanel/" + tab);
		string id = panel.SelectedMission.id;
		run.Tap(Map + "TopRight/LTMPanel/Play/PlayButton");
		run.RunUntil(InTheMission, "the mission's level");
		Assert.True(run.Restart());
		return id;
	}

	/// <summary>
	/// C3: each limited-time mission of the table opens its panel and plays as the game draws it:
	/// tier 1's draw, then the panel's paid refresh draws the other challenges (a challenge is not
	/// drawn twice in a row); past the story of tiers 1 and 2, tier 3 (its pack downloaded) and 2.
	/// </summary>
	[Fact]
	public void EveryLimitedTimeMissionOpensItsPanelAndPlays()
	{
		string[] tabs = { "ChallengeButton1", "ChallengeButton2", "RareButton" };
		HashSet<string> played = new HashSet<string>();
		using (GameRun run = new GameRun(Profile))
		{
			for (int draw = 0; draw < 2; draw++)
			{
				if (draw > 0)
				{
					OpenTheLimitedTimePanel(run);
					run.Tap(Map + "TopRight/LTMPanel/RefreshButton");
					run.Tap(Hub + "ConfirmationPopup/PurchasePopup(Clone)/ConfirmButton");
					Assert.True(run.Restart());
				}
				foreach (string tab in tabs)
				{
					played.Add(PlayTheLimitedTimeTab(run, tab, false));
				}
			}
		}
		using (GameRun run = new GameRun("PastTier2", online: true))
		{
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
			run.Tap(Map + "Center/LockIcon/DownloadButton");
			run.RunUntil(() => !Singleton<PackageDataManager>.Instance.IsDownloadingPackage, "the tier pack's download");
			Assert.True(run.Restart());
			foreach (bool tierBefore in new[] { false, true })
			{
				foreach (string tab in tabs)
				{
					played.Add(PlayTheLimitedTimeTab(run, tab, tierBefore));
				}
			}
			Assert.Equal(Main.Instance.Data.LTMMissionsOfTier(-1).Select(m => m.id).OrderBy(id => id), played.OrderBy(id => id));
		}
	}

	/// <summary>
	/// C3: the limited-time panel shows the first challenge's soft currency reward, and its tab,
	/// tapped, is the one highlighted.
	/// </summary>
	[Fact]
	public void TheLimitedTimePanelShowsTheChallengeRewardAndTab()
	{
		using (GameRun run = new GameRun(Profile))
		{
			LTMInfoPanel panel = OpenTheLimitedTimePanel(run);
			Assert.Equal("LTM_CHALLENGE1_01", panel.SelectedMission.id);
			Assert.True(panel.rewardInfo2.gameObject.activeSelf);
			Assert.Equal(UIUtil.FormatCurrencyString(int.Parse(panel.SelectedMission.rewardSc), "soft", true), panel.rewardInfo2.text);
			run.Tap(Map + "TopRight/LTMPanel/ChallengeButton1");
			Assert.True(panel.challengeMissionTab1.Selected);
			Assert.False(panel.rareMissionTab.Selected);
		}
	}

	/// <summary>
	/// C3 and E12: the limited-time mission is played from its icon's panel, energy charged; after
	/// two of them (each left by quitting the game) there is not enough energy for a third: its
	/// start opens the not-enough-energy popup, whose refill for hard currency fills the energy.
	/// </summary>
	[Fact]
	public void LimitedTimeMissionsSpendEnergyUntilTheRefillPopup()
	{
		using (GameRun run = new GameRun(Profile))
		{
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			float cost = Data.Mission("LTM_CHALLENGE1_01").energy;
			for (int played = 1; played <= 2; played++)
			{
				PlayTheLimitedTimeMission(run);
				run.RunUntil(() => Application.loadedLevelName == "Mission01" && Main.Instance.CurrentGameMode != null && Main.Instance.CurrentGameMode.Mode == GameMode.eMode.MainGame, "the mission's level");
				Assert.Equal(Main.Instance.PlayerInfo.stats.maxEnergy - played * cost, Main.Instance.PlayerInfo.stats.energy, 1);
				Assert.True(run.Restart());
			}
			stats = Main.Instance.PlayerInfo.stats;
			PlayTheLimitedTimeMission(run);
			run.Find(Hub + "NotEnoughEnergyPopup(Clone)");
			Assert.Equal("Home", Application.loadedLevelName);
			int hard = stats.hardCurrency;
			int price = HdUtils.GetInstantHCforTime(TimeSpan.FromMinutes(stats.MinutesLeftTillMaxEnergy()).TotalSeconds);
			run.Tap(Hub + "NotEnoughEnergyPopup(Clone)/Button1");
			Assert.Null(Window("NotEnoughEnergyPopup"));
			Assert.Equal(stats.maxEnergy, stats.energy);
			Assert.Equal(hard - price, stats.hardCurrency);
		}
	}

	private static bool InTheMission()
	{
		return Application.loadedLevelName == "Mission01" && Main.Instance.CurrentGameMode != null && Main.Instance.CurrentGameMode.Mode == GameMode.eMode.MainGame;
	}

	/// <summary>
	/// C4 and C2: the grind mission is played from its icon's panel after its intro cutscene,
	/// skipped here and marked shown in the profile; the next start plays it without the cutscene.
	/// </summary>
	[Fact]
	public void AGrindMissionPlaysAfterItsIntroCutsceneOnce()
	{
		using (GameRun run = new GameRun(Profile))
		{
			for (int start = 0; start < 2; start++)
			{
				run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
				run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
				run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
				run.Tap(Map + "Center/Map/MapIcon_Grind(Clone)");
				MissionData grind = run.Find(Map + "TopRight/InfoPanel").GetComponent<MissionInfoPanel>().SelectedMission;
				Assert.Equal(MissionData.MissionClass.Grind, grind.GetMissionClass());
				run.Tap(Map + "TopRight/InfoPanel/Play/PlayButton");
				if (start == 0)
				{
					Assert.True(Main.Instance.Nui.screen is CutsceneScreen);
					run.RunUntil(() => ((CutsceneScreen)Main.Instance.Nui.screen).IsPlaying(), "the cutscene");
					run.Tap(Hub + "CenterAnchor/CutsceneScreen(Clone)/skipButton");
					Assert.Equal(new string[] { grind.preBookend }, Main.Instance.PlayerInfo.missions.GetCutscenesShown());
				}
				else
				{
					Assert.Null(Window("CenterAnchor/CutsceneScreen"));
				}
				run.RunUntil(InTheMission, "the mission's level");
				Assert.True(run.Restart());
			}
		}
	}

	private static void BackKey(GameRun run)
	{
		EngineHost.PressKey(KeyCode.Escape);
		run.Frames(2);
		run.AssertNoExceptions();
	}

	/// <summary>
	/// A4: the back key closes the top popup, dismisses the map's mission panel, leaves the map for
	/// the home screen and at home shows the exit prompt; going to the background saves the
	/// profile as a new session, and coming back keeps the hub.
	/// </summary>
	[Fact]
	public void BackKeyAndGoingToTheBackgroundAndBack()
	{
		using (GameRun run = new GameRun(Profile))
		{
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
			run.Tap(Hub + "HomeScreen(Clone)/Left/Objects/SettingsButton");
			Assert.NotNull(Main.Instance.Nui.windowManager.FindActiveWindowOfType<PausePopup>());
			BackKey(run);
			Assert.Null(Main.Instance.Nui.windowManager.FindActiveWindowOfType<PausePopup>());
			Assert.Equal(0, AJavaTools.UI.ExitPromptsShown);
			BackKey(run);
			Assert.Equal(1, AJavaTools.UI.ExitPromptsShown);

			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
			run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
			run.Tap(Map + "Center/Map/MapIcon_Story(Clone)");
			ControlStateController panel = run.Find(Map + "TopRight/InfoPanel").GetComponent<ControlStateController>();
			Assert.Equal(ControlStateController.ControlState.Active, panel.State);
			BackKey(run);
			Assert.Equal(ControlStateController.ControlState.NotActive, panel.State);
			Assert.True(Main.Instance.Nui.screen is MissionsScreen);
			BackKey(run);
			Assert.True(Main.Instance.Nui.screen is HomeScreen);
			Assert.Equal(1, AJavaTools.UI.ExitPromptsShown);
			BackKey(run);
			Assert.Equal(2, AJavaTools.UI.ExitPromptsShown);

			int session = Main.Instance.PlayerInfo.statistics.globalStatistics.sessionId;
			EngineHost.ApplicationPause(true);
			run.Frames(2);
			Assert.Equal(session + 1, Main.Instance.PlayerInfo.statistics.globalStatistics.sessionId);
			Assert.Contains("<sessionId>" + (session + 1) + "</sessionId>", File.ReadAllText(Path.Combine(run.PersistentFolder, Const.SaveFileName)));
			EngineHost.ApplicationPause(false);
			run.Frames(30);
			run.AssertNoExceptions();
			Assert.True(Main.Instance.Nui.screen is HomeScreen);
		}
	}

	/// <summary>
	/// C5: online, the running event's weapon, which the player does not own, is offered for a
	/// trial once the hero's trial is won (profile HeroTrialWon): its map icon opens the weapon
	/// trial panel with the weapon and the trial's bonus.
	/// </summary>
	[Fact]
	public void TheEventWeaponsTrialIsOfferedOnTheMap()
	{
		using (GameRun run = new GameRun("HeroTrialWon", online: true))
		{
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && Main.Instance.PlayerInfo.stats.PveEventName != string.Empty, "the event");
			GlobalAssaultEventData running = Singleton<MissionManager>.Instance.GetSavedPVEEventData();
			Assert.False(Main.Instance.PlayerInfo.weapons.HasWeapon(running.eventWeapon));
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
			run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
			run.Tap(Map + "Center/Map/MapIcon_WT(Clone)");
			WeaponTrialInfoPanel panel = run.Find(Map + "TopRight/WeaponTrialPanel").GetComponent<WeaponTrialInfoPanel>();
			Assert.Equal(Main.Instance.ShopData.GetWeaponShopItemByWeapon(running.eventWeapon).name, panel.weaponNameText.text);
			Assert.StartsWith("[f9BC3E]" + running.weaponMod + "X[-]", panel.weaponBonusText.text);
		}
	}

	/// <summary>
	/// The tier lock's other side: past the story of tiers 1 and 2, the map opens on tier 3 and
	/// tier 2 is open, with no lock and its missions on the map.
	/// </summary>
	[Fact]
	public void ATierIsOpenOnceTheStoryBeforeItIsDone()
	{
		using (GameRun run = new GameRun("PastTier2"))
		{
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
			Assert.Equal(3, MissionsScreen.CurrentTier);
			run.Tap(Map + "Left/PrevButton");
			Assert.Equal(2, MissionsScreen.CurrentTier);
			Assert.False(((MissionsScreen)Main.Instance.Nui.screen).IsTierLocked(2));
			Assert.Null(GameObject.Find(Map + "Center/LockIcon"));
			Assert.Contains("Grind", Icons(run).Select(i => i.missionClass));
		}
	}
}
