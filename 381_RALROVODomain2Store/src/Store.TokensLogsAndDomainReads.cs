/*
 * Implements the reset-link, token, log-record and domain read operations of the store. Every
 * method runs inside a StoreStatisticsOperator scope named after the operation. Unexpected
 * exceptions are rethrown as DomainException with UnknownError, while DomainException passes
 * through unchanged. Most persistence goes to the provider store returned by
 * StoreProvider.GetProvider().GetStore(). Token calls go through the TokenCache singleton, and
 * domain detail reads go through m_DomainCache. Audited writes open and finish their own
 * transaction only when the caller passes none that is active; log insert and log cleanup can
 * instead be queued on LazyOperationManager.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.LazyOperations;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Shared.Caching;
using RALROVO.Domain2.Store.Cache;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        // + IResetLinkApi

        public async Task DeleteResetLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The outer try covers transaction start as well, so a failure while opening the
            // transaction is also mapped to a DomainException.
            try
            {
                // When the caller already has an active transaction, the caller owns the commit
                // and rollback. This method then only adds its work to that transaction.
                var isTransactionSet = IsTransactionSet(transactionName);
                if (!isTransactionSet)
                {
                    // The GUID suffix makes each self-opened transaction name unique, so
                    // concurrent deletes do not share a name.
                    transactionName = "DeleteResetLinkAsync_" + Guid.NewGuid();
                    StartTransaction(transactionName: transactionName, useTransactionOptions: false);
                }

                // The statistics scope is created after the possible rename, so its figures are
                // recorded under the transaction that actually runs the work.
                using (new StoreStatisticsOperator(transactionName, "DeleteResetLink"))
                {
                    // The audit entry is written before the delete and carries the link as read by
                    // GetResetLinkAsync. After the delete that read would have nothing to return.
                    // Both calls get the same transaction name.
                    try
                    {
                        // Insert audit
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Reset link deleted", transactionName, await GetResetLinkAsync(code, transactionName, auditMessageCtx));

                        // The provider delete runs only after the audit insert has succeeded; if
                        // the audit throws, nothing is deleted.
                        await StoreProvider.GetProvider().GetStore().DeleteResetLinkAsync(code, transactionName, auditMessageCtx);
                        // Commits only a transaction opened here, leaving a caller's transaction
                        // open for the caller's further steps.
                        if (!isTransactionSet) CommitTransaction(transactionName);
                    }
                    catch
                    {
                        // Rolls back only a self-opened transaction, then rethrows so the outer
                        // catches can map the exception.
                        if (!isTransactionSet) RollbackTransaction(transactionName);
                        throw;
                    }
                }
            }
            catch (DomainException e) { throw e; }
            catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
        }

        /// <summary>
        /// Unlike the single-link delete, this writes no audit entry and opens no transaction; it
        /// uses whatever transaction name the caller gives.
        /// </summary>
        public async Task DeleteAllInvalidResetLinksAsync(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "DeleteAllInvalidResetLinks"))
            {
                try
                {
                    await StoreProvider.GetProvider().GetStore().DeleteAllInvalidResetLinksAsync(transactionName, auditMessageCtx);
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// Follows the same own-or-caller transaction pattern as DeleteResetLinkAsync. The audit
        /// message names the user GUID instead of holding a copy of the deleted links.
        /// </summary>
        public async Task DeleteUsersResetLinksAsync(System.Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                var isTransactionSet = IsTransactionSet(transactionName);
                if (!isTransactionSet)
                {
                    // Unique self-opened transaction name, built the same way as in the
                    // single-link delete.
                    transactionName = "DeleteUsersResetLinksAsync_" + Guid.NewGuid();
                    StartTransaction(transactionName: transactionName, useTransactionOptions: false);
                }

                using (new StoreStatisticsOperator(transactionName, "DeleteUsersResetLinks"))
                {
                    try
                    {
                        // Insert audit
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"Reset links of user {userGuid} deleted", transactionName);

                        // Removes all of this user's reset links in one provider call, after the
                        // audit row is written under the same transaction name.
                        await StoreProvider.GetProvider().GetStore().DeleteUsersResetLinksAsync(userGuid, transactionName, auditMessageCtx);
                        // Commit happens only when the transaction was opened above.
                        if (!isTransactionSet) CommitTransaction(transactionName);
                    }
                    catch
                    {
                        // A failure in either the audit or the delete rolls back a self-opened
                        // transaction and is then rethrown.
                        if (!isTransactionSet) RollbackTransaction(transactionName);
                        throw;
                    }
                }
            }
            catch (DomainException e) { throw e; }
            catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
        }

        // + ITokenApi

        public async Task<List<TokenInfo>> GetTokenInfoAsync(string token, Guid? userGuid, AuthInfo.AuthInfoKeys_Type? authType, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // A non-empty token takes priority: userGuid and authType are then ignored, and the
            // token cache is asked for that single entry.
            using (new StoreStatisticsOperator(transactionName, "GetTokenInfo"))
            {
                try
                {
                    if (!string.IsNullOrEmpty(token))
                    {
                        var tokenWholeInfo = await TokenCache.GetInstance().GetToken(token);
                        // A token that is not found returns null, not an empty list, so callers
                        // must check for null.
                        if (tokenWholeInfo != null) return new List<TokenInfo>() { tokenWholeInfo };
                        else return null;
                    }
                    else
                    {
                        // With no token, both filters go to the cache as they are, and either may
                        // be null.
                        return await TokenCache.GetInstance().GetTokens(userGuid, authType);
                    }
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// Only ValidToUtc and CustomData can be changed; doItLazily is handed on to the cache for
        /// each update.
        /// </summary>
        public async Task UpdateTokenInfoAsync(string token, DateTime? validToUtc, string customData, List<TokenInfo.TokenInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (new StoreStatisticsOperator(transactionName, "UpdateTokenInfo"))
            {
                try
                {
                    // An empty key list makes the call a no-op, with no validation and no cache
                    // access.
                    if (keysToUpdate.Count > 0)
                    {
                        // Any key other than the two allowed makes the call fail before any update
                        // runs. A list of ValidToUtc plus one other key therefore changes nothing,
                        // and the message names the first disallowed key.
                        var updateKeys = keysToUpdate.Where(x => x != TokenInfo.TokenInfoKeys.ValidToUtc && x != TokenInfo.TokenInfoKeys.CustomData);
                        if (updateKeys.Count() > 0) throw new DomainException(DomainExceptionType.UnknownError, $"It's possible to update only these token properties: ValidToUtc, CustomData. Called {updateKeys.First()}");


                        // A listed ValidToUtc with a null value is skipped without error, so the
                        // expiry stays as it was.
                        if (keysToUpdate.Contains(TokenInfo.TokenInfoKeys.ValidToUtc) && validToUtc != null)
                        {
                            // The expiry update runs before the custom-data update when both keys
                            // are listed.
                            await TokenCache.GetInstance().UpdateTokenValidTo(token, validToUtc.Value, transactionName, auditMessageCtx, doItLazily);
                        }

                        // CustomData is applied whenever its key is listed, even when customData
                        // is null.
                        if (keysToUpdate.Contains(TokenInfo.TokenInfoKeys.CustomData))
                        {
                            await TokenCache.GetInstance().UpdateTokenCustomData(token, customData, transactionName, auditMessageCtx, doItLazily);
                        }
                    }
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// Insertion goes through the token cache's AddToken, not straight to the provider store.
        /// </summary>
        public async Task InsertTokenAsync(TokenInfo tokenInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "InsertToken"))
            {
                try
                {
                    await TokenCache.GetInstance().AddToken(tokenInfo, transactionName, auditMessageCtx);
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// Deletion goes through the token cache, and the lazy flag is passed on unchanged.
        /// </summary>
        public async Task DeleteTokenAsync(string token, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (new StoreStatisticsOperator(transactionName, "DeleteToken"))
            {
                try
                {
                    await TokenCache.GetInstance().DeleteToken(token, transactionName, auditMessageCtx, doItLazily);
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        // + ILogInfoApi

        public async Task InsertLogInfoAsync(LogInfo logInfo, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily, bool isMarkToLog = false, string markToLog = null)
        {
            // When isMarkToLog is set, numbered trace events tagged with markToLog record how far
            // the method got. The same applies in ClearOldLogRecordsAsync.
            using (new StoreStatisticsOperator(transactionName, "InsertLogInfo"))
            {
                try
                {
                    if (isMarkToLog)
                    {
                        Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Ili 0 ({0})", markToLog);
                    }

                    // Immediate path: the insert is awaited here, and the audit context is not
                    // forwarded; null is passed instead.
                    if (!doItLazily)
                    {
                        await StoreProvider.GetProvider().GetStore().InsertLogInfoAsync(logInfo, transactionName, null).ConfigureAwait(false);
                        if (isMarkToLog)
                        {
                            Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Ili 1 ({0})", markToLog);
                        }
                    }
                    else
                    {
                        // Lazy path: the insert is queued and this method continues without
                        // waiting for it. LazyOperationManager supplies the transaction name to
                        // the action, and the action blocks on the provider task with Wait.
                        LazyOperationManager.AddAction((lazyTransactionName) =>
                        {
                            StoreProvider.GetProvider().GetStore().InsertLogInfoAsync(logInfo, lazyTransactionName, null).Wait();
                        });
                        if (isMarkToLog)
                        {
                            Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Ili 2 ({0})", markToLog);
                        }
                    }

                    // The old-record cleanup check runs after every insert on both paths, using
                    // the caller's transaction name rather than the lazy one.
                    await StoreRules.ClearOldLogRecordsIfNeededAsync(transactionName, auditMessageCtx, isAsyncOperation: true, isMarkToLog: isMarkToLog, markToLog: markToLog);
                    if (isMarkToLog)
                    {
                        Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Ili 3 ({0})", markToLog);
                    }
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// The deletion count is returned only on the immediate path; the lazy path always returns
        /// 0.
        /// </summary>
        public async Task<int> ClearOldLogRecordsAsync(DateTime dateHorizonUtc, List<LogInfo.LogInfoKeys_OperationType> filterType, List<LogInfo.LogInfoKeys_OperationScope> filterScope, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily, bool isMarkToLog = false, string markToLog = null)
        {
            using (new StoreStatisticsOperator(transactionName, "ClearOldLogRecords"))
            {
                try
                {
                    if (isMarkToLog)
                    {
                        Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Colr 0 ({0})", markToLog);
                    }

                    if (!doItLazily)
                    {
                        // As in the reset-link deletes, a transaction is opened here only when the
                        // caller has no active one.
                        var isTransactionSet = IsTransactionSet(transactionName);
                        if (!isTransactionSet)
                        {
                            transactionName = "ClearOldLogRecordsAsync_" + Guid.NewGuid();
                            StartTransaction(transactionName: transactionName, useTransactionOptions: false);
                            if (isMarkToLog)
                            {
                                Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Colr 1 ({0})", markToLog);
                            }
                        }
                        try
                        {
                            // The provider returns how many records it removed, and that count
                            // feeds the audit message. For example, 5 removed rows give "Old log
                            // record deleted: 5".
                            var delCount = await StoreProvider.GetProvider().GetStore().ClearOldLogRecordsAsync(dateHorizonUtc, filterType, filterScope, transactionName, null).ConfigureAwait(false);
                            if (isMarkToLog)
                            {
                                Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Colr 2 ({0})", markToLog);
                            }

                            // Insert audit
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Old log record deleted: " + delCount, transactionName);
                            if (isMarkToLog)
                            {
                                Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Colr 3 ({0})", markToLog);
                            }

                            // The commit covers both the deletion and its audit entry, and happens
                            // only for a self-opened transaction.
                            if (!isTransactionSet)
                            {
                                CommitTransaction(transactionName);
                                if (isMarkToLog)
                                {
                                    Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Colr 4 ({0})", markToLog);
                                }
                            }

                            // The count is returned after the commit, so a failed commit never
                            // reports a count.
                            return delCount;
                        }
                        catch
                        {
                            // Rolls back only a self-opened transaction; a caller's transaction is
                            // left for the caller to roll back.
                            if (!isTransactionSet) RollbackTransaction(transactionName);
                            throw;
                        }
                    }
                    else
                    {
                        // The queued action runs the deletion and its audit in the lazy
                        // transaction, blocking with Result and Wait. Any failure there shows up
                        // in the lazy run, not in this call.
                        LazyOperationManager.AddAction((lazyTransactionName) =>
                        {
                            var delCount = StoreProvider.GetProvider().GetStore().ClearOldLogRecordsAsync(dateHorizonUtc, filterType, filterScope, lazyTransactionName, null).Result;

                            // Insert audit
                            StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Old log record deleted: " + delCount, lazyTransactionName).Wait();
                            if (isMarkToLog)
                            {
                                Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Colr 5 ({0})", markToLog);
                            }
                        });
                        if (isMarkToLog)
                        {
                            Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Colr 6 ({0})", markToLog);
                        }

                        // The deletion has not run yet, so 0 here cannot be told apart from a run
                        // that removed nothing.
                        return 0;
                    }
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// A domain GUID or a mail-service filter selects exactly one domain and may be served from
        /// m_DomainCache. Any other query always goes to the provider and caches what it returns.
        /// </summary>
        public async Task<List<DomainInfoDetail>> GetDomainInfoDetailAsync(Guid? domainGuid, Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetDomainInfoDetail"))
            {
                try
                {
                    // The filter key is the class name plus the key name, giving
                    // "DomainInfoDetail.MailServiceCode".
                    var mailCode = "DomainInfoDetail." + DomainInfoDetail.DomainInfoDetailKeys.MailServiceCode.ToString();
                    if (domainGuid != null || (filter != null && filter.ContainsKey(mailCode)))
                    {
                        // The mail service comes from the filter when that key is present and is
                        // null otherwise, so a lookup by GUID alone passes null.
                        var mailService = filter != null && filter.ContainsKey(mailCode) ? filter[mailCode] : null;

                        // The cache is looked up by the GUID and mail service together; a hit
                        // skips the provider entirely.
                        var di = m_DomainCache.GetCachedItem(domainGuid, mailService);
                        if (di == null)
                        {
                            // On a cache miss the full query goes to the provider, including
                            // orderBy and the page bounds.
                            var domainInfoList = await StoreProvider.GetProvider().GetStore().GetDomainInfoDetailAsync(domainGuid, filter, orderBy, pageFrom, pageTo, transactionName, null).ConfigureAwait(false);

                            // Zero matches raise NotFound, and more than one raises UnknownError,
                            // so only a single unambiguous result is cached.
                            if (domainInfoList == null || domainInfoList.Count == 0) throw new DomainException(DomainExceptionType.NotFound);
                            if (domainInfoList.Count > 1) throw new DomainException(DomainExceptionType.UnknownError, "Too many objects found");

                            di = domainInfoList[0];
                            // Caching the loaded entry lets later calls with the same GUID or mail
                            // service return it without a store read.
                            m_DomainCache.SetItemToCache(di);
                        }

                        // Both hit and miss return a one-element list; ordering and paging have no
                        // effect on this path.
                        return new List<DomainInfoDetail>() { di };
                    }
                    else
                    {
                        // List path: every domain returned is added to the cache one by one, and
                        // the provider's list is returned unchanged.
                        var domainInfoList = await StoreProvider.GetProvider().GetStore().GetDomainInfoDetailAsync(domainGuid, filter, orderBy, pageFrom, pageTo, transactionName, null).ConfigureAwait(false);
                        foreach (var di in domainInfoList)
                        {
                            m_DomainCache.SetItemToCache(di);
                        }
                        return domainInfoList;
                    }

                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// Plain pass-through to the provider; the audit context is not forwarded, and null is sent
        /// in its place.
        /// </summary>
        public async Task<List<UserInfoBase>> GetDomainAdminInfoAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetDomainAdminInfo"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetDomainAdminInfoAsync(domainGuid, transactionName, null);
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// Same pass-through shape as the admin read, with no caching and a null audit context.
        /// </summary>
        public async Task<List<ContactInfo>> GetContactInfoAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetContactInfo"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetContactInfoAsync(domainGuid, transactionName, null);
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// Address details are read straight from the provider on every call.
        /// </summary>
        public async Task<List<AddressInfo>> GetAddressInfoAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetAddressInfo"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetAddressInfoAsync(domainGuid, transactionName, null);
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// Returns the provider's pair of GUID-to-role dictionaries without changing it.
        /// </summary>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalUsersAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetDomainExternalUsers"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetDomainExternalUsersAsync(domainGuid, transactionName, null);
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// Same shape as the external-users read, but for groups, and also passed through
        /// unchanged.
        /// </summary>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalGroupsAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetDomainExternalGroups"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetDomainExternalGroupsAsync(domainGuid, transactionName, null);
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }

        /// <summary>
        /// domainGuid may be null; the provider call takes no audit context at all, and its
        /// three-integer tuple is returned as it is.
        /// </summary>
        public async Task<Tuple<int, int, int>> GetStatisticsInfoAsync(Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetStatisticsInfo"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetStatisticsInfoAsync(domainGuid, transactionName);
                }
                catch (DomainException e) { throw e; }
                catch (Exception e) { throw new DomainException(DomainExceptionType.UnknownError, e); }
            }
        }
    }
}
