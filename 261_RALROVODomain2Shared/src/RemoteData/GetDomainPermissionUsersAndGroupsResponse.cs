/*
 * Carries four result sets (users, groups, external users and external groups), each held as an
 * array of key/value lists rather than as typed objects. Every set has a raw getter that returns
 * the stored array, a getter that converts it back through MessageBaseHelpers.UnwrapKVData, and a
 * getter that converts it through UnwrapKVData_CheckPermission for a given user and permission
 * type. Every set also has setters that build it with WrapKVData or WrapKVData_CheckPermission.
 * The arrays are internal, so code outside this assembly reaches them only through these methods.
 * Each getter returns null while its array is null, and each setter replaces the whole array.
 */
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetDomainPermissionUsersAndGroupsResponse : ResponseMessageBase
    {
        /// <summary>不要直接使用，使用下列的Set&Get方法。</summary>
        internal List<KeyValuePair<string, object>>[/*维数*/] UserInfo { get; set; }
        /// <summary>不要直接使用，使用下列的Set&Get方法。</summary>
        internal List<KeyValuePair<string, object>>[/*维数*/] GroupInfo { get; set; }
        /// <summary>不要直接使用，使用下列的Set&Get方法。</summary>
        internal List<KeyValuePair<string, object>>[/*维数*/] ExternalUserInfo { get; set; }
        /// <summary>不要直接使用，使用下列的Set&Get方法。</summary>
        internal List<KeyValuePair<string, object>>[/*维数*/] ExternalGroupInfo { get; set; }

        public GetDomainPermissionUsersAndGroupsResponse()
            : base()
        {
        }

        /// <summary>
        /// Shallow copy: the four arrays are shared by reference with otherResp, so editing a list
        /// inside one response shows in the other, while a later Set on either only reassigns its
        /// own property.
        /// </summary>
        public GetDomainPermissionUsersAndGroupsResponse(GetDomainPermissionUsersAndGroupsResponse otherResp)
            : base(otherResp)
        {
            this.UserInfo = otherResp.UserInfo;
            this.GroupInfo = otherResp.GroupInfo;
            this.ExternalUserInfo = otherResp.ExternalUserInfo;
            this.ExternalGroupInfo = otherResp.ExternalGroupInfo;
        }
        #region UserInfo

        /// <summary>给ClientTaskManager使用的，不要对OpenAPI软件开放</summary>
        public List<KeyValuePair<string, object>>[/*维数*/] GetUserInfoRaw()
        {
            // Returns the stored array itself, not a copy, so changes the caller makes to it
            // change this response.
            return this.UserInfo;
        }

        /// <summary>可以获得CurUser有权限查看的UserInfo</summary>
        public UserInfoBase[] GetUserInfo_CheckPermission(
            UserInfoBase user, PermissionTypes type,
            PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // Only a null array skips the helper and yields null; an empty array is still passed
            // on.
            if (this.UserInfo != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<UserInfoBase>(
                    this.UserInfo, user, type,
                    context, domainObjectOwner, userObjectOwner);
            return null;
        }

        /// <summary>一般情况下，调用GetUserInfo_CheckPermission查询当前用户有权查看的所有UserInfo</summary>
        public UserInfoBase[] GetUserInfo(
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            // No user or permission type is available here to pass on; forceAllKeys, true by
            // default, and both owner Guids go to UnwrapKVData unchanged.
            if (this.UserInfo != null)
                return MessageBaseHelpers.UnwrapKVData<UserInfoBase>(
                    this.UserInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }

        /// <summary>
        /// 不要对OpenAPI软件开放；
        /// 仅设置当前用户有权查看的UserInfo；
        /// 该方法需要访问数据库。
        /// </summary>
        public void SetUserInfo_CheckPermission(UserInfoBase[] userInfo, UserInfoBase authUser, PermissionTypes type, out bool filledPartly,
            PermissionContext? context = null)
        {
            // filledPartly is handed to the helper as an out argument, which the helper must
            // assign, so the caller receives the helper's value rather than this false.
            filledPartly = false;
            // There is no null guard on this side, so a null userInfo reaches the helper, and
            // whatever it returns replaces the previous user set.
            this.UserInfo = MessageBaseHelpers.WrapKVData_CheckPermission<UserInfoBase>(
                userInfo, authUser, type, out filledPartly, context, true);
        }

        public void SetUserInfo(UserInfoBase[] userInfo)
        {
            // Same wrapping without a user or permission type; the trailing true is the same
            // argument the checked setter passes.
            this.UserInfo = MessageBaseHelpers.WrapKVData<UserInfoBase>(userInfo, true);
        }
        #endregion

        #region GroupInfo

        /// <summary>给ClientTaskManager使用的，不要对OpenAPI软件开放</summary>
        public List<KeyValuePair<string, object>>[/*维数*/] GetGroupInfoRaw()
        {
            // Returns the live group array, as GetUserInfoRaw does for users.
            return this.GroupInfo;
        }

        /// <summary>可以获得CurUser有权限查看的GroupInfo</summary>
        public GroupInfo[] GetGroupInfo_CheckPermission(
            UserInfoBase user, PermissionTypes type,
            PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // Same guard and checked helper as the user set, with records typed as GroupInfo.
            if (this.GroupInfo != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<GroupInfo>(
                    this.GroupInfo, user, type,
                    context, domainObjectOwner, userObjectOwner);
            return null;
        }

        /// <summary>一般情况下，调用GetGroupInfo_CheckPermission查询当前用户有权查看的所有GroupInfo</summary>
        public GroupInfo[] GetGroupInfo(
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            // Unfiltered conversion of the group set; null while GroupInfo is null.
            if (this.GroupInfo != null)
                return MessageBaseHelpers.UnwrapKVData<GroupInfo>(
                    this.GroupInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }

        /// <summary>
        /// 不要对OpenAPI软件开放；
        /// 仅设置当前用户有权查看的GroupInfo；
        /// 该方法需要访问数据库。
        /// </summary>
        public void SetGroupInfo_CheckPermission(GroupInfo[] groupInfo, UserInfoBase user, PermissionTypes type, out bool filledPartly,
            PermissionContext? context = null)
        {
            filledPartly = false;
            // Replaces the group set; filledPartly comes from the helper as in
            // SetUserInfo_CheckPermission.
            this.GroupInfo = MessageBaseHelpers.WrapKVData_CheckPermission<GroupInfo>(
                groupInfo, user, type, out filledPartly, context, true);
        }

        public void SetGroupInfo(GroupInfo[] groupInfo)
        {
            // Overwrites any group set stored earlier, including one built by the checked setter.
            this.GroupInfo = MessageBaseHelpers.WrapKVData<GroupInfo>(groupInfo, true);
        }
        #endregion
        #region ExternalUserInfo

        /// <summary>给ClientTaskManager使用的，不要对OpenAPI软件开放</summary>
        public List<KeyValuePair<string, object>>[/*维数*/] GetlExternalUserInfoRaw()
        {
            // Returns the live external user array.
            return this.ExternalUserInfo;
        }

        /// <summary>可以获得CurUser有权限查看的UserInfo</summary>
        public UserInfoBase[] GetExternalUserInfo_CheckPermission(
            UserInfoBase user, PermissionTypes type,
            PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // External users are typed as UserInfoBase like ordinary users but kept in their own
            // array, so filling one set never changes the other.
            if (this.ExternalUserInfo != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<UserInfoBase>(
                    this.ExternalUserInfo, user, type,
                    context, domainObjectOwner, userObjectOwner);
            return null;
        }

        /// <summary>一般情况下，调用GetExternalUserInfo_CheckPermission查询当前用户有权查看的所有UserInfo</summary>
        public UserInfoBase[] GetExternalUserInfo(
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            // Unfiltered conversion of the external user set.
            if (this.ExternalUserInfo != null)
                return MessageBaseHelpers.UnwrapKVData<UserInfoBase>(
                    this.ExternalUserInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }

        /// <summary>
        /// 不要对OpenAPI软件开放；
        /// 仅设置当前用户有权查看的UserInfo；
        /// 该方法需要访问数据库。
        /// </summary>
        public void SetExternalUserInfo_CheckPermission(UserInfoBase[] userInfo, UserInfoBase authUser, PermissionTypes type, out bool filledPartly,
            PermissionContext? context = null)
        {
            filledPartly = false;
            // Replaces only ExternalUserInfo; filledPartly is the helper's value.
            this.ExternalUserInfo = MessageBaseHelpers.WrapKVData_CheckPermission<UserInfoBase>(
                userInfo, authUser, type, out filledPartly, context, true);
        }

        public void SetExternalUserInfo(UserInfoBase[] userInfo)
        {
            // Unchecked wrap that overwrites the external user set.
            this.ExternalUserInfo = MessageBaseHelpers.WrapKVData<UserInfoBase>(userInfo, true);
        }
        #endregion

        #region ExternalGroupInfo

        /// <summary>给ClientTaskManager使用的，不要对OpenAPI软件开放</summary>
        public List<KeyValuePair<string, object>>[/*维数*/] GetExternalGroupInfoRaw()
        {
            // Returns the live external group array.
            return this.ExternalGroupInfo;
        }

        /// <summary>可以获得CurUser有权限查看的GroupInfo</summary>
        public GroupInfo[] GetExternalGroupInfo_CheckPermission(
            UserInfoBase user, PermissionTypes type,
            PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // External groups come back as GroupInfo, held apart from the GroupInfo set.
            if (this.ExternalGroupInfo != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<GroupInfo>(
                    this.ExternalGroupInfo, user, type,
                    context, domainObjectOwner, userObjectOwner);
            return null;
        }

        /// <summary>一般情况下，调用GetExternalGroupInfo_CheckPermission查询当前用户有权查看的所有GroupInfo</summary>
        public GroupInfo[] GetExternalGroupInfo(
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            // Unfiltered conversion; null while ExternalGroupInfo is null.
            if (this.ExternalGroupInfo != null)
                return MessageBaseHelpers.UnwrapKVData<GroupInfo>(
                    this.ExternalGroupInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }

        /// <summary>
        /// 不要对OpenAPI软件开放；
        /// 仅设置当前用户有权查看的GroupInfo；
        /// 该方法需要访问数据库。
        /// </summary>
        public void SetExternalGroupInfo_CheckPermission(GroupInfo[] groupInfo, UserInfoBase user, PermissionTypes type, out bool filledPartly,
            PermissionContext? context = null)
        {
            filledPartly = false;
            // Replaces only ExternalGroupInfo; filledPartly is the helper's value.
            this.ExternalGroupInfo = MessageBaseHelpers.WrapKVData_CheckPermission<GroupInfo>(
                groupInfo, user, type, out filledPartly, context, true);
        }

        public void SetExternalGroupInfo(GroupInfo[] groupInfo)
        {
            // Unchecked wrap that overwrites the external group set.
            this.ExternalGroupInfo = MessageBaseHelpers.WrapKVData<GroupInfo>(groupInfo, true);
        }
        #endregion
    }
}
