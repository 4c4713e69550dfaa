using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The tutorial as a new player meets it: a fresh profile boots into Tutorial01, and the player
/// does what each step's tip asks on the HUD and the screens until the tutorial finishes.
/// </summary>
public class TutorialTests
{
	private const string Hub = "Main/UI Root/Camera/";

	private const string Hud = Hub + "HudScreen(Clone)/";

	private const string Map = Hub + "MissionsScreen(Clone)/";

	/// <summary>
	/// T1: Tutorial01's steps (look around, aim, fire, four kills, the grenade at the barrel, the
	/// shotgun), the map's Tutorial02 and its Play; the state saved then resumes after a restart in
	/// Tutorial02 (scope, cover, the last walkers), and after its end the map's welcome leads to the
	/// pack offer and Tutorial.Finish, saved.
	/// </summary>
	[Fact]
	public void AFreshProfilePlaysTheTutorialToItsEndAndAStateSavedResumesAfterARestart()
	{
		using (GameRun run = new GameRun())
		{
			Assert.Equal("Tutorial01", Application.loadedLevelName);
			Assert.Equal(Tutorial.FirstStateName, Main.Instance.Tutorial.state.name);
			Trainee player = new Trainee(run);
			player.Follow(() => Application.loadedLevelName == "Tutorial02", "Tutorial02", 6000);
			Assert.True(Main.Instance.PlayerInfo.missions.IsMissionCompleted("Tutorial01"));
			Assert.Equal(Tutorial.ThirdStateName, run.Saved("tutorialState"));

			Assert.True(run.Restart());
			Assert.Equal("Tutorial02", Application.loadedLevelName);
			Assert.Equal(Tutorial.ThirdStateName, Main.Instance.Tutorial.state.name);
			player.Follow(() => !Tutorial.IsRunning(), "the tutorial's end", 6000);
			Assert.NotNull(Main.Instance.Nui.windowManager.FindActiveWindowOfType<PackPopup>());
			Assert.True(Main.Instance.PlayerInfo.missions.IsMissionCompleted("Tutorial02"));
			Assert.Equal(Tutorial.FinalStateName, run.Saved("tutorialState"));
		}
	}


	/// <summary>
	/// A state saved in the tutorial's menu part (after Tutorial01) resumes that part at the next
	/// start: the map comes up with the tip at Tutorial02, whose Play goes on to its state.
	/// </summary>
	[Fact]
	public void AStateSavedInTheMenuPartResumesItsStepAtTheNextStart()
	{
		using (GameRun run = new GameRun("TutorialMenu"))
		{
			Assert.Equal(Tutorial.SecondStateName, Main.Instance.Tutorial.state.name);
			run.RunUntil(() => GameObject.Find("$TutorialScripts") != null && GameObject.Find("$TutorialScripts").GetComponent<TutorialScript_HowToUseMenuNew_MissionSelectionClickIcon>() != null
				&& Main.Instance.Nui.windowManager.FindActiveWindowOfType<TutorialTip>() != null, "the tip at Tutorial02");
			Assert.Equal("Home", Application.loadedLevelName);
			new Trainee(run).Follow(() => Application.loadedLevelName == "Tutorial02" && Main.Instance.CurrentGameMode != null && Main.Instance.CurrentGameMode.Mode == GameMode.eMode.MainGame, "Tutorial02", 1000);
			Assert.Equal(Tutorial.ThirdStateName, Main.Instance.Tutorial.state.name);
		}
	}

