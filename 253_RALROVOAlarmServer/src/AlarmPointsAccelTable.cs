/*
 * Caches the alarm points that one rights table allows to be viewed, and serves paged reads of
 * their current records or last commands newer than a given time. The constructor filters the
 * points once. Both access methods pass a selector lambda to one shared helper, which walks the
 * cached list by position and returns the offset to resume from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.AlarmServer.Shared.Data.Rights;
using RALROVO.Core.Access.Control;

namespace RALROVO.AlarmServer
{
	// Tridy v tomto modulu by se mely pokusit urychlit hledani a vytahovani prvku z nejakych datovych struktur.
	// Proto ma opravneni.

	class AlarmPointsAccelTable
	{
		// datove struktury
		private List<AlarmPoint> m_ViewAllowedAlarmPoints;

		public AlarmPointsAccelTable(IEnumerable<AlarmPoint> allAlarmPoints, EffectiveRightsTable rights)
		{
			// The list is built only here, so it reflects the rights at construction time. A null
			// point set leaves it empty, and then every query returns null with nextOffset -1.
			m_ViewAllowedAlarmPoints = new List<AlarmPoint>(20);
			if (allAlarmPoints != null)
			{
				foreach (var ap in allAlarmPoints)
				{
					if (rights.PermissionGranted(ap, AlarmPointPermissionItem.ViewAlarmItem))
					{
						m_ViewAllowedAlarmPoints.Add(ap);
					}
				}
			}
		}

		private IList<AlarmRecord> GetRecordsFromHelper(DateTime from, int offset, int count, out int nextOffset, Func<int, AlarmRecord> func)
		{
			if (offset < 0) { throw new ArgumentOutOfRangeException("offset"); }
			if (count <= 0) { throw new ArgumentOutOfRangeException("count"); }
			List<AlarmRecord> result = null;
			// Offsets index the filtered list, not all alarm points, and a page holds at most 1000
			// records. Null records and records received before from are skipped. Example with
			// count 2 and matches at offsets 0, 3 and 5: the loop adds 0 and 3, then breaks at 5,
			// so nextOffset is 5 and the next call starts at that record. result stays null when
			// nothing matches.
			count = Math.Min(1000, count);
			for (; offset < m_ViewAllowedAlarmPoints.Count; offset++)
			{
				var record = func(offset);
				if (record != null && record.ServerReceptionTime >= from)
				{
					if (result == null)
					{
						result = new List<AlarmRecord>(10);
					}
					if (result.Count >= count)
					{
						break;
					}
					result.Add(record);
				}
			}
			// If the scan reaches the end of the list, nextOffset is -1. This also happens when
			// the last page filled up exactly and no further match followed.
			if (offset < m_ViewAllowedAlarmPoints.Count)
			{
				nextOffset = offset;
			}
			else
			{
				nextOffset = -1;   // indikator konce
			}
			return result;
		}

		#region Access methods

		/// <summary>
		/// Zjisti aktualni stavy alarmu filtruje je podle 'ServerReceptionTime'.
		/// </summary>
		internal IList<AlarmRecord> GetChangedStates(DateTime from, int offset, int count, out int nextOffset)
		{
			return GetRecordsFromHelper(from, offset, count, out nextOffset, ofs => m_ViewAllowedAlarmPoints[ofs].CurrentRecord);
		}

		/// <summary>
		/// Zjisti posledni prikazy alarmu filtrů jsou podle 'ServerReceptionTime'.
		/// </summary>
		internal IList<AlarmRecord> GetCommands(DateTime from, int offset, int count, out int nextOffset)
		{
			return GetRecordsFromHelper(from, offset, count, out nextOffset, ofs => m_ViewAllowedAlarmPoints[ofs].LastCommand);
		}

		#endregion
	}
}
