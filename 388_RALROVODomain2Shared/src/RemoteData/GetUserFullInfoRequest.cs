/*
 * Request for complete user data: an optional domain and id, filter and order lists, a page range,
 * and nullable options choosing which extra parts to include (auth, groups, external domains,
 * metadata, permissions, domain, devices). Its second constructor copies every field from another
 * request of the same type.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetUserFullInfoRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        public Guid? Guid { get; set; }
        public List<KeyValuePair<string, object>> Filter { get; set; }
        public List<KeyValuePair<string, object>> OrderBy { get; set; }
        /// <summary>
        /// Both page bounds are nullable, so either can be left unset.
        /// </summary>
        public uint? PageFrom { get; set; }
        public uint? PageTo { get; set; }
        public bool? IncludingAuthInfo { get; set; }
        public bool? IncludingGroupInfo { get; set; }
        public bool? IncludingGroupGuidsOnly { get; set; }
        /// <summary>
        /// Held as a number, not a flag, unlike the other include options.
        /// </summary>
        public uint? IncludingGroupsResultType { get; set; }
        public bool? IncludingExternalDomains { get; set; }
        public bool? IncludingMetadataInfo { get; set; }
        public bool? IncludingPermissionInfo { get; set; }
        public bool? IncludingDomainInfo { get; set; }
        public bool? IncludingDeviceInfo { get; set; }

        public GetUserFullInfoRequest() : base() { }
        public GetUserFullInfoRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            var otherMsg = otherReq as GetUserFullInfoRequest;
            // A request of another type yields null here, so only the base fields are copied.
            // Filter and OrderBy end up shared with the source, not cloned.
            if (otherMsg != null)
            {
                this.Domain = otherMsg.Domain;
                this.Guid = otherMsg.Guid;
                this.Filter = otherMsg.Filter;
                this.OrderBy = otherMsg.OrderBy;
                this.PageFrom = otherMsg.PageFrom;
                this.PageTo = otherMsg.PageTo;
                this.IncludingAuthInfo = otherMsg.IncludingAuthInfo;
                this.IncludingGroupInfo = otherMsg.IncludingGroupInfo;
                this.IncludingGroupGuidsOnly = otherMsg.IncludingGroupGuidsOnly;
                this.IncludingGroupsResultType = otherMsg.IncludingGroupsResultType;
                this.IncludingExternalDomains = otherMsg.IncludingExternalDomains;
                this.IncludingMetadataInfo = otherMsg.IncludingMetadataInfo;
                this.IncludingPermissionInfo = otherMsg.IncludingPermissionInfo;
                this.IncludingDomainInfo = otherMsg.IncludingDomainInfo;
                this.IncludingDeviceInfo = otherMsg.IncludingDeviceInfo;
            }
        }
    }
}
