/*
 * Drops alarm points whose block-window metadata covers the current moment; every other element is
 * kept, including anything that is not an AlarmPoint.
 */
using System;
using System.Globalization;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class CollectionBlockFilter : CollectionFilter
	{
		private const string m_BlockMetaKey = "msg.blockAlarm.block";
		private const string m_BlockMetaKeyFrom = "msg.BlockAlarm.from";
		private const string m_BlockMetaKeyTo = "msg.BlockAlarm.to";

		public CollectionBlockFilter()
		{
		}

		public CollectionBlockFilter(string id) : base(id)
		{
		}

		protected override bool FilterOut(object value)
		{
			var alarmPoint = value as AlarmPoint;
			if(alarmPoint == null)
				return false;
			var now = DateTime.UtcNow;
			var from = now;
			var to = now;
			// A point is dropped only if both timestamps exist and parse, from is before to, and
			// now lies in (from, to]. With from 08:00 and to 10:00 it is dropped at 09:00 and at
			// 10:00 but kept at 08:00.
			return alarmPoint.Metadata[m_BlockMetaKeyTo] != null && alarmPoint.Metadata[m_BlockMetaKeyFrom] != null
				&& DateTime.TryParse(alarmPoint.Metadata[m_BlockMetaKeyFrom].Value, null, DateTimeStyles.AdjustToUniversal, out from) && DateTime.TryParse(alarmPoint.Metadata[m_BlockMetaKeyTo].Value, null, DateTimeStyles.AdjustToUniversal, out to)
				&& from < to
				&& from < now
				&& to >= now;
		}
	}
}
