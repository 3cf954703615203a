using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Store.Cache
{
  /// <summary>
  /// cache for user auth information
  /// Guid: user guid
  /// List of AuthInfo: auth info of users cached in UserCache
  /// </summary>
  internal class UserAuthInfoCache : ItemCacheBase<Guid, List<AuthInfo>>
  {
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="cacheConfig">cacheConfig</param>
    internal UserAuthInfoCache(CacheConfig cacheConfig) : base(cacheConfig) { }
  }
}
