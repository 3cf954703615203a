/*
 * Caches domain, user, group, application and permission data in memory, each cache wrapping one
 * SimpleCache. The shared base class reads two millisecond timings from the executable's
 * appSettings and applies them to every entry it stores. DomainCache and UserCache each keep two
 * base caches, one keyed by Guid and one by name, so a single object can be found by either key.
 * Storing, clearing and resetting go through both indexes together so they stay in step.
 */
using System;
using RALROVO.Core.Caching;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using System.Configuration;

namespace RALROVO.Domain2.Store.Cache
{
    /// <summary>
    /// Every subclass reads configuration in its own constructor, so each instance gets the current
    /// settings when it is built.
    /// </summary>
    internal abstract class ItemCacheBase<K, V>
    {
        private SimpleCache<K, V> m_Cache;
        /// <summary>
        /// Entry lifetime passed to SetItem, taken from CacheElementValidity in milliseconds.
        /// </summary>
        private TimeSpan m_CacheElementValidity;
        /// <summary>
        /// Interval handed to the SimpleCache constructor, taken from CacheCheckElementsValidity in
        /// milliseconds.
        /// </summary>
        private TimeSpan m_CacheCheckElementsValidity;
        internal ItemCacheBase()
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            try
            {
                // Values are milliseconds, so a setting of "60000" gives 60 seconds. A missing key
                // makes the Settings indexer return null and .Value throws, and a non-numeric
                // value makes int.Parse throw. Both land in the catch below.
                m_CacheElementValidity = new TimeSpan(0, 0, 0, 0, int.Parse(configuration.AppSettings.Settings["CacheElementValidity"].Value));
                m_CacheCheckElementsValidity = new TimeSpan(0, 0, 0, 0, int.Parse(configuration.AppSettings.Settings["CacheCheckElementsValidity"].Value));
                // Must run after both fields are set, since ResetCache passes
                // m_CacheCheckElementsValidity to the new SimpleCache.
                ResetCache();
            }
            catch (System.Exception ex)
            {
                // Any setup failure surfaces as a single DomainException, with the cause kept as
                // the inner exception.
                throw new DomainException(DomainExceptionType.Unknown, "Error during cache init!", ex);
            }
        }
        internal void SetItemToCache(K key, V value)
        {
            m_Cache.SetItem(key, value, m_CacheElementValidity, true);
        }
        internal V GetCachedItem(K key)
        {
            return m_Cache.GetItem(key);
        }
        internal void ClearCachedItem(K key)
        {
            // Overwrites only keys that currently return a non-null value, and does so with a
            // default value and a zero lifetime.
            if (m_Cache.GetItem(key) != null)
            {
                m_Cache.SetItem(key, default(V), new TimeSpan(0), false);
            }
        }
        internal void ResetCache()
        {
            //Garbage collector will clean object
            m_Cache = null;
            // Swaps in a fresh SimpleCache, so every entry is dropped at once. The timing still
            // comes from the value read at construction.
            m_Cache = new SimpleCache<K, V>(m_CacheCheckElementsValidity);
        }
    }
    internal class ApplicationCache : ItemCacheBase<UInt32, ApplicationInfo>
    {
        public ApplicationCache()
            : base()
        {
        }
    }
    /// <summary>
    /// Both inner caches hold the same DomainInfoDetail instance, one under its Guid and one under
    /// its DomainName.
    /// </summary>
    internal class DomainCache
    {
        DomainCacheByGuid m_DomainCacheByGuid;
        DomainCacheByDomainName m_DomainCacheByDomainName;
        internal DomainCache()
        {
            m_DomainCacheByGuid = new DomainCacheByGuid();
            m_DomainCacheByDomainName = new DomainCacheByDomainName();
        }
        /// <summary>
        /// Each index is filled only when its key exists, so a domain without a Guid is reachable
        /// by name alone.
        /// </summary>
        internal void SetItemToCache(DomainInfoDetail domain)
        {
            if (domain.Guid.HasValue)
            {
                m_DomainCacheByGuid.SetItemToCache(domain.Guid.Value, domain);
            }
            if (!String.IsNullOrEmpty(domain.DomainName))
            {
                m_DomainCacheByDomainName.SetItemToCache(domain.DomainName, domain);
            }
        }
        /// <summary>
        /// A supplied Guid always wins. If it misses, null comes back even when domainName would
        /// have matched.
        /// </summary>
        internal DomainInfoDetail GetCachedItem(Guid? domainGuid, String domainName)
        {
            if (domainGuid.HasValue)
            {
                return m_DomainCacheByGuid.GetCachedItem(domainGuid.Value);
            }
            else if (!String.IsNullOrEmpty(domainName))
            {
                return m_DomainCacheByDomainName.GetCachedItem(domainName);
            }
            return null;
        }
        internal void ClearCachedItem(DomainInfoDetail domain)
        {
            ClearCachedItem(domain.Guid, domain.DomainName);
        }
        internal void ClearCachedItem(Guid? domainGuid, String domainName)
        {
            // Fetches the cached object first, so both of its keys are cleared even when the
            // caller passed only one. If the lookup misses, nothing is cleared.
            DomainInfoDetail domain = GetCachedItem(domainGuid, domainName);
            if (domain != null)
            {
                if (domain.Guid.HasValue)
                {
                    m_DomainCacheByGuid.ClearCachedItem(domain.Guid.Value);
                }
                if (!String.IsNullOrEmpty(domain.DomainName))
                {
                    m_DomainCacheByDomainName.ClearCachedItem(domain.DomainName);
                }
            }
        }
        internal void ResetCache()
        {
            m_DomainCacheByGuid.ResetCache();
            m_DomainCacheByDomainName.ResetCache();
        }
        class DomainCacheByGuid : ItemCacheBase<Guid, DomainInfoDetail>
        {
            public DomainCacheByGuid()
                : base()
            {
            }
        }
        class DomainCacheByDomainName : ItemCacheBase<String, DomainInfoDetail>
        {
            public DomainCacheByDomainName()
                : base()
            {
            }
        }
    }
    internal class DomainLimitationCache : ItemCacheBase<Guid, System.Collections.Generic.List<DomainLimitation>>
    {
        public DomainLimitationCache()
        {
        }
    }
    internal class DomainAuthTypePolicyInfoCache : ItemCacheBase<Guid, System.Collections.Generic.List<AuthTypePolicyInfo>>
    {
        public DomainAuthTypePolicyInfoCache()
        {
        }
    }
    /// <summary>
    /// Tuple compares by its components, so equal Guid and role pairs find the same entry.
    /// </summary>
    internal class DomainRoleDefaultPermissionCache : ItemCacheBase<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, System.Collections.Generic.List<PermissionInfo>>
    {
        public DomainRoleDefaultPermissionCache()
        {
        }
    }
    /// <summary>
    /// Maps a Guid to a list of Guid and optional DateTime pairs.
    /// </summary>
    internal class UserGroupsCache : ItemCacheBase<Guid, System.Collections.Generic.List<Tuple<Guid, DateTime?>>>
    {
        public UserGroupsCache()
        {
        }
    }
    internal class GroupCache : ItemCacheBase<Guid, GroupInfo>
    {
        public GroupCache()
        {
        }
    }
    /// <summary>
    /// Same two-index scheme as DomainCache. The second key is UserInfoBaseData.FullyQualifiedName,
    /// which is guarded against a null UserInfoBaseData.
    /// </summary>
    internal class UserCache
    {
        UserCacheByGuid m_UserCacheByGuid;
        UserCacheByFullName m_UserCacheByFullName;
        internal UserCache()
        {
            m_UserCacheByGuid = new UserCacheByGuid();
            m_UserCacheByFullName = new UserCacheByFullName();
        }
        internal void SetItemToCache(UserInfoBase user)
        {
            if (user.Guid.HasValue)
            {
                m_UserCacheByGuid.SetItemToCache(user.Guid.Value, user);
            }
            if (user.UserInfoBaseData != null && !String.IsNullOrEmpty(user.UserInfoBaseData.FullyQualifiedName))
            {
                m_UserCacheByFullName.SetItemToCache(user.UserInfoBaseData.FullyQualifiedName, user);
            }
        }
        /// <summary>
        /// Guid lookup takes priority over fullName, the same as in DomainCache.GetCachedItem.
        /// </summary>
        internal UserInfoBase GetCachedItem(Guid? userGuid, String fullName)
        {
            if (userGuid.HasValue)
            {
                return m_UserCacheByGuid.GetCachedItem(userGuid.Value);
            }
            else if (!String.IsNullOrEmpty(fullName))
            {
                return m_UserCacheByFullName.GetCachedItem(fullName);
            }
            return null;
        }
        internal void ClearCachedItem(UserInfoBase user)
        {
            // Passes null as the name when UserInfoBaseData is missing, which leaves only the Guid
            // for the lookup.
            ClearCachedItem(user.Guid, user.UserInfoBaseData != null ? user.UserInfoBaseData.FullyQualifiedName : null);
        }
        internal void ClearCachedItem(Guid? userGuid, String fullName)
        {
            // Resolves the stored user so that both of its keys get cleared together.
            UserInfoBase user = GetCachedItem(userGuid, fullName);
            if (user != null)
            {
                if (user.Guid.HasValue)
                {
                    m_UserCacheByGuid.ClearCachedItem(user.Guid.Value);
                }
                if (user.UserInfoBaseData != null && !String.IsNullOrEmpty(user.UserInfoBaseData.FullyQualifiedName))
                {
                    m_UserCacheByFullName.ClearCachedItem(user.UserInfoBaseData.FullyQualifiedName);
                }
            }
        }
        internal void ResetCache()
        {
            m_UserCacheByGuid.ResetCache();
            m_UserCacheByFullName.ResetCache();
        }
        class UserCacheByGuid : ItemCacheBase<Guid, UserInfoBase>
        {
            public UserCacheByGuid()
                : base()
            {
            }
        }
        class UserCacheByFullName : ItemCacheBase<String, UserInfoBase>
        {
            public UserCacheByFullName()
                : base()
            {
            }
        }
    }
    internal class UserAuthInfoCache : ItemCacheBase<Guid, System.Collections.Generic.List<AuthInfo>>
    {
        public UserAuthInfoCache()
        {
        }
    }

}
