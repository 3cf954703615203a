using System.Linq;
using RALROVO.Domain2.Shared.RemoteData;

namespace RALROVO.Domain2.Engine
{
    /// <summary>
    /// Written from its caller (GetSystemLimitsAsync, Domain2ApiImpl.Domains.cs: "the limits come from a static
    /// source and do not depend on the request or the caller"): the system limitations and their usage as the store holds them.
    /// </summary>
    internal static class Domain2ApiImplStatic
    {
        internal static GetSystemLimitsResponse GetSystemLimits()
        {
            var store = Store.Store.GetInstance();
            var response = new GetSystemLimitsResponse();
            response.SetSystemLimitation_Limit(store.GetSystemLimitationsAsync(null, null).Result.ToArray());
            response.SetSystemLimitation_Used(store.GetSystemLimitations_UsedAsync(null, null, null).Result.ToArray());
            return response;
        }
    }
}
