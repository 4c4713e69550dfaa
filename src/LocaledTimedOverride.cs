/*
 * Selects the XML-loaded overrides whose locale and timing rules match a given time and locale.
 * Each selected payload is returned with the time range it applies over. GetOverrides runs every
 * override through a timing condition and a locale condition, and both must pass. The timing
 * condition merges the override's nearby time ranges into one range around the query time, and
 * that range is read back right after its check.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class LocaledTimedOverride<TPayload>
{
	[XmlArray("overrides")]
	[XmlArrayItem("override")]
	public List<Override<TPayload>> overrides;

	public List<LocaledTimedPayload> GetOverrides(DateTime time, string locale)
	{
		List<LocaledTimedPayload> list = new List<LocaledTimedPayload>();
		List<OverrideCondition> list2 = new List<OverrideCondition>();
		TimedOverrideCondition timedOverrideCondition = new TimedOverrideCondition(time);
		list2.Add(timedOverrideCondition);
		list2.Add(new LocaledOverrideCondition(locale));
		if (list2.Count > 0)
		{
			foreach (Override<TPayload> over in overrides)
			{
				// Every condition is evaluated, because &= does not short-circuit. The timing
				// check at index 0 has therefore just recomputed OverrideRange for this override
				// when the payload is added below.
				bool flag = list2[0].CheckCondition(over);
				for (int i = 1; i < list2.Count; i++)
				{
					flag &= list2[i].CheckCondition(over);
				}
				if (flag)
				{
					list.Add(new LocaledTimedPayload(over.payload, timedOverrideCondition.OverrideRange));
				}
			}
		}
		return list;
	}

	public class Override<TOverPayload>
	{
		[XmlArray("locales")]
		[XmlArrayItem("locale")]
		public List<Locale> locales;

		[XmlArray("timings")]
		[XmlArrayItem("timing")]
		public List<Timing> timings;

		public TOverPayload payload;
	}

	public struct LocaledTimedPayload
	{
		public TPayload payload;

		public TimeRange timeRange;

		public LocaledTimedPayload(TPayload payload, TimeRange timeRange)
		{
			this.payload = payload;
			this.timeRange = timeRange;
		}
	}

	public abstract class OverrideCondition
	{
		public abstract bool CheckCondition(Override<TPayload> over);
	}

	public class TimedOverrideCondition : OverrideCondition
	{
		private DateTime _time;

		private TimeRange _overrideRange;

		public TimeRange OverrideRange
		{
			get
			{
				return _overrideRange;
			}
		}

		public TimedOverrideCondition(DateTime time)
		{
			_time = time;
		}

		/// <summary>
		/// Starts from a zero-length range at the query time and merges, in start order, each close
		/// range that intersects the range grown so far. Passes when the override has no timings or
		/// the merged range has positive length; if no close range intersects, span stays zero and
		/// the override fails.
		/// </summary>
		public override bool CheckCondition(Override<TPayload> over)
		{
			List<TimeRange> list = new List<TimeRange>();
			foreach (Timing timing in over.timings)
			{
				TimeRange closeRange = timing.GetCloseRange(_time);
				if (closeRange != null)
				{
					list.Add(closeRange);
				}
			}
			list.Sort(delegate(TimeRange x, TimeRange y)
			{
				if (x.start < y.start)
				{
					return -1;
				}
				return (!(x.start > y.start)) ? 0 : 1;
			});
			_overrideRange = new TimeRange(_time, TimeSpan.Zero);
			foreach (TimeRange item in list)
			{
				if (item.Intersects(_overrideRange))
				{
					_overrideRange.Expand(item);
				}
			}
			return over.timings.Count == 0 || _overrideRange.span > TimeSpan.Zero;
		}
	}

	public class LocaledOverrideCondition : OverrideCondition
	{
		private string _locale;

		public LocaledOverrideCondition(string locale)
		{
			_locale = locale;
		}

		public override bool CheckCondition(Override<TPayload> over)
		{
			// An empty locales list matches any locale; otherwise an exact, case-sensitive name
			// match is needed.
			bool result = over.locales.Count == 0;
			foreach (Locale locale in over.locales)
			{
				if (locale.locale == _locale)
				{
					result = true;
					break;
				}
			}
			return result;
		}
	}
}
