using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Zenmetor.Plugins.AInAppPurchase;

/// <summary>
/// The shop and the upgrade trees as a player past the tutorial reaches them from the home hub
/// (profile PastTutorial: 1000 soft currency, 50 hard, the three start weapons and the start suit).
/// </summary>
public class ShopTests
{
	private const string Profile = "PastTutorial";

	private const string Hub = "Main/UI Root/Camera/";

	private const string Shop = Hub + "ShopScreen(Clone)/";

	private static StatsSave.Controller Stats
	{
		get { return Main.Instance.PlayerInfo.stats; }
	}

	private static GameRun Home(string profile = Profile)
	{
		GameRun run = new GameRun(profile);
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
		return run;
	}

	// The weapons shop's list of one range (Short, Medium or Long), the plate of the item selected.
	private static GameRun WeaponsOfRange(string range, string item, string profile = Profile)
	{
		GameRun run = Home(profile);
		run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/WeaponsButton");
		run.Tap(Shop + "BottomButtons/" + range + "RangeButton");
		Select(run, item);
		return run;
	}

	// A tap on a weapon's plate; its buttons are set once its model has loaded.
	private static void Select(GameRun run, string item)
	{
		run.Tap(Plate(run, item).gameObject);
		run.RunUntil(() => ((ShopScreen)Main.Instance.Nui.screen).IsWeaponLoaded(), "the weapon's model");
	}

	private static CommonShopItemPlate Plate(GameRun run, string item)
	{
		return run.Find(Shop + "Bottom/Items/List/Grid").GetComponentsInChildren<CommonShopItemPlate>().Single(p => p.item.id == item);
	}

	// The selected item's first and second buy buttons, as the shop creates them.
	private static UIMainButton BuyButton(GameRun run, int index)
	{
		return run.Find(Shop + "BottomRight").GetComponentsInChildren<UIMainButton>(true)[index];
	}

	/// <summary>
	/// E1: a weapon bought for hard currency: its plate with its picture (from its bundle), the
	/// price on the buy button, the confirmation, the currency spent and the weapon owned and
	/// equipped, as the next start finds it.
	/// </summary>
	[Fact]
	public void AWeaponBoughtForHardCurrencyIsConfirmedPaidAndEquipped()
	{
		using (GameRun run = WeaponsOfRange("Short", "SG_T1_02"))
		{
			UITexture picture = Plate(run, "SG_T1_02").transform.Find("WeaponTexture").GetComponent<UITexture>();
			run.RunUntil(() => picture.mainTexture != null, "the plate's picture");
			UIMainButton buy = BuyButton(run, 0);
			Assert.Equal("40", buy.label2.text);
			run.Tap(buy.gameObject);
			Assert.Equal(UIUtil.FormatCurrencyString(40, "hard"), run.Find(Hub + "ConfirmationPopup/PurchasePopup(Clone)/PriceBlock/Price").GetComponent<UILabel>().text);
			Assert.Equal(50, Stats.hardCurrency);
			run.Tap(Hub + "ConfirmationPopup/PurchasePopup(Clone)/ConfirmButton");
			Assert.Equal(10, Stats.hardCurrency);
			Assert.True(Main.Instance.PlayerInfo.weapons.IsEquipped("SG_T1_02", CostumeData.eCostumeType.Player));

			Assert.True(run.Restart());
			Assert.True(Main.Instance.PlayerInfo.weapons.HasWeapon("SG_T1_02"));
			Assert.Equal(10, Stats.hardCurrency);
			Assert.Equal(1000, Stats.softCurrency);
		}
	}

	private const string NoCurrency = Hub + "NotEnoughCurrencyPopup/NoCurrencyPopup(Clone)/";

	/// <summary>
	/// E1's other currencies (profile ShopVeteran: 100 reward points): a weapon's second price in
	/// soft currency and another's in reward points are paid at once, without the confirmation.
	/// </summary>
	[Fact]
	public void WeaponsAreBoughtForSoftCurrencyAndRewardPoints()
	{
		using (GameRun run = WeaponsOfRange("Short", "SG_T1_02", "ShopVeteran"))
		{
			run.Tap(BuyButton(run, 1).gameObject);
			Assert.Equal(200, Stats.softCurrency);
			Assert.True(Main.Instance.PlayerInfo.weapons.HasWeapon("SG_T1_02"));

			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/BackButton");
			run.Tap(Shop + "BottomButtons/LongRangeButton");
			Select(run, "SR_T1_03");
			Assert.Equal("80", BuyButton(run, 1).label2.text);
			run.Tap(BuyButton(run, 1).gameObject);
			Assert.Equal(20, Stats.rp);
			Assert.Equal(50, Stats.hardCurrency);
			Assert.True(Main.Instance.PlayerInfo.weapons.HasWeapon("SR_T1_03"));
		}
	}

	/// <summary>
	/// A shortfall spends nothing: short of hard currency the popup offers the bank; short of soft
	/// currency it offers to cover the difference with hard currency (4000 soft at tier 1 is
	/// 4000 x 0.0004 x 20 = 32 hard), which buys the weapon for its soft price.
	/// </summary>
	[Fact]
	public void AShortfallIsCoveredByConvertingHardCurrency()
	{
		using (GameRun run = WeaponsOfRange("Short", "SG_T1_03"))
		{
			run.Tap(BuyButton(run, 0).gameObject);
			Assert.Equal("Not enough " + UIUtil.FormatCurrencyIconFromFont("hard") + ". Get more?", run.Find(NoCurrency + "Message").GetComponent<UILabel>().text);
			run.Tap(NoCurrency + "CancelButton");
			Assert.Null(GameObject.Find(NoCurrency));
			Assert.Equal(50, Stats.hardCurrency);

			run.Tap(BuyButton(run, 1).gameObject);
			Assert.EndsWith(" 32", run.Find(NoCurrency + "ConfirmButton/Label1").GetComponent<UILabel>().text);
			run.Tap(NoCurrency + "ConfirmButton");
			Assert.Equal(18, Stats.hardCurrency);
			Assert.Equal(0, Stats.softCurrency);
			Assert.True(Main.Instance.PlayerInfo.weapons.HasWeapon("SG_T1_03"));
		}
	}

