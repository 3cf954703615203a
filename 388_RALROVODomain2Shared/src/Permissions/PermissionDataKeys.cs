namespace RALROVO.Domain2.Shared.Permissions
{
    /// <summary>
    /// Containter for all unique ENUM definitions for the known Domain PermissionKeys, PermissionContexts, PermissionDataTypes, and PermissionGroups.
    /// </summary>
    public class PermissionDataKeys
    {

        #region Unique key definitions for permissioned resources
        /// <summary>
        /// List of services that require permissions; i.e., Contexts are uniquely defined as the service contract (OperationContract) associated with the potential for an action
        /// </summary>
        public enum PermissionContext
        {
            /// <summary>
            /// Marks the first value so loops over contexts have a fixed start; IsChange is pinned
            /// to 1 after it, and every later member takes the previous value plus one.
            /// </summary>
            System_START = 0, // for loop improvement in permission testing to mark the beginning of context tested

            // authentication base contracts (overall authentication pipeline)
            IsChange = 1,
            /// <summary>
            /// No member after IsChange has an explicit value, so adding, removing or reordering
            /// one here renumbers every member that follows, down to SetSystemLimits.
            /// </summary>
            Authenticate, AuthenticateImperson, Logout, GetTokenInfo,
            ResetPassword_phase1, ResetPassword_phase2,

            // default settings
            GetDomainDefaultSetting, SetDomainDefaultSetting,
            GetRoleDefaultSetting, SetRoleDefaultSetting,
            GetRoleLimitSetting, SetRoleLimitSetting,
            GetPermissionList, GetDomainUsedPermissionList, GetDomainPermissionUsersAndGroups,
            GetDefaultDomainName, GetDomainDefaultSettingBasedOnLinkCode,

            // domain base contracts (domain is first point of service to clients; both bulk and individual domain users)
            SetDomain, GetDomainInfo, DeleteDomain,
            SetContactInfo, DeleteContactInfo,
            SetAddressInfo, DeleteAddressInfo,
            GetDomainExternalUsers, GetDomainExternalGroups,

            /// <summary>
            /// The two registration phases are separate members, so each phase is its own context
            /// and can be permissioned on its own.
            /// </summary>
            RegisterDomain_phase1, RegisterDomain_phase2,

            // user base contracts (the people of the system)
            SetUser, DeleteUser,
            GetUserInfo, GetUserBaseInfo, GetUserFullInfo,
            MoveUserToAnotherDomain,
            AssignUserToGroup, RemoveUserFromGroup,
            AddUserPermission, RemoveUserPermission, ChangeUsersPermission,
            GetUserPermissionListForDomain,
            AddUserToDomain, ChangeUserDomainRole, RemoveUserFromDomain,

            // group base contracts (group collects and organizes users into hierarchies)
            SetGroup, DeleteGroup,
            GetGroupInfo, GetGenericGroupInfo,
            GetGroupUsersAndGroups, SetGroupUsersAndGroups,
            MoveGroupToAnotherDomain,
            AssignGroupToGroup, RemoveGroupFromGroup,
            AddGroupPermission, RemoveGroupPermission, ChangeGroupsPermission,
            AddGroupToDomain, ChangeGroupDomainRole, RemoveGroupFromDomain,

            // system base contracts (technology support)
            SetMetadata, DeleteMetadata, GetLogInfo, GetMetrics,

            // mobile device support
            SetDevice, RemoveDevice, GetUserDevices,

            /// <summary>
            /// This is the highest context value; a loop that runs from System_START to the end
            /// must stop here, or be extended when a member is appended.
            /// </summary>
            GetSystemLimits, SetSystemLimits
        };

        /// <summary>
        /// List of all logical name for Permission lists, equating to the service for which permissions will be used
        /// i.e., non-unique groupings of permissions based on service domain for viewing and management
        /// </summary>
        public enum PermissionGroupKeys
        {
            // base permission lists for the overall system
            SystemAdmin = 0, // "System Administration",

            // permission lists targeting specific main services
            Domain, // "Domain and Access Management",
            /// <summary>
            /// Groups are numbered 0 to 2 in order: SystemAdmin, Domain, User. Group records are
            /// built from these keys and take their Name from the member text.
            /// </summary>
            User, // "Personal Access Management",
        };

        /// <summary>
        /// List of detail logical permissions 
        /// </summary>
        public enum PermissionKeys
        {
            // permission list placeholder meaning no authority for resource
            DENIED_AT_ALL = 0, // "Restrict Access"

            // permission list placeholder meaning all authority for resource
            ENABLED_AT_ALL, // "Unrestricted Access"

            // permission list placeholder meaning any regular User-level access/management that cannot get/be assigned an empty set of permissions
            User_PLACEHOLDER_NoRights, 


            // System Administration Permissions
            SystemAdmin_ReadDomainDefault, // "View Domain Defaults"
            /// <summary>
            /// Values follow on from the three placeholders above: DENIED_AT_ALL is 0,
            /// ENABLED_AT_ALL is 1, User_PLACEHOLDER_NoRights is 2, so this block starts at 3 with
            /// SystemAdmin_ReadDomainDefault.
            /// </summary>
            SystemAdmin_UpdateDomainDefault, // "Change Domain Defaults"
            SystemAdmin_ReadRoleDefault, // "View Role Defaults"
            SystemAdmin_UpdateRoleDefault, // "Change Role Defaults"
            /// <summary>
            /// The ManageAnyDomain and ReadAnyDomain keys skip the domain community check, so
            /// granting them gives reach across all domains.
            /// </summary>
            SystemAdmin_ManageAnyDomain, // "Manage Any Institution" // override domain community check on activities being performed
            SystemAdmin_ReadAnyDomain, // "View Any Institution" // override domain community check on activities being performed
            // NOTE: System Admin services do NOT check/use domain limitations in object-level functionality (i.e., limitations do not override System Admin capability)

            // Domain Administration Permissions
            Domain_AuthenticateImperson, // "Impersonate" // special services to allow domain admins to authenticate/login as system admin
            Domain_ReadRoleDefault, // "View Role Defaults"
            Domain_UpdateRoleDefault, // "Change Role Defaults"
            Domain_CreateDomain, // "Register Institutions"
            Domain_ReadDomain, // "View Institutions"
            Domain_UpdateDomain, // "Change Institutions"
            Domain_DeleteDomain, // "Remove Institutions"
            Domain_ReadAddress, // "View Address Details" // underlying permissions apply to all domain contacts, including permissions regarding verification and bounce statuses
            Domain_ManageAddress, // "Manage Address Details"
            Domain_ReadContact, // "View Contact Details"
            Domain_ManageContact, // "Manage Contact Details"
            Domain_ReadDomainAdmins, // "View Institution Administrators"
            Domain_ManageDomainAdmins, // "Manage Institution Administrators"
            Domain_ReadAuthTypePolicy, // "View Regulations"
            Domain_ManageAuthTypePolicy, // "Manage Regulations"
            Domain_ReadLimitations, // "View Limitations"
            Domain_ManageLimitations, // "Manage Limitations"
            Domain_ChangeValidTo, // "Update Subscription Level"
            Domain_ChangeState, // "Change Institution State"

            /// <summary>
            /// No explicit values are set anywhere in this enum, so inserting a key mid-list shifts
            /// the number of every key below it.
            /// </summary>
            Domain_CreateUser, // "Register Users" // equating to Read user, with permission to modify state
            Domain_DeleteUser, //"Remove Users"
            Domain_DeleteStdUser,
            Domain_DeleteTmpUser,

            // User Administration Permissions
            User_ReadBaseInfoNotSelf, // "View Summary Details"
            User_UpdateBaseInfoSelf, // "Change Summary Details"
            User_UpdateBaseInfoNotSelf, // "Administer Account"

            User_ReadDetailInfoNotSelf, // "View Personal Details"
            User_UpdateDetailInfoSelf, // "Change Personal Details"
            User_UpdateDetailInfoNotSelf, // "Administer Personal Details"

            // non-individual types of information about user
            User_ReadFullInfoNotSelf, // "View All Personal Details"

            User_CreateMetadataInfoSelf, // "Create Application Details"
            User_CreateMetadataInfoNotSelf, // "Create Application Details for Account" // for admins to create users and add customizations

            User_ReadMetadataInfoSelf, // "View Application Details"
            User_ReadMetadataInfoNotSelf, // "View Application Details for Account" // for admins to read the user customizations

            User_UpdateMetadataInfoSelf, // "Update Application Details"
            User_UpdateMetadataInfoNotSelf, // "Update Application Details for Account" // for admins to update user customizations

            User_DeleteMetadataInfoSelf, // "Delete Application Details"
            User_DeleteMetadataInfoNotSelf, // "Delete Application Details for Account" // for admins to delete user customization

            /// <summary>
            /// The comment notes that when user.validto is unset the domain's validto is checked
            /// instead; that lets admins and owners set an expiry only up to the domain limit.
            /// </summary>
            User_ChangeValidTo, // "Update Expiry Date" // after modifying our enforcement in checking for user created by ALM check domain.validto if user.validto is not set; means we can allow admin/owners to set until limit on domain
            User_CanBlock, // "Block Account"
            User_CanUnblock, // "Unblock Account"

            // user limits and capabilities
            User_CanChangeMaxTmpUsers, // "Update Number of Temp Users"
            User_ReadAuthInfoNotSelf, // "View Login Methods"
            User_CanChangeAuthInfoSelf, // "View and Update Login Methods"
            User_CanChangeAuthInfoNotSelf, // "View and Update Login Methods for Account" // for admins to create users and add authentication to their accounts

            /// <summary>
            /// These Domain_ keys sit inside the User block, but their derived Name is still
            /// "Domain", because it comes from the prefix and not from the position in the list.
            /// </summary>
            Domain_CreateGroup, // "Register Groups"
            Domain_UpdateGroup, // "Change Groups"
            Domain_DeleteGroup, // "Remove Groups"

            /// <summary>
            /// Self and NotSelf are separate keys, so rights over one's own record and over other
            /// accounts are granted independently.
            /// </summary>
            User_ReadGroupInfoNotSelf, // "View Group Membership"
            User_CanChangeGroupInfoSelf, // "View and Update Group Membership"
            User_CanChangeGroupInfoNotSelf, // "View and Update Group Membership for Account" // for admins to add users to groups

            User_ReadPermissionNotSelf, // "View Permissions"
            User_CanChangePermissionSelf, // "View and Update Permissions"
            User_CanChangePermissionNotSelf, // "View and Update Permissions for Account" // for admins to change user permissions

            // types of permissions in the system related to assignments a user/group can make
            Domain_CanChangeGroupPermissionStd, // "Assign Permission for Groups"
            Domain_CanChangeGroupPermissionAdm, // "Assign Administrative Permission for Groups"

            /// <summary>
            /// Last key in the list; new keys appended after it leave every existing value
            /// unchanged.
            /// </summary>
            User_CanManageDevicesSelf,// "Manage Devices"
            User_CanManageDevicesNotSelf, // "Manage Devices for Account"
        };


        /// <summary>
        /// Enumerated list of logical service operations that may require permission; maps to ResourceContext, but is ONLY used to group the list of possible permissions into categories (a.k.a, head nouns in a model)
        /// </summary>
        public enum PermissionTypes
        {
            // authenticate resources
            AUTH = 0, LOGOUT,

            // READ == any user, READ_SELF == for personal info not available to any user
            READ, READ_SELF,

            // UPDATE == permission to change any user, UPDATE_SELF == permission for user to change personal info, not available to any user
            UPDATE, UPDATE_SELF,

            // DELETE == permission to delete any user, DELETE_SELF == permission for user remove personal info, not available to any user
            DELETE, DELETE_SELF,

            // CREATE == permission to create any user, on the same logic, no CREATE_SELF 
            CREATE, CREATE_SELF
        }
        #endregion 
    } // end of PermissionDataKeys
}
