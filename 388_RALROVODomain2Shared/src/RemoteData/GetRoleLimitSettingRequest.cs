/*
 * Request naming an optional domain and a role number, which can be built from any base request
 * message.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using System;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetRoleLimitSettingRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        public uint Role { get; set; }

        public GetRoleLimitSettingRequest() : base() { }
        public GetRoleLimitSettingRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            // A source of another type yields null here, so only the base fields are copied.
            var otherMsg = otherReq as GetRoleLimitSettingRequest;
            if (otherMsg != null)
            {
                this.Domain = otherMsg.Domain;
                this.Role = otherMsg.Role;
            }
        }
    }
}
