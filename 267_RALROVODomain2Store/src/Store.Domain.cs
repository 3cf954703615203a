/*
 * Implements the Store's update and insert operations for domains, contacts, contact detail
 * entries and addresses. Each one opens a statistics scope and a timer and runs the checks that
 * apply to it. It then joins the caller's transaction or opens its own, writes an audit record and
 * the change through the store provider, and commits or rolls back. Every method except the domain
 * insert also signals a domain change. Only a method that opened its own transaction commits or
 * rolls it back, so a call made inside a caller's transaction leaves that choice to the caller.
 * Errors always leave as a DomainException, and anything else is wrapped as UNKNOWN_ERROR;
 * inserting a domain also copies role permissions, limitations and auth type policies into the new
 * domain within the same transaction.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Audit;
using System.Threading.Tasks;
using System.Collections.Generic;
using RALROVO.Domain2.Shared.DebugDiagnostic;

using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Store.Changes;
using System;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        /// <summary>
        /// Applies a partial domain update: keysToUpdate is passed unchanged to the provider and
        /// also decides whether the name rules run. The Guid is checked before the key list. Unlike
        /// the other update methods here, a null Guid therefore throws even when there is nothing
        /// to update.
        /// </summary>
        public async Task UpdateDomainInfoDetailAsync(DomainInfoDetail domainInfoDetail, List<DomainInfoDetail.DomainInfoDetailKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The statistics operator is disposed when the using block ends, after the finally
            // block has stopped the timer, so it covers the whole call, including calls that
            // throw.
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "UpdateDomainInfoDetail", auditMessageCtx))
            {
                // The timer is keyed by the diagnostic id and this label; the id is null when
                // auditMessageCtx or its DebugDiagnostic is null. The Stop in the finally block
                // passes the same pair.
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateDomainInfoDetail");
                try
                {
                    // This check also guarantees that the later (Guid) cast in the change notice
                    // cannot fail.
                    if (domainInfoDetail.Guid == null)
                    {
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Guid can't be null on UPDATE");
                    }

                    // A null or empty key list, e.g. Count 0, skips everything below: no rule
                    // check, no transaction, no audit and no cache reset.
                    if ((keysToUpdate != null) && (keysToUpdate.Count > 0))
                    {
                        // Name rules are checked only when the domain name is among the keys. An
                        // update that leaves it alone skips the uniqueness query.
                        // The rules check DomainName (the name a login names), so they run when it changes;
                        // gated on Name (the display name) an update of the display name alone was refused
                        if (keysToUpdate.Contains(DomainInfoDetail.DomainInfoDetailKeys.DomainName))
                        {
                            // a domain name must be valid and used by only one domain
                            StoreRules.CheckDomainNameLetters(domainInfoDetail);
                            // Both name checks run before this method opens any transaction and
                            // receive the caller's transaction name, so a failure throws before
                            // anything is written and leaves nothing to roll back.
                            await StoreRules.CheckDomainNameUniqueness(domainInfoDetail, transactionName, auditMessageCtx);
                        }

                        // transactions handling
                        bool bTransactionStarted = IsTransactionSet(transactionName);
                        // IsTransactionSet tells whether the incoming name refers to an open
                        // transaction. If it does not, a private transaction is started and
                        // transactionName is replaced, so every call below joins it.
                        if (bTransactionStarted == false)
                        {
                            // The GUID suffix gives each call a distinct name, e.g.
                            // UpdateDomainInfoDetailAsync_ followed by a freshly generated GUID
                            // string, so concurrent calls do not share a transaction.
                            transactionName = "UpdateDomainInfoDetailAsync_" + Guid.NewGuid().ToString();
                            StartTransaction(transactionName, false);
                        }

                        // Everything from the audit read to the commit runs inside the
                        // transaction, so a failure at any step reaches the rollback below.
                        try
                        {
                            // keep the orginal data for audit
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Domain updated", transactionName, null, domainInfoDetail,
                                await GetDomainInfoDetailAsync(domainInfoDetail.Guid, null, null, null, null, transactionName, auditMessageCtx, true));

                            // The stored domain was read for the audit message just above, before
                            // this write, so the audit holds the values as they were; reading
                            // after this line would record the new values on both sides. After the
                            // write, the domain's cache entry is cleared, the whole user and group
                            // caches are reset and a change of every register type is signalled,
                            // all before the commit.
                            await StoreProvider.GetProvider().GetStore().UpdateDomainInfoDetailAsync(domainInfoDetail, keysToUpdate, transactionName, auditMessageCtx).ConfigureAwait(false);

                            // Invalidate the cache
                            m_DomainCache.ClearCachedItem(domainInfoDetail, transactionName);
                            // purge UserCache caches for this domain
                            m_UserCache.ResetCache(transactionName);
                            // purge GroupCache caches for this domain
                            m_GroupCache.ResetCache(transactionName);


                            // notify changes
                            ChangeController.Instance.DomainChanged((Guid)domainInfoDetail.Guid, ChangeController.ChangeRegisterType.All);

                            // Commits only a transaction this method started; inside a caller's
                            // transaction the writes stay pending until the caller commits.
                            if (!bTransactionStarted) CommitTransaction(transactionName);
                        }
                        catch
                        {
                            // Rolls back only its own transaction and then rethrows, so the outer
                            // handlers still convert the error; a caller's transaction is left for
                            // the caller to roll back.
                            if (!bTransactionStarted) RollbackTransaction(transactionName);

                            throw;
                        }
                    }

                    // Also reached for a null or empty key list, where the call does nothing
                    // beyond statistics and timing.
                    return;
                }
                catch (DomainException de)
                {
                    // DomainExceptions, such as rule failures, leave with their own error type
                    // instead of being wrapped as UNKNOWN_ERROR by the handler below.
                    throw de;
                }
                catch (Exception ex)
                {
                    // Any other exception, from the provider, a cache or the transaction calls,
                    // becomes an UNKNOWN_ERROR DomainException that carries the original
                    // exception.
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    // Runs on success and on every throw, so each Start above is matched by a
                    // Stop.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateDomainInfoDetail");
                }
            }
        }

        /// <summary>
        /// Applies a partial contact update. Unlike the domain update, the Guid is checked only
        /// when keys are given, so a null Guid with no keys returns without error.
        /// </summary>
        public async Task UpdateContactInfoAsync(ContactInfo contactInfo, List<ContactInfo.ContactInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "UpdateContactInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateContactInfo");
                try
                {
                    // A null or empty key list returns at once, before the Guid check, with no
                    // transaction and no audit.
                    if ((keysToUpdate != null) && (keysToUpdate.Count > 0))
                    {
                        if (contactInfo.Guid == null)
                        {
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "ContactInfo: Guid can't be null on UPDATE");
                        }

                        if (keysToUpdate.Contains(ContactInfo.ContactInfoKeys.ContactDetail))
                        {
                            // Naming ContactDetail rejects the whole call before any transaction
                            // opens or anything is written. Detail entries are written one by one
                            // by InsertContactInfoDataAsync and changed by
                            // UpdateContactInfoDataAsync.
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "ContactInfo: Unsupported key to UPDATE");
                        }

                        if (keysToUpdate.Contains(ContactInfo.ContactInfoKeys.Name))
                        {
                            // Uniqueness is checked only when the name is among the keys, and
                            // before this method's own transaction, so a failure throws with
                            // nothing written.
                            await StoreRules.CheckContactNameUniqueness(contactInfo, transactionName, auditMessageCtx);
                        }

                        // transactions handling
                        bool bTransactionStarted = IsTransactionSet(transactionName);
                        // Joins the caller's open transaction, or opens one under a new unique
                        // name that every later call uses.
                        if (bTransactionStarted == false)
                        {
                            transactionName = "UpdateContactInfoAsync_" + Guid.NewGuid().ToString();
                            StartTransaction(transactionName, false);
                        }

                        try
                        {
                            // Reads the stored contact inside the transaction and before the
                            // provider write below, so the audit compares old values against new
                            // ones.
                            ContactInfo orginalContactInfo = await StoreRules.GetContactInfoOriginal(contactInfo, transactionName, auditMessageCtx);
                            // The original's detail list is dropped before auditing, so the
                            // original side of the audit carries only the contact's own fields,
                            // which are the only ones this method changes. A null result is passed
                            // to the audit as it is; the incoming contactInfo is not altered.
                            if (orginalContactInfo != null) orginalContactInfo.ContactDetail = null;

                            //keep the orginal data for audit
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Contact updated", transactionName,
                                orginalContactInfo,
                                contactInfo);

                            // Unlike the domain update, no cache is cleared here; the only
                            // follow-up is the change notice for the contact's owning domain.
                            await StoreProvider.GetProvider().GetStore().UpdateContactInfoAsync(contactInfo, keysToUpdate, transactionName, auditMessageCtx);

                            // notify changes
                            ChangeController.Instance.DomainChanged(contactInfo.OwnerContext_Domain, ChangeController.ChangeRegisterType.All);

                            // Commits only when this method opened the transaction.
                            if (!bTransactionStarted) CommitTransaction(transactionName);
                        }
                        catch
                        {
                            // Undoes the audit record and the write only when this method owns the
                            // transaction.
                            if (!bTransactionStarted) RollbackTransaction(transactionName);

                            throw;
                        }
                    }

                    // Also the path for a null or empty key list.
                    return;
                }
                catch (DomainException de)
                {
                    // Keeps rule and Guid failures as they were raised.
                    throw de;
                }
                catch (Exception ex)
                {
                    // Wraps provider and transaction failures as UNKNOWN_ERROR.
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    // Closes the timer started at the top with the same label.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateContactInfo");
                }
            }
        }

        /// <summary>
        /// Applies a partial update to one contact detail entry. No name or limit rule applies
        /// here; the only precondition is a non-null Guid, and it is checked only when keys are
        /// given.
        /// </summary>
        public async Task UpdateContactInfoDataAsync(ContactInfoData contactInfoData, List<ContactInfoData.ContactInfoDataKeys> keysToUpdateData, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "UpdateContactInfoData", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateContactInfoData");
                try
                {
                    // A null or empty key list returns at once with no transaction and no audit.
                    if ((keysToUpdateData != null) && (keysToUpdateData.Count > 0))
                    {
                        if (contactInfoData.Guid == null)
                        {
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "contactInfoData: Guid can't be null on UPDATE");
                        }

                        // transactions handling
                        bool bTransactionStarted = IsTransactionSet(transactionName);
                        // Joins the caller's open transaction, or opens a private one under a new
                        // unique name.
                        if (bTransactionStarted == false)
                        {
                            transactionName = "UpdateContactInfoDataAsync_" + Guid.NewGuid().ToString();
                            StartTransaction(transactionName, false);
                        }

                        try
                        {
                            //keep the orginal data for audit
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Contact updated", transactionName,
                                await StoreRules.GetContactInfoDataOriginal(contactInfoData, transactionName, auditMessageCtx),
                                contactInfoData);

                            // The audit's original side was read by GetContactInfoDataOriginal in
                            // this same transaction just before this write, so it holds the values
                            // from before the update. The change notice then goes to the entry's
                            // owning domain.
                            await StoreProvider.GetProvider().GetStore().UpdateContactInfoDataAsync(contactInfoData, keysToUpdateData, transactionName, auditMessageCtx);

                            // notify changes
                            ChangeController.Instance.DomainChanged(contactInfoData.OwnerContext_Domain, ChangeController.ChangeRegisterType.All);

                            // Commits only a transaction this method opened.
                            if (!bTransactionStarted) CommitTransaction(transactionName);
                        }
                        catch
                        {
                            // Rolls back only its own transaction and rethrows, so the outer
                            // handlers convert the error.
                            if (!bTransactionStarted) RollbackTransaction(transactionName);

                            throw;
                        }
                    }

                    // Also reached when there is nothing to update.
                    return;
                }
                catch (DomainException de)
                {
                    // Keeps DomainExceptions as they are.
                    throw de;
                }
                catch (Exception ex)
                {
                    // Wraps any other failure as UNKNOWN_ERROR.
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    // Runs whether the update succeeded or threw.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateContactInfoData");
                }
            }
        }

        /// <summary>
        /// Applies a partial address update with the same shape as the contact detail update: a
        /// Guid check when keys are given, no rule checks, an audit labelled "Address updated", a
        /// provider write and a change notice for the owning domain.
        /// </summary>
        public async Task UpdateAddressInfoAsync(AddressInfo addressInfo, List<AddressInfo.AddressInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "UpdateAddressInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateAddressInfo");
                try
                {
                    // A null or empty key list skips the Guid check, the transaction and the
                    // audit.
                    if ((keysToUpdate != null) && (keysToUpdate.Count > 0))
                    {
                        if (addressInfo.Guid == null)
                        {
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "AddressInfo: Guid can't be null on UPDATE");
                        }

                        // transactions handling
                        bool bTransactionStarted = IsTransactionSet(transactionName);
                        // Joins the caller's open transaction, or opens one that all calls below
                        // use.
                        if (bTransactionStarted == false)
                        {
                            transactionName = "UpdateAddressInfoAsync_" + Guid.NewGuid().ToString();
                            StartTransaction(transactionName, false);
                        }

                        try
                        {
                            //keep the orginal data for audit
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Address updated", transactionName,
                                await StoreRules.GetAddressInfoOriginal(addressInfo, transactionName, auditMessageCtx),
                                addressInfo);

                            // The original address was read for the audit just above, inside the
                            // transaction and before this write.
                            await StoreProvider.GetProvider().GetStore().UpdateAddressInfoAsync(addressInfo, keysToUpdate, transactionName, auditMessageCtx);

                            // notify changes
                            ChangeController.Instance.DomainChanged(addressInfo.OwnerContext_Domain, ChangeController.ChangeRegisterType.All);

                            // Commits only a transaction this method opened.
                            if (!bTransactionStarted) CommitTransaction(transactionName);
                        }
                        catch
                        {
                            // Rolls back only its own transaction, then rethrows.
                            if (!bTransactionStarted) RollbackTransaction(transactionName);

                            throw;
                        }
                    }

                    return;
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateAddressInfo");
                }
            }
        }

        /// <summary>
        /// Inserts a domain, copies its initial settings into it and returns the new domain's Guid.
        /// Unlike the contact and address methods, it raises no change notice.
        /// </summary>
        public async Task<Guid> InsertDomainAsync(DomainInfoDetail domainInfoDetail, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "InsertDomain", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertDomain");
                try
                {
                    // a domain name must be valid and used by only one domain
                    StoreRules.CheckDomainNameLetters(domainInfoDetail);

                    // Name validity, name uniqueness and the system-wide limit on domains are all
                    // checked before any transaction opens, so a failure leaves nothing to roll
                    // back.
                    await StoreRules.CheckDomainNameUniqueness(domainInfoDetail, transactionName, auditMessageCtx);

                    // check before to add
                    await StoreRules.CheckSystemLimits(SystemLimitation.SystemLimitationKeys_Key.Domains, transactionName, auditMessageCtx);

                    // transactions handling
                    bool bTransactionStarted = IsTransactionSet(transactionName);
                    // Joins the caller's open transaction, or opens a private one so that the
                    // insert and all copying below commit or fail together.
                    if (bTransactionStarted == false)
                    {
                        transactionName = "InsertDomainAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }

                    try
                    {
                        // The provider assigns the new Guid. The audit message and every copy step
                        // below need it, which is why the audit follows the insert here, while in
                        // the updates it precedes the write.
                        Guid domainGuid = await StoreProvider.GetProvider().GetStore().InsertDomainAsync(domainInfoDetail, transactionName, auditMessageCtx).ConfigureAwait(false);

                        // The message carries the new Guid, e.g. "Domain inserted: " followed by
                        // its string form. The original side is null because nothing existed
                        // before.
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Domain inserted: " + domainGuid.ToString(), transactionName, null, domainInfoDetail);

                        //
                        // Default Role Permissions, all new domains are created with the objetive to be used, if not then nullify
                        //
                        foreach (DomainInfoRole.DomainInfoRoleKeys_Role userRole in DataModelHelpers.EnumGetValues<DomainInfoRole.DomainInfoRoleKeys_Role>())
                        {
                            // For every role value, the default permissions read with a null
                            // domain argument are written under the new domain's Guid; with N role
                            // values this loop runs N times.
                            List<PermissionInfo> rolePermissionsDefault = await GetRoleDefaultPermissionsAsync(null, userRole, null, transactionName, auditMessageCtx);
                            await UpdateRoleDefaultPermissionsAsync(domainGuid, userRole, rolePermissionsDefault, null, transactionName, auditMessageCtx, true);
                        }

                        //
                        // Limit Role Permissions, for all new domains are created with the objetive to be used, if not then nullify
                        //
                        foreach (DomainInfoRole.DomainInfoRoleKeys_Role userRole in DataModelHelpers.EnumGetValues<DomainInfoRole.DomainInfoRoleKeys_Role>())
                            if (userRole != DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMIN) // System it's special at Permissions level
                            {
                                // Copies limit permissions in the same way but skips SYSTEM_ADMIN,
                                // so with N role values it writes N − 1 sets.
                                List<PermissionInfo> rolePermissionsLimit = await GetRoleLimitPermissionsAsync(null, userRole, null, transactionName, auditMessageCtx);
                                await UpdateRoleLimitPermissionsAsync(domainGuid, userRole, rolePermissionsLimit, null, transactionName, auditMessageCtx, true);
                            }

                        //
                        // Domain Limitation, all new domains are created with the objetive to be used, if not then nullify
                        //
                        List<DomainLimitation> domainLimitations = await GetDomainLimitationsAsync(null, transactionName, auditMessageCtx);
                        // Limitations read with a null domain argument are written for the new
                        // domain in a single call.
                        await UpdateDomainLimitationsAsync(domainLimitations, domainGuid, transactionName, auditMessageCtx, true);


                        //
                        // Auth Policy Info, all new domains are created with the objetive to be used, if not then nullify
                        //
                        List<AuthTypePolicyInfo> authTypePolicyInfos = await GetDomainAuthTypePolicyAsync(null, null, transactionName, auditMessageCtx);
                        // Auth type policies read with null arguments are written for the new
                        // domain in a single call.
                        await UpdateDomainAuthTypePolicyAsync(authTypePolicyInfos, domainGuid, transactionName, auditMessageCtx, true);

                        // The commit comes after all copying, so when this method owns the
                        // transaction, a failure in any copy step also undoes the domain insert.
                        if (!bTransactionStarted) CommitTransaction(transactionName);

                        // When the caller owns the transaction, the domain and its settings are
                        // still uncommitted at this point.
                        return domainGuid;
                    }
                    catch
                    {
                        // An owned rollback undoes the domain insert and any copying already done,
                        // together.
                        if (!bTransactionStarted) RollbackTransaction(transactionName);

                        throw;
                    }
                }
                catch (DomainException de)
                {
                    // Rule and limit failures keep their own error type.
                    throw de;
                }
                catch (Exception ex)
                {
                    // Any other failure becomes UNKNOWN_ERROR.
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    // Stops the timer on every path out of the method.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertDomain");
                }
            }
        }

        /// <summary>
        /// Inserts a contact together with its detail entries and returns the new contact's Guid.
        /// Name uniqueness is checked first, before this method's own transaction opens.
        /// </summary>
        public async Task<Guid> InsertContactInfoAsync(ContactInfo contactInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "InsertContactInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertContactInfo");
                try
                {
                    // check before to insert
                    await StoreRules.CheckContactNameUniqueness(contactInfo, transactionName, auditMessageCtx);

                    // transactions handling
                    bool bTransactionStarted = IsTransactionSet(transactionName);
                    // Joins the caller's open transaction, or opens one that covers the contact
                    // and all of its entries.
                    if (bTransactionStarted == false)
                    {
                        transactionName = "InsertContactInfoAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }

                    try
                    {
                        // The provider assigns the contact's Guid, and each detail entry below is
                        // linked to it.
                        Guid contactGuid = await StoreProvider.GetProvider().GetStore().InsertContactInfoAsync(contactInfo, transactionName, auditMessageCtx).ConfigureAwait(false);

                        // A single audit message, with a null original side, covers the contact
                        // and, through contactInfo, its detail list.
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Contact inserted: " + contactGuid.ToString(), transactionName, null, contactInfo);

                        // A null ContactDetail inserts the contact alone; an empty list has the
                        // same result because the loop body never runs.
                        if (contactInfo.ContactDetail != null)
                        {
                            foreach (ContactInfoData ContactInfoData in contactInfo.ContactDetail)
                            {
                                // Each entry goes straight to the provider under the new contact's
                                // Guid. The per-entry domain limit check, audit message and change
                                // notice of InsertContactInfoDataAsync are therefore not applied.
                                // When this method owns the transaction, a failure on any entry
                                // rolls back the whole insert.
                                await StoreProvider.GetProvider().GetStore().InsertContactInfoDataAsync(contactGuid, ContactInfoData, transactionName, auditMessageCtx);
                            }
                        }

                        // notify changes
                        ChangeController.Instance.DomainChanged(contactInfo.OwnerContext_Domain, ChangeController.ChangeRegisterType.All);

                        // Commits the contact and all of its entries at once, and only when this
                        // method opened the transaction.
                        if (!bTransactionStarted) CommitTransaction(transactionName);

                        // The Guid is returned after the commit, or with the writes still pending
                        // when the caller owns the transaction.
                        return contactGuid;
                    }
                    catch
                    {
                        // An owned rollback removes the contact and any entries already written.
                        if (!bTransactionStarted) RollbackTransaction(transactionName);

                        throw;
                    }
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertContactInfo");
                }
            }
        }
        /// <summary>
        /// Adds one detail entry to an existing contact and returns the entry's Guid. The limit on
        /// detail entries per contact is checked for the entry's owning domain before any
        /// transaction opens. The check receives only that domain and the limit key, not
        /// contactInfoGuid.
        /// </summary>
        public async Task<Guid> InsertContactInfoDataAsync(Guid contactInfoGuid, ContactInfoData contactInfoData, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "InsertContactInfoData", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertContactInfoData");
                try
                {
                    // check limits before add
                    await StoreRules.CheckDomainLimits(contactInfoData.OwnerContext_Domain, DomainLimitation.DomainLimitationsKeys_Key.MaximumOfContactInformationPerContact, transactionName, auditMessageCtx);

                    // transactions handling
                    bool bTransactionStarted = IsTransactionSet(transactionName);
                    // Joins the caller's open transaction, or opens a private one.
                    if (bTransactionStarted == false)
                    {
                        transactionName = "InsertContactInfoDataAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }

                    try
                    {
                        // contactInfoGuid links the entry to its contact; it is passed only to the
                        // provider.
                        Guid contactDataGuid = await StoreProvider.GetProvider().GetStore().InsertContactInfoDataAsync(contactInfoGuid, contactInfoData, transactionName, auditMessageCtx).ConfigureAwait(false);

                        // The audit message names the new entry's Guid and has no original side.
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "ContactData inserted: " + contactDataGuid.ToString(), transactionName, null, contactInfoData);

                        // notify changes
                        ChangeController.Instance.DomainChanged(contactInfoData.OwnerContext_Domain, ChangeController.ChangeRegisterType.All);

                        // Commits only a transaction this method opened.
                        if (!bTransactionStarted) CommitTransaction(transactionName);

                        return contactDataGuid;
                    }
                    catch
                    {
                        // Rolls back only its own transaction and rethrows.
                        if (!bTransactionStarted) RollbackTransaction(transactionName);

                        throw;
                    }
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertContactInfoData");
                }
            }
        }

        /// <summary>
        /// Inserts an address and returns its Guid. The limit on addresses per contact is checked
        /// for the address's owning domain before any transaction opens, so a failure writes
        /// nothing.
        /// </summary>
        public async Task<Guid> InsertAddressInfoAsync(AddressInfo addressInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "InsertAddressInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertAddressInfo");
                try
                {
                    // check limits before add
                    await StoreRules.CheckDomainLimits(addressInfo.OwnerContext_Domain, DomainLimitation.DomainLimitationsKeys_Key.MaximumOfAddressesPerContact, transactionName, auditMessageCtx);

                    // transactions handling
                    bool bTransactionStarted = IsTransactionSet(transactionName);
                    // Joins the caller's open transaction, or opens a private one under a new
                    // unique name.
                    if (bTransactionStarted == false)
                    {
                        transactionName = "InsertAddressInfoAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }

                    try
                    {
                        // The provider assigns the Guid that the audit message and the return
                        // value use.
                        Guid AddressGuid = await StoreProvider.GetProvider().GetStore().InsertAddressInfoAsync(addressInfo, transactionName, auditMessageCtx).ConfigureAwait(false);

                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Address inserted: " + AddressGuid.ToString(), transactionName, null, addressInfo);

                        // notify changes
                        ChangeController.Instance.DomainChanged(addressInfo.OwnerContext_Domain, ChangeController.ChangeRegisterType.All);

                        // Commits only when this method opened the transaction, after the audit
                        // record and the change notice.
                        if (!bTransactionStarted) CommitTransaction(transactionName);

                        return AddressGuid;
                    }
                    catch
                    {
                        // Rolls back only its own transaction, then rethrows so the error is
                        // converted below.
                        if (!bTransactionStarted) RollbackTransaction(transactionName);

                        throw;
                    }
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    // Stops the timer on success and on failure.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertAddressInfo");
                }
            }
        }
    }
}
