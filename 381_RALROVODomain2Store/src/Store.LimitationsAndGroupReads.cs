/*
 * Service-layer operations on the domain store: deleting contact and address records with an audit
 * trail, reading and updating auth-type policies and limitations, and reading groups and their
 * members. Each method runs inside a StoreStatisticsOperator named after the operation and passes
 * the call on to the store returned by StoreProvider.GetProvider().GetStore(). Writes join the
 * caller's transaction if it is active; otherwise they start their own and commit or roll it back
 * themselves. Per-domain policy and limitation reads share caches that the matching updates clear,
 * and single-group reads share m_GroupCache under m_GroupCacheLock. DomainException passes through
 * as it is, and any other exception is wrapped as a StoreError DomainException.
 */
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.Changes;
using RALROVO.Domain2.Store.Rules;
using RALROVO.StatServer.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Store.Cache;

namespace RALROVO.Domain2.Store
{
	public partial class Store
	{
        /// <summary>
        /// Deletes one contact record in four steps: read the original record, write the audit
        /// message, delete through the provider store, then signal the domain change. If
        /// transactionName is not an active transaction on the provider store, a new transaction is
        /// started and owned here. It is committed on success and rolled back on any failure. A
        /// transaction that the caller supplied is never committed or rolled back here.
        /// </summary>
        public async Task DeleteContactInfoAsync(Guid contactInfoGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			var transactionStartedHere = false;
			if (!StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName))
			{
				// The random Guid suffix gives each transaction started here its own name, even
				// when the same operation runs many times at once.
				transactionName = "DeleteContactInfoAsync_" + Guid.NewGuid().ToString();
				StartTransaction(transactionName, false);
				transactionStartedHere = true;
			}

			using (new StoreStatisticsOperator(transactionName, "DeleteContactInfo"))
			{
				try
				{
					var auditCtx = auditMessageCtx;
					var trans = transactionName;
					var cInfo = new ContactInfo { Guid = contactInfoGuid, OwnerContext_Domain = domainGuid };
					// The original must be read before the delete. Once the record is removed, the
					// audit entry could no longer capture what was deleted. Only Guid and owning
					// domain are set on the probe object passed in.
					var originalContactInfo = await StoreRules.GetContactInfoOriginal(cInfo, transactionName, auditMessageCtx);
					await StoreRules.InsertAuditDataMessageAsync(auditCtx, "Contact deleted", trans, originalContactInfo);

					// The audit context is passed as null here because the audit message was
					// already written above in the same transaction.
					await StoreProvider.GetProvider().GetStore().DeleteContactInfoAsync(contactInfoGuid, domainGuid, transactionName, null);
					// The change event is raised inside the transaction, before the commit below.
					ChangeController.Instance.DomainChanged(domainGuid);

					if (transactionStartedHere)
					{
						CommitTransaction(transactionName);
					}
				}
				catch (DomainException ex)
				{
					if (transactionStartedHere)
					{
						RollbackTransaction(transactionName);
					}
					// Domain exceptions reach the caller with their own type, such as not found.
					// Only other exceptions are turned into StoreError below.
					throw ex;
				}
				catch (Exception ex)
				{
					if (transactionStartedHere)
					{
						RollbackTransaction(transactionName);
					}
					// The original exception is kept as the inner exception of the StoreError.
					throw new DomainException(DomainExceptionType.StoreError, ex);
				}
			}
		}

		/// <summary>
		/// Same steps as DeleteContactInfoAsync, applied to a contact data record, with its own
		/// transaction prefix and audit text.
		/// </summary>
		public async Task DeleteContactInfoDataAsync(Guid contactInfoDataGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			var transactionStartedHere = false;
			if (!StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName))
			{
				transactionName = "DeleteContactInfoDataAsync_" + Guid.NewGuid().ToString();
				StartTransaction(transactionName, false);
				transactionStartedHere = true;
			}

