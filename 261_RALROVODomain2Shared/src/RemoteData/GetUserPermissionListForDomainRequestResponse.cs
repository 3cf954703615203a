/*
 * Request and response messages for fetching the permissions a user holds in a domain. The request
 * carries the domain and user Guids. The response stores the permissions as an array of key/value
 * lists and converts them to and from PermissionInfo objects through MessageBaseHelpers. The
 * _CheckPermission variants of that conversion also take the calling user, a permission type and
 * an optional context.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetUserPermissionListForDomainRequest : RequestMessageBase
    {
        public Guid Domain { get; set; }
        public Guid User { get; set; }

        public GetUserPermissionListForDomainRequest() { }
        /// <summary>
        /// Copies Domain and User only when the source is also this request type; any other request
        /// contributes just the base-class fields and leaves both Guids as Guid.Empty.
        /// </summary>
        public GetUserPermissionListForDomainRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            if (otherReq is GetUserPermissionListForDomainRequest other)
            {
                Domain = other.Domain;
                User = other.User;
            }
        }
    }

    public class GetUserPermissionListForDomainResponse : ResponseMessageBase
    {
        internal List<KeyValuePair<String, Object>>[] PermissionInfo { get; set; }
        public GetUserPermissionListForDomainResponse() { }
        public GetUserPermissionListForDomainResponse(GetUserPermissionListForDomainResponse otherResp) : base(otherResp)
        {
            // Assigns the same array reference, so both responses share the stored lists.
            PermissionInfo = otherResp.PermissionInfo;
        }
        public List<KeyValuePair<String, Object>>[] GetPermissionInfoRaw()
        {
            return PermissionInfo;
        }

        public PermissionInfo[]? GetPermissionInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // When nothing is stored, this returns null rather than an empty array.
            if (PermissionInfo != null) return MessageBaseHelpers.UnwrapKVData_CheckPermission<PermissionInfo>(PermissionInfo, user, type, context, domainObjectOwner, userObjectOwner);
            return null;
        }
        public PermissionInfo[]? GetPermissionInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (PermissionInfo != null) return MessageBaseHelpers.UnwrapKVData<PermissionInfo>(PermissionInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }

        public void SetPermissionInfo_CheckPermission(PermissionInfo[]? permissionInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out Boolean filledPartly, PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            // Replaces any stored data with the wrapped result; filledPartly ends up as whatever
            // the helper reports through its out argument.
            PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission<PermissionInfo>(permissionInfo, user, type, out filledPartly, context, false);
        }
        public void SetPermissionInfo(PermissionInfo[]? permissionInfo)
        {
            PermissionInfo = MessageBaseHelpers.WrapKVData<PermissionInfo>(permissionInfo, true);
        }
    }
}
