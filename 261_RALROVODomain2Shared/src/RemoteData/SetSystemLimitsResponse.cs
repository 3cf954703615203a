/*
 * Response message adding no fields; the copy constructor passes otherResp to the base copy
 * constructor and copies nothing itself.
 */
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class SetSystemLimitsResponse : ResponseMessageBase
    {
        public SetSystemLimitsResponse()
            : base()
        {
        }

        public SetSystemLimitsResponse(SetSystemLimitsResponse otherResp)
            : base(otherResp)
        {
        }
    }
}
