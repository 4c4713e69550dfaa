// Stand-in for the maker's Android social plug-in (Zenmetor.Plugins.ASocial): Google Play game
// services and Amazon GameCircle. No player is signed in on this machine: sign-in does not succeed,
// scores and achievements are not posted and their screens do not open.
using System;
using UnityEngine;

namespace Zenmetor.Plugins.ASocial
{
	public static class PlayGameServices
	{
		public static bool IsSignedIn
		{
			get { return false; }
		}

		public static void Init(bool achievementPopups, bool signInOnStart, int leaderboardTimespan)
		{
		}

		public static void SignIn()
		{
			Debug.Log("PlayGameServices: no account to sign in with.");
		}

		public static void ShowAchievements()
		{
		}

		public static void ShowLeaderboards()
		{
		}

		public static void SubmitScore(string leaderboardId, long score)
		{
			Debug.Log(string.Format("PlayGameServices: not signed in, score {0} for {1} not posted.", score, leaderboardId));
		}

		public static void UpdateProgress(string achievementId, int percent)
		{
			Debug.Log(string.Format("PlayGameServices: not signed in, achievement {0} not posted.", achievementId));
		}
	}

	public static class Amazon
	{
		[Flags]
		public enum GameCircleFeatures
		{
			Leaderboard = 1,
			Achievements = 2,
			Whispersync = 4,
		}

		public static void Init(GameCircleFeatures features, float cacheIntervalSeconds)
		{
		}

		public static void ShowAchievements()
		{
		}

		public static void SubmitScore(string leaderboardId, long score)
		{
			Debug.Log(string.Format("Amazon: not signed in, score {0} for {1} not posted.", score, leaderboardId));
		}

		public static void UpdateProgress(string achievementId, int percent)
		{
			Debug.Log(string.Format("Amazon: not signed in, achievement {0} not posted.", achievementId));
		}
	}
}
