using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using System;

namespace RALROVO.Domain2.Store.Cache
{
  /// <summary>
  /// member to cache user information
  /// </summary>
  internal class UserCache
  {
    /// <summary>
    /// in which user item is the value and user guid is the key
    /// </summary>
    UserCacheByGuid m_UserCacheByGuid;

    /// <summary>
    /// in which user item is the value and user full name is the key
    /// </summary>
    UserCacheByFullName m_UserCacheByFullName;

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="cacheConfig">cacheConfig</param>
    internal UserCache(CacheConfig cacheConfig)
    {
      // Both indexes get the same config, so a user can be found by either key under the same
      // settings.
      m_UserCacheByGuid = new UserCacheByGuid(cacheConfig);
      m_UserCacheByFullName = new UserCacheByFullName(cacheConfig);
    }

    /// <summary>
    /// set user to cache
    /// </summary>
    /// <param name="user">user info instance</param>
    internal void SetItemToCache(UserInfoBase user)
    {
      // A user with no guid is only indexed by full name, and one with no name only by guid; such
      // a user can be missed by a lookup on the other key.
      if (user.Guid.HasValue)
      {
        m_UserCacheByGuid.SetItemToCache(user.Guid.Value, user);
      }
      if (user.UserInfoBaseData != null && !string.IsNullOrEmpty(user.UserInfoBaseData.FullyQualifiedName))
      {
        m_UserCacheByFullName.SetItemToCache(user.UserInfoBaseData.FullyQualifiedName, user);
      }
    }

    /// <summary>
    /// get cached user info item
    /// </summary>
    /// <param name="userGuid">user guid</param>
    /// <param name="fullName">user full name</param>
    /// <returns>user info</returns>
    internal UserInfoBase GetCachedItem(Guid? userGuid, string fullName)
    {
      // Guid wins over name: when a guid is given the name is ignored, even if the guid lookup
      // misses and the name would hit.
      if (userGuid.HasValue)
      {
        return m_UserCacheByGuid.GetCachedItem(userGuid.Value);
      }
      else if (!string.IsNullOrEmpty(fullName))
      {
        return m_UserCacheByFullName.GetCachedItem(fullName);
      }
      // Reached when both guid and name are empty; null means "not cached", the same as a miss.
      return null;
    }

    /// <summary>
    /// clear cached user item
    /// </summary>
    /// <param name="user">user info instance</param>
    /// <param name="transactionName">transaction name</param>
    internal void ClearCachedItem(UserInfoBase user, string transactionName)
    {
      ClearCachedItem(user.Guid, user.UserInfoBaseData?.FullyQualifiedName, transactionName);
    }

    /// <summary>
    /// clear cached user item
    /// </summary>
    /// <param name="userGuid">user guid</param>
    /// <param name="fullName">user full name</param>
    /// <param name="transactionName">transaction name</param>
    internal void ClearCachedItem(Guid? userGuid, string fullName, string transactionName)
    {
      // The cached record is looked up first so that both of its keys are cleared, not just the
      // one the caller passed; otherwise the other index would keep a stale entry.
      UserInfoBase user = GetCachedItem(userGuid, fullName);
      // Nothing is cleared when the lookup misses, so an entry left only in the other index stays.
      if (user != null)
      {
        if (user.Guid.HasValue)
        {
          m_UserCacheByGuid.ClearCachedItem(user.Guid.Value, transactionName);
        }
        if (user.UserInfoBaseData != null && !string.IsNullOrEmpty(user.UserInfoBaseData.FullyQualifiedName))
        {
          m_UserCacheByFullName.ClearCachedItem(user.UserInfoBaseData.FullyQualifiedName, transactionName);
        }
      }
    }

    /// <summary>
    /// reset cache
    /// </summary>
    /// <param name="transactionName">transaction name</param>
    internal void ResetCache(string transactionName)
    {
      // Both indexes are reset together so neither keeps users the other has dropped.
      m_UserCacheByGuid.ResetCache(transactionName);
      m_UserCacheByFullName.ResetCache(transactionName);
    }

    /// <summary>
    /// member to cache user information by user guid
    /// </summary>
    private class UserCacheByGuid : ItemCacheBase<Guid, UserInfoBase>
    {
      /// <summary>
      /// constructor
      /// </summary>
      /// <param name="cacheConfig">cacheConfig</param>
      internal UserCacheByGuid(CacheConfig cacheConfig) : base(cacheConfig) { }
    }

    /// <summary>
    /// member to cache user information by fully qualified name
    /// </summary>
    private class UserCacheByFullName : ItemCacheBase<string, UserInfoBase>
    {
      /// <summary>
      /// constructor
      /// </summary>
      /// <param name="cacheConfig">cacheConfig</param>
      internal UserCacheByFullName(CacheConfig cacheConfig) : base(cacheConfig) { }
    }
  }
}
