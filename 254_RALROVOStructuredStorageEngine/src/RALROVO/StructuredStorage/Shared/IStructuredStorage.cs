/*
 * Declares the shared request/response contract. Each operation wraps its input in a GlobalRequest
 * and returns a GlobalResponse, with an optional log scope that defaults to null and no
 * cancellation token parameter.
 */
using System.Threading.Tasks;
using RALROVO.Core;
using RALROVO.Core.Logging;
using RALROVO.Core.Rest.RemoteData;
using Newtonsoft.Json;

namespace RALROVO.StructuredStorage.Shared
{
    public interface IStructuredStorage
    {
        /// <summary>
        /// Ping uses the PingInput and PingOutput types from RALROVO.Core.Rest.RemoteData, named in
        /// full, and returns them in a response envelope rather than the bool that
        /// IStorage.PingAsync returns.
        /// </summary>
        Task<GlobalResponse<RALROVO.Core.Rest.RemoteData.PingOutput>> PingAsync(GlobalRequest<RALROVO.Core.Rest.RemoteData.PingInput> request, LogScope logScope = null);
        /// <summary>
        /// The parameter is named input, but it holds the whole GlobalRequest envelope, not just
        /// the LockInput.
        /// </summary>
        Task<GlobalResponse<LockOutput>> LockAsync(GlobalRequest<LockInput> input, LogScope logScope = null);
        Task<GlobalResponse<UnlockOutput>> UnlockAsync(GlobalRequest<UnlockInput> input, LogScope logScope = null);

        Task<GlobalResponse<BeginTransactionOutput>> BeginTransactionAsync(GlobalRequest<BeginTransactionInput> input, LogScope logScope = null);
        Task<GlobalResponse<CommitTransactionOutput>> CommitTransactionAsync(GlobalRequest<CommitTransactionInput> input, LogScope logScope = null);
        Task<GlobalResponse<RollbackTransactionOutput>> RollbackTransactionAsync(GlobalRequest<RollbackTransactionInput> input, LogScope logScope = null);

        Task<GlobalResponse<SetSchemaOutput>> SetSchemaAsync(GlobalRequest<SetSchemaInput> input, LogScope logScope = null);

        Task<GlobalResponse<SelectOutput>> SelectAsync(GlobalRequest<SelectInput> input, LogScope logScope = null);
        Task<GlobalResponse<InsertOutput>> InsertAsync(GlobalRequest<InsertInput> input, LogScope logScope = null);
        Task<GlobalResponse<UpdateOutput>> UpdateAsync(GlobalRequest<UpdateInput> input, LogScope logScope = null);
        Task<GlobalResponse<DeleteOutput>> DeleteAsync(GlobalRequest<DeleteInput> input, LogScope logScope = null);
    }
}
