// Stand-in for the engine's social platform API: no social service on this machine, so the local
// user never signs in and every report fails.
using System;

namespace UnityEngine
{
	public static class Social
	{
		private static readonly SocialPlatforms.Impl.LocalUser s_LocalUser = new SocialPlatforms.Impl.LocalUser();

		public static SocialPlatforms.ILocalUser localUser
		{
			get { return s_LocalUser; }
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public static void LoadAchievements(Action<SocialPlatforms.IAchievement[]> callback)
		{
			if (callback != null)
			{
				callback(new SocialPlatforms.IAchievement[0]);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }

		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; set; }

		double percentCompleted { get; set; }

		bool completed { get; }
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	public class LocalUser : ILocalUser
	{
		public string userName
		{
			get { return string.Empty; }
		}

		public string id
		{
			get { return string.Empty; }
		}

		public bool authenticated
		{
			get { return false; }
		}

		public void Authenticate(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
		public static void ShowDefaultAchievementCompletionBanner(bool value)
		{
		}
	}
}
