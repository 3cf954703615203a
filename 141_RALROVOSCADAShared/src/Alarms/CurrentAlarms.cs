/*
 * Carries a batch of current alarm items together with the paging offset required by
 * INextOffsetResponse and the server's time and state string. Alarms has no setter, so callers add
 * to the list it returns. ReadFrom and WriteTo use the data points namespace, with an alrs list of
 * alr items.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Shared.Alarms
{
	[SerializationGuid("0CF8DE18-5C2E-430F-AA83-89EC051CBCF1")]
	public class CurrentAlarms : IRalrovoSerializable, INextOffsetResponse
	{
		List<CurrentAlarmItem> m_Alarms;
		int m_NextOffset;
		DateTime m_ServerTime;
		string m_ServerState;

		public List<CurrentAlarmItem> Alarms
		{
			get { return m_Alarms; }
		}

		public int NextOffset
		{
			get { return m_NextOffset; }
			set { m_NextOffset = value; }
		}

		public DateTime ServerTime
		{
			get { return m_ServerTime; }
			set { m_ServerTime = value; }
		}

		public string ServerState
		{
			get { return m_ServerState; }
			set { m_ServerState = value; }
		}

		public CurrentAlarms()
		{
			m_Alarms = new List<CurrentAlarmItem>(20);
			// -1 matches the default ReadFrom uses when the nextOffset attribute is absent.
			m_NextOffset = -1;
		}

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "currAlrs"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			m_NextOffset = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/datapoints", "nextOffset", -1);
			m_ServerTime = reader.ReadValueAsAttribute<DateTime>("http://dev.vendor.example/scada/datapoints", "serverTime", DateTime.MinValue);
			m_ServerState = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/datapoints", "serverState", null);

			var alarms = reader.ReadListOfObjects<CurrentAlarmItem>("http://dev.vendor.example/scada/datapoints", "alrs", "alr");

			// When no list is read, the existing list is kept (the constructor's empty one on a
			// fresh instance), so Alarms never becomes null.
			if(alarms != null)
				m_Alarms = new List<CurrentAlarmItem>(alarms);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/datapoints", "nextOffset", m_NextOffset);
			writer.WriteValueAsAttribute<DateTime>("http://dev.vendor.example/scada/datapoints", "serverTime", m_ServerTime, DateTime.MinValue);
			// A null state is not written at all, and ReadFrom then falls back to null.
			if(m_ServerState != null)
				writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/datapoints", "serverState", m_ServerState);

			writer.WriteListOfObjects<CurrentAlarmItem>("http://dev.vendor.example/scada/datapoints", "alrs", "alr", m_Alarms);
		}

		#endregion
	}
}
