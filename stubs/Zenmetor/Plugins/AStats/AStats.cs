// Stand-in for the maker's Android stats plug-in (Zenmetor.Plugins.AStats): its Kontagent and Adjust
// parts. The events are accepted, kept in order (Kontagent.Events) and written to the log; nothing
// is sent.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Zenmetor.Plugins.AStats
{
	public class KontagentProperties
	{
		public int DeviceTier;
		public bool DeviceTierFallback;
	}

	/// <summary>
	/// One analytics event, built by chaining its fields.
	/// </summary>
	public class KontagentEvent
	{
		private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

		public KontagentEvent St1(string value)
		{
			return Set("st1", value);
		}

		public KontagentEvent St2(string value)
		{
			return Set("st2", value);
		}

		public KontagentEvent St3(string value)
		{
			return Set("st3", value);
		}

		public KontagentEvent L(int value)
		{
			return Set("l", value.ToString());
		}

		public KontagentEvent V(int value)
		{
			return Set("v", value.ToString());
		}

		public KontagentEvent V(string value)
		{
			return Set("v", value);
		}

		public KontagentEvent AddData(Dictionary<string, string> data)
		{
			if (data != null)
			{
				foreach (KeyValuePair<string, string> entry in data)
				{
					Set(entry.Key, entry.Value);
				}
			}
			return this;
		}

		private KontagentEvent Set(string key, string value)
		{
			_fields[key] = value;
			return this;
		}

		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, string> entry in _fields)
			{
				text.AppendFormat(" {0}={1}", entry.Key, entry.Value);
			}
			return text.ToString();
		}
	}

	public static class Kontagent
	{
		// The events accepted, in order: the name, then each parameter as key=value.
		public static readonly List<string> Events = new List<string>();

		public static void Init(KontagentProperties properties)
		{
			Debug.Log(string.Format("Kontagent: init, device tier {0} (fallback {1})", properties.DeviceTier, properties.DeviceTierFallback));
		}

		public static void LogEvent(string name, KontagentEvent kontagentEvent)
		{
			Events.Add(name + kontagentEvent);
			Debug.Log("Kontagent: " + name + kontagentEvent);
		}

		public static void LogInAppPurchaseInCents(int priceInCents, string productId, string missionId, string missionType, string tier, int? hardCurrency, int? softCurrency, int? secondsInGame, Dictionary<string, object> data)
		{
			Log("IAP", string.Format("{0} {1} cents", productId, priceInCents), missionId, missionType, tier, hardCurrency, softCurrency, secondsInGame, data);
		}

		public static void LogMissionStarted(string missionId, string missionType, string tier, int? hardCurrency, int? softCurrency, int? secondsInGame, Dictionary<string, object> data)
		{
			Log("MISSION_STARTED", string.Empty, missionId, missionType, tier, hardCurrency, softCurrency, secondsInGame, data);
		}

		public static void LogMissionCompleted(string missionId, string missionType, string tier, int? hardCurrency, int? softCurrency, int? secondsInGame, Dictionary<string, object> data)
		{
			Log("MISSION_COMPLETED", string.Empty, missionId, missionType, tier, hardCurrency, softCurrency, secondsInGame, data);
		}

		public static void LogMissionFailed(string reason, string missionId, string missionType, string tier, int? hardCurrency, int? softCurrency, int? secondsInGame, Dictionary<string, object> data)
		{
			Log("MISSION_FAILED", reason, missionId, missionType, tier, hardCurrency, softCurrency, secondsInGame, data);
		}

		public static void LogCurrencySink(int amount, string currency, string item, string itemCategory, string missionId, string missionType, string tier, int hardCurrency, int softCurrency, int secondsInGame, Dictionary<string, object> data)
		{
			Log("CURRENCY_SINK", string.Format("{0} {1} for {2} ({3})", amount, currency, item, itemCategory), missionId, missionType, tier, hardCurrency, softCurrency, secondsInGame, data);
		}

		public static void LogCurrencySource(int amount, string currency, string source, string sourceType, string missionId, string missionType, string tier, int hardCurrency, int softCurrency, int secondsInGame, Dictionary<string, object> data)
		{
			Log("CURRENCY_SOURCE", string.Format("{0} {1} from {2} ({3})", amount, currency, source, sourceType), missionId, missionType, tier, hardCurrency, softCurrency, secondsInGame, data);
		}

		private static void Log(string eventName, string detail, string missionId, string missionType, string tier, int? hardCurrency, int? softCurrency, int? secondsInGame, Dictionary<string, object> data)
		{
			StringBuilder line = new StringBuilder();
			line.AppendFormat("Kontagent: {0} {1} mission={2} type={3} tier={4} hc={5} sc={6} time={7}", eventName, detail, missionId, missionType, tier, hardCurrency, softCurrency, secondsInGame);
			if (data != null)
			{
				foreach (KeyValuePair<string, object> entry in data)
				{
					line.AppendFormat(" {0}={1}", entry.Key, entry.Value);
				}
			}
			Events.Add(line.ToString().Substring("Kontagent: ".Length));
			Debug.Log(line.ToString());
		}
	}

	public static class Adjust
	{
		public static void Init()
		{
			Debug.Log("Adjust: init");
		}

		public static void LogEvent(string eventName)
		{
			Debug.Log("Adjust: event " + eventName);
		}

		public static void TrackRevenueInUsd(decimal amount)
		{
			Debug.Log("Adjust: revenue " + amount + " USD");
		}
	}
}
