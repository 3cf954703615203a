/*
 * Pairs a data point id with one alarm operation to carry in a batch of operations, serialized as
 * two attributes. Both values are set only by the constructor or ReadFrom and are read-only
 * afterwards.
 */
using RALROVO.Core.Persistence.Db.Serialization;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("7CB22727-B053-4149-BD18-067215CA9D05")]
	public class AlarmOperationItem : IRalrovoSerializable
	{
		private Guid m_DataPointId;
		private AlarmOperation m_Operation;

		public Guid DataPointId
		{
			get { return m_DataPointId; }
		}

		public AlarmOperation Operation
		{
			get { return m_Operation; }
		}

		/// <summary>
		/// Used for deserialization; until ReadFrom runs the id is Guid.Empty and the operation is
		/// the enum's default.
		/// </summary>
		public AlarmOperationItem()
		{
		}

		public AlarmOperationItem(Guid dataPointId, AlarmOperation operation)
		{
			m_DataPointId = dataPointId;
			m_Operation = operation;
		}

		public override string ToString()
		{
			return string.Format("{0} - {1}", m_DataPointId, m_Operation);
		}

		//Start: ISerializable

		public string DefaultName
		{
			get { return "alarmOperationItem"; }
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public void ReadFrom(IReader reader)
		{
			// Missing attributes read as Guid.Empty and AlarmOperation.Nothing.
			m_DataPointId = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/alarm-ops", "dpId", Guid.Empty);
			m_Operation = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/alarm-ops", "op", AlarmOperation.Nothing);
		}

		public void WriteTo(IWriter writer)
		{
			// No default is passed when writing, unlike the fallbacks given on reading.
			writer.WriteValueAsAttribute<Guid>("http://dev.vendor.example/scada/alarm-ops", "dpId", m_DataPointId);
			writer.WriteValueAsAttribute<AlarmOperation>("http://dev.vendor.example/scada/alarm-ops", "op", m_Operation);
		}

		//End: ISerializable
	}
}
