/*
 * Keeps one TimeLine per string id in memory and routes inserts, deletes, reads and statistics to
 * it. A line is created on the first insert for its id and dropped when a delete leaves it empty.
 * The dictionary is used without locks.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Collections;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.DataStorage {
	public class MemoryLog
	{
		/// <summary>
		/// Keyed by TimeLine.Id, with a starting capacity of 500.
		/// </summary>
		private readonly Dictionary<string, TimeLine> m_TimeLines;

		public MemoryLog()
		{
			m_TimeLines = new Dictionary<string, TimeLine>(StartCapacity);
		}

		private const int StartCapacity = 500;

		/// <summary>
		/// Sums ValueCount over every line on each call, including values still in each line's
		/// unsorted buffer, so the cost grows with the line count.
		/// </summary>
		public long TotalRecordCount_BetterImplementationNeeded
		{
			get
			{
				long valueCount = 0;
				foreach (TimeLine timeLine in m_TimeLines.Values)
					valueCount += timeLine.ValueCount;

				return valueCount;
			}
		}

		public long TotalCapacityCount_BetterImplementationNeeded
		{
			get
			{
				long capacity = 0;
				foreach (TimeLine timeLine in m_TimeLines.Values)
					capacity += timeLine.AllocatedCapacity;

				return capacity;
			}
		}

		/// <summary>
		/// Returns the live dictionary view, so changing the log while enumerating it throws
		/// InvalidOperationException.
		/// </summary>
		public IEnumerable<TimeLine> GetAllTimeLines()
		{
			return m_TimeLines.Values;
		}

		/// <summary>
		/// A snapshot of references that can be enumerated while the log changes; the TimeLine
		/// objects themselves are still shared.
		/// </summary>
		public List<TimeLine> GetCopyOfAllTimeLineReferences()
		{
			List<TimeLine> timelines = new List<TimeLine>(m_TimeLines.Count);
			timelines.AddRange(m_TimeLines.Values);
			return timelines;
		}

		public bool HasData
		{
			get { return m_TimeLines.Count > 0; }
		}

		public void Clear()
		{
			m_TimeLines.Clear();
		}

		public void InsertData(string timeLineId, InsertDataParameters insertParams)
		{
			if (timeLineId == null)
				throw new ArgumentNullException("timeLineId");

			TimeLine timeLine;

			// The first insert for an id creates its TimeLine.
			if (!m_TimeLines.TryGetValue(timeLineId, out timeLine))
			{
				timeLine = new TimeLine(timeLineId);
				m_TimeLines.Add(timeLineId, timeLine);
			}

			timeLine.InsertData(insertParams);
		}

		public void InsertData(TimeLine timeLine)
		{
			if (timeLine == null)
				throw new ArgumentNullException("timeLine");

			TimeLine existingT;
			// A line with a new id is stored as the same instance; otherwise its values are merged
			// into the existing line through TimeLine.Merge.
			if (!m_TimeLines.TryGetValue(timeLine.Id, out existingT))
			{
				m_TimeLines.Add(timeLine.Id, timeLine);
			}
			else
			{
				existingT.Merge(timeLine.Values);
			}
		}

		public void DeleteTimeLines(string[] timeLineIds)
		{
			if (timeLineIds == null)
				throw new ArgumentNullException("timeLineIds");

			for (int i = 0; i < timeLineIds.Length; i++)
			{
				// Null ids are skipped, and ids with no line are ignored by Remove.
				if (timeLineIds[i] != null)
					m_TimeLines.Remove(timeLineIds[i]);
			}
		}

		public void DeleteData(string[] timeLineIds, FromToParameters fromToParams, bool canModifyTimeline)
		{
			if (timeLineIds == null)
				throw new ArgumentNullException("timeLineIds");

			DateTime from = fromToParams.From;
			DateTime to = fromToParams.To;

			for (int i = 0; i < timeLineIds.Length; i++)
			{
				string timelineId = timeLineIds[i];
				TimeLine timeLine;
				// Null ids, unknown ids and null entries are skipped.
				if ((timelineId == null) || !m_TimeLines.TryGetValue(timelineId, out timeLine) || (timeLine == null))
					continue;

				int index;
				// Gives the index of the first value overlapping [from, to]; values before it are
				// kept unchanged, and lines with no overlap are left alone.
				if (!timeLine.ClippingRequired(from, to, out index))
					continue;

				// If the line may be modified, it swaps in its own clipped list. Otherwise, a new
				// TimeLine built from the clipped list replaces it in the dictionary, and holders
				// of the old instance keep the old values. TryDeleteData returns null on failure,
				// which leaves the line as it was.
				if (canModifyTimeline)
				{
					timeLine.DeleteData(from, to, index);
				}
				else
				{
					SegmentedList<StoredValue> newValues = timeLine.TryDeleteData(from, to, index);
					if (newValues != null)
					{
						TimeLine newLine = TimeLine.CreateFrom(timeLine.Id, newValues);
						m_TimeLines[timelineId] = newLine;
						timeLine = newLine;
					}
				}

				// A line left with no values is removed from the log.
				if (timeLine.Values.Count == 0)
					m_TimeLines.Remove(timelineId);
			}
		}

		public IList<StoredValue> GetData(string timeLineId, GetDataParameters getDataParams, bool sortByTimestamp, bool throwIfTimeLineDoesNotExist)
		{
			if (timeLineId == null)
				throw new ArgumentNullException("timeLineId");

			TimeLine timeLine;
			if (m_TimeLines.TryGetValue(timeLineId, out timeLine))
			{
				return timeLine.GetData(getDataParams, sortByTimestamp);
			}

			// A missing id gives null unless throwIfTimeLineDoesNotExist is set.
			if (throwIfTimeLineDoesNotExist)
				throw new ArgumentException("timeLine does not exist");

			return null;
		}

		public IList<StoredValue> GetParticularData(string timeLineId, GetParticularDataParameters getParticularDataParams,bool throwIfTimeLineDoesNotExist)
		{
			if (timeLineId == null)
				throw new ArgumentNullException("timeLineId");

			TimeLine timeLine;
			if (m_TimeLines.TryGetValue(timeLineId, out timeLine))
			{
				return timeLine.GetParticularData(getParticularDataParams);
			}

			if (throwIfTimeLineDoesNotExist)
				throw new ArgumentException("timeLine does not exist");

			return null;
		}

		public void UpdateVariableStats(GetVariableStatsParameters getVariableStatsParameters)
		{
			// Ids without a line are skipped. Each matching line adds its value count to the
			// paired statistics object and widens its MinTime and MaxTime.
			foreach (var item in getVariableStatsParameters.DataToFill)
			{
				TimeLine line;
				m_TimeLines.TryGetValue(item.Item1, out line);
				if (line != null)
				{
					line.UpdateVariableStats(item.Item2, getVariableStatsParameters.ExpirationUtc);
				}
			}
		}

		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Line count: {0}", m_TimeLines.Count);
		}
	}
}
