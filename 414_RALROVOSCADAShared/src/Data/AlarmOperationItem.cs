/*
 * Pairs a data point id with an AlarmOperation and serializes both as attributes. ToString renders
 * them as "id - operation".
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("7CB22727-B053-4149-BD18-067215CA9D05")]
	public class AlarmOperationItem : IRalrovoSerializable
	{
		private Guid m_DataPointId;
		private AlarmOperation m_Operation;

		public Guid DataPointId { get { return m_DataPointId; } }
		public AlarmOperation Operation { get { return m_Operation; } }
	
		/// <summary>
		/// Leaves the id at Guid.Empty and the operation at its default so that ReadFrom can fill
		/// them.
		/// </summary>
		public AlarmOperationItem()
		{
		}

		public AlarmOperationItem(Guid dataPointId, AlarmOperation operation)
		{
			m_DataPointId = dataPointId;
			m_Operation = operation;
		}
        #region IRalrovoSerializable Members
        public override string ToString()
		{
			return string.Format("{0} - {1}", m_DataPointId, m_Operation);
		}
		public string DefaultName { get { return "alarmOperationItem"; } }

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

		public void ReadFrom(IReader reader)
		{
			// A missing dpId gives Guid.Empty and a missing op gives AlarmOperation.Nothing.
			m_DataPointId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/alarm-ops", "dpId", Guid.Empty);
			m_Operation = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/alarm-ops", "op", AlarmOperation.Nothing);
		}

		public void WriteTo(IWriter writer)
		{
			// Unlike the alarm definition writers, no default value is passed here, so both
			// attributes go to the writer as plain values.
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/alarm-ops", "dpId", m_DataPointId);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/alarm-ops", "op", m_Operation);
		}

		#endregion
	}

}