	/// <summary>
	/// E2: the loadout from the shop: a bought weapon is equipped in its range's slot; Equip on
	/// another owned weapon of that range puts it in the slot instead, as the next start finds it.
	/// </summary>
	[Fact]
	public void EquipPutsAnOwnedWeaponInItsRangeSlot()
	{
		using (GameRun run = WeaponsOfRange("Short", "SG_T1_02"))
		{
			run.Tap(BuyButton(run, 0).gameObject);
			run.Tap(Hub + "ConfirmationPopup/PurchasePopup(Clone)/ConfirmButton");
			Select(run, "SG_T1_01");
			UIMainButton equip = BuyButton(run, 0);
			Assert.Equal("Equip", equip.label1.text);
			run.Tap(equip.gameObject);
			Assert.Equal("Equipped", Plate(run, "SG_T1_01").statusLabel.text);
			Assert.Equal("Owned", Plate(run, "SG_T1_02").statusLabel.text);

			// The app's suspend saves the profile.
			EngineHost.ApplicationPause(true);
			run.Frames(1);
			Assert.True(run.Restart());
			WeaponsSave.Controller weapons = Main.Instance.PlayerInfo.weapons;
			Assert.True(weapons.IsEquipped("SG_T1_01", CostumeData.eCostumeType.Player));
			Assert.Equal(new[] { "SG_T1_01", "AR_T1_01", "SR_T1_DU_SRT1DU" }.OrderBy(w => w), weapons.EnumerateWeaponsInInventory(CostumeData.eCostumeType.Player).OrderBy(w => w));
		}
	}

	/// <summary>
	/// A stronger rifle bought meets the power that the escalation mission wants (profile
	/// BaseUpgraded, past Mission01): its map icon then opens the mission's panel, with the weapon
	/// button, in place of the upgrade panel.
	/// </summary>
	[Fact]
	public void AStrongerRifleBoughtOpensTheEscalationMissionsPanel()
	{
		using (GameRun run = WeaponsOfRange("Medium", "AR_T1_02", "BaseUpgraded"))
		{
			const string Map = Hub + "MissionsScreen(Clone)/";
			run.Tap(BuyButton(run, 0).gameObject);
			run.Tap(Hub + "ConfirmationPopup/PurchasePopup(Clone)/ConfirmButton");
			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/BackButton");
			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/BackButton");
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
			run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
			run.Tap(Map + "Center/Map/MapIcon(Clone)");
			Assert.Equal("T1_ESC_01", run.Find(Map + "TopRight/InfoPanel").GetComponent<MissionInfoPanel>().SelectedMission.id);
			run.Find(Map + "TopRight/InfoPanel/EquippedWeaponButton");
		}
	}

	// A player of tables that start with no medium range weapon (the server's Common.xml names
	// none) who owns none: online, the profile's rifle taken out of its save, started again.
	private static GameRun WithoutARifle()
	{
		GameRun run = new GameRun(Profile, online: true, publish: served => ContentTests.Publish(served, (manifest, root) => ContentTests.ChangeConfigCore(manifest, root, 2,
			ContentTests.CommonEntry, text => text.Replace("startMediumRangeWeapon=\"AR_T1_01\"", "startMediumRangeWeapon=\"\""))));
		string save = Path.Combine(run.PersistentFolder, Const.SaveFileName);
		File.WriteAllText(save, Regex.Replace(File.ReadAllText(save), @"\s*<item>\s*<key>\s*<string>AR_T1_01</string>[\s\S]*?</item>", string.Empty));
		Assert.True(run.Restart());
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
		Assert.DoesNotContain("AR_T1_01", Main.Instance.PlayerInfo.weapons.EnumerateWeapons());
		return run;
	}

	/// <summary>
	/// The story mission's panel (a medium range mission) for a player without a medium range
	/// weapon: its weapon button has no upgrade tree to open, and the map stays.
	/// </summary>
	[Fact]
	public void WithoutAWeaponOfItsRangeTheMissionsWeaponButtonOpensNoTree()
	{
		using (GameRun run = WithoutARifle())
		{
			const string Map = Hub + "MissionsScreen(Clone)/";
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
			run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
			run.Tap(Map + "Center/Map/MapIcon_Story(Clone)");
			Assert.Equal("Mission01", run.Find(Map + "TopRight/InfoPanel").GetComponent<MissionInfoPanel>().SelectedMission.id);
			run.Tap(Map + "TopRight/InfoPanel/EquippedWeaponButton");
			Assert.True(Main.Instance.Nui.screen is MissionsScreen);
		}
	}

	/// <summary>
	/// The weapon selection screen (nothing but its own back action opens it) of a player without a
	/// medium range weapon: that range's arrows have no weapon to step to and its upgrade button no
	/// tree to open; the screen and the loadout stay.
	/// </summary>
	[Fact]
	public void TheWeaponSelectionsButtonsOfARangeWithoutAWeaponChangeNothing()
	{
		using (GameRun run = WithoutARifle())
		{
			const string Selection = Hub + "WeaponSelectionScreen(Clone)/";
			Main.Instance.Nui.OpenWeaponSelectionScreen();
			run.Frames(1);
			run.Tap(Selection + "MedRangeLeft");
			run.Tap(Selection + "MedRangeRight");
			run.Tap(Selection + "MedRangeUpgrade");
			Assert.True(Main.Instance.Nui.screen is WeaponSelectionScreen);
			Assert.Equal(new[] { "SG_T1_01", "SR_T1_DU_SRT1DU" }, Main.Instance.PlayerInfo.weapons.EnumerateWeaponsInInventory(CostumeData.eCostumeType.Player).OrderBy(w => w));
		}
	}

