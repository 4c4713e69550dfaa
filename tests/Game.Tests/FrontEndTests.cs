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
	/// B3: the map opens on the story tier with its story, grind and limited-time icons; the next
	/// tier is locked and says why (the first tier's story is not done).
	/// </summary>
	[Fact]
	public void TheMissionMapShowsTheStoryTierAndSaysWhyTheNextIsLocked()
	{
		using (GameRun run = OpenMap())
		{
			Assert.Equal(1, MissionsScreen.CurrentTier);
			Assert.Equal(new string[] { "Grind", "LTM", "Story" }, Icons(run).Select(i => i.missionClass).OrderBy(c => c));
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
}
