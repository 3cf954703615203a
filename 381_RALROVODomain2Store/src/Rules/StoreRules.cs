/*
 * Enforces the store's business rules and runs its periodic clean-up. Validation checks throw
 * DomainException with the codes declared here, lookups return the stored original of an object,
 * and limit checks compare configured values against used values. Once started, an hourly timer
 * hard-deletes domains, users and groups that were put in a deleting state before the run, writing
 * an audit LogInfo row for each before removal. Audit helpers turn AuditMessage objects into
 * LogInfo rows that hold a flattened text dump of key/value models. Permission computation walks a
 * user's parent groups recursively, then merges group, own and per-domain role default permissions
 * through MergePermissionsInternal, where the strong list wins except against a same-level
 * NotAllowed. A configuration flag, read once in the static constructor, decides whether login and
 * group name uniqueness is checked per domain or across all domains.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;

namespace RALROVO.Domain2.Store.Rules
{
    /// <summary>
    /// All state is static, so the timer, the clear-log counter and the uniqueness flag are shared
    /// by every caller in the process.
    /// </summary>
    public static class StoreRules
    {
        #region Private members
        /// <summary>
        /// Counts calls to ClearOldLogRecordsIfNeededAsync. It rises to 10001, triggers one clear
        /// and starts again at 0.
        /// </summary>
        private static volatile uint m_ClearOldLogRecordsIfNeeded_counter = 0;
        #endregion //Private members

        #region Internal members
        /// <summary>
        /// Code 1000 marks not-unique names and logins, unsupported domain name characters and
        /// missing metadata keys, and it is also passed to the timer's audit context.
        /// </summary>
        internal const uint NOT_UNIQUE_EXC = 1000;
        /// <summary>
        /// 1000 + 10 = 1010: unsupported characters in a login or group name.
        /// </summary>
        internal const uint BAD_LETTERS = NOT_UNIQUE_EXC + 10;
        /// <summary>
        /// 1010 + 1 = 1011: thrown by CheckIfLastDomainAdminInDomain when asked to throw and fewer
        /// than two active admins exist.
        /// </summary>
        internal const uint LAST_DOMAIN_ADMIN = BAD_LETTERS + 1;
        #endregion

        #region Constructor & Initialization
        /// <summary>
        /// Runs once, before first use of StoreRules. If the setting is absent, the indexer yields
        /// null and .Value throws, and non-boolean text makes bool.Parse throw. Either way the
        /// failure surfaces as a TypeInitializationException and no member of the class can be
        /// used.
        /// </summary>
        static StoreRules()
        {
            // ConfigurationUserLevel.None opens the application's own configuration file rather
            // than a per-user file. The value must be text that parses as true or false.
            m_IsLoginAndGroupNameUniqueOnSystemLayer = 
                bool.Parse(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["Store.IsLoginAndGroupNameUniqueOnSystemLayer"].Value);
        }
        #endregion //Constructor & Initialization

        #region Timer
        /// <summary>
        /// When true, login and group name uniqueness queries run with a null domain filter and so
        /// cover all domains. When false, they cover only the given domain.
        /// </summary>
        private static bool m_IsLoginAndGroupNameUniqueOnSystemLayer;
        /// <summary>
        /// One timer for the whole process. Its Enabled state decides whether a start request does
        /// anything.
        /// </summary>
        private static System.Timers.Timer m_Timer = new System.Timers.Timer();

        /// <summary>
        /// Arms the hourly clean-up. A call while the timer is running does nothing, so the Elapsed
        /// handler is attached once per start rather than once per call.
        /// </summary>
        public static void StartTimerForDeleteOldUsersAndDomains()
        {
            // Only start timer if it is inactive
            if (m_Timer.Enabled == false)
            {
                // 60 * 60 * 1000 = 3,600,000 ms, so the first clean-up runs one hour after the
                // start, not right away.
                m_Timer.Interval = 60 * 60 * 1000; //1h
                m_Timer.Elapsed += new ElapsedEventHandler(DeleteOldUsersAndDomainsEventRaised);
                // AutoReset keeps the timer firing every hour instead of only once.
                m_Timer.AutoReset = true;
                m_Timer.Start();
            }
        }

        //The following method is called every time the timer reports back (refreshes).
        private static void DeleteOldUsersAndDomainsEventRaised(Object source, ElapsedEventArgs e)
        {
            // Captured once so the START and FINISH traces print the same start time, which pairs
            // them in the log. The finish time itself is not traced.
            DateTime operStart = DateTime.UtcNow;

            Domain2TraceSource.Engine.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                Thread.CurrentThread.ManagedThreadId,
                "Operation DeleteOldUsersAndDomainsEventRaised START: {0}",
                operStart.ToString("u"));

            // The three passes run in order, domains then users then groups, and each blocks on
            // Wait. Wait wraps a failure in an AggregateException, which skips the remaining
            // passes for this tick and is logged below. The next tick tries all three again.
            try
            {
                // One context is shared by all three passes, so every audit row of a tick carries
                // the EventsService permission context, which GetScope maps to DomainSection.
                // Passing null as the transaction lets each pass open and commit its own
                // transaction when the store reports none under that name.
                AuditMessageCtx auditMessageCtx = new AuditMessageCtx(NOT_UNIQUE_EXC, PermissionDataKeys.PermissionContext.EventsService, "_EVENT_");

                // 1)DELETE OLD DOMAINS
                StoreRules.CheckAndPermanentlyDeleteOldDomains(null, auditMessageCtx).Wait();

                // 2)DELETE OLD USERS
                StoreRules.CheckAndPermanentlyDeleteOldUsers(null, auditMessageCtx).Wait();

                // 3)DELETE OLD GROUPS
                StoreRules.CheckAndPermanentlyDeleteOldGroups(null, auditMessageCtx).Wait();
            }
            catch (Exception exc)
            {
                // Traced as Critical and flushed but not rethrown, so the handler returns normally
                // and the timer keeps its hourly schedule.
                Domain2TraceSource.Engine.TraceEvent(
                    System.Diagnostics.TraceEventType.Critical,
                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                    " >> RALROVO.Domain2 Server Exception (DeleteOldUsersAndDomainsEventRaised): {0}",
                    exc.ToString());
                Domain2TraceSource.Engine.Flush();
            }
            finally
            {
                // Runs on success and on failure, so every START trace gets a matching FINISH.
                Domain2TraceSource.Engine.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                    "Operation DeleteOldUsersAndDomainsEventRaised FINISH: {0}",
                    operStart.ToString("u"));
            }
        }
        #endregion //Timer

        #region Domain rules
        /// <summary>
        /// Returns true if the domain is already in state "Deleting" or "Deleted"
        /// </summary>
        /// <param name="domainGuid"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        public static async Task<bool> PermanentlyDeleteDomainOrUpdateStateOnly(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Loads the domain by its Guid and takes the first entry. An unknown Guid gives an
            // empty list, and [0] then throws ArgumentOutOfRangeException. The caller's
            // auditMessageCtx is not passed to this read.
            DomainInfoDetail domainDetail = (await StoreProvider.GetProvider().GetStore().GetDomainInfoDetailAsync(
                filterMainKey: domainGuid,
                filter: null, sortOrder: null, collectionLimit: null, offset: null,
                transactionName: transactionName,
                auditMessageCtx: null))[0];

            // True for Deleting or Deleted and false for any other state; for example, Ready gives
            // false.
            if (domainDetail.State == DomainInfoDetail.DomainInfoDetailKeys_State.Deleting || domainDetail.State == DomainInfoDetail.DomainInfoDetailKeys_State.Deleted)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Accepts only non-empty names made of ASCII letters, digits and the symbols ! # $ % &amp;
        /// @ . ' * + / = ? ^ _ ` { | } ~ -. A space, a letter such as ä, or an empty name fails and
        /// throws with code 1000.
        /// </summary>
        public static void CheckDomainNameLetters(DomainInfoDetail domainInfoDetail)
        {
            if (String.IsNullOrEmpty(domainInfoDetail.DomainName) || System.Text.RegularExpressions.Regex.IsMatch(domainInfoDetail.DomainName, @"^[a-zA-Z0-9!#$%&@.'*+/=?^_`{|}~-]+$") == false)
            {
                throw new DomainException(NOT_UNIQUE_EXC, "StoreRules: Domain name contains unsupported letters.");
            }
        }

        /// <summary>
        /// Looks for domains whose DomainName equals the given name and throws code 1000 unless
        /// none is found. isUnique starts false, so a null or empty name skips the query and also
        /// ends in the not-unique exception.
        /// </summary>
        public async static Task CheckDomainNameUniqueness(DomainInfoDetail domainInfoDetail, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isUnique = false;

            if (!String.IsNullOrEmpty(domainInfoDetail.DomainName))
            {
                Dictionary<String, String> diDataFilter = new Dictionary<string, string>();
                // Filter keys are the type name, a dot and the key name, for example
                // "DomainInfoDetail.DomainName". Every filter in this class follows the same
                // pattern.
                diDataFilter.Add("DomainInfoDetail." + DomainInfoDetail.DomainInfoDetailKeys.DomainName.ToString(), domainInfoDetail.DomainName);
                List<DomainInfoDetail> domainInfoDetailList = await StoreProvider.GetProvider().GetStore().GetDomainInfoDetailAsync(
                    filterMainKey: null,
                    filter: diDataFilter, sortOrder: null, collectionLimit: null, offset: null,
                    transactionName: transactionName,
                    auditMessageCtx: null);

                // A null result counts the same as an empty list, meaning the name is free.
                if (domainInfoDetailList == null || domainInfoDetailList.Count == 0)
                {
                    isUnique = true;
                }
            }

            if (!isUnique)
            {
                throw new DomainException(NOT_UNIQUE_EXC, "StoreRules: Domain name is not unique");
            }
        }

        /// <summary>
        /// The check covers only the contact's owning domain. A missing owner domain is rejected
        /// first with PropertyValidationFailed, before the name is looked at.
        /// </summary>
        public async static Task CheckContactNameUniqueness(ContactInfo contactInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (contactInfo.OwnerContext_Domain == Guid.Empty)
            {
                throw new DomainException(DomainExceptionType.PropertyValidationFailed, "Internal error: contact has't set domain owner context");
            }

            bool isUnique = false;

            // Every contact of the domain is loaded and scanned in memory. Names are compared with
            // InvariantCultureIgnoreCase, so "Sales" and "SALES" collide. A null or empty name
            // leaves isUnique false and throws code 1000.
            if (!String.IsNullOrEmpty(contactInfo.Name))
            {
                // Filter contact collection by contactInfo.OwnerContext_Domain and name
                ContactInfo originalContactInfo = (await StoreProvider.GetProvider().GetStore().GetContactInfoAsync(contactInfo.OwnerContext_Domain, transactionName, null)).
                    FirstOrDefault(x => x.Name.Equals (contactInfo.Name, StringComparison.InvariantCultureIgnoreCase));

                // If no contact with the same name, we know that contact is unique
                if (originalContactInfo == null)
                {
                    isUnique = true;
                }
            }

            // If name is not unique, throw exception
            if (!isUnique)
            {
                throw new DomainException(NOT_UNIQUE_EXC, "StoreRules: Contact name is not unique");
            }
        }
        #endregion // Domain rules

        #region Contact rules
        /// <summary>
        /// This method takes contact object and reads original contact object from Store
        /// </summary>
        /// <param name="contactInfo"></param>
        /// <returns></returns>
        public async static Task<ContactInfo> GetContactInfoOriginal(ContactInfo contactInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            //In the first step check if very important context is set -> contact.Guid and ownerDomain
            if (contactInfo.OwnerContext_Domain == Guid.Empty || contactInfo.Guid == null)
            {
                // Both values are needed because the lookup loads the domain's contacts first and
                // then picks one by Guid.
                throw new DomainException(DomainExceptionType.PropertyValidationFailed, "Internal error: contact hasn't set domain owner context or guid");
            }

            // Filter contact collection by contactInfo.OwnerContext_Domain and GUID and determine original contact
            ContactInfo originalContactInfo = (await Store.GetInstance().GetContactInfoAsync(contactInfo.OwnerContext_Domain, transactionName, auditMessageCtx)).
                FirstOrDefault(x => x.Guid == contactInfo.Guid);

            // Null when no contact in that domain has the Guid, so callers must handle a missing
            // original.
            return originalContactInfo;
        }


        /// <summary>
        /// This method takes contact data object and reads original contact data object from Store (Contact --> ContactData)
        /// </summary>
        /// <param name="contactInfoData"></param>
        /// <returns></returns>
        public async static Task<ContactInfoData> GetContactInfoDataOriginal(ContactInfoData contactInfoData, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            //In the first step check if very important context is set -> contact.Guid and ownerDomain
            if (contactInfoData.OwnerContext_Domain == Guid.Empty || contactInfoData.Guid == null)
            {
                // The same precondition as for contacts: without an owner domain and a Guid there
                // is nothing to look up.
                throw new DomainException(DomainExceptionType.PropertyValidationFailed, "Internal error: contactData has't set domain owner context or guid");
            }

            // Filter contact collection by contactInfo.OwnerContext_Domain and GUID and determine original contact
            ContactInfoData originalContactInfoData = (await Store.GetInstance().GetContactInfoAsync(contactInfoData.OwnerContext_Domain, transactionName, auditMessageCtx)).
                SelectMany(x => x.ContactDetail).
                FirstOrDefault(x => x.Guid == contactInfoData.Guid);

            // Searches the ContactDetail entries of every contact in the domain, so the match is
            // by data Guid whichever contact holds it. Returns null when none matches.
            return originalContactInfoData;
        }
        #endregion //Contact rules

        #region Address rules
        /// <summary>
        /// This method takes address object and reads original address object from Store
        /// </summary>
        /// <param name="addressInfo"></param>
        /// <returns></returns>
        public async static Task<AddressInfo> GetAddressInfoOriginal(AddressInfo addressInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            //In the first step check if very important context is set -> address.Guid and ownerDomain
            if (addressInfo.OwnerContext_Domain == Guid.Empty || addressInfo.Guid == null)
            {
                // Address lookup is by owner domain first, so both the domain and the Guid must be
                // present.
                throw new DomainException(DomainExceptionType.PropertyValidationFailed, "Internal error: Address hasn't set domain owner context or guid");
            }

            // Filter address collection by addressInfo.OwnerContext_Domain and GUID and determine original address
            AddressInfo originalAddressInfo = (await Store.GetInstance().GetAddressInfoAsync(addressInfo.OwnerContext_Domain, transactionName, auditMessageCtx)).
                FirstOrDefault(x => x.Guid == addressInfo.Guid);

            // Null when no address of the domain carries that Guid.
            return originalAddressInfo;
        }
        #endregion //Address rules

        #region SystemLimit rules
        /// <summary>
        /// This method checks if SystemLimit(identified with key) has lower "use" value then "limit" value.
        /// 1) 
        ///    i) If yes then this function returns SUCCESS
        ///    ii) If not then this function returns exception LIMIT_EXCEEDER
        /// 2) if SystemLimit doesn't exist return exception "NOT_FOUND"
        /// </summary>
        /// <param name="limitKey"></param>
        public static async Task CheckSystemLimits(SystemLimitation.SystemLimitationKeys_Key limitKey, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Both the configured limits and the used counts are read under the same transaction
            // name before any comparison.
            List<SystemLimitation> limits = await Store.GetInstance().GetSystemLimitationsAsync(transactionName, auditMessageCtx);
            List<SystemLimitation> limits_used = await Store.GetInstance().GetSystemLimitations_UsedAsync(limitKey, transactionName, auditMessageCtx);

            // Only the entry whose Key equals limitKey matters. If the configured list has none,
            // the call fails as a validation error, not as an exceeded limit.
            SystemLimitation limitsList = limits.FirstOrDefault(x => x.Key == limitKey);
            if (limitsList == null)
            {
                throw new DomainException(DomainExceptionType.PropertyValidationFailed, "Internal error: SystemLimit not found");
            }

            // A null limit becomes 0 here but does not take the "limit = 0" branch, because a null
            // nullable int is not equal to 0. It falls through, any usage compares as used >= 0,
            // and DomainLimitExceeded is thrown without the suffix.
            int limitValue = limitsList.ValueAsInt ?? 0;
            // An explicit 0 means nothing of this kind is allowed. The message adds "(limit = 0)"
            // to tell this case apart from a used-up limit.
            if (limitsList.ValueAsInt == 0)
            {
                throw new DomainException(DomainExceptionType.DomainLimitExceeded, limitKey.ToString() + " (limit = 0)");
            }
            else
            {
                SystemLimitation used_limit = limits_used.FirstOrDefault(x => x.Key == limitKey);
                // A missing or null used entry counts as 0 used.
                int used_value = 0;

                if (used_limit != null)
                {
                    used_value = used_limit.ValueAsInt ?? 0;
                }

                // Fails once usage has reached the limit. With limit 5, used 4 passes and used 5
                // throws, so a caller about to add one item is refused only when the limit is
                // already full.
                if (used_value >= limitValue)
                {
                    throw new DomainException(DomainExceptionType.DomainLimitExceeded, limitKey.ToString());
                }
            }
        }
        #endregion //SystemLimit rules

        #region DomainLimit rules
        /// <summary>
        /// This method checks if DomainCountLimit(identified with key) has lower "use" value then "limit" value.
        /// 1) 
        ///    i) If yes then this function returns SUCCESS
        ///    ii) If not then this function returns exception LIMIT_EXCEEDER
        /// 2) if DomainCountLimit doesn't exist return exception "NOT_FOUND"
        /// </summary>
        /// <param name="domainGuid"></param>
        /// <param name="limitKey"></param>
        public static async Task CheckDomainLimits(
            Guid domainGuid,
            DomainLimitation.DomainLimitationsKeys_Key limitKey,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            // Rejected before any store access, because both store reads are keyed by the domain.
            if (domainGuid == Guid.Empty)
            {
                throw new DomainException(DomainExceptionType.PropertyValidationFailed, "DomainGuid is emty");
            }

            // Configured domain limits and the used value for this key are both read under the
            // caller's transaction name.
            List<DomainLimitation> limits = await Store.GetInstance().GetDomainLimitationsAsync(domainGuid, transactionName, auditMessageCtx);
            List<DomainLimitation> limits_used = await Store.GetInstance().GetDomainLimitation_UsedAsync(domainGuid, limitKey, transactionName, auditMessageCtx);

            // A domain without a configured entry for limitKey fails with PropertyValidationFailed
            // rather than with a limit error.
            DomainLimitation limitsList = limits.FirstOrDefault(x => x.Key == limitKey);
            if (limitsList == null)
            {
                throw new DomainException(DomainExceptionType.PropertyValidationFailed, "Internal error: Limit not found");
            }

            // As with system limits, an explicit 0 throws with "(limit = 0)". A null value becomes
            // 0 and is then refused by the used >= 0 comparison.
            int limitValue = limitsList.ValueAsInt ?? 0;
            if (limitsList.ValueAsInt == 0)
            {
                throw new DomainException(DomainExceptionType.DomainLimitExceeded, limitKey.ToString() + " (limit = 0)");
            }
            else
            {
                DomainLimitation used_limit = limits_used.FirstOrDefault(x => x.Key == limitKey);
                int used_value = 0;

                if (used_limit != null)
                {
                    used_value = used_limit.ValueAsInt ?? 0;
                }

                // With limit 10, used 9 passes and used 10 throws DomainLimitExceeded with the key
                // name as the message.
                if (used_value >= limitValue)
                {
                    throw new DomainException(DomainExceptionType.DomainLimitExceeded, limitKey.ToString());
                }
            }
        }
        #endregion //DomainLimit rules

        #region Helpers
        /// <summary>
        /// Opens its own transaction only when the store reports none under transactionName, which
        /// is the case for the timer's null, and then commits or rolls back itself. Inside an outer
        /// transaction, commit and rollback are left to that transaction's owner.
        /// </summary>
        private static async Task CheckAndPermanentlyDeleteOldDomains(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);

            if (isTransactionSet == false)
            {
                // Start transaction
                transactionName = "CheckAndPermanentlyDeleteOldDomains_" + Guid.NewGuid().ToString();
                StoreProvider.GetProvider().GetStore().StartTransaction(transactionName, doItLazily: false);
            }

            try
            {
                // One dictionary serves both passes. Only the state value is swapped, and the date
                // condition stays.
                string filterKeyState = "DomainInfoDetail." + DomainInfoDetail.DomainInfoDetailKeys.DomainState.ToString();
                Dictionary<String, String> filter = new Dictionary<string, string>();
                
                // Find values on Domains in state "Deleting" and then "Deleted" -> Like this we list only important columns
                filter.Add(
                    filterKeyState,
                    DomainInfoDetail.DomainInfoDetailKeys_State.Deleting.ToString());
                // The value "< timestamp" selects a StateSetDate earlier than this run's UTC now,
                // so every domain that entered the state before now qualifies, with no grace
                // period.
                filter.Add(
                    "DomainInfoDetail." + DomainInfoDetail.DomainInfoDetailKeys.DomainStateSetDate.ToString(),
                    String.Format("< {0}", DataModelHelpers.DateTimeFormat(DateTime.UtcNow, appendZ: true)));

                // First pass: domains in Deleting.
                await CheckAndPermanentlyDeleteOldDomains_InternalHelper_NeedTransaction(
                    filter,
                    transactionName,
                    auditMessageCtx);

                // The indexer overwrites the existing Deleting value. Calling Add again would
                // throw because the key already exists.
                filter[filterKeyState] = DomainInfoDetail.DomainInfoDetailKeys_State.Deleted.ToString();
                await CheckAndPermanentlyDeleteOldDomains_InternalHelper_NeedTransaction(
                    filter,
                    transactionName,
                    auditMessageCtx);

                // Commits only a transaction this method opened itself.
                if (isTransactionSet == false)
                {
                    StoreProvider.GetProvider().GetStore().CommitTransaction(transactionName);
                }
            }
            catch (Exception e)
            {
                // Rolls back only its own transaction. An outer one is left to its owner after the
                // rethrow.
                if (isTransactionSet == false)
                {
                    StoreProvider.GetProvider().GetStore().RollbackTransaction(transactionName);
                }

                Domain2TraceSource.Engine.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                    " >> RALROVO.Domain2 Server Exception: CheckAndPermanentlyDeleteOldDomains {0}",
                    e.ToString());
                Domain2TraceSource.Engine.Flush();

                // Rethrown so that the timer handler skips the remaining passes and logs the
                // failure again as Critical.
                throw e;
            }
        }

        /// <summary>
        /// Expects an open transaction under transactionName. The read, the audit rows and the
        /// deletes all use that name, so they share the caller's commit or rollback.
        /// </summary>
        private static async Task CheckAndPermanentlyDeleteOldDomains_InternalHelper_NeedTransaction(
            Dictionary<String, String> filter, 
            string transactionName, 
            AuditMessageCtx auditMessageCtx)
        {
            List<DomainInfoDetail> domainToDeleteList = await StoreProvider.GetProvider().GetStore().GetDomainInfoDetailAsync(
                filterMainKey: null,
                filter: filter,
                sortOrder: null, collectionLimit: null, offset: null,
                transactionName: transactionName,
                auditMessageCtx: null);

            foreach (DomainInfoDetail domain2delete in domainToDeleteList)
            {
                // The audit row is written before the delete, while the record still exists. It
                // carries the loaded domain as original data and no changed data.
                await StoreRules.InsertAuditDataMessageAsync(
                    auditMessageCtx: auditMessageCtx,
                    message: "Domain deleted",
                    transactionName: transactionName,
                    orig: domain2delete,
                    change: null,
                    origs: null,
                    changes: null,
                    operResultType: DomainExceptionType.Success,
                    doItLazily: false);

                // Guid.Value throws if a loaded domain has no Guid.
                await StoreProvider.GetProvider().GetStore().DeleteDomainAsync(
                    domain2delete.Guid.Value, 
                    transactionName, 
                    null);

                // Called with the domain's Guid after each delete, before the caller commits.
                PermissionManager.RemoveUsersCachedData(domain2delete.Guid.Value);
            }
        }

        /// <summary>
        /// This method checks rools that should unable creation of new user
        /// </summary>
        /// <param name="domainGuid"></param>
        /// <param name="auditMessageCtx"></param>
        public async static Task CheckDomainIsReadyToCreateUser(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Takes the first domain returned for the Guid. An unknown Guid gives an empty list,
            // and [0] throws.
            DomainInfoDetail domainToDeleteDetails = (await Store.GetInstance().GetDomainInfoDetailAsync(domainGuid, null, null, null, null, transactionName, null))[0];

            // A Corrupted domain is accepted only under the RepairCreateUser permission context.
            // The context is read only when the state is Corrupted, so auditMessageCtx must be
            // non-null in that case. Any other context falls through to the Ready check and fails.
            if (domainToDeleteDetails.State == DomainInfoDetail.DomainInfoDetailKeys_State.Corrupted && auditMessageCtx.PermCtx == PermissionDataKeys.PermissionContext.RepairCreateUser)
            {
                // For unit tests we need to have ability to create user for domain in state "Corrupted", because 2-phase commit isn't supported in MariaDB store provider.
                return;
            }

            // Every state other than Ready, including Deleting, is refused with
            // DomainNotInCorrectState, and the message names the state.
            if (domainToDeleteDetails.State != DomainInfoDetail.DomainInfoDetailKeys_State.Ready)
            {
                throw new DomainException(DomainExceptionType.DomainNotInCorrectState, "Domain isn't ready to create user, state = " + domainToDeleteDetails.State.ToString());
            }
        }

        /// <summary>
        /// Convenience overload that gathers the single and the multiple original and changed
        /// models into two lists and forwards one AuditMessage. Its isMarkToLog only brackets the
        /// call with markers 0 and 1, because the inner overload is always called with tracing off.
        /// </summary>
        public async static Task InsertAuditDataMessageAsync(
            AuditMessageCtx auditMessageCtx,
            String message,
            string transactionName,
            IKVData orig = null,
            IKVData change = null,
            IEnumerable<IKVData> origs = null,
            IEnumerable<IKVData> changes = null,
            DomainExceptionType operResultType = DomainExceptionType.Success,
            bool doItLazily = false,
            bool isMarkToLog = false,
            string markToLog = null)
        {
            if (isMarkToLog)
            {
                Domain2TraceSource.Engine.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                    " >> DEBUG Iadm 0 ({0})",
                    markToLog);
            }

            // orig goes first, then origs. Either may be null, and if all are null the list stays
            // empty, so GetLogData leaves out the OrigData section.
            List<IKVData> origsList = new List<IKVData>();
            if (orig != null)
            {
                origsList.Add(orig);
            }
            if (origs != null)
            {
                origsList.AddRange(origs);
            }

            List<IKVData> changesList = new List<IKVData>();
            if (change != null)
            {
                changesList.Add(change);
            }
            if (changes != null)
            {
                changesList.AddRange(changes);
            }

            // OperationResult is always a DomainException built from operResultType, Success by
            // default. Its ExceptionFullString becomes the LogInfo result text.
            await StoreRules.InsertAuditDataMessageAsync(
                new AuditMessage(auditMessageCtx)
                {
                    Changed = changesList,
                    Orig = origsList,
                    Message = message,
                    OperationResult = new DomainException(operResultType),
                },
                transactionName,
                doItLazily,
                false,
                null);

            if (isMarkToLog)
            {
                Domain2TraceSource.Engine.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                    " >> DEBUG Iadm 1 ({0})",
                    markToLog);
            }
        }

        /// <summary>
        /// A null auditMessage is ignored without error. A message without a context throws
        /// InvalidOperation, because every LogInfo field below is read from that context.
        /// </summary>
        public static async Task InsertAuditDataMessageAsync(AuditMessage auditMessage, string transactionName, bool doItLazily, bool isMarkToLog = false, string markToLog = null)
        {
            if (isMarkToLog)
            {
                Domain2TraceSource.Engine.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                    " >> DEBUG Iadm 10 ({0})",
                    markToLog);
            }

            if (auditMessage != null)
            {
                // The context supplies IdTimestamp, user Guid, application and permission context.
                // GetScope, GetType and GetLogData derive scope, operation type and data text from
                // it, and LogTime is this moment in UTC.
                if (auditMessage.AuditMessageCtx == null)
                {
                    throw new DomainException(DomainExceptionType.InvalidOperation, "Audit internal error: auditMessage and auditMessageCtx can't be null");
                }

                // LogInfo will be added
                LogInfo logInfo = new LogInfo()
                {
                    IdTimestamp = auditMessage.AuditMessageCtx.Id,
                    User = auditMessage.AuditMessageCtx.AuthUser == null ? (Guid?)null : auditMessage.AuditMessageCtx.AuthUser.Guid,
                    Application = auditMessage.AuditMessageCtx.App,
                    OperationScope = StoreRules.GetScope(auditMessage.AuditMessageCtx.PermCtx),
                    OperationScopeDetail = auditMessage.AuditMessageCtx.PermCtx == null ? "" : auditMessage.AuditMessageCtx.PermCtx.ToString(),
                    OperationType = StoreRules.GetType(auditMessage),
                    OperationResult = auditMessage.OperationResult != null ? auditMessage.OperationResult.ExceptionFullString : "",
                    LogTime = DateTime.UtcNow,
                    LogData = StoreRules.GetLogData(auditMessage),
                };

                if (isMarkToLog)
                {
                    Domain2TraceSource.Engine.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        System.Threading.Thread.CurrentThread.ManagedThreadId,
                        " >> DEBUG Iadm 11 ({0})",
                        markToLog);
                }

                // Inserts one LogInfo row under transactionName. doItLazily and the trace markers
                // are passed to the store unchanged.
                await Store.GetInstance().InsertLogInfoAsync(
                    logInfo,
                    transactionName,
                    auditMessage.AuditMessageCtx,
                    doItLazily,
                    isMarkToLog,
                    markToLog);

                if (isMarkToLog)
                {
                    Domain2TraceSource.Engine.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        System.Threading.Thread.CurrentThread.ManagedThreadId,
                        " >> DEBUG Iadm 12 ({0})",
                        markToLog);
                }
            }
        }

        /// <summary>
        /// Builds the LogData text from up to five labelled sections: AuthUser, PermType, OrigData,
        /// ChangedData and OtherData, in that order. Sections are separated by Environment.NewLine,
        /// a newline is written only when text precedes it, and empty sections are skipped.
        /// </summary>
        private static String GetLogData(AuditMessage auditMessage)
        {
            StringBuilder sb = new StringBuilder();

            if (auditMessage.AuditMessageCtx.AuthUser != null)
            {
                // The authenticated user is written as the FullyQualifiedName from its
                // UserInfoBaseData, which must be loaded on that user object.
                sb.AppendFormat("AuthUser:{0}", auditMessage.AuditMessageCtx.AuthUser == null ? "" : auditMessage.AuditMessageCtx.AuthUser.UserInfoBaseData.FullyQualifiedName);
            }

            if (auditMessage.AuditMessageCtx.PermType != null)
            {
                if (sb.Length > 0)
                {
                    sb.Append(Environment.NewLine);
                }

                sb.AppendFormat("PermType:{0}", auditMessage.AuditMessageCtx.PermType);
            }

            // An empty or null model list renders as String.Empty, and the section is skipped.
            string origModel = StoreRules.GetKVModelAsString(auditMessage.Orig);
            if (!String.IsNullOrEmpty(origModel))
            {
                if (sb.Length > 0)
                {
                    sb.Append(Environment.NewLine);
                }

                sb.AppendFormat("OrigData:{0}", origModel);
            }

            string changedModel = StoreRules.GetKVModelAsString(auditMessage.Changed);
            if (!String.IsNullOrEmpty(changedModel))
            {
                if (sb.Length > 0)
                {
                    sb.Append(Environment.NewLine);
                }

                sb.AppendFormat("ChangedData:{0}", changedModel);
            }

            // OtherData joins the message and the context message with a hyphen only when both are
            // present. "Domain deleted" with "ctx" gives "OtherData:Domain deleted-ctx", and
            // "Domain deleted" alone gives "OtherData:Domain deleted".
            if (!String.IsNullOrEmpty(auditMessage.Message) || !String.IsNullOrEmpty(auditMessage.AuditMessageCtx.Message))
            {
                if (sb.Length > 0)
                {
                    sb.Append(Environment.NewLine);
                }

                sb.AppendFormat("OtherData:{0}{1}{2}", auditMessage.Message, !String.IsNullOrEmpty(auditMessage.Message) && !String.IsNullOrEmpty(auditMessage.AuditMessageCtx.Message) ? "-" : "", auditMessage.AuditMessageCtx.Message);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The request-start and response-finish markers are checked first. Otherwise the
        /// permission type, with its SELF variant stripped, is matched by name to an operation
        /// type, and anything absent or unmatched becomes Unknown.
        /// </summary>
        private static LogInfo.LogInfoKeys_OperationType GetType(AuditMessage auditMessage)
        {
            if (auditMessage.Is_START_RECEIVE_REQUEST)
            {
                return LogInfo.LogInfoKeys_OperationType.START_RECEIVE_REQUEST;
            }
            else if (auditMessage.Is_FINISH_SEND_RESPONSE)
            {
                return LogInfo.LogInfoKeys_OperationType.FINISH_SEND_RESPONSE;
            }
            else
            {
                LogInfo.LogInfoKeys_OperationType resType = default(LogInfo.LogInfoKeys_OperationType);
                if (auditMessage.AuditMessageCtx.PermType != null)
                {
                    // Parsing goes through the enum member's name text, so it succeeds only where
                    // both enums share a member name. A permission whose stripped name is Create
                    // would give OperationType Create.
                    if (DataModelHelpers.TryParseEnum(PermissionHelpers.GetPermissionWithoutSELF(auditMessage.AuditMessageCtx.PermType.Value).ToString(), out resType))
                    {
                        return resType;
                    }
                }

                return LogInfo.LogInfoKeys_OperationType.Unknown;
            }
        }

        /// <summary>
        /// Renders each model as TypeName&lt;{...}&gt; on its own line. For example, a GroupInfo
        /// with a string Name and a nested pair list Sub renders as
        /// GroupInfo&lt;{Name:abc,Sub:{Code:x}}&gt;.
        /// </summary>
        private static String GetKVModelAsString(List<IKVData> models)
        {
            if (models != null && models.Count > 0)
            {
                StringBuilder sb = new StringBuilder();

                foreach (IKVData model in models)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(Environment.NewLine);
                    }

                    sb.Append(model.GetType().Name).Append('<');
                    // The result of GetKVData(false) is cast to a list of string/object pairs, and
                    // any other concrete type throws InvalidCastException.
                    StoreRules.GetKVModelAsStringInternal((List<KeyValuePair<String, object>>)model.GetKVData(false), sb);
                    sb.Append('>');
                }

                return sb.ToString();
            }

            return String.Empty;
        }

        /// <summary>
        /// Writes one key/value list as {key:value,...}, calling itself for nested lists.
        /// </summary>
        private static void GetKVModelAsStringInternal(List<KeyValuePair<String, object>> kvData, StringBuilder sb)
        {
            sb.Append('{');

            bool isFirst = true;
            foreach (KeyValuePair<String, object> kv in kvData)
            {
                if (!isFirst)
                {
                    sb.Append(',');
                }
                isFirst = false;

                sb.Append(kv.Key).Append(':');

                // Renders only strings, nested pair lists, and lists or arrays of pair lists. Any
                // other value, such as a number or a date, leaves just "key:" with nothing after
                // the colon.
                if (kv.Value is String)
                {
                    sb.Append(kv.Value.ToString());
                }
                else if (kv.Value is List<KeyValuePair<String, object>>)
                {
                    StoreRules.GetKVModelAsStringInternal((List<KeyValuePair<String, object>>)kv.Value, sb);
                }
                else if (kv.Value is List<List<KeyValuePair<String, object>>> || kv.Value is List<KeyValuePair<String, object>>[])
                {
                    // The list-of-lists form and the array form are both read through one
                    // IEnumerable, so a single loop renders either as [{...},{...}].
                    IEnumerable<List<KeyValuePair<String, object>>> l = kv.Value as List<List<KeyValuePair<String, object>>>;
                    if (l == null)
                    {
                        l = kv.Value as List<KeyValuePair<String, object>>[];
                    }
                    sb.Append('[');

                    // Count() and ElementAt(i) go through the IEnumerable view. For a List or an
                    // array, LINQ resolves them through the indexer rather than by walking the
                    // sequence.
                    for (int i = 0; i < l.Count(); i++)
                    {
                        if (i > 0)
                        {
                            sb.Append(',');
                        }

                        StoreRules.GetKVModelAsStringInternal(l.ElementAt(i), sb);
                    }

                    sb.Append(']');
                }
            }

            sb.Append('}');
        }

        /// <summary>
        /// Maps the permission context to a log section. User, admin, events and scheduler contexts
        /// map to DomainSection, group contexts to GroupSection, public-part contexts to
        /// DomainPublicSection, and system-service contexts to SystemManagementSection. Null and
        /// any unlisted context, such as RepairCreateUser, stay Unknown.
        /// </summary>
        private static LogInfo.LogInfoKeys_OperationScope GetScope(PermissionDataKeys.PermissionContext? ctx)
        {
            LogInfo.LogInfoKeys_OperationScope resultScope = LogInfo.LogInfoKeys_OperationScope.Unknown;
            if (ctx != null)
            {
                switch (ctx)
                {
                    case PermissionDataKeys.PermissionContext.User:
                    case PermissionDataKeys.PermissionContext.UserLS:
                    case PermissionDataKeys.PermissionContext.UserLSMetadata:
                    case PermissionDataKeys.PermissionContext.UserCredential:
                    case PermissionDataKeys.PermissionContext.UserCredentialLS:
                    case PermissionDataKeys.PermissionContext.AdminService:
                    case PermissionDataKeys.PermissionContext.UsersManagement:
                    case PermissionDataKeys.PermissionContext.User_UserDataLimitation:
                    case PermissionDataKeys.PermissionContext.UserLS_UserDataLimitation:
                    case PermissionDataKeys.PermissionContext.UserLSMetadata_UserDataLimitation:
                    case PermissionDataKeys.PermissionContext.UserCredential_UserDataLimitation:
                    case PermissionDataKeys.PermissionContext.UserCredentialLS_UserDataLimitation:
                    case PermissionDataKeys.PermissionContext.EventsService:
                    case PermissionDataKeys.PermissionContext.SchedulerService:
                        resultScope = LogInfo.LogInfoKeys_OperationScope.DomainSection;
                        break;
                    case PermissionDataKeys.PermissionContext.Group:
                    case PermissionDataKeys.PermissionContext.GroupLS:
                    case PermissionDataKeys.PermissionContext.GroupLSCredentialMapping:
                    case PermissionDataKeys.PermissionContext.SystemGroup:
                    case PermissionDataKeys.PermissionContext.SystemGroupLS:
                    case PermissionDataKeys.PermissionContext.SystemGroupLSCredentialMapping:
                        resultScope = LogInfo.LogInfoKeys_OperationScope.GroupSection;
                        break;
                    case PermissionDataKeys.PermissionContext.PublicPart_CreateNewDomain:
                    case PermissionDataKeys.PermissionContext.PublicPart_CheckDomainNameUniqueness:
                    case PermissionDataKeys.PermissionContext.PublicPart_CheckLoginNameUniqueness:
                    case PermissionDataKeys.PermissionContext.PublicPart_GetDomainDetail:
                    case PermissionDataKeys.PermissionContext.PublicPart_GetSystemLimitations:
                    case PermissionDataKeys.PermissionContext.PublicPart_CreateNewUser:
                        resultScope = LogInfo.LogInfoKeys_OperationScope.DomainPublicSection;
                        break;
                    case PermissionDataKeys.PermissionContext.SystemServices:
                    case PermissionDataKeys.PermissionContext.SystemServices_StatisticsService:
                    case PermissionDataKeys.PermissionContext.SystemServices_SwitchProvider:
                    case PermissionDataKeys.PermissionContext.SystemServices_TestingService:
                        resultScope = LogInfo.LogInfoKeys_OperationScope.SystemManagementSection;
                        break;
                }
            }

            return resultScope;
        }

        /// <summary>
        /// Check if Log table should be cleared and if yes then do it.
        /// </summary>
        internal async static Task ClearOldLogRecordsIfNeededAsync(string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily, bool isMarkToLog = false, string markToLog = null)
        {
            // Every call counts, but only one call in 10,001 clears. Calls 1 to 10,000 return at
            // once, and the 10,001st resets the counter to 0 and runs the clear.
            m_ClearOldLogRecordsIfNeeded_counter++;
            if (m_ClearOldLogRecordsIfNeeded_counter > 10000)
            {
                m_ClearOldLogRecordsIfNeeded_counter = 0;

                List<LogInfo.LogInfoKeys_OperationType> operationTypes = new List<LogInfo.LogInfoKeys_OperationType>();
                operationTypes.Add(LogInfo.LogInfoKeys_OperationType.START_RECEIVE_REQUEST);
                operationTypes.Add(LogInfo.LogInfoKeys_OperationType.FINISH_SEND_RESPONSE);
                operationTypes.Add(LogInfo.LogInfoKeys_OperationType.Create);
                operationTypes.Add(LogInfo.LogInfoKeys_OperationType.Update);
                operationTypes.Add(LogInfo.LogInfoKeys_OperationType.Delete);

                // Removes records older than ten days before the current UTC time, and only of the
                // five operation types listed. Rows of other types, such as Unknown, are not
                // passed to the store.
                DateTime dateTimeBorder = DateTime.UtcNow.AddDays(-10);

                await Store.GetInstance().ClearOldLogRecordsAsync(dateTimeBorder, operationTypes, null, transactionName, auditMessageCtx, doItLazily, isMarkToLog, markToLog);
            }
        }
        #endregion //Domain helpers

        #region Group rules
        /// <summary>
        /// True unless the group's detail is marked generic. A null IsGeneric counts as deletable,
        /// because only true blocks. An unknown Guid makes [0] throw.
        /// </summary>
        public static async Task<bool> CanDeleteGroup(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            GroupInfo groupInfo = (await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(
                null,
                groupGuid, null, null, null, null,
                false, false, false, false,
                transactionName,
                null))[0];

            if (groupInfo.GroupDetail.IsGeneric == true)
                return false;
            else
                return true;
        }

        /// <summary>
        /// True only for groups in DeleteLater; any other state gives false.
        /// </summary>
        public static async Task<bool> PermanentlyDeleteGroupOrUpdateStateOnly(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            GroupInfo groupInfo = (await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(
                null,
                groupGuid, null, null, null, null,
                false, false, false, false,
                transactionName,
                null))[0];

            if (groupInfo.GroupDetail.State == GroupDetail.GroupDetailKeys_State.DeleteLater)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Uses the same character rule as domain names, but a null GroupDetail skips the check
        /// entirely, and a failure throws code 1010.
        /// </summary>
        public static void CheckGroupNameLetters(GroupInfo groupInfo)
        {
            if (groupInfo.GroupDetail != null)
            {
                if (String.IsNullOrEmpty(groupInfo.GroupDetail.Name) || System.Text.RegularExpressions.Regex.IsMatch(groupInfo.GroupDetail.Name, @"^[a-zA-Z0-9!#$%&@.'*+/=?^_`{|}~-]+$") == false)
                {
                    throw new DomainException(BAD_LETTERS, "StoreRules: User login contains unsupported letters.");
                }
            }
        }

        /// <summary>
        /// Works out the owning domain and then calls the name-based overload. A null detail or an
        /// empty name skips the check here, whereas the name-based overload treats an empty name as
        /// not unique.
        /// </summary>
        public async static Task CheckGroupNameUniqueness(GroupInfo groupInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (groupInfo.GroupDetail != null && !String.IsNullOrEmpty(groupInfo.GroupDetail.Name))
            {
                Guid domainGuid = groupInfo.OwnerContext_Domain;

                //If we don't have domain GUID, it means that group is just created (not stored in DB, not having domain context)

                // We will try to read object (from DB) directly using groupGuid
                if (domainGuid == Guid.Empty)
                {
                    // Looks for the domain in this order: OwnerContext_Domain, then
                    // DomainInfoRole.DomainInfo.Guid on the object, and only if both are missing a
                    // store read of the group by its own Guid. That group must exist and carry a
                    // DomainInfoRole.
                    domainGuid = groupInfo.DomainInfoRole != null && groupInfo.DomainInfoRole.DomainInfo != null && groupInfo.DomainInfoRole.DomainInfo.Guid != null ? 
                        groupInfo.DomainInfoRole.DomainInfo.Guid.Value : 
                        (await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(
                            null,
                            groupInfo.Guid,
                            null, null, null, null,
                            false, true, false, false,
                            transactionName,
                            null))[0].DomainInfoRole.DomainInfo.Guid.Value;
                }

                await CheckGroupNameUniqueness(groupInfo.GroupDetail.Name, domainGuid, transactionName, auditMessageCtx);
            }
        }

        /// <summary>
        /// Throws code 1000 if any group with exactly this name exists, either in domainGuid or,
        /// with the system-layer flag on, in any domain. A null or empty name also throws.
        /// </summary>
        public async static Task CheckGroupNameUniqueness(string groupName, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isUnique = false;

            if (!String.IsNullOrEmpty(groupName))
            {
                Guid? domainGuidForFilter = null;
                // With the flag on, domainGuidForFilter stays null, so the store query has no
                // domain restriction and the domainGuid argument has no effect.
                if (!m_IsLoginAndGroupNameUniqueOnSystemLayer)
                {
                    domainGuidForFilter = domainGuid;
                }

                Dictionary<String, String> groupDataFilter = new Dictionary<string, string>();
                groupDataFilter.Add("GroupDetail." + GroupDetail.GroupDetailKeys.Name.ToString(), groupName);
                List<GroupInfo> groupInfoList = await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(
                    domainGuidForFilter,
                    null,
                    groupDataFilter,
                    null, null, null,
                    false, false, false, false,
                    transactionName,
                    null);

                if (groupInfoList == null || groupInfoList.Count == 0)
                {
                    isUnique = true;
                }
            }

            if (!isUnique)
            {
                throw new DomainException(NOT_UNIQUE_EXC, "StoreRules: GroupDetail.Name is not unique in domain");
            }
        }

        /// <summary>
        /// True if group is among the first items of the tuples the store returns for parentGroup.
        /// The second tuple item is not examined.
        /// </summary>
        public async static Task<bool> CheckGroupInGroup(Guid group, Guid parentGroup, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            return (await Store.GetInstance().GetGroupGroupsAsync(parentGroup, transactionName, null)).Select(x => x.Item1).Contains(group);
        }

        public async static Task<bool> CheckCircularReferencesInGroup(Guid group, Guid? parentGroup, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            return await Task.FromResult(false);
        }

        public async static Task<bool> CheckCircularReferencesInGroup(GroupInfo groupInfo, GroupInfo parentGroup, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Uses the same transaction handling as the domain clean-up but runs a single pass: groups
        /// in DeleteLater whose StateSetDate is before now are audited and deleted one by one.
        /// </summary>
        private static async Task CheckAndPermanentlyDeleteOldGroups(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);

            if (isTransactionSet == false)
            {
                // Start transaction
                transactionName = "CheckAndPermanentlyDeleteOldGroups_" + Guid.NewGuid().ToString();
                StoreProvider.GetProvider().GetStore().StartTransaction(transactionName, doItLazily: false);
            }

            try
            {
                // Unlike the domain and user passes, the timestamp here is formatted with appendZ:
                // false.
                Dictionary<String, String> filter = new Dictionary<string, string>();

                // Find values on groups in state "DeleteLater" -> Like this we list only important columns
                filter.Add(
                    "GroupDetail." + GroupDetail.GroupDetailKeys.State.ToString(),
                    GroupDetail.GroupDetailKeys_State.DeleteLater.ToString());

                // Filter groups which can be deleted permanently
                filter.Add(
                    "GroupDetail." + GroupDetail.GroupDetailKeys.StateSetDate.ToString(),
                    String.Format("< {0}", DataModelHelpers.DateTimeFormat(DateTime.UtcNow, appendZ: false)));

                // A null first argument puts no domain restriction on the query, so DeleteLater
                // groups of every domain are collected.
                List<GroupInfo> groupToDeleteList = await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(
                    null,
                    null,
                    filter,
                    null, null, null,
                    false, false, false, false,
                    transactionName,
                    null);

                foreach (GroupInfo group2delete in groupToDeleteList)
                {
                    // The audit row comes first and the delete second, both under the same
                    // transaction name. Unlike for domains and users, no cache call follows the
                    // delete.
                    await StoreRules.InsertAuditDataMessageAsync(
                        auditMessageCtx: auditMessageCtx,
                        message: "Group deleted",
                        transactionName: transactionName,
                        orig: group2delete,
                        change: null,
                        origs: null,
                        changes: null,
                        operResultType: DomainExceptionType.Success,
                        doItLazily: false);

                    await StoreProvider.GetProvider().GetStore().DeleteGroupAsync(
                        group2delete.Guid.Value,
                        transactionName,
                        null);
                }

                // Commits only a transaction opened above.
                if (isTransactionSet == false)
                {
                    StoreProvider.GetProvider().GetStore().CommitTransaction(transactionName);
                }
            }
            catch (Exception e)
            {
                // Rolls back only its own transaction. An outer transaction is left to its owner.
                if (isTransactionSet == false)
                {
                    StoreProvider.GetProvider().GetStore().RollbackTransaction(transactionName);
                }

                Domain2TraceSource.Engine.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                    " >> RALROVO.Domain2 Server Exception: CheckAndPermanentlyDeleteOldGroups {0}",
                    e.ToString());
                Domain2TraceSource.Engine.Flush();

                // Rethrown so the timer handler stops this tick and traces the failure again as
                // Critical.
                throw e;
            }
        }
        #endregion Group rules


        #region UserPermission computation
        /// <summary>
        /// Computes user.PermissionInfo_Effective in place from four sources in turn: effective
        /// permissions of active parent groups, the user's existing effective list, own-domain and
        /// external-domain role defaults merged with the user's diff, and a final removal of
        /// duplicate admin entries. With test set, timings are recorded under keys ending in a
        /// random id, so that concurrent calls keep separate keys.
        /// </summary>
        public async static Task ComputeUserPermission(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx, bool test = false)
        {
            //I need to distinguish because I'm in race conditions in debug windows
            string tid = "__" + CallIdentifier.GetRandomString(); 

            // Prepare transaction
            bool isTransactionSet = false;
            
            // isTransactionSet is fixed to false, so the transactionName passed in is always
            // replaced by a fresh, lazily started transaction. That transaction is committed in
            // the outer finally.
            if (isTransactionSet == false)
            {
                transactionName = "ComputeUserPermission_" + Guid.NewGuid().ToString();
                Store.GetInstance().StartTransaction(transactionName, doItLazily: true);
            }

            try
            {
                if (test) TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.0" + tid);
                try
                {
                    // The diff list is loaded from the store only when the caller has not supplied
                    // one. An empty list counts as supplied.
                    if (user.PermissionInfo_Diff == null)
                    {
                        if (test) TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.1" + tid);

                        user.PermissionInfo_Diff = (await Store.GetInstance().GetUserInfoBaseAsync(null, (Guid)user.Guid, null, null, null, null,
                            false, false, false, readPermissionDiffList: true, transactionName: transactionName, auditMessageCtx: null))[0].PermissionInfo_Diff;

                        if (test) TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.1" + tid);
                    }

                    if (test) TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.2" + tid);

                    // Each parent group Guid comes with an optional date in Item2, which this
                    // method does not use.
                    List<Tuple<Guid, DateTime?>> groups = await Store.GetInstance().GetUserParentGroupsAsync(
                        userGuid: (Guid)user.Guid,
                        transactionName: transactionName,
                        auditMessageCtx: null);

                    if (test)
                    {
                        Domain2TraceSource.Engine.TraceEvent(
                            System.Diagnostics.TraceEventType.Information,
                            System.Threading.Thread.CurrentThread.ManagedThreadId,
                            "groups.Count=" + groups.Count.ToString());

                        TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.2" + tid);
                    }

                    if (test) TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.3" + tid);

                    // This is the most important object (accumulator), that represent level permission from one assigned group
                    List<PermissionInfo> LevelPermissionEff = new List<PermissionInfo>();

                    foreach (Tuple<Guid, DateTime?> groupInfoTupl in groups)
                    {
                        // Each group is reloaded with the first and third flags set. Only Active
                        // groups contribute, and the others are skipped without a trace.
                        GroupInfo groupInfo = (await Store.GetInstance().GetGroupInfoAsync(
                            null,
                            groupInfoTupl.Item1,
                            null, null, null, null,
                            true, false, true, false,
                            transactionName, null))[0];

                        // Each direct group starts its own recursion with a fresh visited list. A
                        // parent shared by two of the user's groups is therefore computed once for
                        // each of them, not once in total.
                        if (groupInfo.GroupDetail.State == GroupDetail.GroupDetailKeys_State.Active)
                        {
                            if (test)
                            {
                                Domain2TraceSource.Engine.TraceEvent(
                                    System.Diagnostics.TraceEventType.Information,
                                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                                    (groupInfo != null && groupInfo.GroupDetail != null ? groupInfo.GroupDetail.Name : "NULL"));

                                TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.3.1" + tid);
                            }
                            // This method recursively call itself with group parrents as parameter
                            // After this call we expect that effective permissions on the group level will be set
                            await ComputeGroupPermission(groupInfo, transactionName, auditMessageCtx, null, true);
                            if (test) TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.3.1" + tid);

                            if (test) TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.3.2" + tid);
                            // Groups of one level are merged as equals: the accumulated list is
                            // strong and this group's list weak. A NotAllowed in the new group
                            // replaces a matching entry already gathered, and every entry taken
                            // from the new group gets PropagableLimiting. For example, gathered
                            // Read/D1 Allowed plus new Read/D1 NotAllowed gives Read/D1 NotAllowed
                            // flagged PropagableLimiting.
                            LevelPermissionEff = MergePermissionsInternal(LevelPermissionEff, groupInfo.PermissionInfo_Effective, true, PermissionInfo.PermissionInfoKeys_Flag.PropagableLimiting);
                            if (test) TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.3.2" + tid);
                        }
                    }

                    if (test) TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.3" + tid);

                    // Next, the user's current effective list is strong and the group result weak,
                    // merged as different levels. On a Permission and Domain match the user's
                    // entry always wins, even over a group NotAllowed, and group-only entries are
                    // added with their flags unchanged.
                    if (test) TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.4" + tid);
                    // Merge two permissions "ownPermissions" + "groupPermissions" because of level permission is more important then group levels
                    user.PermissionInfo_Effective = MergePermissionsInternal(user.PermissionInfo_Effective, LevelPermissionEff, false, null);
                    if (test) TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.4" + tid);

                    // Find user Domain access permissions here!
                    // If flag is set then load all of user domains and compute eff permissions from all domains. Result return it in permission array
                    if (test) TimePerformance.GetInstance.Start("StoreRules.ComputeUserPermission.5" + tid);
                    // Merges own and external domain role defaults into the effective list and
                    // stamps the user as owner on every entry. Duplicate admin entries are
                    // filtered right after this step.
                    await ComputeUserEFFPermissionInternal(user, transactionName, auditMessageCtx);
                    if (test) TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.5" + tid);

                    // Filter system admin system rights if there are also domain admin system rights in effective permissions
                    FilterSysAdminPermissions(user.PermissionInfo_Effective);
                }
                finally
                {
                    if (test) TimePerformance.GetInstance.Stop("StoreRules.ComputeUserPermission.0" + tid);
                }
            }
            finally
            {
                // The commit runs from finally, so a failure part way through still commits the
                // transaction before the exception propagates.
                if (isTransactionSet == false)
                {
                    Store.GetInstance().CommitTransaction(transactionName);
                }
            }
        }

        /// <summary>
        /// Rewrites the user's diff list so it holds only the entries that differ from the role
        /// defaults of domainGuid. A null or empty diff is left untouched, and no store call is
        /// made.
        /// </summary>
        public async static Task ComputeUserDIFFPermision(UserInfoBase userInfo, Guid domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role domainRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Get permission Source ID and take only difference permission
            // Take ONLY permission from the source object which are defined by the admin        
            if (userInfo.PermissionInfo_Diff != null && userInfo.PermissionInfo_Diff.Count > 0)
            {
                // Get permission from whole domain. The question is what level of permission should be taken. The more specific one or the most general one??
                List<PermissionInfo> defaultPermissionDomainInfoRoles = await Store.GetInstance().GetRoleDefaultPermissionsAsync(domainGuid, domainRole, transactionName, null);
                // Entries of other domains are dropped from the result, so a user with diffs in
                // two domains keeps only those of domainGuid after this call.
                userInfo.PermissionInfo_Diff = ComputeDIFFPermision(userInfo.PermissionInfo_Diff, defaultPermissionDomainInfoRoles, domainGuid);
            }
        }
        /// <summary>
        /// Same reduction as for users, applied to the group's diff list against the role defaults
        /// of domainGuid.
        /// </summary>
        public async static Task ComputeGroupDIFFPermision(GroupInfo groupInfo, Guid domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role domainRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Get permission Source ID and take only difference permission
            // Take ONLY permission from the source object which are defined by the admin        
            if (groupInfo.PermissionInfo_Diff != null && groupInfo.PermissionInfo_Diff.Count > 0)
            {
                // Get permission from whole domain. The question is what level of permission should be taken. The more specific one or the most general one??
                List<PermissionInfo> defaultPermissionDomainInfoRoles = await Store.GetInstance().GetRoleDefaultPermissionsAsync(domainGuid, domainRole, transactionName, null);
                groupInfo.PermissionInfo_Diff = ComputeDIFFPermision(groupInfo.PermissionInfo_Diff, defaultPermissionDomainInfoRoles, domainGuid);
            }
        }

        /// <summary>
        /// This method computes just difference to default domain permission
        /// </summary>
        /// <param name="inputDiffPermList"></param>
        /// <param name="defaultPermList"></param>
        /// <param name="domainGuid"></param>
        private static List<PermissionInfo> ComputeDIFFPermision(
            List<PermissionInfo> inputDiffPermList,
            List<PermissionInfo> defaultPermList,
            Guid domainGuid)
        {
            // Walks the input once, and for each entry the first default with the same Permission
            // decides. Example for domain D: input Read Allowed and Write NotAllowed, against
            // defaults Read Allowed and Write Allowed, keeps only Write NotAllowed. An input
            // Delete with no default is kept as well.
            List<PermissionInfo> resultPermList = new List<PermissionInfo>();
            foreach (PermissionInfo userSubjectPermInfo in inputDiffPermList)
            {
                //
                // If domain isn't set, we set the relatet domain as default value
                //
                if (userSubjectPermInfo.Domain == null)
                {
                    // The missing domain is filled in on the input object itself, so the caller's
                    // instance keeps domainGuid even if the entry is left out of the result.
                    userSubjectPermInfo.Domain = domainGuid;
                }

                //
                // compare difference only on our domain
                //
                if (userSubjectPermInfo.Domain != null && userSubjectPermInfo.Domain == domainGuid)
                {
                    bool defaultPermOccurs = false;
                    //
                    // Difference is when permission definitions has been found
                    //
                    foreach (PermissionInfo defaultPermInfo in defaultPermList)
                    {
                        // Matching is on Permission alone, since the entry's domain already had to
                        // equal domainGuid.
                        if (defaultPermInfo.Permission == userSubjectPermInfo.Permission)
                        {
                            defaultPermOccurs = true;
                            //
                            // If States differs, show it as difference, otherwise ignore
                            //
                            if (defaultPermInfo.State != userSubjectPermInfo.State)
                            {
                                resultPermList.Add(userSubjectPermInfo);
                            }

                            break; //We can break for, because we have done all we need
                        }
                    }

                    // If not found then add that permission. 
                    if (!defaultPermOccurs)
                    {
                        resultPermList.Add(userSubjectPermInfo);
                    }
                }
            }

            return resultPermList;
        }

        /// <summary>
        /// Builds (domain, role) pairs, starting with the user's own domain and role and then each
        /// external domain the store lists for the user. The own role must be present, because
        /// Role.Value throws when it is null.
        /// </summary>
        private async static Task ComputeUserEFFPermissionInternal(UserInfoBase userInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Get DomainPermission is so creat list of all external domains on which user has access
            List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> userDomains = new List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>();

            userDomains.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(userInfo.OwnerContext_Domain, userInfo.DomainInfoRole.Role.Value));
            foreach (DomainInfoRole extDomainInfoRole in (await Store.GetInstance().GetUserExternalDomainsAsync((Guid)userInfo.Guid, transactionName)))
            {
                userDomains.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(extDomainInfoRole.OwnerContext_Domain, extDomainInfoRole.Role.Value));
            }

            // Now load all of Diff and Eff permission and compute resulted permission. 
            //    We can't do it directly with domainInfoRole.PermissionInfo, because this list contains also other types of permissions then Diff and Eff

            // Iterate over domain list
            List<PermissionInfo> diffPersmission = userInfo.PermissionInfo_Diff == null ? new List<PermissionInfo>() : userInfo.PermissionInfo_Diff;
            // Ensures the final merge has a strong list, so its result is a new list rather than
            // domainsPermissionEff itself.
            if (userInfo.PermissionInfo_Effective == null)
            {
                userInfo.PermissionInfo_Effective = new List<PermissionInfo>();
            }
            List<PermissionInfo> domainsPermissionEff = new List<PermissionInfo>();
            // Results of several domains are accumulated with earlier domains as the strong side.
            // An earlier entry keeps precedence unless a later domain brings the same Permission
            // and Domain as NotAllowed.
            foreach (Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> domainRole in userDomains)
            {
                // Get diff permission from specific group and
                List<PermissionInfo> diffPermissionDomain = diffPersmission.Where(x => x.Domain == domainRole.Item1).ToList();
                // Per domain, the user's diff entries for that domain are strong and the role
                // defaults weak, on the same level with flag None. A default marked NotAllowed
                // therefore overrides the user's diff, and every default taken gets flag None. For
                // example, diff Read/D1 Allowed against default Read/D1 NotAllowed yields Read/D1
                // NotAllowed.
                List<PermissionInfo> defaultPermissionDomain = await Store.GetInstance().GetRoleDefaultPermissionsAsync(domainRole.Item1, domainRole.Item2, transactionName);

                // Merge diff permission with default permission
                List<PermissionInfo> calculatedRolePerm = MergePermissionsInternal(diffPermissionDomain, defaultPermissionDomain, true, PermissionInfo.PermissionInfoKeys_Flag.None);

                // Merge now eff role permission with weakest permission group from another FOR cycle turn
                domainsPermissionEff = MergePermissionsInternal(domainsPermissionEff, calculatedRolePerm, true, null);
            }

            // Compute eff permission
            userInfo.PermissionInfo_Effective = MergePermissionsInternal(userInfo.PermissionInfo_Effective, domainsPermissionEff, true, null);

            // Set OwnerContext = user for resulted permission list
            foreach (PermissionInfo permInfo in userInfo.PermissionInfo_Effective)
            {
                // OwnerContext_User is copied from the user onto every effective entry, including
                // those that came from groups and from defaults.
                permInfo.OwnerContext_User = userInfo.OwnerContext_User;
            }
        }

        /// <summary>
        /// Compute group permission and put computed "effective permission" into group object. 
        /// The permission can be computed from assigned groups recursively. When some of the assigned groups 
        /// has't alredy been computed compute it (recursive call of method). 
        /// Using groupsComputed we detect and handle circular references
        /// </summary>
        /// <param name="group">Group object</param>
        /// <param name="transactionName">Kvstore transaction name</param>
        /// <param name="auditMessageCtx">audit context</param>
        /// <param name="groupsComputed">Helper parameter of method</param>
        /// <param name="putGroupIdToSourceId">Set group id as source id of effective permissions</param>
        public async static Task ComputeGroupPermission(GroupInfo group, string transactionName, AuditMessageCtx auditMessageCtx, List<Guid> groupsComputed = null, bool putGroupIdToSourceId = false)
        {
            // groupsComputed is shared by the whole recursion, so it marks every group visited
            // since the top call, not just those on the current path.
            if (groupsComputed == null)
            {
                // Initialize list for recursion check
                groupsComputed = new List<Guid>();
            }

            // A group already in the list is skipped with a warning, whether it was reached
            // through a real cycle or through a second path to the same parent. That instance
            // keeps whatever effective list it already carries, and a null list counts as empty in
            // the caller's merge.
            if (groupsComputed.Contains(group.Guid.Value))
            {
                // Circular reference is detected -> then we set only diff as final result (disable continue of chaining due to circular reference)
                Domain2TraceSource.Engine.TraceEvent(
                    System.Diagnostics.TraceEventType.Warning,
                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                    String.Format("Skip compuiting permission for group {0}, probably circulat reference found!!!!!", group.Guid.ToString()));
            }
            else
            {
                // The group is marked before its parents are visited, which stops a cycle A -> B
                // -> A at the second visit of A.
                groupsComputed.Add(group.Guid.Value);

                //First read group tree
                // This loop is exceuted when group doesn't have fully loaded parent groups or user permission
                if (group.ParentGroups == null || group.PermissionInfo_Diff == null)
                {
                    // We need to read entire group tree, because by deleting some groups we need to also delete all subgroups
                    // We set "true" for reading tree bottom and upper tree
                    GroupInfo groupInfoWithTree = (await Store.GetInstance().GetGroupInfoAsync(
                        null,
                        group.Guid.Value,
                        null, null, null, null,
                        true, false, true, false,
                        transactionName, null))[0];
                    // When either part is missing, parents and diff are both copied from a fresh
                    // read and overwritten, even if only one was null.
                    group.ParentGroups = groupInfoWithTree.ParentGroups;
                    group.PermissionInfo_Diff = groupInfoWithTree.PermissionInfo_Diff;
                }

                // Compute parent group's effective permission
                if (group.ParentGroups != null)
                {
                    // This is the most important object (accumulator), that represent level permission from one assigned group
                    List<PermissionInfo> LevelPermissionEff = new List<PermissionInfo>();

                    // Only Active parents count. Each is computed recursively first and then
                    // merged at one level, with PropagableLimiting on the entries taken from it.
                    // After the loop, the group's own effective list stays strong over that level
                    // result, merged as different levels, so the group's entries win on a match.
                    foreach (GroupInfo parentGroupInfo in group.ParentGroups)
                    {
                        if (parentGroupInfo.GroupDetail.State == GroupDetail.GroupDetailKeys_State.Active)
                        {
                            await ComputeGroupPermission(parentGroupInfo, transactionName, auditMessageCtx, groupsComputed, true);

                            // Merge current level permission we checked with parent group permission (just last one from this level of computation)
                            LevelPermissionEff = MergePermissionsInternal(LevelPermissionEff, parentGroupInfo.PermissionInfo_Effective, true, PermissionInfo.PermissionInfoKeys_Flag.PropagableLimiting);
                        }
                    }

                    // Compute eff permission
                    group.PermissionInfo_Effective = MergePermissionsInternal(group.PermissionInfo_Effective, LevelPermissionEff, false, null);
                }
                
                // Find Group Domain access permissions if flag was set and append result to Eff permission
                await ComputeGroupEFFPermissionInternal(group, transactionName, auditMessageCtx, putGroupIdToSourceId);
            }
        }

        /// <summary>
        /// Applies the same per-domain default merge as for users, over the group's own domain and
        /// its external domains. The group's role must be set, because Role.Value throws when it is
        /// null.
        /// </summary>
        private async static Task ComputeGroupEFFPermissionInternal(GroupInfo groupInfo, string transactionName, AuditMessageCtx auditMessageCtx, bool putGroupIdToSourceId)
        {
            // Get DomainPermission is so creat list of all external domains on which user has access
            List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> groupDomains = new List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>();

            groupDomains.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(groupInfo.OwnerContext_Domain, groupInfo.DomainInfoRole.Role.Value));
            foreach (DomainInfoRole extDomainInfoRole in (await Store.GetInstance().GetGroupExternalDomainsAsync((Guid)groupInfo.Guid, transactionName)))
            {
                groupDomains.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(extDomainInfoRole.OwnerContext_Domain, extDomainInfoRole.Role.Value));
            }

            // Now load all of Diff and Eff permission and compute resulted permission. 
            //    We can't do it directly with domainInfoRole.PermissionInfo, because this list contains also other types of permissions then Diff and Eff

            // Iterate over domain list
            List<PermissionInfo> diffPersmission = groupInfo.PermissionInfo_Diff == null ? new List<PermissionInfo>() : groupInfo.PermissionInfo_Diff;
            if (groupInfo.PermissionInfo_Effective == null)
            {
                groupInfo.PermissionInfo_Effective = new List<PermissionInfo>();
            }
            List<PermissionInfo> domainsPermissionEff = new List<PermissionInfo>();
            foreach (Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> domainRole in groupDomains)
            {
                // Get diff permission from specific group and
                List<PermissionInfo> diffPermissionDomain = diffPersmission.Where(x => x.Domain == domainRole.Item1).ToList();
                List<PermissionInfo> defaultPermissionDomain = await Store.GetInstance().GetRoleDefaultPermissionsAsync(domainRole.Item1, domainRole.Item2, transactionName);

                // Merge diff permission with default permission
                List<PermissionInfo> calculatedRolePerm = MergePermissionsInternal(diffPermissionDomain, defaultPermissionDomain, true, PermissionInfo.PermissionInfoKeys_Flag.None);

                // Merge now eff role permission with weakest permission group from another FOR cycle turn
                domainsPermissionEff = MergePermissionsInternal(domainsPermissionEff, calculatedRolePerm, true, null);
            }

            // Compute eff permission
            groupInfo.PermissionInfo_Effective = MergePermissionsInternal(groupInfo.PermissionInfo_Effective, domainsPermissionEff, true, null);

            // Mark resulted permissions with the group as their source
            if (putGroupIdToSourceId)
            {
                foreach (PermissionInfo permInfo in groupInfo.PermissionInfo_Effective)
                {
                    // Overwrites SourceId on every entry, including entries first merged in from
                    // parent groups. Because those are the same objects, the group whose
                    // computation ran last becomes their source.
                    permInfo.SourceId = groupInfo.Guid;
                }
            }
        }
        #endregion //UserPermission computation

        #region Permission helpers
        /// <summary>
        /// If there are permissions ADMIN_SYSTEM and ADMIN_DOMAIN then delete ADMIN_SYSTEM, because ADMIN_DOMAIN should have precedence.
        /// This should be implemented in Domain2 DomainProvider.
        /// </summary>
        /// <param name="permissions"></param>
        private static void FilterSysAdminPermissions(List<PermissionInfo> permissions)
        {
            // Only permissions in the Admin permission group take part. The first entry seen for
            // each Guid is kept, and later entries with an already seen Guid are removed. For
            // example, admin entries with Guids G1, G2, G1 leave G1 and G2, while non-admin
            // entries are never touched.
            List<Guid> sysAdminPermissionsFound = new List<Guid>();
            List<PermissionInfo> sysPermissionsToDelete = new List<PermissionInfo>();
            
            foreach (PermissionInfo perm in permissions)
            {
                if (perm.Permission.PermGroup.Key == PermissionDataKeys.PermissionGroupKeys.Admin)
                {
                    if (sysAdminPermissionsFound.Contains(perm.Guid.Value))
                    {
                        // ADMIN_SYSTEM permission already exist in list and -> then we need to add result to delete list
                        sysPermissionsToDelete.Add(perm);
                    }
                    else
                    {
                        sysAdminPermissionsFound.Add(perm.Guid.Value);
                    }
                }
            }

            //Remove all found permissions from prod list
            permissions.RemoveAll(p => sysPermissionsToDelete.Contains(p));
        }

        /// <summary>
        /// Merges two permission lists into one, using strongSet and weakSet merging rules
        /// </summary>
        /// <param name="strongSet"></param>
        /// <param name="weakSet"></param>
        /// <param name="isTheSameLevel"></param>
        /// <param name="newWeakFlag"></param>
        private static List<PermissionInfo> MergePermissionsInternal(List<PermissionInfo> strongSet, List<PermissionInfo> weakSet, bool isTheSameLevel, PermissionInfo.PermissionInfoKeys_Flag? newWeakFlag = null)
        {
            // A null strongSet returns weakSet itself, or an empty list if both are null, without
            // applying newWeakFlag. A null weakSet is treated as empty.
            List<PermissionInfo> retList = new List<PermissionInfo>();
            List<PermissionInfo> weakPermissionAlreadyWorked = new List<PermissionInfo>();

            // Check inputs first
            if (strongSet == null)
            {
                return weakSet == null ? retList : weakSet;
            }

            if (weakSet == null)
            {
                weakSet = new List<PermissionInfo>();
            }

            //itemize by strong set of permission
            foreach (PermissionInfo strongPermission in strongSet)
            {
                //This is a flag if we won the strong object and we want to process just the next weak set object
                bool found = false;

                //Each strong object must be confronted to weak set
                foreach (PermissionInfo weakPermission in weakSet)
                {
                    //we don't check flag, it has absolutely no mening to compare it
                    if ((strongPermission.Permission == weakPermission.Permission) &&
                        (strongPermission.Domain == weakPermission.Domain))
                    {
                        // Two entries match on Permission and Domain; Flag and State are not
                        // compared. Only the first weak match of each strong entry is used.
                        found = true;
                        PermissionInfo permissionToBeAdded = strongPermission;

                        // Check process as it will be important for grups and user matching only
                        if (isTheSameLevel)
                        {
                            // Within one level, a NotAllowed on the weak side wins and takes
                            // newWeakFlag when one is given. Across levels, or when the weak entry
                            // has any other state, the strong entry is kept unchanged.
                            if (weakPermission.State == PermissionInfo.PermissionInfoKeys_State.NotAllowed)
                            {
                                // When strong object isn't allowed to inherit then add NotAllowed weak object instead of strong object
                                permissionToBeAdded = weakPermission;
                                if (newWeakFlag != null)
                                {
                                    // The flag is written on the weak object itself, which is also
                                    // an element of the caller's weak list.
                                    permissionToBeAdded.Flag = newWeakFlag.Value;
                                }
                            }
                        }

                        retList.Add(permissionToBeAdded);

                        //
                        // Setting all rights for this object has been processed
                        //
                        weakPermissionAlreadyWorked.Add(weakPermission);
                        break; //We can break foreach, because we found one match and we should not find another one
                    }
                }

                // Strong permission without counterpart in weak set is always kept
                if (!found)
                {
                    retList.Add(strongPermission);
                }
            }

            //We have rested list of weak permission, that we need to add, because they wasn't handeled above.            
            foreach (PermissionInfo weakPermission in weakSet)
            {
                // Weak entries matched by no strong entry are appended after all strong-side
                // results, each given newWeakFlag when set. Example: strong [Read/D1 Allowed] and
                // weak [Read/D1 NotAllowed, Write/D1 Allowed], same level, flag
                // PropagableLimiting, yields [Read/D1 NotAllowed, Write/D1 Allowed], both flagged.
                // With isTheSameLevel false, Read/D1 stays the strong Allowed entry.
                if (!weakPermissionAlreadyWorked.Contains(weakPermission))
                {
                    PermissionInfo permInfoToBeAdded = weakPermission;
                    if (newWeakFlag != null)
                    {
                        //This flag should be set in case of merging system level permission (which are weak) -> it should be no affected by any other permission
                        permInfoToBeAdded.Flag = newWeakFlag.Value;
                    }
                    retList.Add(permInfoToBeAdded);
                }
            }

            return retList;
        }
        #endregion //Permission helpers

        #region Delete user
        /// <summary>
        /// Decides in a fixed order. Role USER is always deletable, and a user already in Deleting
        /// is deletable whatever the role. A system admin is not deletable, and any other user is
        /// deletable unless they are the last active admin of their domain.
        /// </summary>
        public async static Task<bool> CanDeleteUser(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Checked before the store read, since the Guid is the lookup key.
            if (user.Guid == null)
            {
                throw new DomainException(DomainExceptionType.InvalidOperation, "StoreRules: user.Guid is null");
            }

            // The in-memory user supplies only its Guid. Every decision below uses this stored
            // copy, loaded with role, base data and diff list.
            UserInfoBase userDB = (await Store.GetInstance().GetUserInfoBaseAsync(null, (Guid)user.Guid, null, null, null, null,
                readDomainInfoRole: true,
                readUserInfoBaseData: true,
                readPermissionInfoEffective: false,
                readPermissionDiffList: true, //We need to read user permission, becuase of we need to check if userDB isn't system admin
                transactionName: transactionName, auditMessageCtx: auditMessageCtx))[0];

            if (userDB.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.USER)
            {
                // If user isn't admin then we expect that the user can be deleted even without any preconditions
                return true;
            }

            if (userDB.UserInfoBaseData.State == UserInfoBaseData.UserInfoBaseDataKeys_State.Deleting)
            {
                // If user are in according state
                return true;
            }

            // We are admin user and not being deleted -> new conditions can be applied
            if (userDB.IsSystemAdmin())
            {
                // We aren't able to delete user when he is system admin
                return false;
            }

            // Hide Exc. We need check last domain admin before permanent delete
            return ! await CheckIfLastDomainAdminInDomain(userDB.OwnerContext_Domain, false, transactionName, auditMessageCtx);
        }

        /// <summary>
        /// This method checks if this is the last domain admin. If yes then return true.
        /// </summary>
        /// <param name="domainGuid"></param>
        /// <param name="throwLastDomainAdminExc"></param>
        public async static Task<bool> CheckIfLastDomainAdminInDomain(Guid domainGuid, bool throwLastDomainAdminExc, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Counts Active users with role ADMIN in domainGuid, and fewer than two means last.
            // The checked user is counted too if active, so 1 active admin gives true, 2 give
            // false, and 0 also gives true. Role and state are filtered by their numeric enum
            // values as text, while the key part uses the enum's name through string
            // concatenation.
            Dictionary<string, string> filter = new Dictionary<string, string>();
            // Find other active admin user in domain
            filter.Add(
                "DomainInfoRole." + DomainInfoRole.DomainInfoRoleKeys.Role,
                ((uint)DomainInfoRole.DomainInfoRoleKeys_Role.ADMIN).ToString());

            // Find other active admin user in domain
            filter.Add(
                "UserInfoBaseData." + UserInfoBaseData.UserInfoBaseDataKeys.State,
                ((uint)UserInfoBaseData.UserInfoBaseDataKeys_State.Active).ToString());

            bool isLastDomainAdmin = (await StoreProvider.GetProvider().GetStore().
                GetUserInfoBaseAsync(
                domainGuid, null, filter, null, null, null,
                readDomainInfoRole: false,
                readUserInfoBaseData: true,
                readPermissionInfoEffective: false,
                readPermissionDiffList: false,
                transactionName: transactionName,
                auditMessageCtx: null)).Count < 2;

            // Throws code 1011 only when asked to. Otherwise the caller gets the flag, as
            // CanDeleteUser does by passing false.
            if (throwLastDomainAdminExc && isLastDomainAdmin)
            {
                throw new DomainException(LAST_DOMAIN_ADMIN, "This domain has not more domain admins: " + domainGuid.ToString());
            }

            return isLastDomainAdmin; //Indicate that it is last domain admin
        }

        /// <summary>
        /// Returns true if the user is already in state "Deleting" or "Deleted"
        /// </summary>
        /// <param name="user"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        public static async Task<bool> PermanentlyDeleteUserOrUpdateStateOnly(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Returns true when the stored user is in Deleting or Deleted and false for every
            // other state. The state on the in-memory user is ignored.
            if (user.Guid == null)
            {
                throw new DomainException(DomainExceptionType.InvalidOperation, "StoreRules: user.Guid is null");
            }            

            UserInfoBase userDB = (await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(
                null, (Guid)user.Guid,
                null, null, null, null,
                readDomainInfoRole: false,
                readUserInfoBaseData: true,
                readPermissionInfoEffective: false,
                readPermissionDiffList: false,
                transactionName: transactionName,
                auditMessageCtx: null))[0];

            if (userDB.UserInfoBaseData.State == UserInfoBaseData.UserInfoBaseDataKeys_State.Deleting
                || userDB.UserInfoBaseData.State == UserInfoBaseData.UserInfoBaseDataKeys_State.Deleted
                )
            {
                // User is already deleted
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region CheckLoginUniqueness
        /// <summary>
        /// Uses the same character rule as domain names. A null UserInfoBaseData skips the check,
        /// while an empty login with base data present throws code 1010.
        /// </summary>
        public static void CheckLoginLetters(UserInfoBase user)
        {
            if (user.UserInfoBaseData != null)
            {
                if (String.IsNullOrEmpty(user.UserInfoBaseData.Login) || System.Text.RegularExpressions.Regex.IsMatch(user.UserInfoBaseData.Login, @"^[a-zA-Z0-9!#$%&@.'*+/=?^_`{|}~-]+$") == false)
                {
                    throw new DomainException(BAD_LETTERS, "StoreRules: User login contains unsupported letters.");
                }
            }
        }
        /// <summary>
        /// Finds the login's domain in the same order as for groups: OwnerContext_Domain, then
        /// DomainInfoRole.DomainInfo.Guid, then a store read by user Guid. A null base data or an
        /// empty login skips the check.
        /// </summary>
        public async static Task CheckLoginUniqueness(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (user.UserInfoBaseData != null && !String.IsNullOrEmpty(user.UserInfoBaseData.Login))
            {
                Guid domainGuid = user.OwnerContext_Domain;

                //If we don't have domain GUID, it means that user is just created (not stored in DB, not having domain context)

                // We will try to read object (from DB) directly using userGuid
                if (domainGuid == Guid.Empty)
                {
                    // The store fallback uses user.Guid as given. The loaded user must exist and
                    // carry a DomainInfoRole with a DomainInfo Guid, or this line throws.
                    domainGuid = user.DomainInfoRole != null && user.DomainInfoRole.DomainInfo != null && user.DomainInfoRole.DomainInfo.Guid != null ? user.DomainInfoRole.DomainInfo.Guid.Value
                        : (await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(
                            null, user.Guid,
                            null, null, null, null,
                            readDomainInfoRole: true,
                            readUserInfoBaseData: false,
                            readPermissionInfoEffective: false,
                            readPermissionDiffList: false,
                            transactionName: transactionName,
                            auditMessageCtx: null))[0].DomainInfoRole.DomainInfo.Guid.Value;
                }

                await CheckLoginUniqueness(user.UserInfoBaseData.Login, domainGuid, transactionName, auditMessageCtx);
            }
        }

        /// <summary>
        /// Throws code 1000 if any user with exactly this login exists, either in domainGuid or,
        /// with the system-layer flag on, in any domain. An empty login is reported as not unique.
        /// </summary>
        public async static Task CheckLoginUniqueness(string login, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isUnique = false;

            if (!String.IsNullOrEmpty(login))
            {
                Guid? domainGuidForFilter = null;
                if (!m_IsLoginAndGroupNameUniqueOnSystemLayer)
                {
                    domainGuidForFilter = domainGuid;
                }

                Dictionary<String, String> ubdDataFilter = new Dictionary<string, string>();
                ubdDataFilter.Add("UserInfoBaseData." + UserInfoBaseData.UserInfoBaseDataKeys.Login.ToString(), login);
                // No extra parts are read per user, because only the number of matches matters.
                List<UserInfoBase> userList = await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(
                    domainGuidForFilter,
                    null,
                    ubdDataFilter,
                    null, null, null,
                    readDomainInfoRole: false,
                    readUserInfoBaseData: false,
                    readPermissionInfoEffective: false,
                    readPermissionDiffList: false,
                    transactionName: transactionName,
                    auditMessageCtx: null);

                if (userList == null || userList.Count == 0)
                {
                    isUnique = true;
                }
            }

            if (!isUnique)
            {
                throw new DomainException(NOT_UNIQUE_EXC, "StoreRules: Login is not unique in domain");
            }
        }
        #endregion //CheckLoginUniqueness
        #region DatabaseCleanerScheme
        /// <summary>
        /// This method permanently delete (hard delete) all users which are in state "Deleting" or "Deleted".
        /// </summary>
        private async static Task CheckAndPermanentlyDeleteOldUsers(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Uses the same transaction pattern as the domain clean-up. Users in Deleting, and
            // then in Deleted, whose StateSetDate is before now are audited and removed.
            bool isTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);

            if (isTransactionSet == false)
            {
                // Start transaction
                transactionName = "CheckAndPermanentlyDeleteOldUsers_" + Guid.NewGuid().ToString();
                StoreProvider.GetProvider().GetStore().StartTransaction(transactionName, doItLazily: false);
            }

            try
            {
                string filterKeyState = "UserInfoBaseData." + UserInfoBaseData.UserInfoBaseDataKeys.State.ToString();
                Dictionary<String, String> filter = new Dictionary<string, string>();
                
                // Find values on users in state "Deleting" and then "Deleted" -> Like this we list only important columns
                filter.Add(
                    filterKeyState,
                    UserInfoBaseData.UserInfoBaseDataKeys_State.Deleting.ToString());
                filter.Add(
                    "UserInfoBaseData." + UserInfoBaseData.UserInfoBaseDataKeys.StateSetDate.ToString(),
                    String.Format("< {0}", DataModelHelpers.DateTimeFormat(DateTime.UtcNow, appendZ: true)));

                await CheckAndPermanentlyDeleteOldUsers_InternalHelper_NeedTransaction(
                    filter,
                    transactionName,
                    auditMessageCtx);


                // Swaps only the state value, so the date condition from the first pass still
                // applies.
                filter[filterKeyState] = UserInfoBaseData.UserInfoBaseDataKeys_State.Deleted.ToString();
                await CheckAndPermanentlyDeleteOldUsers_InternalHelper_NeedTransaction(
                    filter,
                    transactionName,
                    auditMessageCtx);

                if (isTransactionSet == false)
                {
                    StoreProvider.GetProvider().GetStore().CommitTransaction(transactionName);
                }
            }
            catch (Exception e)
            {
                if (isTransactionSet == false)
                {
                    StoreProvider.GetProvider().GetStore().RollbackTransaction(transactionName);
                }

                Domain2TraceSource.Engine.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                    " >> RALROVO.Domain2 Server Exception: CheckAndPermanentlyDeleteOldUsers {0}",
                    e.ToString());
                Domain2TraceSource.Engine.Flush();

                // Rethrown so the timer handler skips the groups pass for this tick.
                throw e;
            }
        }


        /// <summary>
        /// Runs inside the caller's transaction. Users of all domains are read with base data and
        /// effective permissions, so the audit row records them before removal.
        /// </summary>
        private async static Task CheckAndPermanentlyDeleteOldUsers_InternalHelper_NeedTransaction(
            Dictionary<String, String> filter, 
            string transactionName, 
            AuditMessageCtx auditMessageCtx)
        {
            // Read users which can be permanently deleted -> this method reads also users BaseData and effective permissions
            List<UserInfoBase> userToDeleteList = await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(
                null, null, filter, null, null, null,
                readDomainInfoRole: false, readUserInfoBaseData: true, readPermissionInfoEffective: true, readPermissionDiffList: false,
                transactionName: transactionName,
                auditMessageCtx: null);

            foreach (UserInfoBase user2delete in userToDeleteList)
            {
                await StoreRules.InsertAuditDataMessageAsync(
                    auditMessageCtx: auditMessageCtx,
                    message: "User deleted",
                    transactionName: transactionName,
                    orig: user2delete,
                    change: null,
                    origs: null,
                    changes: null,
                    operResultType: DomainExceptionType.Success,
                    doItLazily: false);

                // DeleteUserAsync takes the whole loaded user object, not just its Guid, and the
                // cache call after it receives the same object.
                await StoreProvider.GetProvider().GetStore().DeleteUserAsync(user2delete, transactionName, null);

                PermissionManager.RemoveUsersCachedData(user2delete);
            }
        }
        #endregion


        #region User in Group rules
        /// <summary>
        /// Checks, if user is a member of the group
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="groupGuid"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns></returns>
        public async static Task<bool> CheckUserInGroup(Guid userGuid, Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // True if userGuid is among the first items of the tuples the store returns for
            // groupGuid. Other tuple items are ignored.
            return ((await Store.GetInstance().GetGroupUsersAsync(groupGuid, transactionName, null))
                    .Select(x => x.Item1)
                    .Contains(userGuid));
        }
        #endregion
        #region UserGroup helpers
        /// <summary>
        /// Returns the stored metadata entries whose Key equals a key in umi.Metadata, taken from
        /// the first UserMetadataInfo the store returns for this user and application. If nothing
        /// is stored, the result is an empty list, and a key repeated in umi.Metadata yields the
        /// stored entry twice.
        /// </summary>
        public async static Task<List<UserMetadataInfoData>> GetAlreadyExistingKeys(Guid user, UserMetadataInfo umi, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // An application id and a metadata list are both required, and they are checked before
            // any store call.
            if (umi.ApplicationInfo == null || umi.ApplicationInfo.Id == null || umi.Metadata == null)
            {
                throw new DomainException(DomainExceptionType.InvalidOperation, "Store rules: UserMetadataInfo object is without ApplicationInfo or without Metadata");
            }

            List<UserMetadataInfoData> result = new List<UserMetadataInfoData>();

            // This statement read all existing keys
            List<UserMetadataInfo> umiList = await Store.GetInstance().GetUserMetadataInfoAsync(
                user,
                umi.ApplicationInfo.Id,
                transactionName,
                null
                );

            if (umiList.Count > 0)
            {
                foreach (UserMetadataInfoData umid in umi.Metadata)
                {
                    UserMetadataInfoData exist = umiList[0].Metadata.FirstOrDefault(x => x.Key == umid.Key);
                    if (exist != null)
                    {
                        result.Add(exist);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up one key for the user and application and returns the stored entry's Guid. When
        /// nothing is stored or the key is absent, it throws code 1000 with the key in the message.
        /// </summary>
        public async static Task<Guid> GetCheckMetadataByKey(Guid user, uint appId, string metadataKey, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // This statement read all existing keys
            List<UserMetadataInfo> umiList = await Store.GetInstance().GetUserMetadataInfoAsync(
                user,
                appId,
                transactionName,
                null
                );

            if (umiList.Count > 0)
            {
                UserMetadataInfoData umid = umiList[0].Metadata.FirstOrDefault(x => x.Key == metadataKey);
                if (umid != null)
                {
                    // Guid.Value throws if the stored entry has no Guid.
                    return umid.Guid.Value;
                }
            }

            throw new DomainException(NOT_UNIQUE_EXC, "StoreRules: metadataKey doesn't exist: " + metadataKey);
        }
        #endregion //UserGroup helpers
    }
}