	/// <summary>
	/// E4: the consumables: the secondary fire button lists the medkit's packs; one bought for soft
	/// currency is confirmed, paid and given; one the profile cannot afford spends nothing.
	/// </summary>
	[Fact]
	public void AConsumablePackBoughtIsPaidAndGiven()
	{
		using (GameRun run = Home())
		{
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/WeaponsButton");
			run.Tap(Shop + "BottomButtons/SecondaryFireButton");
			ConsumableShopItemPlate[] packs = run.Find(Shop + "Center/Consumables/List/Grid").GetComponentsInChildren<ConsumableShopItemPlate>();
			Assert.Equal(2, packs.Length);
			int medkits = Main.Instance.PlayerInfo.consumables.GetConsumableCount("medkit");

			run.Tap(packs[1].GetComponentInChildren<UIMainButton>().gameObject);
			Assert.Equal("Not enough " + UIUtil.FormatCurrencyIconFromFont("hard") + ". Get more?", run.Find(NoCurrency + "Message").GetComponent<UILabel>().text);
			run.Tap(NoCurrency + "CancelButton");

			UIMainButton buy = packs[0].GetComponentInChildren<UIMainButton>();
			Assert.Equal("100", buy.label2.text);
			run.Tap(buy.gameObject);
			run.Tap(Hub + "ConfirmationPopup/PurchasePopup(Clone)/ConfirmButton");
			Assert.Equal(900, Stats.softCurrency);
			Assert.Equal(50, Stats.hardCurrency);
			Assert.Equal(medkits + 1, Main.Instance.PlayerInfo.consumables.GetConsumableCount("medkit"));

			Assert.True(run.Restart());
			Assert.Equal(medkits + 1, Main.Instance.PlayerInfo.consumables.GetConsumableCount("medkit"));
			Assert.Equal(900, Stats.softCurrency);
		}
	}

	/// <summary>
	/// E5: a weapon pack in the specials shop: its contents on the pack plates, bought for hard
	/// currency and confirmed: its weapon, medkits, ability and soft currency are given, with the
	/// purchase message, as the next start finds them.
	/// </summary>
	[Fact]
	public void AWeaponPackBoughtGivesItsContents()
	{
		using (GameRun run = Home())
		{
			int medkits = Main.Instance.PlayerInfo.consumables.GetConsumableCount("medkit");
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SpecialsButton");
			run.Tap(Plate(run, "PACK_WEAPON_01").gameObject);
			Assert.Equal("x2", run.Find(Shop + "Right/Pack/Plate2/count").GetComponent<UILabel>().text);
			run.Tap(Shop + "PackItems/PackButton");
			run.Tap(Hub + "ConfirmationPopup/PurchasePopup(Clone)/ConfirmButton");
			run.Find(Hub + "InfoPopup(Clone)");
			Assert.Equal(20, Stats.hardCurrency);
			Assert.Equal(1500, Stats.softCurrency);

			Assert.True(run.Restart());
			Assert.True(Main.Instance.PlayerInfo.weapons.HasWeapon("AR_T1_03"));
			Assert.True(Main.Instance.PlayerInfo.abilities.HasAbility("ABILITY_SCAN"));
			Assert.Equal(medkits + 2, Main.Instance.PlayerInfo.consumables.GetConsumableCount("medkit"));
			Assert.Equal(1500, Stats.softCurrency);
		}
	}

	private const string Box = Hub + "MysteryBoxPopup(Clone)/";

	// The prize that the box's saved seed draws, as the spin draws it.
	private static BoxData SeededPrize(string box)
	{
		UnityEngine.Random.seed = Stats.GetMysteryBoxSpinSeed(box);
		return BoxData.GetFromBox(box);
	}

	// Waits for the reel to stop on the prize and claims it.
	private static void Claim(GameRun run)
	{
		run.RunUntil(() => GameObject.Find(Box + "Bottom/StopButton") != null, "the reel stopping");
		run.Tap(Box + "Bottom/StopButton");
		run.RunUntil(() => GameObject.Find(Box + "Bottom/SpinOnceButton") != null || GameObject.Find(Box + "Bottom/FreeSpin") != null, "the box ready to spin again");
	}

	// What a prize of the default box (200 soft, 5 hard or two medkits) adds up to.
	private static int Holdings(string item)
	{
		return item == "sc" ? Stats.softCurrency : item == "hc" ? Stats.hardCurrency : Main.Instance.PlayerInfo.consumables.GetConsumableCount("medkit");
	}

	/// <summary>
	/// E5's suit pack on the suits' page: its contents, and its buy button, sold through the store,
	/// asks for a connection offline; nothing is given.
	/// </summary>
	[Fact]
	public void ASuitPackIsSoldThroughTheStore()
	{
		using (GameRun run = Home())
		{
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SkinsButton");
			run.Tap(Plate(run, "PACK_SUIT_01").gameObject);
			Assert.Equal("x2", run.Find(Suits + "PackInfo/Consumables/Item1/count").GetComponent<UILabel>().text);
			run.RunUntil(() => !run.Find(Suits + "Buttons/BuyButton").GetComponent<UIMainButton>().isDisabled, "the pack's model");
			run.Tap(Suits + "Buttons/BuyButton");
			Assert.Equal("This needs an internet connection. Please connect and try again.", run.Find(Hub + "InfoPopup(Clone)/TextLabel").GetComponent<UILabel>().text);
			Assert.False(Main.Instance.PlayerInfo.costumes.HasCostume("SUIT_PLAYER_02"));
			Assert.Equal(50, Stats.hardCurrency);
		}
	}

	// Online, the suits' page with the pack's plate selected, once its model has loaded.
	private static GameRun SuitPack(string pack)
	{
		GameRun run = new GameRun(Profile, online: true);
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
		run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SkinsButton");
		run.Tap(Plate(run, pack).gameObject);
		run.RunUntil(() => !run.Find(Suits + "Buttons/BuyButton").GetComponent<UIMainButton>().isDisabled, "the pack's model");
		return run;
	}

