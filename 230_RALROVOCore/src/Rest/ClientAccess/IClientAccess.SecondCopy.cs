/*
 * Contract for a disposable client that reports through a bool whether its server listens, and
 * sends a typed request to a relative path asynchronously.
 */
using RALROVO.Core.Rest.ClientAccess;
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.Core.Rest.ClientAccess
{
    public interface IClientAccess: System.IDisposable
    {
        bool CheckServerListens();
        System.Threading.Tasks.Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath)
            where TResp : class, new()
            where TReq : class;
    }
}
