using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Db.Server.DataStorage;
using RALROVO.Db.Server.Shared;
namespace RALROVO.Db.Server.Engine.Aggregation {
	/// <summary>
	/// Agregace (výpočty mezivýsledků na základě hodnot) se provádí s definovanými meze (TimeRanges)
	/// v souboru hodnot (tyto hodnoty jsou časově seřazeny vzestupně).
	/// 
	/// Během inicializace se provede obsazení jednotlivých intervalů (TimeRanges)
	/// ukazately hodnot v souboru (values), aby se vyhodnocoval pouze nezbytný rozsah.
	/// </summary>
	public class Aggregator {
		readonly IList<StoredValue> m_Values;
		readonly TimeRange[] m_Ranges;

		public Aggregator(IList<StoredValue> values, DateTime utcFrom, DateTime utcTo, Duration[] pattern) {
			if (values == null) {
				throw new ArgumentNullException("values");
			}

			m_Values = values;

			// Without interpolation the ranges use a zero neighbour distance and a default value
			// of 0.
			List<TimeRange> timeRanges = CreateTimeRanges(utcFrom, utcTo, pattern, InterpolationType.None, TimeSpan.Zero, 0);
			AssignValueIndexes(timeRanges);
			ComputeDataExtents(timeRanges);
			// Ranges with no evaluation are dropped, so results have no entry for intervals
			// without data.
			m_Ranges = RemoveEmptyRanges(timeRanges);
		}
		public Aggregator(IList<StoredValue> values, TimeRange[] ranges) {
			if (values == null) {
				throw new ArgumentNullException("values");
			}
			if (ranges == null) {
				throw new ArgumentNullException("ranges");
			}

			m_Values = values;

			AssignValueIndexes(ranges);
			ComputeDataExtents(ranges);
			m_Ranges = RemoveEmptyRanges(ranges);
		}
		public static List<TimeRange> CreateTimeRanges(DateTime utcFrom, DateTime utcTo, Duration[] pattern, InterpolationType interpolation, TimeSpan maxNeighborDistance, double defaultValue) {
			List<TimeRange> timeRanges = new List<TimeRange>();

			if ((pattern == null) || (pattern.Length == 0)) {
				timeRanges.Add(new TimeRange(0, utcFrom, utcTo, interpolation, maxNeighborDistance, defaultValue));
			} else {
				int p = 0;
				// The pattern repeats cyclically and the last interval is cut at utcTo. Example:
				// 1h,2h over 0:00 to 4:30 gives 0-1, 1-3, 3-4, 4-4:30. If utcFrom is not before
				// utcTo, no ranges are made.
				while (utcFrom < utcTo) {
					DateTime begin = utcFrom;
					// A pattern duration that adds nothing would make this loop run forever.
					var end = DurationHelper.Add(utcFrom, pattern[p]);
					if (end > utcTo) {
						end = utcTo;
					}
					timeRanges.Add(new TimeRange(p, begin, end, interpolation, maxNeighborDistance, defaultValue));
					utcFrom = end;
					p = (p + 1) % pattern.Length;
				}
			}

			return timeRanges;
		}

