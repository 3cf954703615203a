/*
 * Response carrying one set of PermissionInfo records, held as an internal array of key/value
 * lists. The set is read raw, unfiltered, or through a permission check for a given user and type,
 * and is written by an unchecked or a permission-checked setter.
 */
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetDomainUsedPermissionListResponse : ResponseMessageBase
    {
        /// <summary>不要直接使用，使用下列的Set&Get方法。</summary>
        internal List<KeyValuePair<string, object>>[/*维数*/] PermissionInfo { get; set; }

        public GetDomainUsedPermissionListResponse()
            : base()
        {
        }

        /// <summary>
        /// The parameter is a GetPermissionListResponse, not this type; its PermissionInfo array is
        /// shared by reference and the base fields come from the base copy constructor.
        /// </summary>
        public GetDomainUsedPermissionListResponse(GetPermissionListResponse otherResp)
            : base(otherResp)
        {
            this.PermissionInfo = otherResp.PermissionInfo;
        }

        /// <summary>给ClientTaskManager使用的，不要对OpenAPI软件开放</summary>
        public List<KeyValuePair<string, object>>[/*维数*/] GetPermissionInfoRaw()
        {
            // Returns the stored array itself, not a copy.
            return this.PermissionInfo;
        }

        /// <summary>可以获得CurUser有权限查看的PermissionInfo</summary>
        public PermissionInfo[] GetPermissionInfo_CheckPermission(
            UserInfoBase user, PermissionTypes type,
            PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // A null array yields null without calling the helper.
            if (this.PermissionInfo != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<PermissionInfo>(
                    this.PermissionInfo, user, type,
                    context, domainObjectOwner, userObjectOwner);
            return null;
        }

        /// <summary>一般情况下，调用GetPermissionInfo_CheckPermission查询当前用户有权查看的所有PermissionInfo</summary>
        public PermissionInfo[] GetPermissionInfo(
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            // Passes both owner Guids and forceAllKeys, true by default, to UnwrapKVData
            // unchanged.
            if (this.PermissionInfo != null)
                return MessageBaseHelpers.UnwrapKVData<PermissionInfo>(
                    this.PermissionInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }

        /// <summary>
        /// 不要对OpenAPI软件开放；
        /// 仅设置当前用户有权查看的PermissionInfo；
        /// 该方法需要访问数据库。
        /// </summary>
        public void SetPermissionInfo_CheckPermission(PermissionInfo[] permissionInfo, UserInfoBase user, PermissionTypes type, out bool filledPartly,
            PermissionContext? context = null)
        {
            filledPartly = false;
            // The helper assigns filledPartly through out, so the false set just before is
            // replaced; its result replaces the whole set.
            this.PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission<PermissionInfo>(
                permissionInfo, user, type, out filledPartly, context, true);
        }

        public void SetPermissionInfo(PermissionInfo[] permissionInfo)
        {
            // Overwrites the set without a user or permission type.
            this.PermissionInfo = MessageBaseHelpers.WrapKVData<PermissionInfo>(permissionInfo, true);
        }
    }
}
