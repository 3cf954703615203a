namespace RALROVO.Service.Shared.Cache.Obsolete;

public interface ICacheNode
{
  bool IsPending { get; }

  /// <summary>
  /// Null indicates an item not persisted yet (never committed)
  /// </summary>
  int? CommitedVersion { get; }

  void SignalPending();

  bool Commit(int version);

  void Rollback();

  /// <summary>
  /// Returns a count; versions below firstVersionToKeep are dropped.
  /// </summary>
  int Clear(int firstVersionToKeep);

  int ClearKeepOnlyLastVersionAndReset(int resetToVersion);
}

public interface ICacheNodeSetRoot
{
  /// <summary>
  /// Called once right after construction, which the new() constraint allows.
  /// </summary>
  void SetRootCacheJustAfterCreation(ICache cacheRoot);
}
