using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Combat in a mission through the HUD's controls: Mission01 played from the map with the profile
/// PastTutorial (its start loadout: shotgun, assault rifle and sniper rifle, each with its
/// launcher, and their grenades, rockets, EMPs and medkits), every action a tap, hold or drag that
/// the HUD's widgets get.
/// </summary>
public class CombatTests
{
	private const string Hud = "Main/UI Root/Camera/HudScreen(Clone)/";

	// The mission from the map, its briefing closed, until the first wave's walkers are in their
	// covers and the player in the start cover.
	private static GameRun Fight()
	{
		GameRun run = MissionTests.PlayMission01();
		run.RunUntil(() => Scene.Player != null && Scene.Player.IsCoveredIn() && Scene.Enemies.Count == 2 && Scene.Enemies.All(e => ((Human)e).IsInCoverAny()), "the first wave in its covers");
		return run;
	}

	// The walker nearest the player: the one in the line of fire out of the start cover.
	private static Character Nearest()
	{
		return Scene.Enemies.OrderBy(e => Vector3.Distance(e.transform.position, Scene.Player.transform.position)).First();
	}

	private static int Shots(string weapon)
	{
		int shots;
		Main.Instance.Statistics.missionStatistics.numWeaponShots.TryGetValue(weapon, out shots);
		return shots;
	}

	// A finger down on the widget, moved by the steps (one a frame), then lifted (the touch back at
	// the screen's origin).
	private static void Drag(GameRun run, GameObject widget, Vector2 step, int steps)
	{
		UICamera.currentTouch.pos = new Vector2(Screen.width * 0.75f, Screen.height * 0.5f);
		widget.SendMessage("OnPress", true);
		for (int i = 0; i < steps; i++)
		{
			UICamera.currentTouch.pos += step;
			widget.SendMessage("OnDrag", step);
			run.Frames(1);
		}
		widget.SendMessage("OnPress", false);
		UICamera.currentTouch.pos = Vector2.zero;
		run.AssertNoExceptions();
	}

	/// <summary>
	/// D1: the cover buttons show where there is a next cover; the left one runs the player to the
	/// cover on its left, where it takes cover, and the right one back to the start cover.
	/// </summary>
	[Fact]
	public void TheCoverButtonsMoveThePlayerToTheNextCover()
	{
		using (GameRun run = Fight())
		{
			Player player = Scene.Player;
			Cover start = player.GetCoverAny();
			Assert.Null(GameObject.Find(Hud + "Right/ChangeCoverRightButton"));
			run.Tap(Hud + "Left/ChangeCoverLeftButton");
			run.RunUntil(() => player.IsCoveredIn(), "the player in the next cover");
			Cover next = player.GetCoverAny();
			Assert.Equal("PlayerCover2", next.name);
			Assert.True(Vector3.Distance(next.inside.position, player.transform.position) < 0.3f, "the player is not at the cover");
			Assert.Null(GameObject.Find(Hud + "Left/ChangeCoverLeftButton"));

			run.Tap(Hud + "Right/ChangeCoverRightButton");
			run.RunUntil(() => player.IsCoveredIn() && player.GetCoverAny() == start, "the player back in the start cover");
		}
	}

	/// <summary>
	/// D2: holding the fire button covers the player out and fires at the walker in the line of
	/// fire until it dies; the clip is down by the shots fired, as the HUD shows. A drag on the
	/// touch zone turns the aim the drag's way.
	/// </summary>
	[Fact]
	public void HoldingFireKillsTheWalkerInTheLineOfFireWithTheClipsShots()
	{
		using (GameRun run = Fight())
		{
			Weapon rifle = Scene.Player.inventory.weapon;
			Character walker = Nearest();
			GameObject fire = run.Find(Hud + "BottomRight/FireButton");
			fire.SendMessage("OnPress", true);
			run.RunUntil(() => walker.health < walker.healthTotal, "a hit on the walker");
			run.RunUntil(() => !walker.IsAlive(), "the walker's death");
			fire.SendMessage("OnPress", false);
			int shots = Shots(rifle.name);
			Assert.InRange(shots, 1, rifle.GetAmmoClipSize() - 1);
			Assert.Equal(rifle.GetAmmoClipSize() - shots, rifle.GetAmmoInClip());
			Assert.Equal(rifle.GetAmmoInClip().ToString("000"), run.Find(Hud + "TopRight/AmmoClipRoot/AmmoText").GetComponent<UILabel>().text);

			float yaw = Scene.MainCamera.transform.eulerAngles.y;
			Drag(run, run.Find(Hud + "Right/RightTouchZone"), new Vector2(20, 0), 60);
			Assert.InRange(Mathf.DeltaAngle(yaw, Scene.MainCamera.transform.eulerAngles.y), 1f, 90f);
		}
	}

