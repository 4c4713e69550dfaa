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
}
