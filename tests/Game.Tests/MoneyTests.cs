using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Plugins.AInAppPurchase;

/// <summary>
/// The bank and the store, ads, offer walls, Facebook, game services, support and analytics as a
/// player past the tutorial reaches them from the home hub (profile PastTutorial). The stand-ins
/// answer as this machine can: the store takes no payment, ads have no fill, nobody is signed in.
/// </summary>
public class MoneyTests
{
	private const string Profile = "PastTutorial";

	private const string Hub = "Main/UI Root/Camera/";

	private const string Bank = Hub + "BankPopup(Clone)/";

	private static GameRun Home(bool online = false)
	{
		GameRun run = new GameRun(Profile, online: online);
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
		return run;
	}

	private static int HardCurrency
	{
		get { return Main.Instance.PlayerInfo.stats.hardCurrency; }
	}

	/// <summary>
	/// H1: the bank "+" opens the bank with the two gold packs at the store's prices; buying one
	/// ends failed at the store (the failure popup, nothing credited); with the store set by the
	/// test to complete purchases, the receipt is validated by the game servers and the pack's
	/// gold is credited, shown and saved.
	/// </summary>
	[Fact]
	public void BankPurchaseFailsUnpaidAndCreditsOnlyACompletedPurchase()
	{
		using (GameRun run = Home(true))
		{
			int hc = HardCurrency;
			run.Tap(Hub + "HomeOverlay(Clone)/TopRight/PlusButton");
			run.RunUntil(() => run.Find(Bank + "Items/List/Grid").GetComponentsInChildren<IAPShopItemPlate>().Length == 2, "the bank's plates");
			run.Frames(2);
			IAPShopItemPlate[] plates = run.Find(Bank + "Items/List/Grid").GetComponentsInChildren<IAPShopItemPlate>();
			Assert.Equal(new[] { "100", "550" }, plates.Select(p => p.transform.Find("CountLabel").GetComponent<UILabel>().text));
			Assert.Equal(new[] { "0.99", "4.99" }, plates.Select(p => p.transform.Find("Label1").GetComponent<UILabel>().text));

			run.Tap(plates[0].gameObject);
			run.Frames(3);
			Assert.Equal("Your purchase failed.", run.Text(Hub + "InfoPopup(Clone)/TextLabel"));
			Assert.Equal(hc, HardCurrency);
			run.Tap(Hub + "InfoPopup(Clone)/Button1");
			run.Frames(3);

			AInAppPurchase.TestCompletesPurchases = true;
			run.Tap(plates[1].gameObject);
			run.RunUntil(() => GameObject.Find(Hub + "InfoPopup(Clone)") != null, "the bought popup");
			Assert.Contains("550", run.Text(Hub + "InfoPopup(Clone)/TextLabel"));
			Assert.Equal(hc + 550, HardCurrency);
			Assert.Equal((hc + 550).ToString(), run.Text(Hub + "HomeOverlay(Clone)/TopRight/Stats/HCLabel"));

			// The game writes its save on the next frame.
			run.Frames(1);
			Assert.True(run.Restart());
			Assert.Equal(hc + 550, HardCurrency);
		}
	}

	private static GameRun OpenBank(bool online = false)
	{
		GameRun run = Home(online);
		run.Tap(Hub + "HomeOverlay(Clone)/TopRight/PlusButton");
		Assert.True(Main.Instance.IsBankPopupShown);
		return run;
	}

	private static bool PopupOpen
	{
		get { return GameObject.Find(Hub + "InfoPopup(Clone)") != null; }
	}

	/// <summary>
	/// H2: the bank's video button finds no video to play: the no-video message, nothing credited.
	/// </summary>
	[Fact]
	public void TheBankVideoButtonFindsNoVideoAndCreditsNothing()
	{
		using (GameRun run = OpenBank(true))
		{
			int hc = HardCurrency;
			run.Tap(Bank + "Bottom/WatchVideoButton");
			Assert.Equal("No video is available right now. Please try again later.", run.Text(Hub + "InfoPopup(Clone)/TextLabel"));
			Assert.Equal(hc, HardCurrency);
		}
	}