		/// <summary>
		/// Values must be sorted ascending by time. Ranges ending before the current value's
		/// timestamp are dropped from the front, so each range is scanned only while values can
		/// still overlap it.
		/// </summary>
		private void AssignValueIndexes(IEnumerable<TimeRange> ranges) {
			// dedicna pointer na aktualny grid (druhy pointer na hodnoty je dan serazenim)
			List<TimeRange> ptr = new List<TimeRange>(ranges);
			for (int v = 0; v < m_Values.Count; v++) {
				var value = m_Values[v];
				if (ptr.Count == 0) {
					break;    // nemam zadne intervaly k procesovani
				}
				if (value.GoodThrough < ptr[0].UtcBegin) {
					continue;   // cas je pred rozseahem
				}
				for (int i = 0; i < ptr.Count; i++) {
					if (ptr[i].IsOverlap(value.Timestamp, value.GoodThrough)) {
						ptr[i].MarkValueIndex(v);
					}
					// Ranges are in time order, so once a value ends before a range begins, no
					// later range can overlap it.
					if (value.GoodThrough < ptr[i].UtcBegin) {
						// v grids[i] v nasledujicich timeRanges jsou hodnoty do budoucna - nepouzivane v rozsahu - nema cenu se v nich hledat
						break;
					}
				}
				while ((ptr.Count > 0) && (ptr[0].UtcEnd < value.Timestamp)) {
					// přesun z předu listu
					ptr.RemoveAt(0);
				}
			}
		}
		private void ComputeDataExtents(IEnumerable<TimeRange> ranges) {
			foreach (TimeRange tr in ranges) {
				if (tr.Evaluation) {
					tr.ComputeDataContent(m_Values);
				}
			}
		}
		private static TimeRange[] RemoveEmptyRanges(IEnumerable<TimeRange> ranges) {
			List<TimeRange> results = new List<TimeRange>();
			foreach (TimeRange tr in ranges) {
				if (tr.Evaluation) {
					results.Add(tr);
				}
			}
			return results.ToArray();
		}
		/// <summary>
		/// The time point is changed in place and also returned.
		/// </summary>
		private static TimePoint ConvertFromUtc(TimePoint utcPoint, TimeZoneInfo timeZone) {
			if (utcPoint != null && utcPoint.Stamp.HasValue) {
				utcPoint.Stamp = TimeZoneInfo.ConvertTimeFromUtc(utcPoint.Stamp.Value, timeZone);
			}
			return utcPoint;
		}
		/// <summary>
		/// get aggregation results
		/// </summary>
		/// <param name="agTypes">which computation types has to be evaluated</param>
		/// <param name="timeZone">which time zone result will have</param>
		/// <returns></returns>
		public Interval[] GetAggregationResults(AggregationType[] agTypes, TimeZoneInfo timeZone) {
			List<Interval> intervals = new List<Interval>(m_Ranges.Length);

			foreach (TimeRange range in m_Ranges) {
				Interval interval = new Interval();
				interval.Flag = range.Flag;

				// interpolace a hrancni udalosti jsou ve values srovnane v utc, aby zbytecne nesaturovali cpu, zde se konvertuje z utc.... day timezone
				interval.Begin = TimeZoneInfo.ConvertTimeFromUtc(range.UtcBegin, timeZone);
				interval.End = TimeZoneInfo.ConvertTimeFromUtc(range.UtcEnd, timeZone);
				interval.DataQuality = range.DataQuality;

				// Interpolation must be prepared before any aggregate of the range is computed.
				if (range.WithInterpolation) {
					range.PrepareInterpolation(m_Values);
				}
				for (int i = 0; i < agTypes.Length; i++) {
					switch (agTypes[i]) {
						case AggregationType.Min:
						interval.Min = ConvertFromUtc(range.Min(m_Values), timeZone);
						break;
						case AggregationType.Max:
						interval.Max = ConvertFromUtc(range.Max(m_Values), timeZone);
						break;
						case AggregationType.Integral:
						interval.Integral = range.Integral(m_Values);
						break;
						case AggregationType.WeightedAvg:
						interval.WeightedAvg = range.WeightedAvg(m_Values);
						break;
						case AggregationType.First:
						interval.First = ConvertFromUtc(range.First(m_Values), timeZone);
						break;
						case AggregationType.Last:
						interval.Last = ConvertFromUtc(range.Last(m_Values), timeZone);
						break;
						case AggregationType.Median:
						interval.Median = ConvertFromUtc(range.Median(m_Values), timeZone);
						break;
						default:
						throw new NotImplementedException("Unknown type: " + agTypes[i]);
					}
				}

				intervals.Add(interval);
			}

			return intervals.ToArray();
		}
	}
}
