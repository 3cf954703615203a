/*
 * Request message for a users-and-groups lookup, naming an optional domain and an optional
 * permission, both as Guids.
 */
using RALROVO.Domain2.Shared.DataModel;
using System;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetDomainPermissionUsersAndGroupsRequest : RequestMessageBase
    {
        // 若为null，则標示為CurUser所屬的Domain。
        public Guid? Domain { get; set; }
        public Guid? Permission { get; set; }

        public GetDomainPermissionUsersAndGroupsRequest()
            : base()
        {
        }

        /// <summary>
        /// Accepts any request; Domain and Permission are copied only when it is this type, and
        /// otherwise they stay null.
        /// </summary>
        public GetDomainPermissionUsersAndGroupsRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var realReq = otherReq as GetDomainPermissionUsersAndGroupsRequest;
            if (realReq != null)
            {
                this.Domain = realReq.Domain;
                this.Permission = realReq.Permission;
            }
        }
    }
}
