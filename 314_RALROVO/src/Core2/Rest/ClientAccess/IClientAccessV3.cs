/*
 * Disposable client contract for the V3 remote data types: it checks whether the server listens
 * and sends a RequestV3 to a relative path, awaiting a ResponseV3.
 */
using System;
using System.Threading.Tasks;
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.Core2.Rest.ClientAccess
{
    public interface IClientAccessV3 : IDisposable
    {
        bool CheckServerListens();
        Task<ResponseV3<TRespDataV3>> ExecuteRequestAsync<TRespDataV3, TReqDataV3>(RequestV3<TReqDataV3> request, string relativePath)
            where TRespDataV3 : BaseResponseDataV3, new()
            where TReqDataV3 : BaseRequestDataV3;
        
    }
}
