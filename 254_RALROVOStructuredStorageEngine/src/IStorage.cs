/*
 * Declares the engine-side storage contract: a liveness check, key locking, transaction control,
 * schema setup and the four row operations. Each operation takes a cancellation token and an
 * optional log scope that defaults to null.
 */
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Logging;
using RALROVO.StructuredStorage.Shared;

namespace RALROVO.StructuredStorage.Engine
{
    public interface IStorage
    {
        void Dispose();
        /// <summary>
        /// Takes only a cancellation token, with no input and no log scope, unlike the other async
        /// members here.
        /// </summary>
        Task ProcessCycleAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Returns a plain bool rather than an output type, unlike the other operations.
        /// </summary>
        Task<bool> PingAsync(CancellationToken cancellationToken, LogScope logScope = null);
        Task<LockOutput> LockAsync(LockInput input, CancellationToken cancellationToken, LogScope logScope = null);
        Task<UnlockOutput> UnlockAsync(UnlockInput input, CancellationToken cancellationToken, LogScope logScope = null);

        /// <summary>
        /// Begin, commit and rollback each have their own input and output pair.
        /// </summary>
        Task<BeginTransactionOutput> BeginTransactionAsync(BeginTransactionInput input, CancellationToken cancellationToken, LogScope logScope = null);
        Task<CommitTransactionOutput> CommitTransactionAsync(CommitTransactionInput input, CancellationToken cancellationToken, LogScope logScope = null);
        Task<RollbackTransactionOutput> RollbackTransactionAsync(RollbackTransactionInput input, CancellationToken cancellationToken, LogScope logScope = null);

        Task<SetSchemaOutput> SetSchemaAsync(SetSchemaInput input, CancellationToken cancellationToken, LogScope logScope = null);

        Task<SelectOutput> SelectAsync(SelectInput input, CancellationToken cancellationToken, LogScope logScope = null);
        Task<InsertOutput> InsertAsync(InsertInput input, CancellationToken cancellationToken, LogScope logScope = null);
        Task<UpdateOutput> UpdateAsync(UpdateInput input, CancellationToken cancellationToken, LogScope logScope = null);
        Task<DeleteOutput> DeleteAsync(DeleteInput input, CancellationToken cancellationToken, LogScope logScope = null);
    }
}