	/// <summary>
	/// H3: free gold from the home hub and from the bank opens the offer wall, which has no offer
	/// here: nothing is credited and the game goes on; offline it asks for a connection.
	/// </summary>
	[Fact]
	public void FreeGoldOpensAnEmptyOfferWallAndCreditsNothing()
	{
		using (GameRun run = OpenBank(true))
		{
			int hc = HardCurrency;
			run.Tap(Bank + "Bottom/FreeGoldButton");
			run.Tap(Hub + "HomeOverlay(Clone)/Left/Objects/GetMoreGoldButton");
			run.Frames(30);
			Assert.False(PopupOpen);
			Assert.Equal(hc, HardCurrency);
			Assert.True(Main.Instance.IsBankPopupShown);
		}
		using (GameRun run = Home())
		{
			run.Tap(Hub + "HomeOverlay(Clone)/Left/Objects/GetMoreGoldButton");
			Assert.Equal("No internet connection. Please check your connection and try again.", run.Text(Hub + "InfoPopup(Clone)/TextLabel"));
		}
	}

	private static int Interstitials
	{
		get { return Main.Instance.PlayerInfo.statistics.globalStatistics.GetAdCountByType(PlayerStats.eAdType.interstitial.ToString()); }
	}

	/// <summary>
	/// H4: the interstitials asked for at launch, by the home hub's more games, at the bank's
	/// opening and closing and at the store are shown (and counted) with no fill or no store page,
	/// and the game goes on where it was.
	/// </summary>
	[Fact]
	public void InterstitialsHaveNoFillAndTheGameGoesOn()
	{
		using (GameRun run = Home(true))
		{
			run.Frames(2);
			Assert.Equal(1, Interstitials);
			run.Tap(Hub + "HomeOverlay(Clone)/Left/Objects/GetMoreGamesButton");
			run.Frames(2);
			Assert.Equal(2, Interstitials);
			run.Tap(Hub + "HomeOverlay(Clone)/TopRight/PlusButton");
			run.Tap(Bank + "Bottom/CloseButton");
			run.Frames(2);
			Assert.Equal(4, Interstitials);
			Assert.False(Main.Instance.IsBankPopupShown);
			Assert.True(Main.Instance.Nui.screen is HomeScreen);
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/WeaponsButton");
			run.Tap(Hub + "ShopScreen(Clone)/BottomButtons/ShortRangeButton");
			run.Frames(2);
			Assert.Equal(5, Interstitials);
			Assert.True(Main.Instance.Nui.screen is ShopScreen);
			Assert.Equal(0, Main.Instance.Nui.GetActivePopupsCount());
		}
	}

	/// <summary>
	/// H5: the Facebook plug-in turns itself off when it starts, so neither the home hub nor the
	/// settings offer a login, and no Facebook reward is given (the first-login one needs a login).
	/// </summary>
	[Fact]
	public void FacebookIsOffSoNoLoginIsOfferedAndNoRewardGiven()
	{
		using (GameRun run = Home())
		{
			Assert.False(Singleton<PluginManager>.Instance.Facebook.Enabled);
			Assert.False(GameObject.Find(Hub + "HomeOverlay(Clone)/TopLeft/FbLoginButton") != null);
			run.Tap(Hub + "HomeScreen(Clone)/Left/Objects/SettingsButton");
			Assert.Null(GameObject.Find(Hub + "PausePopup/SettingsContainer/SettingsScreen(Clone)/Top/Menu/FbLoginButton"));
			int hc = HardCurrency;
			FacebookManager.instance.CheckRewardForFirstLogin();
			Assert.False(Main.Instance.PlayerInfo.stats.facebookLoggedInOnce);
			Assert.Equal(hc, HardCurrency);
		}
	}

	/// <summary>
	/// H6: the game-services buttons under the settings button ask to sign in, which never
	/// succeeds here: their icons stay white (green when signed in) and nothing opens.
	/// </summary>
	[Fact]
	public void GameServicesButtonsNeverSignIn()
	{
		using (GameRun run = Home())
		{
			foreach (string button in new[] { "PGS_Achievements", "PGS_Leaderboards" })
			{
				string path = Hub + "HomeScreen(Clone)/Left/Objects/" + button + "(Clone)";
				run.Tap(path);
				run.Frames(2);
				Assert.Equal(Color.white, run.Find(path + "/Icon").GetComponent<UISprite>().color);
			}
			Assert.Equal(0, Main.Instance.Nui.GetActivePopupsCount());
		}
	}

