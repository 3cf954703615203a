/*
 * Request message that adds no fields to those of RequestMessageBase.
 */
namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetDefaultDomainNameRequest : RequestMessageBase
    {
        public GetDefaultDomainNameRequest()
            : base()
        {
        }
    }
}
