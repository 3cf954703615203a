/*
 * A transaction belonging to an operation, itself a context for data steps, finished by
 * CommitAsync or RollbackAsync.
 */
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
 public interface ISSTransaction : ISSContext
 {
  ISSOperation Operation { get; }
  string TransactionId { get; }

  Task<StructuredStorageMethodClientResult<CommitTransactionOutput>> CommitAsync();
  Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>> RollbackAsync();
 }
}