			using (new StoreStatisticsOperator(transactionName, "DeleteContactInfoData"))
			{
				try
				{
					var auditCtx = auditMessageCtx;
					var trans = transactionName;
                    var cInfo = new ContactInfoData { Guid = contactInfoDataGuid, OwnerContext_Domain = domainGuid };
                    // The original is loaded before the delete, so the audit entry holds the state
                    // that is about to be removed.
                    var originalContactInfo = await StoreRules.GetContactInfoDataOriginal(cInfo, transactionName, auditMessageCtx);
					await StoreRules.InsertAuditDataMessageAsync(auditCtx, "ContactData deleted", trans, originalContactInfo);
					await StoreProvider.GetProvider().GetStore().DeleteContactInfoDataAsync(contactInfoDataGuid, domainGuid, transactionName, null);
					ChangeController.Instance.DomainChanged(domainGuid);

					if (transactionStartedHere)
					{
						CommitTransaction(transactionName);
					}
				}
				catch (DomainException ex)
				{
					if (transactionStartedHere)
					{
						RollbackTransaction(transactionName);
					}
					throw ex;
				}
				catch (Exception ex)
				{
					if (transactionStartedHere)
					{
						RollbackTransaction(transactionName);
					}
					throw new DomainException(DomainExceptionType.StoreError, ex);
				}
			}
		}

		/// <summary>
		/// Same steps as DeleteContactInfoAsync, applied to an address record.
		/// </summary>
		public async Task DeleteAddressInfoAsync(Guid addressInfoGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			var transactionStartedHere = false;
			if (!StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName))
			{
				transactionName = "DeleteAddressInfoAsync_" + Guid.NewGuid().ToString();
				StartTransaction(transactionName, false);
				transactionStartedHere = true;
			}

			using (new StoreStatisticsOperator(transactionName, "DeleteAddressInfo"))
			{
				try
				{
					var auditCtx = auditMessageCtx;
					var trans = transactionName;
                    var addrInfo = new AddressInfo { Guid = addressInfoGuid, OwnerContext_Domain = domainGuid};
                    // The original address is read first because the delete on the next lines
                    // removes it.
                    var originalAddressInfo = await StoreRules.GetAddressInfoOriginal(addrInfo, transactionName, auditMessageCtx);
					await StoreRules.InsertAuditDataMessageAsync(auditCtx, "Address deleted", trans, originalAddressInfo);
					await StoreProvider.GetProvider().GetStore().DeleteAddressInfoAsync(addressInfoGuid, domainGuid, transactionName, null);
					ChangeController.Instance.DomainChanged(domainGuid);

					if (transactionStartedHere)
					{
						CommitTransaction(transactionName);
					}
				}
				catch (DomainException ex)
				{
					if (transactionStartedHere)
					{
						RollbackTransaction(transactionName);
					}
					throw ex;
				}
				catch (Exception ex)
				{
					if (transactionStartedHere)
					{
						RollbackTransaction(transactionName);
					}
					throw new DomainException(DomainExceptionType.StoreError, ex);
				}
			}
		}

		/// <summary>
		/// With a domain Guid, policies are served from m_DomainAuthTypePolicyInfoCache. On a miss
		/// the full, unfiltered list is loaded and cached, so one entry serves every authType
		/// filter. Without a domain Guid, the call goes straight to the provider with the filter
		/// and nothing is cached.
		/// </summary>
		public async Task<List<AuthTypePolicyInfo>> GetDomainAuthTypePolicyAsync(Guid? domainGuid, AuthInfo.AuthInfoKeys_Type? authType, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			using (new StoreStatisticsOperator(transactionName, "GetDomainAuthTypePolicy"))
			{
                try
                {
                    if (domainGuid != null )
                    {
                        List <AuthTypePolicyInfo> policy = m_DomainAuthTypePolicyInfoCache.GetCachedItem(domainGuid.Value);
                        if (policy == null)
                        {
                            // authType is deliberately passed as null so the cache holds every
                            // policy of the domain, and the filter is applied afterwards in
                            // memory.
                            policy = await StoreProvider.GetProvider().GetStore().GetDomainAuthTypePolicyAsync(domainGuid, default(AuthInfo.AuthInfoKeys_Type?), transactionName, null);
                            // cache the domain without optional filter
                            m_DomainAuthTypePolicyInfoCache.SetItemToCache(domainGuid.Value, policy);
                        }

                        // now copy the cache to new list and use optionalfilter
                        var result = new List<AuthTypePolicyInfo>(policy.Count);

                        // Example: if the cached list holds types A, B, A and authType is A, the
                        // result holds copies of the two A entries. If authType is null, it holds
                        // copies of all three.
                        foreach (var authInfo in policy)
                        {
                            if (authType != null)
                            {
                                if (authType != authInfo.AuthType)
                                {
                                    continue;
                                }
                            }
                            // Copy() is used instead of the cached instance, so the returned list
                            // holds objects other than those stored in the cache entry.
                            result.Add(authInfo.Copy());
                        }

                        return result;

                    }
                    // A null domain bypasses the cache completely, and filtering is left to the
                    // provider.
                    return await StoreProvider.GetProvider().GetStore().GetDomainAuthTypePolicyAsync(domainGuid, authType, transactionName, null);
				}
                catch (DomainException ex)
                {
                    throw ex;
                }
				catch (Exception ex)
                {
                        throw new DomainException(DomainExceptionType.StoreError, ex);
					
                }
			}
		}

        /// <summary>
        /// Same caching scheme as GetDomainAuthTypePolicyAsync, keyed by domain Guid in
        /// m_DomainLimitationCache, but with no filter to apply.
        /// </summary>
        public async Task<List<DomainLimitation>> GetDomainLimitationsAsync(Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetDomainLimitations"))
            {
                try
                {
                    if (domainGuid != null)
                    {
                        // UpdateDomainLimitationsAsync clears this entry, so the next read after
                        // an update reloads from the store.
                        List<DomainLimitation> limits = m_DomainLimitationCache.GetCachedItem(domainGuid.Value);
                        if (limits == null)
                        {
                            limits = await StoreProvider.GetProvider().GetStore().GetDomainLimitationsAsync(domainGuid, transactionName, null);
                            // cache the domain without optional filter
                            m_DomainLimitationCache.SetItemToCache(domainGuid.Value, limits);
                        }

                        // now copy the cache to new list and use optionalfilter
                        var result = new List<DomainLimitation>(limits.Count);

                        foreach (var limitInfo in limits)
                        {
                            // Every cached limitation is copied, so the caller's list is separate
                            // from the cached one.
                            result.Add(limitInfo.Copy());
                        }

                        return result;

                    }
                    return await StoreProvider.GetProvider().GetStore().GetDomainLimitationsAsync(domainGuid, transactionName, null);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreError, ex);

                }
            }
        }

        /// <summary>
        /// Reads the used limitation values for a domain, optionally narrowed to one key, straight
        /// from the provider with no caching.
        /// </summary>
        public async Task<List<DomainLimitation>> GetDomainLimitation_UsedAsync(Guid domainGuid, DomainLimitation.DomainLimitationsKeys_Key? key, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetDomainLimitation_Used"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetDomainLimitation_UsedAsync(domainGuid, key, transactionName, null);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreError, ex);

                }
            }
        }
        
        /// <summary>
        /// Uncached read of the system-wide limitations, also used by UpdateSystemLimitationsAsync
        /// to capture the old state for auditing.
        /// </summary>
        public async Task<List<SystemLimitation>> GetSystemLimitationsAsync(string transactionName, AuditMessageCtx auditMessageCtx)
		{
			using (new StoreStatisticsOperator(transactionName, "GetSystemLimitations"))
			{
				try
				{
					return await StoreProvider.GetProvider().GetStore().GetSystemLimitationsAsync(transactionName, null);
				}
				catch (DomainException ex)
				{
					throw ex;
				}
				catch (Exception ex)
				{
					throw new DomainException(DomainExceptionType.StoreError, ex);
				}
			}
		}

		/// <summary>
		/// Uncached read of used system limitation values, optionally narrowed to one key.
		/// </summary>
		public async Task<List<SystemLimitation>> GetSystemLimitations_UsedAsync(SystemLimitation.SystemLimitationKeys_Key? key, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			using (new StoreStatisticsOperator(transactionName, "GetSystemLimitation_Used"))
			{
				try
				{
					return await StoreProvider.GetProvider().GetStore().GetSystemLimitation_UsedAsync(key, transactionName, null);
				}
				catch (DomainException ex)
				{
					throw ex;
				}
				catch (Exception ex)
				{
					throw new DomainException(DomainExceptionType.StoreError, ex);
				}
			}
		}

        // if domainGuid == null -> update the system policy
		public async Task UpdateDomainAuthTypePolicyAsync(List<AuthTypePolicyInfo> policy, Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			// The outer try only converts errors. The inner catch rolls back a transaction owned
			// here and rethrows, and then the outer catches either pass a DomainException through
			// or wrap anything else as StoreError.
			try
			{
				bool transactionStartedHere = false;
				if (!IsTransactionSet(transactionName))
				{
					transactionName = "UpdateDomainAuthTypePolicyAsync_" + Guid.NewGuid().ToString();
					StartTransaction(transactionName, false);
					transactionStartedHere = true;
				}

				using (new StoreStatisticsOperator(transactionName, "UpdateDomainAuthTypePolicy"))
				{
					try
					{
                        // Grouping by AuthType produces one audit message per auth type. Example:
                        // entries for types X, X, Y give two groups and two messages.
                        var groupedPolicy = policy.GroupBy(x => x.AuthType);

                        // audit logging - for all found - create old&new message
                        foreach (var policyGroup in groupedPolicy)
                        {
                            // The old state for each message is read by auth type before the store
                            // update, so it shows the values being replaced. For a domain it may
                            // come from the cache. The new state passed is the whole policy list
                            // each time. In the format string, {1} is the domain Guid or SYSTEM
                            // and {0} is the group's auth type.
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, string.Format("Update default domain auth policy for authType={1}: {0}", policyGroup.Key, domainGuid.HasValue ? domainGuid.ToString() : "SYSTEM"), transactionName, null, null, await GetDomainAuthTypePolicyAsync(domainGuid, policyGroup.Key, transactionName, auditMessageCtx), policy);
						}

                        // update store
						await StoreProvider.GetProvider().GetStore().UpdateDomainAuthTypePolicyAsync(policy, domainGuid, transactionName, null);
						// Only per-domain policies are cached, so only then is there an entry to
						// clear and a domain change to signal. For the system policy (null
						// domain), neither happens.
						if (domainGuid != null)
						{
							// clear cache
							m_DomainAuthTypePolicyInfoCache.ClearCachedItem(domainGuid.Value);
							//raise event
							ChangeController.Instance.DomainChanged(domainGuid.Value);
						}
						// A transaction supplied by the caller is left open for the caller to
						// commit.
						if (transactionStartedHere)
						{
							CommitTransaction(transactionName);
						}
					}
					catch
					{
						if (transactionStartedHere)
						{
							RollbackTransaction(transactionName);
						}
						throw;
					}
				}
			}
			catch (DomainException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new DomainException(DomainExceptionType.StoreError, ex);
			}
		}

        // if domainGuid == null -> update the system limitation
        public async Task UpdateDomainLimitationsAsync(List<DomainLimitation> domainLimitation, Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Same transaction and error structure as UpdateDomainAuthTypePolicyAsync. Limitations
            // are audited as one block rather than grouped.
            try
            {
                bool transactionStartedHere = false;
                if (!IsTransactionSet(transactionName))
                {
                    transactionName = "UpdateDomainLimitationsAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName, false);
                    transactionStartedHere = true;
                }

                using (new StoreStatisticsOperator(transactionName, "UpdateDomainLimitations"))
                {
                    // One audit message covers the whole update. The old list is read through
                    // GetDomainLimitationsAsync before the store write, so it holds the prior
                    // values; for a domain they may come from the cache.
                    try
                    {
                        // audit logging - for all found - create old&new message
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, string.Format("Update domain default limitation: {0}",  domainGuid.HasValue ? domainGuid.ToString() : "SYSTEM"), transactionName, null, null, await GetDomainLimitationsAsync(domainGuid, transactionName, auditMessageCtx), domainLimitation);

                        // update store
                        await StoreProvider.GetProvider().GetStore().UpdateDomainLimitationsAsync(domainLimitation, domainGuid, transactionName, null);
                        // With a domain Guid, the cached limitations are cleared so later reads
                        // see the new values. System limitations are not cached here.
                        if (domainGuid != null)
                        {
                            // clear cache
                            m_DomainLimitationCache.ClearCachedItem(domainGuid.Value);
                            //raise event
                            ChangeController.Instance.DomainChanged(domainGuid.Value);
                        }
                        if (transactionStartedHere)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (transactionStartedHere)
                        {
                            RollbackTransaction(transactionName);
                        }
                        throw;
                    }
                }
            }
            catch (DomainException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DomainException(DomainExceptionType.StoreError, ex);
            }
        }
        
        /// <summary>
        /// Unlike the domain updates, this method starts no transaction of its own and uses
        /// transactionName as given. It also clears no cache and raises no change event. The old
        /// system limitations are read first so the audit message can hold both old and new values.
        /// </summary>
        public async Task UpdateSystemLimitationsAsync(List<SystemLimitation> systemLimitation, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			try
			{
				using (new StoreStatisticsOperator(transactionName, "UpdateSystemLimitations"))
				{
					try
					{
                        // audit logging - for all found - create old&new message
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Update system default limitation: SYSTEM", transactionName, null, null, await GetSystemLimitationsAsync(transactionName, auditMessageCtx), systemLimitation);

                        // update store
                        await StoreProvider.GetProvider().GetStore().UpdateSystemLimitationsAsync(systemLimitation, transactionName, null);
					}
					catch
					{
						// Rethrows as it is; the outer catches then do the DomainException
						// conversion.
						throw;
					}
				}
			}
			catch (DomainException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new DomainException(DomainExceptionType.StoreError, ex);
			}
		}

		/// <summary>
		/// There are two paths. A lookup of one group without parent or child trees is served from
		/// m_GroupCache when possible. Every other request queries through
		/// GetGroupInfoInternalAsync and passes each group through SetOrUpdateGroupCacheGetCopy. On
		/// both paths, domain detail and permissions are then removed from the result unless they
		/// were requested.
		/// </summary>
		public async Task<List<GroupInfo>> GetGroupInfoAsync(Guid? domainGuid, Guid? groupGuid, Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo, bool includingPermissions, bool includingDomainInfoDetail, bool includingParentTree, bool includingChildTree, string transactionName, AuditMessageCtx auditMessageCtx)
		{
            using (new StoreStatisticsOperator(transactionName, "GetGroupInfo"))
            {
                var result = new List<GroupInfo>();

                try
                {
                    if (groupGuid != null && includingParentTree != true && includingChildTree != true)
                    {
                        GroupInfo group = null;

                        // The lock only covers the cache lookup and the copy. The store fetch
                        // needs await, which is not allowed inside a lock, so it runs after the
                        // lock is released.
                        lock (m_GroupCacheLock)
                        {
                            var existing = m_GroupCache.GetCachedItem(groupGuid.Value);
                            if (existing != null)
                            {
                                if (domainGuid != null)
                                {
                                    // A group owned by another domain is reported with the same
                                    // ResourceNotFoundOrNoAccess type as a missing group.
                                    if (domainGuid != existing.OwnerContext_Domain)
                                    {
                                        throw new DomainException(DomainExceptionType.ResourceNotFoundOrNoAccess, "Domain guid mismatch");
                                    }
                                }
                                group = existing.Copy();
                            }
                        }

                        // A cache hit is still not enough when the caller asks for detail the
                        // cached copy lacks. Example: a cached group with PermissionInfo_Diff
                        // null, requested with includingPermissions true, is fetched again from
                        // the store.
                        if (group == null || (includingDomainInfoDetail == true && group.DomainInfoRole.DomainInfo == null) || (includingPermissions == true && group.PermissionInfo_Diff == null))
                        {
                            // not found or needs more detail
                            var groups = await GetGroupInfoInternalAsync(domainGuid, groupGuid, filter, orderBy, pageFrom, pageTo, includingPermissions, includingDomainInfoDetail, includingParentTree, includingChildTree, transactionName, auditMessageCtx).ConfigureAwait(false);

                            // A lookup by groupGuid must give exactly one group. None means not
                            // found or no access, and more than one is a store error.
                            if (groups == null || groups.Count == 0)
                            {
                                throw new DomainException(DomainExceptionType.ResourceNotFoundOrNoAccess);
                            }
                            if (groups.Count > 1)
                            {
                                throw new DomainException(DomainExceptionType.StoreError, "Too many objects found");
                            }
                            // The fetched group passes through SetOrUpdateGroupCacheGetCopy, and
                            // its return value is what is handed to the caller.
                            group = await SetOrUpdateGroupCacheGetCopy(groups[0], transactionName, auditMessageCtx, false);
                        }

                        if (group != null)
                        {
                            result.Add(group);
                        }
                    }
                    else
                    {
                        // On this path the audit context is passed as null to the internal query,
                        // while the single-group path passes it on.
                        var groups = await GetGroupInfoInternalAsync(domainGuid, groupGuid, filter, orderBy, pageFrom, pageTo, includingPermissions, includingDomainInfoDetail, includingParentTree, includingChildTree, transactionName, null).ConfigureAwait(false);

                        foreach (var group in groups)
                        {
                            // update cache and create copy for client (this is not full copy - only permissions are there - so to avoid updating cahce - we create copy here)
                            var copy = await SetOrUpdateGroupCacheGetCopy(group, transactionName, auditMessageCtx, false);
                            // Parent and child trees are only set on the copy when requested, and
                            // they are taken from the freshly fetched group.
                            if (includingParentTree)
                            {
                                copy.ParentGroups = group.ParentGroups;
                            }
                            if (includingChildTree)
                            {
                                copy.ChildGroups = group.ChildGroups;
                            }
                            result.Add(copy);
                        }
                    }
                    // filter group details out if not needed
                    foreach (var group in result)
                    {
                        // This runs on both paths, over the copies collected in result, so a group
                        // fetched with extra detail still returns only what this call asked for.
                        if (includingDomainInfoDetail != true)
                        {
                            group.DomainInfoRole.DomainInfo = null;
                        }
                        if (includingPermissions != true)
                        {
                            group.PermissionInfo_Effective = null;
                            group.PermissionInfo_Diff = null;
                        }
                    }

                    return result;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreError, ex);
                }
            }
        }

        /// <summary>
        /// Uncached pass-through that returns each member's Guid paired with an optional DateTime
        /// from the provider.
        /// </summary>
        public async Task<List<Tuple<Guid, DateTime?>>> GetGroupUsersAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetGroupUsers"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetGroupUsersAsync(groupGuid, transactionName, null);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreError, ex);
                }
            }
        }

        /// <summary>
        /// Uncached pass-through that returns the domain roles linked to the group from outside its
        /// own domain, as listed by the provider.
        /// </summary>
        public async Task<List<DomainInfoRole>> GetGroupExternalDomainsAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetGroupExternalDomains"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetGroupExternalDomainsAsync(groupGuid, transactionName, null);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreError, ex);
                }
            }
        }
    }
}
