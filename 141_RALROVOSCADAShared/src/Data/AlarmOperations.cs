/*
 * Collects alarm operation items for one project into a single serializable batch, written as the
 * project id attribute followed by the list of items. The namespace constant is shared with
 * ExecuteAlarmOperationsRequest, which reads and writes this batch under it.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("5149C6DB-0B1E-4F8D-AA68-9687004E2378")]
	public class AlarmOperations : IRalrovoSerializable
	{
		public const string AlarmOperationsXmlNamespace = "http://dev.vendor.example/scada/alarm-ops";

		private Guid m_ProjectId;
		private List<AlarmOperationItem> m_Operations;

		public List<AlarmOperationItem> Operations
		{
			get { return m_Operations; }
		}

		public Guid ProjectId
		{
			get { return m_ProjectId; }
		}

		/// <summary>
		/// Used for deserialization; Operations stays null until ReadFrom fills it.
		/// </summary>
		public AlarmOperations()
		{
		}

		public AlarmOperations(Guid projectId)
		{
			m_ProjectId = projectId;
			// The project constructor starts with an empty list that callers fill through
			// Operations.
			m_Operations = new List<AlarmOperationItem>();
		}

		//Start: ISerializable

		public string DefaultName
		{
			get { return "alarmOperations"; }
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
			m_ProjectId = reader.ReadValueAsAttribute<Guid>(AlarmOperationsXmlNamespace, "projId", Guid.Empty);
			// The read items are copied into a new List, replacing any earlier one.
			m_Operations = new List<AlarmOperationItem>(reader.ReadListOfObjects<AlarmOperationItem>(AlarmOperationsXmlNamespace, "operations"));
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>(AlarmOperationsXmlNamespace, "projId", m_ProjectId);
			writer.WriteListOfObjects<AlarmOperationItem>(AlarmOperationsXmlNamespace, "operations", m_Operations);
		}

		//End: ISerializable
	}
}
