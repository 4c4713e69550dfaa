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

	private static string Text(GameRun run, string path)
	{
		return run.Find(path).GetComponent<UILabel>().text;
	}

	private static string Localize(string key)
	{
		return Singleton<HdLocalizationManager>.Instance.Localize(key);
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
			Assert.Equal(Localize("loc_you_purchase_failed"), Text(run, Hub + "InfoPopup(Clone)/TextLabel"));
			Assert.Equal(hc, HardCurrency);
			run.Tap(Hub + "InfoPopup(Clone)/Button1");
			run.Frames(3);

			AInAppPurchase.TestCompletesPurchases = true;
			run.Tap(plates[1].gameObject);
			run.RunUntil(() => GameObject.Find(Hub + "InfoPopup(Clone)") != null, "the bought popup");
			Assert.Contains("550", Text(run, Hub + "InfoPopup(Clone)/TextLabel"));
			Assert.Equal(hc + 550, HardCurrency);
			Assert.Equal((hc + 550).ToString(), Text(run, Hub + "HomeOverlay(Clone)/TopRight/Stats/HCLabel"));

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
			Assert.Equal(Localize("loc_video_ads_message"), Text(run, Hub + "InfoPopup(Clone)/TextLabel"));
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
			Assert.Equal(Localize("popupNoInternetConnectionText"), Text(run, Hub + "InfoPopup(Clone)/TextLabel"));
		}
	}

	private static int Interstitials
	{
		get { return Main.Instance.PlayerInfo.statistics.globalStatistics.GetAdCountByType(PlayerStats.eAdType.interstitial.ToString()); }
	}

	/// <summary>
	/// H4: the interstitials asked for at launch, at the bank's opening and closing and at the
	/// store are shown (and counted) with no fill, and the game goes on where it was.
	/// </summary>
	[Fact]
	public void InterstitialsHaveNoFillAndTheGameGoesOn()
	{
		using (GameRun run = Home(true))
		{
			run.Frames(2);
			Assert.Equal(1, Interstitials);
			run.Tap(Hub + "HomeOverlay(Clone)/TopRight/PlusButton");
			run.Tap(Bank + "Bottom/CloseButton");
			run.Frames(2);
			Assert.Equal(3, Interstitials);
			Assert.False(Main.Instance.IsBankPopupShown);
			Assert.True(Main.Instance.Nui.screen is HomeScreen);
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/WeaponsButton");
			run.Tap(Hub + "ShopScreen(Clone)/BottomButtons/ShortRangeButton");
			run.Frames(2);
			Assert.Equal(4, Interstitials);
			Assert.True(Main.Instance.Nui.screen is ShopScreen);
			Assert.Equal(0, Main.Instance.Nui.GetActivePopupsCount());
		}
	}
}
