namespace RALROVO.Domain2.Shared.Api.Constants
{
    /// <summary>
    /// DS2 engine API virtual directories.
    /// </summary>
    public static class EngineApiConstants
    {
        /// <summary>
        /// Command virtual directory for checking of accessibility of the engine.
        /// </summary>
        public const string PingRelativeUri = @"/admin/json/ping";
        /// <summary>
        /// Command virtual directory for checking whether data change occured in the domain or not.
        /// </summary>
        public const string GetIsChangeRelativeUri = @"/admin/json/get/isChange";
        /// <summary>
        /// Command virtual directory for authentication (creation of session token) and for password change.
        /// </summary>
        public const string AuthenticateRelativeUri = @"/admin/json/get/authenticate";
        /// <summary>
        /// Command virtual directory for authentication with impersonate user.
        /// </summary>
        public const string AuthenticateImpersonRelativeUri = @"/admin/json/get/authenticateImperson";
        /// <summary>
        /// Command virtual directory for logout (deleting of session token).
        /// </summary>
        public const string LogoutRelativeUri = @"/admin/json/get/logout";
        /// <summary>
        /// Command virtual directory for obtaining user information which authenticated by the token.
        /// </summary>
        public const string GetTokenInfoRelativeUri = @"/admin/json/get/tokenInfo";
        /// <summary>
        /// Command virtual directory for obtaining information about users who authenticated by the token.
        /// </summary>
        public const string GetBatchTokenInfoRelativeUri = @"/admin/json/get/batchTokenInfo";
        /// <summary>
        /// Command virtual directory for reseting password : phase I - select security question and answer.
        /// </summary>
        public const string ResetPassword_phase1_RelativeUri = @"/admin/json/set/resetPassword_phase1";
        /// <summary>
        /// Command virtual directory for reseting password : phase II - answering security question and creation of token for password change.
        /// </summary>
        public const string ResetPassword_phase2_RelativeUri = @"/admin/json/set/resetPassword_phase2";

        /// <summary>
        /// Command virtual directory for obtaining information about the domain.
        /// </summary>
        public const string GetDomainInfoRelativeUri = @"/admin/json/get/domain";
        /// <summary>
        /// Command virtual directory for creating or editing of the domain.
        /// </summary>
        public const string SetDomainRelativeUri = @"/admin/json/set/domain";
        /// <summary>
        /// Command virtual directory for deleting of the domain.
        /// </summary>
        public const string DeleteDomainRelativeUri = @"/admin/json/delete/domain";
        /// <summary>
        /// Command virtual directory for creating or editing of contact information in the domain.
        /// </summary>
        public const string SetContactInfoRelativeUri = @"/admin/json/set/contact";
        /// <summary>
        /// Command virtual directory for deleting of contact information in the domain.
        /// </summary>
        public const string DeleteContactInfoRelativeUri = @"/admin/json/delete/contact";
        /// <summary>
        /// Command virtual directory for creating or editing of address information in the domain.
        /// </summary>
        public const string SetAddressInfoRelativeUri = @"/admin/json/set/address";
        /// <summary>
        /// Command virtual directory for deleting of address information in the domain.
        /// </summary>
        public const string DeleteAddressInfoRelativeUri = @"/admin/json/delete/address";

        /// <summary>
        /// Command virtual directory for obtaining default settings for the domain.
        /// </summary>
        public const string GetDomainDefaultSettingRelativeUri = @"/admin/json/get/domainDefaultSetting";
        /// <summary>
        /// Command virtual directory for editing default settings for the domain.
        /// </summary>
        public const string SetDomainDefaultSettingRelativeUri = @"/admin/json/set/domainDefaultSetting";
        /// <summary>
        /// Command virtual directory for obtaining list of users from another domain which have right to log him/herself to the domain.
        /// </summary>
        public const string GetDomainExternalUsersRelativeUri = @"/admin/json/get/domainExternalUsers";
        /// <summary>
        /// Command virtual directory for obtaining list of users from another domain which have right to log him/herself to the domain - version 2.
        /// </summary>
        public const string GetDomainExternalUsersVer2RelativeUri = @"/admin/json/get/domainExternalUsersVer2";
        /// <summary>
        /// Command virtual directory for obtaining list of users from another domain whose group squad consists of one or more users of the domain.
        /// </summary>
        public const string GetDomainExternalGroupsRelativeUri = @"/admin/json/get/domainExternalGroups";
        /// <summary>
        /// Command virtual directory for obtaining list of domain users and groups which have rights to select for assigning of permission.
        /// </summary>
        public const string GetDomainUsedPermissionListRelativeUri = @"/admin/json/get/domainUsedPermissionList";
        /// <summary>
        /// Command virtual directory for obtaining list of users and groups squads which have any permission associated with the domain.
        /// </summary>
        public const string GetDomainPermissionUsersAndGroupsRelativeUri = @"/admin/json/get/domainPermissionUsersAndGroups";
        /// <summary>
        /// Command virtual directory for obtaining default domain name.
        /// </summary>
        public const string GetDefaultDomainNameRealtiveUri = @"/admin/json/get/defaultDomainName";
        /// <summary>
        /// Command virtual directory for obtaining domain default setting based on registration link code - for domain where no session exists.
        /// </summary>
        public const string GetDomainDefaultSettingBasedOnLinkCodeRelativeUri = @"/admin/json/get/domainDefaultSettingBasedOnLinkCode";
        /// <summary>
        /// Command virtual directory for registering user to the domain - phase I - select security question and answer.
        /// </summary>
        public const string RegisterDomain_phase1_RelativeUri = @"/admin/json/set/registerDomain_phase1";
        /// <summary>
        /// Command virtual directory for registering user to the domain - phase II - answering security question.
        /// </summary>
        public const string RegisterDomain_phase2_RelativeUri = @"/admin/json/set/registerDomain_phase2";