	/// <summary>
	/// E5: online, the suit pack's Buy reaches the store, which answers unpaid (its popup, nothing
	/// given); a purchase the store completes gives the pack's suit, as the next start finds it.
	/// </summary>
	[Fact]
	public void ASuitPackBoughtOnlineEndsUnpaidUnlessTheStoreCompletesIt()
	{
		using (GameRun run = SuitPack("PACK_SUIT_01"))
		{
			run.Tap(Suits + "Buttons/BuyButton");
			run.RunUntil(() => GameObject.Find(Hub + "InfoPopup(Clone)") != null, "the store's answer");
			Assert.False(Main.Instance.PlayerInfo.costumes.HasCostume("SUIT_PLAYER_02"));
			Assert.Equal(50, Stats.hardCurrency);
			run.Tap(Hub + "InfoPopup(Clone)/Button1");

			AInAppPurchase.TestCompletesPurchases = true;
			run.Tap(Suits + "Buttons/BuyButton");
			run.RunUntil(() => Main.Instance.PlayerInfo.costumes.HasCostume("SUIT_PLAYER_02"), "the pack's delivery");
			run.Frames(1);
			Assert.True(run.Restart());
			Assert.True(Main.Instance.PlayerInfo.costumes.HasCostume("SUIT_PLAYER_02"));
			Assert.Equal(100, Stats.hardCurrency);
		}
	}

	/// <summary>
	/// With the suit pack's suit bought and the pack made cheaper and of another A/B variant, the
	/// hero's pack and a copy of it (as a shop override's config copies its items) both sell
	/// through the hero's pack's first store item.
	/// </summary>
	[Fact]
	public void ACopiedPackSellsThroughTheSameStoreItemAsThePack()
	{
		using (GameRun run = Home())
		{
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SkinsButton");
			run.Tap(Suits + "AvatarInfo/NextButton");
			run.Tap(Suits + "Buttons/Button1");
			run.Tap(Hub + "ConfirmationPopup/PurchasePopup(Clone)/ConfirmButton");
			CostumePackShopItem suitPack = (CostumePackShopItem)Main.Instance.ShopData.GetStoreItem("PACK_SUIT_01");
			suitPack.packvariant = "B";
			suitPack.DeafultIAP.defaultPrice = 1.99m;
			CostumePackShopItem pack = (CostumePackShopItem)Main.Instance.ShopData.GetStoreItem("PACK_ARNOLD_01");
			StoreConfigItem first = Main.Instance.ShopData.GetStoreItem("PACK_ARNOLD_01_1");
			Assert.Same(first, pack.GetIAPItem());
			Assert.Same(first, ((CostumePackShopItem)pack.Clone()).GetIAPItem());
		}
	}

	private const string HeroHud = Hub + "HudScreenArnold(Clone)/";

	/// <summary>
	/// The second hero's pack is sold through the store too: a purchase the store completes gives
	/// and dresses the hero's costume (the bought popup), and the next start reaches home. Mission01
	/// played in the costume opens the hero's HUD, whose side bar's arrows play as the hero covers
	/// out to fire; held fire wins it and the game goes home.
	/// </summary>
	[Fact]
	public void TheHerosPackIsBoughtThroughTheStoreAndItsCostumeStartsHomeAndWinsAMission()
	{
		using (GameRun run = SuitPack("PACK_ARNOLD_01"))
		{
			AInAppPurchase.TestCompletesPurchases = true;
			run.Tap(Suits + "Buttons/BuyButton");
			run.RunUntil(() => GameObject.Find(Hub + "InfoPopup(Clone)") != null, "the bought popup");
			Assert.Equal("Arnold_Level1", Main.Instance.PlayerInfo.costumes.GetEquippedCostume());
			Assert.Equal(50, Stats.hardCurrency);
			run.Frames(1);
			Assert.True(run.Restart());
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
			Assert.Equal("Arnold_Level1", Main.Instance.PlayerInfo.costumes.GetEquippedCostume());

			MissionTests.PlayMission01(run);
			run.RunUntil(() => Scene.Player != null && Scene.Enemies.Count > 0, "the first wave");
			GameObject fire = run.Find(HeroHud + "BottomRight/FireButton");
			fire.SendMessage("OnPress", true);
			run.RunUntil(() => run.Find(HeroHud + "Left/SideBarLeft/SideBarLeftArrow1").GetComponent<UIAnimation>().isPlaying, "the side bar's arrows");
			run.RunUntil(() => GameObject.Find(Hub + "MissionFinalPopup(Clone)/All/OkButton") != null, "the mission's end", 4000);
			fire.SendMessage("OnPress", false);
			Assert.Equal(Mission1.ExitReason.Success, Main.Instance.AppGame.lastMissionReward.reason);
			run.Tap(Hub + "MissionFinalPopup(Clone)/All/OkButton");
			run.RunUntil(MissionTests.AtHome, "the Home scene's game mode");
		}
	}

	private const string SpecialPack = Hub + "SpecialPackPopup(Clone)/";

	/// <summary>
	/// E5: the timed special pack: when the starter pack's window opens (profile StarterPackDue:
	/// the base's tutorial over and the mission that opens it done), the hub offers it at the
	/// store's price; bought for real money, the store answers unpaid and nothing is given; the
	/// hub's special pack button offers it again.
	/// </summary>
	[Fact]
	public void TheSpecialPackIsOfferedAndTheStoreAnswersUnpaid()
	{
		using (GameRun run = new GameRun("StarterPackDue", online: true))
		{
			run.RunUntil(() => GameObject.Find(SpecialPack) != null, "the special pack's offer");
			Assert.Equal("4.99", run.Find(SpecialPack + "Button1/Label2").GetComponent<UILabel>().text);
			run.Tap(SpecialPack + "Button1");
			run.RunUntil(() => GameObject.Find(Hub + "InfoPopup(Clone)") != null, "the store's answer");
			Assert.Equal("Your purchase failed.", run.Find(Hub + "InfoPopup(Clone)/TextLabel").GetComponent<UILabel>().text);
			Assert.False(Main.Instance.PlayerInfo.weapons.HasWeapon("AR_T1_03"));
			Assert.Equal(50, Stats.hardCurrency);

			run.Tap(Hub + "InfoPopup(Clone)/Button1");
			run.Tap(SpecialPack + "CloseButton");
			Assert.Null(GameObject.Find(SpecialPack));
			run.Tap(Hub + "HomeOverlay(Clone)/TopRight/SpecialPack");
			run.Find(SpecialPack + "Button1");
		}
	}

