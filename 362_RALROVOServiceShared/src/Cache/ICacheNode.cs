namespace RALROVO.Service.Shared.Cache
{
    /// <summary>
    /// nécessaire pour couper cache du node
    /// </summary>
    public interface ICacheNodeSetRoot
    {
        /// <summary>
        /// Called once, straight after creation, to link the node to its owning cache.
        /// </summary>
        void SetRootCacheJustAfterCreation(ICache cacheRoot);
    }

    public interface ICacheNode
    {
        bool IsPending { get; }

        int? CommitedVersion { get; }

        /// <summary>
        /// Marks the node as holding uncommitted changes.
        /// </summary>
        void SignalPending();

        /// <summary>
        /// Returns false when there was nothing pending to commit.
        /// </summary>
        bool Commit(int version);

        void Rollback();

        /// <summary>
        /// will clear all commited versions lower than firstVersionToKeep, retaining the floating (latest) version if at least one version is found before firstVersionToKeep
        /// </summary>
        int Clear(int firstVersionToKeep);

        int ClearKeepOnlyLastVersionAndReset(int resetToVersion);
    }
}
