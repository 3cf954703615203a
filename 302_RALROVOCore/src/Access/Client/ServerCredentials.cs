/*
 * Carries the login data a client sends to the server: a name and password with its encoding, or
 * one of several tokens, plus domain and impersonation data. It serializes in two ways.
 * DataContract attributes give each member a short name, and the IRalrovoSerializable
 * WriteTo/ReadFrom pair writes each field as an attribute in AuthenticationXmlNamespace under the
 * same short names. Each constructor and factory fills one login form and sets every other string
 * field to null.
 */
using System.Security.Authentication;
using System.Runtime.Serialization;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Serialization;
using System;
using RALROVO.Core.Extensibility;

namespace RALROVO.Core.Access.Client
{
	/// <summary>
	/// Objekt prenasi bud jmeno a heslo nebo token.
	/// Je pouzit jednak ke komunikaci s eEvolutionem jednak ke komunikaci uzivatelu s eEvolutionWebem. 
	/// V druhem pripade si token predava formou cookie.
	/// </summary>
	[SerializationGuid("19FE1F38-11B7-40B1-9462-762CE6AA9F42")]
	[DataContract(Name = "sc")]
	public struct ServerCredentials : IRalrovoSerializable
	{
		/// <summary>
		/// A default struct: every string null and PasswordEncoding at its zero value.
		/// </summary>
		public static readonly ServerCredentials Empty = new ServerCredentials();

		// The namespace which distinguishes binary and XML representations
		public const string AuthenticationXmlNamespace = "http://schemas.example/auth";

		[DataMember(Name = "n", EmitDefaultValue = false)]
		public string Name;
		[DataMember(Name = "p", EmitDefaultValue = false)]
		public string Password;
		/// <summary>
		/// pe lacks EmitDefaultValue = false, so the data contract always writes it; i is written
		/// too, even when it is null.
		/// </summary>
		[DataMember(Name = "pe")]
		public PasswordEncoding PasswordEncoding;
		[DataMember(Name = "t", EmitDefaultValue = false)]
		public string Token;

		/// <summary>
		/// Token pro login web aplikaci
		/// </summary>
		[DataMember(Name = "at", EmitDefaultValue = false)]
		public string ApplicationToken;

		/// <summary>
		/// Token pro login mobilni aplikace
		/// </summary>
		[DataMember(Name = "mt", EmitDefaultValue = false)]
		public string MobileLoginToken;

		[DataMember(Name = "d", EmitDefaultValue = false)]
		public string Domain;

		[DataMember(Name = "i")]
		public string ImpersonationData;

		public ServerCredentials(string name, PasswordEntry password)
		{
			this.Name = name;
			this.Password = password.Text;
			this.PasswordEncoding = password.Encoding;
			this.Token = null;
			this.ApplicationToken = null;
			this.MobileLoginToken = null;
			this.ImpersonationData = null;
			this.Domain = null;
		}

		public ServerCredentials(string name, PasswordEntry password, string domain)
		{
			this.Name = name;
			this.Password = password.Text;
			this.PasswordEncoding = password.Encoding;
			this.Token = null;
			this.ApplicationToken = null;
			this.MobileLoginToken = null;
			this.ImpersonationData = null;
			this.Domain = domain;
		}

		public ServerCredentials(string token)
		{
			this.Name = null;
			this.Password = null;
			// Token mode still sets ClearText as the encoding, with no password.
			this.PasswordEncoding = PasswordEncoding.ClearText;
			this.Token = token;
			this.ApplicationToken = null;
			this.MobileLoginToken = null;
			this.ImpersonationData = null;
			this.Domain = null;
		}

		public static ServerCredentials CreateFrom(string user, string pswd, string token)
		{
			// A non-empty token wins, and user and password are dropped; an empty or null token
			// gives the password form with ClearText encoding.
			if (string.IsNullOrEmpty(token))
			{
				return new ServerCredentials(user, new PasswordEntry(PasswordEncoding.ClearText, pswd));
			}
			else
			{
				return new ServerCredentials(token);
			}
		}

		public static ServerCredentials CreateFromApplicationToken(string applicationToken)
		{
			// Starts from the all-null default, so only ApplicationToken is set.
			ServerCredentials ret = new ServerCredentials();
			ret.ApplicationToken = applicationToken;
			return ret;
		}

		public override string ToString()
		{
			return string.Format("Creds: {0}/{1}, Token:{2}", this.Name, (this.Password != null) ? "***" : null, (this.Token != null) ? "***" : null);
		}

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "sc"; }
		}

		[Obsolete("AB: zbytecna funkce, pozdeji zrusim.")]
		public void CheckIfRedundant()
		{
			if (!string.IsNullOrEmpty(Name) &&
					!string.IsNullOrEmpty(Password) &&
					!string.IsNullOrEmpty(Token))
			{
				new InvalidCredentialException("Server credentials are redundant.");
			}
		}
		#endregion IRalrovoSerializable Members

		#region IRalrovoSerializable Members

		public Guid TypeId
		{
			// Read from the SerializationGuid attribute on the runtime type.
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// Each string is written only when it is non-null, under the same short names as the data
		/// contract; pe is always written as its integer value.
		/// </summary>
		public void WriteTo(IWriter writer)
		{
			if (this.Name != null)
				writer.WriteValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "n", this.Name);

			if (this.Password != null)
				writer.WriteValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "p", this.Password);

			writer.WriteValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "pe", (int)this.PasswordEncoding);

			if (this.Token != null)
				writer.WriteValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "t", this.Token);

			if (this.ApplicationToken != null)
				writer.WriteValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "at", this.ApplicationToken);

			if (this.MobileLoginToken != null)
				writer.WriteValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "mt", this.MobileLoginToken);

			if (this.ImpersonationData != null)
				writer.WriteValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "i", this.ImpersonationData);

			if (this.Domain != null)
				writer.WriteValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "d", this.Domain);
		}

		public void ReadFrom(IReader reader)
		{
			// Every field is overwritten, with null for a missing string attribute and 0 for a
			// missing pe, so nothing from a previous state survives.
			this.Name = reader.ReadValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "n", (string)null);
			this.Password = reader.ReadValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "p", (string)null);
			// Any integer read is cast straight to PasswordEncoding.
			this.PasswordEncoding = (PasswordEncoding)reader.ReadValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "pe", 0);
			this.Token = reader.ReadValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "t", (string)null);
			this.ApplicationToken = reader.ReadValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "at", (string)null);
			this.MobileLoginToken = reader.ReadValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "mt", (string)null);
			this.ImpersonationData = reader.ReadValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "i", (string)null);
			this.Domain = reader.ReadValueAsAttribute(ServerCredentials.AuthenticationXmlNamespace, "d", (string)null);
		}

		#endregion
	}
}
