/*
 * Request message carrying a set of SystemLimitation records to store, held as an internal array
 * of key/value lists. The set is accessed through a raw getter, unfiltered and permission-checked
 * typed getters, and unchecked and checked setters built on MessageBaseHelpers.
 */
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class SetSystemLimitsRequest : RequestMessageBase
    {
        /// <summary>不要直接使用，使用下列的Set&Get方法。</summary>
        internal List<KeyValuePair<string, object>>[/*维数*/] SystemLimitation { get; set; }

        public SetSystemLimitsRequest()
            : base()
        {
        }

        /// <summary>
        /// The SystemLimitation array is copied by reference, and only when otherReq is a
        /// SetSystemLimitsRequest; any other request leaves it null.
        /// </summary>
        public SetSystemLimitsRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var realReq = otherReq as SetSystemLimitsRequest;
            if (realReq != null)
            {
                this.SystemLimitation = realReq.SystemLimitation;
            }
        }

        /// <summary>给ClientTaskManager使用的，不要对OpenAPI软件开放</summary>
        public List<KeyValuePair<string, object>>[/*维数*/] GetSystemLimitationRaw()
        {
            // Returns the stored array itself, so caller edits change this request.
            return this.SystemLimitation;
        }

        /// <summary>可以获得CurUser有权限查看的SystemLimitation</summary>
        public SystemLimitation[] GetSystemLimitation_CheckPermission(
            UserInfoBase user, PermissionTypes type,
            PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // A null array yields null without calling the helper; otherwise the given user and
            // permission type go to UnwrapKVData_CheckPermission.
            if (this.SystemLimitation != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<SystemLimitation>(
                    this.SystemLimitation, user, type,
                    context, domainObjectOwner, userObjectOwner);
            return null;
        }

        /// <summary>一般情况下，调用GetSystemLimitation_CheckPermission查询当前用户有权查看的所有SystemLimitation</summary>
        public SystemLimitation[] GetSystemLimitation(
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            // Owner Guids and forceAllKeys, true by default, pass to UnwrapKVData unchanged.
            if (this.SystemLimitation != null)
                return MessageBaseHelpers.UnwrapKVData<SystemLimitation>(
                    this.SystemLimitation, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }

        /// <summary>
        /// 不要对OpenAPI软件开放；
        /// 仅设置当前用户有权查看的SystemLimitation；
        /// 该方法需要访问数据库。
        /// </summary>
        public void SetSystemLimitation_CheckPermission(SystemLimitation[] systemLimitation, UserInfoBase user, PermissionTypes type, out bool filledPartly,
            PermissionContext? context = null)
        {
            filledPartly = false;
            // The helper assigns filledPartly through out, replacing the false above; its result
            // replaces the whole array.
            this.SystemLimitation = MessageBaseHelpers.WrapKVData_CheckPermission<SystemLimitation>(
                systemLimitation, user, type, out filledPartly, context, true);
        }

        public void SetSystemimitation(SystemLimitation[] systemLimitation)
        {
            // Unchecked wrap behind SetSystemimitation that overwrites whatever array was stored.
            this.SystemLimitation = MessageBaseHelpers.WrapKVData<SystemLimitation>(systemLimitation, true);
        }
    }
}
