/*
 * Pairs a request carrying a start time and optional domain, user and group ids with a response
 * returning a change flag and the server's time. Both types only extend the base message types.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using System;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetIsChangeRequest : RequestMessageBase
    {
        public DateTime From { get; set; }

        public Guid? DomainId { get; set; }

        public Guid? UserId { get; set; }

        public Guid? GroupId { get; set; }

        public GetIsChangeRequest()
            : base(){}
    }

    public class GetIsChangeResponse : ResponseMessageBase
    {
        public GetIsChangeResponse()
            : base()
        { }

        /// <summary>
        /// Copies the base fields through the base constructor, then both of this type's values.
        /// </summary>
        public GetIsChangeResponse(GetIsChangeResponse otherResp)
            : base(otherResp)
        {
            IsChange = otherResp.IsChange;
            ServerTime = otherResp.ServerTime;
        }

        public bool IsChange { get; set; }

        public DateTime ServerTime { get; set; }
    }
}
