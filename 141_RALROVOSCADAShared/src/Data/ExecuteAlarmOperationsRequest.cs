/*
 * Bundles server credentials with a batch of alarm operations as one serializable request value,
 * written as two nested objects.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("3130B3B3-96DE-4186-A5C3-C4EBB94A08A9")]
	public struct ExecuteAlarmOperationsRequest : IRalrovoSerializable
	{
		public ServerCredentials Credentials;
		public AlarmOperations AlarmOperations;

		/// <summary>
		/// Chaining to this() initializes every struct field before the assignments below.
		/// </summary>
		public ExecuteAlarmOperationsRequest(ServerCredentials credentials, AlarmOperations alarmOperations)
		 : this()
		{
			this.Credentials = credentials;
			this.AlarmOperations = alarmOperations;
		}

		public string DefaultName
		{
			get
			{
				return "executeAlarmOpsRequest";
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
			// Passes null as the fallback for the batch, and uses the namespace constant that
			// AlarmOperations defines.
			this.AlarmOperations = reader.ReadObject<AlarmOperations>(AlarmOperations.AlarmOperationsXmlNamespace, "alarmOps", null);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteObject("http://dev.vendor.example/auth", "cred", this.Credentials);
			writer.WriteObject(AlarmOperations.AlarmOperationsXmlNamespace, "alarmOps", this.AlarmOperations);
		}

	}
}
