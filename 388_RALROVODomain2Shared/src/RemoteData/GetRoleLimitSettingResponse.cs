/*
 * Response that holds permission entries in wrapped form, one key-value list per entry, and
 * converts them to and from PermissionInfo objects through MessageBaseHelpers. Setters wrap typed
 * entries, either directly or with a check against a user, a permission type and an optional
 * context. Getters unwrap them in the same two ways, or hand back the raw lists.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetRoleLimitSettingResponse : ResponseMessageBase
    {
        /// <summary>
        /// Internal, so outside code reaches the data only through the get and set methods below.
        /// </summary>
        internal List<KeyValuePair<string, object>>[] PermissionInfo { get; set; }

        public GetRoleLimitSettingResponse()
        {
        }

        public GetRoleLimitSettingResponse(GetRoleLimitSettingResponse otherResp) : base(otherResp)
        {
            // Shares the same array rather than copying its lists.
            this.PermissionInfo = otherResp.PermissionInfo;
        }
        public List<KeyValuePair<string, object>>[] GetPermissionInfoRaw()
        {
            return PermissionInfo;
        }

        public PermissionInfo[] GetPermissionInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // An unset value yields null without calling the helper.
            if (this.PermissionInfo == null)
                return null;
            else
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<PermissionInfo>(this.PermissionInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
        }

        public PermissionInfo[] GetPermissionInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (this.PermissionInfo == null)
                return null;
            else
            {
                return MessageBaseHelpers.UnwrapKVData<PermissionInfo>(this.PermissionInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            }
        }

        public void SetPermissionInfo_CheckPermission(PermissionInfo[] permissionInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
        {
            // Cleared first; the helper then sets it through its own out argument.
            filledPartly = false;
            PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission(permissionInfo, user, type, out filledPartly, context, true);
        }

        public void SetPermissionInfo(PermissionInfo[] permissionInfo)
        {
            PermissionInfo = MessageBaseHelpers.WrapKVData(permissionInfo, true);
        }
    }
}
