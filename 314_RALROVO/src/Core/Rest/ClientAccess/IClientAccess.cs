/*
 * Contract for a disposable client that checks whether its server listens and sends a typed
 * request to a relative path, awaiting a typed response.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.Core.Rest.ClientAccess
{
    public interface IClientAccess : IDisposable
    {
        bool CheckServerListens();
        Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath)
            where TReq : class
            where TResp : class, new();
        
    }
}
