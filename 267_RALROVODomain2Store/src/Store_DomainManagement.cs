/*
 * Provides the domain-level delete, read and update operations of the partial Store class. Each
 * write either joins the caller's named transaction or opens its own, and it commits or rolls back
 * only a transaction it opened itself. Deletes load the original record first and write an audit
 * message with it. They then call the provider store, clear or reset the affected caches and
 * report the change through ChangeController. Reads of per-domain auth policies and limitations
 * are served from caches that the writes here clear, and every method is timed and counted under
 * its operation name.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Store.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Audit;
using static RALROVO.Domain2.Shared.DataModel.KVDataBase<RALROVO.Domain2.Shared.DataModel.DomainInfoDetail, RALROVO.Domain2.Shared.DataModel.DomainInfoDetail.DomainInfoDetailKeys>;
using static RALROVO.Domain2.Shared.DataModel.IKVData;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Store.Rules;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        /// <summary>
        /// Deletes a domain either permanently or by marking it for later removal, then clears all
        /// caches that could still hold data for it.
        /// </summary>
        public async Task DeleteDomainAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool bIsTransactionSet = Domain2.Store.StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);
            // When the caller passed no active transaction, a unique name is made from the method
            // prefix plus a new GUID, and this method owns the transaction. Only an owned
            // transaction is committed or rolled back below; otherwise the caller decides the
            // outcome.
            if (bIsTransactionSet == false)
            {
                transactionName = "DeleteDomainAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName);
            }
            // The statistics operator is created after any transaction is started, so it records
            // the generated name rather than the caller's inactive one.
            using (StoreStatisticsOperator so = new StoreStatisticsOperator(transactionName, "DeleteDomain", auditMessageCtx))
            {
                // The Start label must match the Stop label in the finally block, since both are
                // keyed by the diagnostic id and this string.
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteDomain");
                try
                {
                    List<DomainInfoDetail> domainInfoDetailList = await StoreProvider.GetProvider().GetStore().GetDomainInfoDetailAsync(domainGuid, null, null, null, null, transactionName, auditMessageCtx);
                    // Takes the first returned detail as the record to delete. If the list is
                    // empty, the index throws and the general catch rolls back and rethrows it as
                    // STORE_ERROR.
                    DomainInfoDetail domain2deleteOrig = domainInfoDetailList[0];
                    // The configured flag forces permanent deletion. When it is false, StoreRules
                    // decides per domain whether to delete the row or only change its state.
                    var finalPermDeleteValue = m_PermanentlyDeleteUserOrDomain;
                    if (finalPermDeleteValue == false)
                    {
                        finalPermDeleteValue = await Domain2.Store.Rules.StoreRules.PermanentlyDeleteDomainOrUpdateStateOnly(domainGuid, transactionName, auditMessageCtx);
                    }
                    if (finalPermDeleteValue == true)
                    {
                        // The audit message is written before the delete, while the original
                        // record can still be passed as the old value.
                        await Domain2.Store.Rules.StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Domain deleted", transactionName, domain2deleteOrig, null, null, null);
                        await StoreProvider.GetProvider().GetStore().DeleteDomainAsync(domainGuid, transactionName, auditMessageCtx);
                        // Cached permission data for users of this domain is dropped only on
                        // permanent deletion.
                        PermissionManager.RemoveUsersCachedData(domainGuid);
                    }
                    else
                    {
                        // Soft delete: the domain stays stored with PreparedToDelete state and a
                        // deadline in UTC. For example, with
                        // m_MaxDaysToPermanentDeleteUserOrDomain of 30, DeleteAfter becomes now
                        // plus 30 days.
                        domain2deleteOrig.State = DomainInfoDetail.DomainInfoDetailKeys_State.PreparedToDelete;
                        domain2deleteOrig.DeleteAfter = DateTime.UtcNow.AddDays(m_MaxDaysToPermanentDeleteUserOrDomain);
                        // Lists the two changed keys passed to UpdateDomainInfoDetailAsync with
                        // the modified record.
                        List<DomainInfoDetail.DomainInfoDetailKeys> updKeys = new List<DomainInfoDetail.DomainInfoDetailKeys>()
                        {
                            DomainInfoDetail.DomainInfoDetailKeys.State,
                            DomainInfoDetail.DomainInfoDetailKeys.DeleteAfter
                        };
                        await UpdateDomainInfoDetailAsync(domain2deleteOrig, updKeys, transactionName, auditMessageCtx);
                    }
                    // Runs for both branches and before the commit. The domain, limitation and
                    // auth-policy caches are cleared for this domain only, while the user, group
                    // and role-default-permission caches are reset as a whole.
                    m_DomainCache.ClearCachedItem(domain2deleteOrig, transactionName);
                    m_UserCache.ResetCache(transactionName);
                    m_GroupCache.ResetCache(transactionName);
                    m_DomainLimitationCache.ClearCachedItem(domainGuid, transactionName);
                    m_DomainAuthTypePolicyInfoCache.ClearCachedItem(domainGuid, transactionName);
                    m_DomainRoleDefaultPermissionCache.ResetCache(transactionName);
                    // Listeners are told the domain was removed even when it was only marked
                    // PreparedToDelete.
                    Changes.ChangeController.Instance.DomainRemoved(domainGuid);
                    if (bIsTransactionSet == false)
                    {
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException drex)
                {
                    if (bIsTransactionSet == false)
                    {
                        RollbackTransaction(transactionName);
                    }
                    // Domain exceptions pass through unchanged after the rollback of an owned
                    // transaction.
                    throw drex;
                }
                catch (Exception ex)
                {
                    if (bIsTransactionSet == false)
                    {
                        RollbackTransaction(transactionName);
                    }
                    // Any other failure is wrapped as STORE_ERROR with the original as inner
                    // exception.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteDomain");
                }
            }
        }

        /// <summary>
        /// Deletes one contact entry of a domain, auditing the stored original first and then
        /// signalling a full domain change.
        /// </summary>
        public async Task DeleteContactInfoAsync(Guid contactInfoGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {

            bool bIsTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);
            // Same ownership rule as in DeleteDomainAsync: a new transaction is opened, committed
            // and rolled back here only when the caller had none active.
            if (bIsTransactionSet == false)
            {
                transactionName = "DeleteContactInfoAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName);
            }
            using (StoreStatisticsOperator so = new StoreStatisticsOperator(transactionName, "DeleteContactInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteContactInfo");
                try
                {
                    // The probe object carries only the guid and owning domain; StoreRules uses it
                    // to load the stored original, which is what gets audited.
                    ContactInfo contactInfoOrig = await Domain2.Store.Rules.StoreRules.GetContactInfoOriginal(new ContactInfo() { Guid = contactInfoGuid, OwnerContext_Domain = domainGuid}, transactionName, auditMessageCtx);
                    await Domain2.Store.Rules.StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Contact deleted", transactionName, contactInfoOrig, null, null, null);
                    await StoreProvider.GetProvider().GetStore().DeleteContactInfoAsync(contactInfoGuid, domainGuid, transactionName, auditMessageCtx);
                    // Signals a change of type All for the owning domain; no cache in this class
                    // is cleared for contact data.
                    Changes.ChangeController.Instance.DomainChanged(domainGuid, Changes.ChangeController.ChangeRegisterType.All);
                    if (bIsTransactionSet == false)
                    {
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException drex)
                {
                    if (bIsTransactionSet == false)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw drex;
                }
                catch (Exception ex)
                {
                    if (bIsTransactionSet == false)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteContactInfo");
                }
            }
        }

        /// <summary>
        /// Deletes one contact data entry of a domain, following the same load, audit, delete and
        /// notify order as DeleteContactInfoAsync.
        /// </summary>
        public async Task DeleteContactInfoDataAsync(Guid contactInfoDataGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {

            bool bIsTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);
            if (bIsTransactionSet == false)
            {
                transactionName = "DeleteContactInfoDataAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName);
            }
            using (StoreStatisticsOperator so = new StoreStatisticsOperator(transactionName, "DeleteContactInfoData", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteContactInfoData");
                try
                {
                    // Loads the stored original by guid and domain so the audit message records
                    // the values being removed.
                    ContactInfoData contactInfoDataOrig = await Domain2.Store.Rules.StoreRules.GetContactInfoDataOriginal(new ContactInfoData() { Guid = contactInfoDataGuid, OwnerContext_Domain = domainGuid}, transactionName, auditMessageCtx);
                    await Domain2.Store.Rules.StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "ContactData deleted", transactionName, contactInfoDataOrig, null, null, null);
                    // The delete comes after the audit call, because the original cannot be loaded
                    // once the entry is gone.
                    await StoreProvider.GetProvider().GetStore().DeleteContactInfoDataAsync(contactInfoDataGuid, domainGuid, transactionName, auditMessageCtx);
                    Changes.ChangeController.Instance.DomainChanged(domainGuid, Changes.ChangeController.ChangeRegisterType.All);
                    if (bIsTransactionSet == false)
                    {
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException drex)
                {
                    if (bIsTransactionSet == false)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw drex;
                }
                catch (Exception ex)
                {
                    if (bIsTransactionSet == false)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteContactInfoData");
                }
            }
        }

        /// <summary>
        /// Deletes one address entry of a domain, following the same load, audit, delete and notify
        /// order as the contact deletes.
        /// </summary>
        public async Task DeleteAddressInfoAsync(Guid addressInfoGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {

            bool bIsTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);
            if (bIsTransactionSet == false)
            {
                transactionName = "DeleteAddressInfoAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName);
            }
            using (StoreStatisticsOperator so = new StoreStatisticsOperator(transactionName, "DeleteAddressInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteAddressInfo");
                try
                {
                    // The original address is loaded inside the transaction so the audit and the
                    // delete see the same data.
                    AddressInfo addressInfoOrig = await Domain2.Store.Rules.StoreRules.GetAddressInfoOriginal(new AddressInfo() { Guid = addressInfoGuid, OwnerContext_Domain = domainGuid}, transactionName, auditMessageCtx);
                    await Domain2.Store.Rules.StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Address deleted", transactionName, addressInfoOrig, null, null, null);
                    await StoreProvider.GetProvider().GetStore().DeleteAddressInfoAsync(addressInfoGuid, domainGuid, transactionName, auditMessageCtx);
                    // The change is reported only after the store delete returns, and before the
                    // commit of an owned transaction.
                    Changes.ChangeController.Instance.DomainChanged(domainGuid, Changes.ChangeController.ChangeRegisterType.All);
                    if (bIsTransactionSet == false)
                    {
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException drex)
                {
                    if (bIsTransactionSet == false)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw drex;
                }
                catch (Exception ex)
                {
                    if (bIsTransactionSet == false)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteAddressInfo");
                }
            }
        }

        /// <summary>
        /// Returns auth type policies, either for one domain through the per-domain cache or, with
        /// a null domain, straight from the store. No transaction is opened here; the given name is
        /// only passed through.
        /// </summary>
        public async Task<List<AuthTypePolicyInfo>> GetDomainAuthTypePolicyAsync(Guid? domainGuid, AuthInfo.AuthInfoKeys_Type? authType, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator so = new StoreStatisticsOperator(transactionName, "GetDomainAuthTypePolicy", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainAuthTypePolicy");
                try
                {
                    if (domainGuid.HasValue == true)
                    {
                        // The cache holds the full list of all auth types for the domain, because
                        // the store is queried with a null authType before caching. Filtering by
                        // type happens below in memory.
                        var chgRegTypeAll = m_DomainAuthTypePolicyInfoCache.GetCachedItem(domainGuid.Value);
                        if (chgRegTypeAll == null)
                        {
                            chgRegTypeAll = await StoreProvider.GetProvider().GetStore().GetDomainAuthTypePolicyAsync(domainGuid, null, transactionName, auditMessageCtx);
                            // Empty results are not cached, so a domain without policies goes to
                            // the store on every call.
                            if (chgRegTypeAll != null && chgRegTypeAll.Count > 0)
                            {
                                m_DomainAuthTypePolicyInfoCache.SetItemToCache(domainGuid.Value, chgRegTypeAll);
                            }
                        }
                        // Copies are returned so callers cannot change the cached entries. For
                        // example, a cached list of types A, A, B with authType B yields one copy,
                        // and a null authType yields three.
                        List<AuthTypePolicyInfo> lRes = new List<AuthTypePolicyInfo>(chgRegTypeAll.Count);
                        foreach (var item in chgRegTypeAll)
                        {
                            if (authType.HasValue == true && authType.Value != item.AuthType)
                            {
                                continue;
                            }
                            lRes.Add(item.Copy());
                        }
                        return lRes;
                    }
                    else
                    {
                        // With no domain, the store applies the authType filter itself, and
                        // nothing is cached.
                        return await StoreProvider.GetProvider().GetStore().GetDomainAuthTypePolicyAsync(domainGuid, authType, transactionName, auditMessageCtx);
                    }
                }
                catch (DomainException drex)
                {
                    throw drex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainAuthTypePolicy");
                }
            }
        }

        /// <summary>
        /// Returns limitations of one domain from the per-domain cache, loading and caching them on
        /// a miss, or straight from the store when no domain is given.
        /// </summary>
        public async Task<List<DomainLimitation>> GetDomainLimitationsAsync(Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator so = new StoreStatisticsOperator(transactionName, "GetDomainLimitations", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainLimitations");
                try
                {
                    if (domainGuid.HasValue == true)
                    {
                        var lChgReg = m_DomainLimitationCache.GetCachedItem(domainGuid.Value);
                        if (lChgReg == null)
                        {
                            lChgReg = await StoreProvider.GetProvider().GetStore().GetDomainLimitationsAsync(domainGuid, transactionName, auditMessageCtx);
                            // Only non-empty lists are cached, so a domain with no limitations is
                            // read from the store each time.
                            if (lChgReg != null && lChgReg.Count > 0)
                            {
                                m_DomainLimitationCache.SetItemToCache(domainGuid.Value, lChgReg);
                            }
                        }
                        // Each entry is copied so changes by the caller do not reach the cached
                        // list, which DeleteDomainAsync clears.
                        List<DomainLimitation> lRes = new List<DomainLimitation>(lChgReg.Count);
                        foreach (var item in lChgReg)
                        {
                            lRes.Add(item.Copy());
                        }
                        return lRes;
                    }
                    else
                    {
                        return await StoreProvider.GetProvider().GetStore().GetDomainLimitationsAsync(domainGuid, transactionName, auditMessageCtx);
                    }
                }
                catch (DomainException drex)
                {
                    throw drex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainLimitations");
                }
            }
        }

        /// <summary>
        /// Passes the request for domain limitation usage to the provider store, optionally
        /// filtered by key, adding timing and error wrapping but no caching.
        /// </summary>
        public async Task<List<DomainLimitation>> GetDomainLimitation_UsedAsync(Guid domainGuid, DomainLimitation.DomainLimitationsKeys_Key? key, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator so = new StoreStatisticsOperator(transactionName, "GetDomainLimitation_Used", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainLimitation_Used");
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetDomainLimitation_UsedAsync(domainGuid, key, transactionName, auditMessageCtx);
                }
                catch (DomainException drex)
                {
                    throw drex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainLimitation_Used");
                }
            }
        }

        /// <summary>
        /// Reads system limitations directly from the provider store on every call.
        /// </summary>
        public async Task<List<SystemLimitation>> GetSystemLimitationsAsync(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator so = new StoreStatisticsOperator(transactionName, "GetSystemLimitations", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetSystemLimitations");
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetSystemLimitationsAsync(transactionName, auditMessageCtx);
                }
                catch (DomainException drex)
                {
                    throw drex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetSystemLimitations");
                }
            }
        }

        /// <summary>
        /// Reads system limitation usage, optionally for one key, directly from the provider store.
        /// </summary>
        public async Task<List<SystemLimitation>> GetSystemLimitations_UsedAsync(SystemLimitation.SystemLimitationKeys_Key? key, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator so = new StoreStatisticsOperator(transactionName, "GetSystemLimitation_Used", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetSystemLimitation_Used");
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetSystemLimitation_UsedAsync(key, transactionName, auditMessageCtx);
                }
                catch (DomainException drex)
                {
                    throw drex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetSystemLimitation_Used");
                }
            }
        }
        /// <summary>
        /// Replaces auth type policies for one domain, or system-wide when domainGuid is null,
        /// writing one audit message per auth type present in the input.
        /// </summary>
        public async Task UpdateDomainAuthTypePolicyAsync(List<AuthTypePolicyInfo> policy, Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx, bool isInsertDomainOperation)
        {
            try
            {
                // The outer try also covers transaction start, so a failure there is wrapped as
                // STORE_ERROR as well.
                bool isTransactionSet = IsTransactionSet(transactionName);
                if (isTransactionSet == false)
                {
                    transactionName = "UpdateDomainAuthTypePolicyAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName);
                }
                using (StoreStatisticsOperator so = new StoreStatisticsOperator(transactionName, "UpdateDomainAuthTypePolicy", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateDomainAuthTypePolicy");
                    try
                    {
                        // For example, an input with types X, X, Y gives two groups and so two
                        // audit messages.
                        var pgroup = policy.GroupBy(x => x.AuthType);
                        foreach (var group in pgroup)
                        {
                            List<AuthTypePolicyInfo> domainPolicyList;
                            // For an insert operation the domain has no stored policies yet, so
                            // there is no old value to read. In other cases the current policies
                            // of this type are read inside the same transaction, possibly from the
                            // cache.
                            if (isInsertDomainOperation == false)
                            {
                                domainPolicyList = await GetDomainAuthTypePolicyAsync(domainGuid, group.Key, transactionName, auditMessageCtx);
                            }
                            else
                            {
                                domainPolicyList = null;
                            }
                            // Each message carries the stored policies of this type as old value
                            // and the whole incoming list as new value. The label shows the domain
                            // guid or SYSTEM.
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx,
                                        $"Update default domain auth policy for authType={group.Key}: {(domainGuid.HasValue == true ? domainGuid.ToString() : "SYSTEM")}",
                                        transactionName, null, null, domainPolicyList, policy);
                        }
                        // All groups are written in one store call, after every audit message has
                        // been inserted.
                        await StoreProvider.GetProvider().GetStore().UpdateDomainAuthTypePolicyAsync(policy, domainGuid, transactionName, auditMessageCtx);
                        if (domainGuid.HasValue == true)
                        {
                            // The cached full policy list for the domain is cleared so the next
                            // GetDomainAuthTypePolicyAsync reloads it. System-wide updates have no
                            // cache entry to clear.
                            m_DomainAuthTypePolicyInfoCache.ClearCachedItem(domainGuid.Value, transactionName);
                            Changes.ChangeController.Instance.DomainChanged(domainGuid.Value, Changes.ChangeController.ChangeRegisterType.All);
                        }
                        if (isTransactionSet == false)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (isTransactionSet == false)
                        {
                            RollbackTransaction(transactionName);
                        }
                        throw;
                    }
                    finally
                    {
                        // Runs before the outer catch handlers, so timing stops even when the
                        // exception is wrapped.
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateDomainAuthTypePolicy");
                    }
                }
            }
            catch (DomainException drex)
            {
                throw drex;
            }
            catch (Exception ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }
    }
}