	/// <summary>
	/// E6: the mystery box: the specials shop opens the default box's reel with its 1, 5 and 10
	/// spin prices; a spin bought for hard currency stops on the prize its saved seed draws, which
	/// the claim gives; ten spins the profile cannot afford are refused.
	/// </summary>
	[Fact]
	public void AMysteryBoxSpinGivesThePrizeItsSeedDraws()
	{
		using (GameRun run = Home())
		{
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SpecialsButton");
			Assert.Equal(new[] { 10, 40, 70 }.Select(p => UIUtil.FormatHcCurrencyString(p, true)), new[] { "SpinOnceButton", "SpinFiveTimesButton", "SpinTenTimesButton" }.Select(b => run.Find(Box + "Bottom/" + b + "/Label2").GetComponent<UILabel>().text));
			run.Tap(Box + "Bottom/SpinTenTimesButton");
			Assert.Equal("Not enough " + UIUtil.FormatCurrencyIconFromFont("hard") + ". Get more?", run.Find(NoCurrency + "Message").GetComponent<UILabel>().text);
			run.Tap(NoCurrency + "CancelButton");

			run.Tap(Box + "Bottom/SpinOnceButton");
			Assert.Equal(40, Stats.hardCurrency);
			BoxData prize = SeededPrize("BOX_DEFAULT");
			int before = Holdings(prize.item);
			Claim(run);
			Assert.Equal(before + prize.amount, Holdings(prize.item));
			Assert.Equal(0, Stats.GetMysteryBoxSpinCount("BOX_DEFAULT"));

			Assert.True(run.Restart());
			Assert.Equal(before + prize.amount, Holdings(prize.item));
		}
	}

	/// <summary>
	/// E6 with a free spin and reward points (profile ShopVeteran): the default box offers its
	/// free spin in place of the single spin and spins it for nothing; the plasma box's spin is
	/// paid in reward points. Each claim gives the prize its seed draws.
	/// </summary>
	[Fact]
	public void AFreeSpinCostsNothingAndThePlasmaBoxIsPaidInRewardPoints()
	{
		using (GameRun run = Home("ShopVeteran"))
		{
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SpecialsButton");
			Assert.Null(GameObject.Find(Box + "Bottom/SpinOnceButton"));
			Assert.Equal("x1", run.Find(Box + "Bottom/FreeSpin/Label2").GetComponent<UILabel>().text);
			run.Tap(Box + "Bottom/FreeSpin");
			BoxData prize = SeededPrize("BOX_DEFAULT");
			int before = Holdings(prize.item);
			Claim(run);
			Assert.Equal(before + prize.amount, Holdings(prize.item));
			Assert.Equal(0, Stats.freeMysteryBoxSpin);
			Assert.Equal(prize.item == "hc" ? 55 : 50, Stats.hardCurrency);

			run.Tap(Plate(run, "BOX_RP").gameObject);
			Assert.Equal(UIUtil.FormatRpCurrencyString(20, true), run.Find(Box + "Bottom/SpinOnceButton/Label2").GetComponent<UILabel>().text);
			run.Tap(Box + "Bottom/SpinOnceButton");
			Assert.Equal(80, Stats.rp);
			prize = SeededPrize("BOX_RP");
			before = Holdings(prize.item);
			Claim(run);
			Assert.Equal(before + prize.amount, Holdings(prize.item));
		}
	}

	/// <summary>
	/// A spin bought and cut short by the app's end is not lost nor drawn again: the next start's
	/// box spins it with the seed saved at the purchase.
	/// </summary>
	[Fact]
	public void ASpinCutShortIsDrawnWithItsSavedSeedOnTheNextStart()
	{
		using (GameRun run = Home())
		{
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SpecialsButton");
			run.Tap(Box + "Bottom/SpinOnceButton");
			int seed = Stats.GetMysteryBoxSpinSeed("BOX_DEFAULT");
			BoxData prize = SeededPrize("BOX_DEFAULT");

			Assert.True(run.Restart());
			Assert.Equal(1, Stats.GetMysteryBoxSpinCount("BOX_DEFAULT"));
			Assert.Equal(seed, Stats.GetMysteryBoxSpinSeed("BOX_DEFAULT"));
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
			int before = Holdings(prize.item);
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SpecialsButton");
			Claim(run);
			Assert.Equal(before + prize.amount, Holdings(prize.item));
		}
	}

	private const string Reward = Hub + "RewardPopup(Clone)/";

	/// <summary>
	/// E7: a weapon's parts from the parts box: each spin's part is shown as received (1 / 3,
	/// 2 / 3); with the third the parts popup offers the craft, which opens the weapon in the shop
	/// with all its parts in, and the forge gives the weapon.
	/// </summary>
	[Fact]
	public void AWeaponIsForgedOnceTheBoxHasGivenAllItsParts()
	{
		using (GameRun run = Home())
		{
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SpecialsButton");
			run.Tap(Plate(run, "BOX_PARTS").gameObject);
			for (int part = 1; part <= 3; part++)
			{
				run.Tap(Box + "Bottom/SpinOnceButton");
				run.RunUntil(() => GameObject.Find(Box + "Bottom/StopButton") != null, "the reel stopping");
				run.Tap(Box + "Bottom/StopButton");
				Assert.Equal(part + " / 3", run.Find(Reward + "Count").GetComponent<UILabel>().text);
				run.Tap(Reward + "OkButton");
				run.RunUntil(() => GameObject.Find(Box + "Bottom/SpinOnceButton") != null, "the box ready to spin again");
			}
			Assert.Equal(20, Stats.hardCurrency);
			Assert.Equal("You have all the weapon parts!", run.Find(Reward + "Title").GetComponent<UILabel>().text);
			run.Tap(Reward + "CraftButton");

			run.RunUntil(() => ((ShopScreen)Main.Instance.Nui.screen).IsWeaponLoaded(), "the weapon's model");
			Assert.Equal("3 / 3", run.Find(Shop + "WeaponParts/LeftBottom/Icons/Data").GetComponent<UILabel>().text);
			Assert.False(Main.Instance.PlayerInfo.weapons.HasWeapon("SR_T1_02"));
			run.Tap(Shop + "WeaponParts/RightBottom/SupplyCrateButton");
			Assert.True(Main.Instance.PlayerInfo.weapons.HasWeapon("SR_T1_02"));
			Assert.Equal(20, Stats.hardCurrency);

			Assert.True(run.Restart());
			Assert.True(Main.Instance.PlayerInfo.weapons.IsEquipped("SR_T1_02", CostumeData.eCostumeType.Player));
		}
	}

