/*
 * Carries a role-limit setting request and its empty response. The request names an optional
 * domain, a numeric role and application names, and keeps its permission entries in an internal
 * array of key/value lists. Callers write the entries through one of the two setters and read them
 * back through one of the two getters. Each of these delegates to MessageBaseHelpers, and the
 * _CheckPermission pair also passes the acting user, a permission type and an optional context.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using System;
using System.Collections.Generic;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

namespace RALROVO.Domain2.Shared.RemoteData
{
    #region Roles
    #region SetRoleLimitSettingRequest
    public class SetRoleLimitSettingRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }

        public uint Role { get; set; }

        internal List<KeyValuePair<string, object>>[] PermissionInfo { get; set; }

        public string [] AppNames { get; set; }

        public SetRoleLimitSettingRequest() : base() { }

        /// <summary>
        /// Copies the fields only when otherReq is itself a SetRoleLimitSettingRequest; for any
        /// other request type the as cast yields null and only the base state is taken. The arrays
        /// are assigned by reference, so both requests share the same PermissionInfo and AppNames
        /// instances.
        /// </summary>
        public SetRoleLimitSettingRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as SetRoleLimitSettingRequest;
            if (other != null)
            {
                this.Domain = other.Domain;
                this.Role = other.Role;
                this.PermissionInfo = other.PermissionInfo;
                this.AppNames = other.AppNames;
            }
        }

        /// <summary>
        /// Returns the stored array reference itself, so changes made to it also change this
        /// request.
        /// </summary>
        public List<KeyValuePair<string, object>>[] GetPermissionInfoRaw()
        {
            return this.PermissionInfo;
        }

        /// <summary>
        /// Returns null without calling the helper when no entries were set.
        /// </summary>
        public PermissionInfo[] GetPermissionInfo_CheckPermission(UserInfoBase user, PermissionTypes type, PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (this.PermissionInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<PermissionInfo>(this.PermissionInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        public PermissionInfo[] GetPermissionInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (this.PermissionInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData<PermissionInfo>(this.PermissionInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            return null;
        }

        public void SetPermissionInfo_CheckPermission(PermissionInfo[] permissionInfo, UserInfoBase user, PermissionTypes type, out bool filledPartly, PermissionContext? context = null)
        {
            filledPartly = false;
            this.PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission<PermissionInfo>(permissionInfo, user, type, out filledPartly, context);
        }
        public void SetPermissionInfo(PermissionInfo[] permissionInfo)
        {
            this.PermissionInfo = MessageBaseHelpers.WrapKVData<PermissionInfo>(permissionInfo);
        }
    }
    #endregion
    #region SetRoleLimitSettingResponse
    public class SetRoleLimitSettingResponse : ResponseMessageBase
    {
        public SetRoleLimitSettingResponse()
            : base()
        {
        }

        public SetRoleLimitSettingResponse(SetRoleLimitSettingResponse otherResp)
            : base(otherResp)
        { }
    }
    #endregion
    #endregion
}
