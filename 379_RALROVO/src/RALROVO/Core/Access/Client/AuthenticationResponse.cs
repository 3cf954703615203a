/*
 * Carries a login and a token. It is serializable both as a data contract with one-letter member
 * names and through IRalrovoSerializable attributes in the authentication namespace that
 * ServerCredentials defines. Empty has both fields null.
 */
using System;

using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.Core.Access.Client
{
  [SerializationGuid("7E79CDD1-5739-49B0-825D-A9DA5D9F91CF")]
  [DataContract(Name = "authResp")]
  public struct AuthenticationResponse : IRalrovoSerializable
  {
    public static readonly AuthenticationResponse Empty = new AuthenticationResponse(null, null);

    [DataMember(Name = "l")]
    public String Login;

    [DataMember(Name="t")]
    public String Token;

    /// <summary>
    /// Stores both values as given; null is allowed for either and means that the field is absent.
    /// </summary>
    public AuthenticationResponse(String login, String token)
    {
      Login = login;
      Token = token;
    }

        public override string ToString()
        {
            return string.Format("Token: {0} Login: {1}", Token, Login);
        }

    #region IRalrovoSerializable Members

    public string DefaultName { get { return "authResp"; } }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

    /// <summary>
    /// Null fields are skipped here, and ReadFrom maps absent attributes back to null, so null
    /// survives a round trip.
    /// </summary>
    public void WriteTo(IWriter writer)
    {
      if (Login != null)
        writer.WriteValueAsAttribute<String>(ServerCredentials.AuthenticationXmlNamespace, "l", Login);
      if (Token != null)
        writer.WriteValueAsAttribute<String>(ServerCredentials.AuthenticationXmlNamespace, "t", Token);
    }

    public void ReadFrom(IReader reader)
    {
      this.Login = reader.ReadValueAsAttribute<String>(ServerCredentials.AuthenticationXmlNamespace, "l", null);
      this.Token = reader.ReadValueAsAttribute<String>(ServerCredentials.AuthenticationXmlNamespace, "t", null);
    }

    #endregion
  }
}
