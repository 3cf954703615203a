/*
 * Identifies one data point's current alarm by project Guid and data point Guid, together with its
 * AlarmStatus. It serializes these under the data points namespace rather than the alarm history
 * one, and CurrentAlarms lists its entries in this form.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Alarms
{
	[SerializationGuid("56CA9320-A6A1-43FC-8E47-F56C717169D2")]
	public struct CurrentAlarmItem : IRalrovoSerializable
	{
		public Guid ProjectId;
		public Guid DpId;
		public AlarmStatus AlarmStatus;

		public CurrentAlarmItem(Guid projectId, Guid dpId, AlarmStatus alarmStatus)
		{
			this.ProjectId = projectId;
			this.DpId = dpId;
			this.AlarmStatus = alarmStatus;
		}

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "currAlrItem"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// Missing projId or dpId attributes read as Guid.Empty. The status is a nested object
			// named s, and WriteTo writes the three values in the same order.
			this.ProjectId = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/scada/datapoints", "projId", Guid.Empty);
			this.DpId = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/scada/datapoints", "dpId", Guid.Empty);
			this.AlarmStatus = reader.ReadObject<AlarmStatus>("http://dev.vendor.example/scada/datapoints", "s");
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>("http://dev.vendor.example/scada/datapoints", "projId", this.ProjectId);
			writer.WriteValueAsAttribute<Guid>("http://dev.vendor.example/scada/datapoints", "dpId", this.DpId);
			writer.WriteObject("http://dev.vendor.example/scada/datapoints", "s", this.AlarmStatus);
		}

		#endregion
	}
}
