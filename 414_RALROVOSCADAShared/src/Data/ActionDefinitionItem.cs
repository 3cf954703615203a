/*
 * Holds one action entry: the id of a data point, the name of a property on that point and an
 * optional parameter object. The id and name are read and written as attributes, and the parameter
 * as a nested child whose concrete type is decided at run time.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("D5FA2576-DF31-472b-A476-0D15321E49E4")]
	public class ActionDefinitionItem : IRalrovoSerializable
	{
		private Guid m_DataPointId;
		private string m_PropertyName;
		private ActionParameterSerializationWrapper m_ExecutionParameter;

		public Guid DataPointId { get { return m_DataPointId; } }
		public string PropertyName { get { return m_PropertyName; } }
		public ActionParameterSerializationWrapper ExecutionParameter { get { return m_ExecutionParameter; } }

		/// <summary>
		/// Leaves every field at its default (Guid.Empty and two nulls) so that ReadFrom can fill
		/// the object afterwards.
		/// </summary>
		public ActionDefinitionItem()
		{
		}

		public ActionDefinitionItem(Guid dataPointId, string propertyName, ActionParameterSerializationWrapper executionParameter)
		{
			m_DataPointId = dataPointId;
			m_PropertyName = propertyName;
			m_ExecutionParameter = executionParameter;
		}


		#region IRalrovoSerializable Members

		public string DefaultName { get { return "actionDefItem"; } }

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }


		public void ReadFrom(IReader reader)
		{
			// A missing dpId attribute gives Guid.Empty and a missing propName gives an empty
			// string before StringHelper.InternSafe processes it.
			m_DataPointId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/action-defs", "dpId", Guid.Empty);
			m_PropertyName = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/action-defs", "propName", string.Empty));
			// The `as` cast turns a stored object that is not an
			// ActionParameterSerializationWrapper into null instead of throwing.
			m_ExecutionParameter = reader.ReadAbstractObject("http://dev.jalmedor.eu/scada/action-defs", "execParam") as ActionParameterSerializationWrapper;
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/action-defs", "dpId", m_DataPointId);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/action-defs", "propName", m_PropertyName);
			// A null parameter produces no execParam child at all, so readers must accept items
			// without one.
			if (m_ExecutionParameter != null)
			{
				writer.WriteAbstractObject("http://dev.jalmedor.eu/scada/action-defs", "execParam", m_ExecutionParameter);
			}
		}

		#endregion
	}
}