	/// <summary>
	/// A finger on the right touch zone alone is a press of the right zone, not of the left.
	/// </summary>
	[Fact]
	public void AFingerOnTheRightTouchZoneIsARightZonePress()
	{
		using (GameRun run = Fight())
		{
			HudTouch touch = run.Find(Hud).GetComponent<HudTouch>();
			GameObject right = run.Find(Hud + "Right/RightTouchZone");
			right.SendMessage("OnPress", true);
			run.Frames(1);
			Assert.True(touch.IsRightZonePressed());
			Assert.False(touch.IsLeftZonePressed());
			right.SendMessage("OnPress", false);
		}
	}

	/// <summary>
	/// D2: the clip's button reloads a clip that is not full from the reserve, the player ducking
	/// into cover for it; the switch button puts the loadout's next weapon in the hands.
	/// </summary>
	[Fact]
	public void TheClipButtonReloadsFromTheReserveAndTheSwitchButtonTakesTheNextWeapon()
	{
		using (GameRun run = Fight())
		{
			Weapon rifle = Scene.Player.inventory.weapon;
			int reserve = rifle.GetAmmoInBackpack();
			GameObject fire = run.Find(Hud + "BottomRight/FireButton");
			fire.SendMessage("OnPress", true);
			run.RunUntil(() => Shots(rifle.name) == 2, "two shots");
			fire.SendMessage("OnPress", false);

			run.Tap(Hud + "TopRight/AmmoClipRoot");
			run.RunUntil(() => Scene.Player.IsReloading(), "the reload");
			run.RunUntil(() => !Scene.Player.IsReloading(), "the reload's end");
			Assert.Equal(rifle.GetAmmoClipSize(), rifle.GetAmmoInClip());
			Assert.Equal(reserve - 2, rifle.GetAmmoInBackpack());

			run.Tap(Hud + "BottomRight/SwitchWeapon");
			run.RunUntil(() => Scene.Player.inventory.weapon.name == "SR_T1_DU_SRT1DU" && !Scene.Player.IsSwitchingWeapons(), "the switch to the sniper rifle");
			Assert.Equal("SR_T1_DU_SRT1DU", Main.Instance.Nui.hud.WeaponHUD.WeaponId);
		}
	}

	/// <summary>
	/// An empty clip stops the fire with the button held: the player ducks into cover and reloads
	/// from the reserve before the next shot.
	/// </summary>
	[Fact]
	public void AnEmptyClipStopsTheFireUntilTheReload()
	{
		using (GameRun run = Fight())
		{
			Weapon rifle = Scene.Player.inventory.weapon;
			int clip = rifle.GetAmmoClipSize();
			int reserve = rifle.GetAmmoInBackpack();
			GameObject fire = run.Find(Hud + "BottomRight/FireButton");
			fire.SendMessage("OnPress", true);
			run.RunUntil(() => rifle.GetAmmoInClip() == 0, "the empty clip");
			run.RunUntil(() => Scene.Player.IsReloading(), "the reload");
			Assert.Equal(clip, Shots(rifle.name));
			Assert.True(Scene.Player.IsCoveredIn(), "the player reloads out of cover");
			run.RunUntil(() => Shots(rifle.name) > clip, "a shot after the reload");
			Assert.Equal(reserve - clip, rifle.GetAmmoInBackpack());
			fire.SendMessage("OnPress", false);
		}
	}

	/// <summary>
	/// A player's weapon whose ammunition has no sound of the player's own (the rifle's plain
	/// rounds) fires with the shot sound of its data.
	/// </summary>
	[Fact]
	public void APlayersWeaponWithoutItsOwnShotSoundTakesItsDatasShotSound()
	{
		using (GameRun run = new GameRun("PastTutorial"))
		{
			WeaponData data = Main.Instance.Data.weapons["AR_T1_01"];
			Assert.Equal(string.Empty, data.playerWeaponShotSound);
			data.shotSound = "AR_T1_Shot";
			MissionTests.PlayMission01(run);
			run.RunUntil(() => Scene.Player != null && Scene.Player.inventory.weapon != null, "the player with the rifle");
			Weapon rifle = Scene.Player.inventory.weapon;
			Assert.Equal("AR_T1_01", rifle.name);
			Assert.Same(Zenmetor.SoundManager.SoundManager.Instance.GetEffect("AR_T1_Shot"), rifle.shotEffect);
		}
	}

