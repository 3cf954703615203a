/*
 * Contract for a disposable client that posts a typed request to a relative path and can report
 * whether its server accepts connections.
 */
using RALROVO.Core.Rest.RemoteData;
using System;
using System.Threading.Tasks;

namespace RALROVO.Core.Rest.ClientAccess
{
    public interface IClientAccess : IDisposable
    {
        Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath) where TResp : class, new() where TReq : class;

        bool CheckServerListens();
    }
}
