/*
 * Request message acting on one group, selected by an operation code in OperType, that carries the
 * target domain, an optional group Guid and the group's data. The group data is a single key/value
 * list rather than an array. That data is internal and is read or written only through a raw
 * getter, unfiltered and permission-checked typed getters, and unchecked and checked setters.
 */
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class SetGroupRequest : RequestMessageBase
    {
        // 1新建，2修改，3删除
        public uint OperType { get; set; }

        // 指明是要修改哪个Group。
        public Guid Domain { get; set; }
        /// <summary>
        /// Guid is nullable while Domain is not, so Domain always holds some value even when never
        /// set.
        /// </summary>
        public Guid? Guid { get; set; }

        /// <summary>不要直接使用，使用下列的Set&Get方法。</summary>
        internal List<KeyValuePair<string, object>> GroupInfo { get; set; }

        public SetGroupRequest()
            : base()
        {
        }

        /// <summary>
        /// Copies OperType, Domain, Guid and the GroupInfo list reference only when otherReq is a
        /// SetGroupRequest; otherwise OperType stays 0, Domain keeps its default, and Guid and
        /// GroupInfo stay null.
        /// </summary>
        public SetGroupRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var realReq = otherReq as SetGroupRequest;
            if (realReq != null)
            {
                this.OperType = realReq.OperType;
                this.Domain = realReq.Domain;
                this.Guid = realReq.Guid;
                this.GroupInfo = realReq.GroupInfo;
            }
        }

        /// <summary>给ClientTaskManager使用的，不要对OpenAPI软件开放</summary>
        public List<KeyValuePair<string, object>> GetGroupInfoRaw()
        {
            // Returns the live list.
            return this.GroupInfo;
        }

        /// <summary>可以获得CurUser有权限查看的GroupInfo</summary>
        public GroupInfo GetGroupInfo_CheckPermission(
            UserInfoBase user, PermissionTypes type,
            PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // Works on one record: the single list converts to one GroupInfo, or to null when the
            // list is null.
            if (this.GroupInfo != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<GroupInfo>(
                    this.GroupInfo, user, type,
                    context, domainObjectOwner, userObjectOwner);
            return null;
        }

        /// <summary>一般情况下，调用GetGroupInfo_CheckPermission查询当前用户有权查看的所有GroupInfo</summary>
        public GroupInfo GetGroupInfo(
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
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
        public void SetGroupInfo_CheckPermission(GroupInfo groupInfo, UserInfoBase user, PermissionTypes type, out bool filledPartly,
            PermissionContext? context = null)
        {
            filledPartly = false;
            // filledPartly is assigned by the helper through out; its result replaces the stored
            // list.
            this.GroupInfo = MessageBaseHelpers.WrapKVData_CheckPermission<GroupInfo>(
                groupInfo, user, type, out filledPartly, context, true);
        }

        public void SetGroupInfo(GroupInfo groupInfo)
        {
            this.GroupInfo = MessageBaseHelpers.WrapKVData<GroupInfo>(groupInfo, true);
        }
    }

}
