using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Bosses, vehicles and turrets as the mission scripts spawn them, played from the start: the
/// profile BaseUnlocked (saved by the game after Mission01) boots to the home hub, where the map
/// shows tier 1's last story mission under the boss icon; its script sends a drone, then the
/// walker tank, the boss, under a time limit. Mission01 (profile PastTutorial) has the squad's
/// turret. Tier 2's story mission, started from the debug mission select, sends a boss that is a
/// plain walker, then the helicopter, the spider tank, the hunter-killer tank and the enemy turret,
/// each when the one before is down.
/// </summary>
public class BossTests
{
	private const string Hub = "Main/UI Root/Camera/";

	private const string Hud = Hub + "HudScreen(Clone)/";

	private const string Map = Hub + "MissionsScreen(Clone)/";

	private const string BossMission = "T1_PC01_Med02_Normal_02";

	// Home past Mission01 (unless a run is given), the base's message closed, the map's boss icon
	// and Play, the briefing read.
	private static GameRun PlayBossMission(GameRun run = null)
	{
		run = run ?? new GameRun("BaseUnlocked");
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && GameObject.Find(Hub + "InfoPopup(Clone)") != null, "the base's message");
		run.Tap(Hub + "InfoPopup(Clone)/Button1");
		run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
		run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
		run.Tap(Map + "Center/Map/MapIcon_Boss(Clone)");
		run.Tap(Map + "TopRight/InfoPanel/Play/PlayButton");
		run.RunUntil(() => GameObject.Find(Hub + "TutorialInfoPopup(Clone)/Button1") != null, "the mission's briefing");
		Assert.Equal(BossMission, Singleton<MissionManager>.Instance.CurrentMissionData.id);
		run.Tap(Hub + "TutorialInfoPopup(Clone)/Button1");
		return run;
	}

	// Tier 2's story mission, started from the debug mission select (tier, group, mission) on a
	// the profile PastTutorial, the briefing read.
	private static GameRun PlayTier2Mission()
	{
		GameRun run = new GameRun("PastTutorial", "MissionSelect");
		foreach (string button in new[] { "2", "Group01\n", "T2_Mission01\nloc_mission_mission01:The square" })
		{
			run.RunUntil(() => Button(button) != null, "the button " + button);
			run.Tap(Button(button));
		}
		run.RunUntil(() => GameObject.Find(Hub + "TutorialInfoPopup(Clone)/Button1") != null, "the mission's briefing");
		Assert.Equal("T2_Mission01", Singleton<MissionManager>.Instance.CurrentMissionData.id);
		run.Tap(Hub + "TutorialInfoPopup(Clone)/Button1");
		return run;
	}

	private static GameObject Button(string label)
	{
		UILabel found = Object.FindObjectsOfType<UILabel>().FirstOrDefault(l => l.text == label && l.gameObject.activeInHierarchy);
		return found == null ? null : found.transform.parent.gameObject;
	}

	private static T Spawned<T>(GameRun run, string what) where T : Character
	{
		run.RunUntil(() => Scene.Enemies.OfType<T>().Any(), what);
		return Scene.Enemies.OfType<T>().Single();
	}

	/// <summary>
	/// D8: the drone that the boss mission's script sends hovers at its place and shoots the player;
	/// held fire brings it down. The walker tank that comes next walks from its spawn to its place
	/// and shoots the player too, and held fire destroys it.
	/// </summary>
	[Fact]
	public void TheScriptsDroneAndWalkerTankFightAndFallToThePlayersFire()
	{
		using (GameRun run = PlayBossMission())
		{
			Drone drone = Spawned<Drone>(run, "the drone");
			Vector3 place = GameObject.Find("Boss01_Mission(Clone)/DroneSpawn").transform.position;
			Assert.True(Vector3.Distance(place, drone.transform.position) < 0.5f, "the drone is not at its place");
			float health = Scene.Player.health;
			run.RunUntil(() => Scene.Player.health < health, "the drone's hit on the player");

			GameObject fire = run.Find(Hud + "BottomRight/FireButton");
			fire.SendMessage("OnPress", true);
			run.RunUntil(() => !drone.IsAlive(), "the drone's fall");
			fire.SendMessage("OnPress", false);

			Chicken tank = Spawned<Chicken>(run, "the walker tank");
			Vector3 spawn = tank.transform.position;
			health = Scene.Player.health;
			run.RunUntil(() => Scene.Player.health < health, "the walker tank's hit on the player");
			Assert.True(spawn.z - tank.transform.position.z > 1f, "the walker tank did not walk to its place");

			fire.SendMessage("OnPress", true);
			run.RunUntil(() => !tank.IsAlive(), "the walker tank's destruction");
			fire.SendMessage("OnPress", false);
		}
	}

	// The boss mission's script with the walker tank alone, sent non-aggressive, and the time limit.
	private const string NonAggressiveTank = "<mission><id>Boss01</id><scene>Mission01</scene><type>Story</type><event><events><event>"
		+ "<action><type>InitBotPool</type><ids>Chicken1</ids><count>1</count><count_high>0</count_high></action><events><event>"
		+ "<action><type>PlayerSpawn</type></action><events>"
		+ "<event><action><type>MissionTimer</type><time>90</time></action></event>"
		+ "<event><action><type>SpawnEnemies</type><enemies>Chicken1</enemies><count>1</count><interval>0</interval><spawn_tags>tank_spawn</spawn_tags><cover_tags>tank_cover</cover_tags><use_global_tags>False</use_global_tags><character_tags>boss</character_tags><target_percentage>100</target_percentage><non_aggressive>True</non_aggressive></action></event>"
		+ "</events></event></events></event></events></event></mission>";

	// Puts config_missions with the boss mission's script as given on the content server, as its
	// version 2.
	private static void PublishBossScript(string served, string script)
	{
		ContentTests.Publish(served, (manifest, root) =>
		{
			string files = Path.Combine(root, "files", "bundles", "local");
			byte[] packed = GameRun.ChangeEntry(File.ReadAllBytes(Path.Combine(files, "config_missions_v1.zip")), "config_missions.bundle",
				inner => GameRun.ChangeEntry(inner, "Assets/Resources/BundleData/Config/Missions/Boss01/Boss01.xml", data => Encoding.UTF8.GetBytes(script)));
			File.WriteAllBytes(Path.Combine(files, "config_missions_v2.zip"), packed);
			manifest.AddFileInfo(new FileInfoInManifest("bundles/local/config_missions.zip", GameRun.Digest(packed), 2, 0, packed.Length));
		});
	}

	/// <summary>
	/// A walker tank that the boss mission's script sends non-aggressive, with no enemy there to
	/// fight (the content server holds that script), has no target: it walks to its place and goes
	/// through its shots all the same.
	/// </summary>
	[Fact]
	public void ANonAggressiveWalkerTankWithNoEnemyToFightGoesThroughItsShots()
	{
		using (GameRun run = PlayBossMission(new GameRun("BaseUnlocked", online: true, publish: served => PublishBossScript(served, NonAggressiveTank))))
		{
			Chicken tank = null;
			run.RunUntil(() => (tank = Scene.CharsAll.OfType<Chicken>().FirstOrDefault()) != null, "the walker tank");
			Assert.True(tank.IsNonAggressive());
			run.RunUntil(() => tank.IsActuallyShooting(null), "the walker tank's shot");
			Assert.Null(Hive.GetTarget(tank));
			run.RunUntil(() => !tank.IsActuallyShooting(null), "the shot's end");
		}
	}

	/// <summary>
	/// D8, C11: the map's boss icon opens tier 1's boss mission; its boss, the walker tank, comes
	/// marked as the boss over its health bar and open to fire; held fire takes down the drone and
	/// the boss, the boss's death wins the mission, whose reward PlayerInfo saves, and the game goes
	/// home.
	/// </summary>
	[Fact]
	public void TheBossMissionFromTheMapsBossIconIsWonWhenTheBossDies()
	{
		using (GameRun run = PlayBossMission())
		{
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			int softCurrency = stats.softCurrency;
			MissionData mission = Data.Mission(BossMission);
			Assert.Equal(1, mission.isBossMission);

			GameObject fire = run.Find(Hud + "BottomRight/FireButton");
			fire.SendMessage("OnPress", true);
			Chicken boss = Spawned<Chicken>(run, "the boss");
			Assert.True(boss.IsBoss());
			Assert.False(boss.isInvulnerable);
			CharacterStatus.CharInfo info = boss.gameObject.GetComponentInChildren<CharacterStatus.CharInfo>();
			Assert.Contains("Boss[-], [FF0000]Danger!", info.statusLabel.text);
			run.RunUntil(() => info.healthBar.sliderValue < 1f, "the boss's health bar going down");
			run.RunUntil(() => GameObject.Find(Hub + "MissionFinalPopup(Clone)/All/OkButton") != null, "the mission's end", 4000);
			fire.SendMessage("OnPress", false);
			Assert.False(boss.IsAlive());
			Assert.Equal(Mission1.ExitReason.Success, Main.Instance.AppGame.lastMissionReward.reason);

			run.Tap(Hub + "MissionFinalPopup(Clone)/All/OkButton");
			run.RunUntil(MissionTests.AtHome, "the Home scene's game mode");
			Assert.Equal(softCurrency + mission.rewardSc_[0], stats.softCurrency);
			Assert.True(Main.Instance.PlayerInfo.missions.IsMissionCompleted(BossMission));
		}
	}

	/// <summary>
	/// C1: a player who does not fire outlives the boss mission's time limit, which fails the
	/// mission as out of time, with no XP, and goes home.
	/// </summary>
	[Fact]
	public void AMissionOutOfItsTimeLimitFails()
	{
		using (GameRun run = PlayBossMission())
		{
			int xp = Main.Instance.PlayerInfo.stats.xp;
			run.RunUntil(MissionTests.AtHome, "the Home scene's game mode", 6000);
			MissionReward reward = Main.Instance.AppGame.lastMissionReward;
			Assert.Equal(Mission1.ExitReason.FailureOutOfTime, reward.reason);
			Assert.Equal(0, reward.xp);
			Assert.Equal(xp, Main.Instance.PlayerInfo.stats.xp);
			Assert.False(Main.Instance.PlayerInfo.missions.IsMissionCompleted(BossMission));
		}
	}

	/// <summary>
	/// D9: Mission01's script sets the squad's turret at its place; it wakes when the game starts,
	/// turns to the nearest walker in sight and shoots it, while the player holds no fire.
	/// </summary>
	[Fact]
	public void TheSquadsTurretShootsTheWalkers()
	{
		using (GameRun run = MissionTests.PlayMission01())
		{
			run.RunUntil(() => Scene.Friends.OfType<MiniTurret>().Any(), "the turret");
			MiniTurret turret = Scene.Friends.OfType<MiniTurret>().Single();
			Assert.True(Vector3.Distance(GameObject.Find("Mission01_Mission(Clone)/TurretPlace").transform.position, turret.transform.position) < 0.5f, "the turret is not at its place");
			Character target = null;
			Main.Instance.Events.onDamage += (source, victim, info) =>
			{
				if (source == turret && info.damage > 0f)
				{
					target = victim;
				}
			};
			run.RunUntil(() => target != null, "the turret's hit", 4000);
			Assert.True(target.IsEnemy());
			Assert.True(target.health < target.healthTotal);
		}
	}

	// Tier 2's mission, fire held from the end of the boss walker's cut-scene until a T comes (the
	// HUD hidden for a kill cam lets the button go: it is pressed again after); the fire is then let
	// go.
	private static T FightTier2To<T>(GameRun run) where T : Character
	{
		Bot boss = Spawned<Bot>(run, "the boss walker");
		run.RunUntil(() => !boss.isInvulnerable && !BulletCamera.isBulletCameraExists, "the boss's cut-scene's end");
		GameObject fire = run.Find(Hud + "BottomRight/FireButton");
		bool cam = true;
		run.RunUntil(() =>
		{
			if (cam && !BulletCamera.isBulletCameraExists)
			{
				fire.SendMessage("OnPress", true);
			}
			cam = BulletCamera.isBulletCameraExists;
			return Scene.Enemies.OfType<T>().Any();
		}, "the " + typeof(T).Name, 4000);
		fire.SendMessage("OnPress", false);
		return Scene.Enemies.OfType<T>().Single();
	}

	// Waits for the character's hit on the player.
	private static void HitsThePlayer(GameRun run, Character character)
	{
		bool hit = false;
		Main.Instance.Events.onDamage += (source, victim, info) => hit |= source == character && victim == Scene.Player && info.damage > 0f;
		run.RunUntil(() => hit, "the hit of the " + character.GetType().Name + " on the player");
	}

	// Held fire until the character is down.
	private static void FallsToHeldFire(GameRun run, Character character)
	{
		GameObject fire = run.Find(Hud + "BottomRight/FireButton");
		fire.SendMessage("OnPress", true);
		run.RunUntil(() => !character.IsAlive(), "the " + character.GetType().Name + "'s fall");
		fire.SendMessage("OnPress", false);
	}

	/// <summary>
	/// D8: the boss of tier 2's mission is a plain walker; it comes invulnerable, and once its
	/// delay is out its cut-scene (the bullet camera) plays, which marks it as the boss and opens
	/// it to fire; held fire kills it.
	/// </summary>
	[Fact]
	public void APlainEnemyBossGetsItsCutSceneAndIsThenOpenToFire()
	{
		using (GameRun run = PlayTier2Mission())
		{
			Bot boss = Spawned<Bot>(run, "the boss walker");
			Assert.True(boss.IsBoss());
			Assert.True(boss.isInvulnerable);
			run.RunUntil(() => BulletCamera.isBulletCameraExists, "the boss's cut-scene");
			Assert.False(boss.isInvulnerable);
			Assert.NotNull(Scene.MainCamera.GetComponent<BulletCamera>());
			CharacterStatus.CharInfo info = boss.gameObject.GetComponentInChildren<CharacterStatus.CharInfo>();
			Assert.Contains("Boss[-], [FF0000]Danger!", info.statusLabel.text);
			FightTier2To<Helicopter>(run);
			Assert.False(boss.IsAlive());
		}
	}

	// A T of tier 2's mission comes at its spawn, reaches its place, shoots the player and falls to
	// held fire (the places are the mission root's).
	private static void FightsAndFalls<T>(GameRun run, string spawn, string place) where T : Character
	{
		T vehicle = FightTier2To<T>(run);
		string root = "Boss02_Mission(Clone)/";
		Assert.True(Vector3.Distance(GameObject.Find(root + spawn).transform.position, vehicle.transform.position) < 1f, "the " + typeof(T).Name + " is not at its spawn");
		Transform to = GameObject.Find(root + place).transform;
		run.RunUntil(() => Vector3.Distance(to.position, vehicle.transform.position) < 1f, "the " + typeof(T).Name + " at " + place);
		HitsThePlayer(run, vehicle);
		FallsToHeldFire(run, vehicle);
	}

	/// <summary>
	/// D8: when tier 2's boss walker is down, the helicopter comes from its spawn in the air and
	/// flies its route to the attack point in the player's line of fire, where it shoots the
	/// player; held fire brings it down.
	/// </summary>
	[Fact]
	public void TheHelicopterFliesToItsAttackPointFightsAndFallsToThePlayersFire()
	{
		using (GameRun run = PlayTier2Mission())
		{
			FightsAndFalls<Helicopter>(run, "HeliSpawn", "HeliStart/HeliAttack");
		}
	}

	/// <summary>
	/// D8: the spider tank, next, walks from its spawn into its cover in the player's line of fire
	/// and shoots the player from there; held fire kills it.
	/// </summary>
	[Fact]
	public void TheSpiderTankWalksToItsCoverFightsAndFallsToThePlayersFire()
	{
		using (GameRun run = PlayTier2Mission())
		{
			FightsAndFalls<SpiderTank>(run, "SpiderSpawn", "SpiderCover");
		}
	}

	/// <summary>
	/// D8: the hunter-killer tank, next, drives from its spawn into its cover in the player's line
	/// of fire and shoots the player from there; held fire destroys it.
	/// </summary>
	[Fact]
	public void TheHunterKillerTankDrivesToItsCoverFightsAndFallsToThePlayersFire()
	{
		using (GameRun run = PlayTier2Mission())
		{
			FightsAndFalls<HunterKillerTank>(run, "HKTankSpawn", "HKTankCover");
		}
	}

	/// <summary>
	/// D9: last, the script sets the enemy turret at its place and wakes it; it aims at the player
	/// and shoots, held fire destroys it, which wins the mission.
	/// </summary>
	[Fact]
	public void TheEnemyTurretWokenByTheScriptFightsAndFallsToThePlayersFire()
	{
		using (GameRun run = PlayTier2Mission())
		{
			FightsAndFalls<Turret>(run, "TurretPlace", "TurretPlace");
			run.RunUntil(() => Main.Instance.AppGame.lastMissionReward != null, "the mission's end");
			Assert.Equal(Mission1.ExitReason.Success, Main.Instance.AppGame.lastMissionReward.reason);
		}
	}
}
