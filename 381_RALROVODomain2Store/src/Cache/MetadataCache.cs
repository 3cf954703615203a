/*
 * Keeps each user's metadata groups in memory, loading a user's list from the store on first need
 * and handing out copies afterwards. One process-wide instance guards the dictionary with a
 * single-slot semaphore, which each public method holds while touching cached lists; the private
 * loader assumes it is already held. Updates and deletes change the cached objects at once and
 * queue the store write plus an audit entry through LazyOperationManager. Inserts write to the
 * store first and then drop the user's entry so the next read reloads it.
 */
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.LazyOperations;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Store.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.Cache
{
  internal class MetadataCache
  {
    #region Data

    /// <summary>
    /// Maps a user Guid to that user's groups, one UserMetadataInfo per application; an entry
    /// appears when a read, update or delete first loads it, and InsertMetadata removes it.
    /// </summary>
    private Dictionary<Guid, List<UserMetadataInfo>> m_MetadataCache;
    /// <summary>
    /// Initial and maximum count of 1 make it an async mutex; SemaphoreSlim is not tied to a
    /// thread, so it can stay held across the awaited store load.
    /// </summary>
    private SemaphoreSlim m_CacheLock;
    private static MetadataCache m_Instance;

    #endregion

    #region Singleton

    public static MetadataCache GetInstance()
    {
      // if m_constructorLock is not locked:
      //    - lock m_constructorLock
      //    - if m_Instance is null:
      //      - create new MetadataCache instance
      //
      // return m_Instance
      lock (m_constructorLock)
      {
        if (m_Instance == null)
        {
          m_Instance = new MetadataCache();
        }
      }

      return m_Instance;
    }

    private MetadataCache()
    {
      // Lock to prevent reading inconsistent data
      m_CacheLock = new SemaphoreSlim(1, 1);

      m_MetadataCache = new Dictionary<Guid, List<UserMetadataInfo>>();
    }

    // object used for locking in constructor
    private static object m_constructorLock = new object();

    #endregion

    /// <summary>
    /// Returns the live cached list, not a copy, so the caller must hold m_CacheLock while reading
    /// or changing it; a miss awaits the store with the lock held, so a second caller waits rather
    /// than loading the same user again.
    /// </summary>
    private async Task<List<UserMetadataInfo>> GetMetadataInternal_NeedToLock(Guid user)
    {
      if (!m_MetadataCache.ContainsKey(user))
      {
        m_MetadataCache.Add(user, await StoreProvider.GetProvider().GetStore().GetUserMetadataInfoAsync(user));
      }
      return m_MetadataCache[user];
    }

    /// <summary>
    /// A null appId returns every group; otherwise only groups whose ApplicationInfo.Id equals it,
    /// so groups without ApplicationInfo drop out. For example, groups for apps 3, 5 and one with
    /// no info, queried with appId 5, give just the app 5 group.
    /// </summary>
    public async Task<IEnumerable<UserMetadataInfo>> GetMetadata(Guid user, uint? appId)
    {
      using (new StoreStatisticsOperator("", "MetadataCache.GetMetadata"))
      {
        // Lock to prevent reading inconsistent data
        await m_CacheLock.WaitAsync();
        try
        {
          // Copy to prevent block the object from the cache
          IEnumerable<UserMetadataInfo> res = (await GetMetadataInternal_NeedToLock(user)).Select(x => x.Copy()).ToList();

          // If appId is provided, filter out metadata with different appId
          if (appId != null)
            return res.Where(x => x.ApplicationInfo != null && x.ApplicationInfo.Id == appId).AsEnumerable();
          // The items are copied into a new list before release, so enumeration does not touch
          // the cached list.
          return res;
        }
        finally
        {
          m_CacheLock.Release();
        }
      }
    }

    public async Task UpdateMetadata(Guid user, UserMetadataInfo metadata, AuditMessageCtx auditMessageCtx)
    {
      using (new StoreStatisticsOperator("", "MetadataCache.UpdateMetadata"))
      {
        // The request is rejected before any lock is taken, so neither cache nor store is touched.
        if (metadata.ApplicationInfo == null || metadata.Metadata == null || metadata.Metadata.Count == 0)
          throw new DomainException(DomainExceptionType.ServiceParameterError_AlreadyExist, "metadata.ApplicationInfo and metadata.Metadata can not be null or emty");

        // Cache original metadata for audit insert
        UserMetadataInfo cachedOrigMetadata = new UserMetadataInfo();
        // Only the application is carried over; the item list starts empty and collects copies of
        // the cached items being replaced, so the audit records prior values of the changed items
        // only.
        cachedOrigMetadata.ApplicationInfo = metadata.ApplicationInfo;
        cachedOrigMetadata.Metadata = new List<UserMetadataInfoData>();

        // Lock to prevent changing inconsistent data in memory
        await m_CacheLock.WaitAsync();
        try
        {
          // Find matching metadata group
          UserMetadataInfo cachedMetadata = (await GetMetadataInternal_NeedToLock(user)).FirstOrDefault(m => m.ApplicationInfo != null && m.ApplicationInfo.Id == metadata.ApplicationInfo.Id);

          if (cachedMetadata != null)
          {
            for (int i = 0; i < cachedMetadata.Metadata.Count; i++)
            {
              UserMetadataInfoData cachedData = cachedMetadata.Metadata[i];

              for (int j = 0; j < metadata.Metadata.Count; j++)
              {
                UserMetadataInfoData newData = metadata.Metadata[j];

                // Items match by Guid. A new item with no matching cached Guid is not added to the
                // cache, and if the user has no group for this application the cache is unchanged,
                // yet the store update below still gets the full metadata.
                if (cachedData.Guid != null && cachedData.Guid == newData.Guid)
                {
                  // cache original metadata for audit insert
                  cachedOrigMetadata.Metadata.Add(cachedData.Copy());

                  // update metadata in cache
                  cachedMetadata.Metadata[i] = newData;
                }
              }
            }
          }
        }
        finally
        {
          m_CacheLock.Release();
        }

        // The store update and the audit run later in the lazy transaction, after the lock is
        // released.
        LazyOperationManager.AddAction(delegate (string lazyTransaction)
        {
          StoreProvider.GetProvider().GetStore().UpdateUserMetadataInfoAsync(user, metadata, lazyTransaction).Wait();
          StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "User Metadata updated", lazyTransaction, cachedOrigMetadata, metadata).Wait();
        });
      }
    }

    public async Task InsertMetadata(Guid user, UserMetadataInfo metadata, AuditMessageCtx auditMessageCtx)
    {
      using (new StoreStatisticsOperator("", "MetadataCache.InsertMetadata"))
      {
        if (metadata.ApplicationInfo == null)
          throw new DomainException(DomainExceptionType.ServiceParameterError_AlreadyExist, "metadata.ApplicationInfo can not be null");

        // The store insert and the audit happen before the cache is touched; if either throws, the
        // cached entry stays as it was.
        await StoreProvider.GetProvider().GetStore().InsertUserMetadataInfoAsync(user, metadata, true);
        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Metadata inserted", null, null, metadata);

        // Lock to prevent changing inconsistent data in memory
        await m_CacheLock.WaitAsync();
        try
        {
          // Dropping the whole user entry makes the next read reload the list from the store,
          // inserted data included.
          if (m_MetadataCache.ContainsKey(user))
            m_MetadataCache.Remove(user);
        }
        finally
        {
          m_CacheLock.Release();
        }
      }
    }

    public async Task DeleteMetadata(Guid user, Guid metadataGuid, AuditMessageCtx auditMessageCtx)
    {
      using (new StoreStatisticsOperator("", "MetadataCache.DeleteMetadata"))
      {
        UserMetadataInfoData metadataToDelete = null;

        // Lock to prevent changing inconsistent data in memory
        await m_CacheLock.WaitAsync();
        try
        {
          List<UserMetadataInfo> metadataInfo = await GetMetadataInternal_NeedToLock(user);

          // Find matching metadata tag to delete
          UserMetadataInfo cachedMetadata = null;
          // The inner break stops at the first item with the Guid, and the outer break keeps the
          // group that holds it.
          foreach (var metadataTag in metadataInfo)
          {
            foreach (var data in metadataTag.Metadata)
            {
              if (data.Guid == metadataGuid)
              {
                metadataToDelete = data;
                break;
              }
            }

            if (metadataToDelete != null)
            {
              cachedMetadata = metadataTag;
              break;
            }
          }

          // With no match the cache is left as is, but the lazy store delete below is still queued
          // and its audit gets a null original.
          if (cachedMetadata != null)
          {
            // delete metadata from cache
            cachedMetadata.Metadata.Remove(metadataToDelete);
          }
        }
        finally
        {
          m_CacheLock.Release();
        }

        LazyOperationManager.AddAction(delegate (string lazyTransactionName)
        {
          StoreProvider.GetProvider().GetStore().DeleteUserMetadataAsync(metadataGuid, user, lazyTransactionName).Wait();

          StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Metadata deleted", lazyTransactionName, metadataToDelete, null).Wait();
        });
      }
    }
  }
}
