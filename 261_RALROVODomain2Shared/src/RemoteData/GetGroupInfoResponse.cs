/*
 * Response carrying a set of GroupInfo records held as an internal array of key/value lists. It
 * offers a raw getter, an unfiltered and a permission-checked typed getter, and an unchecked and a
 * checked setter.
 */
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetGroupInfoResponse : ResponseMessageBase
    {
        /// <summary>不要直接使用，使用下列的Set&Get方法。</summary>
        internal List<KeyValuePair<string, object>>[/*维数*/] GroupInfo { get; set; }
        public GetGroupInfoResponse()
            : base()
        {
        }

        /// <summary>
        /// Shares otherResp's GroupInfo array by reference rather than copying its lists.
        /// </summary>
        public GetGroupInfoResponse(GetGroupInfoResponse otherResp)
            : base(otherResp)
        {
            this.GroupInfo = otherResp.GroupInfo;
        }

        /// <summary>给ClientTaskManager使用的，不要对OpenAPI软件开放</summary>
        public List<KeyValuePair<string, object>>[/*维数*/] GetGroupInfoRaw()
        {
            // Returns the live array, so caller edits change this response.
            return this.GroupInfo;
        }
        /// <summary>
        /// Converts through UnwrapKVData_CheckPermission using the given user and permission type;
        /// a null array gives null without calling the helper.
        /// </summary>
        public GroupInfo[] GetGroupInfo_CheckPermission(
    UserInfoBase user, PermissionTypes type,
    PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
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
            // Owner Guids and forceAllKeys, true by default, pass unchanged to UnwrapKVData.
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
            // filledPartly ends up as the value the helper assigns through out; the result
            // replaces the whole set.
            this.GroupInfo = MessageBaseHelpers.WrapKVData_CheckPermission<GroupInfo>(
                groupInfo, user, type, out filledPartly, context, true);
        }

        public void SetGroupInfo(GroupInfo[] groupInfo)
        {
            // Unchecked wrap that overwrites whatever set was stored before.
            this.GroupInfo = MessageBaseHelpers.WrapKVData<GroupInfo>(groupInfo, true);
        }

    }
}
