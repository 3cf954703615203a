/*
 * Response carrying two sets of SystemLimitation records, the limits and the amounts used, each
 * held as an internal array of key/value lists. Both sets have the same accessors: a raw getter
 * returning the stored array, an unfiltered getter through MessageBaseHelpers.UnwrapKVData, and a
 * getter through UnwrapKVData_CheckPermission for a given user and permission type. Both also have
 * unchecked and checked setters built on WrapKVData and WrapKVData_CheckPermission. The two arrays
 * are independent, so setting one never touches the other, and each getter returns null while its
 * array is null.
 */
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetSystemLimitsResponse : ResponseMessageBase
    {
        /// <summary>不要直接使用，使用下列的Set&Get方法。</summary>
        internal List<KeyValuePair<string, object>>[/*维数*/] SystemLimitation_Limit { get; set; }
        /// <summary>不要直接使用，使用下列的Set&Get方法。</summary>
        internal List<KeyValuePair<string, object>>[/*维数*/] SystemLimitation_Used { get; set; }

        public GetSystemLimitsResponse()
            : base()
        {
        }

        /// <summary>
        /// Shallow copy: both arrays are shared by reference with otherResp, so edits to a list
        /// inside either response show in both.
        /// </summary>
        public GetSystemLimitsResponse(GetSystemLimitsResponse otherResp)
            : base(otherResp)
        {
            this.SystemLimitation_Limit = otherResp.SystemLimitation_Limit;
            this.SystemLimitation_Used = otherResp.SystemLimitation_Used;
        }
        #region SystemLimitation_Limit

        /// <summary>给ClientTaskManager使用的，不要对OpenAPI软件开放</summary>
        public List<KeyValuePair<string, object>>[/*维数*/] GetSystemLimitation_Limit_Raw()
        {
            // Returns the stored limit array itself, not a copy.
            return this.SystemLimitation_Limit;
        }

        /// <summary>可以获得CurUser有权限查看的SystemLimitation_Limit</summary>
        public SystemLimitation[] GetSystemLimitation_Limit_CheckPermission(
            UserInfoBase user, PermissionTypes type,
            PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // Only a null array skips the helper; an empty one is still passed on and converted.
            if (this.SystemLimitation_Limit != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<SystemLimitation>(
                    this.SystemLimitation_Limit, user, type,
                    context, domainObjectOwner, userObjectOwner);
            return null;
        }

        /// <summary>一般情况下，调用GetSystemLimitation_Limit_CheckPermission查询当前用户有权查看的所有SystemLimitation_Limit</summary>
        public SystemLimitation[] GetSystemLimitation_Limit(
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            // No user is passed here; both owner Guids and forceAllKeys, true by default, reach
            // UnwrapKVData unchanged.
            if (this.SystemLimitation_Limit != null)
                return MessageBaseHelpers.UnwrapKVData<SystemLimitation>(
                    this.SystemLimitation_Limit, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }

        /// <summary>
        /// 不要对OpenAPI软件开放；
        /// 仅设置当前用户有权查看的SystemLimitation_Limit；
        /// 该方法需要访问数据库。
        /// </summary>
        public void SetSystemLimitation_Limit_CheckPermission(SystemLimitation[] systemLimitation, UserInfoBase user, PermissionTypes type, out bool filledPartly,
            PermissionContext? context = null)
        {
            // The helper must assign filledPartly through out, so this false is replaced by the
            // helper's value whenever the call returns.
            filledPartly = false;
            // There is no null guard on the input; the helper's result replaces the whole limit
            // set.
            this.SystemLimitation_Limit = MessageBaseHelpers.WrapKVData_CheckPermission<SystemLimitation>(
                systemLimitation, user, type, out filledPartly, context, true);
        }

        public void SetSystemLimitation_Limit(SystemLimitation[] systemLimitation)
        {
            // Unchecked wrap; the trailing true matches the checked setter's.
            this.SystemLimitation_Limit = MessageBaseHelpers.WrapKVData<SystemLimitation>(systemLimitation, true);
        }
        #endregion

        #region SystemLimitation_Used

        /// <summary>给ClientTaskManager使用的，不要对OpenAPI软件开放</summary>
        public List<KeyValuePair<string, object>>[/*维数*/] GetSystemLimitation_Used_Raw()
        {
            // Returns the stored used array itself, not a copy.
            return this.SystemLimitation_Used;
        }

        /// <summary>可以获得CurUser有权限查看的SystemLimitation_Used</summary>
        public SystemLimitation[] GetSystemLimitation_Used_CheckPermission(
            UserInfoBase user, PermissionTypes type,
            PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // Same guard and checked conversion as the limit set, applied to the used amounts.
            if (this.SystemLimitation_Used != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<SystemLimitation>(
                    this.SystemLimitation_Used, user, type,
                    context, domainObjectOwner, userObjectOwner);
            return null;
        }

        /// <summary>一般情况下，调用GetSystemLimitation_Used_CheckPermission查询当前用户有权查看的所有SystemLimitation_Used</summary>
        public SystemLimitation[] GetSystemLimitation_Used(
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            // Unfiltered conversion of the used amounts; null while SystemLimitation_Used is null.
            if (this.SystemLimitation_Used != null)
                return MessageBaseHelpers.UnwrapKVData<SystemLimitation>(
                    this.SystemLimitation_Used, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }

        /// <summary>
        /// 不要对OpenAPI软件开放；
        /// 仅设置当前用户有权查看的SystemLimitation_Used；
        /// 该方法需要访问数据库。
        /// </summary>
        public void SetSystemLimitation_Used_CheckPermission(SystemLimitation[] systemLimitation, UserInfoBase user, PermissionTypes type, out bool filledPartly,
            PermissionContext? context = null)
        {
            filledPartly = false;
            // Replaces only SystemLimitation_Used; filledPartly is the helper's value, as in the
            // limit setter.
            this.SystemLimitation_Used = MessageBaseHelpers.WrapKVData_CheckPermission<SystemLimitation>(
                systemLimitation, user, type, out filledPartly, context, true);
        }

        public void SetSystemLimitation_Used(SystemLimitation[] systemLimitation)
        {
            // Overwrites the used set without a permission check.
            this.SystemLimitation_Used = MessageBaseHelpers.WrapKVData<SystemLimitation>(systemLimitation, true);
        }
        #endregion
    }
}
