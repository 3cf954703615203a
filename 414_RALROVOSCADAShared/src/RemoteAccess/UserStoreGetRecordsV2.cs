/*
 * Write-only request that sends user store keys and values as two separate value lists: ReadFrom
 * throws, and WriteTo writes each array only when it has elements.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[SerializationGuid("6CC150AC-3653-45D3-8B3E-0099974CA9D9")]
	[DataContract(Name = "userStoreGetRecordsRequestV2")]
	public class UserStoreGetRecordsV2 : RequestBase
	{
		[DataMember(Name = "keys")]
		public string[] Keys;

		[DataMember(Name = "values")]
		public string[] Values;

		public override string DefaultName
		{
			get { return "userStoreGetRecordsV2"; }
		}

		public override Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public override void ReadFrom(IReader reader)
		{
			throw new NotSupportedException("Reading of this request is not supported.");
		}

		public override void WriteTo(IWriter writer)
		{
			// A null array and an empty one both omit the list, so they look the same. Keys and
			// Values are written independently, with no check that their lengths match.
			if (Keys?.Length > 0)
				writer.WriteListOfValues(RequestXmlNamespace, "userStoreKeys", "usKey", Keys);

			if (Values?.Length > 0)
				writer.WriteListOfValues(RequestXmlNamespace, "userStoreValues", "usValue", Values);
		}
	}
}
