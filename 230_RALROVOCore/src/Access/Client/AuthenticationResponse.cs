/*
 * Describes the answer returned to a client after authentication: the domain, login and token. It
 * can be turned to and from text in two ways, through DataContract member names or through the
 * WriteTo/ReadFrom pair. Both use the attribute names "d", "l" and "t" in the namespace defined on
 * ServerCredentials.
 */
using System;
using System.Runtime.Serialization;

using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Client
{
    [SerializationGuid("7E79CDD1-5739-49B0-825D-A9DA5D9F91CF")]
    [DataContract(Name = "authResp")]
    public struct AuthenticationResponse : IRalrovoSerializable
    {
        /// <summary>
        /// Default struct value with all three fields null, so WriteTo emits no attributes for it.
        /// </summary>
        public static readonly AuthenticationResponse Empty = new AuthenticationResponse();

        /// <summary>
        /// Domain
        /// </summary>
        [DataMember(Name = "d")]
        public string Domain;

        /// <summary>
        /// Login.
        /// </summary>
        [DataMember(Name = "l")]
        public string Login;
        [DataMember(Name = "t")]
        public string Token;

        [Obsolete("Use constructor with domain")]
        public AuthenticationResponse(string login, string token) : this (null, login, token)
        {
        }

        /// <summary>
        /// The obsolete two-argument constructor chains here with a null domain.
        /// </summary>
        public AuthenticationResponse(string domain, string login, string token) 
        {
            Domain = domain;
            Login = login;
            Token = token;
        }
        public override string ToString()
        {
            return $"Domain: {Domain}, Login: {Login}, Token: {Token}";
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "authResp"; }
        }

        public System.Guid TypeId
        {
            // Taken from the SerializationGuid attribute on this struct, so changing that GUID
            // changes the TypeId that readers see.
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        /// <summary>
        /// Null fields are skipped rather than written as empty. ReadFrom then defaults them back
        /// to null, so a round trip keeps null and empty strings distinct.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if (Domain != null)
            {
                writer.WriteValueAsAttribute(Client.ServerCredentials.AuthenticationXmlNamespace, "d", Domain);
            }

            if (Login != null)
            {
                writer.WriteValueAsAttribute(Client.ServerCredentials.AuthenticationXmlNamespace, "l", Login);
            }
            if (Token != null)
            {
                writer.WriteValueAsAttribute(Client.ServerCredentials.AuthenticationXmlNamespace, "t", Token);
            }
        }

        public void ReadFrom(IReader reader)
        {
            Domain = reader.ReadValueAsAttribute<string>(Client.ServerCredentials.AuthenticationXmlNamespace, "d", null);
            Login = reader.ReadValueAsAttribute<string>(Client.ServerCredentials.AuthenticationXmlNamespace, "l", null);
            Token = reader.ReadValueAsAttribute<string>(Client.ServerCredentials.AuthenticationXmlNamespace, "t", null);
        }

        #endregion
    }
}
