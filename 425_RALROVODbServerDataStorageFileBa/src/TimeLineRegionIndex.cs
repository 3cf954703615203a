/*
 * Describes the stored index of a time line's value regions and their value chunks, and reads and
 * writes it in a fixed binary layout. The abstract base holds the bounds every index item shares
 * (earliest timestamp, latest timestamp, latest good-through time, value count, start offset) and
 * serialises them as one 36-byte block. Chunk and region indexes append their own fields after
 * that block, and a region also carries stored boundary values and its chunk list. The collection
 * and the comparer keep regions and chunks ordered by time so that overlap searches walk them in
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
	/// <summary>
	/// Contains common indexing information for all variable values stored in a time region index.
	/// </summary>
	internal abstract class ValueCollectionIndex
	{
		/// <summary>
		/// Earliest timestamp of the covered values; the constructor requires it to be no later
		/// than m_MaxGt.
		/// </summary>
		private DateTime m_MinTs;
		private DateTime m_MaxTs;
		/// <summary>
		/// Latest good-through time; with m_MinTs it forms the closed interval used for overlap
		/// checks and sorting.
		/// </summary>
		private DateTime m_MaxGt;
		private int m_ValueCount;
		/// <summary>
		/// Start offset of the covered data; the checked constructor rejects negative values.
		/// </summary>
		private long m_StartOffset;
		
		public DateTime MinTs
		{
			get { return m_MinTs; }
		}

		public DateTime MaxTs
		{
			get { return m_MaxTs; }
		}

		public DateTime MaxGt
		{
			get { return m_MaxGt; }
		}

		public int ValueCount
		{
			get { return m_ValueCount; }
		}

		public long StartOffset
		{
			get { return m_StartOffset; }
		}

		/// <summary>
		/// Checks only three rules: minTs must not exceed maxGt, and startOffset and valueCount
		/// must be zero or more; maxTs is stored as given.
		/// </summary>
		protected ValueCollectionIndex(DateTime minTs, DateTime maxTs, DateTime maxGt, int valueCount, long startOffset)
		{
			if (minTs > maxGt)
			{
				throw new ArgumentException("time mismatch");
			}
			
			if (startOffset < 0)
			{
				throw new ArgumentException("startOffset cannot be negative");
			}
			
			if (valueCount < 0)
			{
				throw new ArgumentException("valueCount cannot be negative");
			}
			
			m_MinTs = minTs;
			m_MaxTs = maxTs;
			m_MaxGt = maxGt;
			m_ValueCount = valueCount;
			m_StartOffset = startOffset;
		}
		
		/// <summary>
		/// Skips every check and leaves all fields at their defaults, so a deserialiser can create
		/// an instance and then fill it with ReadCommonParams.
		/// </summary>
		protected internal ValueCollectionIndex()
		{
		}

		/// <summary>
		/// Determines whether stored value set intersects with a given interval (specified in endless-oriented<br />
		/// manner).
		/// </summary>
		/// <param name="seekFrom">Interval start.</param>
		/// <param name="seekTo">Interval end.</param>
		/// <returns><b>true</b> if the stored value set contains at least one value from the specified interval,<br />
		///     <b>false</b> otherwise.</returns>
		public bool IsTimeOverlap(DateTime seekFrom, DateTime seekTo)
		{
			// only events which occur after query left time can take part in interval-related data
			if (m_MaxGt < seekFrom)
			{
				return false;
			}

			// if query right time occurs before the current event we can stop data aggregation as
			// it isn't possible to gather more events for current query and stripe server
			// else if query right time occurs after the left edge of the current event or is in
			// the middle of this event then current event must take part in data aggregation
			if (seekTo < m_MinTs)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads the 36-byte common block in the order WriteCommonParams writes it: three Int64
		/// tick counts at offsets 0, 8 and 16, an Int32 count at 24 and an Int64 offset at 28. Only
		/// the ticks are stored, so every time comes back with DateTimeKind.Utc whatever kind it
		/// had when written.
		/// </summary>
		protected void ReadCommonParams(Stream stream, byte[] workingBuffer)
		{
			PersistenceHelpers.EnsureBufferSize(ref workingBuffer, 36);
			stream.Read(workingBuffer, 0, 36);

			m_MinTs = new DateTime(PersistenceHelpers.ReadInt64FromBuffer(workingBuffer, 0), DateTimeKind.Utc);
			m_MaxTs = new DateTime(PersistenceHelpers.ReadInt64FromBuffer(workingBuffer, 8), DateTimeKind.Utc);
			m_MaxGt = new DateTime(PersistenceHelpers.ReadInt64FromBuffer(workingBuffer, 16), DateTimeKind.Utc);
			m_ValueCount = PersistenceHelpers.ReadInt32FromBuffer(workingBuffer, 24);
			m_StartOffset = PersistenceHelpers.ReadInt64FromBuffer(workingBuffer, 28);
		}

		/// <summary>
		/// The buffer must already hold at least 36 bytes; this method does not grow it, so callers
		/// such as TimeLineRegionIndex.Write enlarge it first.
		/// </summary>
		protected void WriteCommonParams(Stream stream, byte[] workingBuffer)
		{
			PersistenceHelpers.WriteInt64ToBuffer(workingBuffer, 0, m_MinTs.Ticks);
			PersistenceHelpers.WriteInt64ToBuffer(workingBuffer, 8, m_MaxTs.Ticks);
			PersistenceHelpers.WriteInt64ToBuffer(workingBuffer, 16, m_MaxGt.Ticks);
			PersistenceHelpers.WriteInt32ToBuffer(workingBuffer, 24, m_ValueCount);
			PersistenceHelpers.WriteInt64ToBuffer(workingBuffer, 28, m_StartOffset);
			stream.Write(workingBuffer, 0, 36);
		}

		#region object members

		/// <summary>
		/// Prints the MinTs to MaxGt span that the overlap logic uses; MaxTs is left out.
		/// </summary>
		public override string ToString()
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture,
					"{0}->{1} (val. count:{2}) [ofs:{3}]", m_MinTs, m_MaxGt, m_ValueCount, m_StartOffset);
		}

		#endregion
	}

	/// <summary>
	/// Index of one value chunk: the common block followed by a 4-byte span, 40 bytes on disk in
	/// total.
	/// </summary>
	internal class ValueChunkIndex: ValueCollectionIndex, IDataChunk, IIndexItem
	{
		private int m_ValueChunkSpan;

		public int ValueChunkSpan
		{
			get { return m_ValueChunkSpan; }
		}

		public ValueChunkIndex(DateTime minTs, DateTime maxTs, DateTime maxGt, int valueCount, int valueChunkSpan, long startOffset)
			: base (minTs, maxTs, maxGt, valueCount, startOffset)
		{
			if (valueChunkSpan < 0)
			{
				throw new ArgumentException("valueChunkSpan cannot be negative");
			}

			m_ValueChunkSpan = valueChunkSpan;
		}

		internal ValueChunkIndex()
		{
		}

		/// <summary>
		/// Writes the span from offset 0 after the common block, so the buffer only needs the 36
		/// bytes the common block uses.
		/// </summary>
		internal void Write(Stream stream, byte[] workingBuffer)
		{
			WriteCommonParams(stream, workingBuffer);
			PersistenceHelpers.WriteInt32ToBuffer(workingBuffer, 0, m_ValueChunkSpan);
			stream.Write(workingBuffer, 0, 4);
		}

		internal void Read(Stream stream, byte[] workingBuffer)
		{
			ReadCommonParams(stream, workingBuffer);
			stream.Read(workingBuffer, 0, 4);
			m_ValueChunkSpan = PersistenceHelpers.ReadInt32FromBuffer(workingBuffer, 0);
		}

		#region object members

		public override string ToString()
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture,
					"{0};span:{1}", base.ToString(), m_ValueChunkSpan);
		}

		#endregion
	}

	/// <summary>
	/// Index of one region of a time line: the common block, two lists of boundary values, then the
	/// chunk indexes in sorted order.
	/// </summary>
	internal class TimeLineRegionIndex: ValueCollectionIndex, IDataRegion, IIndexItem
	{
		private readonly string m_TimeLineId;
		private StoredValue[] m_MinTsValues;
		private StoredValue[] m_MaxGtValues;
		private ValueChunkIndex[] m_ValueChunkIndexes;

		public string TimeLineId
		{
			get { return m_TimeLineId; }
		}

		public StoredValue[] MinTsValues
		{
			get { return m_MinTsValues; }
		}

		public StoredValue[] MaxGtValues
		{
			get { return m_MaxGtValues; }
		}

		/// <summary>
		/// The explicit interface property returns the same array as ValueChunks; arrays are
		/// covariant, so ValueChunkIndex[] serves as IDataChunk[].
		/// </summary>
		IDataChunk[] IDataRegion.ValueChunks
		{
			get { return m_ValueChunkIndexes; }
		}

		internal ValueChunkIndex[] ValueChunks
		{
			get { return m_ValueChunkIndexes; }
		}

		public TimeLineRegionIndex(string timeLineId, StoredValue[] minTsValues, StoredValue[] maxGtValues,
				DateTime minTs, DateTime maxTs, DateTime maxGt, int valueCount, List<IDataChunk> valueChunks,
				long startOffset):
			base(minTs, maxTs, maxGt, valueCount, startOffset)
		{
			if (String.IsNullOrEmpty(timeLineId))
			{
				throw new ArgumentNullException("timeLineId");
			}

			m_TimeLineId = timeLineId;
			m_MinTsValues = minTsValues;
			m_MaxGtValues = maxGtValues;

			// The chunks are copied into a new array and sorted by MinTs and then MaxGt, so the
			// region keeps its own time order whatever order the list had.
			m_ValueChunkIndexes = CreateChunksArray(valueChunks);
			Array.Sort(m_ValueChunkIndexes, ValueCollectionTimeComparer.Default);
		}

		/// <summary>
		/// Used only by Read, which fills the remaining fields from the stream.
		/// </summary>
		private TimeLineRegionIndex(string timeLineId)
		{
			if (String.IsNullOrEmpty(timeLineId))
			{
				throw new ArgumentNullException("timeLineId");
			}

			m_TimeLineId = timeLineId;
		}

		/// <summary>
		/// A null list gives an empty array. Each entry is cast to ValueChunkIndex, so any other
		/// IDataChunk implementation in the list throws InvalidCastException.
		/// </summary>
		private static ValueChunkIndex[] CreateChunksArray(List<IDataChunk> chunkIndexes)
		{
			if (chunkIndexes != null)
			{
				ValueChunkIndex[] array = new ValueChunkIndex[chunkIndexes.Count];
				for (int v = 0; v < chunkIndexes.Count; v++)
				{
					array[v] = (ValueChunkIndex) chunkIndexes[v];
				}

				return array;
			}

			return new ValueChunkIndex[0];
		}

		#region object members

		public override string ToString()
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture,
					"{0}: {1}", m_TimeLineId, base.ToString());
		}

		#endregion

		#region IO

		/// <summary>
		/// Reads what Write produces, in the same order: common block, MinTs values, MaxGt values,
		/// Int32 chunk count, then one 40-byte chunk record per chunk. The chunks are kept in
		/// stream order and are not sorted again.
		/// </summary>
		internal static TimeLineRegionIndex Read(string timeLineId, Stream stream, ref byte[] workingBuffer)
		{
			PersistenceHelpers.EnsureBufferSize(ref workingBuffer, 40);
			TimeLineRegionIndex result = new TimeLineRegionIndex(timeLineId);
			result.ReadCommonParams(stream, workingBuffer);

			ReadStoredValues(stream, workingBuffer, out result.m_MinTsValues);
			ReadStoredValues(stream, workingBuffer, out result.m_MaxGtValues);

			stream.Read(workingBuffer, 0, 4);
			int chunkCount = PersistenceHelpers.ReadInt32FromBuffer(workingBuffer, 0);
			// When the count is zero or negative the chunk array stays null; Write reads a null
			// array as zero chunks.
			if (chunkCount > 0)
			{
				result.m_ValueChunkIndexes = new ValueChunkIndex[chunkCount];
				for (int i = 0; i < chunkCount; i++)
				{
					ValueChunkIndex index = new ValueChunkIndex();
					index.Read(stream, workingBuffer);
					result.m_ValueChunkIndexes[i] = index;
				}
			}

			return result;
		}

		/// <summary>
		/// Reads an Int32 count and then that many values in the PersistentLog value format.
		/// PersistentLog.ReadValue takes the buffer by ref, so it may replace this method's local
		/// buffer reference.
		/// </summary>
		private static void ReadStoredValues(Stream stream, byte[] workingBuffer, out StoredValue[] values)
		{
			stream.Read(workingBuffer, 0, 4);
			int valueCount = PersistenceHelpers.ReadInt32FromBuffer(workingBuffer, 0);
			values = new StoredValue[valueCount];
			for (int i = 0; i < valueCount; i++)
			{
				StoredValue value = new StoredValue();
				PersistentLog.ReadValue(stream, out value.Timestamp, out value.GoodThrough,
						out value.Interval, out value.ForceSave, out value.Value, ref workingBuffer);

				// The prolongation limit is not part of the written record, so it is worked out
				// again from the fields just read.
				value.CalculateProlongationLimit();
				values[i] = value;
			}
		}

		/// <summary>
		/// The buffer is grown to 40 bytes once here, and all later writes in this method reuse it.
		/// </summary>
		internal void Write(Stream stream, ref byte[] workingBuffer)
		{
			PersistenceHelpers.EnsureBufferSize(ref workingBuffer, 40);
			WriteCommonParams(stream, workingBuffer);

			WriteStoredValues(stream, workingBuffer, m_MinTsValues);
			WriteStoredValues(stream, workingBuffer, m_MaxGtValues);

			int chunkCount = m_ValueChunkIndexes != null ? m_ValueChunkIndexes.Length : 0;
			PersistenceHelpers.WriteInt32ToBuffer(workingBuffer, 0, chunkCount);
			stream.Write(workingBuffer, 0, 4);

			for (int i = 0; i < chunkCount; i++)
			{
				m_ValueChunkIndexes[i].Write(stream, workingBuffer);
			}
		}

		/// <summary>
		/// A null array is written as a count of 0 with no values after it, which ReadStoredValues
		/// reads back as an empty array.
		/// </summary>
		private static void WriteStoredValues(Stream stream, byte[] workingBuffer, StoredValue[] values)
		{
			int valueCount;
			if (values != null)
			{
				valueCount = values.Length;
			}
			else
			{
				valueCount = 0;
			}

			PersistenceHelpers.WriteInt32ToBuffer(workingBuffer, 0, valueCount);
			stream.Write(workingBuffer, 0, 4);

			for (int i = 0; i < valueCount; i++)
			{
				StoredValue value = values[i];

				PersistentLog.WriteValue(stream, value.Timestamp, value.GoodThrough,
						value.Interval, value.ForceSave, value.Value, workingBuffer);
			}
		}

		#endregion
	}

	/// <summary>
	/// All regions of one time line, copied into an array sorted by time, exposed both through
	/// ITimeLineVariable and to internal callers.
	/// </summary>
	public class TimeLineRegionIndexCollection: ITimeLineVariable
	{
		private string m_TimeLineId;
		private TimeLineRegionIndex[] m_Regions;

		#region ITimeLineVariable implementation

		string ITimeLineVariable.TimeLineId
		{
			get { return m_TimeLineId; }
		}

		/// <summary>
		/// The TimeLineRegionIndex[] array is handed out as IList&lt;IDataRegion&gt; through array
		/// covariance. It is the stored array itself, not a copy.
		/// </summary>
		IList<IDataRegion> ITimeLineVariable.Regions
		{
			get { return m_Regions; }
		}

		/// <summary>
		/// Adds up ValueCount over every region; with no regions the sum is 0.
		/// </summary>
		int ITimeLineVariable.CountValues()
		{
			int result = 0;
			foreach (TimeLineRegionIndex region in m_Regions)
			{
				result += region.ValueCount;
			}

			return result;
		}

		#endregion

		#region public properties

		internal string TimeLineId
		{
			get { return m_TimeLineId; }
		}
		
		internal IList<TimeLineRegionIndex> Regions
		{
			get { return m_Regions; }
		}

		#endregion

		internal TimeLineRegionIndexCollection(string timeLineId, List<TimeLineRegionIndex> regions)
		{
			if (String.IsNullOrEmpty(timeLineId))
			{
				throw new ArgumentNullException("timeLineId");
			}

			if (regions == null)
			{
				throw new ArgumentNullException("regions");
			}

			m_TimeLineId = timeLineId;
			// The list is copied before sorting, so later changes to the caller's list do not
			// affect this collection.
			m_Regions = regions.ToArray();
			Array.Sort(m_Regions, ValueCollectionTimeComparer.Default);
		}

		/// <summary>
		/// Appends to the caller's list, in sorted order, every region whose MinTs to MaxGt
		/// interval overlaps from to to according to TimeLine.IntervalOverlap. Nothing is cleared
		/// first.
		/// </summary>
		internal void FillRegions(List<IDataRegion> correspondingRegions, DateTime from, DateTime to)
		{
			foreach (TimeLineRegionIndex region in m_Regions)
			{
				if (TimeLine.IntervalOverlap(from, to, region.MinTs, region.MaxGt))
				{
					correspondingRegions.Add(region);
				}
			}
		}

		/// <summary>
		/// Uses the same overlap test as FillRegions but returns as soon as one region matches.
		/// </summary>
		internal bool ContainsInterval(DateTime from, DateTime to)
		{
			for (int i = 0; i < m_Regions.Length; i++)
			{
				if (TimeLine.IntervalOverlap(from, to, m_Regions[i].MinTs, m_Regions[i].MaxGt))
				{
					return true;
				}
			}

			return false;
		}

	}


	/// <summary>
	/// Orders indexes by MinTs, then by MaxGt, with null before any instance. For example, [10,30]
	/// sorts before [10,50], and both sort before [20,25].
	/// </summary>
	internal class ValueCollectionTimeComparer: IComparer<ValueCollectionIndex>
	{
		#region constants

		/// <summary>
		/// Shared instance; the comparer has no state.
		/// </summary>
		internal static readonly ValueCollectionTimeComparer Default = new ValueCollectionTimeComparer();

		#endregion

		#region IComparer implementation

		public int Compare(ValueCollectionIndex x, ValueCollectionIndex y)
		{
			if (x == null && y == null)
			{
				return 0;
			}
			
			if (x == null)
			{
				return -1;
			}
			
			if (y == null)
			{
				return 1;
			}

			int result = DateTime.Compare(x.MinTs, y.MinTs);
			if (result != 0)
			{
				return result;
			}

			return DateTime.Compare(x.MaxGt, y.MaxGt);
		}

		#endregion
	}

}
