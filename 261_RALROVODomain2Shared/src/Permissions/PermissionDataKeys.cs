/*
 * Supplies the enum keys that the permission model in this namespace is built from: operation
 * contexts, permission groups, permission keys and permission types, all nested in one class that
 * holds no state. Group and Permission take their Name from the member name through ToString, and
 * Name is part of their Equals and GetHashCode, so renaming a member changes which objects compare
 * equal. No member has an explicit value, so each value is its position in its enum counted from
 * zero. Inserting or reordering members shifts every later value and any integer form of it kept
 * or sent elsewhere.
 */
namespace RALROVO.Domain2.Shared.Permissions
{
    /// <summary>
    /// Unique keys for computable (not in memory) objects
    /// </summary>
    public class PermissionDataKeys
    {
        /// <summary>
        /// The constructor does nothing; the enums are reached through the type name, as
        /// PermissionDataKeys.PermissionKeys, without an instance.
        /// </summary>
        public PermissionDataKeys()
        {
        }

        /// <summary>
        /// Locally used objects
        /// </summary>
        public enum PermissionContext
        {
            /// <summary>
            /// As the first member, System_START has the value 0, so default(PermissionContext) and
            /// an unassigned field of this type hold it.
            /// </summary>
            System_START,
            IsChange,
            Authenticate,
            AuthenticateImperson,
            Logout,
            GetTokenInfo,
            ResetPassword_phase1,
            ResetPassword_phase2,
            GetDomainDefaultSetting,
            SetDomainDefaultSetting,
            GetRoleDefaultSetting,
            SetRoleDefaultSetting,
            GetRoleLimitSetting,
            SetRoleLimitSetting,
            GetPermissionList,
            GetDomainUsedPermissionList,
            GetDomainPermissionUsersAndGroups,
            GetDefaultDomainName,
            GetDomainDefaultSettingBasedOnLinkCode,
            SetDomain,
            GetDomainInfo,
            DeleteDomain,
            SetContactInfo,
            DeleteContactInfo,
            SetAddressInfo,
            DeleteAddressInfo,
            GetDomainExternalUsers,
            GetDomainExternalUsersVer2,
            GetDomainExternalGroups,
            RegisterDomain_phase1,
            RegisterDomain_phase2,
            SetUser,
            DeleteUser,
            GetUserInfo,
            GetUserBaseInfo,
            GetUserFullInfo,
            MoveUserToAnotherDomain,
            AssignUserToGroup,
            RemoveUserFromGroup,
            AddUserPermission,
            RemoveUserPermission,
            ChangeUsersPermission,
            GetUserPermissionListForDomain,
            AddUserToDomain,
            ChangeUserDomainRole,
            RemoveUserFromDomain,
            SetGroup,
            DeleteGroup,
            GetGroupInfo,
            GetGenericGroupInfo,
            GetGroupUsersAndGroups,
            SetGroupUsersAndGroups,
            MoveGroupToAnotherDomain,
            AssignGroupToGroup,
            RemoveGroupFromGroup,
            AddGroupPermission,
            RemoveGroupPermission,
            ChangeGroupsPermission,
            AddGroupToDomain,
            ChangeGroupDomainRole,
            RemoveGroupFromDomain,
            SetMetadata,
            DeleteMetadata,
            GetLogInfo,
            GetMetrics,
            SetDevice,
            RemoveDevice,
            GetUserDevices,
            GetSystemLimits,
            SetSystemLimits,
            // Names the ASP.NET Core generation uses with no operation of this list behind them (406_RALROVONetCoreDomain2HostControl/Domain2Names-joins.md): no permission relation names them, so they grant nothing
            UPDATE_USER_PASSWORD,
            UPDATE_USER_INFO,
            UPDATE_USER_PERM,
            ChangePasswordAfter1stLogin,
            ViewOven,
            PMC_NONE,
            PMC_DOMAIN_LOW_PERMANENTLY_DELETE_OLD_ONES,
            PMC_USER_LOW,
            PMC_USER_MEDIUM,
            PMC_USER_HIGH,
            PMC_USER_SUPER,
            PMC_USER_MEDIUM_CRATE_WITHOUT_PASS,
            PMC_USER_LOW_UPDATE_GROUP,
            PMC_USER_LOW_OWNER,
            PMC_USER_SUDO,
            PMC_USER_GET_DETAIL,
            PMC_USER_HIGH_DIFF_SUPER_ADMIN,
            PMC_USER_HIGH_UPDATE_EVERYTHING,
            PMC_USER_SUPER_ADMIN_CREATE,
            PMC_USER_LOW_METADATA,
            PMC_GROUP_LOW,
            PMC_GROUP_LOW_UPDATE,
            PMC_GROUP_LOW_UPDATE_GROUP_WITHOUT_PARENT,
            PMC_GROUP_GET_DETAIL,
            PMC_GROUP_LOW_UPDATE_PARENT,
            PMC_GROUP_UPDATE_ANY_GROUP,
            PMC_GROUP_ADD_ANY_GROUP_TO_GROUP,
            PMC_GROUP_DELETE_ANY_GROUP_FROM_GROUP,
            PMC_GROUP_HIGH,
            /// <summary>
            /// The DMC_ members follow the PMC_GROUP_ run with no gap, so DMC_DOMAIN_ADMIN is 99
            /// and the last member, PMC_APPLICATION_SUPER, is 108.
            /// </summary>
            DMC_DOMAIN_ADMIN,
            DMC_DOMAIN_ADMIN_SUDO,
            DMC_SYSTEM_ADMIN,
            DMC_SYSTEM_ADMIN_SUDO,
            /// <summary>
            /// Shares its suffix with PMC_DOMAIN_LOW_PERMANENTLY_DELETE_OLD_ONES but is a separate
            /// member, 103 against 76, so the two never compare equal and never give the same name.
            /// </summary>
            DMC_DOMAIN_LOW_PERMANENTLY_DELETE_OLD_ONES,
            DMC_SYSTEM_ADMIN_LOW,
            PMC_APPLICATION_LOW,
            PMC_APPLICATION_MEDIUM,
            PMC_APPLICATION_HIGH,
            PMC_APPLICATION_SUPER,
        }; // PermissionContext

