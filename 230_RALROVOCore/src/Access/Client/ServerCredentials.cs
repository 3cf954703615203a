using System;
using System.Security.Authentication;

using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Serialization;
using System.Runtime.Serialization;

namespace RALROVO.Core.Access.Client
{
    /// <summary>
    /// Credentials, needed for login on Server.<br />
    /// Credentials may be:<br />
    /// -username and password<br />
    /// -or token<br />
    /// Depend on context, username and/or password may be clear text or MD5.
    /// </summary>
    [SerializationGuid("19FE1F38-11B7-40B1-9462-762CE6AA9F42")]
    [DataContract(Name = "sc")]
    public struct ServerCredentials:IRalrovoSerializable
    {
        /// <summary>
        /// default struct: all strings null and PasswordEncoding is its zero value.
        /// </summary>
        public static readonly ServerCredentials Empty = new ServerCredentials();
        public const string AuthenticationXmlNamespace = "http://dev.vendor.example/auth";

        /// <summary>
        /// Username.
        /// </summary>
        [DataMember(Name="n", EmitDefaultValue=false)]
        public string Name;
        /// <summary>
        /// Password - encoded connected with PasswordEncoding value.
        /// </summary>
        [DataMember(Name = "p", EmitDefaultValue = false)]
        public string Password;
        /// <summary>
        /// PasswordEncoding.
        /// </summary>
        [DataMember(Name = "pe")]
        public PasswordEncoding PasswordEncoding;
        /// <summary>
        /// Security token.
        /// </summary>
        [DataMember(Name = "t", EmitDefaultValue = false)]
        public string Token;
        /// <summary>
        /// Application token. Used by other applications to login to server.
        /// </summary>
        [DataMember(Name = "at", EmitDefaultValue = false)]
        public string ApplicationToken;
        /// <summary>
        /// Mobile login token; WriteTo and ReadFrom carry it as "mt", like the data contract.
        /// </summary>
        [DataMember(Name = "mt", EmitDefaultValue = false)]
        public string MobileLoginToken;
        /// <summary>
        /// Domain.
        /// </summary>
        [DataMember(Name = "d", EmitDefaultValue = false)]
        public string Domain;

        /// <summary>
        /// Without EmitDefaultValue=false a null value is still written as "i", unlike the other
        /// optional strings.
        /// </summary>
        [DataMember(Name = "i")]
        /// <summary>
        /// Impersonate to.
        /// </summary>
        public string ImpersonationData;

        /// <summary>
        /// To initialize values/property for authentication (ctor).
        /// </summary>
        /// <param name="name"></param>
        /// <param name="password"></param>
        public ServerCredentials(string name, PasswordEntry password)
        {
            Name = name;
            Password = password.Text;
            PasswordEncoding = password.Encoding;
            Token = null;
            ApplicationToken = null;
            MobileLoginToken = null;
            ImpersonationData = null;
            Domain = null;
        }

        public ServerCredentials(string name, PasswordEntry password,string domain)
        {
            Name = name;
            Password = password.Text;
            PasswordEncoding = password.Encoding;
            Token = null;
            ApplicationToken = null;
            MobileLoginToken = null;
            ImpersonationData = null;
            Domain = domain;
        }

        /// <summary>
        /// To initialize values/property for validation token (ctor).
        /// </summary>
        /// <param name="token"></param>
        public ServerCredentials(string token)
        {
            Name = null;
            Password = null;
            PasswordEncoding = PasswordEncoding.ClearText;
            Token = token;
            ApplicationToken = null;
            MobileLoginToken = null;
            ImpersonationData = null;
            Domain = null;
        }

        /// <summary>
        /// Create ServerCredetnisl from properties user, passord and token. If token has not value, then creeate new ServerCredinals with user and password.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pswd"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static ServerCredentials CreateFrom(string user, string pswd, string token)
        {
            // A non-empty token takes precedence, and user and password are then discarded.
            if (string.IsNullOrEmpty(token))
                return new ServerCredentials(user, new PasswordEntry(PasswordEncoding.ClearText, pswd));
            else
                return new ServerCredentials(token);
        }

        /// <summary>
        /// Creates credentials from application token.
        /// </summary>
        /// <param name="applicationToken"></param>
        /// <returns></returns>
        public static ServerCredentials CreateFromApplicationToken(string applicationToken)
        {
            // Only ApplicationToken is set; every other field keeps its default value.
            var sc = new ServerCredentials();
            sc.ApplicationToken = applicationToken;
            return sc;

        }
        public override string ToString()
        {
            // The output masks the password and token values.
            return string.Format("Creds: {0}/{1}, Token:{2}", Name, Password == null ? null : "***", Token == null ? null : "***");
        }

        public string DefaultName
        {
            get { return "sc"; }
        }

        /// <summary>
        /// Checks whether name, password and token are all set.
        /// </summary>
        [System.Obsolete("Dev: zbytecna funkce, pozdeji zrusim.")]
        public void CheckIfRedundant()
        {
            if (
                !String.IsNullOrEmpty(Name) &&
                !String.IsNullOrEmpty(Password) &&
                !String.IsNullOrEmpty(Token))
            {
                new InvalidCredentialException("Server credentials are redundant.");
            }
        }

        #region IRalrovoSerializable Members

        public System.Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType());  }
        }

        public void WriteTo(IWriter writer)
        {
            if (Name != null)
            {
                writer.WriteValueAsAttribute(AuthenticationXmlNamespace, "n", Name);
            }
            if (Password != null)
            {
                writer.WriteValueAsAttribute(AuthenticationXmlNamespace, "p", Password);
            }
            // Encoding is always written as an int so the matching read can cast it back even when
            // no password is present.
            writer.WriteValueAsAttribute(AuthenticationXmlNamespace, "pe", (int)PasswordEncoding);

            if (Token != null)
            {
                writer.WriteValueAsAttribute(AuthenticationXmlNamespace, "t", Token);
            }
            if (ApplicationToken != null)
            {
                writer.WriteValueAsAttribute(AuthenticationXmlNamespace, "at", ApplicationToken);
            }
            if (MobileLoginToken != null)
            {
                writer.WriteValueAsAttribute(AuthenticationXmlNamespace, "mt", MobileLoginToken);
            }
            
            if (ImpersonationData != null)
            {
                writer.WriteValueAsAttribute(AuthenticationXmlNamespace, "i", ImpersonationData);
            }

            if (Domain != null)
            {
                writer.WriteValueAsAttribute(AuthenticationXmlNamespace, "d", Domain);
            }
        }

        public void ReadFrom(IReader reader)
        {
            Name = reader.ReadValueAsAttribute<string>(AuthenticationXmlNamespace, "n", null);
            Password = reader.ReadValueAsAttribute<string>(AuthenticationXmlNamespace, "p", null);
            // A missing "pe" reads as 0 and is cast to PasswordEncoding.
            PasswordEncoding = (PasswordEncoding)reader.ReadValueAsAttribute<int>(AuthenticationXmlNamespace,"pe",0);
            Token = reader.ReadValueAsAttribute<string>(AuthenticationXmlNamespace, "t", null);
            ApplicationToken = reader.ReadValueAsAttribute<string>(AuthenticationXmlNamespace, "at", null);
            MobileLoginToken = reader.ReadValueAsAttribute<string>(AuthenticationXmlNamespace, "mt", null);
            
            ImpersonationData = reader.ReadValueAsAttribute<string>(AuthenticationXmlNamespace, "i", null);

            Domain = reader.ReadValueAsAttribute<string>(AuthenticationXmlNamespace, "d", null);
        }

        #endregion


    }
}
