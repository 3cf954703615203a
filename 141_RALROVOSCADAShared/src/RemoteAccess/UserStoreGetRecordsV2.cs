/*
 * Request for user store records by keys and values, written through the serialization writer;
 * reading it throws NotSupportedException.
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
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public override void ReadFrom(IReader reader)
		{
			throw new NotSupportedException();
		}

		public override void WriteTo(IWriter writer)
		{
			// Each list is written only when its array is non-null and non-empty, so a null array
			// and an empty array give the same output. Keys are written before values.
			if (this.Keys?.Length > 0)
				writer.WriteListOfValues(
					RequestXmlNamespace, "userStoreKeys", "usKey", this.Keys);

			if (this.Values?.Length > 0)
				writer.WriteListOfValues(
					RequestXmlNamespace, "userStoreValues", "usValue", this.Values);
		}
	}
}