	/// <summary>
	/// The shotgun heats with each shot: held down, the fire button fires until the gun overheats
	/// and then not at all until it has cooled down.
	/// </summary>
	[Fact]
	public void AnOverheatedGunHoldsItsFireUntilItCools()
	{
		using (GameRun run = Fight())
		{
			Player player = Scene.Player;
			for (int taps = 0; taps < 2; taps++)
			{
				string from = player.inventory.weapon.name;
				run.Tap(Hud + "BottomRight/SwitchWeapon");
				run.RunUntil(() => player.inventory.weapon.name != from && !player.IsSwitchingWeapons() && !Main.Instance.Nui.hud.WeaponSwitchHUD.IsSwitchAnimPlaying, "the switch");
			}
			Weapon shotgun = player.inventory.weapon;
			Assert.Equal("SG_T1_01", shotgun.name);
			GameObject fire = run.Find(Hud + "BottomRight/FireButton");
			fire.SendMessage("OnPress", true);
			run.RunUntil(shotgun.IsOverheat, "the overheat");
			int shots = Shots(shotgun.name);
			Assert.InRange(shots, Mathf.CeilToInt(1f / shotgun.data.heatPerShot), shotgun.GetAmmoClipSize() - 1);
			run.RunUntil(() => !shotgun.IsOverheat(), "the cooling");
			Assert.Equal(shots, Shots(shotgun.name));
			run.RunUntil(() => Shots(shotgun.name) > shots, "a shot once cool");
			fire.SendMessage("OnPress", false);
		}
	}

	/// <summary>
	/// A walker that surrenders (as the others do when the last boss falls) dies as one who
	/// surrendered: its animator gets the surrender's death type, not a plain death's.
	/// </summary>
	[Fact]
	public void ASurrenderingWalkerDiesWithTheSurrendersDeathType()
	{
		using (GameRun run = Fight())
		{
			Character walker = Nearest();
			GameObject fire = run.Find(Hud + "BottomRight/FireButton");
			fire.SendMessage("OnPress", true);
			run.RunUntil(() => walker.health < walker.healthTotal, "a hit on the walker");
			fire.SendMessage("OnPress", false);
			walker.Surrender();
			run.RunUntil(() => !walker.IsAlive(), "the surrender");
			run.Frames(2);
			// 1: the surrender's death type.
			Assert.Equal(1, walker.gameObject.GetComponent<Animator>().GetInteger("deathType"));
		}
	}

	// A press on the fire button held for a frame (a launcher fires on the press).
	private static void Launch(GameRun run)
	{
		GameObject fire = run.Find(Hud + "BottomRight/FireButton");
		fire.SendMessage("OnPress", true);
		run.Frames(1);
		fire.SendMessage("OnPress", false);
		run.AssertNoExceptions();
	}

	private static int Count(string consumable)
	{
		return Main.Instance.PlayerInfo.consumables.GetConsumableCount(consumable);
	}

	/// <summary>
	/// D3: with the sniper rifle in the hands, the fire button opens the scope and covers the
	/// player out; the secondary button loads the rifle's rockets, the scope locks on the walker in
	/// its sight and a rocket fired at the lock kills it; the cover button closes the scope and
	/// covers the player in with the rifle.
	/// </summary>
	[Fact]
	public void TheSniperScopeLocksARocketOnTheWalkerInItsSight()
	{
		using (GameRun run = Fight())
		{
			Player player = Scene.Player;
			HudSniper sniper = Main.Instance.Nui.hud.SniperHUD;
			run.Tap(Hud + "BottomRight/SwitchWeapon");
			run.RunUntil(() => player.inventory.weapon.name == "SR_T1_DU_SRT1DU" && !player.IsSwitchingWeapons(), "the switch to the sniper rifle");
			run.Tap(Hud + "BottomRight/FireButton");
			Assert.True(sniper.ScopeVisible);
			run.RunUntil(() => player.IsCoveredOut(), "the player out of cover");

			int rockets = Count("LAUNCHER_R52");
			Character walker = Nearest();
			ControlStateController lockOn = run.Find(Hud + "Center/Sniper/Scope/Center/rocket_LockOn").GetComponent<ControlStateController>();
			run.Tap(Hud + "BottomRight/SecondaryFireButton");
			Assert.Equal("LAUNCHER_R52", player.inventory.weapon.name);
			run.RunUntil(() => lockOn.State == ControlStateController.ControlState.Active, "the lock on the walker");
			Launch(run);
			Assert.Equal(rockets - 1, Count("LAUNCHER_R52"));
			run.RunUntil(() => !walker.IsAlive(), "the locked walker's death");

			run.Tap(Hud + "BottomLeft/CoverButton");
			Assert.False(sniper.ScopeVisible);
			run.RunUntil(() => player.IsCoveredIn(), "the player in cover");
			Assert.Equal("SR_T1_DU_SRT1DU", player.inventory.weapon.name);
		}
	}