	/// <summary>
	/// A finished tutorial is not run again: a profile past it starts at the home screen with no
	/// tutorial state and no step.
	/// </summary>
	[Fact]
	public void AFinishedTutorialIsNotRunAgain()
	{
		using (GameRun run = new GameRun("PastTutorial"))
		{
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen, "the home screen");
			run.Frames(60);
			Assert.False(Tutorial.IsRunning());
			Assert.True(Main.Instance.Tutorial == null);
			Assert.Null(GameObject.Find("$TutorialScripts"));
			Assert.Equal(Tutorial.FinalStateName, Main.Instance.PlayerInfo.stats.tutorialState);
		}
	}

	/// <summary>
	/// The resistance base's tutorial, from the message that the base is active (a profile the game
	/// saved after Mission01): the tip at the base button, the paged popup, the vault, the third
	/// currency it gives and the vault's first upgrade, finished at once; its state is saved done.
	/// </summary>
	[Fact]
	public void TheResistanceBaseTutorialLeadsFromTheBasesMessageToTheVaultsFirstUpgrade()
	{
		using (GameRun run = new GameRun("BaseTutorial", online: true))
		{
			const string Base = Hub + "ResistanceBaseScreen(Clone)/";
			const string Upgrade = Hub + "ResistanceBaseUpgradeScreen(Clone)/";
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && GameObject.Find(Hub + "InfoPopup(Clone)") != null, "the base's message");
			run.Tap(Hub + "InfoPopup(Clone)/Button1");
			run.RunUntil(() => Main.Instance.Nui.windowManager.FindActiveWindowOfType<TutorialTip>() != null, "the tip at the base button");
			Assert.True(Tutorial.IsRunningSpecialTutorial);
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/BaseDefenseButton");
			run.Tap(Hub + "BaseTutorialInfoPopup(Clone)/NextButton");
			Assert.True(run.Find(Hub + "BaseTutorialInfoPopup(Clone)/Page2").activeSelf);
			run.Tap(Hub + "BaseTutorialInfoPopup(Clone)/CloseButton");
			run.Tap(Base + "Modules/Vault/Button");
			run.RunUntil(() => GameObject.Find(Hub + "TutorialInfoPopup(Clone)/Button1") != null, "the gift of third currency");
			int rp = Main.Instance.PlayerInfo.stats.rp;
			run.Tap(Hub + "TutorialInfoPopup(Clone)/Button1");
			Assert.True(Main.Instance.PlayerInfo.stats.rp > rp);
			// The gift fills the bank: its notice.
			run.Tap(Hub + "InfoPopup(Clone)/Button1");
			run.Tap(Upgrade + "Right/UpgradeButton");
			run.Tap(Upgrade + "Right/FinishButton");
			Assert.Equal(Tutorial.FinalStateName, run.Saved("resistanceBaseTutorialState"));
			run.Tap(Hub + "BaseDefenseNodeUpgradeInfoPopup(Clone)/ContinueButton");
			run.Tap(Hub + "TutorialInfoPopup(Clone)/Button1");
			Assert.False(Tutorial.IsRunningSpecialTutorial);
			Assert.True(Main.Instance.PlayerInfo.baseDefenseUpgrades.HasUpgradeNodeID("VAULT_1"));
		}
	}

	/// <summary>
	/// The upgrade tutorial, from a mission that wants a stronger weapon (profile BaseUnlocked, past
	/// Mission01): its panel's upgrade button under the tip, the upgrade tree's popup, the first
	/// node and its purchase; the tutorial is saved done.
	/// </summary>
	[Fact]
	public void TheUpgradeTutorialLeadsFromAMissionWantingAStrongerWeaponToAnUpgradeBought()
	{
		using (GameRun run = new GameRun("BaseUnlocked", online: true))
		{
			const string Upgrades = Hub + "UpgradeScreen(Clone)/";
			run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && GameObject.Find(Hub + "InfoPopup(Clone)") != null, "the base's message");
			run.Tap(Hub + "InfoPopup(Clone)/Button1");
			run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
			run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
			Assert.NotEqual(Tutorial.FinalStateName, Main.Instance.PlayerInfo.stats.upgradeTutorialState);
			run.Tap(Map + "Center/Map/MapIcon(Clone)");
			Assert.True(Tutorial.IsRunningSpecialTutorial);
			Assert.NotNull(Main.Instance.Nui.windowManager.FindActiveWindowOfType<TutorialTip>());
			run.Tap(Map + "TopRight/InfoPanel/UpgradeButton");
			run.RunUntil(() => GameObject.Find(Hub + "TutorialInfoPopup(Clone)/Button1") != null, "the upgrade tree's popup");
			run.Tap(Hub + "TutorialInfoPopup(Clone)/Button1");
			int soft = Main.Instance.PlayerInfo.stats.softCurrency;
			run.Tap(Upgrades + "Center/NodeRoot/List/Node(Clone)/Button");
			run.RunUntil(() => Main.Instance.Nui.windowManager.FindActiveWindowOfType<TutorialTip>() != null, "the tip at the buy button");
			run.Tap(Upgrades + "Bottom/Buttons/Button1");
			Assert.True(Main.Instance.PlayerInfo.stats.softCurrency < soft);
			Assert.False(Tutorial.IsRunningSpecialTutorial);
			Assert.Equal(Tutorial.FinalStateName, run.Saved("upgradeTutorialState"));
		}
	}

	/// <summary>
	/// A player who does what the running step's tip asks: the messages that taps and holds send
	/// to the widgets, paced as a hand is.
	/// </summary>
	private sealed class Trainee
	{
		private readonly GameRun m_Run;

		private GameObject m_Held;

		private int m_NextTap;

		public Trainee(GameRun run)
		{
			m_Run = run;
		}

		public void Follow(Func<bool> done, string what, int limit)
		{
			for (int i = 0; i < limit && !done(); i++)
			{
				EngineHost.RunFrame();
				m_Run.AssertNoExceptions();
				Act(Step());
			}
			Hold(null);
			Assert.True(done(), what + " did not come in " + limit + " frames");
		}

		// The step that runs: the tutorial script on the tutorial's object.
		private static string Step()
		{
			GameObject scripts = GameObject.Find("$TutorialScripts");
			TutorialScript script = scripts == null ? null : scripts.GetComponent<TutorialScript>();
			return script == null ? string.Empty : script.GetType().Name;
		}

		private void Act(string step)
		{
			bool inMission = Scene.Exists() && Scene.Player != null && Scene.Player.IsAlive();
			bool enemies = inMission && Scene.Enemies.Count > 0;
			bool scope = inMission && Main.Instance.Nui.hud.SniperHUD.ScopeVisible;
			bool pulse = Time.frameCount % 20 < 10;
			GameObject hold = null;
			if (step.Contains("HowToLookAround") && enemies)
			{
				hold = GameObject.Find(Hud + "Right/RightTouchZone");
			}
			else if (step.Contains("HowToShootGrande") || (step.Contains("EnterScopeMode") && !scope))
			{
				hold = pulse ? Fire() : null;
			}
			else if (step.Contains("FireInScopeMode"))
			{
				hold = Scene.Player.IsCoveredOut() ? Fire() : null;
			}
			else if (enemies && (step.Contains("Aim") || step.Contains("KillAll") || step.Contains("GoodWork") || step.Contains("SecondaryDone")))
			{
				hold = !Scene.Player.HasEquippedSniper() || pulse ? Fire() : null;
			}
			Hold(hold);
			if (Time.frameCount < m_NextTap)
			{
				return;
			}
			if (TapAny(Hub + "TutorialInfoPopup(Clone)/Button1", Hub + "MissionFinalPopup(Clone)/All/OkButton", Hub + "CVAInfoPopupNew(Clone)/CloseButton"))
			{
				return;
			}
			if (step.Contains("SpawnSecondayButton") || step.Contains("SecondayButtonClose"))
			{
				TapAny(Hud + "BottomRight/SecondaryFireButton");
			}
			else if (step.Contains("SpawnWeaponSwitchButton") && !Scene.Player.IsSwitchingWeapons())
			{
				TapAny(Hud + "BottomRight/SwitchWeapon");
			}
			else if (inMission && Scene.Player.IsCoveredOut() && (step.Contains("CoverOutFromZoom") || (scope && !enemies)))
			{
				TapAny(Hud + "BottomLeft/CoverButton");
			}
			else if (step.Contains("MissionSelectionClickIcon") && !Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>().IsMapTweening())
			{
				TapAny(Map + "Center/Map/MapIcon_Story(Clone)");
			}
			else if (step.Contains("MissionSelection_Play"))
			{
				TapAny(Map + "TopRight/InfoPanel/Play/PlayButton");
			}
		}

		private static GameObject Fire()
		{
			return GameObject.Find(Hud + "BottomRight/FireButton");
		}

		// Keeps a finger on the widget (none lifts it), pressing a new one as the old is let go.
		private void Hold(GameObject widget)
		{
			if (m_Held == widget)
			{
				return;
			}
			if (m_Held != null)
			{
				m_Held.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			}
			m_Held = widget;
			if (widget != null)
			{
				widget.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			}
		}

		private bool TapAny(params string[] paths)
		{
			foreach (string path in paths)
			{
				GameObject widget = GameObject.Find(path);
				if (widget != null)
				{
					m_Run.Tap(widget);
					m_NextTap = Time.frameCount + 20;
					return true;
				}
			}
			return false;
		}
	}
}
