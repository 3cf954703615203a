/*
 * Response message carrying one default domain name string alongside the ResponseMessageBase
 * fields.
 */
namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetDefaultDomainNameResponse : ResponseMessageBase
    {
        public string DefaultDomainName { get; set; }

        public GetDefaultDomainNameResponse()
            : base()
        {
        }

        /// <summary>
        /// Copies the base fields and the name; a null otherResp throws.
        /// </summary>
        public GetDefaultDomainNameResponse(GetDefaultDomainNameResponse otherResp)
            : base(otherResp)
        {
            this.DefaultDomainName = otherResp.DefaultDomainName;
        }
    }
}
