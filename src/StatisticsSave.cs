/*
 * Holds global statistics, the first game start time and the day of the last leaderboard tally.
 * The controller accumulates a daily total score that resets at local midnight and records a new
 * maximum when it is passed. It also merges per-mission statistics and sets the flush flag after
 * each change.
 */
using System;
using System.Xml.Serialization;

public class StatisticsSave : BaseSave<StatisticsSave, StatisticsSave.Controller>
{
	public GlobalStatistics globalStatistics = new GlobalStatistics();
	public DateTime startGameTime = DateTime.MinValue;
	public DateTime lastDayGCLeaderboardsCalculated = DateTime.MinValue;

	//---Nested Classes---
	public new class Controller : BaseController
	{
		public DateTime startGameTime { get { return _save.startGameTime; } }
		public DateTime lastDayGCLeaderboardsCalculated { get { return _save.lastDayGCLeaderboardsCalculated; }
			set {
				_save.lastDayGCLeaderboardsCalculated = value;
				flush = true;
			}
		}

		public void AddTotalScore(int score)
		{
			// As per Apple rules, we can only send daily scores, so throw away the score accumulated yesterday and start afresh
			if (lastDayGCLeaderboardsCalculated == DateTime.MinValue)
				lastDayGCLeaderboardsCalculated = ServerTime.GetCurrentLocalTime();
			DateTime now = ServerTime.GetCurrentLocalTime();
			// When the current time is unavailable, the score is dropped and nothing is flagged.
			if (now == DateTime.MinValue)
				return;
			// Strips the time of day; for example, 14:30:15.250 becomes 00:00:00.000 of the same
			// date.
			DateTime startOfToday = now.Subtract(new TimeSpan(0, now.Hour, now.Minute, now.Second, now.Millisecond));
			// A tally day earlier than today's midnight means a new day, so the accumulated total
			// restarts from zero.
			if (lastDayGCLeaderboardsCalculated < startOfToday)
			{
				lastDayGCLeaderboardsCalculated = now;
				globalStatistics.accumulatedTotalScore = 0;
			}

			globalStatistics.accumulatedTotalScore += score;
			if (globalStatistics.accumulatedTotalScore > globalStatistics.previousMaximumTotalScore) {
				// Flag the need to re-send scores to all leaderboards
				SendNewScores();
			}
			flush = true;
		}

		private void SendNewScores() {
			globalStatistics.previousMaximumTotalScore = globalStatistics.accumulatedTotalScore;
		}
		
		public void SaveStartGameTime()
		{
			// Only the first call stores a time; later calls keep the original start.
			if (startGameTime == DateTime.MinValue)
			{
				_save.startGameTime = Util.UnReliableUtcNow;
				flush = true;
			}
		}                

		public GlobalStatistics globalStatistics
		{
			get
			{
				return _save.globalStatistics;
			}
		}

		public void Merge(MissionStatistics missionStatistics)
		{
			_save.globalStatistics.Merge(missionStatistics);
			flush = true;
		}
	}
}
