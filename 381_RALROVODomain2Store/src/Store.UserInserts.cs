/*
 * Implements the user-write operations of the partial Store class: creating users and their auth
 * records, copying auth records to history, adding group and domain membership, storing metadata
 * and deleting users. Most methods share one shape. A StoreStatisticsOperator scope wraps the
 * call, StoreRules checks run first, and a transaction is opened only when the caller has none.
 * The provider store then does the write, and an audit message is logged. After that the affected
 * caches are cleared and ChangeController is told, before any locally opened transaction is
 * committed. DomainExceptions pass through unchanged, and any other exception is wrapped as
 * Store_ErrorGeneral.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Api;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel.ContinuousDeliveryInformer;
using RALROVO.Domain2.Shared.Exception;
using System.Linq;
using System.Web;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.StatServer.Shared.Data;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Core.Trigger;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Store.Changes;

namespace RALROVO.Domain2.Store
{
    public partial class Store
	{
        #region User

        /// <summary>
        /// Creates a user and returns the Guid assigned by the provider store. The login rules and
        /// the domain rules run before any transaction exists, so a rule failure leaves nothing to
        /// roll back.
        /// </summary>
        public async Task<System.Guid> InsertUserAsync(UserInfoBase userInfoBase, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The statistics scope gets the caller's transaction name, which may differ from the
            // local name generated further down.
            using (new StoreStatisticsOperator(transactionName, "InsertUser"))
            {
                try
                {
                    // Rules check
                    StoreRules.CheckLoginLetters(userInfoBase);
                    // Uniqueness is checked under the caller's transaction name, so it sees writes
                    // the caller has already made in that transaction.
                    await StoreRules.CheckLoginUniqueness(userInfoBase, transactionName, auditMessageCtx);

                    // A missing domain is an error only when both sources are absent. If
                    // DomainInfoRole has no domain Guid but OwnerContext_Domain is set, the insert
                    // goes ahead and later uses OwnerContext_Domain.
                    if (userInfoBase.DomainInfoRole.DomainInfo == null ||
                        userInfoBase.DomainInfoRole.DomainInfo.Guid.HasValue == false)
                    {
                        if (userInfoBase.OwnerContext_Domain == System.Guid.Empty)
                        {
                            throw new DomainException(DomainExceptionType.Store_ErrorGeneral, "Store error: Domain not found");
                        }
                    }
                    // The role in the domain is required even when the domain itself comes from
                    // OwnerContext_Domain.
                    if (!userInfoBase.DomainInfoRole.Role.HasValue)
                    {
                        throw new DomainException(DomainExceptionType.Store_ErrorGeneral, "Store error: Role in domain not found");
                    }
                    if (userInfoBase.UserInfoBaseData == null)
                    {
                        throw new DomainException(DomainExceptionType.Store_ErrorGeneral, "Store error: BaseData not found");
                    }
                    // These checks and the limit use OwnerContext_Domain, or the domain from
                    // DomainInfoRole when OwnerContext_Domain is empty.
                    System.Guid userDomainGuid = userInfoBase.OwnerContext_Domain != System.Guid.Empty ? userInfoBase.OwnerContext_Domain : userInfoBase.DomainInfoRole.DomainInfo.Guid.Value;
                    // Both domain checks use the resolved Guid, so the user limit is counted
                    // against the same domain the user is inserted into.
                    await StoreRules.CheckDomainIsReadyToCreateUser(userDomainGuid, transactionName, auditMessageCtx);
                    await StoreRules.CheckDomainLimits(userDomainGuid, DomainLimitation.DomainLimitationsKeys_Key.MaxUsersPerDomain, transactionName, auditMessageCtx);

                    //Start Transaction if local
                    bool tranSetByLocalUs = IsTransactionSet(transactionName) == false;
                    // A transaction is started only when the given name has none. The fresh name
                    // gets a new Guid appended, so concurrent calls never share a transaction, and
                    // only the method that opened it commits or rolls it back.
                    if (tranSetByLocalUs)
                    {
                        transactionName = "InsertUserAsync_" + System.Guid.NewGuid().ToString();
                        // From here on transactionName holds the local name, so the provider
                        // insert and the audit record below join the same transaction.
                        StartTransaction(transactionName);
                    }

                    try
                    {
                        // The provider store's own method does the actual write. No audit context
                        // is passed to it, because auditing is done here.
                        System.Guid userGuid = await StoreProvider.GetProvider().GetStore().InsertUserAsync(userInfoBase, transactionName, null);

                        // AUDIT INFO
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "User inserted: " + userGuid.ToString(), transactionName, null, userInfoBase, null, null);

                        // OTHER INSTANCES INFO
                        ChangeController.Instance.DomainChanged(userDomainGuid);

                        //Commit Transaction if local
                        if (tranSetByLocalUs)
                            CommitTransaction(transactionName);

                        // Commit happens after the audit write and the DomainChanged notice, so a
                        // failure in either of them rolls back the inserted user.
                        return userGuid;
                    }
                    catch (System.Exception err)
                    {
                        //Rollback Transaction if local
                        if (tranSetByLocalUs)
                            RollbackTransaction(transactionName);
                        // The rethrow keeps the original exception. The outer handlers below then
                        // pass a DomainException through or wrap any other type.
                        throw;
                    }
                }
                catch (DomainException err)
                {
                    // DomainExceptions go up as they are, so callers see the specific type chosen
                    // by StoreRules or by this method.
                    throw err;
                }
                catch (System.Exception err)
                {
                    // Any other failure, including provider or parse errors, reaches the caller as
                    // Store_ErrorGeneral wrapping the original exception.
                    throw new DomainException(DomainExceptionType.Store_ErrorGeneral, err);
                }
            }
        }


        /// <summary>
        /// Adds an authentication record to a user and returns its Guid. The domain may restrict
        /// which auth types are allowed, and that check runs before any transaction is opened.
        /// </summary>
        public async Task<System.Guid> InsertUserAuthInfoAsync(System.Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The timing scope is named after the operation and keyed by the caller's transaction
            // name.
            using (new StoreStatisticsOperator(transactionName, "InsertUserAuthInfo"))
            {
                try
                {
                    // Rules check
                    var domainLimitAuthInfoTypes = (await GetDomainLimitationsAsync(authInfo.OwnerContext_Domain, transactionName, auditMessageCtx)).FirstOrDefault(x => x.Key == DomainLimitation.DomainLimitationsKeys_Key.AvailabledAuthenticationTypes);
                    // If there is no AvailabledAuthenticationTypes limit, or its value is empty,
                    // every auth type is accepted.
                    if (domainLimitAuthInfoTypes != null &&
                        !string.IsNullOrEmpty(domainLimitAuthInfoTypes.Value))
                    {
                        // The limit is a comma-separated list of numeric type values. For example,
                        // with "1,3" and a type of value 3, entry 1 does not match and is skipped,
                        // entry 3 matches, and the loop stops.
                        bool foundInAuthTypes = false;
                        // Entries are parsed only until a match is found. With "1,x" and type 1
                        // the "x" is never read, but with type 2 it raises Store_ParseError.
                        foreach (string curAuthTypeStr in domainLimitAuthInfoTypes.Value.Split(','))
                        {
                            uint curAuthType;
                            if (uint.TryParse(curAuthTypeStr, out curAuthType))
                            {
                                // The enum is cast to int and compared with the parsed uint, so a
                                // match needs the same numeric value, not the same name.
                                if ((int)authInfo.Type != curAuthType)
                                    continue;
                            }
                            else
                                throw new DomainException(DomainExceptionType.Store_ParseError, "AuthLimit parse error");

                            // Reached only when the entry parsed and equals the type. Non-matching
                            // entries have already looped on through continue.
                            foundInAuthTypes = true;
                            break;
                        }

                        // A list that parses fully but has no match is rejected with a message
                        // naming both the type and the allowed list.
                        if (!foundInAuthTypes)
                            throw new DomainException(DomainExceptionType.UserLimitErrorAuthType_NotAllowedByDomainLimit, 
                                $"This AuthType ({authInfo.Type}) not allowed in {domainLimitAuthInfoTypes.Value}");
                    }

                    //Start Transaction if local
                    bool tranSetByLocalUs = IsTransactionSet(transactionName) == false;
                    // This uses the same local-transaction pattern as InsertUserAsync, with its
                    // own prefix in the generated name.
                    if (tranSetByLocalUs)
                    {
                        transactionName = "InsertUserAuthInfoAsync_" + System.Guid.NewGuid().ToString();
                        // From here on transactionName holds the new local name, so the provider
                        // write and the audit message share this transaction.
                        StartTransaction(transactionName);
                    }

                    try
                    {
                        // The provider store writes the record under the user Guid given as a
                        // parameter. Nothing here checks that this Guid matches any user data
                        // inside authInfo.
                        System.Guid authInfoGuid =  await StoreProvider.GetProvider().GetStore().InsertUserAuthInfoAsync(userGuid, authInfo, transactionName, null);

                        // AUDIT INFO
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "User AuthInfo inserted: " + authInfoGuid.ToString(), transactionName, null, authInfo, null, null);

                        // Caches
                        m_UserAuthInfoCache.ClearCachedItem(userGuid);

                        // OTHER INSTANCES INFO
                        await ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx);


                        //Commit Transaction if local
                        if (tranSetByLocalUs)
                            CommitTransaction(transactionName);

                        // The Guid is returned only after a local commit has succeeded. Under a
                        // caller's transaction, the commit is left to that caller.
                        return authInfoGuid;
                    }
                    catch (System.Exception err)
                    {
                        //Rollback Transaction if local
                        if (tranSetByLocalUs)
                            RollbackTransaction(transactionName);
                        // The original exception goes on unchanged to the outer handlers.
                        throw;
                    }
                }
                catch (DomainException err)
                {
                    // DomainExceptions, such as the parse error or the disallowed-type error,
                    // reach the caller unchanged.
                    throw err;
                }
                catch (System.Exception err)
                {
                    // Any other failure is wrapped as Store_ErrorGeneral.
                    throw new DomainException(DomainExceptionType.Store_ErrorGeneral, err);
                }
            }
        }
        /// <summary>
        /// Stores a copy of an existing auth record as history. Unlike the other methods, it opens
        /// no transaction, writes no audit message, clears no cache and sends no change notice, so
        /// it relies on the caller's transaction if there is one.
        /// </summary>
        public async Task CopyUserAuthInfoToHistoryAsync(System.Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The statistics scope is named for the history copy.
            using (new StoreStatisticsOperator(transactionName, "CopyUserAuthInfoToHistory"))
            {
                try
                {
                    // A history copy needs the record's own Guid, so a record that was never
                    // stored is rejected.
                    if (!authInfo.Guid.HasValue)
                        throw new DomainException(DomainExceptionType.Store_ErrorGeneral, "On copying authInfoHistory Guid must be set");

                    // The provider store does the copy under whatever transaction name the caller
                    // passed in.
                    await StoreProvider.GetProvider().GetStore().CopyUserAuthInfoToHistoryAsync(userGuid, authInfo, transactionName, null); ;
                }
                catch (DomainException err)
                {
                    // DomainExceptions, including the missing-Guid error, pass through unchanged.
                    throw err;
                }
                catch (System.Exception err)
                {
                    // Other failures are wrapped as Store_ErrorGeneral.
                    throw new DomainException(DomainExceptionType.Store_ErrorGeneral, err);
                }
            }
        }


        /// <summary>
        /// Adds a user to a group. The call is idempotent: if the user is already a member, it
        /// returns before opening a transaction, so nothing is written, audited, cleared or
        /// announced.
        /// </summary>
        public async Task AssignUserToGroupAsync(System.Guid userGuid, System.Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The timing scope wraps the membership check as well as the write.
            using (new StoreStatisticsOperator(transactionName, "AssignUserToGroup"))
            {
                try
                {
                    // The membership check uses the caller's transaction name, so it sees that
                    // transaction's own uncommitted membership changes.
                    if (await StoreRules.CheckUserInGroup(userGuid, groupGuid, transactionName, auditMessageCtx))
                        return;

                    //Start Transaction if local
                    bool tranSetByLocalUs = IsTransactionSet(transactionName) == false;
                    // This follows the same local-transaction pattern as the inserts above.
                    if (tranSetByLocalUs)
                    {
                        transactionName = "AssignUserToGroupAsync_" + System.Guid.NewGuid().ToString();
                        // The local name now replaces the caller's value for the write, the audit
                        // and the change notices.
                        StartTransaction(transactionName);
                    }

                    try
                    {
                        // The provider store writes the membership row under the current
                        // transaction.
                        await StoreProvider.GetProvider().GetStore().AssignUserToGroupAsync(userGuid, groupGuid, transactionName, null); ;

                        // AUDIT INFO
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, string.Format("User {0} assigned to {1}", userGuid, groupGuid), transactionName, null, null, null, null);

                        // Both caches are cleared because the cached user and the cached group
                        // list for that user both include membership.
                        m_UserCache.ClearCachedItem(userGuid: userGuid);
                        // This cache is keyed by the user Guid alone, so one call clears the
                        // user's whole group list.
                        m_UserGroupsCache.ClearCachedItem(userGuid);

                        // OTHER INSTANCES INFO
                        await ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx);
                        // Both sides of the link are announced, so other instances refresh the
                        // user and the group.
                        await ChangeController.Instance.GroupChanged(groupGuid, transactionName, auditMessageCtx);

                        //Commit Transaction if local
                        if (tranSetByLocalUs)
                            CommitTransaction(transactionName);
                    }
                    catch (System.Exception err)
                    {
                        //Rollback Transaction if local
                        if (tranSetByLocalUs)
                            RollbackTransaction(transactionName);
                        // The original exception is passed on to the outer handlers.
                        throw;
                    }
                }
                catch (DomainException err)
                {
                    // DomainExceptions reach the caller unchanged.
                    throw err;
                }
                catch (System.Exception err)
                {
                    // Other failures are wrapped as Store_ErrorGeneral.
                    throw new DomainException(DomainExceptionType.Store_ErrorGeneral, err);
                }
            }
        }



        /// <summary>
        /// Stores metadata entries for one application on a user through MetadataCache, not through
        /// the provider store, and no transaction is opened here. Entries whose keys already exist
        /// are either sent as an update or rejected, and the remaining ones are inserted.
        /// </summary>
        public async Task InsertUserMetadataInfoAsync(System.Guid userGuid, UserMetadataInfo userMetadataInfo, bool replaceKeyIfExists, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The statistics scope covers the limit checks as well as the cache writes.
            using (new StoreStatisticsOperator(transactionName, "InsertUserMetadataInfo"))
            {
                try
                {
                    // All three parts are required. Without them, the else branch throws before
                    // any limit check or write.
                    if(userMetadataInfo.Metadata != null &&
                        userMetadataInfo.ApplicationInfo != null &&
                        userMetadataInfo.ApplicationInfo.Id.HasValue)
                    {
                        // The general domain limit check runs first. The block below then counts
                        // the user's stored metadata entries itself.
                        await StoreRules.CheckDomainLimits(userMetadataInfo.OwnerContext_Domain, DomainLimitation.DomainLimitationsKeys_Key.MaxMetadataPerUser, transactionName, auditMessageCtx);
                        // The limits are read from the domain named by the metadata's
                        // OwnerContext_Domain.
                        var allDomainLimits = await GetDomainLimitationsAsync(userMetadataInfo.OwnerContext_Domain, transactionName, auditMessageCtx);
                        // Only the MaxMetadataPerUser entry matters here.
                        var userLimit = allDomainLimits.FirstOrDefault(x => x.Key == DomainLimitation.DomainLimitationsKeys_Key.MaxMetadataPerUser);
                        if(userLimit != null)
                        {
                            // A limit whose value is not an integer turns off the count check.
                            if (userLimit.ValueAsInt.HasValue)
                            {
                                int userMetadataCount = 0;
                                // Passing null where an application would be expected makes the
                                // count include the user's metadata for every application, not
                                // only the one being written to.
                                foreach(UserMetadataInfo curMeta in await GetUserMetadataInfoAsync(userGuid, null, transactionName, auditMessageCtx))
                                {
                                    // Entries are counted, not metadata objects. Two objects
                                    // holding 3 and 4 entries give a count of 7.
                                    userMetadataCount += curMeta.Metadata.Count;
                                }
                                // Only entries already stored are counted. With a limit of 10 and
                                // 10 stored, any further call throws, even one that only replaces
                                // existing keys. With 9 stored, a batch of five new entries still
                                // passes.
                                if (userMetadataCount >= userLimit.ValueAsInt.Value)
                                    throw new DomainException(DomainExceptionType.UserLimitErrorField_TotalLength, "MetadataPerUser");
                            }
                        }


                        // This returns the incoming entries whose keys are already stored for the
                        // user.
                        var existingKeys = await StoreRules.GetAlreadyExistingKeys(userGuid, userMetadataInfo, transactionName, auditMessageCtx);

                        // If no keys collide, the flag has no effect and everything goes to the
                        // insert below.
                        if (existingKeys.Count > 0)
                        {
                            // With replacement enabled, the colliding entries become an update and
                            // are taken out of the insert batch.
                            if (replaceKeyIfExists)
                            {
                                // The update object holds the application and only those incoming
                                // entries whose key is in existingKeys. For incoming A, B and C
                                // with A already stored, it holds only A.
                                UserMetadataInfo uMeta = new UserMetadataInfo()
                                {
                                    ApplicationInfo = userMetadataInfo.ApplicationInfo,
                                    Metadata = userMetadataInfo.Metadata.Where(x => existingKeys.Any(y => y.Key == x.Key)).ToList()
                                };

                                // The caller's Metadata list is changed in place, so after the
                                // call it holds only the entries that were inserted.
                                foreach (UserMetadataInfoData uMetaData in existingKeys)
                                {
                                    // This removes the matching object itself. The inner loop then
                                    // removes any further incoming entries that share its key.
                                    userMetadataInfo.Metadata.Remove(uMetaData);
                                    // Also remove if inserted / updated multiple times
                                    foreach (UserMetadataInfoData curUsrMeta in userMetadataInfo.Metadata.Where(x => x.Key == uMetaData.Key).ToArray())
                                        userMetadataInfo.Metadata.Remove(curUsrMeta);
                                }

                                // The update runs before the insert, so replaced keys are written
                                // before new keys.
                                await MetadataCache.GetInstance().UpdateMetadata(userGuid, uMeta, auditMessageCtx);
                            }
                            else
                                throw new DomainException(DomainExceptionType.UserUpdateMetadataKeyAlreadyExistsOnUpdateMarker_SetReplaceKeyIfExistsFlagToReplaceKey,
                                    string.Format("StoreRules: Key in metadata already exist. First: {0}, count: {1}", existingKeys[0].Key, existingKeys.Count));
                        }

                        // If every incoming key was a replacement, the list is now empty and the
                        // insert is skipped.
                        if(userMetadataInfo.Metadata.Count > 0)
                        {
                            // The rest, B and C in the earlier example, are inserted as new
                            // entries.
                            await MetadataCache.GetInstance().InsertMetadata(userGuid, userMetadataInfo, auditMessageCtx);
                        }
                    }
                    else
                        throw new DomainException(DomainExceptionType.Store_ErrorGeneral, "On insert metadata must contains Metadata, ApplicationInfo, ApplicationInfo.Id");

                    // OTHER INSTANCES INFO
                    await ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx);

                    // When this point is reached, both paths have sent UserChanged.
                    return;
                }
                catch (DomainException err)
                {
                    // DomainExceptions, such as a limit or key-exists error, reach the caller
                    // unchanged.
                    throw err;
                }
                catch (System.Exception err)
                {
                    // Other failures are wrapped as Store_ErrorGeneral.
                    throw new DomainException(DomainExceptionType.Store_ErrorGeneral, err);
                }
            }
        }





        /// <summary>
        /// Gives an existing user a role in a further domain. A user may hold at most one role in
        /// each domain, counting the user's own domain and every external one.
        /// </summary>
        public async Task AddUserToDomainAsync(UserInfoBase userInfoBase, DomainInfoRole domainInfoRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Unlike the inserts, the local-transaction flag is set before the try block, so both
            // catch handlers can use it for rollback.
            bool tranSetByLocalUs = IsTransactionSet(transactionName) == false;

            // The timing scope is named for the domain membership operation.
            using (new StoreStatisticsOperator(transactionName, "AddUserToDomain"))
            {
                try
                {
                    // The transaction opens before any validation. Every later throw, even from
                    // input checks, goes through the rollback handlers.
                    if (tranSetByLocalUs)
                    {
                        transactionName = "AddUserToDomainAsync_" + System.Guid.NewGuid().ToString();
                        // transactionName holds the generated name from here, so the handlers roll
                        // back the right transaction.
                        StartTransaction(transactionName);
                    }

                    // Both the target domain with its role and the user's Guid and primary role
                    // must be present. The primary role is needed because it joins the duplicate
                    // check below.
                    if (domainInfoRole.DomainInfo == null ||
                        !domainInfoRole.DomainInfo.Guid.HasValue ||
                        !domainInfoRole.Role.HasValue ||
                        !userInfoBase.Guid.HasValue ||
                        userInfoBase.DomainInfoRole == null ||
                        !userInfoBase.DomainInfoRole.Role.HasValue)
                        throw new DomainException(DomainExceptionType.Store_ErrorGeneral, "domainInfoRole and userInfoBase can't be null on UPDATE");

                    // The user limit is checked before the insert so that a full domain is
                    // rejected early. It is checked again after the insert, together with the
                    // admin limit, so the count then includes the new role. A failure there throws
                    // after the write, and a transaction opened here is rolled back.
                    await StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitation.DomainLimitationsKeys_Key.MaxUsersPerDomain, transactionName, auditMessageCtx);




                    //If user has some role already in this domain -> error
                    List<DomainInfoRole> existingRoles = new List<DomainInfoRole>();

                    // The user's primary role is checked along with the external domains from the
                    // next call.
                    existingRoles.Add(userInfoBase.DomainInfoRole);
                    // The external domains are read inside the current transaction, so roles added
                    // earlier in it also count.
                    existingRoles.AddRange(await GetUserExternalDomainsAsync(userInfoBase.Guid.Value, transactionName, auditMessageCtx));

                    // Roles are matched by their OwnerContext_Domain against the target domain
                    // Guid. A user whose primary domain is the target is rejected as well.
                    if (existingRoles.FirstOrDefault(x => x.OwnerContext_Domain == domainInfoRole.DomainInfo.Guid) != null)
                        throw new DomainException(DomainExceptionType.Store_ErrorGeneral, "this user already have an role in this domain");

                    // The role row is written before the second limit check, so that check counts
                    // it.
                    await StoreProvider.GetProvider().GetStore().AddUserToDomainAsync(userInfoBase, domainInfoRole, transactionName, null);

                    // The second check counts the new role, so a domain that was exactly at its
                    // user limit fails here.
                    await StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitation.DomainLimitationsKeys_Key.MaxUsersPerDomain, transactionName, auditMessageCtx);
                    // The admin limit is checked only after the write, so the count includes the
                    // new role whatever that role is.
                    await StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitation.DomainLimitationsKeys_Key.MaxAdminsPerDomain, transactionName, auditMessageCtx);




                    // AUDIT INFO
                    await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, string.Format("User {2} role in domain {0} added: {1}", domainInfoRole.DomainInfo.Guid.ToString(), domainInfoRole.Role, userInfoBase.Guid.ToString()), transactionName, null, null, null, null);


                    // The cached user is cleared because its list of domain roles has changed.
                    m_UserCache.ClearCachedItem(userInfoBase: userInfoBase);

                    // The user and the target domain are both announced to other instances.
                    ChangeController.Instance.UserChanged(userInfoBase);
                    ChangeController.Instance.DomainChanged(domainInfoRole.DomainInfo.Guid.Value);

                    // Commit comes last, after the limit checks, audit, cache clearing and
                    // notices.
                    if (tranSetByLocalUs)
                        CommitTransaction(transactionName);
                }
                catch (DomainException err)
                {
                    // A locally opened transaction is rolled back before the exception goes up,
                    // which undoes the role row if a later step failed.
                    if (tranSetByLocalUs)
                        RollbackTransaction(transactionName);
                    // The DomainException reaches the caller unchanged.
                    throw err;
                }
                catch (System.Exception err)
                {
                    // Other failures also roll back a local transaction before they are wrapped.
                    if (tranSetByLocalUs)
                        RollbackTransaction(transactionName);
                    // The caller sees them as Store_ErrorGeneral.
                    throw new DomainException(DomainExceptionType.Store_ErrorGeneral, err);
                }
            }
        }

		/// <summary>
		/// Deletes a user or marks it for later deletion. usersDomainIsDeleting skips the
		/// CanDeleteUser rule, for the case where the user's whole domain is being removed.
		/// </summary>
		public async Task DeleteUserAsync(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx, bool usersDomainIsDeleting = false)
		{
            // The transaction state is asked of the provider store directly rather than of this
            // class's IsTransactionSet.
            bool tranSetByLocalUs = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName) == false;

            // The timing scope is named for the delete.
            using (new StoreStatisticsOperator(transactionName, "DeleteUser"))
			{
				try
				{
                    // Like AddUserToDomainAsync, the transaction opens before validation, so every
                    // failure below goes through rollback.
                    if (tranSetByLocalUs)
                    {
                        transactionName = "DeleteUserAsync_" + System.Guid.NewGuid().ToString();
                        // The handlers below roll back using this generated name.
                        StartTransaction(transactionName);
                    }


                    if (user.UserInfoBaseData == null || user.UserInfoBaseData.Guid.HasValue == false ||
                        user.UserInfoBaseData == null)
                    {
                        // The record Guid used for the lookup, the delete and the change notice
                        // comes from UserInfoBaseData, not from user.Guid.
                        throw new DomainException(DomainExceptionType.Store_ErrorGeneral, "Guid or UserInfoBaseData can't be null on DELETE");
                    }
                    // When the rule is not skipped, a refusal from CanDeleteUser is reported as
                    // UserError_LowLevelForOperation, with the user Guid in the message.
                    if (usersDomainIsDeleting == false && await StoreRules.CanDeleteUser(user, transactionName, auditMessageCtx) == false)
                    {
                        throw new DomainException(DomainExceptionType.UserError_LowLevelForOperation, "This user couldn't be deleted. It's probably last domain admin in domain or other checking rule was raised: " + user.Guid.ToString());
                    }


                    // The stored state is loaded before anything changes. It is used for the audit
                    // snapshot, for clearing permission caches and for the domain in the removal
                    // notice. If the lookup returns no rows, the indexer throws, and the exception
                    // is wrapped and rolled back.
                    UserInfoBase user2deleteOrig = (await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(null, user.UserInfoBaseData.Guid, null, null, null, null, false, true, true, false, transactionName, null))[0];


                    // The global setting forces permanent deletion. Otherwise StoreRules decides
                    // for this user whether the row is removed or only marked.
                    if (m_PermanentlyDeleteUserOrDomain || await StoreRules.PermanentlyDeleteUserOrUpdateStateOnly(user, transactionName, auditMessageCtx))
                    {
                        // AUDIT INFO
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "User deleted", transactionName, user2deleteOrig, null, null, null);

                        // The provider store removes the user within the current transaction.
                        await StoreProvider.GetProvider().GetStore().DeleteUserAsync(user, transactionName, null);

                        // Permission data cached for the user is cleared using the loaded
                        // snapshot.
                        PermissionManager.RemoveUsersCachedData(user2deleteOrig);
                    }
                    else
                    {
                        // Soft delete marks the state and sets a deadline for final removal.
                        user.UserInfoBaseData.State = UserInfoBaseData.UserInfoBaseDataKeys_State.SetStateToDeleteOnly;
                        // For example, with m_MaxDaysToPermanentDeleteUserOrDomain at 30,
                        // DeleteAfter becomes 30 days after the current UTC time.
                        user.UserInfoBaseData.DeleteAfter = System.DateTime.UtcNow.AddDays(m_MaxDaysToPermanentDeleteUserOrDomain);

                        // Only these two properties are passed to the update, so other fields in
                        // user are not written from this path.
                        List<UserInfoBaseData.UserInfoBaseDataKeys> updProps = new List<UserInfoBaseData.UserInfoBaseDataKeys>()
                        {
                            UserInfoBaseData.UserInfoBaseDataKeys.State,
                            UserInfoBaseData.UserInfoBaseDataKeys.DeleteAfter
                        };

                        user.PermissionInfo_Diff = null;  // If I have permission to UD..only i can change state to SetStateToDeleteOnly so erase permissions changes to forbid clear permissions
                        // The update goes through this class's UpdateUserInfoBaseAsync with the
                        // same transaction name, so it joins the delete's transaction.
                        await UpdateUserInfoBaseAsync(user, null, null, updProps, transactionName, auditMessageCtx);
                    }

                    // Caches are cleared on both paths, since both change what a read of the user
                    // returns.
                    m_UserCache.ClearCachedItem(userInfoBase: user);
                    // This reads user.Guid, so user.Guid must be set as well as the
                    // UserInfoBaseData Guid checked earlier.
                    m_UserGroupsCache.ClearCachedItem(user.Guid.Value);

                    // The removal notice names the domain from the loaded snapshot, which gives
                    // the stored domain rather than whatever the caller's object carries.
                    ChangeController.Instance.UserRemoved(user2deleteOrig.OwnerContext_Domain, user.UserInfoBaseData.Guid.Value);

                    // Commit follows the cache clearing and the removal notice.
                    if (tranSetByLocalUs)
                        CommitTransaction(transactionName);
                }
                catch (DomainException err)
				{
                    // A locally opened transaction is rolled back, whichever path failed.
                    if (tranSetByLocalUs)
                        RollbackTransaction(transactionName);
                    // The DomainException reaches the caller unchanged.
                    throw err;
				}
				catch (System.Exception err)
				{
                    // Other failures also trigger rollback of a local transaction.
                    if (tranSetByLocalUs)
                        RollbackTransaction(transactionName);
					// They are then wrapped as Store_ErrorGeneral.
					throw new DomainException(DomainExceptionType.Store_ErrorGeneral, err);
				}
			}
		}

		#endregion
	}
}
