using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A story mission played from the start: the profile PastTutorial (saved by the game) boots to
/// the home hub, the map's story icon and Play load Mission01's level and script, and the player
/// fights it through the HUD to its end, or pauses it.
/// </summary>
public class MissionTests
{
	private const string Hub = "Main/UI Root/Camera/";

	private const string Hud = Hub + "HudScreen(Clone)/";

	private const string Map = Hub + "MissionsScreen(Clone)/";

	private const string PauseMenu = Hub + "PausePopup/SettingsContainer/PauseScreen(Clone)/Right/";

	// Boots to the home hub (profile PastTutorial, unless a run is given), plays Mission01 from the
	// map and reads the briefing the story mission opens with, then the game runs on.
	internal static GameRun PlayMission01(GameRun run = null)
	{
		run = run ?? new GameRun("PastTutorial");
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
		run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
		run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
		run.Tap(Map + "Center/Map/MapIcon_Story(Clone)");
		run.Tap(Map + "TopRight/InfoPanel/Play/PlayButton");
		run.RunUntil(() => GameObject.Find(Hub + "TutorialInfoPopup(Clone)/Button1") != null, "the mission's briefing");
		Assert.Equal("Mission01", Application.loadedLevelName);
		run.Tap(Hub + "TutorialInfoPopup(Clone)/Button1");
		return run;
	}

	internal static bool AtHome()
	{
		return Application.loadedLevelName == "Home" && Main.Instance.CurrentGameMode != null && Main.Instance.CurrentGameMode.Mode == GameMode.eMode.FrontEnd;
	}

	/// <summary>
	/// C1, D8, D9, C11: the player spawns in the start cover with the equipped weapons, the HUD shows
	/// their clips, the objective and the time limit; the squad mate takes its cover and the hostage
	/// sits in its cell; holding the HUD's fire button (it covers the player out) takes down
	/// both waves that the script spawns, the hostage walks out; the mission ends in success, the result and final popups
	/// pay the mission's reward, which PlayerInfo saves, and the Home scene's game mode comes up,
	/// where the map promotes the player for the XP; the promotion's OK closes it.
	/// </summary>
	[Fact]
	public void AStoryMissionWonThroughTheFireButtonPaysItsRewardAndGoesHome()
	{
		using (GameRun run = PlayMission01())
		{
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			int softCurrency = stats.softCurrency;
			int xp = stats.xp;
			MissionData mission = Data.Mission("Mission01");

			run.RunUntil(() => Scene.Player != null && Scene.Enemies.Count > 0, "the first wave");
			Assert.Equal(Main.Instance.GetUpdatedWeaponsInInventory(), Scene.Player.inventory.weapons.Where(w => !w.isSecondary).Select(w => w.name));
			Assert.Equal(Main.Instance.PlayerInfo.weapons.GetEquippedWeapon(), Scene.Player.inventory.weapon.name);
			Weapon weapon = Scene.Player.inventory.weapon;
			HudAmmoClip clip = run.Find(Hud + "TopRight/AmmoClipRoot").GetComponentsInChildren<HudAmmoClip>().Single(c => c.WeaponId == weapon.name);
			Assert.Equal(weapon.GetAmmoInClip().ToString("000"), clip.transform.Find("TotalAmmo").GetComponent<UILabel>().text);
			run.RunUntil(() => run.Find(Hud + "TopLeft/Objective/ObjectiveInfo/Text").GetComponent<UILabel>().text == "Destroy all the walkers", "the objective on the HUD");

			// The time limit counts down on the HUD.
			Assert.True(run.Find(Hud + "Top/TimerBlock").activeInHierarchy);
			Assert.StartsWith("4 : ", run.Find(Hud + "Top/TimerBlock/TimerLabel").GetComponent<UILabel>().text);

			// D9: the squad mate takes the cover at its entry, the hostage sits in its cell.
			GenericFighter squadMate = Scene.CharsAll.OfType<GenericFighter>().Single();
			Prisoner hostage = Scene.CharsAll.OfType<Prisoner>().Single();
			Transform allyCover = Object.FindObjectsOfType<AllyCover>().Single().transform;
			run.RunUntil(() => squadMate.IsInCoverAny() && squadMate.GetCoverAny().transform == allyCover, "the squad mate in its cover");
			Vector3 cell = hostage.transform.position;

			GameObject fire = run.Find(Hud + "BottomRight/FireButton");
			fire.SendMessage("OnPress", true);
			run.RunUntil(() => GameObject.Find(Hub + "MissionFinalPopup(Clone)/All/OkButton") != null, "the mission's end", 4000);
			fire.SendMessage("OnPress", false);
			Assert.True(squadMate.IsAlive());
			Assert.True(hostage.transform.position.z < cell.z - 0.2f, "the hostage did not walk out");
			Assert.Equal(4, Main.Instance.Statistics.missionStatistics.totalEnemyKills);
			Assert.Equal(Mission1.ExitReason.Success, Main.Instance.AppGame.lastMissionReward.reason);

			run.Tap(Hub + "MissionFinalPopup(Clone)/All/OkButton");
			run.RunUntil(AtHome, "the Home scene's game mode");
			Assert.Equal(softCurrency + mission.rewardSc_[0], stats.softCurrency);
			Assert.Equal(xp + mission.rewardXp_[0], stats.xp);
			Assert.True(Main.Instance.PlayerInfo.missions.IsMissionCompleted("Mission01"));
			Assert.Equal(stats.softCurrency.ToString(), run.Saved("softCurrency"));
			Assert.Equal(stats.xp.ToString(), run.Saved("xp"));

			// The video offer of a mission's end, declined, then the promotion on the map.
			run.Tap(Hub + "CVAInfoPopupNew(Clone)/CloseButton");
			run.RunUntil(() => GameObject.Find(Hub + "PlayerLevelUp(Clone)") != null, "the promotion");
			Assert.Equal(2, stats.level);
			run.RunUntil(() => GameObject.Find(Hub + "PlayerLevelUp(Clone)/OkButton") != null, "the promotion's OK");
			run.Tap(Hub + "PlayerLevelUp(Clone)/OkButton");
			run.RunUntil(() => GameObject.Find(Hub + "PlayerLevelUp(Clone)") == null, "the promotion's close");
		}
	}