	private const string Upgrades = Hub + "UpgradeScreen(Clone)/";

	// The shotgun's upgrade tree, opened from its Upgrade button in the weapons shop, once it has
	// selected its first node to buy (0.2 s after it opens).
	private static GameRun ShotgunTree(string profile = Profile)
	{
		GameRun run = WeaponsOfRange("Short", "SG_T1_01", profile);
		run.Tap(BuyButton(run, 1).gameObject);
		float opened = Time.time;
		run.RunUntil(() => Time.time > opened + 0.3f, "the default node's selection");
		return run;
	}

	private static UpgradeTreeNode Node(GameRun run, string nodeId)
	{
		return run.Find(Upgrades + "Center/NodeRoot/List").GetComponentsInChildren<UpgradeTreeNode>().Single(n => n.NodeData.nodeId == nodeId);
	}

	private static UIMainButton NodeButton(GameRun run, int number)
	{
		return run.Find(Upgrades + "Bottom/Buttons/Button" + number).GetComponent<UIMainButton>();
	}

	/// <summary>
	/// E8: the shotgun's upgrade tree from its shop plate: the first node bought for soft currency
	/// runs its timer, which hard currency finishes at once; the next node then opens, and the one
	/// after it stays locked until that one is done. The upgrades are saved.
	/// </summary>
	[Fact]
	public void AnUpgradeNodeBoughtRunsItsTimerWhichHardCurrencyFinishes()
	{
		using (GameRun run = ShotgunTree())
		{
			Assert.Equal(UpgradeTreeNode.State.Locked, Node(run, "1").currentState);
			Assert.Equal("300", NodeButton(run, 1).label2.text);
			run.Tap(NodeButton(run, 1).gameObject);
			Assert.Equal(700, Stats.softCurrency);
			Assert.Equal(UpgradeTreeNode.State.Upgrading, Node(run, "0").currentState);
			Assert.Equal(UIUtil.FormatCurrencyString(5, "hard", true), NodeButton(run, 2).label2.text);

			run.Tap(NodeButton(run, 2).gameObject);
			Assert.Equal(45, Stats.hardCurrency);
			Assert.Equal(UpgradeTreeNode.State.Upgraded, Node(run, "0").currentState);
			Assert.Equal(UpgradeTreeNode.State.Available, Node(run, "1").currentState);
			Assert.Equal(UpgradeTreeNode.State.Locked, Node(run, "2").currentState);

			Assert.True(run.Restart());
			UpgradeTreeData tree = Main.Instance.Data.upgradeTrees["SG_T1_01"];
			Assert.True(Main.Instance.PlayerInfo.upgrades.IsUpgraded("SG_T1_01", tree.GetNode("0")));
			Assert.False(Main.Instance.PlayerInfo.upgrades.IsUpgraded("SG_T1_01", tree.GetNode("1")));
		}
	}

	/// <summary>
	/// An upgrade's timer runs by the clock: a node bought for hard currency is done at once; the
	/// next one bought for soft currency (a second's upgrade) completes with the upgrade screen left
	/// for the shop, whose hub announces it.
	/// </summary>
	[Fact]
	public void AnUpgradeEndsByTheClockAndTheHubAnnouncesIt()
	{
		using (GameRun run = ShotgunTree())
		{
			run.Tap(NodeButton(run, 2).gameObject);
			Assert.Equal(40, Stats.hardCurrency);
			Assert.Equal(UpgradeTreeNode.State.Upgraded, Node(run, "0").currentState);
			run.Tap(Node(run, "1").mButton.gameObject);
			run.Tap(NodeButton(run, 1).gameObject);
			Assert.Equal(600, Stats.softCurrency);
			Assert.Equal(UpgradeTreeNode.State.Upgrading, Node(run, "1").currentState);

			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/BackButton");
			Assert.True(Main.Instance.Nui.screen is ShopScreen);
			run.RunUntil(() =>
			{
				System.Threading.Thread.Sleep(10);
				return GameObject.Find(Hub + "InfoPopup(Clone)") != null;
			}, "the upgrade's end");
			Assert.Equal("Your weapon upgrade is complete.", run.Find(Hub + "InfoPopup(Clone)/TextLabel").GetComponent<UILabel>().text);
			Assert.True(Main.Instance.PlayerInfo.upgrades.IsUpgraded("SG_T1_01", Main.Instance.Data.upgradeTrees["SG_T1_01"].GetNode("1")));
		}
	}

	private const string Ammo = Hub + "AmmoUpgradePopUp(Clone)/";

