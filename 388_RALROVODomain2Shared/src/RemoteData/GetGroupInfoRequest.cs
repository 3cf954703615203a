using System;
using System.Collections.Generic;
using RALROVO.Domain2.Shared.DataModel;
namespace RALROVO.Domain2.Shared.RemoteData
{
    #region Messages
    /// <summary>
    /// Query for one group by Guid or for a filtered, ordered page of groups. Every option is
    /// nullable, so an unset option can be told apart from false or zero.
    /// </summary>
    public class GetGroupInfoRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; } // in case of restriction
        public Guid? Guid { get; set; } // group id
        public List<KeyValuePair<string, object>> Filter { get; set; } // group filter
        public List<KeyValuePair<string, object>> OrderBy { get; set; } // group order
        /// <summary>
        /// PageFrom and PageTo together bound the page; their meaning, inclusive or not, is not
        /// defined here.
        /// </summary>
        public uint? PageFrom { get; set; } // group page
        public uint? PageTo { get; set; }
        public bool? IncludingPermission { get; set; } // if to send assigned permissions in response
        public bool? IncludingParentTree { get; set; } // if to send parent group tree up to 1st level of it
        /// <summary>
        /// Sits with IncludingParentTree and sets the result type for the parent tree.
        /// </summary>
        public uint? IncludingParentTreeResultType { get; set; }
        public bool? IncludingChildTree { get; set; } // if to send all child tree up to a leaf
        public bool? IncludingDomainInfo { get; set; } // additional field containing domain info of the user
        public GetGroupInfoRequest() : base() { }
        /// <summary>
        /// Copies the query options only when the source is a GetGroupInfoRequest; otherwise only
        /// the base fields carry over. Filter and OrderBy lists are shared, not cloned.
        /// </summary>
        public GetGroupInfoRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            GetGroupInfoRequest otherReqCast = otherReq as GetGroupInfoRequest;
            if (otherReqCast != null)
            {
                this.Domain = otherReqCast.Domain;
                this.Guid = otherReqCast.Guid;
                this.Filter = otherReqCast.Filter;
                this.OrderBy = otherReqCast.OrderBy;
                this.PageFrom = otherReqCast.PageFrom;
                this.PageTo = otherReqCast.PageTo;
                this.IncludingPermission = otherReqCast.IncludingPermission;
                this.IncludingParentTree = otherReqCast.IncludingParentTree;
                this.IncludingParentTreeResultType = otherReqCast.IncludingParentTreeResultType;
                this.IncludingChildTree = otherReqCast.IncludingChildTree;
                this.IncludingDomainInfo = otherReqCast.IncludingDomainInfo;
            }
        }
    }
    #endregion
}
