/*
 * Holds the request and response lengths as nullable public fields, so an unset length stays
 * distinct from a length of zero.
 */
namespace RALROVO.Core.Rest
{
#pragma warning disable SA1600 // Elements should be documented

    public class RequestScope_Rating
    {
        public long? RequestLength;

        public long? ResponseLength;

        public RequestScope_Rating()
        {
        }
    }
#pragma warning restore SA1600 // Elements should be documented
}
