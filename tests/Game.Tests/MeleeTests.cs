using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Melee in a mission: tier 1's rare limited-time mission, played from the map with the profile
/// PastTutorial, sends a melee walker at the player's cover.
/// </summary>
public class MeleeTests
{
	private const string Hub = "Main/UI Root/Camera/";

	private const string Hud = Hub + "HudScreen(Clone)/";

	private const string Map = Hub + "MissionsScreen(Clone)/";

	// Home, the map's limited-time icon, its rare tab and Play, the briefing closed.
	private static GameRun PlayTheRareMission()
	{
		GameRun run = new GameRun("PastTutorial");
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && Util.IsServerTimeAvailable(), "the home screen with the server's time");
		run.Tap(Hub + "ShopOverlay(Clone)/Bottom/root/MissionsButton");
		run.RunUntil(() => !((MissionsScreen)Main.Instance.Nui.screen).IsWalkingThrough(), "the walk through");
		run.Tap(Map + "Center/Map/MapIcon_LTM(Clone)");
		run.Tap(Map + "TopRight/LTMPanel/RareButton");
		Assert.Equal("LTM_RARE_01", run.Find(Map + "TopRight/LTMPanel").GetComponent<LTMInfoPanel>().SelectedMission.id);
		run.Tap(Map + "TopRight/LTMPanel/Play/PlayButton");
		run.RunUntil(() => GameObject.Find(Hub + "TutorialInfoPopup(Clone)/Button1") != null, "the mission's briefing");
		run.Tap(Hub + "TutorialInfoPopup(Clone)/Button1");
		return run;
	}

	/// <summary>
	/// D7: the walker comes within reach of the player's cover and the player takes it on in first
	/// person with the short-range gun; the fire button's shots kill it, the melee ends with the
	/// player back out of the camera's hands, and the mission is won.
	/// </summary>
	[Fact]
	public void TheFireButtonTakesDownTheMeleeWalkerInFirstPerson()
	{
		using (GameRun run = PlayTheRareMission())
		{
			run.RunUntil(() => Scene.Exists() && Scene.Player != null && Scene.Player.IsFirstPerson, "the player's melee in first person");
			Player player = Scene.Player;
			Character walker = Scene.Enemies.Single();
			Assert.Equal("SG_T1_01", player.inventory.weapon.name);
			Assert.True(Main.Instance.Nui.hud.IsFirstPersonModeActive);

			GameObject fire = run.Find(Hud + "BottomRight/FireButton");
			fire.SendMessage("OnPress", true);
			run.RunUntil(() => !walker.IsAlive(), "the walker's death");
			fire.SendMessage("OnPress", false);
			run.RunUntil(() => !player.IsInMelee, "the melee's end");
			Assert.NotEqual(Scene.Camera.transform, player.transform.parent);
			Assert.Equal(1, Main.Instance.Statistics.missionStatistics.totalEnemyKills);
			run.RunUntil(() => Main.Instance.AppGame.lastMissionReward != null, "the mission's reward", 4000);
			Assert.Equal(Mission1.ExitReason.Success, Main.Instance.AppGame.lastMissionReward.reason);
		}
	}

	/// <summary>
	/// A walker that the player leaves alive (the fire button not pressed) strikes from its cover
	/// by the player until the player is killed: the melee ends with the player's death, out of
	/// the camera's hands, and the mission is lost.
	/// </summary>
	[Fact]
	public void AMeleeWalkerLeftAliveStrikesUntilTheMeleeEnds()
	{
		using (GameRun run = PlayTheRareMission())
		{
			run.RunUntil(() => Scene.Exists() && Scene.Player != null && Scene.Player.IsFirstPerson, "the player's melee in first person");
			Player player = Scene.Player;
			run.RunUntil(() => Main.Instance.AppGame.lastMissionReward != null, "the mission's end");
			Assert.Equal(Mission1.ExitReason.FailurePlayerKilled, Main.Instance.AppGame.lastMissionReward.reason);
			Assert.False(player.IsInMelee);
			Assert.NotEqual(Scene.Camera.transform, player.transform.parent);
		}
	}
}
