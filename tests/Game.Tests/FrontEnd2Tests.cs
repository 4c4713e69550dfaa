using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rest of the front end's jobs as a player past the tutorial gets them (profile PastTutorial,
/// saved by the game; HeroTrialWon for the weapon trial): the weapon trial and its offer, the hero
/// trial, the cutscene after a mission, the time server's silence, and the fury energy refill.
/// </summary>
public class FrontEnd2Tests
{
	private const string Hub = "Main/UI Root/Camera/";

	private const string Map = Hub + "MissionsScreen(Clone)/";

	private static void OpenMap(GameRun run)
	{
		run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
		run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
	}

	private const string Briefing = Hub + "TutorialInfoPopup(Clone)/Button1";

	// Reads the briefing if the mission opens with one, holds the HUD's fire button from the first
	// wave until the final popup, whose OK is tapped (a trial has none), and waits for the Home
	// scene.
	private static void WinTheMission(GameRun run)
	{
		Func<bool> wave = () => Scene.Exists() && Scene.Player != null && Scene.Enemies.Count > 0;
		run.RunUntil(() => GameObject.Find(Briefing) != null || wave(), "the mission's start", 6000);
		if (GameObject.Find(Briefing) != null)
		{
			run.Tap(Briefing);
		}
		run.RunUntil(wave, "the mission's first wave", 6000);
		GameObject fire = run.Find(Hub + "HudScreen(Clone)/BottomRight/FireButton");
		fire.SendMessage("OnPress", true);
		const string Ok = Hub + "MissionFinalPopup(Clone)/All/OkButton";
		run.RunUntil(() => GameObject.Find(Ok) != null || MissionTests.AtHome(), "the mission's end", 6000);
		fire.SendMessage("OnPress", false);
		if (GameObject.Find(Ok) != null)
		{
			run.Tap(Ok);
		}
		run.RunUntil(MissionTests.AtHome, "the Home scene's game mode");
	}

