namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Constants for DS3 API
    /// </summary>
    public static class DS3ApiConstants
    {
        #region *** Routes ***

        /// <summary>
        /// "api"
        /// </summary>
        public const string Route_Api = "api";

        #region *** Controller Controller ***

        /// <summary>
        /// "api"
        /// </summary>
        public const string Route_MultiRequestController = Route_Api;

        /// <summary>
        /// "sequence"
        /// </summary>
        public const string Route_Sequence = "sequence";

        #endregion

        #region *** Admin Controller ***

        /// <summary>
        /// "api"
        /// </summary>
        public const string Route_AdminController = Route_Api;

        /// <summary>
        /// "admin/dump/data"
        /// </summary>
        public const string Route_DumpData = "admin/dump/data";

        /// <summary>
        /// "admin/reset/cache"
        /// </summary>
        public const string Route_ResetCache = "admin/reset/cache";

        /// <summary>
        /// "admin/clear/cache"
        /// </summary>
        public const string Route_ClearCache = "admin/clear/cache";

        /// <summary>
        /// "admin/get/runtimeVariables"
        /// </summary>
        public const string Route_GetRuntimeVariables = "admin/get/runtimeVariables";

        /// <summary>
        /// "admin/set/runtimeVariables"
        /// </summary>
        public const string Route_SetRuntimeVariables = "admin/set/runtimeVariables";

        #endregion

        #region *** Authentication Controller ***

        /// <summary>
        /// "api"
        /// </summary>
        public const string Route_AuthController = Route_Api;

        /// <summary>
        /// "login"
        /// </summary>
        public const string Route_Login = "login";

        /// <summary>
        /// "login/impersonated"
        /// </summary>
        public const string Route_LoginImpersonated = "login/impersonated";

        /// <summary>
        /// "logout"
        /// </summary>
        public const string Route_Logout = "logout";

        /// <summary>
        /// "impersonate"
        /// </summary>
        public const string Route_Impersonate = "impersonate";

        /// <summary>
        /// "get/tokensInfo"
        /// </summary>
        public const string Route_GetTokensInfo = "get/tokensInfo";

        /// <summary>
        /// "invalidate/userTokens"
        /// </summary>
        public const string Route_InvalidateUserTokens = "invalidate/userTokens";

        /// <summary>
        /// "reset/passwordPhase1ByUser"
        /// </summary>
        public const string Route_ResetPasswordPhase1ByUser = "reset/passwordPhase1ByUser";
        //
        // Request for resetting of password - used by administrator of group or system - phase 1
        //
        /// <summary>
        /// "reset/passwordPhase1ByApp"
        /// </summary>
        public const string Route_ResetPasswordPhase1ByApp = "reset/passwordPhase1ByApp";

        /// <summary>
        /// "reset/passwordPhase2"
        /// </summary>
        public const string Route_ResetPasswordPhase2 = "reset/passwordPhase2";

        #endregion

        #region *** Device controller ***

        /// <summary>
        /// "api"
        /// </summary>
        public const string Route_DeviceController = Route_Api;

        /// <summary>
        /// "get/allDevices"
        /// </summary>
        public const string Route_GetAllDevices = "get/allDevices";

        /// <summary>
        /// "get/userDevices"
        /// </summary>
        public const string Route_GetUserDevices = "get/userDevices";

        /// <summary>
        /// "create/userDevice"
        /// </summary>
        public const string Route_CreateUserDevice = "create/userDevice";

        /// <summary>
        /// "update/userDevice"
        /// </summary>
        public const string Route_UpdateUserDevice = "update/userDevice";

        /// <summary>
        /// "delete/userDevice"
        /// </summary>
        public const string Route_DeleteUserDevice = "delete/userDevice";

        #endregion

        #region *** Domain Controller ***

        /// <summary>
        /// "api"
        /// </summary>
        public const string Route_DomainController = Route_Api;

        /// <summary>
        /// "get/domain"
        /// </summary>
        public const string Route_GetDomain = "get/domain";

        /// <summary>
        /// "get/domains"
        /// </summary>
        public const string Route_GetDomains = "get/domains";

        /// <summary>
        /// "get/defaultDomain"
        /// </summary>
        public const string Route_GetDefaultDomain = "get/defaultDomain";

        /// <summary>
        /// "create/domain"
        /// </summary>
        public const string Route_CreateDomain = "create/domain";

        /// <summary>
        /// "register/domainPhase1"
        /// </summary>
        public const string Route_RegisterDomainPhase1 = "register/domainPhase1";

        /// <summary>
        /// "get/domainAuthPolicy"
        /// </summary>
        public const string Route_GetDomainPolicyByCode = "get/domainAuthPolicy";

        /// <summary>
        /// "register/domainPhase2"
        /// </summary>
        public const string Route_RegisterDomainPhase2 = "register/domainPhase2";

        /// <summary>
        /// "update/domain"
        /// </summary>
        public const string Route_UpdateDomain = "update/domain";

        /// <summary>
        /// "update/domainAuthPolicy"
        /// </summary>
        public const string Route_UpdateDomainAuthPolicy = "update/domainAuthPolicy";

        /// <summary>
        /// "rename/domain"
        /// </summary>
        public const string Route_RenameDomain = "rename/domain";

        /// <summary>
        /// "block/domain"
        /// </summary>
        public const string Route_BlockDomain = "block/domain";

        /// <summary>
        /// "unblock/domain"
        /// </summary>
        public const string Route_UnblockDomain = "unblock/domain";

        /// <summary>
        /// "delete/domainVirtually"
        /// </summary>
        public const string Route_DeleteDomainVirtually = "delete/domainVirtually";

        /// <summary>
        /// "undelete/domain"
        /// </summary>
        public const string Route_UndeleteDomain = "undelete/domain";

        /// <summary>
        /// "delete/domainPhysically"
        /// </summary>
        public const string Route_DeleteDomainPhysically = "delete/domainPhysically";

        /// <summary>
        /// "get/domainPrefixes"
        /// </summary>
        public const string Route_GetDomainPrefixes = "get/domainPrefixes";

        /// <summary>
        /// "update/domainPrefixes"
        /// </summary>
        public const string Route_UpdateDomainPrefixes = "update/domainPrefixes";

        #endregion

        #region *** Group Controller ***

        /// <summary>
        /// "api"
        /// </summary>
        public const string Route_GroupController = Route_Api;

        /// <summary>
        /// "get/group"
        /// </summary>
        public const string Route_GetGroup = "get/group";

        /// <summary>
        /// "get/domainGroups"
        /// </summary>
        public const string Route_GetDomainGroups = "get/domainGroups";

        /// <summary>
        /// "get/allGroups"
        /// </summary>
        public const string Route_GetAllGroups = "get/allGroups";

        /// <summary>
        /// "get/allImplicitGroups"
        /// </summary>
        public const string Route_GetAllImplicitGroups = "get/allImplicitGroups";

        /// <summary>
        /// "create/group"
        /// </summary>
        public const string Route_CreateGroup = "create/group";

        /// <summary>
        /// "update/group"
        /// </summary>
        public const string Route_UpdateGroup = "update/group";

        /// <summary>
        /// "rename/group"
        /// </summary>
        public const string Route_RenameGroup = "rename/group";

        /// <summary>
        /// "delete/groupVirtually"
        /// </summary>
        public const string Route_DeleteGroupVirtually = "delete/groupVirtually";

        /// <summary>
        /// "undelete/group"
        /// </summary>
        public const string Route_UndeleteGroup = "undelete/group";

        /// <summary>
        /// "delete/groupPhysically"
        /// </summary>
        public const string Route_DeleteGroupPhysically = "delete/groupPhysically";

        #endregion

        #region *** Permission Controller ***

        /// <summary>
        /// "api"
        /// </summary>
        public const string Route_PermissionController = Route_Api;

        /// <summary>
        /// "get/permissionList"
        /// </summary>
        public const string Route_GetPermissionList = "get/permissionList";

        /// <summary>
        /// "get/memberPermissions"
        /// </summary>
        public const string Route_GetMemberPermissions = "get/memberPermissions";

        /// <summary>
        /// "set/memberPermissions"
        /// </summary>
        public const string Route_SetMemberPermissions = "set/memberPermissions";

        /// <summary>
        /// "get/effectivePermissions"
        /// </summary>
        public const string Route_GetEffectivePermissions = "get/effectivePermissions";

        /// <summary>
        /// "get/appPermissionList"
        /// </summary>
        public const string Route_GetAppPermissionList = "get/appPermissionList";

        /// <summary>
        /// "get/memberAppPermissions"
        /// </summary>
        public const string Route_GetMemberAppPermissions = "get/memberAppPermissions";

        /// <summary>
        /// "set/memberAppPermissions"
        /// </summary>
        public const string Route_SetMemberAppPermissions = "set/memberAppPermissions";

        #endregion

        #region *** Relations Controller ***

        /// <summary>
        /// "api"
        /// </summary>
        public const string Route_RelationsController = Route_Api;

        /// <summary>
        /// "get/membership"
        /// </summary>
        public const string Route_GetMembership = "get/membership";

        /// <summary>
        /// "add/memberToGroup"
        /// </summary>
        public const string Route_AddMemberToGroup = "add/memberToGroup";

        /// <summary>
        /// "add/memberToGroupByFullname"
        /// </summary>
        public const string Route_AddMemberToGroupByFullname = "add/memberToGroupByFullname";

        /// <summary>
        /// "remove/memberFromGroup"
        /// </summary>
        public const string Route_RemoveMemberFromGroup = "remove/memberFromGroup";

        /// <summary>
        /// "add/memberToDomain"
        /// </summary>
        public const string Route_AddMemberToDomain = "add/memberToDomain";

        /// <summary>
        /// "remove/memberFromDomain"
        /// </summary>
        public const string Route_RemoveMemberFromDomain = "remove/memberFromDomain";

        /// <summary>
        /// "change/memberNativeDomain"
        /// </summary>
        public const string Route_ChangeMemberNativeDomain = "change/memberNativeDomain";

        /// <summary>
        /// "change/domainParentDomain"
        /// </summary>
        public const string Route_ChangeDomainParentDomain = "change/domainParentDomain";

        #endregion

        #region *** User Controller ***

        /// <summary>
        /// "api"
        /// </summary>
        public const string Route_UserController = Route_Api;

        /// <summary>
        /// "get/user"
        /// </summary>
        public const string Route_GetUser = "get/user";

        /// <summary>
        /// "get/userByFullname"
        /// </summary>
        public const string Route_GetUserByFullname = "get/userByFullname";

        /// <summary>
        /// "get/domainUsers"
        /// </summary>
        public const string Route_GetDomainUsers = "get/domainUsers";

        /// <summary>
        /// "get/allUsers"
        /// </summary>
        public const string Route_GetAllUsers = "get/allUsers";

        /// <summary>
        /// "create/user"
        /// </summary>
        public const string Route_CreateUser = "create/user";

        /// <summary>
        /// "update/user"
        /// </summary>
        public const string Route_UpdateUser = "update/user";

        /// <summary>
        /// "update/userPasswordAuthData"
        /// </summary>
        public const string Route_UpdateUserPasswordAuthData = "update/userPasswordAuthData";

        /// <summary>
        /// "rename/user"
        /// </summary>
        public const string Route_RenameUser = "rename/user";

        /// <summary>
        /// "block/user"
        /// </summary>
        public const string Route_BlockUser = "block/user";

        /// <summary>
        /// "unblock/user"
        /// </summary>
        public const string Route_UnblockUser = "unblock/user";

        /// <summary>
        /// "delete/userVirtually"
        /// </summary>
        public const string Route_DeleteUserVirtually = "delete/userVirtually";

        /// <summary>
        /// "undelete/user"
        /// </summary>
        public const string Route_UndeleteUser = "undelete/user";

        /// <summary>
        /// "delete/userPhysically"
        /// </summary>
        public const string Route_DeleteUserPhysically = "delete/userPhysically";

        /// <summary>
        /// "clone/user"
        /// </summary>
        public const string Route_CloneUser = "clone/user";

        #endregion

        #region *** Diagnostics Controller ***

        /// <summary>
        /// "api"
        /// </summary>
        public const string Route_DiagnosticsController = Route_Api;

        /// <summary>
        /// "ping"
        /// </summary>
        public const string Route_Ping = "ping";

        #endregion

        #endregion

        #region *** Names of methods ***
        // Names of methods are names of requests used in Protocol
        // Names are unigue per module
        // Names must corespond to Controller methods due to reflection

        /// <summary>
        /// "Sequence"
        /// </summary>
        public const string Name_Sequence = "Sequence";

        /// <summary>
        /// "DumpData"
        /// </summary>
        public const string Name_DumpData = "DumpData";

        /// <summary>
        /// "ResetCache"
        /// </summary>
        public const string Name_ResetCache = "ResetCache";

        /// <summary>
        /// "ClearCache"
        /// </summary>
        public const string Name_ClearCache = "ClearCache";

        /// <summary>
        /// "GetRuntimeVariables"
        /// </summary>
        public const string Name_GetRuntimeVariables = "GetRuntimeVariables";

        /// <summary>
        /// "SetRuntimeVariables"
        /// </summary>
        public const string Name_SetRuntimeVariables = "SetRuntimeVariables";


        /// <summary>
        /// "Login"
        /// </summary>
        public const string Name_Login = "Login";

        /// <summary>
        /// "LoginImpersonated"
        /// </summary>
        public const string Name_LoginImpersonated = "LoginImpersonated";

        /// <summary>
        /// "Logout"
        /// </summary>
        public const string Name_Logout = "Logout";

        /// <summary>
        /// "Impersonate"
        /// </summary>
        public const string Name_Impersonate = "Impersonate";

        /// <summary>
        /// "GetTokensInfo"
        /// </summary>
        public const string Name_GetTokensInfo = "GetTokensInfo";

        /// <summary>
        /// "InvalidateUserTokens"
        /// </summary>
        public const string Name_InvalidateUserTokens = "InvalidateUserTokens";

        /// <summary>
        /// "ResetPasswordPhase1ByUser"
        /// </summary>
        public const string Name_ResetPasswordPhase1ByUser = "ResetPasswordPhase1ByUser";

        /// <summary>
        /// "ResetPasswordPhase1ByApp"
        /// </summary>
        public const string Name_ResetPasswordPhase1ByApp = "ResetPasswordPhase1ByApp";


        /// <summary>
        /// "ResetPasswordPhase2"
        /// </summary>
        public const string Name_ResetPasswordPhase2 = "ResetPasswordPhase2";

        /// <summary>
        /// "GetAllDevices"
        /// </summary>
        public const string Name_GetAllDevices = "GetAllDevices";

        /// <summary>
        /// "GetUserDevices"
        /// </summary>
        public const string Name_GetUserDevices = "GetUserDevices";

        /// <summary>
        /// "CreateUserDevice"
        /// </summary>
        public const string Name_CreateUserDevice = "CreateUserDevice";

        /// <summary>
        /// "UpdateUserDevice"
        /// </summary>
        public const string Name_UpdateUserDevice = "UpdateUserDevice";

        /// <summary>
        /// "DeleteUserDevice"
        /// </summary>
        public const string Name_DeleteUserDevice = "DeleteUserDevice";

        /// <summary>
        /// "GetDomain"
        /// </summary>
        public const string Name_GetDomain = "GetDomain";

        /// <summary>
        /// "GetDomains"
        /// </summary>
        public const string Name_GetDomains = "GetDomains";

        /// <summary>
        /// "GetDefaultDomain"
        /// </summary>
        public const string Name_GetDefaultDomain = "GetDefaultDomain";

        /// <summary>
        /// "CreateDomain"
        /// </summary>
        public const string Name_CreateDomain = "CreateDomain";

        /// <summary>
        /// "RegisterDomainPhase1"
        /// </summary>
        public const string Name_RegisterDomainPhase1 = "RegisterDomainPhase1";

        /// <summary>
        /// "GetDomainPolicyByCode"
        /// </summary>
        public const string Name_GetDomainPolicyByCode = "GetDomainPolicyByCode";

        // Register domain - Phase2 (public)
        /// <summary>
        /// "RegisterDomainPhase2"
        /// </summary>
        public const string Name_RegisterDomainPhase2 = "RegisterDomainPhase2";

        /// <summary>
        /// "UpdateDomain"
        /// </summary>
        public const string Name_UpdateDomain = "UpdateDomain";

        /// <summary>
        /// "UpdateDomainAuthPolicy"
        /// </summary>
        public const string Name_UpdateDomainAuthPolicy = "UpdateDomainAuthPolicy";

        /// <summary>
        /// "RenameDomain"
        /// </summary>
        public const string Name_RenameDomain = "RenameDomain";

        /// <summary>
        /// "BlockDomain"
        /// </summary>
        public const string Name_BlockDomain = "BlockDomain";

        /// <summary>
        /// "UnblockDomain"
        /// </summary>
        public const string Name_UnblockDomain = "UnblockDomain";

        /// <summary>
        /// "DeleteDomainVirtually"
        /// </summary>
        public const string Name_DeleteDomainVirtually = "DeleteDomainVirtually"; // Admin of parent only

        /// <summary>
        /// "UndeleteDomain"
        /// </summary>
        public const string Name_UndeleteDomain = "UndeleteDomain";

        /// <summary>
        /// "DeleteDomainPhysically"
        /// </summary>
        public const string Name_DeleteDomainPhysically = "DeleteDomainPhysically"; // Admin of parent only

        /// <summary>
        /// "GetDomainPrefixes"
        /// </summary>
        public const string Name_GetDomainPrefixes = "GetDomainPrefixes";

        /// <summary>
        /// "UpdateDomainPrefixes"
        /// </summary>
        public const string Name_UpdateDomainPrefixes = "UpdateDomainPrefixes";

        /// <summary>
        /// "GetGroup"
        /// </summary>
        public const string Name_GetGroup = "GetGroup";

        /// <summary>
        /// "GetDomainGroups"
        /// </summary>
        public const string Name_GetDomainGroups = "GetDomainGroups";

        /// <summary>
        /// "GetAllGroups"
        /// </summary>
        public const string Name_GetAllGroups = "GetAllGroups";

        /// <summary>
        /// "GetAllImplicitGroups"
        /// </summary>
        public const string Name_GetAllImplicitGroups = "GetAllImplicitGroups";

        /// <summary>
        /// "CreateGroup"
        /// </summary>
        public const string Name_CreateGroup = "CreateGroup";

        /// <summary>
        /// "UpdateGroup"
        /// </summary>
        public const string Name_UpdateGroup = "UpdateGroup";

        /// <summary>
        /// "RenameGroup"
        /// </summary>
        public const string Name_RenameGroup = "RenameGroup";

        /// <summary>
        /// "DeleteGroupVirtually"
        /// </summary>
        public const string Name_DeleteGroupVirtually = "DeleteGroupVirtually";

        /// <summary>
        /// "UndeleteGroup"
        /// </summary>
        public const string Name_UndeleteGroup = "UndeleteGroup";

        /// <summary>
        /// "DeleteGroupPhysically"
        /// </summary>
        public const string Name_DeleteGroupPhysically = "DeleteGroupPhysically";

        /// <summary>
        /// "GetPermissionList"
        /// </summary>
        public const string Name_GetPermissionList = "GetPermissionList"; // System admin mainly

        /// <summary>
        /// "GetMemberPermissions"
        /// </summary>
        public const string Name_GetMemberPermissions = "GetMemberPermissions";

        /// <summary>
        /// "SetMemberPermissions"
        /// </summary>
        public const string Name_SetMemberPermissions = "SetMemberPermissions";

        /// <summary>
        /// "GetEffectivePermissions"
        /// </summary>
        public const string Name_GetEffectivePermissions = "GetEffectivePermissions";

        /// <summary>
        /// "GetAppPermissionList"
        /// </summary>
        public const string Name_GetAppPermissionList = "GetAppPermissionList"; // Application - mainly admin of app

        /// <summary>
        /// "GetMemberAppPermissions"
        /// </summary>
        public const string Name_GetMemberAppPermissions = "GetMemberAppPermissions";

        /// <summary>
        /// "SetMemberAppPermissions"
        /// </summary>
        public const string Name_SetMemberAppPermissions = "SetMemberAppPermissions";

        /// <summary>
        /// "GetMembership"
        /// </summary>
        public const string Name_GetMembership = "GetMembership";

        /// <summary>
        /// "AddMemberToGroup"
        /// </summary>
        public const string Name_AddMemberToGroup = "AddMemberToGroup";

        /// <summary>
        /// "AddMemberToGroupByFullname"
        /// </summary>
        public const string Name_AddMemberToGroupByFullname = "AddMemberToGroupByFullname";

        /// <summary>
        /// "RemoveMemberFromGroup"
        /// </summary>
        public const string Name_RemoveMemberFromGroup = "RemoveMemberFromGroup";

        /// <summary>
        /// "AddMemberToDomain"
        /// </summary>
        public const string Name_AddMemberToDomain = "AddMemberToDomain";

        /// <summary>
        /// "RemoveMemberFromDomain"
        /// </summary>
        public const string Name_RemoveMemberFromDomain = "RemoveMemberFromDomain";

        /// <summary>
        /// "ChangeMemberNativeDomain"
        /// </summary>
        public const string Name_ChangeMemberNativeDomain = "ChangeMemberNativeDomain";

        /// <summary>
        /// "ChangeDomainParentDomain"
        /// </summary>
        public const string Name_ChangeDomainParentDomain = "ChangeDomainParentDomain";

        /// <summary>
        /// "GetUser"
        /// </summary>
        public const string Name_GetUser = "GetUser";

        /// <summary>
        /// "GetUserByFullname"
        /// </summary>
        public const string Name_GetUserByFullname = "GetUserByFullname";

        /// <summary>
        /// "GetDomainUsers"
        /// </summary>
        public const string Name_GetDomainUsers = "GetDomainUsers";

        /// <summary>
        /// "GetAllUsers"
        /// </summary>
        public const string Name_GetAllUsers = "GetAllUsers";

        /// <summary>
        /// "CreateUser"
        /// </summary>
        public const string Name_CreateUser = "CreateUser";

        /// <summary>
        /// "UpdateUser"
        /// </summary>
        public const string Name_UpdateUser = "UpdateUser";

        /// <summary>
        /// "UpdateUserPasswordAuthData"
        /// </summary>
        public const string Name_UpdateUserPasswordAuthData = "UpdateUserPasswordAuthData";

        /// <summary>
        /// "RenameUser"
        /// </summary>
        public const string Name_RenameUser = "RenameUser";

        /// <summary>
        /// "BlockUser"
        /// </summary>
        public const string Name_BlockUser = "BlockUser";

        /// <summary>
        /// "UnblockUser"
        /// </summary>
        public const string Name_UnblockUser = "UnblockUser";

        /// <summary>
        /// "DeleteUserVirtually"
        /// </summary>
        public const string Name_DeleteUserVirtually = "DeleteUserVirtually";

        /// <summary>
        /// "UndeleteUser"
        /// </summary>
        public const string Name_UndeleteUser = "UndeleteUser";

        /// <summary>
        /// "DeleteUserPhysically"
        /// </summary>
        public const string Name_DeleteUserPhysically = "DeleteUserPhysically";

        /// <summary>
        /// "CloneUser"
        /// </summary>
        public const string Name_CloneUser = "CloneUser";

        /// <summary>
        /// "Ping"
        /// </summary>
        public const string Name_Ping = "Ping";

        #endregion
    }
}
