/*
 * Insert step run against an ISSContext, which both operations and transactions implement.
 */
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
 public interface IInserter
 {
  Task<StructuredStorageMethodClientResult<InsertResult>> InsertAsync(ISSContext context);
 }
}
