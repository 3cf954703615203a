/*
 * A transaction context tied to its parent operation, ending by either commit or rollback.
 */
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
    public interface ISSTransaction
        : ISSContext
    {
        ISSOperation Operation { get; }
        string TransactionId { get; }
        Task<StructuredStorageMethodClientResult<CommitTransactionOutput>> CommitAsync();
        Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>> RollbackAsync();
    }
}
