/*
 * Declares the internal contract for a domain client, with three groups of calls side by side. The
 * first group returns bare values such as bool or TokenInfo. The second group wraps Ds2 results in
 * GlobalResponse, and both of these groups take Credentials. The last group takes
 * ServerCredentialsV3 plus a request object and returns ResponseV3 of a matching response type.
 * Apart from TryConvertPersistentTokenToPassword, GetCapabilities is the only synchronous member.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.DomainWrapper.Client.Clients.Capabilities;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DomainWrapper.Client.Clients
{
internal interface IDomainClient
{
  /// <summary>
  /// This follows the Try pattern: the bool reports whether the token could be turned into
  /// login-password credentials, and passwordCredentials is meaningful only when it is true.
  /// </summary>
  bool TryConvertPersistentTokenToPassword(DomainWrapperClient.CredentialsToken tokenCredentials, out DomainWrapperClient.CredentialsLoginPassword passwordCredentials);
  Task<DomainWrapperClient.TokenInfo> Login(DomainWrapperClient.Credentials credentials);
  /// <summary>
  /// Takes the same credentials as Login, plus userToImpersonate, and returns the same TokenInfo
  /// type.
  /// </summary>
  Task<DomainWrapperClient.TokenInfo> LoginImperson(DomainWrapperClient.Credentials credentials, string userToImpersonate);
  Task<bool> Logout(DomainWrapperClient.Credentials credentials, string token);
  Task<bool> ChangePassword(DomainWrapperClient.Credentials credentials, string oldPassword, string newPassword);
  Task<DomainWrapperClient.User> GetUserInfo(DomainWrapperClient.Credentials credentials, bool fillGroups, bool fillMetadata, bool fillExternalPermissions, string externalPermissionsAppName);
  Task<DomainWrapperClient.TokenInfo> GetTokenInfo(DomainWrapperClient.Credentials credentials, string token);
  /// <summary>
  /// Returns the same Metadata type that SetUserMetadata accepts, so results read here can be
  /// passed back to it.
  /// </summary>
  Task<IEnumerable<DomainWrapperClient.Metadata>> GetUserMetadata(DomainWrapperClient.Credentials credentials, string[] keys, string[] values);
  Task<bool> SetUserMetadata(DomainWrapperClient.Credentials credentials, IEnumerable<DomainWrapperClient.Metadata> metadata);
  Task<string> GetDefaultDomain(DomainWrapperClient.Credentials credentials);
  //-------V3--------
  Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>> Authenticate(DomainWrapperClient.Credentials credentials);
  
  /// <summary>
  /// This is the GlobalResponse-wrapped counterpart of LoginImperson: the result comes as a
  /// Ds2AuthenticateResult inside the envelope rather than as a bare TokenInfo.
  /// </summary>
  Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>> AuthenticateImperson(DomainWrapperClient.Credentials credentials, string userToImpersonate);
    
  /// <summary>
  /// authInfoType is nullable, so callers may pass null to leave it unspecified.
  /// GetDomainAuthPolicy takes the same optional type plus a domain name.
  /// </summary>
  Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2AuthInfoResult>> GetAuthInfo (DomainWrapperClient.Credentials credentials, DomainWrapperClient.AuthInfoType? authInfoType);
  
  /// <summary>
  /// Unlike ChangePassword, which yields a bool, this returns EmptyData, so the whole outcome is
  /// carried by the GlobalResponse envelope.
  /// </summary>
  Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<RALROVO.Core.Rest.RemoteData.EmptyData>> UpdatePassword (DomainWrapperClient.Credentials credentials, string oldPassword, string newPassword);

  Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>> GetDomainAuthPolicy (DomainWrapperClient.Credentials credentials, DomainWrapperClient.AuthInfoType? authInfoType, string domainName);

  Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2SetDeviceResponse>> SetDevice (DomainWrapperClient.Credentials credentials, string deviceId, string platform, string deviceName);
  
  Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2RemoveDeviceResponse>> RemoveDevice (DomainWrapperClient.Credentials credentials, string deviceId);
  
  /// <summary>
  /// The returned map lets callers look up a method name, ignoring case, and see its output
  /// properties before calling that method.
  /// </summary>
  DomainClientCapabilities GetCapabilities ();
  
  //RestLib V3 methods
  //User
  Task<ResponseV3<DomainWrapperClient.CreateUserResponse>> CreateUser (ServerCredentialsV3 credentials, DomainWrapperClient.CreateUserRequest request);
  
  Task<ResponseV3<DomainWrapperClient.DeleteUserResponse>> DeleteUser (ServerCredentialsV3 credentials, DomainWrapperClient.DeleteUserRequest request);
  
  Task<ResponseV3<DomainWrapperClient.UpdateUserResponse>> UpdateUser (ServerCredentialsV3 credentials, DomainWrapperClient.UpdateUserRequest request);
  
  Task<ResponseV3<DomainWrapperClient.GetUserManagedDomainsResponse>> GetUserManagedDomains (ServerCredentialsV3 credentials, DomainWrapperClient.GetUserManagedDomainsRequest request);
  
  Task<ResponseV3<DomainWrapperClient.GetDomainUsersResponse>> GetDomainUsers (ServerCredentialsV3 credentials, DomainWrapperClient.GetDomainUsersRequest request);
  
  Task<ResponseV3<DomainWrapperClient.GetUserBaseResponse>> GetUserBase (ServerCredentialsV3 credentials, DomainWrapperClient.GetUserBaseRequest request);
  
  Task<ResponseV3<DomainWrapperClient.UpdateUserPasswordResponse>> UpdateUserPassword (ServerCredentialsV3 credentials, DomainWrapperClient.UpdateUserPasswordRequest request);
  
  //Group
  Task<ResponseV3<DomainWrapperClient.GetGroupIdResponse>> GetGroupId (ServerCredentialsV3 credentials, DomainWrapperClient.GetGroupIdRequest request);
  
  Task<ResponseV3<DomainWrapperClient.AddMemberToGroupByFullnameResponse>> AddMemberToGroupByFullname (ServerCredentialsV3 credentials, DomainWrapperClient.AddMemberToGroupByFullnameRequest request);

  /// <summary>
  /// Like every call in this group, it takes a single request object, so the request type can gain
  /// fields without changing this signature.
  /// </summary>
  Task<ResponseV3<DomainWrapperClient.RemoveMemberFromGroupResponse>> RemoveMemberFromGroup (ServerCredentialsV3 credentials,DomainWrapperClient.RemoveMemberFromGroupRequest request);
  
  Task<ResponseV3<DomainWrapperClient.CreateGroupResponse>> CreateGroup (ServerCredentialsV3 credentials, DomainWrapperClient.CreateGroupRequest request); 

  Task<ResponseV3<DomainWrapperClient.GetGroupUsersResponse>> GetGroupUsers (ServerCredentialsV3 credentials, DomainWrapperClient.GetGroupUsersRequest request); 
}
}
