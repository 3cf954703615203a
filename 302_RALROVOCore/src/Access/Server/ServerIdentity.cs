/*
 * Identifies a server by its address, user name and password entry, compares identities by all
 * three, and reads and writes them as elements under the server description namespace. Reading
 * takes the address from either a uri or an address element and never leaves it null. Writing
 * omits any field that is null.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.Core.Access.Server
{
	[SerializationGuidAttribute("B23DC5C9-B1A5-4bfd-B874-E66604351CDF")]
	public struct ServerIdentity
		: IRalrovoSerializable
	{
		#region Fields
		public string Uri, Name;
		public PasswordEntry Password;

		public const string ServerDescriptionFileXmlNamespace = "http://dev.vendor.example/server/description";
		#endregion

		#region Ctors
		public ServerIdentity(string uri, string name, PasswordEntry password)
		{
			this.Uri = uri;
			this.Name = name;
			this.Password = password;
		}
		#endregion

		#region Operators
		public static bool operator ==(ServerIdentity x, ServerIdentity y)
		{
			return x.Uri == y.Uri && x.Name == y.Name && x.Password == y.Password;
		}
		public static bool operator !=(ServerIdentity x, ServerIdentity y)
		{
			return !(x == y);
		}
		#endregion

		#region Overrides
		public override int GetHashCode()
		{
			// Equal identities have equal Uri, Name and password text, so this hash agrees with ==
			// even though it leaves out the password encoding.
			return (this.Uri + this.Name + this.Password.Text).GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ServerIdentity))
				return false;
			return this == (ServerIdentity)obj;
		}
		#endregion

		#region IRalrovoSerializable implementation
		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

		public string DefaultName => "serverIdentity";

		public void ReadFrom(IReader reader)
		{
			reader.ReadValueAsElement<string>(ServerIdentity.ServerDescriptionFileXmlNamespace, "bindingType", "NetTcpBinding");

			this.Uri = reader.ReadValueAsElement<string>(ServerDescriptionFileXmlNamespace, "uri", string.Empty);
			// An empty or missing uri falls back to the address element, and a null result is then
			// turned into an empty string.
			if (string.IsNullOrEmpty(this.Uri))
				this.Uri = reader.ReadValueAsElement<string>(ServerDescriptionFileXmlNamespace, "address", string.Empty);
			if (this.Uri == null)
				this.Uri = string.Empty;
			this.Name = reader.ReadValueAsElement<string>(ServerDescriptionFileXmlNamespace, "user", string.Empty);
			this.Password = reader.ReadObject<PasswordEntry>(ServerDescriptionFileXmlNamespace, "password");
		}

		public void WriteTo(IWriter writer)
		{
			if (this.Uri != null)
				writer.WriteValueAsElement<string>(ServerDescriptionFileXmlNamespace, "uri", this.Uri.ToString());
			if (this.Name != null)
				writer.WriteValueAsElement<string>(ServerDescriptionFileXmlNamespace, "user", this.Name);
			// The password is written only when its text is non-null, so an entry with null text
			// is left out of the output.
			if (this.Password.Text != null)
				writer.WriteObject(ServerDescriptionFileXmlNamespace, "password", this.Password);
		}
		#endregion
	}
}
