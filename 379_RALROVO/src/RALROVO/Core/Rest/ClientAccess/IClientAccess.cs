using System;
using RALROVO.Core.Rest.RemoteData;
using System.Threading.Tasks;

namespace RALROVO.Core.Rest.ClientAccess
{
    /// <summary>
    /// Rozhrani pro pristup na server. Predpokladem jsou operace ve stylu REST.
    /// </summary>
    public interface IClientAccess : IDisposable
    {
        /// <summary>
        /// Over zda server poslouchá
        /// </summary>
        bool CheckServerListens();

        /// <summary>
        /// Koposiceni DTO volani na server
        /// </summary>
        /// <typeparam name="TResp">Typ 'Data' v odpovedi</typeparam>
        /// <typeparam name="TReq">Typ 'Data' v requestu</typeparam>
        /// <param name="request">Request data</param>
        /// <param name="relativePath">Relativni cesta</param>
        /// <returns>Response</returns>
        Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath)
            where TResp : class, new()
            where TReq : class;
    }
}
