/*
 * Request and response pair for fetching a default domain name. The request adds nothing to its
 * base, and the response carries the name, which the copy constructor copies across.
 */
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetDefaultDomainNameRequest : RequestMessageBase
    {
        public GetDefaultDomainNameRequest() : base() { }
    }

    public class GetDefaultDomainNameResponse : ResponseMessageBase
    {
        public string DefaultDomainName { get; set; }

        public GetDefaultDomainNameResponse() : base() { }
        public GetDefaultDomainNameResponse(GetDefaultDomainNameResponse otherResp) : base(otherResp)
        {
            this.DefaultDomainName = otherResp.DefaultDomainName;
        }
    }
}
