using System.Threading;

namespace RALROVO.Service.Shared.Cache
{
    /// <summary>
    /// Work only for TCacheNode. So for published cache, it can /!\ not /!\ be given to an action delegate.
    /// </summary>
    public interface ICacheInternal<TCacheNode>
        where TCacheNode : ICacheNode, ICacheNodeSetRoot, new()
    {
        /// <summary>
        /// The projection factory receives a node and a version, and both can be null.
        /// </summary>
        TProjection BeginReadOnly<TProjection>(CancellationToken cancellationToken, int? version, System.Func<TCacheNode?, int?, TProjection> projectionCreator);
        TProjection BeginReadWrite<TProjection>(CancellationToken cancellationToken, System.Func<TCacheNode?, int?, TProjection> projectionCreator);
        /// <summary>
        /// Takes the version that was handed out by BeginReadOnly.
        /// </summary>
        void EndReadOnly(int version);
        void EndReadWriteWithRollback();
        /// <summary>
        /// Returns the version number given to the committed data.
        /// </summary>
        int EndReadWriteWithCommit();
    }

    public interface ICache
    {
        /// <summary>
        /// Internal
        /// </summary>
        /// <returns></returns>
        object? GetData();
    }
}
