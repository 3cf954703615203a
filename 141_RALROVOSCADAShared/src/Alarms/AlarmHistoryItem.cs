/*
 * One alarm-history entry: a data point Guid paired with an AlarmHistoryStatus, serialized under
 * AlarmHistory's namespace with the short names i and s.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Alarms
{
	[SerializationGuid("858591E9-187C-4A54-B0AF-59C7DDF7DAE1")]
	public struct AlarmHistoryItem : IRalrovoSerializable
	{
		public Guid DpId;
		public AlarmHistoryStatus Status;

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "ahi"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// A missing i attribute reads as Guid.Empty. The status is read as a nested object,
			// not as an attribute.
			this.DpId = reader.ReadValueAsAttribute<Guid>(AlarmHistory.AlarmHistoryFileXmlNamespace, "i", Guid.Empty);
			this.Status = reader.ReadObject<AlarmHistoryStatus>(AlarmHistory.AlarmHistoryFileXmlNamespace, "s");
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>(AlarmHistory.AlarmHistoryFileXmlNamespace, "i", DpId);
			writer.WriteObject(AlarmHistory.AlarmHistoryFileXmlNamespace, "s", Status);
		}

		#endregion
	}
}
