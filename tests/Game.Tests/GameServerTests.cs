using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class GameServerTests
{
	private const string EventId = "ga_week1";

	/// <summary>
	/// A boot with the game servers running: the attribute manager gets the attribute service's
	/// server time and, signed with it, the player's attributes, with no error.
	/// </summary>
	[Fact]
	public void BootGetsTheServerTimeAndTheAttributes()
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			new GameRun(online: true).Dispose();
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Matches(@"AttributeManager: OnTimestampRequestFinish success:True statusCode:200 result:\d{13}", log.ToString());
		Assert.Contains("AttributeManager: OnBasicAttributeRequestFinish success:True statusCode:200 result:{\"attributes\":{}}", log.ToString());
	}

	/// <summary>
	/// The leaderboard through the game's RDS wrapper: a nickname registered with the name service
	/// (and saved in the profile), a bucket of the event, two players registered in it with their
	/// scores, ranked by score.
	/// </summary>
	[Fact]
	public void NicknameEventScoresAndRanksRoundTrip()
	{
		using (GameRun run = new GameRun(online: true))
		{
			RDSWrapper rds = Singleton<RDSWrapper>.Instance;
			RDSWrapper.ServerResult? registered = null;
			rds.AttemptRegisterNickWithNameService("Rambo", new Dictionary<string, string> { { "ShortRangeWeapon", "SG_T1_01" } }, (success, result) => registered = result);
			run.RunUntil(() => registered != null, "nickname registration");
			Assert.Equal(RDSWrapper.ServerResult.success, registered);
			Assert.Equal("Rambo", Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName());

			long bucket = 0;
			rds.RegisterWithEvent(EventId, 50, (success, bucketId, error) => bucket = bucketId);
			run.RunUntil(() => bucket != 0, "event registration");
			Assert.Equal(1, bucket);

			int answers = 0;
			foreach (string nick in new[] { "Rambo", "Sarge" })
			{
				rds.RegisterNameWithEvent(EventId, bucket, nick, (success, error) => answers += success ? 1 : 100);
			}
			rds.SetScore(EventId, bucket, "Rambo", 50, (success, result) => answers += success ? 1 : 100);
			rds.SetScore(EventId, bucket, "Sarge", 120, (success, result) => answers += success ? 1 : 100);
			run.RunUntil(() => answers >= 4, "registrations and scores");
			Assert.Equal(4, answers);

			long rank = -2;
			List<RDSWrapper.LeaderBoardPlayer> top = null;
			rds.GetRank(EventId, bucket, "Rambo", (success, value) => rank = value);
			rds.GetRange(EventId, bucket, 0, 5, (success, players) => top = players);
			run.RunUntil(() => rank != -2 && top != null, "rank and range");
			Assert.Equal(1, rank);
			Assert.Equal(new[] { "Sarge", "Rambo" }, top.ConvertAll(p => p.Name));
			Assert.Equal(new[] { 120.0, 50.0 }, top.ConvertAll(p => p.Score));
		}
	}

	/// <summary>
	/// The name service's whole hash through the wrapper: each nickname (upper-cased, as the hash
	/// keeps it) with the player info stored under it.
	/// </summary>
	[Fact]
	public void AllPlayersInfoIsReadByNickname()
	{
		using (GameRun run = new GameRun(online: true))
		{
			RDSWrapper rds = Singleton<RDSWrapper>.Instance;
			int answers = 0;
			rds.SetPlayerInfo("Rambo", new Dictionary<string, string> { { "ShortRangeWeapon", "SG_T1_01" } }, success => answers++);
			rds.SetPlayerInfo("Sarge", new Dictionary<string, string> { { "LongRangeWeapon", "SR_T1_DU_SRT1DU" } }, success => answers++);
			run.RunUntil(() => answers == 2, "the players' info");

			object all = null;
			rds.GetAllPlayerInfo((success, result) => all = success ? result : "failed");
			run.RunUntil(() => all != null, "all players' info");
			Dictionary<string, object> infos = Assert.IsType<Dictionary<string, object>>(all);
			Assert.Equal(2, infos.Count);
			Assert.Equal("SG_T1_01", ((Dictionary<string, object>)infos["RAMBO"])["ShortRangeWeapon"]);
			Assert.Equal("SR_T1_DU_SRT1DU", ((Dictionary<string, object>)infos["SARGE"])["LongRangeWeapon"]);
		}
	}

	/// <summary>
	/// The rules under the nickname and the leaderboard: a name holding a word of ProfaneNames.xml
	/// is refused by the check the nickname popup runs; with the game servers stopped the wrapper
	/// reports no connection (the popup's error code path) and the nickname is not saved.
	/// </summary>
	[Fact]
	public void AProfaneNameIsRefusedAndWithoutTheServersTheWrapperReportsNoConnection()
	{
		using (GameRun run = new GameRun(online: true))
		{
			Assert.Equal(ProfanityChecker.NameValidationResult.disallowed, Singleton<ProfanityChecker>.Instance.IsNameValid("BIGDAMNHERO"));
			Assert.Equal(ProfanityChecker.NameValidationResult.allowed, Singleton<ProfanityChecker>.Instance.IsNameValid("RAMBO"));

			run.Servers.Stop();
			RDSWrapper.ServerResult? registered = null;
			long rank = 0;
			Singleton<RDSWrapper>.Instance.AttemptRegisterNickWithNameService("Rambo", null, (success, result) => registered = result);
			Singleton<RDSWrapper>.Instance.GetRank(EventId, 1, "Rambo", (success, value) => rank = value);
			run.RunUntil(() => registered != null && rank != 0, "answers");
			Assert.Equal(RDSWrapper.ServerResult.caughtException, registered);
			Assert.Equal(-1, rank);
			Assert.True(string.IsNullOrEmpty(Main.Instance.PlayerInfo.stats.GetGlobalAssaultNickName()));
		}
	}
}
