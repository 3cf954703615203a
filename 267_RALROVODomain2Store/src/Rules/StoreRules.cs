/*
 * Enforces store-side rules for domains, users, groups, contacts, addresses and user metadata:
 * character and uniqueness checks, system and domain limit checks, decisions about deletion, and
 * lookups of the stored copy of an object. It also computes effective permissions. It walks a
 * user's parent groups and each group's own parents, layering role default permissions under
 * explicit per-domain differences through MergePermissionsInternal. Every audit path ends in
 * InsertAuditDataMessageAsync, which flattens an AuditMessage into a LogInfo row. An hourly timer
 * purges domains, users and groups whose DeleteAfter moment has passed. Initialize sets the static
 * logger and the switch that widens login and group-name uniqueness from one domain to the whole
 * system.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Permissions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Extensions;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using static RALROVO.Domain2.Shared.DataModel.LogInfo;
using static RALROVO.Domain2.Shared.DataModel.UserInfoBaseData;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoDetail;
using System.Text;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using static RALROVO.Domain2.Shared.DataModel.PermissionInfo;
using static RALROVO.Domain2.Shared.DataModel.SystemLimitation;
using static RALROVO.Domain2.Shared.DataModel.DomainLimitation;

namespace RALROVO.Domain2.Store.Rules
{
    /// <summary>
    /// All state here is static and shared by every caller, including the purge callback, which
    /// System.Timers.Timer raises on a thread-pool thread rather than on the thread that started
    /// it.
    /// </summary>
    public static class StoreRules
    {
        /// <summary>
        /// One process-wide timer; StartTimerForDeleteOldUsersAndDomains configures it once, and
        /// its Elapsed handler runs the three purges in sequence.
        /// </summary>
        static System.Timers.Timer m_Timer = new System.Timers.Timer();

        /// <summary>
        /// Set by Initialize; every use goes through the null-conditional operator, so before
        /// Initialize runs log calls are silently skipped instead of throwing.
        /// </summary>
        static private ILogger m_Logger;
        /// <summary>
        /// When true, both uniqueness checks query without a domain, so a login or group name must
        /// be unique across all domains instead of within one. It stays false when Initialize gets
        /// no config.
        /// </summary>
        static private bool m_IsLoginAndGroupNameUniqueOnSystemLayer;

        #region Error codes
        /// <summary>
        /// Raw numeric codes passed to DomainException in place of a DomainExceptionType.
        /// NOT_UNIQUE_EXC is shared by the uniqueness checks, the domain-name letter check and the
        /// metadata key lookup, so a caller that matches on the code sees all three.
        /// </summary>
        internal const uint NOT_UNIQUE_EXC = 1012;
        internal const uint BAD_LETTERS = 1010;
        internal const uint LAST_DOMAIN_ADMIN = 1011;
        #endregion

        public static void Initialize(ILoggerFactory loggerFactory, StoreConfig storeConfig)
        {
            // A null factory makes the null-conditional call yield null, which the check below
            // turns into an exception, so a missing factory stops initialization rather than
            // disabling logging.
            m_Logger = loggerFactory?.CreateLogger(typeof(StoreRules));
            if (m_Logger == null)
            {
                throw new Domain2.Shared.Exception.DomainException(DomainExceptionType.UNKNOWN_ERROR, "StoreRules: logger is null");
            }

            // A null config falls back to false, meaning domain-scoped uniqueness for logins and
            // group names.
            m_IsLoginAndGroupNameUniqueOnSystemLayer = storeConfig?.IsLoginAndGroupNameUniqueOnSystemLayer ?? false;
        }

        public static void StartTimerForDeleteOldUsersAndDomains()
        {
            // The Enabled guard keeps a second call from attaching the handler twice. With
            // AutoReset set, the timer stays enabled after starting, so every later call does
            // nothing.
            if (m_Timer.Enabled == false)
            {
                m_Timer.Interval = 3600000; // 1 hour
                m_Timer.Elapsed += DeleteOldUsersAndDomainsEventRaised;
                m_Timer.AutoReset = true;
                // The first purge runs one full interval after Start, not immediately.
                m_Timer.Start();
            }
        }
        private static void DeleteOldUsersAndDomainsEventRaised(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Captured once and printed in both the START and FINISH lines, so the two lines of
            // one run carry the same timestamp.
            var startTimeUtc = DateTime.UtcNow;
            m_Logger?.LogInformation("Operation DeleteOldUsersAndDomainsEventRaised START: {0}", startTimeUtc.ToString("u"));
            try
            {
                // One context is shared by all three purges, and the audit rows they write carry
                // it. PMC_NONE is not among the contexts GetScope maps, so those rows get the
                // Default_Unset scope.
                AuditMessageCtx auditMessageCtx = new AuditMessageCtx(1000, PermissionContext.PMC_NONE, "_EVENT_", null);

                // The purges run in order: domains, users, groups. Each gets a null transaction
                // name and decides through IsTransactionSet whether to open and own its own
                // transaction. Wait blocks the timer thread, and a failure in one purge surfaces
                // from Wait and skips the remaining purges until the next tick.
                CheckAndPermanentlyDeleteOldDomains(null, auditMessageCtx).Wait();
                CheckAndPermanentlyDeleteOldUsers(null, auditMessageCtx).Wait();
                CheckAndPermanentlyDeleteOldGroups(null, auditMessageCtx).Wait();
            }
            catch (System.Exception excep)
            {
                // The exception is logged and swallowed so it never escapes the timer callback;
                // the next hourly tick simply runs the purges again.
                m_Logger?.LogCritical(excep, " >> RALROVO.Domain2 Server Exception (DeleteOldUsersAndDomainsEventRaised)");
            }

            m_Logger?.LogInformation("Operation DeleteOldUsersAndDomainsEventRaised FINISH: {0}", startTimeUtc.ToString("u"));
        }

        public static async Task<bool> PermanentlyDeleteDomainOrUpdateStateOnly(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Takes the first element of the store result, so an empty result throws instead of
            // returning false.
            var dom = (await StoreProvider.GetProvider().GetStore().GetDomainInfoDetailAsync(domainGuid, transactionName: transactionName, auditMessageCtx: auditMessageCtx))[0];

            // If Domain log records are present update only change state, otherwise call Domain and log delete
            if (dom.State == DomainInfoDetailKeys_State.DELETED || dom.State == DomainInfoDetailKeys_State.PreparedToDelete) { return true; }

            // Any state other than DELETED or PreparedToDelete, OPENED or REGISTRATION for
            // example, reports false.
            return false;
        }
        public static void CheckDomainNameLetters(DomainInfoDetail domainInfoDetail)
        {
            // Null or empty names are rejected before the regex runs. The whole name must consist
            // of ASCII letters, digits and the listed symbols. "acme-01.local" passes, "acme 01"
            // fails on the space, and a name containing "ñ" fails on that letter. Groups and
            // logins use the same pattern.
            if (string.IsNullOrEmpty(domainInfoDetail.DomainName) || Regex.IsMatch(domainInfoDetail.DomainName, @"^[a-zA-Z0-9!#$%&@.'*+/=?^_`{|}~-]+$") == false)
            {
                throw new Domain2.Shared.Exception.DomainException(NOT_UNIQUE_EXC, "StoreRules: Domain name contains unsupported letters.");
            }
        }
        public static async Task CheckDomainNameUniqueness(DomainInfoDetail domainInfoDetail, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Starts false, so a null or empty name skips the lookup and reaches the throw: a
            // domain without a name is reported as not unique.
            bool isUnique = false;
            if (string.IsNullOrEmpty(domainInfoDetail.DomainName) == false)
            {
                var filter = new Dictionary<string, string>();

                filter.Add($"{nameof(DomainInfoDetail)}.{DomainInfoDetailKeys.DomainName}", DataModelHelpers.MakeEscapedStringForFilter(domainInfoDetail.DomainName));

                // No update exemption applies here, unlike the login and group-name checks. Any
                // stored domain with this exact escaped name, the domain being validated included,
                // makes the check fail.
                var doms = await StoreProvider.GetProvider().GetStore().GetDomainInfoDetailAsync(filter: filter, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

                // SELECT domain with such name by it detail, if not found => domain name is unique
                if (doms == null || doms.Count == 0) { isUnique = true; }
            }
            if (isUnique == false) { throw new Domain2.Shared.Exception.DomainException(NOT_UNIQUE_EXC, "StoreRules: Domain name is not unique"); }
        }

        public static async Task CheckContactNameUniqueness(ContactInfo contactInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isUnique = false;
            // Contacts are scoped to their domain, so a missing owner domain is an internal error.
            // It is thrown before any lookup, even when the name is empty.
            if (contactInfo.OwnerContext_Domain == Guid.Empty) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal error: contact has't set domain owner context"); }

            if (string.IsNullOrEmpty(contactInfo.Name) == false)
            {
                // Loads every contact of the domain and compares names in memory instead of
                // filtering in the store.
                var conts = await StoreProvider.GetProvider().GetStore().GetContactInfoAsync(contactInfo.OwnerContext_Domain, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                // The comparison ignores case with invariant culture, so "Sales" and "SALES"
                // collide. Any stored contact with the same name counts, including the contact
                // itself when it is being re-saved unchanged.
                var contOrig = conts.FirstOrDefault(x => x.Name.Equals(contactInfo.Name, StringComparison.InvariantCultureIgnoreCase));

                // SELECT contact within domain with such name, if not found => contact name is unique
                if (contOrig == null) { isUnique = true; }
            }
            // A null or empty name never sets isUnique and so is reported as not unique.
            if (isUnique == false) { throw new Domain2.Shared.Exception.DomainException(NOT_UNIQUE_EXC, "StoreRules: Contact name is not unique"); }
        }

        public static async Task<ContactInfo> GetContactInfoOriginal(ContactInfo contactInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Both the owner domain and the nullable Guid are required because the lookup reads
            // the domain's whole contact list and then matches by guid.
            if (contactInfo.OwnerContext_Domain == Guid.Empty || contactInfo.Guid == null) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal error: contact hasn't set domain owner context or guid"); }
            var contacts = await Store.GetInstance().GetContactInfoAsync(contactInfo.OwnerContext_Domain, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            // Returns null both when the store returns null and when no contact has this guid, so
            // callers must read null as not stored.
            var contOrig = contacts?.FirstOrDefault(x => x.Guid == contactInfo.Guid);

            return contOrig;
        }

        public static async Task<ContactInfoData> GetContactInfoDataOriginal(ContactInfoData contactInfoData, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (contactInfoData.OwnerContext_Domain == Guid.Empty || contactInfoData.Guid == null) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal error: contactData has't set domain owner context or guid"); }
            var contacts = await Store.GetInstance().GetContactInfoAsync(contactInfoData.OwnerContext_Domain, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            // Contact details are nested in their contacts, so the details of every contact in the
            // domain are flattened before the guid match. The first match wins, and null means no
            // detail has this guid or the store returned null.
            var contDetOrig = contacts?.SelectMany(x => x.ContactDetail).FirstOrDefault(x => x.Guid == contactInfoData.Guid);

            return contDetOrig;
        }

        public static async Task<AddressInfo> GetAddressInfoOriginal(AddressInfo addressInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (addressInfo.OwnerContext_Domain == Guid.Empty || addressInfo.Guid == null) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal error: Address hasn't set domain owner context or guid"); }
            // Same pattern as the contact lookup: the domain's full address list is loaded and
            // matched by guid in memory.
            var addresss = await Store.GetInstance().GetAddressInfoAsync(addressInfo.OwnerContext_Domain, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            var addrOrig = addresss?.FirstOrDefault(x => x.Guid == addressInfo.Guid);

            // Null when the address is not stored in that domain or the store returned null.
            return addrOrig;
        }

        public static async Task CheckSystemLimits(SystemLimitationKeys_Key limitKey, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // limit list
            var systemLimits = await Store.GetInstance().GetSystemLimitationsAsync(transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            //count
            var systemLimitsUsed = await Store.GetInstance().GetSystemLimitations_UsedAsync(limitKey, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            //find limit in limit list
            var limit = systemLimits.FirstOrDefault(x => x.Key == limitKey);

            // A key missing from the limit list is an internal error, not a limit breach.
            if (limit == null)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal error: SystemLimit not found");
            }

            var limitValue = 0;
            // A null limit value becomes 0 here but skips the "(limit = 0)" branch, because that
            // branch tests the raw nullable. It then fails the used-versus-limit test below, since
            // a used count of zero or more is never below 0, and throws the plain message.
            limitValue = limit.ValueAsInt ?? 0;

            // A configured value of exactly 0 means the resource is disabled outright, reported
            // with a distinct message.
            if (limit.ValueAsInt == 0)
            {
                throw new DomainException(DomainExceptionType.DOMAIN_LIMITS_EXCEEDED, $"{limitKey.ToString()} (limit = 0)");
            }

            //find used limit in used limit list
            var limitUsed = systemLimitsUsed.FirstOrDefault(x => x.Key == limitKey);

            // A key missing from the usage list counts as zero used.
            var limitUsedValue = 0;
            if (limitUsed != null)
            {
                limitUsedValue = limitUsed.ValueAsInt ?? 0;
            }

            // The check runs before the new item is created, so greater-or-equal is the breach.
            // With a limit of 5 and 4 used it passes and the fifth may be created; with 5 used it
            // throws.
            if (limitUsedValue >= limitValue)
            {
                throw new DomainException(DomainExceptionType.DOMAIN_LIMITS_EXCEEDED, $"{limitKey.ToString()}");
            }
        }

        public static async Task CheckDomainLimits(Guid domainGuid, DomainLimitationsKeys_Key limitKey, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Guarded before any store access. The rest mirrors CheckSystemLimits but reads the
            // domain's own limit list and usage: a missing key is an internal error, a value of 0
            // means disabled, and used greater than or equal to the limit means exceeded.
            if (domainGuid == Guid.Empty)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "DomainGuid is emty");
            }

            // limit list
            var domainLimits = await Store.GetInstance().GetDomainLimitationsAsync(domainGuid, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            //count
            var domainLimitsUsed = await Store.GetInstance().GetDomainLimitation_UsedAsync(domainGuid, limitKey, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            //find limit in limit list
            var limit = domainLimits.FirstOrDefault(x => x.Key == limitKey);

            if (limit == null)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal error: Limit not found");
            }

            var limitValue = 0;
            limitValue = limit.ValueAsInt ?? 0;

            if (limit.ValueAsInt == 0)
            {
                throw new DomainException(DomainExceptionType.DOMAIN_LIMITS_EXCEEDED, $"{limitKey.ToString()} (limit = 0)");
            }

            //find used limit in used limit list
            var limitUsed = domainLimitsUsed.FirstOrDefault(x => x.Key == limitKey);

            var limitUsedValue = 0;
            if (limitUsed != null)
            {
                limitUsedValue = limitUsed.ValueAsInt ?? 0;
            }

            // Example: a domain limit of 3 with 2 used passes, and with 3 used it throws
            // DOMAIN_LIMITS_EXCEEDED naming the key.
            if (limitUsedValue >= limitValue)
            {
                throw new DomainException(DomainExceptionType.DOMAIN_LIMITS_EXCEEDED, $"{limitKey.ToString()}");
            }
        }

        private static async Task CheckAndPermanentlyDeleteOldDomains(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // If the caller's name refers to an open transaction, the purge joins it and leaves
            // commit and rollback to the caller. Otherwise it starts a write transaction of its
            // own and owns it. The timer passes null.
            bool isTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);
            if (isTransactionSet == false)
            {
                // The guid suffix gives every run a distinct transaction name, so concurrent runs
                // never share one.
                transactionName = $"{nameof(CheckAndPermanentlyDeleteOldDomains)}_{Guid.NewGuid().ToString()}";
                StoreProvider.GetProvider().GetStore().StartTransaction(transactionName, isReadOnlyTransaction: false);
            }
            try
            {
                var filterKeyState = $"{nameof(DomainInfoDetail)}.{DomainInfoDetailKeys.State}";
                var filter = new Dictionary<string, string>();
                // The first pass selects DELETED domains whose DeleteAfter is strictly earlier
                // than now, formatted with the time of day. The "< " prefix in the value carries
                // the comparison inside the filter string.
                filter.Add(filterKeyState, DomainInfoDetailKeys_State.DELETED.ToString());
                filter.Add($"{nameof(DomainInfoDetail)}.{DomainInfoDetailKeys.DeleteAfter}", $"< {DataModelHelpers.DateTimeFormat(DateTime.UtcNow, timeToo: true)}");
                await CheckAndPermanentlyDeleteOldDomains_InternalHelper_NeedTransaction(filter, transactionName, auditMessageCtx);
                // The same dictionary is changed in place, so the DeleteAfter condition stays and
                // only the state value switches to PreparedToDelete for the second pass.
                filter[filterKeyState] = DomainInfoDetailKeys_State.PreparedToDelete.ToString();
                await CheckAndPermanentlyDeleteOldDomains_InternalHelper_NeedTransaction(filter, transactionName, auditMessageCtx);

                // Commits only a transaction this method opened, so both passes and their audit
                // rows are committed together.
                if (isTransactionSet == false) { StoreProvider.GetProvider().GetStore().CommitTransaction(transactionName); }
            }
            catch (Exception e)
            {
                // Rolls back only its own transaction, logs with the audit context id, then
                // rethrows so the timer handler's catch also sees the failure.
                if (isTransactionSet == false) { StoreProvider.GetProvider().GetStore().RollbackTransaction(transactionName); }
                m_Logger?.LogError(e, " >> RALROVO.Domain2 Server Exception: CheckAndPermanentlyDeleteOldDomains({0})", auditMessageCtx?.Id);

                throw e;
            }
        }
        private static async Task CheckAndPermanentlyDeleteOldDomains_InternalHelper_NeedTransaction(Dictionary<string, string> filter, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var store = StoreProvider.GetProvider().GetStore();
            // The caller must supply an open transaction. Each selected domain is first audited
            // with its full data as the original, then deleted, then its users' cached permission
            // data is evicted.
            var domain2delete = await store.GetDomainInfoDetailAsync(filter: filter, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            foreach (var dom2del in domain2delete)
            {
                // Written before the delete, under the same transaction name, while the domain
                // data still exists to be captured.
                await InsertAuditDataMessageAsync(auditMessageCtx, "Domain deleted", transactionName, orig: dom2del);
                // A domain without a guid makes Value throw, which aborts the purge and rolls back
                // when the purge owns the transaction.
                await StoreProvider.GetProvider().GetStore().DeleteDomainAsync(dom2del.Guid.Value, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                // Cache eviction comes after the store delete, so a delete that throws leaves the
                // cache untouched.
                PermissionManager.RemoveUsersCachedData(dom2del.Guid.Value);
            }
        }
        public static async Task CheckDomainIsReadyToCreateUser(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var dom = (await Store.GetInstance().GetDomainInfoDetailAsync(domainGuid, null, null, null, null, transactionName, auditMessageCtx, true))[0];
            // The purge context may still create users in a domain that is PreparedToDelete, the
            // registration's first step in one that is REGISTRATION; every other caller needs the
            // domain OPENED.
            if (dom.State == DomainInfoDetailKeys_State.PreparedToDelete && auditMessageCtx.PermCtx == PermissionContext.PMC_DOMAIN_LOW_PERMANENTLY_DELETE_OLD_ONES) { return; }
            // The first step of a registration makes the domain in state REGISTRATION with its
            // administrator, whom the second step activates together with the domain
            if (dom.State == DomainInfoDetailKeys_State.REGISTRATION && auditMessageCtx?.PermCtx == PermissionContext.RegisterDomain_phase1) { return; }


            // Every other combination, for example REGISTRATION outside registration phase 1 or
            // PreparedToDelete outside the purge context, throws with the current state in the
            // message.
            if (dom.State != DomainInfoDetailKeys_State.OPENED)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"Domain isn't ready to create user, state = {dom.State}");
            }
        }

        public static async Task<bool> CanDeleteGroup(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var group = (await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(groupGuid: groupGuid, transactionName: transactionName, auditMessageCtx: auditMessageCtx))[0];
            // Only an explicit IsGeneric of true blocks deletion; false or null allows it. The [0]
            // index above means an unknown group throws instead of returning.
            if (group.GroupDetail.IsGeneric == true)
            { 
                return false;
            }
            return true;
        }
        public static async Task<bool> PermanentlyDeleteGroupOrUpdateStateOnly(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var group = (await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(groupGuid: groupGuid, transactionName: transactionName, auditMessageCtx: auditMessageCtx))[0];

            // only state PreparedToDelete for garbage collector
            if (group.GroupDetail.State == GroupDetail.GroupDetailKeys_State.PreparedToDelete) { return true; }

            return false;
        }
        public static void CheckGroupNameLetters(GroupInfo groupInfo)
        {
            // A missing GroupDetail skips the check entirely. A present detail with a null or
            // empty name is rejected.
            if (groupInfo.GroupDetail != null)
            {
                // Same character pattern as domain names and logins; a failure is reported with
                // BAD_LETTERS.
                if (string.IsNullOrEmpty(groupInfo.GroupDetail.Name) || Regex.IsMatch(groupInfo.GroupDetail.Name, @"^[a-zA-Z0-9!#$%&@.'*+/=?^_`{|}~-]+$") == false)
                {
                    throw new Domain2.Shared.Exception.DomainException(BAD_LETTERS, "StoreRules: User login contains unsupported letters.");
                }
            }
        }
        public static async Task CheckGroupNameUniqueness(GroupInfo groupInfo, bool isUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Input Group can be without domain info => must load it
            if (groupInfo.GroupDetail != null && string.IsNullOrEmpty(groupInfo.GroupDetail.Name) == false)
            {
                // The domain is resolved in this order: the owner context, then the domain inside
                // DomainInfoRole, then the stored group. A group with neither a domain nor a guid
                // cannot be resolved and throws.
                var domainGuid = groupInfo.OwnerContext_Domain;
                if (domainGuid == Guid.Empty)
                {
                    // if domain is present in input object
                    if (groupInfo.DomainInfoRole != null && groupInfo.DomainInfoRole.DomainInfo != null && groupInfo.DomainInfoRole.DomainInfo.Guid != null)
                    {
                        domainGuid = groupInfo.DomainInfoRole.DomainInfo.Guid.Value;
                    }
                    else // domain isn't present in input object => group must exist in storage, get domain guid from storage
                    {
                        if (groupInfo.Guid == null) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "StoreRules: Domain is not present in group object"); }
                        // Only DomainInfoRole.DomainInfo.Guid is read from the result. An empty
                        // result or a group stored without a domain guid makes the indexer or
                        // Value throw.
                        var groups = await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(null, groupInfo.Guid, null, null, null, null, false, true, false, false, transactionName, auditMessageCtx);
                        domainGuid = groups[0].DomainInfoRole.DomainInfo.Guid.Value;
                    }
                }

                // Reached only for a non-empty name. An empty name returns early without throwing,
                // whereas the string overload throws on an empty name.
                await CheckGroupNameUniqueness(groupInfo.GroupDetail.Name, domainGuid, isUpdate, groupInfo.Guid, transactionName, auditMessageCtx);
            }
        }
        public static async Task CheckGroupNameUniqueness(string groupName, Guid domainGuid, bool isUpdate, Guid? groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isUnique = false;
            if (string.IsNullOrEmpty(groupName) == false)
            {
                Guid? domGuid = null;
                // With the system-layer switch on, the domain filter is dropped: "Ops" in domain A
                // then blocks "Ops" in domain B.
                if (m_IsLoginAndGroupNameUniqueOnSystemLayer == false) { domGuid = domainGuid; }
                var filter = new Dictionary<string, string>();

                filter.Add($"{nameof(GroupDetail)}.{GroupDetail.GroupDetailKeys.Name}", DataModelHelpers.MakeEscapedStringForFilter(groupName));

                var groups = await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(domainGuid: domGuid, filter: filter, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

                // if domain is new or isn't conatin input login (also if group is in the same domain) => name is unique
                if (groups is null || groups.Count == 0)
                {
                    isUnique = true;
                }
                else if (isUpdate && groups.Count == 1)
                {
                    // Update exemption: exactly one match, and it is the group itself. Renaming
                    // group G to "Ops" when G already holds "Ops" passes. If another group holds
                    // "Ops", the guids differ and it throws. Two matches always throw, and a null
                    // groupGuid never equals a stored guid.
                    var groupId = groups[0].Guid.Value;
                    if (groupGuid == groupId)
                    {
                        isUnique = true;
                    }
                }
            }
            // A null or empty group name also ends here with isUnique still false.
            if (isUnique == false) { throw new Domain2.Shared.Exception.DomainException(NOT_UNIQUE_EXC, "StoreRules: GroupDetail.Name is not unique in domain"); }
        }
        public static async Task<bool> CheckGroupInGroup(Guid group, Guid parentGroup, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var parentGroupsWithDate = await Store.GetInstance().GetGroupGroupsAsync(parentGroup, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            // Each returned entry is a tuple whose first item is a group guid; the second item is
            // ignored.
            var parentGroupsIds = parentGroupsWithDate.Select(x => x.Item1);

            // Only the list returned for parentGroup is examined; deeper levels are not walked
            // here.
            return parentGroupsIds.Contains(group);
        }

        public static async Task<bool> CheckCircularReferencesInGroup(Guid group, Guid? parentGroup, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            return await Task.FromResult(false);
        }
        public static async Task<bool> CheckCircularReferencesInGroup(GroupInfo groupInfo, GroupInfo parentGroup, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            return await Task.FromResult(false);
        }

        private static async Task CheckAndPermanentlyDeleteOldGroups(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);
            if (isTransactionSet == false)
            {
                transactionName = $"{nameof(CheckAndPermanentlyDeleteOldGroups)}_{Guid.NewGuid().ToString()}";
                StoreProvider.GetProvider().GetStore().StartTransaction(transactionName, isReadOnlyTransaction: false);
            }
            try
            {
                var filter = new Dictionary<string, string>();
                // A single pass over PreparedToDelete groups, unlike the two-pass domain and user
                // purges.
                filter.Add($"{nameof(GroupDetail)}.{GroupDetail.GroupDetailKeys.State}", GroupDetail.GroupDetailKeys_State.PreparedToDelete.ToString());
                // The DeleteAfter bound is formatted with timeToo set to false, so it carries no
                // time of day, unlike the domain and user purges.
                filter.Add($"{nameof(GroupDetail)}.{GroupDetail.GroupDetailKeys.DeleteAfter}", $"< {DataModelHelpers.DateTimeFormat(DateTime.UtcNow, timeToo: false)}");

                var groups2delete = await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(filter: filter, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

                // Each group is audited with its data as the original and then deleted. There is
                // no cache eviction step here, unlike the domain and user purges.
                foreach (var group2del in groups2delete)
                {
                    await InsertAuditDataMessageAsync(auditMessageCtx, "Group deleted", transactionName, orig: group2del);
                    await StoreProvider.GetProvider().GetStore().DeleteGroupAsync(group2del.Guid.Value, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                }

                // Commit and rollback follow the same ownership rule as the domain purge: only a
                // transaction opened here is finished here.
                if (isTransactionSet == false) { StoreProvider.GetProvider().GetStore().CommitTransaction(transactionName); }
            }
            catch (Exception e)
            {
                if (isTransactionSet == false) { StoreProvider.GetProvider().GetStore().RollbackTransaction(transactionName); }
                m_Logger?.LogError(e, " >> RALROVO.Domain2 Server Exception: CheckAndPermanentlyDeleteOldGroups({0})", auditMessageCtx?.Id);

                throw e;
            }
        }

        public static async Task InsertAuditDataMessageAsync(AuditMessageCtx auditMessageCtx, string message,
                                                                 string transactionName,
                                                                 IKVData orig = null, IKVData change = null, IEnumerable<IKVData> origs = null, IEnumerable<IKVData> changes = null,
                                                                 DomainExceptionType operResultType = DomainExceptionType.OK,
                                                                 bool doItLazily = false, 
                                                                 bool isMarkToLog = false, string markToLog = null)
        {
            // The numbered DEBUG lines, 0 and 1 here and 10 to 12 in the other overload, let a
            // marked call be traced through the log. They do not change behavior.
            if (isMarkToLog) { m_Logger?.LogInformation(" >> DEBUG Iadm 0 ({0}) ({1})", markToLog, auditMessageCtx?.Id); }
            // The single orig comes first, then origs in their own order; changes are merged the
            // same way. With nothing given the lists stay empty, GetKVModelAsString turns them
            // into empty strings, and those sections are left out of the log data.
            List<IKVData> origAuditList = new List<IKVData>();
            if (orig != null)
            {
                origAuditList.Add(orig);
            }
            if (origs != null)
            {
                origAuditList.AddRange(origs);
            }

            List<IKVData> changeAuditList = new List<IKVData>();
            if (change != null)
            {
                changeAuditList.Add(change);
            }
            if (changes != null)
            {
                changeAuditList.AddRange(changes);
            }

            // OperationResult is always a DomainException built from operResultType, OK by
            // default, so even successful operations store a result string.
            AuditMessage auditMessage = new AuditMessage(auditMessageCtx)
            {
                Changed = changeAuditList,
                Orig = origAuditList,
                Message = message,
                OperationResult = new DomainException(operResultType)
            };

            await InsertAuditDataMessageAsync(auditMessage: auditMessage, transactionName: transactionName, doItLazily: doItLazily);
            if (isMarkToLog) { m_Logger?.LogInformation(" >> DEBUG Iadm 1 ({0}) ({1})", markToLog, auditMessageCtx?.Id); }
        }
        public static async Task InsertAuditDataMessageAsync(AuditMessage auditMessage, string transactionName, bool doItLazily, bool isMarkToLog = false, string markToLog = null)
        {
            if (isMarkToLog) { m_Logger?.LogInformation(" >> DEBUG Iadm 10 ({0}) ({1})", markToLog, auditMessage?.AuditMessageCtx?.Id); }
            // A null message is skipped without error. A message without a context throws, because
            // every LogInfo field below is read from that context.
            if (auditMessage != null)
            {
                if (auditMessage.AuditMessageCtx == null) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Audit internal error: auditMessage and auditMessageCtx can't be null"); }

                var logInfo = new LogInfo()
                {
                    IdTimestamp = auditMessage.AuditMessageCtx.Id,
                    User = auditMessage.AuditMessageCtx.AuthUser?.Guid,
                    Application = auditMessage.AuditMessageCtx.App,
                    OperationScope = GetScope(auditMessage.AuditMessageCtx.PermCtx),
                    OperationScopeDetail = auditMessage.AuditMessageCtx.PermCtx == null ? "" : auditMessage.AuditMessageCtx.PermCtx.ToString(),
                    OperationType = GetType(auditMessage),
                    OperationResult = auditMessage.OperationResult != null ? auditMessage.OperationResult.ExceptionFullString : "",
                    LogTime = DateTime.UtcNow,
                    LogData = GetLogData(auditMessage)
                };

                if (isMarkToLog) { m_Logger?.LogInformation(" >> DEBUG Iadm 11 ({0}) ({1})", markToLog, auditMessage?.AuditMessageCtx?.Id); }
                // The row is written under the caller's transaction name, with the lazy and trace
                // flags passed through unchanged.
                await Store.GetInstance().InsertLogInfoAsync(logInfo, transactionName: transactionName, auditMessageCtx: auditMessage.AuditMessageCtx, doItLazily: doItLazily, isMarkToLog: isMarkToLog, markToLog: markToLog);
                if (isMarkToLog) { m_Logger?.LogInformation(" >> DEBUG Iadm 12 ({0}) ({1})", markToLog, auditMessage?.AuditMessageCtx?.Id); }
            }
        }
        private static string GetLogData(AuditMessage auditMessage)
        {
            StringBuilder sbld = new StringBuilder();

            //AuthUser
            if (auditMessage.AuditMessageCtx.AuthUser != null)
            {
                // Reads FullyQualifiedName from the authenticated user's UserInfoBaseData, so that
                // object must be set whenever AuthUser is.
                sbld.AppendFormat("AuthUser:{0}", auditMessage.AuditMessageCtx.AuthUser != null ? auditMessage.AuditMessageCtx.AuthUser.UserInfoBaseData.FullyQualifiedName : "");
            }

            //PermType
            if (auditMessage.AuditMessageCtx.PermType != null)
            {
                if (sbld.Length > 0)
                {
                    sbld.Append(Environment.NewLine);
                }
                sbld.AppendFormat("PermType:{0}", auditMessage.AuditMessageCtx.PermType.ToString());
            }

            //Orig
            string originalData = GetKVModelAsString(auditMessage.Orig);
            if (string.IsNullOrEmpty(originalData) == false)
            {
                if (sbld.Length > 0)
                {
                    sbld.Append(Environment.NewLine);
                }
                sbld.AppendFormat("OrigData:{0}", originalData);
            }

            //Changed
            string changedData = GetKVModelAsString(auditMessage.Changed);
            if (string.IsNullOrEmpty(changedData) == false)
            {
                if (sbld.Length > 0)
                {
                    sbld.Append(Environment.NewLine);
                }
                sbld.AppendFormat("ChangedData:{0}", changedData);
            }

            //Others
            if (string.IsNullOrEmpty(auditMessage.Message) == false || string.IsNullOrEmpty(auditMessage.AuditMessageCtx.Message) == false)
            {
                if (sbld.Length > 0)
                {
                    sbld.Append(Environment.NewLine);
                }
                // The two messages are joined with a dash only when both are present. Message
                // "Domain deleted" with context message "x" gives "OtherData:Domain deleted-x".
                // With only one of them set, no dash appears.
                sbld.AppendFormat("OtherData:{0}{1}{2}",
                    auditMessage.Message,
                    string.IsNullOrEmpty(auditMessage.Message) == false && string.IsNullOrEmpty(auditMessage.AuditMessageCtx.Message) == false ? "-" : "",
                    auditMessage.AuditMessageCtx.Message);
            }

            return sbld.ToString();
        }

        private static LogInfoKeys_OperationType GetType(AuditMessage auditMessage)
        {
            // Request start and finish markers take precedence over any permission type.
            if (auditMessage.Is_START_RECEIVE_REQUEST == true)
            {
                return LogInfoKeys_OperationType.START_RECEIVE_REQUEST;
            }
            else if (auditMessage.Is_FINISH_SEND_RESPONSE == true)
            {
                return LogInfoKeys_OperationType.FINISH_SEND_RESPONSE;
            }
            LogInfoKeys_OperationType operationTypes = default(LogInfoKeys_OperationType);
            if (auditMessage.AuditMessageCtx.PermType != null)
            {
                // The permission from GetPermissionWithoutSELF is turned into its name and parsed
                // as an operation type. This works only where both enums share that member name;
                // otherwise the result is Default_Unset.
                if (Domain2.Shared.DataModel.DataModelHelpers.TryParseEnum(PermissionHelpers.GetPermissionWithoutSELF(auditMessage.AuditMessageCtx.PermType.Value).ToString(), out operationTypes))
                {
                    return operationTypes;
                }
            }
            return LogInfoKeys_OperationType.Default_Unset;
        }
        private static string GetKVModelAsString(List<IKVData> models)
        {
            // A null or empty list yields an empty string, which makes GetLogData leave the
            // section out.
            if (models != null)
            {
                if (models.Count > 0)
                {
                    int jtokenIndex = 0;
                    StringBuilder sbld = new StringBuilder();
                    foreach (var model in models)
                    {
                        if (sbld.Length > 0)
                        {
                            sbld.Append(Environment.NewLine);
                        }
                        // Each model becomes its runtime type name followed by its JSON in angle
                        // brackets, for example "GroupInfo<{...}>", one model per line.
                        sbld.Append(model.GetType().Name).Append('<');
                        // The GetKVData result is explicitly cast to a list of string-object
                        // pairs, so any other return type throws here. The index counter is passed
                        // by ref and carries over between models, while the dictionary used for
                        // recursion checking is new for each model.
                        sbld.Append(Newtonsoft.Json.JsonConvert.SerializeObject(((List<KeyValuePair<string, object>>)model.GetKVData(forceAllKeys: false)).ConvertObjectToJToken(passedDataForCheckRcursion: new Dictionary<List<KeyValuePair<string, object>>, Tuple<JObject, Int32>>(), counter: ref jtokenIndex)));
                        sbld.Append('>');
                    }
                    return sbld.ToString();
                }
            }
            return string.Empty;
        }
        private static LogInfo.LogInfoKeys_OperationScope GetScope(PermissionContext? ctx)
        {
            // A null context, PMC_NONE, and any context not listed below keep the Default_Unset
            // scope.
            LogInfo.LogInfoKeys_OperationScope lkop_scope = LogInfo.LogInfoKeys_OperationScope.Default_Unset;
            if (ctx != null)
            {
                switch (ctx)
                {
                    case PermissionContext.PMC_USER_LOW:
                    case PermissionContext.PMC_USER_MEDIUM:
                    case PermissionContext.PMC_USER_HIGH:
                    case PermissionContext.PMC_USER_SUPER:
                    case PermissionContext.PMC_USER_MEDIUM_CRATE_WITHOUT_PASS:
                    case PermissionContext.PMC_USER_LOW_UPDATE_GROUP:
                    case PermissionContext.PMC_USER_LOW_OWNER:
                    case PermissionContext.PMC_USER_SUDO:
                    case PermissionContext.PMC_USER_GET_DETAIL:
                    case PermissionContext.PMC_USER_HIGH_DIFF_SUPER_ADMIN:
                    case PermissionContext.PMC_USER_HIGH_UPDATE_EVERYTHING:
                    case PermissionContext.PMC_USER_SUPER_ADMIN_CREATE:
                    case PermissionContext.PMC_USER_LOW_METADATA:
                        lkop_scope = LogInfo.LogInfoKeys_OperationScope.User;
                        break;
                    case PermissionContext.PMC_GROUP_LOW:
                    case PermissionContext.PMC_GROUP_LOW_UPDATE:
                    case PermissionContext.PMC_GROUP_LOW_UPDATE_GROUP_WITHOUT_PARENT:
                    case PermissionContext.PMC_GROUP_GET_DETAIL:
                    case PermissionContext.PMC_GROUP_LOW_UPDATE_PARENT:
                    case PermissionContext.PMC_GROUP_UPDATE_ANY_GROUP:
                    case PermissionContext.PMC_GROUP_ADD_ANY_GROUP_TO_GROUP:
                    case PermissionContext.PMC_GROUP_DELETE_ANY_GROUP_FROM_GROUP:
                    case PermissionContext.PMC_GROUP_HIGH:
                        lkop_scope = LogInfo.LogInfoKeys_OperationScope.Group;
                        break;
                    case PermissionContext.DMC_DOMAIN_ADMIN:
                    case PermissionContext.DMC_DOMAIN_ADMIN_SUDO:
                    case PermissionContext.DMC_SYSTEM_ADMIN:
                    case PermissionContext.DMC_SYSTEM_ADMIN_SUDO:
                    case PermissionContext.DMC_DOMAIN_LOW_PERMANENTLY_DELETE_OLD_ONES:
                    case PermissionContext.DMC_SYSTEM_ADMIN_LOW:
                        lkop_scope = LogInfo.LogInfoKeys_OperationScope.Domain;
                        break;
                    case PermissionContext.PMC_APPLICATION_LOW:
                    case PermissionContext.PMC_APPLICATION_MEDIUM:
                    case PermissionContext.PMC_APPLICATION_HIGH:
                    case PermissionContext.PMC_APPLICATION_SUPER:
                        lkop_scope = LogInfo.LogInfoKeys_OperationScope.PMC_APPLICATION;
                        break;
                    default:
                        break;
                }
            }
            return lkop_scope;
        }

        internal static async Task ClearOldLogRecordsIfNeededAsync(string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily, bool isMarkToLog = false, string markToLog = null)
        {
            // Every call increments the shared counter, and only the call that pushes it past
            // 10000 clears records. The 10001st call resets it to 0 and runs the cleanup, and the
            // next cleanup comes 10001 calls later.
            m_ClearOldLogRecordsIfNeeded_counter++;
            if (m_ClearOldLogRecordsIfNeeded_counter > 10000) 
            {
                m_ClearOldLogRecordsIfNeeded_counter = 0;
                var operationTypes = new List<LogInfoKeys_OperationType>();
                operationTypes.Add(LogInfoKeys_OperationType.START_RECEIVE_REQUEST);
                operationTypes.Add(LogInfoKeys_OperationType.FINISH_SEND_RESPONSE);
                operationTypes.Add(LogInfoKeys_OperationType.READ);
                operationTypes.Add(LogInfoKeys_OperationType.READ);
                operationTypes.Add(LogInfoKeys_OperationType.READ);
                // The horizon is ten days before now; records of the listed operation types older
                // than that are passed to the store's cleanup, with no scope filter given.
                DateTime endDeltaUtc = DateTime.UtcNow.AddDays(-10);
                await Store.GetInstance().ClearOldLogRecordsAsync(dateHorizonUtc: endDeltaUtc, filterType: operationTypes, filterScope: null,
                                                                  transactionName: transactionName, auditMessageCtx: auditMessageCtx, doItLazily: doItLazily,
                                                                  isMarkToLog: isMarkToLog, markToLog: markToLog);
            }
        }

        /// <summary>
        /// Shared by every caller of ClearOldLogRecordsIfNeededAsync and reset to 0 whenever a
        /// cleanup runs.
        /// </summary>
        private static volatile UInt32 m_ClearOldLogRecordsIfNeeded_counter = 0;

        public static async Task ComputeUserPermission(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx, bool test = false)
        {
            // A random suffix keeps TimePerformance timer names of concurrent calls apart when
            // test is set.
            var tid = "__" + CallIdentifier.GetInstance.GetRandomString();
            bool isTransactionSet = false;
            if (isTransactionSet == false)
            {
                // Always opens a new read-only transaction under its own name, replacing the
                // passed transactionName for all reads below. The finally block commits it, even
                // after an exception.
                transactionName = $"{nameof(ComputeUserPermission)}_{Guid.NewGuid().ToString()}";
                Store.GetInstance().StartTransaction(transactionName, isReadOnlyTransaction: true);
            }

            try
            {
                if (test) { TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.0" + tid); }
                if (user.PermissionInfo_Diff == null) // not in get user - READ FROM MARRIAGE TABLE
                {
                    if (test) { TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.1" + tid); }
                    // Only the stored diff list is copied onto the input user. An empty list
                    // already counts as loaded and is not re-read.
                    user.PermissionInfo_Diff = (await Store.GetInstance().GetUserInfoBaseAsync(null, user.Guid.Value, null, null, null, null, false, false, false, true,
                                                                                          transactionName, auditMessageCtx, false))[0].PermissionInfo_Diff;
                    if (test) { TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.1" + tid); }
                }

                if (test) { TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.2" + tid); }
                // Returns tuples whose first item is the guid of a group the user belongs to
                // directly.
                var groups = await Store.GetInstance().GetUserParentGroupsAsync(user.Guid.Value, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                if (test)
                {
                    m_Logger?.LogInformation($"groups.Count={groups.Count.ToString()} ({auditMessageCtx?.Id})");
                    TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.2" + tid);
                }

                List<PermissionInfo> LevelPermissionEff = new List<PermissionInfo>();
                if (test) { TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.3" + tid); }
                foreach (var group in groups)
                {
                    var groupInfoList = await Store.GetInstance().GetGroupInfoAsync(null, group.Item1, null, null, null, null, true, false, true, false, transactionName, auditMessageCtx); // only group on first level (parents users and this group), eff permissions are reducated to this groups in nex step
                    var groupInfo = groupInfoList[0];

                    // A group in any state other than OK, PreparedToDelete for example,
                    // contributes nothing, and neither do its ancestors.
                    if (groupInfo.GroupDetail.State == GroupDetail.GroupDetailKeys_State.OK)
                    {
                        if (test) { m_Logger?.LogInformation($"{(groupInfo != null && groupInfo.GroupDetail != null ? groupInfo.GroupDetail.Name : "NULL")} ({auditMessageCtx?.Id})"); }
                        if (test) { TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.3.1" + tid); }
                        // Each direct group is computed with a fresh visited map, so a parent
                        // shared by two of the user's groups is computed once per group. Its
                        // entries are stamped with the group's guid as SourceId.
                        await ComputeGroupPermission(group: groupInfo, transactionName: transactionName, auditMessageCtx: auditMessageCtx, putGroupIdToSourceId: true);
                        if (test) { TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.3.1" + tid); }

                        if (test) { TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.3.2" + tid); }
                        // Groups are merged as equals: the running list is strong, the new group's
                        // list weak, and the level is the same. A DISABLE entry from a later group
                        // replaces the same permission and domain from earlier groups. Entries
                        // taken from the group are flagged GROUP.
                        LevelPermissionEff = MergePermissionsInternal(LevelPermissionEff, groupInfo.PermissionInfo_Effective, true, newWeakPermissionFlag: PermissionInfoKeys_Flag.GROUP);
                        if (test) { TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.3.2" + tid); }
                    }
                }
                if (test) { TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.3" + tid); }

                if (test) { TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.4" + tid); }
                // Not the same level: anything already in the user's effective list wins over the
                // group result, even over a DISABLE. When that list is null, the group result is
                // taken as it is.
                user.PermissionInfo_Effective = MergePermissionsInternal(user.PermissionInfo_Effective, LevelPermissionEff, false);
                if (test) { TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.4" + tid); }

                if (test) { TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.5" + tid); }
                // Layers the user's own domain roles and diff permissions over the group-derived
                // list.
                await ComputeUserEFFPermissionInternal(userInfo: user, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                if (test) { TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.5" + tid); }

                // Runs last, after every merge, so duplicates introduced by any layer are removed.
                FilterSysAdminPermissions(user.PermissionInfo_Effective);
            }
            finally
            {
                if (test) { TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.0" + tid); }

                if (isTransactionSet == false)
                {
                    Store.GetInstance().CommitTransaction(transactionName);
                }
            }
        }
        public static async Task ComputeUserDIFFPermision(UserInfoBase userInfo, Guid domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role domainRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // A null or empty diff is left untouched and no defaults are loaded.
            if (userInfo.PermissionInfo_Diff != null && userInfo.PermissionInfo_Diff.Count > 0)
            {
                var defaultPermList = await Store.GetInstance().GetRoleDefaultPermissionsAsync(domainGuid, domainRole, appNames: null, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                // The diff list is replaced by the reduced list, so entries equal to the role
                // defaults of this domain and role are dropped before being stored.
                userInfo.PermissionInfo_Diff = ComputeDIFFPermision(userInfo.PermissionInfo_Diff, defaultPermList, domainGuid);
            }
        }
        public static async Task ComputeGroupDIFFPermision(GroupInfo groupInfo, Guid domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role domainRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (groupInfo.PermissionInfo_Diff != null && groupInfo.PermissionInfo_Diff.Count > 0)
            {
                var defaultPermList = await Store.GetInstance().GetRoleDefaultPermissionsAsync(domainGuid, domainRole, appNames: null, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                groupInfo.PermissionInfo_Diff = ComputeDIFFPermision(groupInfo.PermissionInfo_Diff, defaultPermList, domainGuid);
            }
        }

        private static List<PermissionInfo> ComputeDIFFPermision(List<PermissionInfo> inputDiffPermList, List<PermissionInfo> defaultPermList, Guid domainGuid)
        {
            var ret = new List<PermissionInfo>();
            // Example: with default P1 ALLOW, a diff entry P1 ALLOW is dropped, P1 DENY is kept,
            // and P2, absent from the defaults, is kept. Entries for another domain are always
            // kept.
            foreach (var inPerm in inputDiffPermList)
            {
                // Entries without a domain are assigned this domain on the input objects
                // themselves, so the caller's list is changed too.
                if (inPerm.Domain == null) { inPerm.Domain = domainGuid; }
                if (inPerm.Domain == domainGuid) // diff perm can be only domain
                {
                    bool found = false;
                    foreach (var defPerm in defaultPermList)
                    {
                        if (defPerm.Permission == inPerm.Permission)
                        {
                            found = true;
                            if (defPerm.State == inPerm.State) // if the same state (allow/deny) it is default permision => no difference
                            {

                            }
                            else
                            {
                                ret.Add(inPerm);
                            }
                            // Only the first default with the same Permission is compared; any
                            // later default for that permission is not consulted.
                            break;
                        }
                    }
                    if (found == false) { ret.Add(inPerm); }
                }
                else // Other domains posibble, not used => add them to output;
                {
                    ret.Add(inPerm);
                }
            }
            return ret;
        }

        private static async Task ComputeUserEFFPermissionInternal(UserInfoBase userInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> userDomains = new List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>();
            // The owner domain comes first with the user's role. A null role makes Value throw.
            userDomains.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(userInfo.OwnerContext_Domain, userInfo.DomainInfoRole.Role.Value));

            // External domains are returned with the user's role in each and are added after the
            // owner domain in store order.
            var userExternalDomains = await Store.GetInstance().GetUserExternalDomainsAsync(userInfo, returnAllDomainsWhenSysAdminPermission: false, transactionName: transactionName
, auditMessageCtx: auditMessageCtx);

            foreach (var extDomain in userExternalDomains)
            {
                userDomains.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(extDomain.OwnerContext_Domain, extDomain.Role.Value));
            }

            var diffPersmission = userInfo.PermissionInfo_Diff ?? new List<PermissionInfo>();

            if (userInfo.PermissionInfo_Effective == null) { userInfo.PermissionInfo_Effective = new List<PermissionInfo>(); } // Get from parent groups

            var domainsPermissionEff = new List<PermissionInfo>();
            foreach (var domainRole in userDomains)
            {
                // Only diff entries whose Domain equals this domain take part in this domain's
                // merge.
                var diffPermissionDomain = diffPersmission.Where(x => x.Domain == domainRole.Item1).ToList();
                var defaultPermList = await Store.GetInstance().GetRoleDefaultPermissionsAsync(domainRole.Item1, domainRole.Item2, appNames: null, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                // Where diff and default share permission and domain, the diff entry wins unless
                // the default is DISABLE; then the default entry is kept and flagged ROLE.
                // Defaults without a diff entry are appended flagged ROLE, and diff entries
                // without a default stay.
                var effPermission = MergePermissionsInternal(diffPermissionDomain, defaultPermList, true, newWeakPermissionFlag: PermissionInfoKeys_Flag.ROLE);
                // Accumulated as equals across domains; a DISABLE from a later domain replaces a
                // matching entry from an earlier one.
                domainsPermissionEff = MergePermissionsInternal(domainsPermissionEff, effPermission, true);
            }
            // overall user EFF permission is composition DiffUserDomainPermission + either RoleDomainPermission or DiffUserDomainPermission
            userInfo.PermissionInfo_Effective = MergePermissionsInternal(userInfo.PermissionInfo_Effective, domainsPermissionEff, true);

            // Every effective entry, including those from groups, is stamped with the user's
            // OwnerContext_User.
            foreach(var effPerm in userInfo.PermissionInfo_Effective)
            {
                effPerm.OwnerContext_User = userInfo.OwnerContext_User;
            }
        }

        public static async Task ComputeGroupPermission(GroupInfo group, string transactionName, AuditMessageCtx auditMessageCtx, Dictionary<Guid, GroupInfo> groupsComputed = null, bool putGroupIdToSourceId = false)
        {
            // The visited map is shared down the recursion and keyed by group guid. A top-level
            // call without one starts fresh.
            if (groupsComputed == null) { groupsComputed = new Dictionary<Guid, GroupInfo>(); }
            // On a repeat visit, the lists are copied from the first instance. On a cycle that
            // instance is still being computed, so its effective list can be null, a case
            // MergePermissionsInternal accepts.
            if (groupsComputed.ContainsKey(group.Guid.Value))
            {
                m_Logger?.LogWarning("Skip computing permission for group {0}, probably circulate reference found!!!!! ({1})", group.Guid.ToString(), auditMessageCtx?.Id);

                group.PermissionInfo_Effective = groupsComputed[group.Guid.Value].PermissionInfo_Effective;
                if (group.ParentGroups == null) { group.ParentGroups = groupsComputed[group.Guid.Value].ParentGroups; }
                if (group.PermissionInfo_Diff == null) { group.PermissionInfo_Diff = groupsComputed[group.Guid.Value].PermissionInfo_Diff; }

                return;
            }
            // Registered before recursing, so a path that leads back to this group stops at the
            // check above.
            groupsComputed.Add(group.Guid.Value, group);

            // If either list is missing, both are replaced from the store, overwriting the one
            // that was already present.
            if (group.ParentGroups == null || group.PermissionInfo_Diff == null)
            {
                var groupFromStore = (await Store.GetInstance().GetGroupInfoAsync(default(Guid?), group.Guid.Value, null, null, null, null, true, false, true, false, transactionName, auditMessageCtx))[0];
                group.ParentGroups = groupFromStore.ParentGroups;
                group.PermissionInfo_Diff = groupFromStore.PermissionInfo_Diff;
            }

            if (group.ParentGroups != null) // has parent groups
            {
                List<PermissionInfo> LevelPermissionEff = new List<PermissionInfo>();

                foreach (var parentGroupInfo in group.ParentGroups)
                {
                    // Parents in any state other than OK are skipped together with their
                    // ancestors.
                    if (parentGroupInfo.GroupDetail.State == GroupDetail.GroupDetailKeys_State.OK)
                    {
                        await ComputeGroupPermission(group: parentGroupInfo, transactionName: transactionName,
                                                     auditMessageCtx: auditMessageCtx, groupsComputed: groupsComputed, putGroupIdToSourceId: true);
                        // Parents merge as equals, so a DISABLE from a later parent overrides
                        // earlier parents; entries taken from a parent are flagged GROUP.
                        LevelPermissionEff = MergePermissionsInternal(LevelPermissionEff, parentGroupInfo.PermissionInfo_Effective, true, newWeakPermissionFlag: PermissionInfoKeys_Flag.GROUP);
                    }
                }
                // The group's existing effective list wins over everything inherited from parents.
                group.PermissionInfo_Effective = MergePermissionsInternal(group.PermissionInfo_Effective, LevelPermissionEff, false);
            }

            await ComputeGroupEFFPermissionInternal(group, transactionName, auditMessageCtx, putGroupIdToSourceId);
        }

        private static async Task ComputeGroupEFFPermissionInternal(GroupInfo groupInfo, string transactionName, AuditMessageCtx auditMessageCtx, bool putGroupIdToSourceId)
        {
            List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> groupDomains = new List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>();

            groupDomains.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(groupInfo.OwnerContext_Domain, groupInfo.DomainInfoRole.Role.Value));

            // External domains are looked up by group guid and added after the owner domain with
            // the group's role in each.
            var groupExternalDomains = await Store.GetInstance().GetGroupExternalDomainsAsync(groupInfo.Guid.Value, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            foreach (var extDomain in groupExternalDomains)
            {
                groupDomains.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(extDomain.OwnerContext_Domain, extDomain.Role.Value));
            }

            var diffPersmission = groupInfo.PermissionInfo_Diff ?? new List<PermissionInfo>();

            if (groupInfo.PermissionInfo_Effective == null) { groupInfo.PermissionInfo_Effective = new List<PermissionInfo>(); } // Get from parent groups

            var domainsPermissionEff = new List<PermissionInfo>();
            foreach (var domainRole in groupDomains)
            {
                // The same per-domain layering as for users: this domain's diff entries are merged
                // over the role defaults, with DISABLE defaults taking precedence.
                var diffPermissionDomain = diffPersmission.Where(x => x.Domain == domainRole.Item1).ToList();
                var defaultPermList = await Store.GetInstance().GetRoleDefaultPermissionsAsync(domainRole.Item1, domainRole.Item2, appNames: null, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                var effPermission = MergePermissionsInternal(diffPermissionDomain, defaultPermList, true, newWeakPermissionFlag: PermissionInfoKeys_Flag.ROLE); ;
                domainsPermissionEff = MergePermissionsInternal(domainsPermissionEff, effPermission, true);
            }
            // overall user EFF permission is composition DiffUserDomainPermission + either RoleDomainPermission or DiffUserDomainPermission
            groupInfo.PermissionInfo_Effective = MergePermissionsInternal(groupInfo.PermissionInfo_Effective, domainsPermissionEff, true);

            // Every effective entry, inherited ones included, gets this group's guid. Entries are
            // shared object instances, so a parent's entries end up stamped with the guid of the
            // last group that stamped them.
            if (putGroupIdToSourceId == true)
            {
                foreach (var effPerm in groupInfo.PermissionInfo_Effective)
                {
                    effPerm.SourceId = groupInfo.Guid;
                }
            }
        }
        private static List<PermissionInfo> MergePermissionsInternal(List<PermissionInfo> strongSet, List<PermissionInfo> weakSet, bool isTheSameLevel, PermissionInfoKeys_Flag? newWeakPermissionFlag = null)
        {
            List<PermissionInfo> ret = new List<PermissionInfo>();
            List<PermissionInfo> weaksare = new List<PermissionInfo>();
            // A null strong set returns the weak list itself, not a copy, and no flag is applied.
            // When both are null an empty list comes back.
            if (strongSet == null)
            {
                return weakSet ?? ret;
            }
            // A parent skipped on a circular reference may still have no effective list.
            weakSet ??= new List<PermissionInfo>();
            foreach (var strongProp in strongSet)
            {
                bool found = false;
                foreach (var weakProp in weakSet)
                {
                    if (strongProp.Permission == weakProp.Permission)
                    {
                        if (strongProp.Domain == weakProp.Domain)
                        {
                            found = true;
                            PermissionInfo retItem = strongProp;
                            // Same level: a weak DISABLE replaces the strong entry and takes the
                            // new flag. With strong P ENABLE and weak P DISABLE the result is the
                            // weak P DISABLE entry. On different levels the strong entry always
                            // stays.
                            if (isTheSameLevel == true)
                            {
                                if (weakProp.State == PermissionInfo.PermissionInfoKeys_State.DISABLE)
                                {
                                    // This is used for DELETE
                                    retItem = weakProp;
                                    if (newWeakPermissionFlag != null) { retItem.Flag = newWeakPermissionFlag.Value; }
                                }
                                else
                                {
                                    // This is used for ADD
                                }
                            }
                            ret.Add(retItem);
                            // Recorded so the matched weak entry is not appended again below.
                            weaksare.Add(weakProp);
                            break;
                        }
                    }
                }
                if (found == false)
                {
                    ret.Add(strongProp);
                }
            }
            // Unmatched weak entries follow the strong ones in their own order. Setting the flag
            // changes the shared object, so the caller's weak list sees the new flag too.
            foreach (var weak in weakSet)
            {
                if (weaksare.Contains(weak) == false)
                {
                    var retItem = weak;
                    if (newWeakPermissionFlag != null) { retItem.Flag = newWeakPermissionFlag.Value; }
                    ret.Add(retItem);
                }
            }
            return ret;
        }
        private static void FilterSysAdminPermissions(List<PermissionInfo> permissions)
        {
            List<Guid> sysPermIdcomputted = new List<Guid>();
            List<PermissionInfo> sysPermissionsToDelete = new List<PermissionInfo>();
            foreach (var perm in permissions)
            {
                // Only SystemAdmin permissions are de-duplicated: the first entry per Guid is kept
                // and later ones are removed. Three entries with the same Guid leave one.
                // Duplicates in other groups stay, and a null Guid makes Value throw.
                if (perm.Permission.PermGroup.Key == PermissionGroupKeys.SystemAdmin)
                {
                    if (sysPermIdcomputted.Contains(perm.Guid.Value))
                    {
                        sysPermissionsToDelete.Add(perm);
                    }
                    else
                    {
                        sysPermIdcomputted.Add(perm.Guid.Value);
                    }
                }
            }
            permissions.RemoveAll(p => sysPermissionsToDelete.Contains(p));
        }

        public static async Task<bool> CanDeleteUser(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (user.Guid == null)
            {
                throw new Domain2.Shared.Exception.DomainException(DomainExceptionType.UNKNOWN_ERROR, "StoreRules: user.Guid is null");
            }

            UserInfoBase userInfoBase = (await Store.GetInstance().GetUserInfoBaseAsync(null, user.Guid.Value, null, null, null, null, false, true, false, true, transactionName, auditMessageCtx, false))[0];
            // STANDARD users and already DELETED users can always be deleted, with no count of
            // admins.
            if(userInfoBase.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD ||
               userInfoBase.UserInfoBaseData.State == UserInfoBaseDataKeys_State.DELETED)
            {
                return true;
            }

            // logic moved from RALROVO.Domain2.Store.File.Store.DeleteUSerInfoBaseAsync() -because for audit purpose
            if (userInfoBase.IsSystemAdmin())
            {
                // A system admin is never deletable through this check.
                return false;
            }
            // The count covers every domain admin in the OK state in the user's owner domain.
            // Whether this user is one of them is not checked; true from the check means deletion
            // is refused.
            bool lastDomainAdmin_OR_otherFail = await CheckIfLastDomainAdminInDomain(userInfoBase.OwnerContext_Domain, throwLastDomainAdminExc: false, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            return lastDomainAdmin_OR_otherFail ? false : true;
        }

        public static async Task<bool> CheckIfLastDomainAdminInDomain(Guid domainGuid, bool throwLastDomainAdminExc, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var filter = new Dictionary<string, string>();
            // Role and state filter values are the numeric enum values as strings, whereas the
            // purge filters use enum names.
            filter.Add($"{nameof(DomainInfoRole)}.{DomainInfoRole.DomainInfoRoleKeys.Role}", ((uint)DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN).ToString());
            filter.Add($"{nameof(UserInfoBaseData)}.{UserInfoBaseDataKeys.State}", ((uint)UserInfoBaseDataKeys_State.OK).ToString());

            var adminsInDomain = await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(domainGuid, null, filter, null, null, null, false, true, false, false, transactionName, auditMessageCtx);
            // At most one counts as last, zero included. Two OK admins give false, while one or
            // none gives true or throws LAST_DOMAIN_ADMIN when asked to.
            if (adminsInDomain.Count <= 1)
            {
                if (throwLastDomainAdminExc)
                {
                    throw new Domain2.Shared.Exception.DomainException(LAST_DOMAIN_ADMIN, "This domain has not more domain admins: " + domainGuid.ToString());
                }
                return true;
            }
            return false;
        }
        public static async Task<bool> PermanentlyDeleteUserOrUpdateStateOnly(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (user.Guid == null) { throw new Domain2.Shared.Exception.DomainException(DomainExceptionType.UNKNOWN_ERROR, "StoreRules: user.Guid is null"); }

            // The [0] index means an unknown user throws instead of returning false.
            UserInfoBase userInfoBase = (await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(null, user.Guid.Value, null, null, null, null, false, true, false, false, transactionName, auditMessageCtx))[0];

            // If user log records are present, update only change state, otherwise call user and log delete
            if (userInfoBase.UserInfoBaseData.State == UserInfoBaseDataKeys_State.DELETED || userInfoBase.UserInfoBaseData.State == UserInfoBaseDataKeys_State.PreparedToDelete) { return true; }

            // Any state other than DELETED or PreparedToDelete reports false.
            return false;
        }
        public static void CheckLoginLetters(UserInfoBase user)
        {
            // A missing UserInfoBaseData skips the check. A null or empty login is rejected with
            // BAD_LETTERS, like any login outside the shared character pattern.
            if (user.UserInfoBaseData != null)
            {
                if (string.IsNullOrEmpty(user.UserInfoBaseData.Login) || Regex.IsMatch(user.UserInfoBaseData.Login, @"^[a-zA-Z0-9!#$%&@.'*+/=?^_`{|}~-]+$") == false)
                {
                    throw new Domain2.Shared.Exception.DomainException(BAD_LETTERS, "StoreRules: User login contains unsupported letters.");
                }
            }
        }
        public static void CheckMailValidity(UserInfoDetail userDetail)
        {
            // A null detail or an empty mail passes. Otherwise the address needs word characters,
            // an @, and at least one dot-separated part after it, so a value ending in "@host"
            // with no dot fails.
            if (userDetail != null && string.IsNullOrEmpty(userDetail.Mail) == false && Regex.IsMatch(userDetail.Mail, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$") == false)
            {
                throw new Domain2.Shared.Exception.DomainException(DomainExceptionType.INPUT_ERROR, "StoreRules: Email is not valid.");
            }
        }
        public static async Task CheckLoginUniqueness(UserInfoBase user, bool isUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Input User can be without domain info => must load it
            if (user.UserInfoBaseData != null && string.IsNullOrEmpty(user.UserInfoBaseData.Login) == false)
            {
                // The domain is resolved in the same order as for groups: the owner context, then
                // DomainInfoRole.DomainInfo, then the stored user. A user with neither a domain
                // nor a guid throws.
                var domainGuid = user.OwnerContext_Domain;
                if (domainGuid == Guid.Empty)
                {
                    // if domain is present in input object
                    if (user.DomainInfoRole != null && user.DomainInfoRole.DomainInfo != null && user.DomainInfoRole.DomainInfo.Guid != null)
                    {
                        domainGuid = user.DomainInfoRole.DomainInfo.Guid.Value;
                    }
                    else // domain isn't present in input object => user must exist in storage, get domain guid from storage
                    {
                        if (user.Guid == null) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "StoreRules: Domain is not present in user object"); }
                        // Only the stored user's domain guid is read. An empty result or a missing
                        // domain guid throws on the indexer or Value.
                        var users = await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(null, user.Guid, null, null, null, null, true, false, false, false, transactionName, auditMessageCtx);
                        domainGuid = users[0].DomainInfoRole.DomainInfo.Guid.Value;
                    }
                }

                // An empty or missing login returns before this call without throwing, unlike the
                // string overload.
                await CheckLoginUniqueness(user.UserInfoBaseData.Login, domainGuid, isUpdate, user.Guid, transactionName, auditMessageCtx);
            }
        }
        public static async Task CheckLoginUniqueness(string login, Guid domainGuid, bool isUpdate, Guid? userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isUnique = false;
            if (string.IsNullOrEmpty(login) == false)
            {
                Guid? domGuid = null;
                // With the system-layer switch on, no domain filter is applied, so the login must
                // be unique across all domains.
                if (m_IsLoginAndGroupNameUniqueOnSystemLayer == false) { domGuid = domainGuid; }
                var filter = new Dictionary<string, string>();

                filter.Add($"{nameof(UserInfoBaseData)}.{UserInfoBaseDataKeys.Login}", DataModelHelpers.MakeEscapedStringForFilter(login));

                var users = await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(domGuid, null, filter, null, null, null, false, false, false, false, transactionName, auditMessageCtx);

                // if domain is new or isn't conatin input login (also if user is in the same domain) => login is unique
                if (users is null || users.Count == 0)
                {
                    isUnique = true;
                }
                else if(isUpdate && users.Count == 1)
                {
                    // The update exemption compares the found user's OwnerContext_User with
                    // userGuid. Exactly one match that is the user itself passes, and two matches
                    // always throw.
                    var userId = users[0].OwnerContext_User;
                    if(userGuid == userId)
                    {
                        isUnique = true;
                    }
                }
            }
            // A null or empty login also lands here with isUnique false.
            if (isUnique == false) { throw new Domain2.Shared.Exception.DomainException(NOT_UNIQUE_EXC, "StoreRules: Login is not unique in domain"); }
        }

        private static async Task CheckAndPermanentlyDeleteOldUsers(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The same ownership rule as the domain purge: join the caller's open transaction, or
            // open and finish one here.
            bool isTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);
            if (isTransactionSet == false)
            {
                transactionName = $"{nameof(CheckAndPermanentlyDeleteOldUsers)}_{Guid.NewGuid().ToString()}";
                StoreProvider.GetProvider().GetStore().StartTransaction(transactionName, isReadOnlyTransaction: false);
            }
            try
            {
                var filterKeyState = $"{nameof(UserInfoBaseData)}.{UserInfoBaseDataKeys.State}";
                var filter = new Dictionary<string, string>();
                // Two passes, DELETED users and then PreparedToDelete users, both needing
                // DeleteAfter earlier than now with time of day. The state value is swapped in
                // place between the passes.
                filter.Add(filterKeyState, UserInfoBaseDataKeys_State.DELETED.ToString());
                filter.Add($"{nameof(UserInfoBaseData)}.{UserInfoBaseDataKeys.DeleteAfter}", $"< {DataModelHelpers.DateTimeFormat(DateTime.UtcNow, timeToo: true)}");
                await CheckAndPermanentlyDeleteOldUsers_InternalHelper_NeedTransaction(filter, transactionName, auditMessageCtx);
                filter[filterKeyState] = UserInfoBaseDataKeys_State.PreparedToDelete.ToString();
                await CheckAndPermanentlyDeleteOldUsers_InternalHelper_NeedTransaction(filter, transactionName, auditMessageCtx);

                if (isTransactionSet == false) { StoreProvider.GetProvider().GetStore().CommitTransaction(transactionName); }
            }
            catch (Exception e)
            {
                if (isTransactionSet == false) { StoreProvider.GetProvider().GetStore().RollbackTransaction(transactionName); }
                m_Logger?.LogError(e, " >> RALROVO.Domain2 Server Exception: CheckAndPermanentlyDeleteOldUsers({0})", auditMessageCtx?.Id);

                throw e;
            }
        }
        private static async Task CheckAndPermanentlyDeleteOldUsers_InternalHelper_NeedTransaction(Dictionary<string, string> filter, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var store = StoreProvider.GetProvider().GetStore();
            // Only users matching the filter in any domain are selected; each is audited before
            // its delete, under the same transaction name.
            var users2delete = await store.GetUserInfoBaseAsync(null, null, filter, null, null, null, false, true, true, false, transactionName, auditMessageCtx);

            foreach (var user2del in users2delete)
            {
                await InsertAuditDataMessageAsync(auditMessageCtx, "User deleted", transactionName, orig: user2del);
                await StoreProvider.GetProvider().GetStore().DeleteUserAsync(user2del, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                // The cache is evicted by user object here, whereas the domain purge evicts by
                // domain guid.
                PermissionManager.RemoveUsersCachedData(user2del);
            }
        }

        public static async Task<bool> CheckUserInGroup(Guid userGuid, Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var usersWithDate = await Store.GetInstance().GetGroupUsersAsync(groupGuid, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
  
            // The first tuple item is a member user guid. Only direct members of this group are
            // checked; subgroups are not walked.
            var usersIds = usersWithDate.Select(x => x.Item1);

            return usersIds.Contains(userGuid);
        }

        public static async Task<List<UserMetadataInfoData>> GetAlreadyExistingKeys(Guid user, UserMetadataInfo umi, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Both the application id and the metadata list are required; a missing one is an
            // internal error.
            if (umi.ApplicationInfo == null || umi.ApplicationInfo.Id.HasValue == false || umi.Metadata == null)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Store rules: UserMetadataInfo object is without ApplicationInfo or without Metadata");
            }

            List<UserMetadataInfoData> result = new List<UserMetadataInfoData>();

            var umis = await Store.GetInstance().GetUserMetadataInfoAsync(user, umi.ApplicationInfo.Id, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            // Only the first stored metadata set is searched. No stored set means an empty result.
            if (umis.Count > 0)
            {
                foreach (var md in umi.Metadata)
                {
                    // Keys are compared with exact, case-sensitive string equality. An input key
                    // repeated twice adds the stored entry twice. Input keys "a" and "b" against
                    // stored "a" return only the stored "a".
                    UserMetadataInfoData foundMD = umis[0].Metadata.FirstOrDefault(x => x.Key == md.Key);
                    if (foundMD != null)
                    {
                        result.Add(foundMD);
                    }
                }
            }

            return result;
        }

        public static async Task<Guid> GetCheckMetadataByKey(Guid user, UInt32 appId, string metadataKey, string transactionName, AuditMessageCtx auditMessageCtx)
        {

            var umis = await Store.GetInstance().GetUserMetadataInfoAsync(user, appId, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            if (umis.Count > 0)
            {
                // Matches the key exactly and case-sensitively in the first stored metadata set
                // only.
                var foundMD = umis[0].Metadata.FirstOrDefault(x => x.Key == metadataKey);
                if (foundMD != null)
                {
                    return foundMD.Guid.Value;
                }
            }

            // A missing key or a user without metadata for this application ends in an exception,
            // reported with NOT_UNIQUE_EXC.
            throw new DomainException(NOT_UNIQUE_EXC, "StoreRules: metadataKey doesn't exist: " + metadataKey);
        }
    }
}