	/// <summary>
	/// E11: the shotgun's ammo upgrade (profile ShopVeteran: 100 reward points, the vault's
	/// size): its price in reward points (150) is more than the vault holds, so the vault popup
	/// asks for a bigger vault and nothing is spent; bought for hard currency, the armour piercing
	/// model takes the shotgun's slot, as the next start finds it.
	/// </summary>
	[Fact]
	public void TheAmmoUpgradeNeedsABiggerVaultForItsPlasmaPriceAndIsBoughtWithHardCurrency()
	{
		using (GameRun run = ShotgunTree("ShopVeteran"))
		{
			run.Tap(Upgrades + "Bottom/AmmoButton");
			Assert.Equal("150", run.Find(Ammo + "RPButton/Label2").GetComponent<UILabel>().text);
			run.Tap(Ammo + "RPButton");
			Assert.Equal("Your vault holds only 100 plasma cells, but this costs 150. Upgrade the vault at the base first.", run.Find(Hub + "VaultUpgradeRequiredPopup(Clone)/Message").GetComponent<UILabel>().text);
			run.Tap(Hub + "VaultUpgradeRequiredPopup(Clone)/CloseButton");
			Assert.Equal(100, Stats.rp);

			run.Tap(Ammo + "HCButton");
			Assert.Null(GameObject.Find(Ammo));
			Assert.Equal(20, Stats.hardCurrency);
			Assert.True(Main.Instance.PlayerInfo.weapons.IsEquipped("SG_T1_01_AP", CostumeData.eCostumeType.Player));
			Assert.False(Main.Instance.PlayerInfo.weapons.IsEquipped("SG_T1_01", CostumeData.eCostumeType.Player));

			Assert.True(run.Restart());
			Assert.True(Main.Instance.PlayerInfo.weapons.IsEquipped("SG_T1_01_AP", CostumeData.eCostumeType.Player));
			Assert.True(Main.Instance.PlayerInfo.upgrades.IsUpgraded("SG_T1_01", Main.Instance.Data.upgradeTrees["SG_T1_01"].GetNode("3")));
		}
	}

	/// <summary>
	/// E9: the shotgun's breakthrough node (profile ShopVeteran) opens only once every node before
	/// it is done; it is then bought for reward points and done at once.
	/// </summary>
	[Fact]
	public void TheBreakthroughNodeOpensAfterTheNodesBeforeItAndIsBoughtWithPlasma()
	{
		using (GameRun run = ShotgunTree("ShopVeteran"))
		{
			run.Tap(NodeButton(run, 2).gameObject);
			Assert.Equal(UpgradeTreeNode.State.Locked, Node(run, "2").currentState);
			run.Tap(Node(run, "1").mButton.gameObject);
			run.Tap(NodeButton(run, 2).gameObject);
			Assert.Equal(25, Stats.hardCurrency);
			Assert.Equal(UpgradeTreeNode.State.Available, Node(run, "2").currentState);

			run.Tap(Node(run, "2").mButton.gameObject);
			Assert.Equal("60", NodeButton(run, 1).label2.text);
			run.Tap(NodeButton(run, 1).gameObject);
			Assert.Equal(40, Stats.rp);
			Assert.Equal(25, Stats.hardCurrency);
			Assert.Equal(UpgradeTreeNode.State.Upgraded, Node(run, "2").currentState);
			Assert.True(Main.Instance.PlayerInfo.upgrades.IsUpgraded("SG_T1_01", Main.Instance.Data.upgradeTrees["SG_T1_01"].GetNode("2")));
		}
	}

	private const string Suits = Shop + "AvatarPack/";

	/// <summary>
	/// E3: the suits' page from the hub's skins button: the equipped start suit; the next suit,
	/// bought for hard currency and confirmed, is given and worn; Equip puts the start suit on
	/// again; the helmets' page sells the second helmet, which is then worn. The next start finds
	/// them so.
	/// </summary>
	[Fact]
	public void SuitsAndHelmetsAreBoughtAndEquippedOnTheSuitsPage()
	{
		using (GameRun run = Home())
		{
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SkinsButton");
			Assert.Equal("Equipped", run.Find(Suits + "Buttons/EquipButton/Label1").GetComponent<UILabel>().text);
			run.Tap(Suits + "AvatarInfo/NextButton");
			Assert.Equal("Combat suit", run.Find(Suits + "AvatarInfo/AttachmentName").GetComponent<UILabel>().text);
			Assert.Equal("40", run.Find(Suits + "Buttons/Button1/Label2").GetComponent<UILabel>().text);
			run.Tap(Suits + "Buttons/Button1");
			run.Tap(Hub + "ConfirmationPopup/PurchasePopup(Clone)/ConfirmButton");
			Assert.Equal(10, Stats.hardCurrency);
			CostumesSave.Controller suits = Main.Instance.PlayerInfo.costumes;
			Assert.Equal("SUIT_PLAYER_02", suits.GetEquippedCostume());

			run.Tap(Suits + "AvatarInfo/PreviousButton");
			run.Tap(Suits + "Buttons/EquipButton");
			Assert.Equal("SUIT_PLAYER_01", suits.GetEquippedCostume());

			run.Tap(Suits + "SwitchGroup/SwitchButton");
			run.Tap(Suits + "AvatarInfo/NextButton");
			Assert.Equal("Combat helmet", run.Find(Suits + "AvatarInfo/AttachmentName").GetComponent<UILabel>().text);
			run.Tap(Suits + "Buttons/Button1");
			run.Tap(Hub + "ConfirmationPopup/PurchasePopup(Clone)/ConfirmButton");
			Assert.Equal(0, Stats.hardCurrency);

			Assert.True(run.Restart());
			Assert.Equal("SUIT_PLAYER_01", Main.Instance.PlayerInfo.costumes.GetEquippedCostume());
			Assert.True(Main.Instance.PlayerInfo.costumes.HasCostume("SUIT_PLAYER_02"));
			Assert.Equal("HELMET_PLAYER_02", Main.Instance.PlayerInfo.helmets.GetEquippedHelmet(CostumeData.eCostumeType.Player));
		}
	}

