/*
 * Declares the contract of the stateless domain service and the data it exchanges: authentication
 * by name and password, by token or by chip number, token registration and lookup, password
 * change, user and group queries, and a per-user key/value store. SessionMode.NotAllowed means no
 * call can rely on an earlier one, so most operations take a name and password, or
 * ServerCredentials, as arguments. Result structs bundle several values into one data contract,
 * while AuthenticateUser and GetUserFromPartialInformation return groups and revision hash through
 * out parameters instead. TokenMetadataItem can be serialized both through its data contract and
 * through the IRalrovoSerializable reader and writer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Remote;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

using System.ServiceModel;
using System.Threading.Tasks;
using System.Linq;

namespace RALROVO.JalmeDor.Domain.Shared
{
    /// <summary>
    /// Result of GetTokenInfo: the Login and UserName values reported for the queried token id.
    /// </summary>
    [DataContract]
    public struct GetTokenInfoResult
    {
        [DataMember]            
        public string Login;

        [DataMember]            
        public string UserName;
    }

    /// <summary>
    /// Result of AuthenticateToken; carries in one struct what AuthenticateUser returns through its
    /// return value and out parameters, plus the token's metadata items.
    /// </summary>
    [DataContract]
    public struct AuthenticateTokenResult
    {
        [DataMember]
        public UserInfo User;

        [DataMember]
        public List<GroupInfo> Groups;

        /// <summary>
        /// Same value that AuthenticateUser and GetUserFromPartialInformation hand back through
        /// their revisionHash out parameter.
        /// </summary>
        [DataMember]
        public Guid RevisionHash;

        [DataMember]
        public List<TokenMetadataItem> TokenMetadata;
    }

    [DataContract]
    public struct ChangePasswordResult
    {
        [DataMember]            
        public bool Ok;
    }

    [DataContract]
    public struct GetUserStoreDataResult
    {
        [DataMember]
        public IEnumerable<SimpleKeyValuePair> Data;
    }

    [ServiceContract(Namespace = "http://services.example/domain-service", SessionMode = SessionMode.NotAllowed)]
    public interface IDomain
    {
        [OperationContract]
        UserInfo AuthenticateUser(string name, string password, bool fillGroups, out List<GroupInfo> groups, out Guid revisionHash);

        /// <summary>
        /// tokenMetadataApps goes with the request; the matching metadata comes back as
        /// TokenMetadataItem entries, each tagged with its application.
        /// </summary>
        [OperationContract]
        AuthenticateTokenResult AuthenticateToken(string tokenId, bool fillGroups, string[] tokenMetadataApps);

        [OperationContract]
        ManageTokenResult ManageToken(string name, string password, ManageTokenOperation operation, TokenInfo tokenInfo);

        [OperationContract]
        GetTokenInfoResult GetTokenInfo(string name, string password, string tokenId);

        [OperationContract]
        ChangePasswordResult ChangePassword(string name, string password, string newPassword);

        [OperationContract]
        UserInfo GetUserFromPartialInformation(string name, string password, UserInfo partialInformation, bool fillGroups, out List<GroupInfo> groups, out Guid revisionHash);
        
        [OperationContract]
        UserInfo GetUserById(string name, string password, Guid userId);
        
        [OperationContract]
        IList<UserInfo> GetAllUsers(string name, string password);
        
        [OperationContract]
        IList<GroupInfo> GetAllGroups(string name, string password, bool includeMembers);

        /// <summary>
        /// Declared as Task-returning, so the contract treats it as an asynchronous operation; the
        /// credentials travel in ServerCredentials rather than as a name and password pair.
        /// </summary>
        [OperationContract]
        Task<GetUserStoreDataResult> GetUserStoreData(ServerCredentials credentials, string[] keys, string[] values);

        [OperationContract]
        Task<SetUserStoreDataResult> SetUserStoreData(ServerCredentials credentials, SimpleKeyValuePair[] data);

        [OperationContract]
        RegisterTokenForRfidAuthenticationResult RegisterTokenForRfidAuthentication(string chipNumber);
    }
}

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
    /// <summary>
    /// Bit flags, so values combine: Persistent | Dynamic is 3, and zero means neither.
    /// </summary>
    [Flags]
    public enum TokenFlags
    {
        /// <summary>
        /// Declares the token metadata as persistent. Persistent metadata will be kept when
        /// the token is dissasociated from its user (i.e. when the user changes the RFID card).
        /// </summary>
        Persistent = 1 << 0,

        /// <summary>
        /// The information of a dynamic token can be changed wihout removing and re-adding the token itself,
        /// i.e. the token description and/or expiration time can be changed while the token's value
        /// (the RFID card number not the SGUID) is preserved.
        /// </summary>
        Dynamic = 1 << 1
    }

    /// <summary>
    /// Token description passed to ManageToken; Id identifies the token and Flags holds any
    /// combination of TokenFlags bits.
    /// </summary>
    [DataContract]
    public struct TokenInfo
    {
        [DataMember]
        public string Id;

        [DataMember]
        public TokenFlags Flags;

        [DataMember]
        public DateTime Expiration; // IsDateTimeSet is not needed because when Ticks == 0 => 0x0001/1/1 00:00:00.000
        
        [DataMember]
        public TimeSpan RenewOnTokenAuth;
    }

    /// <summary>
    /// Short contract names (tmi, app, id, v) keep serialized metadata compact; ReadFrom and
    /// WriteTo use the same names, and TypeId reports the SerializationGuid declared here.
    /// </summary>
    [DataContract(Name = "tmi")]
    [SerializationGuid("CA067541-05CC-4F3C-A2D5-8CEE8E32AAAE")]
    public struct TokenMetadataItem : IRalrovoSerializable
    {
        [DataMember(Name = "app")]
        public string Application;

        [DataMember(Name = "id")]
        public string Id;

        [DataMember(Name = "v")]
        public string Value;
        
        #region IRalrovoSerializable Members

        /// <summary>
        /// Same namespace string as AuthenticationEntityInfo.AuthenticationInfoFileXmlNamespace.
        /// </summary>
        const string XML_NAMESPACE = "http://dev.example/authentication";
        
        [IgnoreDataMember]
        public string DefaultName { get { return "tmi"; } }

        [IgnoreDataMember]
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        /// <summary>
        /// Mirrors WriteTo: Application and Id come from attributes and Value from a child element;
        /// any of them that is absent becomes an empty string.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Application = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, "app", string.Empty);
            Id = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, "id", string.Empty);
            Value = reader.ReadValueAsElement<string>(XML_NAMESPACE, "v", string.Empty);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, "app", Application);
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, "id", Id);
            writer.WriteValueAsElement<string>(XML_NAMESPACE, "v", Value);
        }

        #endregion

        /// <summary>
        /// Prints the values of this metadata instance in a human-readable form.
        /// </summary>
        /// <returns>A user friendly string containing the application name, tag name and tag value of this metadata item.</returns>
        public override string ToString()
        {
            // Null fields print as empty text, since string.Format writes nothing for a null
            // argument.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "app:{0}, id:{1}, value:{2}", Application, Id, Value);
        }
    }
}

namespace RALROVO.JalmeDor.Domain.Shared
{
    /// <summary>
    /// Explicit values start at 1, so a default (zero) ManageTokenOperation matches neither
    /// Register nor Unregister.
    /// </summary>
    public enum ManageTokenOperation
    {
        Register = 1,
        Unregister = 2,
    }

    [DataContract]
    public struct ManageTokenResult
    {
        [DataMember]
        public bool Ok;
    }
    
    /// <summary>
    /// Result of RegisterTokenForRfidAuthentication: the token id and login returned for the given
    /// chip number.
    /// </summary>
    [DataContract]
    public struct RegisterTokenForRfidAuthenticationResult
    {
        [DataMember]
        public string TokenId;

        [DataMember]
        public string Login;
    }
}
