/*
 * Service-level storage contract with the same groups of operations as the engine interface. Every
 * call takes a GlobalRequest wrapping the typed input and returns a GlobalResponse wrapping the
 * typed output, with an optional LogScope and no CancellationToken. The ping here uses PingInput
 * and PingOutput instead of a Boolean. Unlike the engine interface, it declares no
 * ProcessCycleAsync or Dispose.
 */
using RALROVO.Core.Logging;
using RALROVO.Core.Rest.RemoteData;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared {
    public interface IStructuredStorage {
        // Общие вызовы:

        Task<GlobalResponse<PingOutput>> PingAsync(GlobalRequest<PingInput> request, LogScope logScope = null);

        // Блокировка:

        Task<GlobalResponse<LockOutput>> LockAsync(GlobalRequest<LockInput> input, LogScope logScope = null);

        /// <summary>
        /// Although these parameters are named input, each holds the whole GlobalRequest wrapper,
        /// and the payload type is its generic argument.
        /// </summary>
        Task<GlobalResponse<UnlockOutput>> UnlockAsync(GlobalRequest<UnlockInput> input, LogScope logScope = null);

        // Транзакции:

        Task<GlobalResponse<BeginTransactionOutput>> BeginTransactionAsync(GlobalRequest<BeginTransactionInput> input, LogScope logScope = null);

        Task<GlobalResponse<CommitTransactionOutput>> CommitTransactionAsync(GlobalRequest<CommitTransactionInput> input, LogScope logScope = null);

        Task<GlobalResponse<RollbackTransactionOutput>> RollbackTransactionAsync(GlobalRequest<RollbackTransactionInput> input, LogScope logScope = null);

        // Уровень данных:

        Task<GlobalResponse<SetSchemaOutput>> SetSchemaAsync(GlobalRequest<SetSchemaInput> input, LogScope logScope = null);

        Task<GlobalResponse<SelectOutput>> SelectAsync(GlobalRequest<SelectInput> input, LogScope logScope = null);

        Task<GlobalResponse<InsertOutput>> InsertAsync(GlobalRequest<InsertInput> input, LogScope logScope = null);

        Task<GlobalResponse<UpdateOutput>> UpdateAsync(GlobalRequest<UpdateInput> input, LogScope logScope = null);

        Task<GlobalResponse<DeleteOutput>> DeleteAsync(GlobalRequest<DeleteInput> input, LogScope logScope = null);
    }
}
