namespace RALROVO.SCADA.Shared.Data
{
	using System;
	using System.Collections.Generic;
	using RALROVO.Core.Persistence.Serialization;
	using RALROVO.Core.Utility;

	/// <summary>
	/// A single item identifying action data point, concrete
	/// action property and execution parameters. An instance of the class
	/// is serializable and the type guid must not be changed unless you're
	/// sure that the serialization does not need to be backwards compatible.
	/// </summary>
	[SerializationGuidAttribute("D5FA2576-DF31-472b-A476-0D15321E49E4")]
	public class ActionDefinitionItem : IRalrovoSerializable
	{
		#region Privates
		private Guid m_DataPointId;
		private string m_PropertyName;
		private ActionParameterSerializationWrapper m_ExecutionParameter;
		#endregion // Privates

		#region Properties

		/// <summary>
		/// Datapoint to execute the action at. Must reference existing
		/// datapoint and the datapoint must have the action property.
		/// </summary>
		public Guid DataPointId
		{
			get { return m_DataPointId; }
		}

		/// <summary>
		/// Name of action property to execute. Must reference action
		/// property of the datapoint.
		/// </summary>
		public string PropertyName
		{
			get { return m_PropertyName; }
		}

		/// <summary>
		/// Execution parameter to pass to action to execute. The parameter is part of the
		/// source here.
		/// </summary>
		public ActionParameterSerializationWrapper ExecutionParameter
		{
			get { return m_ExecutionParameter; }
		}

		#endregion // Properties

		#region Construction

		/// <summary>
		/// Empty constructor needed for serialization.
		/// </summary>
		public ActionDefinitionItem() {}

		/// <summary>
		/// Instantiates a new actions definition item.
		/// </summary>
		public ActionDefinitionItem(Guid dataPointId, string propertyName, ActionParameterSerializationWrapper executionParameter)
		{
			m_DataPointId = dataPointId;
			m_PropertyName = propertyName;
			m_ExecutionParameter = executionParameter;
		}

		#endregion // Construction

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "actionDefItem"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// A missing attribute reads as Guid.Empty and missing text as an empty string, so a
			// read item can hold no target without any error.
			this.m_DataPointId = reader.ReadValueAsAttribute<Guid>(ActionDefinitions.ActionDefinitionsXmlNamespace, "dpId", Guid.Empty);
			// The property name is interned, so equal names read from many items share one string
			// instance.
			this.m_PropertyName = reader.ReadValueAsAttribute<string>(ActionDefinitions.ActionDefinitionsXmlNamespace, "propName", string.Empty).InternSafe();
			// A missing execution parameter or one of another type leaves null, which matches
			// WriteTo leaving the element out when it is null.
			this.m_ExecutionParameter = reader.ReadAbstractObject(ActionDefinitions.ActionDefinitionsXmlNamespace, "execParam") as ActionParameterSerializationWrapper;
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>(ActionDefinitions.ActionDefinitionsXmlNamespace, "dpId", m_DataPointId);
			writer.WriteValueAsAttribute<string>(ActionDefinitions.ActionDefinitionsXmlNamespace, "propName", m_PropertyName);
			if (m_ExecutionParameter != null)
				writer.WriteAbstractObject(ActionDefinitions.ActionDefinitionsXmlNamespace, "execParam", m_ExecutionParameter);
		}

		#endregion // IRalrovoSerializable Members
	}

	/// <summary>
	/// Collection of actions to execute. An instance of the class
	/// is serializable and the type guid must not be changed unless you're
	/// sure that the serialization does not need to be backwards compatible.
	/// </summary>
	[SerializationGuidAttribute("85CD1FBD-C816-4759-BCB7-C7ADDF2EA99D")]
	public class ActionDefinitions : IRalrovoSerializable
	{
		#region Constants

		/// <summary>
		/// Namespace to be used when serializing action definitions.
		/// </summary>
		public const string ActionDefinitionsXmlNamespace = "http://dev.vendor.example/scada/action-defs";

		#endregion // Constants

		#region Private fields
		private Guid m_ProjectId;
		private List<ActionDefinitionItem> m_Actions;
		#endregion // Private fields

		#region Properties

		/// <summary>
		/// The list of the actions to execute.
		/// </summary>
		public List<ActionDefinitionItem> Actions
		{
			get { return m_Actions; }
		}

		public Guid ProjectId
		{
			get { return m_ProjectId; }
		}

		#endregion // Properties

		#region Construction

		/// <summary>
		/// Empty constructor needed for serialization.
		/// </summary>
		public ActionDefinitions() { }

		/// <summary>
		/// Instantiates a new actions definitions collection.
		/// </summary>
		public ActionDefinitions(Guid projectId)
		{
			m_ProjectId = projectId;
			// Starts with an empty list. The two-argument constructor instead keeps the caller's
			// list, so later changes by the caller show up here.
			m_Actions = new List<ActionDefinitionItem>();
		}

		/// <summary>
		/// Instantiates a new actions definitions collection.
		/// </summary>
		public ActionDefinitions(Guid projectId, List<ActionDefinitionItem> actions)
		{
			m_ProjectId = projectId;
			m_Actions = actions;
		}

		#endregion // Constructors

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "actionDefinitions"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			m_ProjectId = reader.ReadValueAsAttribute<Guid>(ActionDefinitionsXmlNamespace, "projId", Guid.Empty);
			// A fresh list is built from the reader's result, so the collection always owns its
			// list after a read.
			m_Actions = new List<ActionDefinitionItem>(reader.ReadListOfObjects<ActionDefinitionItem>(ActionDefinitionsXmlNamespace, "actions"));
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>(ActionDefinitionsXmlNamespace, "projId", m_ProjectId);
			writer.WriteListOfObjects(ActionDefinitionsXmlNamespace, "actions", m_Actions);
		}

		#endregion // IRalrovoSerializable Members
	}
}