	/// <summary>
	/// C5 (profile HeroTrialWon: the map shows the hero's trial until it is won): online, the
	/// running event's weapon is tried from the map's trial icon: Play loads the trial mission
	/// with the weapon in place of the equipped one of its range; won through the fire button, the
	/// offer of the weapon at the sale's price follows on the map, and buying it there gives it for
	/// that price (and the event's weapon held, the map drops its trial).
	/// </summary>
	[Fact]
	public void TheWeaponTrialIsPlayedAndThenItsWeaponOffered()
	{
		using (GameRun run = new GameRun("HeroTrialWon", online: true))
		{
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && Main.Instance.PlayerInfo.stats.PveEventName != string.Empty, "the event");
			string weapon = Singleton<MissionManager>.Instance.GetSavedPVEEventData().eventWeapon;
			OpenMap(run);
			run.Tap(Map + "Center/Map/MapIcon_WT(Clone)");
			run.Tap(Map + "TopRight/WeaponTrialPanel/playButton");
			run.RunUntil(() => Scene.Exists() && Scene.Player != null, "the trial mission", 6000);
			Assert.Equal(MissionData.MissionClass.WeaponTrial, Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass());
			Assert.Equal(weapon, Scene.Player.inventory.weapon.name);
			WinTheMission(run);
			Assert.True(Main.Instance.PlayerInfo.stats.WeaponTrialCompleted);

			run.Tap(Hub + "CVAInfoPopupNew(Clone)/CloseButton");
			run.RunUntil(() => GameObject.Find(Hub + "WeaponTrialPopup(Clone)") != null, "the weapon's offer");
			Assert.Equal(UIUtil.FormatHcCurrencyString(10, true), run.Find(Hub + "WeaponTrialPopup(Clone)/NewPrice").GetComponent<UILabel>().text);
			int hard = Main.Instance.PlayerInfo.stats.hardCurrency;
			run.Tap(Hub + "WeaponTrialPopup(Clone)/BuyButton");
			run.Tap(Hub + "ConfirmationPopup/PurchasePopup(Clone)/ConfirmButton");
			Assert.True(Main.Instance.PlayerInfo.weapons.HasWeapon(weapon));
			Assert.Equal(hard - 10, Main.Instance.PlayerInfo.stats.hardCurrency);
			Assert.Null(GameObject.Find(Hub + "WeaponTrialPopup(Clone)"));
			// The map, redrawn, has no trial for a weapon the player holds.
			run.Frames(2);
			run.AssertNoExceptions();
			Assert.Null(GameObject.Find(Map + "Center/Map/MapIcon_WT(Clone)"));
		}
	}

	// Home, the map's grind icon (its first-time tip left open) and Play, the intro skipped; the
	// grind that the panel showed.
	private static MissionData PlayTheGrind(GameRun run)
	{
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
		OpenMap(run);
		run.Tap(Map + "Center/Map/MapIcon_Grind(Clone)");
		MissionData grind = run.Find(Map + "TopRight/InfoPanel").GetComponent<MissionInfoPanel>().SelectedMission;
		run.Tap(Map + "TopRight/InfoPanel/Play/PlayButton");
		run.RunUntil(() => ((CutsceneScreen)Main.Instance.Nui.screen).IsPlaying(), "the intro cutscene");
		run.Tap(Hub + "CenterAnchor/CutsceneScreen(Clone)/skipButton");
		return grind;
	}

	/// <summary>
	/// C2: a grind mission won through the fire button plays its closing cutscene on the way home
	/// (after its intro, skipped), marked shown in the profile; the map comes after it.
	/// </summary>
	[Fact]
	public void AWonGrindMissionPlaysItsClosingCutsceneOnTheWayHome()
	{
		using (GameRun run = new GameRun("PastTutorial"))
		{
			MissionData grind = PlayTheGrind(run);
			WinTheMission(run);
			run.RunUntil(() => Main.Instance.Nui.screen is CutsceneScreen, "the closing cutscene");
			run.RunUntil(() => Main.Instance.Nui.screen is MissionsScreen, "the map after the cutscene");
			Assert.Equal(new string[] { grind.preBookend, grind.postBookend }, Main.Instance.PlayerInfo.missions.GetCutscenesShown());
		}
	}

	/// <summary>
	/// C4: the grind's first-time tip, left open under the map's Play and the skipped intro, closed
	/// once the mission's level is in (before its scene has the camera) shows the HUD, which runs
	/// on without a script throwing until the first wave.
	/// </summary>
	[Fact]
	public void TheGrindTipClosedAsTheMissionLoadsLeavesTheHudRunning()
	{
		using (GameRun run = new GameRun("PastTutorial"))
		{
			PlayTheGrind(run);
			run.RunUntil(() => Scene.Exists(), "the mission's scene");
			run.Tap(Briefing);
			run.Find(Hub + "HudScreen(Clone)");
			run.RunUntil(() => Scene.Player != null && Scene.Enemies.Count > 0, "the mission's first wave", 6000);
		}
	}

	/// <summary>
	/// E12: each Global Assault mission started costs fury energy (each left by quitting the game);
	/// once it is spent, a start opens the not-enough-fury popup, whose refill for hard currency
	/// fills it.
	/// </summary>
	[Fact]
	public void GlobalAssaultStartsSpendFuryUntilTheRefillPopup()
	{
		using (GameRun run = LiveOpsTests.OpenGlobalAssault())
		{
			const string Popup = Hub + "NotEnoughFuryEnergyPopup(Clone)";
			for (int played = 0; ; played++)
			{
				run.Tap(run.Find(LiveOpsTests.Event + "Left/Missions/Grid").GetComponentInChildren<MissionItemUI>().playButton.gameObject);
				if (GameObject.Find(Popup) != null)
				{
					Assert.Equal(Main.Instance.PlayerInfo.stats.maxFuryEnergy, played * Main.Instance.Settings.GetFloat("fury_per_pve").Value);
					break;
				}
				run.RunUntil(() => Application.loadedLevelName == "Mission01", "the mission's level");
				Assert.True(run.Restart());
				LiveOpsTests.OpenEventScreen(run);
			}
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			int hard = stats.hardCurrency;
			run.Tap(Popup + "/Button1");
			Assert.Null(GameObject.Find(Popup));
			Assert.Equal(stats.maxFuryEnergy, stats.furyEnergy);
			Assert.Equal(hard - Main.Instance.Data.common.furyRefillHard, stats.hardCurrency);
		}
	}

	/// <summary>
	/// C6: the second hero's trial, on as the shipped settings have it: the map's icon opens the
	/// trial's panel; Play loads the trial mission with the trial's weapons; won through the fire
	/// button, the way home offers the hero's costume pack in the shop, and the trial's icon is
	/// dropped.
	/// </summary>
	[Fact]
	public void TheHeroTrialIsPlayedFromItsIconAndThenItsPackOffered()
	{
		using (GameRun run = new GameRun("PastTutorial"))
		{
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
			OpenMap(run);
			run.Tap(Map + "Center/Map/MapIcon_ArnoldTrial(Clone)");
			run.Tap(Map + "TopRight/ArnoldTrialPanel/playButton");
			run.RunUntil(() => Scene.Exists() && Scene.Player != null, "the trial mission", 6000);
			Assert.Equal(MissionData.MissionClass.ArnoldTrial, Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass());
			Assert.Equal(Main.Instance.Data.common.ArnoldTrailWeapons, Scene.Player.inventory.weapons.Where(w => !w.isSecondary).Select(w => w.name));
			WinTheMission(run);
			run.RunUntil(() => Main.Instance.Nui.screen is ShopScreen, "the shop");
			CommonShopItemPlate offer = run.Find(Hub + "ShopScreen(Clone)/Bottom/Items/List/Grid").GetComponentsInChildren<CommonShopItemPlate>().Single(p => p.selected);
			Assert.Equal(ABTestingParameters.ArnoldButtonRedirectToPack, offer.item.id);
			Assert.Contains(((CostumePackShopItem)offer.item).AllItemsInPack, i => i is CostumeShopItem && ((CostumeShopItem)i).GetCostumeData().IsArnold);
			Assert.False(Main.Instance.PlayerInfo.stats.show_arnoldTrialIcon);
		}
	}
}