	/// <summary>
	/// H7: the settings' help entry shows support's waiting answers on its badge; tapped, it
	/// launches customer support (no service here) and clears the badge; the settings page stays
	/// open.
	/// </summary>
	[Fact]
	public void TheHelpEntryLaunchesSupportAndClearsTheBadge()
	{
		using (GameRun run = Home())
		{
			// Two answers from support are waiting, as its plug-in reports them.
			Singleton<PluginManager>.Instance.HelpShift.NotificationsAsyncCount(2);
			run.Tap(Hub + "HomeScreen(Clone)/Left/Objects/SettingsButton");
			GameObject help = run.Find(Hub + "PausePopup/UIGridLayout").GetComponentsInChildren<UIPopupTitle>().Single(t => t.name == "HelpContainer").gameObject;
			Transform badge = help.transform.Find("SimpleBadge");
			Assert.True(badge.gameObject.activeInHierarchy);
			Assert.Equal("2", badge.Find("Label").GetComponent<UILabel>().text);
			run.Tap(help);
			Assert.Equal(0, Singleton<PluginManager>.Instance.HelpShift.NotificationCount);
			Assert.False(badge.gameObject.activeSelf);
			run.Find(Hub + "PausePopup/SettingsContainer");
		}
	}

	/// <summary>
	/// H8: what the player does is logged with its parameters: the session's start with the
	/// player's currencies, the bank opened from home, the purchase asked for and its failure with
	/// the pack, its price in cents and the store's reason.
	/// </summary>
	[Fact]
	public void AnalyticsLogsTheSessionAndThePurchaseWithTheirParameters()
	{
		using (GameRun run = OpenBank(true))
		{
			run.RunUntil(() => run.Find(Bank + "Items/List/Grid").GetComponentsInChildren<IAPShopItemPlate>().Length == 2, "the bank's plates");
			run.Frames(2);
			run.Tap(run.Find(Bank + "Items/List/Grid").GetComponentsInChildren<IAPShopItemPlate>()[0].gameObject);
			run.Frames(3);
			var events = Zenmetor.Plugins.AStats.Kontagent.Events;
			Assert.Contains(events, e => e.Contains("st2=SESSION_START") && e.Contains(" hc=50 ") && e.Contains(" sc=1000 "));
			Assert.Contains(events, e => e.Contains("st2=IAP_ADD_CURRENCY_CLICKED") && e.Contains("iap_origin=home"));
			Assert.Contains(events, e => e.StartsWith("hc_pack_01 ") && e.Contains("st2=IAP_PURCHASE_CLICKED") && e.Contains(" v=99 ") && e.Contains("iap_pack=hc_pack_01"));
			Assert.Contains(events, e => e.StartsWith("hc_pack_01 ") && e.Contains("st2=IAP_FAIL") && e.Contains("fail_code=The store"));
			Assert.DoesNotContain(events, e => e.Contains("st2=IAP_SUCCESS"));
		}
	}

	/// <summary>
	/// A video with the default gold reward credits at most 3 HC: a larger reward gives 1, with the
	/// reward popup; a video with no default reward credits nothing and only reports its end.
	/// </summary>
	[Fact]
	public void AVideoRewardIsCappedAndOnlyTheDefaultRewardCredits()
	{
		using (GameRun run = Home())
		{
			PluginVideoAds videos = Singleton<PluginManager>.Instance.VideoAds;
			int hc = HardCurrency;
			videos.ShowAdColonyVideoAvailableByZone(PluginVideoAds.AdColonyZoneID_CVA_Gold, true);
			videos.OnVideoAdsReward(50);
			Assert.Equal(hc + 1, HardCurrency);
			videos.OnVideoAdsReward(3);
			Assert.Equal(hc + 4, HardCurrency);
			run.Frames(1);
			run.Find(Hub + "InfoPopup(Clone)");
			Assert.Equal(1, Main.Instance.PlayerInfo.statistics.globalStatistics.GetAdCountByType("video"));

			bool finished = false;
			videos.OnAndroidVideoFinished = shown => finished = shown;
			videos.ShowAdColonyVideoAvailableByZone(PluginVideoAds.AdColonyZoneID_CVA_MedKit);
			videos.OnVideoAdsReward(2);
			Assert.True(finished);
			Assert.Equal(hc + 4, HardCurrency);
		}
	}

