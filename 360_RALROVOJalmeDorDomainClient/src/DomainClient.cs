using System;
using System.ServiceModel;
using System.Threading.Tasks;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Remote;
using RALROVO.JalmeDor.Domain.Shared;

namespace RALROVO.JalmeDor.Domain.Client
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName = "AuthenticateUser", WrapperNamespace = "http://services.example/domain-service", IsWrapped = true)]
    public class AuthenticateUserRequest
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 0)]
        public string name;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 1)]
        public string password;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 2)]
        public bool fillGroups;

        public AuthenticateUserRequest()
        {
        }

        public AuthenticateUserRequest(string name, string password, bool fillGroups)
        {
            this.name = name;
            this.password = password;
            this.fillGroups = fillGroups;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName = "AuthenticateUserResponse", WrapperNamespace = "http://services.example/domain-service", IsWrapped = true)]
    public class AuthenticateUserResponse
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 0)]
        public RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo AuthenticateUserResult;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 1)]
        public RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[] groups;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 2)]
        public System.Guid revisionHash;

        public AuthenticateUserResponse()
        {
        }

        public AuthenticateUserResponse(RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo AuthenticateUserResult, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[] groups, System.Guid revisionHash)
        {
            this.AuthenticateUserResult = AuthenticateUserResult;
            this.groups = groups;
            this.revisionHash = revisionHash;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetUserFromPartialInformation", WrapperNamespace = "http://services.example/domain-service", IsWrapped = true)]
    public class GetUserFromPartialInformationRequest
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 0)]
        public string name;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 1)]
        public string password;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 2)]
        public RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo partialInformation;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 3)]
        public bool fillGroups;

        public GetUserFromPartialInformationRequest()
        {
        }

        public GetUserFromPartialInformationRequest(string name, string password, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo partialInformation, bool fillGroups)
        {
            this.name = name;
            this.password = password;
            this.partialInformation = partialInformation;
            this.fillGroups = fillGroups;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetUserFromPartialInformationResponse", WrapperNamespace = "http://services.example/domain-service", IsWrapped = true)]
    public class GetUserFromPartialInformationResponse
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 0)]
        public RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo GetUserFromPartialInformationResult;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 1)]
        public RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[] groups;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://services.example/domain-service", Order = 2)]
        public System.Guid revisionHash;

        public GetUserFromPartialInformationResponse()
        {
        }

        public GetUserFromPartialInformationResponse(RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo GetUserFromPartialInformationResult, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[] groups, System.Guid revisionHash)
        {
            this.GetUserFromPartialInformationResult = GetUserFromPartialInformationResult;
            this.groups = groups;
            this.revisionHash = revisionHash;
        }
    }

    /// <summary>
    /// Client-proxy for accessing user management at domain-server.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DomainClient : System.ServiceModel.ClientBase<RALROVO.JalmeDor.Domain.Client.IDomain>, RALROVO.JalmeDor.Domain.Client.IDomain
    {

        public DomainClient()
        {
        }

        public DomainClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public DomainClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public DomainClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public DomainClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RALROVO.JalmeDor.Domain.Client.AuthenticateUserResponse RALROVO.JalmeDor.Domain.Client.IDomain.AuthenticateUser(RALROVO.JalmeDor.Domain.Client.AuthenticateUserRequest request)
        {
            return base.Channel.AuthenticateUser(request);
        }

        public RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo AuthenticateUser(string name, string password, bool fillGroups, out RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[] groups, out System.Guid revisionHash)
        {
            RALROVO.JalmeDor.Domain.Client.AuthenticateUserRequest inValue = new RALROVO.JalmeDor.Domain.Client.AuthenticateUserRequest();
            inValue.name = name;
            inValue.password = password;
            inValue.fillGroups = fillGroups;
            RALROVO.JalmeDor.Domain.Client.AuthenticateUserResponse retVal = ((RALROVO.JalmeDor.Domain.Client.IDomain)(this)).AuthenticateUser(inValue);
            groups = retVal.groups;
            revisionHash = retVal.revisionHash;
            return retVal.AuthenticateUserResult;
        }

        public System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Client.AuthenticateUserResponse> AuthenticateUserAsync(RALROVO.JalmeDor.Domain.Client.AuthenticateUserRequest request)
        {
            return base.Channel.AuthenticateUserAsync(request);
        }

        public RALROVO.JalmeDor.Domain.Shared.AuthenticateTokenResult AuthenticateToken(string tokenId, bool fillGroups, string[] tokenMetadataApps)
        {
            return base.Channel.AuthenticateToken(tokenId, fillGroups, tokenMetadataApps);
        }

        public System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.AuthenticateTokenResult> AuthenticateTokenAsync(string tokenId, bool fillGroups, string[] tokenMetadataApps)
        {
            return base.Channel.AuthenticateTokenAsync(tokenId, fillGroups, tokenMetadataApps);
        }

        public RALROVO.JalmeDor.Domain.Shared.ManageTokenResult ManageToken(string name, string password, RALROVO.JalmeDor.Domain.Shared.ManageTokenOperation operation, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.TokenInfo tokenInfo)
        {
            return base.Channel.ManageToken(name, password, operation, tokenInfo);
        }

        public System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.ManageTokenResult> ManageTokenAsync(string name, string password, RALROVO.JalmeDor.Domain.Shared.ManageTokenOperation operation, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.TokenInfo tokenInfo)
        {
            return base.Channel.ManageTokenAsync(name, password, operation, tokenInfo);
        }

        public RALROVO.JalmeDor.Domain.Shared.GetTokenInfoResult GetTokenInfo(string name, string password, string tokenId)
        {
            return base.Channel.GetTokenInfo(name, password, tokenId);
        }

        public System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.GetTokenInfoResult> GetTokenInfoAsync(string name, string password, string tokenId)
        {
            return base.Channel.GetTokenInfoAsync(name, password, tokenId);
        }

        public RALROVO.JalmeDor.Domain.Shared.ChangePasswordResult ChangePassword(string name, string password, string newPassword)
        {
            return base.Channel.ChangePassword(name, password, newPassword);
        }

        public System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.ChangePasswordResult> ChangePasswordAsync(string name, string password, string newPassword)
        {
            return base.Channel.ChangePasswordAsync(name, password, newPassword);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RALROVO.JalmeDor.Domain.Client.GetUserFromPartialInformationResponse RALROVO.JalmeDor.Domain.Client.IDomain.GetUserFromPartialInformation(RALROVO.JalmeDor.Domain.Client.GetUserFromPartialInformationRequest request)
        {
            return base.Channel.GetUserFromPartialInformation(request);
        }

        public RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo GetUserFromPartialInformation(string name, string password, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo partialInformation, bool fillGroups, out RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[] groups, out System.Guid revisionHash)
        {
            RALROVO.JalmeDor.Domain.Client.GetUserFromPartialInformationRequest inValue = new RALROVO.JalmeDor.Domain.Client.GetUserFromPartialInformationRequest();
            inValue.name = name;
            inValue.password = password;
            inValue.partialInformation = partialInformation;
            inValue.fillGroups = fillGroups;
            RALROVO.JalmeDor.Domain.Client.GetUserFromPartialInformationResponse retVal = ((RALROVO.JalmeDor.Domain.Client.IDomain)(this)).GetUserFromPartialInformation(inValue);
            groups = retVal.groups;
            revisionHash = retVal.revisionHash;
            return retVal.GetUserFromPartialInformationResult;
        }

        public System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Client.GetUserFromPartialInformationResponse> GetUserFromPartialInformationAsync(RALROVO.JalmeDor.Domain.Client.GetUserFromPartialInformationRequest request)
        {
            return base.Channel.GetUserFromPartialInformationAsync(request);
        }

        public RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo GetUserById(string name, string password, System.Guid userId)
        {
            return base.Channel.GetUserById(name, password, userId);
        }

        public System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo> GetUserByIdAsync(string name, string password, System.Guid userId)
        {
            return base.Channel.GetUserByIdAsync(name, password, userId);
        }

        public RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo[] GetAllUsers(string name, string password)
        {
            return base.Channel.GetAllUsers(name, password);
        }

        public System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo[]> GetAllUsersAsync(string name, string password)
        {
            return base.Channel.GetAllUsersAsync(name, password);
        }

        public RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[] GetAllGroups(string name, string password, bool includeMembers)
        {
            return base.Channel.GetAllGroups(name, password, includeMembers);
        }

        public System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[]> GetAllGroupsAsync(string name, string password, bool includeMembers)
        {
            return base.Channel.GetAllGroupsAsync(name, password, includeMembers);
        }

        public GetUserStoreDataResult GetUserStoreData(ServerCredentials credentials, string[] keys, string[] values)
        {
            return base.Channel.GetUserStoreData(credentials, keys, values);
        }

        public Task<GetUserStoreDataResult> GetUserStoreDataAsync(ServerCredentials credentials, string[] keys, string[] values)
        {
            return base.Channel.GetUserStoreDataAsync(credentials, keys, values);
        }

        public SetUserStoreDataResult SetUserStoreData(ServerCredentials credentials, SimpleKeyValuePair[] data)
        {
            return base.Channel.SetUserStoreData(credentials, data);
        }

        public Task<SetUserStoreDataResult> SetUserStoreDataAsync(ServerCredentials credentials, SimpleKeyValuePair[] data)
        {
            return base.Channel.SetUserStoreDataAsync(credentials, data);
        }

        public RegisterTokenForRfidAuthenticationResult RegisterTokenForRfidAuthentication(string chipNumber)
        {
            return base.Channel.RegisterTokenForRfidAuthentication(chipNumber);
        }

        public System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.RegisterTokenForRfidAuthenticationResult> RegisterTokenForRfidAuthenticationAsync(string chipNumber)
        {
            return base.Channel.RegisterTokenForRfidAuthenticationAsync(chipNumber);
        }
    }
}
