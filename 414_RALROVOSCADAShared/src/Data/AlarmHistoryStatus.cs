/*
 * One historical alarm state record: flags, user, importance, a single time stamp and a log line.
 * It is serialized as attributes whose fallbacks come from AlarmStatus.NoAlarm for user,
 * importance and log line, AlarmState.Ok for state and DateTime.MinValue for the time stamp.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("0A5836F3-650B-4EC0-9BDE-2F34BEECA0EE")]
    public struct AlarmHistoryStatus : IRalrovoSerializable
	{
		public AlarmState State;
		public string User;
		/// <summary>
		/// A plain field, so unlike AlarmDefinition.Importance no 0–100 clamp is applied.
		/// </summary>
		public double Importance;
		public DateTime TimeStamp;

		public string LogLine;

		#region IRalrovoSerializable Members
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

		public string DefaultName { get { return "histStatus"; } }

		public void ReadFrom(IReader reader)
		{
			// A missing attribute takes the fallback given here. Changes to AlarmStatus.NoAlarm
			// change what missing values read back as.
			State = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "state", AlarmState.Ok);
			User = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "user", AlarmStatus.NoAlarm.User);
			Importance = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "importance", AlarmStatus.NoAlarm.Importance);
			TimeStamp = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "ts", DateTime.MinValue);
			LogLine = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "logLine", AlarmStatus.NoAlarm.LogLine);
		}

		public void WriteTo(IWriter writer)
		{
			// Passes the same values used as read fallbacks, so the read and write lists must be
			// changed together.
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "state", State, AlarmState.Ok);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "user", User, AlarmStatus.NoAlarm.User);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "importance", Importance, AlarmStatus.NoAlarm.Importance);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "ts", TimeStamp, DateTime.MinValue);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "logLine", LogLine, AlarmStatus.NoAlarm.LogLine);
		}

		#endregion
	}

}