	/// <summary>
	/// D4: the secondary button arms the rifle's grenade launcher (the player covers out) and the
	/// fire button launches one grenade: the count drops by one, on the HUD too, the walker hit
	/// dies and the one behind it, within the blast, is hurt.
	/// </summary>
	[Fact]
	public void AGrenadeFromTheSecondaryButtonHurtsTheWalkersInItsBlast()
	{
		using (GameRun run = Fight())
		{
			int grenades = Count("LAUNCHER_G52");
			Character walker = Nearest();
			Character behind = Scene.Enemies.Single(e => e != walker);
			run.Tap(Hud + "BottomRight/SecondaryFireButton");
			Assert.Equal("LAUNCHER_G52", Scene.Player.inventory.weapon.name);
			run.RunUntil(() => Scene.Player.IsCoveredOut(), "the player out of cover");
			Launch(run);
			Assert.Equal(grenades - 1, Count("LAUNCHER_G52"));
			Assert.Equal((grenades - 1).ToString("00"), run.Find(Hud + "BottomRight/SecondaryFireButton/AmmoText").GetComponent<UILabel>().text);
			run.RunUntil(() => !walker.IsAlive(), "the walker's death");
			Assert.InRange(behind.health, 1f, behind.healthTotal - 1f);
		}
	}

	/// <summary>
	/// The last grenade thrown, the player is back on the rifle and the secondary button refuses
	/// to arm the empty launcher.
	/// </summary>
	[Fact]
	public void TheSecondaryButtonRefusesAnEmptyLauncher()
	{
		using (GameRun run = Fight())
		{
			Player player = Scene.Player;
			run.Tap(Hud + "BottomRight/SecondaryFireButton");
			for (int left = Count("LAUNCHER_G52"); left > 0; left--)
			{
				run.RunUntil(() => player.IsCoveredOut(), "the player out of cover");
				run.RunUntil(() => { Launch(run); return Count("LAUNCHER_G52") < left; }, "a grenade launched");
			}
			run.RunUntil(() => !player.IsInSecondaryFireMode, "the rifle back in the hands");
			run.Tap(Hud + "BottomRight/SecondaryFireButton");
			Assert.False(player.IsInSecondaryFireMode);
			Assert.Equal("AR_T1_01", player.inventory.weapon.name);
		}
	}

	/// <summary>
	/// D5: hurt by the walkers, the player taps the medkit's button: one medkit is used, as its
	/// label shows, and the player's health rises.
	/// </summary>
	[Fact]
	public void TheMedkitButtonHealsThePlayerWithOneMedkit()
	{
		using (GameRun run = Fight())
		{
			Player player = Scene.Player;
			int medkits = Count("medkit");
			run.RunUntil(() => player.health < player.healthTotal * 0.9f, "the player hurt");
			float hurt = player.health;
			run.Tap(Hud + "TopLeft/Repair/Button");
			Assert.Equal(medkits - 1, Count("medkit"));
			Assert.Equal(string.Format("{0:00} ", medkits - 1), run.Find(Hud + "TopLeft/Repair/Button/Label").GetComponent<UILabel>().text);
			run.RunUntil(() => player.health > hurt + 10f, "the healing");
		}
	}

	/// <summary>
	/// The medkit's button refuses a second medkit within the cooldown, and any once none is left.
	/// </summary>
	[Fact]
	public void TheMedkitButtonRefusesWithinTheCooldownAndWithNoneLeft()
	{
		using (GameRun run = Fight())
		{
			Player player = Scene.Player;
			for (int left = Count("medkit"); left > 0; left--)
			{
				run.RunUntil(() => player.health < player.healthTotal * 0.9f, "the player hurt");
				run.Tap(Hud + "TopLeft/Repair/Button");
				Assert.Equal(left - 1, Count("medkit"));
				run.Tap(Hud + "TopLeft/Repair/Button");
				Assert.Equal(left - 1, Count("medkit"));
				run.Frames(Mathf.CeilToInt(Main.Instance.Data.consumables["medkit"].cooldown / EngineHost.FrameTime));
			}
			run.RunUntil(() => player.health < player.healthTotal * 0.9f, "the player hurt");
			run.Tap(Hud + "TopLeft/Repair/Button");
			Assert.Equal(0, Count("medkit"));
		}
	}
}
