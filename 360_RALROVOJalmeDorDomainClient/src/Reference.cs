namespace RALROVO.JalmeDor.Domain.Client
{
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.example/domain-service", ConfigurationName="RALROVO.JalmeDor.Domain.Client.IDomain", SessionMode=System.ServiceModel.SessionMode.NotAllowed)]
    public interface IDomain
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/AuthenticateUser", ReplyAction="http://services.example/domain-service/IDomain/AuthenticateUserResponse")]
        RALROVO.JalmeDor.Domain.Client.AuthenticateUserResponse AuthenticateUser(RALROVO.JalmeDor.Domain.Client.AuthenticateUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/AuthenticateUser", ReplyAction="http://services.example/domain-service/IDomain/AuthenticateUserResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Client.AuthenticateUserResponse> AuthenticateUserAsync(RALROVO.JalmeDor.Domain.Client.AuthenticateUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/AuthenticateToken", ReplyAction="http://services.example/domain-service/IDomain/AuthenticateTokenResponse")]
        RALROVO.JalmeDor.Domain.Shared.AuthenticateTokenResult AuthenticateToken(string tokenId, bool fillGroups, string[] tokenMetadataApps);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/AuthenticateToken", ReplyAction="http://services.example/domain-service/IDomain/AuthenticateTokenResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.AuthenticateTokenResult> AuthenticateTokenAsync(string tokenId, bool fillGroups, string[] tokenMetadataApps);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/ManageToken", ReplyAction="http://services.example/domain-service/IDomain/ManageTokenResponse")]
        RALROVO.JalmeDor.Domain.Shared.ManageTokenResult ManageToken(string name, string password, RALROVO.JalmeDor.Domain.Shared.ManageTokenOperation operation, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.TokenInfo tokenInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/ManageToken", ReplyAction="http://services.example/domain-service/IDomain/ManageTokenResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.ManageTokenResult> ManageTokenAsync(string name, string password, RALROVO.JalmeDor.Domain.Shared.ManageTokenOperation operation, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.TokenInfo tokenInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetTokenInfo", ReplyAction="http://services.example/domain-service/IDomain/GetTokenInfoResponse")]
        RALROVO.JalmeDor.Domain.Shared.GetTokenInfoResult GetTokenInfo(string name, string password, string tokenId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetTokenInfo", ReplyAction="http://services.example/domain-service/IDomain/GetTokenInfoResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.GetTokenInfoResult> GetTokenInfoAsync(string name, string password, string tokenId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/ChangePassword", ReplyAction="http://services.example/domain-service/IDomain/ChangePasswordResponse")]
        RALROVO.JalmeDor.Domain.Shared.ChangePasswordResult ChangePassword(string name, string password, string newPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/ChangePassword", ReplyAction="http://services.example/domain-service/IDomain/ChangePasswordResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.ChangePasswordResult> ChangePasswordAsync(string name, string password, string newPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetUserFromPartialInformation", ReplyAction="http://services.example/domain-service/IDomain/GetUserFromPartialInformationResponse")]
        RALROVO.JalmeDor.Domain.Client.GetUserFromPartialInformationResponse GetUserFromPartialInformation(RALROVO.JalmeDor.Domain.Client.GetUserFromPartialInformationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetUserFromPartialInformation", ReplyAction="http://services.example/domain-service/IDomain/GetUserFromPartialInformationResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Client.GetUserFromPartialInformationResponse> GetUserFromPartialInformationAsync(RALROVO.JalmeDor.Domain.Client.GetUserFromPartialInformationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetUserById", ReplyAction="http://services.example/domain-service/IDomain/GetUserByIdResponse")]
        RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo GetUserById(string name, string password, System.Guid userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetUserById", ReplyAction="http://services.example/domain-service/IDomain/GetUserByIdResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo> GetUserByIdAsync(string name, string password, System.Guid userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetAllUsers", ReplyAction="http://services.example/domain-service/IDomain/GetAllUsersResponse")]
        RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo[] GetAllUsers(string name, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetAllUsers", ReplyAction="http://services.example/domain-service/IDomain/GetAllUsersResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo[]> GetAllUsersAsync(string name, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetAllGroups", ReplyAction="http://services.example/domain-service/IDomain/GetAllGroupsResponse")]
        RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[] GetAllGroups(string name, string password, bool includeMembers);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetAllGroups", ReplyAction="http://services.example/domain-service/IDomain/GetAllGroupsResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[]> GetAllGroupsAsync(string name, string password, bool includeMembers);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetUserStoreData", ReplyAction="http://services.example/domain-service/IDomain/GetUserStoreDataResponse")]
        RALROVO.JalmeDor.Domain.Shared.GetUserStoreDataResult GetUserStoreData(RALROVO.Core.Access.Client.ServerCredentials credentials, string[] keys, string[] values);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/GetUserStoreData", ReplyAction="http://services.example/domain-service/IDomain/GetUserStoreDataResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.GetUserStoreDataResult> GetUserStoreDataAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, string[] keys, string[] values);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/SetUserStoreData", ReplyAction="http://services.example/domain-service/IDomain/SetUserStoreDataResponse")]
        RALROVO.JalmeDor.Domain.Shared.SetUserStoreDataResult SetUserStoreData(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Persistence.Remote.SimpleKeyValuePair[] data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/SetUserStoreData", ReplyAction="http://services.example/domain-service/IDomain/SetUserStoreDataResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.SetUserStoreDataResult> SetUserStoreDataAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Persistence.Remote.SimpleKeyValuePair[] data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/RegisterTokenForRfidAuthentication", ReplyAction="http://services.example/domain-service/IDomain/RegisterTokenForRfidAuthenticationResponse")]
        RALROVO.JalmeDor.Domain.Shared.RegisterTokenForRfidAuthenticationResult RegisterTokenForRfidAuthentication(string chipNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-service/IDomain/RegisterTokenForRfidAuthentication", ReplyAction="http://services.example/domain-service/IDomain/RegisterTokenForRfidAuthenticationResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.RegisterTokenForRfidAuthenticationResult> RegisterTokenForRfidAuthenticationAsync(string chipNumber);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.example/domain-editor", ConfigurationName="RALROVO.JalmeDor.Domain.Client.IDomainEditor", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IDomainEditor
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/Login", ReplyAction="http://services.example/domain-editor/IDomainEditor/LoginResponse")]
        bool Login(string user, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/Login", ReplyAction="http://services.example/domain-editor/IDomainEditor/LoginResponse")]
        System.Threading.Tasks.Task<bool> LoginAsync(string user, string password);
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://services.example/domain-editor/IDomainEditor/Logout", ReplyAction="http://services.example/domain-editor/IDomainEditor/LogoutResponse")]
        void Logout();
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://services.example/domain-editor/IDomainEditor/Logout", ReplyAction="http://services.example/domain-editor/IDomainEditor/LogoutResponse")]
        System.Threading.Tasks.Task LogoutAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/GetAllUsers", ReplyAction="http://services.example/domain-editor/IDomainEditor/GetAllUsersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://services.example/domain-editor/IDomainEditor/GetAllUsersUnauthorizedAccessExcepti" +
            "onFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo[] GetAllUsers();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/GetAllUsers", ReplyAction="http://services.example/domain-editor/IDomainEditor/GetAllUsersResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo[]> GetAllUsersAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/GetAllGroups", ReplyAction="http://services.example/domain-editor/IDomainEditor/GetAllGroupsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://services.example/domain-editor/IDomainEditor/GetAllGroupsUnauthorizedAccessEx" +
            "ceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[] GetAllGroups(bool includeMembers);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/GetAllGroups", ReplyAction="http://services.example/domain-editor/IDomainEditor/GetAllGroupsResponse")]
        System.Threading.Tasks.Task<RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo[]> GetAllGroupsAsync(bool includeMembers);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/AddUser", ReplyAction="http://services.example/domain-editor/IDomainEditor/AddUserResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://services.example/domain-editor/IDomainEditor/AddUserUnauthorizedAccessExceptionFa" +
            "ult", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        bool AddUser(RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/AddUser", ReplyAction="http://services.example/domain-editor/IDomainEditor/AddUserResponse")]
        System.Threading.Tasks.Task<bool> AddUserAsync(RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/DeleteUser", ReplyAction="http://services.example/domain-editor/IDomainEditor/DeleteUserResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://services.example/domain-editor/IDomainEditor/DeleteUserUnauthorizedAccessEx" +
            "ceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        bool DeleteUser(string userName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/DeleteUser", ReplyAction="http://services.example/domain-editor/IDomainEditor/DeleteUserResponse")]
        System.Threading.Tasks.Task<bool> DeleteUserAsync(string userName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/UpdateUser", ReplyAction="http://services.example/domain-editor/IDomainEditor/UpdateUserResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://services.example/domain-editor/IDomainEditor/UpdateUserUnauthorizedAccessExc" +
            "eptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        bool UpdateUser(RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/UpdateUser", ReplyAction="http://services.example/domain-editor/IDomainEditor/UpdateUserResponse")]
        System.Threading.Tasks.Task<bool> UpdateUserAsync(RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/AddGroup", ReplyAction="http://services.example/domain-editor/IDomainEditor/AddGroupResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://services.example/domain-editor/IDomainEditor/AddGroupUnauthorizedAccessExce" +
            "ptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        bool AddGroup(RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo group);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/AddGroup", ReplyAction="http://services.example/domain-editor/IDomainEditor/AddGroupResponse")]
        System.Threading.Tasks.Task<bool> AddGroupAsync(RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo group);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/DeleteGroup", ReplyAction="http://services.example/domain-editor/IDomainEditor/DeleteGroupResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://services.example/domain-editor/IDomainEditor/DeleteGroupUnauthorizedAccess" +
            "ExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        bool DeleteGroup(string groupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/DeleteGroup", ReplyAction="http://services.example/domain-editor/IDomainEditor/DeleteGroupResponse")]
        System.Threading.Tasks.Task<bool> DeleteGroupAsync(string groupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/UpdateGroup", ReplyAction="http://services.example/domain-editor/IDomainEditor/UpdateGroupResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://services.example/domain-editor/IDomainEditor/UpdateGroupUnauthorizedAccess" +
            "ExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        bool UpdateGroup(RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo group);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/domain-editor/IDomainEditor/UpdateGroup", ReplyAction="http://services.example/domain-editor/IDomainEditor/UpdateGroupResponse")]
        System.Threading.Tasks.Task<bool> UpdateGroupAsync(RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo group);
    }
}
