/*
 * Groups action items under a project id. It serializes them as a projId attribute plus an
 * "actions" list of ActionDefinitionItem children, and ExecuteActionsRequest reuses the same
 * namespace constant for its nested definitions.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("85CD1FBD-C816-4759-BCB7-C7ADDF2EA99D")]
	public class ActionDefinitions : IRalrovoSerializable
	{
		/// <summary>
		/// ActionDefinitionItem writes the same namespace as a literal string, so the two values
		/// must stay equal.
		/// </summary>
		public const string ActionDefinitionsXmlNamespace = "http://dev.jalmedor.eu/scada/action-defs";

		private Guid m_ProjectId;
		private List<ActionDefinitionItem> m_Actions;

		public List<ActionDefinitionItem> Actions { get { return m_Actions; } }
		public Guid ProjectId { get { return m_ProjectId; } }

		/// <summary>
		/// Leaves Actions null until ReadFrom runs, unlike the project-id constructor, which starts
		/// with an empty list.
		/// </summary>
		public ActionDefinitions()
		{
		}

		public ActionDefinitions(Guid projectId)
		{
			m_ProjectId = projectId;
			m_Actions = new List<ActionDefinitionItem>();
		}

		public ActionDefinitions(Guid projectId, List<ActionDefinitionItem> actions)
		{
			m_ProjectId = projectId;
			// Keeps the caller's list itself, so later changes through either reference are seen
			// by both.
			m_Actions = actions;
		}

        #region IRalrovoSerializable Members

		public string DefaultName { get { return "actionDefinitions"; } }

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

		public void ReadFrom(IReader reader)
		{
			m_ProjectId = reader.ReadValueAsAttribute(ActionDefinitionsXmlNamespace, "projId", Guid.Empty);
			// Copies the reader's result into a new List, so Actions is always a List instance
			// after reading.
			m_Actions = new List<ActionDefinitionItem>(reader.ReadListOfObjects<ActionDefinitionItem>(ActionDefinitionsXmlNamespace, "actions"));
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(ActionDefinitionsXmlNamespace, "projId", m_ProjectId);
			writer.WriteListOfObjects<ActionDefinitionItem>(ActionDefinitionsXmlNamespace, "actions", m_Actions);
		}
	#endregion
	}
}