	/// <summary>
	/// E3's forge: the suit sold in parts points to the armour box; the box's spin gives all its
	/// parts, and the suits' page then forges it.
	/// </summary>
	[Fact]
	public void ASuitIsForgedOnTheSuitsPageFromItsPartsFromTheBox()
	{
		using (GameRun run = Home())
		{
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SkinsButton");
			run.Tap(Suits + "AvatarInfo/NextButton");
			run.Tap(Suits + "AvatarInfo/NextButton");
			Assert.Equal("Forged suit", run.Find(Suits + "AvatarInfo/AttachmentName").GetComponent<UILabel>().text);
			Assert.Equal("0 / 3", run.Find(Suits + "PartsInfo/Count").GetComponent<UILabel>().text);
			run.Tap(Suits + "Buttons/MysteryBoxButton");
			Assert.Equal("BOX_ARMOR", Main.Instance.Nui.windowManager.FindActiveWindowOfType<MysteryBoxPopup>().BoxName);
			run.RunUntil(() => GameObject.Find(Box + "Bottom/SpinOnceButton") != null, "the reel's turn to the suit");
			run.Tap(Box + "Bottom/SpinOnceButton");
			run.RunUntil(() => GameObject.Find(Box + "Bottom/StopButton") != null, "the reel stopping");
			run.Tap(Box + "Bottom/StopButton");
			Assert.Equal("3 / 3", run.Find(Reward + "Count").GetComponent<UILabel>().text);
			run.Tap(Reward + "OkButton");

			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/BackButton");
			run.Tap(Suits + "AvatarInfo/NextButton");
			run.Tap(Suits + "AvatarInfo/NextButton");
			run.Tap(Suits + "Buttons/ConstructButton");
			Assert.True(Main.Instance.PlayerInfo.costumes.HasCostume("SUIT_PLAYER_03"));
			Assert.Equal("SUIT_PLAYER_03", Main.Instance.PlayerInfo.costumes.GetEquippedCostume());
			Assert.Equal(40, Stats.hardCurrency);
		}
	}

	/// <summary>
	/// The armour box bought from the specials shop gives the forged suit all its parts, which its
	/// shop item then reports as all collected.
	/// </summary>
	[Fact]
	public void TheSuitsPartsFromTheArmourBoxAreAllCollected()
	{
		using (GameRun run = Home())
		{
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/SpecialsButton");
			run.Tap(Plate(run, "BOX_ARMOR").gameObject);
			run.RunUntil(() => GameObject.Find(Box + "Bottom/SpinOnceButton") != null, "the armour box");
			run.Tap(Box + "Bottom/SpinOnceButton");
			run.RunUntil(() => GameObject.Find(Box + "Bottom/StopButton") != null, "the reel stopping");
			run.Tap(Box + "Bottom/StopButton");
			Assert.Equal("3 / 3", run.Find(Reward + "Count").GetComponent<UILabel>().text);
			Assert.True(((CostumeShopItem)Main.Instance.ShopData.GetStoreItem("SUIT_PLAYER_03")).IsAllPartsCollected());
		}
	}

	/// <summary>
	/// The second helmet sold in two parts instead: its parts given one by one, it reports all
	/// collected with the second.
	/// </summary>
	[Fact]
	public void AHelmetGivenAllItsPartsHasThemAllCollected()
	{
		using (GameRun run = Home())
		{
			HelmetShopItem item = (HelmetShopItem)Main.Instance.ShopData.GetStoreItem("HELMET_PLAYER_02");
			item.GetHelmetData().helmetParts = 2;
			item.GiveItemPart(1);
			Assert.False(item.IsAllPartsCollected());
			item.GiveItemPart(1);
			Assert.True(item.IsAllPartsCollected());
		}
	}

	/// <summary>
	/// E13: the timed sale that the boot's sale refresh finds running (the second assault rifle,
	/// 25% off): the hub's weapons button and the medium range button show it, so does its plate;
	/// its price button shows the price struck and the sale price, which the purchase charges.
	/// </summary>
	[Fact]
	public void AWeaponOnSaleIsShownOnSaleAndSoldAtItsSalePrice()
	{
		using (GameRun run = Home())
		{
			Assert.Equal("25% off", run.Find(Hub + "ShopOverlay(Clone)/Bottom/root/WeaponsButton/Sale/Label").GetComponent<UILabel>().text);
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/WeaponsButton");
			run.Find(Shop + "BottomButtons/MediumRangeButton/SaleTag");
			Assert.Null(GameObject.Find(Shop + "BottomButtons/ShortRangeButton/SaleTag"));
			run.Tap(Shop + "BottomButtons/MediumRangeButton");
			Select(run, "AR_T1_02");
			Assert.Equal("Sale 25%", Plate(run, "AR_T1_02").saleText.text);
			UIMainButton buy = BuyButton(run, 0);
			Assert.Equal(new[] { "40", "30" }, new[] { buy.label2.text, buy.label3.text });
			run.Tap(buy.gameObject);
			run.Tap(Hub + "ConfirmationPopup/PurchasePopup(Clone)/ConfirmButton");
			Assert.Equal(20, Stats.hardCurrency);
			Assert.True(Main.Instance.PlayerInfo.weapons.HasWeapon("AR_T1_02"));
		}
	}

	/// <summary>
	/// E13's new badges (profile PastTier2, on tier 3): the shotgun new at this tier marks the short
	/// range button and its own plate until the plate is selected; then neither is marked.
	/// </summary>
	[Fact]
	public void AWeaponNewAtTheTierIsMarkedNewUntilSeen()
	{
		using (GameRun run = Home("PastTier2"))
		{
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/WeaponsButton");
			Assert.Equal("New", run.Find(Shop + "BottomButtons/ShortRangeButton/NewTag/Label").GetComponent<UILabel>().text);
			Assert.Null(GameObject.Find(Shop + "BottomButtons/MediumRangeButton/NewTag/Label"));
			run.Tap(Shop + "BottomButtons/ShortRangeButton");
			Assert.True(Plate(run, "SG_T3_01").newBadge.IsBadgeActive);
			Assert.False(Plate(run, "SG_T1_01").newBadge.IsBadgeActive);
			Select(run, "SG_T3_01");
			Assert.False(Plate(run, "SG_T3_01").newBadge.IsBadgeActive);

			run.Tap(Hub + "HomeOverlay(Clone)/TopLeft/BackButton");
			Assert.Null(GameObject.Find(Shop + "BottomButtons/ShortRangeButton/NewTag/Label"));
		}
	}
}