        /// <summary>
        /// Command virtual directory for obtaining basic information about specific user.
        /// </summary>
        public const string GetUserBaseInfoRelativeUri = @"/admin/json/get/user";
        /// <summary>
        /// Command virtual directory for obtaining full information about specific user - basic information, domains and permission.
        /// </summary>
        public const string GetUserFullInfoRelativeUri = @"/admin/json/get/userFull";
        /// <summary>
        /// Command virtual directory for creating or editing specific user's information.
        /// </summary>
        public const string SetUserRelativeUri = @"/admin/json/set/user";
        /// <summary>
        /// Command virtual directory for deleting specific user.
        /// </summary>
        public const string DeleteUserRelativeUri = @"/admin/json/delete/user";
        /// <summary>
        /// Command virtual directory for creating or editing user's custom information - metadata.
        /// </summary>
        public const string SetMetadataRelativeUri = @"/admin/json/set/metadata";
        /// <summary>
        /// Command virtual directory for deleting user's custom information - metadata.
        /// </summary>
        public const string DeleteMetadataRelativeUri = @"/admin/json/delete/metadata";
        /// <summary>
        /// Command virtual directory for moving user to another domain.
        /// </summary>
        public const string MoveUserToAnotherDomainRelativeUri = @"/admin/json/set/moveUserToAnotherDomain";
        /// <summary>
        /// Command virtual directory for assigning user to another erorup/group/squad membership.
        /// </summary>
        public const string AssignUserToGroupRelativeUri = @"/admin/json/set/assignUserToGroup";
        /// <summary>
        /// Command virtual directory for removing user from group/squad memebership.
        /// </summary>
        public const string RemoveUserFromGroupRelativeUri = @"/admin/json/set/removeUserFromGroup";
        /// <summary>
        /// Command virtual directory for adding permission to user.
        /// </summary>
        public const string AddUserPermissionRelativeUri = @"/admin/json/set/addUserPermission";
        /// <summary>
        /// Command virtual directory for removing permission from user.
        /// </summary>
        public const string RemoveUserPermissionRelativeUri = @"/admin/json/set/removeUserPermission";
        /// <summary>
        /// Command virtual directory for changing permission settings for specific user.
        /// </summary>
        public const string ChangeUsersPermissionRelativeUri = @"/admin/json/set/changeUsersPermission";
        /// <summary>
        /// Command virtual directory for getting permission settings for user based on context - from domain.
        /// </summary>
        public const string GetUserPermissionListForDomainRelativeUri = @"/admin/json/get/userPermissionListForDomain";
        /// <summary>
        /// Command virtual directory for adding of user to domain and creating or editing user's domain role.
        /// </summary>
        public const string AddUserToDomainRelativeUri = @"/admin/json/set/addUserToDomain";
        /// <summary>
        /// Command virtual directory for changing specific user's domain role.
        /// </summary>
        public const string ChangeUserDomainRoleRelativeUri = @"/admin/json/set/changeUserDomainRole";
        /// <summary>
        /// Command virtual directory for removing user from domain.
        /// </summary>
        public const string RemoveUserFromDomainRelativeUri = @"/admin/json/set/removeUserFromDomain";
        /// <summary>
        /// Command virtual directory for adding of group (eg.: squad) to domain and creating or editing the group's domain role.
        /// </summary>
        public const string AddGroupToDomainRelativeUri = @"/admin/json/set/addGroupToDomain";
        /// <summary>
        /// Command virtual directory for changing the group's domain role.
        /// </summary>
        public const string ChangeGroupDomainRoleRelativeUri = @"/admin/json/set/changeGroupDomainRole";
        /// <summary>
        /// Command virtual directory for removing of group (eg.: squad) from domain.
        /// </summary>
        public const string RemoveGroupFromDomainRelativeUri = @"/admin/json/set/removeGroupFromDomain";

