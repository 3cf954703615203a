/*
 * Engine-side storage contract covering a liveness ping, key locking, transactions and the data
 * operations: schema, select, insert, update and delete. Each operation takes a typed input, a
 * CancellationToken and an optional LogScope that defaults to null, and returns a task of a typed
 * output. ProcessCycleAsync takes only a token.
 */
using RALROVO.StructuredStorage.Shared;
using System;
using System.Threading.Tasks;
using System.Threading;
using RALROVO.Core.Logging;

namespace RALROVO.StructuredStorage.Engine {
    public interface IStorage {
        /// <summary>
        /// Declared as a plain method, not by inheriting IDisposable. A variable typed IStorage
        /// therefore cannot be used in a using statement and must be disposed by calling this
        /// method.
        /// </summary>
        void Dispose();

        Task ProcessCycleAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the other operations, the ping has no input type and reports only a Boolean.
        /// </summary>
        Task<Boolean> PingAsync(CancellationToken cancellationToken, LogScope logScope = null);

        // Блокировка:

        Task<LockOutput> LockAsync(LockInput input, CancellationToken cancellationToken, LogScope logScope = null);

        Task<UnlockOutput> UnlockAsync(UnlockInput input, CancellationToken cancellationToken, LogScope logScope = null);

        // Транзакции:

        Task<BeginTransactionOutput> BeginTransactionAsync(BeginTransactionInput input, CancellationToken cancellationToken, LogScope logScope = null);

        Task<CommitTransactionOutput> CommitTransactionAsync(CommitTransactionInput input, CancellationToken cancellationToken, LogScope logScope = null);

        Task<RollbackTransactionOutput> RollbackTransactionAsync(RollbackTransactionInput input, CancellationToken cancellationToken, LogScope logScope = null);

        // Уровень данных:

        Task<SetSchemaOutput> SetSchemaAsync(SetSchemaInput input, CancellationToken cancellationToken, LogScope logScope = null);

        Task<SelectOutput> SelectAsync(SelectInput input, CancellationToken cancellationToken, LogScope logScope = null);

        Task<InsertOutput> InsertAsync(InsertInput input, CancellationToken cancellationToken, LogScope logScope = null);

        Task<UpdateOutput> UpdateAsync(UpdateInput input, CancellationToken cancellationToken, LogScope logScope = null);

        Task<DeleteOutput> DeleteAsync(DeleteInput input, CancellationToken cancellationToken, LogScope logScope = null);
    }
}
