/*
 * Contracts for per-row actions run against an ISSContext. Reading is synchronous and yields a
 * reader starting at offset, which defaults to 0. Insert, update and delete are asynchronous and
 * return wrapped results.
 */
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
    public interface ISelector
    {
        SSReader GetReader(ISSContext context, int offset = 0);
    }

    //
    // Api operations
    //
    public interface IInserter
    {
        Task<StructuredStorageMethodClientResult<InsertResult>> InsertAsync(ISSContext context);
    }

    public interface IUpdater
    {
        Task<StructuredStorageMethodClientResult<UpdateResult>> UpdateAsync(ISSContext context);
    }

    public interface IDeleter
    {
        Task<StructuredStorageMethodClientResult<DeleteResult>> DeleteAsync(ISSContext context);
    }
}
