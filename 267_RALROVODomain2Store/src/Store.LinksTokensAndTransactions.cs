/*
 * Routes registration-link, reset-link, token and transaction operations of the Store either to
 * the store returned by StoreProvider.GetProvider().GetStore() or to the TokenCache singleton, and
 * records statistics and timing for most of these calls. The methods that change reset or
 * registration links write an audit message and then make the change inside one transaction. If
 * the caller's transaction name is not active according to IsTransactionSet, the method starts its
 * own uniquely named transaction, commits it on success and rolls it back on any exception. A
 * caller's active transaction is left for the caller to finish. Token methods go only to
 * TokenCache and open no transaction here. Failures leave as DomainException, and any other
 * exception is wrapped as UNKNOWN_ERROR.
 */
namespace RALROVO.Domain2.Store
{
    using RALROVO.Domain2.Shared.Audit;
    using RALROVO.Domain2.Shared.Config;
    using RALROVO.Domain2.Shared.DataModel;
    using static RALROVO.Domain2.Shared.DataModel.AuthInfo;
    using RALROVO.Domain2.Shared.DebugDiagnostic;
    using RALROVO.Domain2.Shared.Exception;
    using RALROVO.Domain2.Store.Cache;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public partial class Store
    {
        #region Code for a user cache

        /// <summary>
        /// Builds the user cache from cacheConfig along with its lock objects and empty
        /// dictionaries of last-login and last-access times, keyed first by user Guid and then by
        /// auth type. Within this file these fields are assigned only here, so this must run before
        /// any code that reads them.
        /// </summary>
        private void InitializeStoreUserCache(CacheConfig cacheConfig)
        {
            m_UserCache = new UserCache(cacheConfig);

            m_UserCacheLock = new object();

            // Unlike the two dictionaries below, which keep a single DateTime per user and auth
            // type, this one keeps a pair of DateTime values for each entry.
            m_UserAuthInfoLastLogin_ForDbUpdate = new Dictionary<Guid, Dictionary<AuthInfoKeys_Type, Tuple<DateTime, DateTime>>>();

            m_UserAuthInfoLastLogin = new Dictionary<Guid, Dictionary<AuthInfoKeys_Type, DateTime>>();

            m_UserAuthInfoLastAccess = new Dictionary<Guid, Dictionary<AuthInfoKeys_Type, DateTime>>();

            // A ReaderWriterLockSlim lets several readers hold it at once but gives a writer
            // exclusive access, which differs from the plain object lock created above.
            m_UserAuthInfoLastLoginLock = new ReaderWriterLockSlim();
        }

        #endregion

        #region Code for a reset links

        /// <summary>
        /// Deletes every registration link of one user. An audit message is written first, then the
        /// deletion is passed to the provider's store, and both steps run under one transaction.
        /// </summary>
        public async Task DeleteUsersRegistrationLinksAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // A name that is not an active transaction means this method owns a new one.
                // isTransactionSet is kept so that only an owned transaction is committed or
                // rolled back below.
                var isTransactionSet = IsTransactionSet(transactionName);

                if (!isTransactionSet)
                {
                    // The Guid suffix makes each owned name unique, for example
                    // DeleteUsersRegistrationLinksAsync_ followed by a fresh Guid string, so
                    // concurrent calls never share a transaction.
                    transactionName = "DeleteUsersRegistrationLinksAsync_" + Guid.NewGuid().ToString();

                    StartTransaction(transactionName, false);
                }

                // The statistics operator is disposed when the using block ends, on success and on
                // failure alike.
                using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "DeleteUsersRegistrationLinks", auditMessageCtx))
                {
                    // Start and Stop use the same diagnostic id and label, and Stop sits in
                    // finally, so every started timing is closed. A null auditMessageCtx or
                    // DebugDiagnostic gives a null id instead of an exception.
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.DeleteUsersRegistrationLinks");

                    try
                    {
                        // The audit row is written before the deletion and in the same
                        // transaction. When this method owns the transaction, a failed deletion
                        // therefore rolls back the audit row as well.
                        await RALROVO.Domain2.Store.Rules.StoreRules.InsertAuditDataMessageAsync(
                             auditMessageCtx: auditMessageCtx,
                             message: $"Reset links of user {userGuid.ToString()} deleted",
                             transactionName: transactionName,
                             orig: null,
                             change: null,
                             origs: null,
                             changes: null,
                             operResultType: DomainExceptionType.OK,
                             doItLazily: false);

                        await StoreProvider.GetProvider().GetStore().DeleteUsersRegistrationLinksAsync(userGuid, transactionName, auditMessageCtx);

                        if (!isTransactionSet)
                        {
                            // Only an owned transaction is committed here. A transaction passed in
                            // by the caller stays open so the caller can add more work to it.
                            CommitTransaction(transactionName);
                        }

                        return;
                    }
                    catch
                    {
                        // The rollback is limited to an owned transaction. A caller's transaction
                        // is not rolled back here, so the caller must decide whether to roll it
                        // back after this rethrow.
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }

                        // A bare throw keeps the original exception, which then reaches the outer
                        // catches below.
                        throw;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.DeleteUsersRegistrationLinks");
                    }
                }
            }
            catch (DomainException domainException)
            {
                // The outer catches also cover failures of IsTransactionSet and StartTransaction.
                // A DomainException passes through unchanged, and any other exception is wrapped
                // as UNKNOWN_ERROR.
                throw domainException;
            }
            catch (Exception e)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
            }
        }

        /// <summary>
        /// Works the same way as DeleteUsersRegistrationLinksAsync but for a domain Guid. Its
        /// statistics and timing labels are the same strings the user variant uses, so timings from
        /// both methods appear under one label.
        /// </summary>
        public async Task DeleteDomainsRegistrationLinksAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                var isTransactionSet = IsTransactionSet(transactionName);

                if (!isTransactionSet)
                {
                    // This owned name has its own prefix, which separates it from the user
                    // variant's transaction names even though the timing labels match.
                    transactionName = "DeleteDomainsRegistrationLinksAsync_" + Guid.NewGuid().ToString();

                    StartTransaction(transactionName, false);
                }

                using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "DeleteUsersRegistrationLinks", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.DeleteUsersRegistrationLinks");

                    try
                    {
                        await RALROVO.Domain2.Store.Rules.StoreRules.InsertAuditDataMessageAsync(
                             auditMessageCtx: auditMessageCtx,
                             message: $"Reset links of domain {domainGuid.ToString()} deleted",
                             transactionName: transactionName,
                             orig: null,
                             change: null,
                             origs: null,
                             changes: null,
                             operResultType: DomainExceptionType.OK,
                             doItLazily: false);

                        // The provider's store receives the domain Guid together with whichever
                        // transaction name is now active, either the caller's or the owned one.
                        await StoreProvider.GetProvider().GetStore().DeleteDomainsRegistrationLinksAsync(domainGuid, transactionName, auditMessageCtx);

                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }

                        return;
                    }
                    catch
                    {
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.DeleteUsersRegistrationLinks");
                    }
                }
            }
            catch (DomainException domainException)
            {
                throw domainException;
            }
            catch (Exception e)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
            }
        }

        /// <summary>
        /// Looks up a reset link by its code. Before the lookup it always asks the provider's store
        /// to delete all invalid reset links, so every read also performs a delete. It opens no
        /// transaction and uses transactionName exactly as passed.
        /// </summary>
        public async Task<ResetLink> GetResetLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "GetResetLink", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.GetResetLink");

                try
                {
                    // The cleanup runs before the lookup, so a link that the cleanup removes is
                    // not returned. InsertResetLinkAsync treats a null result as meaning no link
                    // with this code exists.
                    await StoreProvider.GetProvider().GetStore().DeleteAllInvalidResetLinksAsync(transactionName, auditMessageCtx);

                    return await StoreProvider.GetProvider().GetStore().GetResetLinkAsync(code, transactionName, auditMessageCtx);
                }
                catch (DomainException domainException)
                {
                    throw domainException;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.GetResetLink");
                }
            }
        }

        /// <summary>
        /// Inserts a reset link after checking that no link with the same code is found. The audit
        /// message and the insert then share one transaction, which this method owns unless the
        /// caller's name is active.
        /// </summary>
        public async Task InsertResetLinkAsync(ResetLink resetLink, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "InsertResetLink", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.InsertResetLink");

                try
                {
                    // The duplicate check goes through GetResetLinkAsync, so it also triggers the
                    // invalid-link cleanup. It runs under the caller's transactionName, before any
                    // owned transaction is started.
                    var resetLinkDb = await GetResetLinkAsync(resetLink.Code, transactionName, auditMessageCtx);

                    if (resetLinkDb != null)
                    {
                        // An existing code fails with UNKNOWN_ERROR before any transaction is
                        // started, so nothing needs to be rolled back on this path.
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "This link already exists");
                    }

                    var isTransactionSet = IsTransactionSet(transactionName);

                    if (!isTransactionSet)
                    {
                        transactionName = "InsertResetLinkAsync_" + Guid.NewGuid().ToString();

                        StartTransaction(transactionName, false);
                    }

                    try
                    {
                        // The new link is passed as change with no orig, so the audit entry
                        // records it as an addition. The message reads resetLink.User, so a link
                        // without a User value fails here, before the insert.
                        await RALROVO.Domain2.Store.Rules.StoreRules.InsertAuditDataMessageAsync(
                             auditMessageCtx: auditMessageCtx,
                             message: $"Reset link for user {resetLink.User.ToString()} inserted",
                             transactionName: transactionName,
                             orig: null,
                             change: resetLink,
                             origs: null,
                             changes: null,
                             operResultType: DomainExceptionType.OK,
                             doItLazily: false);

                        await StoreProvider.GetProvider().GetStore().InsertResetLinkAsync(resetLink, transactionName, auditMessageCtx);

                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }

                        return;
                    }
                    catch
                    {
                        // There is no inner finally here. Timing is stopped by the outer finally,
                        // which runs for both the duplicate path and the transaction path.
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                }
                catch (DomainException domainException)
                {
                    throw domainException;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.InsertResetLink");
                }
            }
        }

        /// <summary>
        /// Deletes one reset link by code. The link is read first so the audit message can record
        /// it as orig, and the delete follows under the same transaction.
        /// </summary>
        public async Task DeleteResetLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                var isTransactionSet = IsTransactionSet(transactionName);

                if (!isTransactionSet)
                {
                    transactionName = "DeleteResetLinkAsync_" + Guid.NewGuid().ToString();

                    StartTransaction(transactionName, false);
                }

                using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "DeleteResetLink", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.DeleteResetLink");

                    try
                    {
                        await RALROVO.Domain2.Store.Rules.StoreRules.InsertAuditDataMessageAsync(
                             auditMessageCtx: auditMessageCtx,
                             message: "Reset link deleted",
                             transactionName: transactionName,
                             orig: await GetResetLinkAsync(code, transactionName, auditMessageCtx),
                             change: null,
                             origs: null,
                             changes: null,
                             operResultType: DomainExceptionType.OK,
                             doItLazily: false);

                        // The delete is issued even if the read above found nothing, because no
                        // null check stands between the two steps.
                        await StoreProvider.GetProvider().GetStore().DeleteResetLinkAsync(code, transactionName, auditMessageCtx);

                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }

                        return;
                    }
                    catch
                    {
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.DeleteResetLink");
                    }
                }
            }
            catch (DomainException domainException)
            {
                throw domainException;
            }
            catch (Exception e)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
            }
        }

        /// <summary>
        /// Deletes every reset link of one user, following the same audit-then-delete and
        /// owned-transaction sequence as the registration-link methods.
        /// </summary>
        public async Task DeleteUsersResetLinksAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                var isTransactionSet = IsTransactionSet(transactionName);

                if (!isTransactionSet)
                {
                    transactionName = "DeleteUsersResetLinksAsync_" + Guid.NewGuid().ToString();

                    StartTransaction(transactionName, false);
                }

                using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "DeleteUsersResetLinks", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.DeleteUsersResetLinks");

                    try
                    {
                        // The audit text matches the one written by
                        // DeleteUsersRegistrationLinksAsync, so the message alone does not show
                        // which kind of link was deleted.
                        await RALROVO.Domain2.Store.Rules.StoreRules.InsertAuditDataMessageAsync(
                             auditMessageCtx: auditMessageCtx,
                             message: $"Reset links of user {userGuid.ToString()} deleted",
                             transactionName: transactionName,
                             orig: null,
                             change: null,
                             origs: null,
                             changes: null,
                             operResultType: DomainExceptionType.OK,
                             doItLazily: false);

                        await StoreProvider.GetProvider().GetStore().DeleteUsersResetLinksAsync(userGuid, transactionName, auditMessageCtx);

                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }

                        return;
                    }
                    catch
                    {
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.DeleteUsersResetLinks");
                    }
                }
            }
            catch (DomainException domainException)
            {
                throw domainException;
            }
            catch (Exception e)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
            }
        }

        #endregion

        #region Functions for checking a user, authenticating a user, generating a token, checking a token. And for tokens.

        /// <summary>
        /// Reads token information from TokenCache only. A non-empty token returns at most one
        /// entry. Otherwise the lookup goes by userGuid and authType, either of which may be null,
        /// and any filtering on those values is done by TokenCache.
        /// </summary>
        public async Task<List<TokenInfo>> GetTokenInfoAsync(
            string token, Guid? userGuid, AuthInfoKeys_Type? authType,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "GetTokenInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.GetTokenInfo");

                try
                {
                    // The token takes precedence: when it is non-empty, userGuid and authType are
                    // ignored completely.
                    if (!string.IsNullOrEmpty(token))
                    {
                        var tokenInfo = await TokenCache.GetInstance().GetToken(token, auditMessageCtx);

                        if (tokenInfo != null)
                        {
                            return new List<TokenInfo>(new TokenInfo[] { tokenInfo });
                        }

                        // A token that is not found yields null rather than an empty list, so
                        // callers must check for null.
                        return null;
                    }

                    return await TokenCache.GetInstance().GetTokens(userGuid, authType, auditMessageCtx);
                }
                catch (DomainException domainException)
                {
                    throw domainException;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.GetTokenInfo");
                }
            }
        }

        /// <summary>
        /// Unlike the other token methods, the two count methods are synchronous and record neither
        /// statistics nor timing.
        /// </summary>
        public int GetAllTokensCount()
        {
            return TokenCache.GetInstance().GetAllTokensCount();
        }

        public int GetAllUsersWithTokensCount()
        {
            return TokenCache.GetInstance().GetAllUsersWithTokensCount();
        }

        /// <summary>
        /// Changes token fields through TokenCache, limited to ValidToUtc and CustomData. Each
        /// accepted key leads to its own cache call, and this method opens no transaction around
        /// them.
        /// </summary>
        public async Task UpdateTokenInfoAsync(
            string token, DateTime? validToUtc, string customData,
            List<TokenInfo.TokenInfoKeys> keysToUpdate,
            string transactionName, AuditMessageCtx auditMessageCtx, 
            bool doItLazily = false)
        {
            using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "UpdateTokenInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.UpdateTokenInfo");

                try
                {
                    // An empty keysToUpdate list changes nothing and returns normally. A null list
                    // throws on Count and leaves wrapped as UNKNOWN_ERROR.
                    if (keysToUpdate.Count > 0)
                    {
                        // The whole list is validated before any update is made. A list containing
                        // ValidToUtc and one other key throws and names that other key, and
                        // ValidToUtc is left unchanged.
                        var wrongKeysToUpdate = keysToUpdate.Where(x => x != TokenInfo.TokenInfoKeys.ValidToUtc && x != TokenInfo.TokenInfoKeys.CustomData);

                        if (wrongKeysToUpdate.Count() > 0)
                        {
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "It's possible to update only these token properties: ValidToUtc, CustomData. Called " + wrongKeysToUpdate.First().ToString());
                        }

                        // If ValidToUtc is listed but validToUtc is null, that key is skipped
                        // without an error.
                        if (keysToUpdate.Contains(TokenInfo.TokenInfoKeys.ValidToUtc) && validToUtc != null)
                        {
                            await TokenCache.GetInstance().UpdateTokenValidTo(token, validToUtc.Value, transactionName, auditMessageCtx, doItLazily);
                        }

                        // CustomData is written whenever its key is listed, even if customData is
                        // null, so null is passed on to the cache.
                        if (keysToUpdate.Contains(TokenInfo.TokenInfoKeys.CustomData))
                        {
                            // If this call fails after the ValidToUtc update has already run, that
                            // earlier update is not undone here.
                            await TokenCache.GetInstance().UpdateTokenCustomData(token, customData, transactionName, auditMessageCtx, doItLazily);
                        }
                    }

                    return;
                }
                catch (DomainException domainException)
                {
                    throw domainException;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.UpdateTokenInfo");
                }
            }
        }

        /// <summary>
        /// Adds the token through TokenCache.AddToken. No audit message is written and no
        /// transaction is started in this method, and transactionName is passed to the cache
        /// unchanged.
        /// </summary>
        public async Task InsertTokenAsync(TokenInfo tokenInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "InsertToken", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.InsertToken");

                try
                {
                    await TokenCache.GetInstance().AddToken(tokenInfo, transactionName, auditMessageCtx);

                    return;
                }
                catch (DomainException domainException)
                {
                    throw domainException;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.InsertToken");
                }
            }
        }

        /// <summary>
        /// Removes a token through TokenCache. Here doItLazily is a required argument, while in
        /// UpdateTokenInfoAsync it defaults to false, and its value is passed on as given.
        /// </summary>
        public async Task DeleteTokenAsync(string token, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "DeleteToken", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.DeleteToken");

                try
                {
                    await TokenCache.GetInstance().DeleteToken(token, transactionName, auditMessageCtx, doItLazily);

                    return;
                }
                catch (DomainException domainException)
                {
                    throw domainException;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"Store.DeleteToken");
                }
            }
        }

        #endregion

        #region Transaction

        /// <summary>
        /// Each transaction method only forwards to the provider's store. The link methods above
        /// call these, so transaction names belong to whatever store that provider returns.
        /// </summary>
        public void StartTransaction(string transactionName, bool isReadOnlyTransaction = false)
        {
            StoreProvider.GetProvider().GetStore().StartTransaction(transactionName, isReadOnlyTransaction);
        }

        public void CommitTransaction(string transactionName)
        {
            StoreProvider.GetProvider().GetStore().CommitTransaction(transactionName);
        }

        public void RollbackTransaction(string transactionName)
        {
            StoreProvider.GetProvider().GetStore().RollbackTransaction(transactionName);
        }

        /// <summary>
        /// The link methods use this result to decide whether they own a transaction. true means
        /// the caller's transaction is reused and left open, and false means a new transaction is
        /// started and finished inside the method.
        /// </summary>
        public bool IsTransactionSet(string transactionName)
        {
            return StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);
        }

        #endregion
    }
}
