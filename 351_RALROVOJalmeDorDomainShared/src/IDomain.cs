/*
 * Declares the WCF service contract for sessionless calls against the user domain. It covers
 * authentication by password or token, token management, reading users and groups, password
 * changes, and per-user key-value store data. Sessions are not allowed, so no state carries over
 * between calls. For that reason most operations take the caller's name and password, or
 * ServerCredentials, on every call. Results come back either as out parameters or as the result
 * structs declared alongside this contract.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Remote;
using System.Threading.Tasks;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.JalmeDor.Domain.Shared
{
  /// <summary>
  /// SessionMode.NotAllowed makes WCF reject any binding that would open a session for this
  /// contract.
  /// </summary>
  [ServiceContract (Namespace = "http://dev.jalmedor.example/domain-service",
                    SessionMode=SessionMode.NotAllowed)]
  public interface IDomain
  {
    /// <summary>
    /// Besides the returned user, the group list and a revision Guid come back through out
    /// parameters, which are always present in the reply message.
    /// </summary>
    [OperationContract]
    UserInfo AuthenticateUser (string name,
                               string password,
                               bool fillGroups,
                               out List<GroupInfo> groups,
                               out Guid revisionHash);

    [OperationContract]
    AuthenticateTokenResult AuthenticateToken (string tokenId,
                                               bool fillGroups,
                                               string[] tokenMetadataApps);

    /// <summary>
    /// The operation value chooses Register or Unregister for the given tokenInfo, and the result
    /// reports success through its Ok flag.
    /// </summary>
    [OperationContract]
    ManageTokenResult ManageToken (string name, 
                                   string password, 
                                   ManageTokenOperation operation, 
                                   TokenInfo tokenInfo);

    [OperationContract]
    GetTokenInfoResult GetTokenInfo (string name,
                                     string password,
                                     string tokenId);

    [OperationContract]
    ChangePasswordResult ChangePassword (string name, 
                                         string password, 
                                         string newPassword);

    [OperationContract]
    UserInfo GetUserFromPartialInformation (string name,
                                            string password,
                                            UserInfo partialInformation,
                                            bool fillGroups,
                                            out List<GroupInfo> groups,
                                            out Guid revisionHash);

    [OperationContract]
    UserInfo GetUserById (string name,
                          string password,
                          Guid userId);

    [OperationContract]
    IList<UserInfo> GetAllUsers (string name,
                                 string password);

    [OperationContract]
    IList<GroupInfo> GetAllGroups (string name,
                                   string password,
                                   bool includeMembers);

    /// <summary>
    /// The two store operations are asynchronous and return Task-wrapped results. They authenticate
    /// with ServerCredentials instead of a name and password, and keys and values are passed as two
    /// separate arrays.
    /// </summary>
    [OperationContract]
    Task<GetUserStoreDataResult> GetUserStoreData (ServerCredentials credentials,
                                                   string[] keys, 
                                                   string[] values);

    [OperationContract]
    Task<SetUserStoreDataResult> SetUserStoreData (ServerCredentials credentials,
                                                   SimpleKeyValuePair[] data);

    /// <summary>
    /// Takes only a chip number, with no caller credentials, and returns a token id and login.
    /// </summary>
    [OperationContract]
    RegisterTokenForRfidAuthenticationResult RegisterTokenForRfidAuthentication (string chipNumber);
  }
}
