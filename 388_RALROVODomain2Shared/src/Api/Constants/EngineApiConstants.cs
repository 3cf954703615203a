/*
 * Holds the relative URI paths of an engine's JSON admin API as string constants, grouped by
 * region into authentication, domains, users, groups, roles, permissions, devices and system
 * limits. Every path starts with /admin/json/, and all but the ping path then carry a get, set or
 * delete segment before the resource name. A caller joins one of these paths to a base address to
 * form a request URL. The class holds no state and needs no call order.
 */
namespace RALROVO.Domain2.Shared.Api.Constants
{
    /// <summary>
    /// Because the members are const rather than static readonly, each value is copied into any
    /// assembly that uses it at compile time, so changing a path here has no effect in another
    /// assembly until that assembly is rebuilt.
    /// </summary>
    public static class EngineApiConstants
    {
        #region Authenticate

        /// <summary>
        /// The only path with no get, set or delete segment; it sits directly under /admin/json/.
        /// </summary>
        public const string PingRelativeUri = @"/admin/json/ping";
        public const string GetIsChangeRelativeUri = @"/admin/json/get/isChange";

        /// <summary>
        /// Both authentication paths go under get and differ only in the last segment, authenticate
        /// versus authenticateImperson.
        /// </summary>
        public const string AuthenticateRelativeUri = @"/admin/json/get/authenticate";
        public const string AuthenticateImpersonRelativeUri = @"/admin/json/get/authenticateImperson";

        /// <summary>
        /// Logout and token info are both read-style paths under get, not set or delete.
        /// </summary>
        public const string LogoutRelativeUri = @"/admin/json/get/logout";
        public const string GetTokenInfoRelativeUri = @"/admin/json/get/tokenInfo";

        /// <summary>
        /// The two reset-password phases are separate set paths that differ only in the _phase1 or
        /// _phase2 suffix, which each constant name mirrors.
        /// </summary>
        public const string ResetPassword_phase1_RelativeUri = @"/admin/json/set/resetPassword_phase1";
        public const string ResetPassword_phase2_RelativeUri = @"/admin/json/set/resetPassword_phase2";
        #endregion //Authenticate


        #region Domain

        /// <summary>
        /// Domain paths share the final segment domain under get, set and delete, so only the verb
        /// segment picks the operation; user and group follow the same pattern, while contact and
        /// address have only set and delete.
        /// </summary>
        public const string GetDomainInfoRelativeUri = @"/admin/json/get/domain";
        public const string SetDomainRelativeUri = @"/admin/json/set/domain";
        public const string DeleteDomainRelativeUri = @"/admin/json/delete/domain";

        public const string SetContactInfoRelativeUri = @"/admin/json/set/contact";
        public const string DeleteContactInfoRelativeUri = @"/admin/json/delete/contact";

        public const string SetAddressInfoRelativeUri = @"/admin/json/set/address";
        public const string DeleteAddressInfoRelativeUri = @"/admin/json/delete/address";

        public const string GetDomainDefaultSettingRelativeUri = @"/admin/json/get/domainDefaultSetting";
        public const string SetDomainDefaultSettingRelativeUri = @"/admin/json/set/domainDefaultSetting";

        public const string GetDomainExternalUsersRelativeUri = @"/admin/json/get/domainExternalUsers";
        public const string GetDomainExternalGroupsRelativeUri = @"/admin/json/get/domainExternalGroups";

        public const string GetDomainUsedPermissionListRelativeUri = @"/admin/json/get/domainUsedPermissionList";
        public const string GetDomainPermissionUsersAndGroupsRelativeUri = @"/admin/json/get/domainPermissionUsersAndGroups";

        public const string GetDefaultDomainNameRealtiveUri = @"/admin/json/get/defaultDomainName";
        public const string GetDomainDefaultSettingBasedOnLinkCodeRelativeUri = @"/admin/json/get/domainDefaultSettingBasedOnLinkCode";

        /// <summary>
        /// Registration uses the same two-path phase scheme as password reset, both under set.
        /// </summary>
        public const string RegisterDomain_phase1_RelativeUri = @"/admin/json/set/registerDomain_phase1";
        public const string RegisterDomain_phase2_RelativeUri = @"/admin/json/set/registerDomain_phase2";

        #endregion //Domain


        #region User

        /// <summary>
        /// Base and full user info are separate get paths, user and userFull, while writes and
        /// deletes share the single user segment.
        /// </summary>
        public const string GetUserBaseInfoRelativeUri = @"/admin/json/get/user";
        public const string GetUserFullInfoRelativeUri = @"/admin/json/get/userFull";
        public const string SetUserRelativeUri = @"/admin/json/set/user";
        public const string DeleteUserRelativeUri = @"/admin/json/delete/user";