        /// <summary>
        /// Command virtual directory for obtaining information about group (eg: eroup, squad) from DS2.
        /// </summary>
        public const string GetGroupInfoRelativeUri = @"/admin/json/get/group";
        /// <summary>
        /// Command virtual directory for creating or editing group (eg: eroup, squad) in DS2.
        /// </summary>
        public const string SetGroupRelativeUri = @"/admin/json/set/group";
        /// <summary>
        /// Command virtual directory for deleting group (eg: eroup, squad) from DS2.
        /// </summary>
        public const string DeleteGroupRelativeUri = @"/admin/json/delete/group";
        /// <summary>
        /// Command virtual directory for getting list of users and groups squads which are connected to specific group from DS2.
        /// </summary>
        public const string GetGroupUsersAndGroupsRelativeUri = @"/admin/json/get/groupUsersAndGroups";
        /// <summary>
        /// Command virtual directory for adding or reoving users and groups squads from specific group in DS2.
        /// </summary>
        public const string SetGroupUsersAndGroupsRelativeUri = @"/admin/json/set/groupUsersAndGroups";
        /// <summary>
        /// Command virtual directory for moving group to another domain.
        /// </summary>
        public const string MoveGroupToAnotherDomainRelativeUri = @"/admin/json/set/moveGroupToAnotherDomain";
        /// <summary>
        /// Command virtual directory for assigning group to another parent group.
        /// </summary>
        public const string AssignGroupToGroupRelativeUri = @"/admin/json/set/assignGroupToGroup";
        /// <summary>
        /// Command virtual directory for removing group from parent group.
        /// </summary>
        public const string RemoveGroupFromGroupRelativeUri = @"/admin/json/set/removeGroupFromGroup";
        /// <summary>
        /// Command virtual directory for adding permission to group (eg.: squad, or eroup etc.).
        /// </summary>
        public const string AddGroupPermissionRelativeUri = @"/admin/json/set/addGroupPermission";
        /// <summary>
        /// Command virtual directory for removing permission from group (eg.: squad, or eroup etc.).
        /// </summary>
        public const string RemoveGroupPermissionRelativeUri = @"/admin/json/set/removeGroupPermission";
        /// <summary>
        /// Command virtual directory for changing permission setting for specific group (eg.: squad, or eroup etc.).
        /// </summary>
        public const string ChangeGroupsPermissionRelativeUri = @"/admin/json/set/changeGroupsPermission";

        /// <summary>
        /// Command virtual directory for getting default domain role setting.
        /// </summary>
        public const string GetRoleDefaultSettingRelativeUri = @"/admin/json/get/roleDefaultSetting";
        /// <summary>
        /// Command virtual directory for editing default domain role settings.
        /// </summary>
        public const string SetRoleDefaultSettingRelativeUri = @"/admin/json/set/roleDefaultSetting";
        /// <summary>
        /// Command virtual directory for getting domain role limit setting.
        /// </summary>
        public const string GetRoleLimitSettingRelativeUri = @"/admin/json/get/roleLimitSetting";
        /// <summary>
        /// Command virtual directory for editing default domain role limit settings.
        /// </summary>
        public const string SetRoleLimitSettingRelativeUri = @"/admin/json/set/roleLimitSetting";
        /// <summary>
        /// Command virtual directory for getting of permission list.
        /// </summary>
        public const string GetPermissionListRelativeUri = @"/admin/json/get/permissionList";

        /// <summary>
        /// Command virtual directory for editing the device flag in DS2.
        /// </summary>
        public const string SetDeviceRelativeUri = @"/admin/json/set/device";
        /// <summary>
        /// Command virtual directory for deleting the device flag from DS2.
        /// </summary>
        public const string DeleteDeviceRelativeUri = @"/admin/json/delete/device";
        /// <summary>
        /// Command virtual directory for getting list of user's device flags from DS2.
        /// </summary>
        public const string GetUserDevicesRelativeUri = @"/admin/json/get/userDevices";

        /// <summary>
        /// Command virtual directory for getting of system limits (eg.: default server locale, time out settings)
        /// </summary>
        public const string GetSystemLimitsRelativeUri = @"/admin/json/get/systemLimits";
        /// <summary>
        /// Command virtual directory for editing of system limits (eg.: default server locale, time out settings)
        /// </summary>
        public const string SetSystemLimitsRelativeUri = @"/admin/json/set/systemLimits";

    }
}
