using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Shared.Alarms
{
	/// <summary>
	/// The alarm's life as the notification module reads it from the kernel and uploads it to
	/// the history. Where the alarm status holds the same fact, the member stands for that
	/// status field, so the kernel's alarms (which carry the status) answer them; the rest (the
	/// point's name and time zone, the cause, masking, shelving, blocking, the instructions) are
	/// carried as set. None of them is saved with the item.
	/// </summary>
	public partial struct CurrentAlarmItem
	{
		public string DpName;
		public string TimeZone;
		public bool IsInhibitionActive;
		public DateTime CauseTimeStamp;
		public string CauseValue;
		public DateTime MaskTimeStamp;
		public ItemIdentifier MaskUser;
		public DateTime UnmaskTimeStamp;
		public ItemIdentifier UnmaskUser;
		public DateTime ShelveTimeStamp;
		public ItemIdentifier ShelveUser;
		public DateTime UnshelveTimeStamp;
		public ItemIdentifier UnshelveUser;
		public DateTime BlockTimeStamp;
		public ItemIdentifier BlockUser;
		public DateTime UnblockTimeStamp;
		public ItemIdentifier UnblockUser;
		public string AlarmInstructions;

		/// <summary>
		/// The alarm's record: the project's alarm log and the alarm's incident. Setting it sets
		/// both, so an uploaded alarm names its project by its log.
		/// </summary>
		public LogId AlarmLogId
		{
			get { return new LogId(ProjectId, AlarmStatus.IncidentId); }
			set { ProjectId = value.Source; AlarmStatus.IncidentId = value.Id; }
		}

		public string Message
		{
			get { return AlarmStatus.LogLine; }
			set { AlarmStatus.LogLine = value; }
		}

		public double Priority
		{
			get { return AlarmStatus.Importance; }
			set { AlarmStatus.Importance = value; }
		}

		public AlarmState AlarmState
		{
			get { return AlarmStatus.State; }
			set { AlarmStatus.State = value; }
		}

		public DateTime AlarmTimeStamp
		{
			get { return AlarmStatus.OccurredTime; }
			set { AlarmStatus.OccurredTime = value; }
		}

		public DateTime AckTimeStamp
		{
			get { return AlarmStatus.AcknowledgedTime; }
			set { AlarmStatus.AcknowledgedTime = value; }
		}

		/// <summary>
		/// The user of the last operation on the alarm (acknowledge or reset), by name: the
		/// status keeps no user id.
		/// </summary>
		public ItemIdentifier AckUser
		{
			get { return string.IsNullOrEmpty(AlarmStatus.User) ? null : ItemIdentifier.BuildItemIdentifierMsg(Guid.Empty, AlarmStatus.User); }
			set { AlarmStatus.User = value?.Name; }
		}

		/// <summary>
		/// When the alarm's cause went away: the alarm went into memory.
		/// </summary>
		public DateTime NormalTimeStamp
		{
			get { return AlarmStatus.MemoryAppearedTime; }
			set { AlarmStatus.MemoryAppearedTime = value; }
		}

		public DateTime DpChangeTimeStamp
		{
			get { return AlarmStatus.LastChangeTime; }
			set { AlarmStatus.LastChangeTime = value; }
		}

		public string DpChangeValue
		{
			get { return AlarmStatus.ValueAsString; }
			set { AlarmStatus.ValueAsString = value; }
		}
	}
}
