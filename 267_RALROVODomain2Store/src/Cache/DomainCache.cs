/*
 * Keeps domain details in two deferred-clear caches at once, one keyed by Guid and one by domain
 * name, so the same DomainInfoDetail can be found either way. Writes go to each index whose key
 * the domain has, and reads prefer the Guid. Clears and resets are forwarded to both indexes with
 * the same transaction name. The file also declares thin ItemCacheBase specialisations for other
 * domain data.
 */
using RALROVO.Core.Caching;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Store.Cache
{
    internal class DomainCache
    {
        private class DomainCacheByGuid : ItemCacheBase<Guid, DomainInfoDetail>
        {
            #region Constructor
            internal DomainCacheByGuid(CacheConfig cacheConfig) : base(cacheConfig)
            { }
            #endregion
        }

        private class DomainCacheByDomainName : ItemCacheBase<String, DomainInfoDetail>
        {
            #region Constructor
            internal DomainCacheByDomainName(CacheConfig cacheConfig) : base(cacheConfig)
            { }
            #endregion
        }

        #region Properties
        private DomainCacheByGuid m_DomainCacheByGuid;
        private DomainCacheByDomainName m_DomainCacheByDomainName;
        #endregion

        #region Constructor
        internal DomainCache(CacheConfig cacheConfig)
        {
            m_DomainCacheByGuid = new DomainCacheByGuid(cacheConfig);
            m_DomainCacheByDomainName = new DomainCacheByDomainName(cacheConfig);
        }
        #endregion

        #region Set/Get/Clear/ResetCache
        internal void SetItemToCache(DomainInfoDetail domain)
        {
            // A domain with no Guid and an empty name is stored in neither index.
            if (domain.Guid.HasValue)
                m_DomainCacheByGuid.SetItemToCache(domain.Guid.Value, domain);
            if (!String.IsNullOrEmpty(domain.DomainName))
                m_DomainCacheByDomainName.SetItemToCache(domain.DomainName, domain);
        }

        internal DomainInfoDetail GetCachedItem(Guid? domainGuid, String domainName)
        {
            // A supplied Guid decides alone: if it misses, the name is not tried.
            if (domainGuid != null)
                return m_DomainCacheByGuid.GetCachedItem(domainGuid.Value);
            if (!String.IsNullOrEmpty(domainName))
                return m_DomainCacheByDomainName.GetCachedItem(domainName);
            return null;
        }

        internal void ClearCachedItem(DomainInfoDetail domain, string transactionName)
        {
            ClearCachedItem(domain.Guid, domain.DomainName, transactionName);
        }

        internal void ClearCachedItem(Guid? domainGuid, String domainName, string transactionName)
        {
            // The cached entry is looked up first so that both keys come from it; clearing by Guid
            // therefore also clears the name entry. When the lookup finds nothing, neither index
            // is touched.
            DomainInfoDetail domain = GetCachedItem(domainGuid, domainName);
            if (domain != null)
            {
                if (domain.Guid.HasValue)
                    m_DomainCacheByGuid.ClearCachedItem(domain.Guid.Value, transactionName);
                if (!String.IsNullOrEmpty(domain.DomainName))
                    m_DomainCacheByDomainName.ClearCachedItem(domain.DomainName, transactionName);
            }
        }

        internal void ResetCache(String transactionName)
        {
            // Each index checks the transaction itself, so both defer or both reset for the same
            // name.
            m_DomainCacheByGuid.ResetCache(transactionName);
            m_DomainCacheByDomainName.ResetCache(transactionName);
        }
        #endregion
    }

    /// <summary>
    /// Keys are domain Guids; each whole list is cached as a single entry.
    /// </summary>
    internal class DomainLimitationCache : ItemCacheBase<Guid, List<DomainLimitation>>
    {
        #region Constructor
        internal DomainLimitationCache(CacheConfig cacheConfig) : base(cacheConfig)
        { }
        #endregion
    }

    /// <summary>
    /// Same pattern as DomainLimitationCache: one list of policies per domain Guid.
    /// </summary>
    internal class DomainAuthTypePolicyInfoCache : ItemCacheBase<Guid, List<AuthTypePolicyInfo>>
    {
        #region Constructor
        internal DomainAuthTypePolicyInfoCache(CacheConfig cacheConfig) : base(cacheConfig)
        { }
        #endregion
    }

    internal class GroupCache : ItemCacheBase<Guid, GroupInfo>
    {
        #region Constructor
        internal GroupCache(CacheConfig cacheConfig) : base(cacheConfig)
        { }
        #endregion
    }

    /// <summary>
    /// Tuple keys compare by their parts, so two separately built tuples with the same Guid and
    /// role find the same entry.
    /// </summary>
    internal class DomainRoleDefaultPermissionCache : ItemCacheBase<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, List<PermissionInfo>>
    {
        #region Constructor
        internal DomainRoleDefaultPermissionCache(CacheConfig cacheConfig) : base(cacheConfig)
        { }
        #endregion
    }
}
