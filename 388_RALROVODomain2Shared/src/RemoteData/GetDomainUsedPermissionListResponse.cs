/*
 * Response that carries a list of permissions, held as an array of key/value lists that
 * MessageBaseHelpers wraps and unwraps. The setters fill it with or without a permission check.
 * The getters rebuild PermissionInfo objects and return null when nothing has been set.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetDomainUsedPermissionListResponse : ResponseMessageBase
    {
        internal List<KeyValuePair<string, object>>[] PermissionInfo { get; set; }

        public GetDomainUsedPermissionListResponse() : base () { }
        /// <summary>
        /// Builds from a GetPermissionListResponse and shares its PermissionInfo array instead of
        /// copying it.
        /// </summary>
        public GetDomainUsedPermissionListResponse(GetPermissionListResponse otherResp)
            : base(otherResp)
        {
            this.PermissionInfo = otherResp.PermissionInfo;
        }

        public List<KeyValuePair<string, object>>[] GetPermissionInfoRaw()
        {
            return this.PermissionInfo;
        }
        public DataModel.PermissionInfo[] GetPermissionInfo_CheckPermission(DataModel.UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // With data present, the helper both unwraps and applies the permission check for
            // user, type and context.
            if (this.PermissionInfo != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<DataModel.PermissionInfo>(this.PermissionInfo, user, type, context, domainObjectOwner, userObjectOwner);
            return null;
        }
        public DataModel.PermissionInfo[] GetPermissionInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            // No permission check; the arguments pass straight to the helper.
            if (this.PermissionInfo != null)
                return MessageBaseHelpers.UnwrapKVData<DataModel.PermissionInfo>(this.PermissionInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }
        public void SetPermissionInfo_CheckPermission(DataModel.PermissionInfo[] permissionInfo, DataModel.UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            // Unlike the per-item caching in GetDomainPermissionUsersAndGroupsResponse, the whole
            // array goes to the helper in one call, and that call sets filledPartly through its
            // out parameter.
            this.PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission<DataModel.PermissionInfo>(permissionInfo, user, type, out filledPartly, context, true);
        }
        public void SetPermissionInfo(DataModel.PermissionInfo[] permissionInfo)
        {
            this.PermissionInfo = MessageBaseHelpers.WrapKVData<DataModel.PermissionInfo>(permissionInfo, true);
        }
    }
}