        /// <summary>
        /// Groups of permissions
        /// </summary>
        public enum PermissionGroupKeys
        {
            /// <summary>
            /// Group copies its key's member name into Name, so a group built from SystemAdmin is
            /// named "SystemAdmin". Group.Equals also checks Guid, so two groups with this key but
            /// different Guids are not equal. SystemAdmin is 0 and therefore the default of this
            /// enum.
            /// </summary>
            SystemAdmin,
            Domain,
            User,
            // the group names the domain wrapper client 350 compares with
            PermWithDomain,
            Global,
        } // PermissionGroupKeys

        /// <summary>
        /// Known permissions
        /// </summary>
        public enum PermissionKeys
        {
            /// <summary>
            /// Value 0, so an unassigned PermissionKeys is EXTERNAL_AppPermission. The Permission
            /// constructor treats this key alone specially: it stores externalAppPermissionKey and
            /// uses it as Name instead of the member name, so all external permissions share this
            /// Key and are told apart by Name, Guid and AppName.
            /// </summary>
            EXTERNAL_AppPermission,
            DENIED_AT_ALL,
            ENABLED_AT_ALL,

            // DS
            User_PLACEHOLDER_NoRights,
            SystemAdmin_ReadDomainDefault,
            SystemAdmin_UpdateDomainDefault,
            SystemAdmin_ReadRoleDefault,
            SystemAdmin_UpdateRoleDefault,
            SystemAdmin_ManageAnyDomain,
            SystemAdmin_ReadAnyDomain,
            SystemAdmin_AuthenticateImperson,
            Domain_AuthenticateImperson,
            Domain_ReadRoleDefault,
            Domain_UpdateRoleDefault,
            Domain_CreateDomain,
            Domain_ReadDomain,
            Domain_UpdateDomain,
            Domain_DeleteDomain,
            Domain_ReadAddress,
            Domain_ManageAddress,
            Domain_ReadContact,
            Domain_ManageContact,
            Domain_ReadDomainAdmins,
            Domain_ManageDomainAdmins,
            Domain_ReadAuthTypePolicy,
            Domain_ManageAuthTypePolicy,
            Domain_ReadLimitations,
            Domain_ManageLimitations,
            Domain_ChangeValidTo,
            Domain_ChangeState,
            Domain_CreateUser,
            Domain_DeleteUser,
            Domain_DeleteStdUser,
            Domain_DeleteTmpUser,
            User_ReadBaseInfoNotSelf,
            User_UpdateBaseInfoSelf,
            User_UpdateBaseInfoNotSelf,
            User_ReadDetailInfoNotSelf,
            User_UpdateDetailInfoSelf,
            User_UpdateDetailInfoNotSelf,
            User_ReadFullInfoNotSelf,
            User_CreateMetadataInfoSelf,
            User_CreateMetadataInfoNotSelf,
            User_ReadMetadataInfoSelf,
            User_ReadMetadataInfoNotSelf,
            User_UpdateMetadataInfoSelf,
            User_UpdateMetadataInfoNotSelf,
            User_DeleteMetadataInfoSelf,
            User_DeleteMetadataInfoNotSelf,
            User_ChangeValidTo,
            User_CanBlock,
            User_CanUnblock,
            User_CanChangeMaxTmpUsers,
            User_ReadAuthInfoNotSelf,
            User_CanChangeAuthInfoSelf,
            User_CanChangeAuthInfoNotSelf,
            Domain_CreateGroup,
            Domain_UpdateGroup,
            Domain_DeleteGroup,
            User_ReadGroupInfoNotSelf,
            User_CanChangeGroupInfoSelf,
            User_CanChangeGroupInfoNotSelf,
            User_ReadPermissionNotSelf,
            User_CanChangePermissionSelf,
            User_CanChangePermissionNotSelf,
            Domain_CanChangeGroupPermissionStd,
            Domain_CanChangeGroupPermissionAdm,

