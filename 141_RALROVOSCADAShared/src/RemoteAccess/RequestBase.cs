/*
 * Abstract root of request contracts, serializable both through DataContract attributes and
 * through IReader/IWriter. It holds credentials and culture, written in the auth namespace rather
 * than the request namespace; overriding members call these first and then handle their own
 * fields. SimpleValidate does nothing here, so derived types add their checks on top.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "requestBase")]
	public abstract class RequestBase : IRalrovoSerializable, ISimpleValidatable
	{
		public const string RequestXmlNamespace = "http://dev.jalmedor.eu/scada/request";

		private const string AuthXmlNamespace = "http://dev.jalmedor.eu/auth";

		[DataMember(Name = "cred")]
		public ServerCredentials Credentials;

		[DataMember(Name = "culture")]
		public string Culture;

		public virtual string DefaultName
		{
			get
			{
				return "reqBase";
			}
		}

		public virtual void SimpleValidate(string path, SimpleValidator validator)
		{
		}

		public virtual Guid TypeId
		{
			get
			{
				// GetType() gives the runtime type, so each derived request reports the guid of
				// its own SerializationGuid attribute.
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public virtual void ReadFrom(IReader reader)
		{
			Credentials = reader.ReadObject<ServerCredentials>(AuthXmlNamespace, "cred", new object[0]);
			Culture = reader.ReadValueAsAttribute(AuthXmlNamespace, "culture", (string)null);
		}

		public virtual void WriteTo(IWriter writer)
		{
			writer.WriteObject(AuthXmlNamespace, "cred", Credentials);
			writer.WriteValueAsAttribute(AuthXmlNamespace, "culture", Culture, (string)null);
		}
	}
}
