/*
 * Carries a date range plus a value offset and count for reads, which MemoryLog.GetData hands to
 * the time line.
 */
using System;

namespace RALROVO.Db.Server.DataStorage
{
	[Serializable]
	public struct GetDataParameters
	{
		public DateTime From;
		public DateTime To;
		public int ValueOffset;
		public int ValueCount;

		public GetDataParameters(DateTime from, DateTime to, int valueOffset, int valueCount)
		{
			From = from;
			To = to;
			ValueOffset = valueOffset;
			ValueCount = valueCount;
		}

		/// <summary>
		/// Defaults to offset 0 and count int.MaxValue.
		/// </summary>
		public GetDataParameters(DateTime from, DateTime to) :
			this(from, to, 0, int.MaxValue)
		{
		}
	}
}
