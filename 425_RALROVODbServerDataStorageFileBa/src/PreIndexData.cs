/*
 * Collects per-timeline lists of data regions, together with a count of stored values and a
 * running estimate of their uncompressed count. AddRegion creates a timeline's list the first time
 * the timeline is seen and then appends to it; IncrementValues adds one value to both totals.
 */
using System.Collections.Generic;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
	/// <summary>
	/// Loaded from PreIndex file or calculated from loaded chunks of data.
	/// </summary>
	public class PreIndexData
	{
		private readonly Dictionary<string, List<IDataRegion>> m_TimeLineRegions;

		private long m_ValuesTotal;
		private long m_ValuesUncompressed;

		public PreIndexData()
		{
			m_TimeLineRegions = new Dictionary<string, List<IDataRegion>>();
		}
		
		/// <summary>
		/// Returns the live dictionary, so changes made through it also show in VariableCount.
		/// </summary>
		internal IDictionary<string, List<IDataRegion>> TimeLineRegions 
		{ 
			get
			{
				return m_TimeLineRegions;
			}
		}

		internal int VariableCount
		{
			get
			{
				return m_TimeLineRegions.Count;
			}
		}

		internal long ValuesTotal
		{
			get
			{
				return m_ValuesTotal;
			}
		}

		internal long ValuesUncompressed
		{
			get
			{
				return m_ValuesUncompressed;
			}
		}

		internal void AddRegion(string timeLineId, IDataRegion region)
		{
			List<IDataRegion> values;
			if (!m_TimeLineRegions.TryGetValue(timeLineId, out values))
			{
				values = new List<IDataRegion>();
				m_TimeLineRegions.Add(timeLineId, values);
			}

			values.Add(region);
		}

		internal void IncrementValues(StoredValue value)
		{
			m_ValuesTotal++;
			m_ValuesUncompressed += StoredValue.EstimateUncompressedCount(value);
		}
	}
}
