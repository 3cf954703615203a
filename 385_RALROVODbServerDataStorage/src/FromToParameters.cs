/*
 * Holds a serializable date range that MemoryLog.DeleteData uses as the span to delete.
 */
using System;

namespace RALROVO.Db.Server.DataStorage
{
	[Serializable]
	public struct FromToParameters
	{
		public DateTime From;
		public DateTime To;

		public FromToParameters(DateTime from, DateTime to)
		{
			From = from;
			To = to;
		}
	}
}