	/// <summary>
	/// C1: a player who never fires is worn down behind the cover the walkers shoot away; the
	/// death ends the mission failed, with the failure's payout (no XP), a lost round in the saved
	/// counts, and the way home.
	/// </summary>
	[Fact]
	public void ThePlayersDeathFailsTheMissionWithItsOwnPayout()
	{
		using (GameRun run = PlayMission01())
		{
			int xp = Main.Instance.PlayerInfo.stats.xp;
			run.RunUntil(AtHome, "the Home scene's game mode", 6000);
			MissionReward reward = Main.Instance.AppGame.lastMissionReward;
			Assert.Equal(Mission1.ExitReason.FailurePlayerKilled, reward.reason);
			Assert.Equal(0, reward.xp);
			Assert.Equal(xp, Main.Instance.PlayerInfo.stats.xp);
			Assert.False(Main.Instance.PlayerInfo.missions.IsMissionCompleted("Mission01"));
			Assert.Equal(1, Main.Instance.PlayerInfo.missions.GetMissionResultCount("Mission01", MissionEndResult.Failure));
			Assert.Contains("<loseCount>1</loseCount>", File.ReadAllText(Path.Combine(run.PersistentFolder, Const.SaveFileName)));
		}
	}

	/// <summary>
	/// C1: time running out while the player's death shows the mission's end does not end it a
	/// second time: one lost round in the saved counts, and the way home.
	/// </summary>
	[Fact]
	public void TimeRunningOutAfterThePlayersDeathEndsTheMissionOnce()
	{
		using (GameRun run = PlayMission01())
		{
			run.RunUntil(() => Scene.Player.IsNotAlive(), "the player's death", 6000);
			Singleton<MissionManager>.Instance.CurrentMission.SetMissionFailure(Mission1.ExitReason.FailureOutOfTime);
			run.RunUntil(AtHome, "the Home scene's game mode");
			Assert.Equal(1, Main.Instance.PlayerInfo.missions.GetMissionResultCount("Mission01", MissionEndResult.Failure));
		}
	}

	/// <summary>
	/// C12: the HUD's pause button stops the mission under the pause menu; resume lets it run on.
	/// </summary>
	[Fact]
	public void PauseThenResumeRunsTheMissionOn()
	{
		using (GameRun run = PlayMission01())
		{
			run.RunUntil(() => Scene.Enemies.Count > 0, "the first wave");
			run.Tap(Hud + "TopLeft/PauseButton");
			Assert.True(TimeControl.IsPaused());
			Transform walker = Scene.Enemies[0].transform;
			Vector3 at = walker.position;
			run.Frames(30);
			Assert.True(Vector3.Distance(at, walker.position) < 0.01f, "the walker walked on");

			run.Tap(PauseMenu + "ResumeButton");
			Assert.Null(GameObject.Find(Hub + "PausePopup"));
			Assert.False(TimeControl.IsPaused());
			run.Frames(30);
			Assert.True(Vector3.Distance(at, walker.position) > 0.5f, "the walker stood still");
		}
	}

	/// <summary>
	/// C12: quitting from the pause menu, confirmed, leaves the mission unfinished and goes home.
	/// </summary>
	[Fact]
	public void PauseThenQuitGoesHome()
	{
		using (GameRun run = PlayMission01())
		{
			run.RunUntil(() => Scene.Enemies.Count > 0, "the first wave");
			run.Tap(Hud + "TopLeft/PauseButton");
			run.Tap(PauseMenu + "QuitButton");
			run.Tap(Hub + "InfoPopup(Clone)/Button2");
			run.RunUntil(AtHome, "the Home scene's game mode");
			Assert.False(Main.Instance.PlayerInfo.missions.IsMissionCompleted("Mission01"));
			Assert.False(Scene.Exists());
		}
	}

	/// <summary>
	/// C1: a fresh profile boots into Tutorial01; after its briefing the player stands in the start
	/// cover under the HUD, the script's walkers come from the spawns into the covers, and the
	/// tutorial's first lesson shows its tip on the HUD (the lessons' own steps are the tutorial's).
	/// </summary>
	[Fact]
	public void AFreshProfilePlaysTutorial01UpToItsFirstLesson()
	{
		using (GameRun run = new GameRun())
		{
			run.RunUntil(() => GameObject.Find(Hub + "TutorialInfoPopup(Clone)/Button1") != null, "the mission's briefing");
			Assert.Equal("Tutorial01", Application.loadedLevelName);
			run.Tap(Hub + "TutorialInfoPopup(Clone)/Button1");
			run.RunUntil(() => Scene.Enemies.Count == 2 && Scene.Enemies.All(e => ((Human)e).IsInCoverAny()), "the walkers in their covers", 4000);
			Assert.True(Scene.Player.IsInCoverAny());
			Assert.True(run.Find(Hud + "Top/CenterTip").activeInHierarchy);
		}
	}
}
