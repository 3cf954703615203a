/*
 * Holds one snapshot of an alarm's state with the user, importance, log line and a single
 * timestamp, serialized as attributes. Fallback and default values come from AlarmStatus.NoAlarm
 * for user, importance and log line, AlarmState.Ok for the state, and DateTime.MinValue for the
 * timestamp, so a reader and writer agree on the same defaults.
 */
using RALROVO.Core.Persistence.Db.Serialization;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("0A5836F3-650B-4EC0-9BDE-2F34BEECA0EE")]
	public struct AlarmHistoryStatus : IRalrovoSerializable
	{
		public AlarmState State;
		public string User;
		/// <summary>
		/// Unlike AlarmDefinition.Importance, this field is not clamped to 0 through 100.
		/// </summary>
		public double Importance;
		public DateTime TimeStamp;
		public string LogLine;

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public string DefaultName
		{
			get
			{
				return "histStatus";
			}
		}

		public void ReadFrom(IReader reader)
		{
			this.State = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "state", AlarmState.Ok);
			this.User = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "user", AlarmStatus.NoAlarm.User);
			this.Importance = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "importance", AlarmStatus.NoAlarm.Importance);
			// A missing timestamp reads as DateTime.MinValue, the same sentinel the alarm types
			// use for no time set.
			this.TimeStamp = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "ts", DateTime.MinValue);
			this.LogLine = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "logLine", AlarmStatus.NoAlarm.LogLine);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<AlarmState>("http://dev.vendor.example/scada/datapoints", "state", this.State, AlarmState.Ok);
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/datapoints", "user", this.User, AlarmStatus.NoAlarm.User);
			writer.WriteValueAsAttribute<double>("http://dev.vendor.example/scada/datapoints", "importance", this.Importance, AlarmStatus.NoAlarm.Importance);
			writer.WriteValueAsAttribute<DateTime>("http://dev.vendor.example/scada/datapoints", "ts", this.TimeStamp, DateTime.MinValue);
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/datapoints", "logLine", this.LogLine, AlarmStatus.NoAlarm.LogLine);
		}

	}
}
