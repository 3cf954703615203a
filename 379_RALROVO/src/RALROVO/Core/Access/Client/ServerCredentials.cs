/*
 * Holds one way to sign in to a server: a name with a password and its encoding, a session token,
 * an application token or a mobile login token, plus impersonation data. It serializes both as a
 * data contract with short member names and as IRalrovoSerializable attributes in
 * AuthenticationXmlNamespace. The factory methods fill only one sign-in form and leave the others
 * null.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Server;

using System.Security.Authentication;

namespace RALROVO.Core.Access.Client
{
  [SerializationGuid("19FE1F38-11B7-40B1-9462-762CE6AA9F42")]
  [DataContract(Name="sc")]
  public struct ServerCredentials : IRalrovoSerializable
  {    
    /// <summary>
    /// A default struct: all strings are null and the encoding holds the enum's zero value.
    /// </summary>
    public static readonly ServerCredentials Empty = new ServerCredentials();

    public const String AuthenticationXmlNamespace = "http://dev.jalmedor.example/auth";

    [DataMember(Name="n", EmitDefaultValue = false)]
    public String Name;

    [DataMember(Name="p", EmitDefaultValue = false)]
    public String Password;

    /// <summary>
    /// Unlike the string members, this has no EmitDefaultValue = false, so the encoding is always
    /// emitted.
    /// </summary>
    [DataMember(Name="pe")]
    public PasswordEncoding PasswordEncoding;

    [DataMember(Name="t", EmitDefaultValue = false)]
    public String Token;

    [DataMember(Name="at", EmitDefaultValue = false)]
    public String ApplicationToken;

    [DataMember(Name = "mt", EmitDefaultValue = false)]
    public String MobileLoginToken;

    [DataMember(Name = "i")]
    public String ImpersonationData;


    /// <summary>
    /// Copies the text and encoding out of the PasswordEntry; all token fields are null.
    /// </summary>
    public ServerCredentials(String name, PasswordEntry password)
    {
      Name = name;
      Password = password.Text;
      PasswordEncoding = password.Encoding;
      Token = null;
      ApplicationToken = null;
      MobileLoginToken = null;
      ImpersonationData = null;
    }

    /// <summary>
    /// Token-only credentials; the encoding is set to ClearText only so that the field has a
    /// defined value.
    /// </summary>
    public ServerCredentials(String token)
    {
      Name = null;
      Password = null;
      PasswordEncoding = PasswordEncoding.ClearText;
      Token = token;
      ApplicationToken = null;
      MobileLoginToken = null;
      ImpersonationData = null;
    }

    public static ServerCredentials CreateFrom(String user, String pswd, String token)
    {
      // Example: CreateFrom("u", "p", null) or CreateFrom("u", "p", "") gives name and clear-text
      // password; any non-empty token wins, and user and password are dropped.
      if (String.IsNullOrEmpty(token))
        return new ServerCredentials(user, new PasswordEntry(PasswordEncoding.ClearText, pswd));
      else
        return new ServerCredentials(token);

    }

    public static ServerCredentials CreateFromApplicationToken(String applicationToken)
    {
      // The object initializer starts from a default struct, so every other field stays null and
      // PasswordEncoding keeps its zero value.
      return new ServerCredentials() { ApplicationToken = applicationToken };
    }

    public override string ToString()
    {
      // Password and token appear only as "***" or empty, so the output never contains their
      // values.
      return String.Format("Creds: {0}/{1}, Token:{2}", Name, Password != null ? "***" : null, Token != null ? "***" : null);
    }

    #region IRalrovoSerializable Members

    public string DefaultName { get { return "sc"; } }

    [Obsolete("AB: zbytecna funkce, pozdeji zrusim.")]
    public void CheckIfRedundant()
    {
      if (!String.IsNullOrEmpty(Name) && !String.IsNullOrEmpty(Password) && !String.IsNullOrEmpty(Token))
        new InvalidCredentialException("Server credentials are redundant.");
    }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

    public void WriteTo(IWriter writer)
    {
      if (Name != null)
        writer.WriteValueAsAttribute<String>(AuthenticationXmlNamespace, "n", Name);
      if (Password != null)
        writer.WriteValueAsAttribute<String>(AuthenticationXmlNamespace, "p", Password);
      // The encoding is written as an int on every write; ReadFrom casts it back and uses
      // ClearText when the attribute is absent.
      writer.WriteValueAsAttribute<Int32>(AuthenticationXmlNamespace, "pe", (int)PasswordEncoding);
      if (Token != null)
        writer.WriteValueAsAttribute<String>(AuthenticationXmlNamespace, "t", Token);
      if (ApplicationToken != null)
        writer.WriteValueAsAttribute<String>(AuthenticationXmlNamespace, "at", ApplicationToken);
      if (MobileLoginToken != null)
        writer.WriteValueAsAttribute<String>(AuthenticationXmlNamespace, "mt", MobileLoginToken);
      
      if (ImpersonationData != null)
        writer.WriteValueAsAttribute<String>(AuthenticationXmlNamespace, "i", ImpersonationData);
    }

    /// <summary>
    /// Absent attributes read as null, which matches WriteTo skipping null fields.
    /// </summary>
    public void ReadFrom(IReader reader)
    {
      this.Name = reader.ReadValueAsAttribute<String>(AuthenticationXmlNamespace, "n", null);
      this.Password = reader.ReadValueAsAttribute<String>(AuthenticationXmlNamespace, "p", null);
      this.PasswordEncoding = (PasswordEncoding)reader.ReadValueAsAttribute<Int32>(AuthenticationXmlNamespace, "pe", (int)PasswordEncoding.ClearText);
      this.Token = reader.ReadValueAsAttribute<String>(AuthenticationXmlNamespace, "t", null);
      this.ApplicationToken = reader.ReadValueAsAttribute<String>(AuthenticationXmlNamespace, "at", null);
      this.MobileLoginToken = reader.ReadValueAsAttribute<String>(AuthenticationXmlNamespace, "mt", null);

      this.ImpersonationData = reader.ReadValueAsAttribute<String>(AuthenticationXmlNamespace, "i", null);
    }

    #endregion
  }
}