        public const string SetMetadataRelativeUri = @"/admin/json/set/metadata";
        public const string DeleteMetadataRelativeUri = @"/admin/json/delete/metadata";

        #endregion //User


        #region Domain/User

        /// <summary>
        /// Moving a user between domains is a set operation; groups have their own matching path in
        /// the Group region.
        /// </summary>
        public const string MoveUserToAnotherDomainRelativeUri = @"/admin/json/set/moveUserToAnotherDomain";

        public const string AssignUserToGroupRelativeUri = @"/admin/json/set/assignUserToGroup";
        public const string RemoveUserFromGroupRelativeUri = @"/admin/json/set/removeUserFromGroup";

        public const string AddUserPermissionRelativeUri = @"/admin/json/set/addUserPermission";
        public const string RemoveUserPermissionRelativeUri = @"/admin/json/set/removeUserPermission";
        public const string ChangeUsersPermissionRelativeUri = @"/admin/json/set/changeUsersPermission";
        /// <summary>
        /// The only read path in this region; every other path here goes under set, including
        /// removals, which do not use the delete segment.
        /// </summary>
        public const string GetUserPermissionListForDomainRelativeUri = @"/admin/json/get/userPermissionListForDomain";

        public const string AddUserToDomainRelativeUri = @"/admin/json/set/addUserToDomain";
        public const string ChangeUserDomainRoleRelativeUri = @"/admin/json/set/changeUserDomainRole";
        public const string RemoveUserFromDomainRelativeUri = @"/admin/json/set/removeUserFromDomain";

        #endregion //Domain/User


        #region Group

        public const string AddGroupToDomainRelativeUri = @"/admin/json/set/addGroupToDomain";
        public const string ChangeGroupDomainRoleRelativeUri = @"/admin/json/set/changeGroupDomainRole";
        public const string RemoveGroupFromDomainRelativeUri = @"/admin/json/set/removeGroupFromDomain";

        public const string GetGroupInfoRelativeUri = @"/admin/json/get/group";
        public const string SetGroupRelativeUri = @"/admin/json/set/group";
        public const string DeleteGroupRelativeUri = @"/admin/json/delete/group";

        /// <summary>
        /// Group membership is read and written at the same final segment, groupUsersAndGroups,
        /// with get and set as the only verbs.
        /// </summary>
        public const string GetGroupUsersAndGroupsRelativeUri = @"/admin/json/get/groupUsersAndGroups";
        public const string SetGroupUsersAndGroupsRelativeUri = @"/admin/json/set/groupUsersAndGroups";

        public const string MoveGroupToAnotherDomainRelativeUri = @"/admin/json/set/moveGroupToAnotherDomain";

        public const string AssignGroupToGroupRelativeUri = @"/admin/json/set/assignGroupToGroup";
        public const string RemoveGroupFromGroupRelativeUri = @"/admin/json/set/removeGroupFromGroup";

        public const string AddGroupPermissionRelativeUri = @"/admin/json/set/addGroupPermission";
        public const string RemoveGroupPermissionRelativeUri = @"/admin/json/set/removeGroupPermission";
        public const string ChangeGroupsPermissionRelativeUri = @"/admin/json/set/changeGroupsPermission";
        #endregion //Group


        #region Role

        /// <summary>
        /// Role default and limit settings each come as a get/set pair with no delete path.
        /// </summary>
        public const string GetRoleDefaultSettingRelativeUri = @"/admin/json/get/roleDefaultSetting";
        public const string SetRoleDefaultSettingRelativeUri = @"/admin/json/set/roleDefaultSetting";

        public const string GetRoleLimitSettingRelativeUri = @"/admin/json/get/roleLimitSetting";
        public const string SetRoleLimitSettingRelativeUri = @"/admin/json/set/roleLimitSetting";

        #endregion //Role

        #region Permission

        /// <summary>
        /// The permission list is read-only here: there is a get path and no set or delete path.
        /// </summary>
        public const string GetPermissionListRelativeUri = @"/admin/json/get/permissionList";

        #endregion //Permission

        #region User device

        public const string SetDeviceRelativeUri = @"/admin/json/set/device";
        public const string DeleteDeviceRelativeUri = @"/admin/json/delete/device";
        /// <summary>
        /// Reading devices uses userDevices, a different final segment from the device segment used
        /// to write and delete.
        /// </summary>
        public const string GetUserDevicesRelativeUri = @"/admin/json/get/userDevices";

        #endregion //User device

        #region LIC

        /// <summary>
        /// System limits form a get/set pair with the same final segment and no delete path.
        /// </summary>
        public const string GetSystemLimitsRelativeUri = @"/admin/json/get/systemLimits";
        public const string SetSystemLimitsRelativeUri = @"/admin/json/set/systemLimits";

        #endregion //LIC
    }
}
