/*
 * Analytics contract with generic LogEvent calls (three strings, a level and a value) and
 * specialized calls for purchases, tutorial steps, mission results and currency flow. All
 * specialized calls but the tutorial one carry the HC and SC balances; each takes seconds in game
 * and a user-data dictionary. It also exposes user, device, environment and game identifiers and a
 * heartbeat period.
 */
using System.Collections.Generic;

namespace Zenmetor.ZenmetorAnalytic
{
	/// <summary>
	/// The sink and source enums mirror each other, with HC, SC and TC at 0, 1 and 2; the currency
	/// calls pair them with thirdCurrencyName.
	/// </summary>
	public enum CurrencySinkType
	{
		HC_SINK = 0,
		SC_SINK,
		TC_SINK,
	}

	public enum CurrencySourceType
	{
		HC_SOURCE = 0,
		SC_SOURCE,
		TC_SOURCE,
	}

	/// <summary>
	/// Mission phases passed to LogMissionResolution together with a failureReason string.
	/// </summary>
	public enum MissionResolution
	{
		MISSION_STARTED = 0,
		MISSION_COMPLETED,
		MISSION_FAILED,
	}

	public interface IZenmetorAnalytic
	{
		void LogEvent(string name, string st1, string st2, string st3, int level, int val);
		void LogEvent(string name, string st1, string st2, string st3, int level, int val, Dictionary<string, object> data);

		/// <summary>
		/// gameProvidedUserID is the only identifier here with a setter; the rest are read-only.
		/// </summary>
		string gameProvidedUserID { get; set; }
		string serviceProvidedUserID { get; }
		string deviceID { get; }
		string environmentName { get; }
		string gameName { get; }

		/// <summary>
		/// The heartbeat period is given in whole seconds.
		/// </summary>
		void SetHeartbeatPeriod(int seconds);

		/// <summary>
		/// The price is an integer count of US cents, for example 99 for a 0.99 USD product.
		/// </summary>
		void LogIAP(int PriceInUSCents, string productId, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData);
		void LogTutorialStepComplete(string stepName, int stepNumber, int secondsInGame, Dictionary<string, object> userData);
		void LogMissionResolution(MissionResolution resolution, string failureReason, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData);
		void LogCurrencySink(int cost, CurrencySinkType currency, string thirdCurrencyName, string item, string itemCategory, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData);
		void LogCurrencySource(int cost, CurrencySourceType currency, string thirdCurrencyName, string source, string sourceType, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData);
	}
}
