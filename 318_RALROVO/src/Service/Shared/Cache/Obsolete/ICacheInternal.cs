/*
 * Begin methods wrap a node and optional version in a projection the caller builds. Each Begin
 * needs its matching End, and a read-write session ends by commit or rollback.
 */
using System;
using System.Threading;

namespace RALROVO.Service.Shared.Cache.Obsolete;

public interface ICacheInternal<TCacheNode> where TCacheNode : ICacheNode, ICacheNodeSetRoot, new()
{
  TProjection BeginReadOnly<TProjection>(CancellationToken cancellationToken, int? version, Func<TCacheNode, int?, TProjection> projectionCreator);
  TProjection BeginReadWrite<TProjection>(CancellationToken cancellationToken, Func<TCacheNode, int?, TProjection> projectionCreator);
  void EndReadOnly(int version);
  void EndReadWriteWithRollback();
  int EndReadWriteWithCommit();
}