            // Devices
            User_CanManageDevicesSelf,
            User_CanManageDevicesNotSelf,
            // Keys the ASP.NET Core generation names with no permission here (406_RALROVONetCoreDomain2HostControl/Domain2Names-joins.md): no table row and no GUID, so GetPermission finds none and they grant nothing
            DS_USERS_RANDOM_IMPERSON,
            DS_DATA_USERS_Read,
            DS_DATA_USERS_Write,
            DS_DATA_ITEMS_Read,
            SpecialRes_HasAdministrativeAccess,
            Domain_AUTH_UserAccess,
            Domain_AUTH_GroupAccess,
            Domain_AUTH_EmployeesAccess,
            Domain_AUTH_ExclRes,
            Domain_DOMA_ExclRes,
            Domain_PERM_ApplicationAccess,
            Domain_PERM_ExclRes,
            Domain_STATSSRV_ExclRes,
        }; // PermissionKeys

        /// <summary>
        /// Well known permission types
        /// </summary>
        public enum PermissionTypes
        {
            /// <summary>
            /// AUTH is 0 and so the default of PermissionTypes; LOGOUT is 1.
            /// </summary>
            AUTH,
            LOGOUT,

            /// <summary>
            /// READ through CREATE_SELF form four pairs in which the base type is even and its
            /// _SELF form is the next odd value, from READ 2 and READ_SELF 3 to CREATE 8 and
            /// CREATE_SELF 9. A member added above them breaks that alignment.
            /// </summary>
            READ,
            READ_SELF,

            UPDATE,
            UPDATE_SELF,

            DELETE,
            DELETE_SELF,

            CREATE,
            CREATE_SELF,

            // no pair: SCHEMA reads and loads values without a permission check, PLACEHOLDER_NoRights grants nothing
            SCHEMA,
            PLACEHOLDER_NoRights,
            // Type names the ASP.NET Core generation compares with DeterminePermissionType's result or only audits, with no counterpart here (406_RALROVONetCoreDomain2HostControl/Domain2Names-joins.md): no relation names them, DeterminePermissionType never gives them
            Organisationsbezogen,
            Context,
            PermitReadWrite,
            PermitReadOnly,
            PERMISSION_DOMAIN,
            NotPermitted,
        } // PermissionTypes

    } // PermissionDataKeys
} // RALROVO.Domain2.Shared.Permissions
