/*
 * Request payload bundling server credentials with a set of action definitions. It is serialized
 * as a "cred" child in the auth namespace and an "actionDefs" child in the action definitions
 * namespace.
 */
using System;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("74BE263A-2D38-4C64-8942-8D24F129A6B7")]
	public struct ExecuteActionsRequest : IRalrovoSerializable
    {
		public ServerCredentials Credentials;
		public ActionDefinitions ActionDefinitions; 

		/// <summary>
		/// Stores the ActionDefinitions reference as given, so the caller and the request share the
		/// same object and its Actions list.
		/// </summary>
		public ExecuteActionsRequest(ServerCredentials credentials, ActionDefinitions actions)
		{
			this.Credentials = credentials;
			this.ActionDefinitions = actions;
		}

        #region IRalrovoSerializable Members
        public string DefaultName { get { return "executeActionsRequest"; } }

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

		public void ReadFrom(IReader reader)
		{
			// Replaces both fields with freshly read objects, regardless of what the struct held
			// before.
			this.Credentials = reader.ReadObject<ServerCredentials>("http://dev.jalmedor.eu/auth", "cred");
			this.ActionDefinitions = reader.ReadObject<ActionDefinitions>(ActionDefinitions.ActionDefinitionsXmlNamespace, "actionDefs");
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteObject("http://dev.jalmedor.eu/auth", "cred", this.Credentials);
			writer.WriteObject(ActionDefinitions.ActionDefinitionsXmlNamespace, "actionDefs", this.ActionDefinitions);
		}

        #endregion
	}
}
