/*
 * Issues numeric alarm ids and keeps one record per id in a list that only grows. CreateID first
 * reuses a released record and otherwise appends a new one; ReleaseID frees the first record for a
 * variable, and the lookups skip freed records.
 */
using System;
using System.Collections;

namespace RALROVO.AlvoTix.AlarmsRepository.Runtime
{
	public class AlarmsIDManipulation
	{
		/// <summary>
		/// Number of records created so far, and the base id of the next new record.
		/// </summary>
		private long mLastId;
		private ArrayList mAlarmIds;

		public class AlarmId
		{
			public Guid VariableGuid;
			public string VariableId;
			public int Hour;
			public long Id;
			public long FullId;
			public string PhoneNumber;

			public AlarmId(Guid variableGuid, string variableId, int hour, long id, long fullId, string phoneNumber)
			{
				VariableGuid = variableGuid;
				VariableId = variableId;
				Hour = hour;
				Id = id;
				FullId = fullId;
				PhoneNumber = phoneNumber;
			}
		}

		public AlarmsIDManipulation()
		{
			mLastId = 0;
			mAlarmIds = new ArrayList();
		}

		public long CreateID(Guid variableGuid, string variableId, int alarmHour, string phoneNumber)
		{
			long fullId = 0;
			foreach(AlarmId id in mAlarmIds)
			{
				// A record is reused only when released (empty GUID) and its hour differs from the
				// new alarm's hour, so the reused record gets a different full id than before.
				if((id.VariableGuid == Guid.Empty) && (id.Hour != alarmHour))
				{
					id.VariableGuid = variableGuid;
					id.VariableId = variableId;
					id.Hour = alarmHour;
					id.PhoneNumber = phoneNumber;
					// The full id is the hour digits followed by the base id, e.g. hour 9 and id
					// 12 give 912, hour 14 and id 5 give 145.
					id.FullId = long.Parse(String.Format("{0}{1}", alarmHour, id.Id));
					fullId = id.FullId;
					break;
				}
			}
			// A fullId still 0 means no record was reused, since every base id is at least 1.
			if(fullId == 0)
			{
				mLastId += 1;
				fullId = long.Parse(String.Format("{0}{1}", alarmHour, mLastId));
				mAlarmIds.Add(new AlarmId(variableGuid, variableId, alarmHour, mLastId, fullId, phoneNumber));
			}

			return fullId;
		}

		/// <summary>
		/// Only the first matching record is freed; its hour and phone number stay, and the hour is
		/// what CreateID compares on reuse.
		/// </summary>
		public void ReleaseID(Guid variableGuid)
		{
			foreach(AlarmId id in mAlarmIds)
			{
				if(id.VariableGuid == variableGuid)
				{
					id.VariableGuid = Guid.Empty;
					id.VariableId = "";
					break;
				}
			}
		}

		/// <summary>
		/// Matches full ids only among records in use; returns Guid.Empty when none is found.
		/// </summary>
		public Guid GetVariableGuid(long id)
		{
			foreach(AlarmId item in mAlarmIds)
			{
				if((item.FullId == id) && (item.VariableGuid != Guid.Empty))
				{
					return item.VariableGuid;
				}
			}
			return Guid.Empty;
		}

		public AlarmId GetAlarmIdRecord(long id)
		{
			foreach(AlarmId item in mAlarmIds)
			{
				if((item.FullId == id) && (item.VariableGuid != Guid.Empty))
				{
					return item;
				}
			}
			return null;
		}

		public ArrayList GetAllPendingAlarms()
		{
			ArrayList aList = new ArrayList();
			foreach(AlarmId id in mAlarmIds)
			{
				if(id.VariableGuid != Guid.Empty)
				{
					aList.Add(id);
				}
			}
			return aList;
		}
	}
}