	/// <summary>
	/// The video offer at a mission's end shows after a success or a failure, not after the
	/// player quits; it counts each time it is offered, and once its one video was accepted it is
	/// not offered again. With no video to play, accepting gives the no-video message.
	/// </summary>
	[Fact]
	public void TheMissionEndVideoOfferShowsUntilItsVideoWasAccepted()
	{
		using (GameRun run = Home(true))
		{
			MissionData mission = Data.Mission("Mission01");
			const string Offer = Hub + "CVAInfoPopupNew(Clone)/";
			Assert.False(CVAManager.TryShowCVA(CVAPlacementType.MissionComplete, Mission1.ExitReason.UserQuit, mission));
			Assert.True(CVAManager.TryShowCVA(CVAPlacementType.MissionComplete, Mission1.ExitReason.FailurePlayerKilled, mission));
			run.Frames(1);
			Assert.Equal("Watch a video for a reward?", run.Text(Offer + "TopText"));
			run.Tap(Offer + "CloseButton");
			Assert.True(CVAManager.TryShowCVA(CVAPlacementType.MissionComplete, Mission1.ExitReason.Success, mission));
			run.Frames(1);
			run.Tap(Offer + "OkButton");
			Assert.Equal("No video is available right now. Please try again later.", run.Text(Hub + "InfoPopup(Clone)/TextLabel"));
			StatsSave.CVAPlacementInfo info = Main.Instance.PlayerInfo.stats.GetCVAInfo("CVA_MISSION_END");
			Assert.Equal(1, info.shown);
			Assert.False(CVAManager.TryShowCVA(CVAPlacementType.MissionComplete, Mission1.ExitReason.Success, mission));
		}
	}

	/// <summary>
	/// The video offer declined tells the game once that its video is done (the next end-of-mission
	/// offer may follow); accepted, it does not, as the video is then playing.
	/// </summary>
	[Fact]
	public void TheVideoOfferReportsTheVideoDoneOnceWhenDeclinedAndNotWhenAccepted()
	{
		using (GameRun run = Home())
		{
			MissionData mission = Data.Mission("Mission01");
			const string Offer = Hub + "CVAInfoPopupNew(Clone)/";
			int done = 0;
			Main.Instance.Events.onVideoDone += () => done++;
			Assert.True(CVAManager.TryShowCVA(CVAPlacementType.MissionComplete, Mission1.ExitReason.FailurePlayerKilled, mission));
			run.Frames(1);
			run.Tap(Offer + "CloseButton");
			Assert.Equal(1, done);
			Assert.True(CVAManager.TryShowCVA(CVAPlacementType.MissionComplete, Mission1.ExitReason.Success, mission));
			run.Frames(1);
			run.Tap(Offer + "OkButton");
			Assert.Equal(1, done);
		}
	}

	/// <summary>
	/// H2 and H4 at a mission's end: Mission01 played from the map and lost (the player never
	/// fires); back home the failure's interstitial has no fill and the mission-end video offer
	/// opens, counted as offered; accepted offline, it asks for a connection.
	/// </summary>
	[Fact]
	public void AfterAMissionTheInterstitialHasNoFillAndTheVideoOfferIsCounted()
	{
		using (GameRun run = Home())
		{
			const string Map = Hub + "MissionsScreen(Clone)/";
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
			run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
			run.Tap(Map + "Center/Map/MapIcon_Story(Clone)");
			run.Tap(Map + "TopRight/InfoPanel/Play/PlayButton");
			run.RunUntil(() => GameObject.Find(Hub + "TutorialInfoPopup(Clone)/Button1") != null, "the mission's briefing");
			run.Tap(Hub + "TutorialInfoPopup(Clone)/Button1");
			int interstitials = Interstitials;

			run.RunUntil(() => Application.loadedLevelName == "Home" && GameObject.Find(Hub + "CVAInfoPopupNew(Clone)/OkButton") != null, "the video offer at home", 6000);
			Assert.Equal(Mission1.ExitReason.FailurePlayerKilled, Main.Instance.AppGame.lastMissionReward.reason);
			Assert.Equal(interstitials + 1, Interstitials);
			Assert.True(Main.Instance.PlayerInfo.stats.GetCVAInfo("CVA_MISSION_END").triggered);
			run.Tap(Hub + "CVAInfoPopupNew(Clone)/OkButton");
			Assert.Equal("No internet connection. Please check your connection and try again.", run.Text(Hub + "InfoPopup(Clone)/TextLabel"));
			Assert.Equal(1, Main.Instance.PlayerInfo.stats.GetCVAInfo("CVA_MISSION_END").shown);
		}
	}

