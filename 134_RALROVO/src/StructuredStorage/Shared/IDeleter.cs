/*
 * Delete step run against an ISSContext, which both operations and transactions implement.
 */
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
 public interface IDeleter
 {
  Task<StructuredStorageMethodClientResult<DeleteResult>> DeleteAsync(ISSContext context);
 }
}
