/*
 * Request message for a used-permission lookup, naming an optional domain and a list of
 * application names.
 */
using RALROVO.Domain2.Shared.DataModel;
using System;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetDomainUsedPermissionListRequest : RequestMessageBase
    {
        // 若为null，则標示為CurUser所屬的Domain。
        public Guid? Domain { get; set; }
        public string[] AppNames { get; set; }

        public GetDomainUsedPermissionListRequest()
            : base()
        {
        }

        /// <summary>
        /// Domain and the AppNames array reference are copied only when otherReq is this type;
        /// otherwise both stay null.
        /// </summary>
        public GetDomainUsedPermissionListRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var realReq = otherReq as GetDomainUsedPermissionListRequest;
            if (realReq != null)
            {
                this.Domain = realReq.Domain;
                this.AppNames = realReq.AppNames;
            }
        }
    }
}
