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
}
