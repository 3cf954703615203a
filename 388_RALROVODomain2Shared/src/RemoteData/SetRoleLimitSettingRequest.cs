/*
 * Request carrying a role's limit settings for an optional domain, with permission entries held as
 * wrapped key-value lists, plus a response that adds nothing to the base message. Typed
 * PermissionInfo arrays go in through a plain or permission-checked setter and come out through
 * matching getters, or raw. MessageBaseHelpers does all the wrapping and unwrapping.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class SetRoleLimitSettingRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        public uint Role { get; set; }

        /// <summary>
        /// Not public, so outside code must use the methods below to read or replace it.
        /// </summary>
        internal List<KeyValuePair<string, object>>[] PermissionInfo { get; set; }

        public SetRoleLimitSettingRequest() : base() { }
        public SetRoleLimitSettingRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            // Only a source of this same type supplies these values; anything else leaves them at
            // their defaults after the base copy. The array is shared, not cloned.
            var otherMsg = otherReq as SetRoleLimitSettingRequest;
            if (otherMsg != null)
            {
                this.Domain = otherMsg.Domain;
                this.Role = otherMsg.Role;
                this.PermissionInfo = otherMsg.PermissionInfo;
            }
        }

        public List<KeyValuePair<string, object>>[] GetPermissionInfoRaw()
        {
            return PermissionInfo;
        }

        public PermissionInfo[] GetPermissionInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // Returns null without calling the helper when nothing was set.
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
            // Cleared first, then assigned again by the helper through its own out argument.
            filledPartly = false;
            PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission(permissionInfo, user, type, out filledPartly, context, true);
        }

        public void SetPermissionInfo(PermissionInfo[] permissionInfo)
        {
            // Replaces any earlier entries without checking permissions.
            PermissionInfo = MessageBaseHelpers.WrapKVData(permissionInfo, true);
        }
    }

    public class SetRoleLimitSettingResponse : ResponseMessageBase
    {
        public SetRoleLimitSettingResponse()
            : base()
        { }

        public SetRoleLimitSettingResponse(SetRoleLimitSettingResponse otherResp)
            : base(otherResp)
        { }
    }
}
