/*
 * Bundles server credentials with a set of action definitions as one serializable request value,
 * written as two nested objects in separate namespaces.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Db.Serialization;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("74BE263A-2D38-4C64-8942-8D24F129A6B7")]
	public struct ExecuteActionsRequest : IRalrovoSerializable
	{
		public ServerCredentials Credentials;
		public ActionDefinitions ActionDefinitions;

		/// <summary>
		/// Chaining to this() initializes every struct field before the assignments below.
		/// </summary>
		public ExecuteActionsRequest(ServerCredentials credentials, ActionDefinitions actions)
		 : this()
		{
			Credentials = credentials;
			this.ActionDefinitions = actions;
		}

		public string DefaultName
		{
			get
			{
				return "executeActionsRequest";
			}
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
			this.Credentials = reader.ReadObject<ServerCredentials>("http://dev.vendor.example/auth", "cred");
			// Passes null as the fallback for the action definitions.
			this.ActionDefinitions = reader.ReadObject<ActionDefinitions>("http://dev.vendor.example/scada/action-defs", "actionDefs", null);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteObject("http://dev.vendor.example/auth", "cred", this.Credentials);
			writer.WriteObject("http://dev.vendor.example/scada/action-defs", "actionDefs", this.ActionDefinitions);
		}

	}
}