	/// <summary>
	/// H1 from the shop: a weapon that costs more hard currency than the player has brings the
	/// not-enough popup, whose Yes opens the bank with its packs.
	/// </summary>
	[Fact]
	public void AShortfallOfHardCurrencyInTheShopOpensTheBank()
	{
		using (GameRun run = Home())
		{
			const string Shop = Hub + "ShopScreen(Clone)/";
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/WeaponsButton");
			run.Tap(Shop + "BottomButtons/ShortRangeButton");
			run.Tap(run.Find(Shop + "Bottom/Items/List/Grid").GetComponentsInChildren<CommonShopItemPlate>().Single(p => p.item.id == "SG_T1_03").gameObject);
			run.RunUntil(() => ((ShopScreen)Main.Instance.Nui.screen).IsWeaponLoaded(), "the weapon's model");
			run.Tap(run.Find(Shop + "BottomRight").GetComponentsInChildren<UIMainButton>(true)[0].gameObject);
			run.Tap(Hub + "NotEnoughCurrencyPopup/NoCurrencyPopup(Clone)/ConfirmButton");
			Assert.True(Main.Instance.IsBankPopupShown);
			Assert.Equal(2, run.Find(Bank + "Items/List/Grid").GetComponentsInChildren<IAPShopItemPlate>().Length);
			Assert.Equal(50, HardCurrency);
		}
	}

	/// <summary>
	/// The receipt check behind a purchase: the validation service accepts only a receipt that
	/// the store issued for that product; a made-up one, or one shown for another product, is
	/// refused.
	/// </summary>
	[Fact]
	public void TheReceiptCheckRefusesAReceiptTheStoreDidNotIssue()
	{
		using (GameRun run = Home(true))
		{
			System.Collections.Generic.List<bool> answers = new System.Collections.Generic.List<bool>();
			AIAPValidator.Callback answer = (receipt, success, error) => answers.Add(success);
			Main.Instance.StartCoroutine(AIAPValidator.Validate(new Receipt("hc_pack_02", ItemType.Product, "made-up-token", null), answer));
			run.RunUntil(() => answers.Count == 1, "the first answer");

			AInAppPurchase.TestCompletesPurchases = true;
			Receipt issued = null;
			System.EventHandler<ReceiptReceivedEventArgs> keep = (sender, e) => issued = e.Receipt;
			AInAppPurchase.ReceiptReceived += keep;
			AInAppPurchase.RequestPurchase("hc_pack_01", ItemType.Product, null);
			run.RunUntil(() => issued != null, "the store's receipt");
			AInAppPurchase.ReceiptReceived -= keep;
			Main.Instance.StartCoroutine(AIAPValidator.Validate(new Receipt("hc_pack_02", ItemType.Product, issued.Token, null), answer));
			Main.Instance.StartCoroutine(AIAPValidator.Validate(issued, answer));
			run.RunUntil(() => answers.Count == 3, "the other answers");
			Assert.Equal(new[] { false, false, true }, answers);
		}
	}

	/// <summary>
	/// H7: customer care grants the player a gift of hard currency and marks him a cheater on the
	/// attribute service; the next start reads both, the home screen claims the gift (credited,
	/// shown, saved, and gone from the service) and the mark stays; the start after that gives
	/// nothing more.
	/// </summary>
	[Fact]
	public void ACustomerCareGiftIsClaimedOnceAndTheCheaterMarkRead()
	{
		using (GameRun run = Home(true))
		{
			Assert.False(Singleton<PluginManager>.Instance.AttributeManager.IsCheater());
			int hc = HardCurrency;
			run.Servers.SetAttribute("com.example.t5-and", SystemInfo.deviceUniqueIdentifier, "cchc", "25");
			run.Servers.SetAttribute("com.example.t5-and", SystemInfo.deviceUniqueIdentifier, "ccch", "yes");
			Assert.True(run.Restart());
			run.RunUntil(() => GameObject.Find(Hub + "InfoPopup(Clone)") != null, "the gift");
			Assert.Equal("Customer care sent you " + UIUtil.FormatHcCurrencyString(25, true) + ".", run.Text(Hub + "InfoPopup(Clone)/TextLabel"));
			Assert.Equal(hc + 25, HardCurrency);
			Assert.True(Singleton<PluginManager>.Instance.AttributeManager.IsCheater());

			Assert.True(run.Restart());
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
			run.Frames(30);
			Assert.Equal(hc + 25, HardCurrency);
			Assert.Null(GameObject.Find(Hub + "InfoPopup(Clone)"));
		}
	}
}
