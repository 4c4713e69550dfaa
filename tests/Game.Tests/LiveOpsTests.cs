using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Live ops and the resistance base as a player past the tutorial (profile PastTutorial) gets them
/// from the home hub: the Global Assault event with its leaderboard, with the game servers running.
/// </summary>
public class LiveOpsTests
{
	private const string Hub = "Main/UI Root/Camera/";

	private const string Event = Hub + "GlobalAssaultScreen(Clone)/";

	private const string Nick = Hub + "GlobalAssaultNickPopup(Clone)/";

	// Types into the nickname field (after clearing it) and submits.
	private static void SubmitNick(GameRun run, string nick)
	{
		GameObject input = run.Find(Nick + "Nickname/Input/Label");
		input.SendMessage("OnInput", new string('\b', input.GetComponent<UILabel>().text.Length) + nick);
		run.Tap(Nick + "SubmitButton");
	}

	// The home hub's Global Assault button, shown once the running event is taken up by server time.
	private static void OpenEventScreen(GameRun run)
	{
		run.RunUntil(() => Main.Instance.Nui.screen is HomeScreen && GameObject.Find(Hub + "HomeScreen(Clone)/Buttons/GlobalAssault") != null, "the Global Assault button");
		run.Tap(Hub + "HomeScreen(Clone)/Buttons/GlobalAssault");
	}

	// Home, the Global Assault button, the nickname registered and the how-to-play popup closed.
	private static GameRun OpenGlobalAssault()
	{
		GameRun run = new GameRun("PastTutorial", online: true);
		OpenEventScreen(run);
		SubmitNick(run, "Rambo");
		run.RunUntil(() => GameObject.Find(Hub + "PVEHowtoPlay(Clone)") != null, "the registration");
		run.Tap(Hub + "PVEHowtoPlay(Clone)/OkButton");
		return run;
	}

	private static string Text(GameRun run, string path)
	{
		return run.Find(path).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// C8: the event screen lists the event's two missions (easy and normal, with their victory
	/// points); Play on one charges the fury energy a Global Assault mission costs, saves the
	/// difficulty and its difficulty id, and loads the mission's level.
	/// </summary>
	[Fact]
	public void AGlobalAssaultMissionChargesFuryAndLoadsItsLevel()
	{
		using (GameRun run = OpenGlobalAssault())
		{
			MissionItemUI[] missions = run.Find(Event + "Left/Missions/Grid").GetComponentsInChildren<MissionItemUI>();
			Assert.Equal(new[] { "GA_LONG_01", "GA_SHORT_01" }, missions.Select(m => m.MissionData.id).OrderBy(id => id));
			Assert.Equal(new[] { "10", "15" }, missions.OrderBy(m => m.Difficulty).Select(m => m.victoryPoints.text));
			Assert.Equal("1", Text(run, Event + "Left/Multiplier"));

			float fury = Main.Instance.PlayerInfo.stats.furyEnergy;
			MissionItemUI normal = missions.Single(m => m.Difficulty == Mission.Difficulty.Normal);
			run.Tap(normal.playButton.gameObject);
			run.RunUntil(() => Application.loadedLevelName == "Mission01" && Main.Instance.CurrentGameMode != null && Main.Instance.CurrentGameMode.Mode == GameMode.eMode.MainGame, "the mission's level");
			Assert.Equal(fury - Main.Instance.Settings.GetFloat("fury_per_pve").Value, Main.Instance.PlayerInfo.stats.furyEnergy);
			Assert.Equal(normal.MissionData.id, Singleton<MissionManager>.Instance.CurrentMissionData.id);
			Assert.Equal("1", Singleton<MissionManager>.Instance.CurrentMissionData.diffID);
			Assert.Equal((int)Mission.Difficulty.Normal, Main.Instance.PlayerInfo.stats.PvEDifficulty);
		}
	}

	/// <summary>
	/// C9: a profane nickname is refused by the popup and the next is registered with the name
	/// service and the event; the leaderboard tab ranks the player under another player of the
	/// bucket by score, and a row's info shows that player's loadout as the servers keep it.
	/// </summary>
	[Fact]
	public void TheNicknameIsRegisteredAndTheLeaderboardRanksThePlayers()
	{
		using (GameRun run = new GameRun("PastTutorial", online: true))
		{
			OpenEventScreen(run);
			SubmitNick(run, "BigDamnHero");
			Assert.True(run.Find(Nick + "Nickname/Error").activeSelf);
			Assert.Equal("", Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName());

			SubmitNick(run, "Rambo");
			run.RunUntil(() => GameObject.Find(Hub + "PVEHowtoPlay(Clone)") != null, "the registration");
			run.Tap(Hub + "PVEHowtoPlay(Clone)/OkButton");
			Assert.Equal("Rambo", Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName());
			long bucket = Main.Instance.PlayerInfo.stats.GlobalAssaultBucketId;
			Assert.True(bucket >= 0);

			// Another player of the bucket (on another device), with a better score and a loadout.
			string eventId = Main.Instance.PlayerInfo.stats.PveEventName;
			RDSWrapper rds = Singleton<RDSWrapper>.Instance;
			int answers = 0;
			rds.SetPlayerInfo("Sarge", new Dictionary<string, string> { { "LongRangeWeapon", "SR_T1_DU_SRT1DU" } }, success => answers++);
			rds.RegisterNameWithEvent(eventId, bucket, "Sarge", (success, error) => answers++);
			run.RunUntil(() => answers == 2, "the other player's registration");
			rds.SetScore(eventId, bucket, "Sarge", 120, (success, result) => answers++);
			run.RunUntil(() => answers == 3, "the other player's score");

			run.Tap(Event + "Right/Tabs/leaderboard");
			run.RunUntil(() => GameObject.Find(Event + "Right/TopRanker") != null, "the leaderboard");
			Assert.Equal("Sarge", Text(run, Event + "Right/TopRanker/Name"));
			Assert.Equal("120", Text(run, Event + "Right/TopRanker/VP"));
			Assert.Equal(1, Main.Instance.PlayerInfo.stats.GetGlobalAssaultRank());
			LeaderboardItemUI own = run.Find(Event + "Right/Leaderboard/Grid").GetComponentsInChildren<LeaderboardItemUI>().Single();
			Assert.Equal(new[] { "2", "Rambo" }, new[] { own.ranklabel.text, own.namelabel.text });

			run.Tap(Event + "Right/TopRanker/InfoButton");
			run.RunUntil(() => GameObject.Find(Hub + "UserLeaderboardInfoPopup(Clone)/Grid") != null, "the player's info");
			Assert.Equal("Sarge", Text(run, Hub + "UserLeaderboardInfoPopup(Clone)/Name"));
			Assert.Null(GameObject.Find(Hub + "UserLeaderboardInfoPopup(Clone)/Grid/Weapon1"));
			Assert.Equal(Main.Instance.ShopData.GetWeaponShopItemByWeapon("SR_T1_DU_SRT1DU").name, Text(run, Hub + "UserLeaderboardInfoPopup(Clone)/Grid/Weapon3/Name"));
		}
	}
}
