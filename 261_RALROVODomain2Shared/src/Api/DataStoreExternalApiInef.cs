/*
 * Declares the asynchronous contract for a store of applications, devices, domains, groups, users,
 * permissions, logs, registration and reset links, and tokens. It also declares a second contract
 * that configures a store and hands out its I_DS_API_InternalStore instance. Most data methods
 * take a transactionName and an AuditMessageCtx, so a caller passes one named transaction and one
 * audit context through a sequence of reads and writes. Transactions are started, committed and
 * rolled back by name through the store's synchronous members. Most update methods take a list of
 * key enums, so the caller states which fields of the passed object the update covers.
 */
namespace RALROVO.Domain2.Shared.Api
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using RALROVO.Domain2.Shared.Audit;
    using RALROVO.Domain2.Shared.Config;
    using RALROVO.Domain2.Shared.DataModel;
    using RALROVO.Domain2.Shared.Permissions;

    /// <summary>
    /// Members are grouped by entity: devices, domains, limitations and policies, groups, logs,
    /// permissions, ping, links and tokens, transactions, then users. Only the four transaction
    /// members are synchronous. Everything else returns a Task and must be awaited before the next
    /// step of the same transaction runs.
    /// </summary>
    public interface I_DS_API_InternalStore
    {

        /// <summary>
        /// Looks up one application by a numeric uint id rather than a Guid, and returns a single
        /// ApplicationInfo instead of a list.
        /// </summary>
        Task<ApplicationInfo> GetApplicationInfoAsync(
            uint id,
            string transactionName,
            AuditMessageCtx auditMessageCtx);


        /// <summary>
        /// Both domainGuid and userGuid are nullable and the result is a list, so a caller must
        /// handle zero, one or many devices.
        /// </summary>
        Task<List<DeviceInfo>> GetUserDevicesAsync(
            Guid? domainGuid,
            Guid? userGuid,
            string application,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Only the DeviceInfo fields named in keysToUpdate are part of the update. The other
        /// Update methods that take a key list follow the same pattern for their own types.
        /// </summary>
        Task UpdateDeviceAsync(
            DeviceInfo deviceInfo,
            List<DeviceInfo.DeviceInfoKeys> keysToUpdate,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Takes no key list; the method name alone fixes which device field it changes.
        /// </summary>
        Task UpdateDeviceLastActivityAsync(
            DeviceInfo deviceInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Returns the Guid assigned to the new device, which later Update and Delete calls use to
        /// identify it.
        /// </summary>
        Task<Guid> InsertDeviceAsync(
            DeviceInfo deviceInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// A device is identified by userGuid, deviceGuid and application together, so all three
        /// must match the stored record.
        /// </summary>
        Task DeleteDeviceAsync(
            Guid userGuid,
            Guid deviceGuid,
            string application,
            string transactionName,
            AuditMessageCtx auditMessageCtx);



        /// <summary>
        /// Every parameter has a default, including transactionName and auditMessageCtx, so a bare
        /// call is legal. Filter and orderBy are string-to-string maps, and pageFrom and pageTo are
        /// an optional unsigned paging range.
        /// </summary>
        Task<List<DomainInfoDetail>> GetDomainInfoDetailAsync(
            Guid? domainGuid = null,
            Dictionary<string, string> filter = null,
            Dictionary<string, string> orderBy = null,
            uint? pageFrom = null,
            uint? pageTo = null,            
            string transactionName = null,
            AuditMessageCtx auditMessageCtx = null);

        /// <summary>
        /// Returns admins as a list of UserInfoBase, which is the same type GetUserInfoBaseAsync
        /// returns.
        /// </summary>
        Task<List<UserInfoBase>> GetDomainAdminInfoAsync(
            Guid domainGuid,            
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<List<ContactInfo>> GetContactInfoAsync(
            Guid domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<List<AddressInfo>> GetAddressInfoAsync(
            Guid domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Returns two dictionaries of the same type, mapping a Guid to a role. Because Item1 and
        /// Item2 share one type, swapping them still compiles, so callers must read them in the
        /// order the store fills them.
        /// </summary>
        Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalUsersAsync(
            Guid domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Has the same tuple shape as GetDomainExternalUsersAsync, keyed by group Guids instead of
        /// user Guids.
        /// </summary>
        Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalGroupsAsync(
            Guid domainGuid,            
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Returns three unnamed ints. domainGuid is nullable, so the call is also valid with no
        /// domain given.
        /// </summary>
        Task<Tuple<int, int, int>> GetStatisticsInfoAsync(
            Guid? domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);
        
        /// <summary>
        /// Domain fields are selected with DomainInfoDetail.DomainInfoDetailKeys; fields not listed
        /// are outside the update.
        /// </summary>
        Task UpdateDomainInfoDetailAsync(
            DomainInfoDetail domainInfoDetail,
            List<DomainInfoDetail.DomainInfoDetailKeys> keysToUpdate,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task UpdateContactInfoAsync(
            ContactInfo contactInfo,
            List<ContactInfo.ContactInfoKeys> keysToUpdate,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Contact data has its own key enum, separate from ContactInfo's keys, so updating a
        /// contact and its data are separate calls.
        /// </summary>
        Task UpdateContactInfoDataAsync(
            ContactInfoData contactInfoData,
            List<ContactInfoData.ContactInfoDataKeys> keysToUpdateData,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task UpdateAddressInfoAsync(
            AddressInfo addressInfo,
            List<AddressInfo.AddressInfoKeys> keysToUpdate,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Each Insert method returns the new record's Guid. The exceptions are InsertLogInfoAsync,
        /// InsertTokenAsync, InsertRegistrationLinkAsync, InsertResetLinkAsync,
        /// InsertUserMetadataInfoAsync and CopyUserAuthInfoToHistoryAsync, which return no Guid.
        /// </summary>
        Task<Guid> InsertDomainAsync(
            DomainInfoDetail domainInfoDetail,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<Guid> InsertContactInfoAsync(
            ContactInfo contactInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Takes the parent contact's Guid separately, such as the one InsertContactInfoAsync
        /// returns. The parent contact therefore has to exist before its data is inserted.
        /// </summary>
        Task<Guid> InsertContactInfoDataAsync(
            Guid contactInfoGuid,
            ContactInfoData contactInfoData,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<Guid> InsertAddressInfoAsync(
            AddressInfo addressInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteDomainAsync(
            Guid domainGuid,            
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// The contact, contact data and address deletes take the owning domainGuid alongside the
        /// item's own Guid.
        /// </summary>
        Task DeleteContactInfoAsync(
            Guid contactInfoGuid,
            Guid domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteContactInfoDataAsync(
            Guid contactInfoDataGuid,
            Guid domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteAddressInfoAsync(
            Guid addressInfoGuid,
            Guid domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);



        /// <summary>
        /// Both the domain and the auth type are nullable, which lets the caller narrow the policy
        /// list by either, both or neither.
        /// </summary>
        Task<List<AuthTypePolicyInfo>> GetDomainAuthTypePolicyAsync(
            Guid? domainGuid,
            AuthInfo.AuthInfoKeys_Type? authType,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<List<DomainLimitation>> GetDomainLimitationsAsync(
            Guid? domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// The _Used variants take an optional key of the matching limitation enum, while
        /// GetDomainLimitationsAsync and GetSystemLimitationsAsync take none.
        /// </summary>
        Task<List<DomainLimitation>> GetDomainLimitation_UsedAsync(
            Guid domainGuid,
            DomainLimitation.DomainLimitationsKeys_Key? key,
            string transactionName,
            AuditMessageCtx auditMessageCtx);
        
        Task<List<SystemLimitation>> GetSystemLimitationsAsync(
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<List<SystemLimitation>> GetSystemLimitation_UsedAsync(
            SystemLimitation.SystemLimitationKeys_Key? key,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Replaces policies with a whole list and takes no key list, unlike the per-entity Update
        /// methods.
        /// </summary>
        Task UpdateDomainAuthTypePolicyAsync(
            List<AuthTypePolicyInfo> policy,
            Guid? domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task UpdateDomainLimitationsAsync(
            List<DomainLimitation> domainLimitation,
            Guid? domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task UpdateSystemLimitationsAsync(
            List<SystemLimitation> systemLimitation,
            string transactionName,
            AuditMessageCtx auditMessageCtx);



        /// <summary>
        /// The flags choose what is loaded with each group: permissions, domain detail, and the
        /// parent and child trees. The last two Guid-keyed GroupInfo maps default to null, like
        /// every other optional parameter here. A top-level call can leave them unset.
        /// </summary>
        Task<List<GroupInfo>> GetGroupInfoAsync(
            Guid? domainGuid = null,
            Guid? groupGuid = null,
            Dictionary<string, string> filter = null,
            Dictionary<string, string> orderBy = null,
            uint? pageFrom = null,
            uint? pageTo = null,
            bool includingPermissions = false,
            bool includingDomainInfoDetail = false,
            bool includingParentTree = false,
            bool includingChildTree = false,
            string transactionName = null,
            AuditMessageCtx auditMessageCtx = null,
            Dictionary<Guid, GroupInfo> computedParentsFlatListForRecursion = null,
            Dictionary<Guid, GroupInfo> computedChildrenFlatListForRecursion = null);

        /// <summary>
        /// Returns pairs of a Guid and an optional DateTime. GetGroupGroupsAsync,
        /// GetGroupParentGroupsAsync and GetUserParentGroupsAsync use the same shape.
        /// </summary>
        Task<List<Tuple<Guid, DateTime?>>> GetGroupUsersAsync(
            Guid groupGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<List<Tuple<Guid, DateTime?>>> GetGroupGroupsAsync(
            Guid groupGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<List<Tuple<Guid, DateTime?>>> GetGroupParentGroupsAsync(
            Guid groupGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<List<DomainInfoRole>> GetGroupExternalDomainsAsync(
            Guid groupGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);      
        
        /// <summary>
        /// Takes a GroupInfo, but the fields are selected with GroupDetail.GroupDetailKeys, a key
        /// enum from a different type.
        /// </summary>
        Task UpdateGroupInfoAsync(
            GroupInfo groupInfo,
            List<GroupDetail.GroupDetailKeys> keysToUpdate,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Sets the last-update time and updater explicitly. The caller supplies both values rather
        /// than the store deriving them.
        /// </summary>
        Task UpdateGroupInfoLastUpdateAsync(
            Guid groupId,
            DateTime lastUpdate,
            Guid lastUpdater,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Changes an existing group's role in a domain, described by DomainInfoRole.
        /// AddGroupToDomainAsync takes the same pair of arguments to create the membership.
        /// </summary>
        Task ChangeGroupDomainRoleAsync(
            GroupInfo groupInfo,
            DomainInfoRole domainInfoRole,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<Guid> InsertGroupAsync(
            GroupInfo groupInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Both arguments are Guids, with the child group first and the parent second. Reversing
        /// them compiles but names the other relationship, and the same applies to
        /// RemoveGroupFromGroupAsync.
        /// </summary>
        Task AssignGroupToGroupAsync(
            Guid group,
            Guid parentGroup,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Two independent flags decide whether permissions move with the group and whether it
        /// leaves the old domain's groups. Every combination of the two is expressible.
        /// </summary>
        Task MoveGroupToAnotherDomainAsync(
            GroupInfo groupInfo,
            Guid newDomainGuid,
            bool moveGroupPermissions,
            bool removeGroupFromOldDomainGroups,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task AddGroupToDomainAsync(
            GroupInfo groupInfo,
            DomainInfoRole domainInfoRole,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Deletes a group by Guid, whereas DeleteUserAsync takes a whole UserInfoBase.
        /// </summary>
        Task DeleteGroupAsync(
            Guid groupGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task RemoveGroupFromGroupAsync(
            Guid group,
            Guid parentGroup,            
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Scoped to one group in one domain. ClearUserDiffPermissionsAsync is the user
        /// counterpart.
        /// </summary>
        Task ClearGroupDiffPermissionsAsync(
            Guid groupGuid,
            Guid domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task RemoveGroupFromDomainAsync(
            GroupInfo groupInfo,
            Guid domain,
            string transactionName,
            AuditMessageCtx auditMessageCtx);



        /// <summary>
        /// Returns no Guid, so the caller cannot address the written log record afterwards through
        /// this interface.
        /// </summary>
        Task InsertLogInfoAsync(
            LogInfo logInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Returns an int count. The cut-off is named as UTC, so a local DateTime would shift the
        /// horizon by the zone offset. The operation type and scope lists narrow which records are
        /// covered.
        /// </summary>
        Task<int> ClearOldLogRecordsAsync(
            DateTime dateHorizonUtc,
            List<LogInfo.LogInfoKeys_OperationType> filterType,
            List<LogInfo.LogInfoKeys_OperationScope> filterScope,
            string transactionName,
            AuditMessageCtx auditMessageCtx);



        /// <summary>
        /// The only data method besides PingAsync without an AuditMessageCtx. It returns an array
        /// rather than a List.
        /// </summary>
        Task<PermissionDataModel.Permission[]> GetPermissionListAsync(
            string[] appNames,
            string transactionName);

        /// <summary>
        /// Takes no appNames, whereas GetRoleLimitPermissionsAsync and both role Update methods do
        /// take them.
        /// </summary>
        Task<List<PermissionInfo>> GetRoleDefaultPermissionsAsync(
            Guid? domainGuid,
            DomainInfoRole.DomainInfoRoleKeys_Role role,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Default and limit permissions for a role are stored through separate methods, each
        /// scoped by an optional domain and a list of application names.
        /// </summary>
        Task UpdateRoleDefaultPermissionsAsync(
            Guid? domainGuid,
            DomainInfoRole.DomainInfoRoleKeys_Role role,
            List<PermissionInfo> permissions,
            string[] appNames,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<List<PermissionInfo>> GetRoleLimitPermissionsAsync(
            Guid? domainGuid,
            DomainInfoRole.DomainInfoRoleKeys_Role role,
            string[] appNames,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task UpdateRoleLimitPermissionsAsync(
            Guid? domainGuid,
            DomainInfoRole.DomainInfoRoleKeys_Role role,
            List<PermissionInfo> permissions,
            string[] appNames,
            string transactionName,
            AuditMessageCtx auditMessageCtx);



        /// <summary>
        /// Takes no transaction name and no audit context, so it can run outside any transaction.
        /// </summary>
        Task<bool> PingAsync();



        /// <summary>
        /// Registration and reset links are looked up and deleted by a string code rather than a
        /// Guid.
        /// </summary>
        Task<RegistrationLink> GetRegistrationLinkAsync(
            string code,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task InsertRegistrationLinkAsync(
            RegistrationLink registrationLink,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteRegistrationLinkAsync(
            string code,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Takes no key, so the set of links removed is decided inside the store.
        /// </summary>
        Task DeleteAllInvalidRegistrationLinksAsync(
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteUsersRegistrationLinksAsync(
            Guid userGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Domain-wide link removal exists only for registration links; reset links can be removed
        /// per user but not per domain.
        /// </summary>
        Task DeleteDomainsRegistrationLinksAsync(
            Guid domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<ResetLink> GetResetLinkAsync(
            string code,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task InsertResetLinkAsync(
            ResetLink resetLink,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteResetLinkAsync(
            string code,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteAllInvalidResetLinksAsync(
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteUsersResetLinksAsync(
            Guid userGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Returns a list, so a token lookup can yield several records. The optional userGuid and
        /// authType narrow the match.
        /// </summary>
        Task<List<TokenInfo>> GetTokenInfoAsync(
            string token,
            Guid? userGuid,
            AuthInfo.AuthInfoKeys_Type? authType,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task UpdateTokenInfoAsync(
            TokenInfo tokenInfo,
            List<TokenInfo.TokenInfoKeys> keysToUpdate,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Takes no key list; the fields it covers are fixed by the method, as with
        /// UpdateDeviceLastActivityAsync.
        /// </summary>
        Task UpdateTokenInfoValidToAndCustomDataAsync(
            TokenInfo tokenInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task InsertTokenAsync(
            TokenInfo tokenInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteTokenAsync(
            string token,
            string transactionName,
            AuditMessageCtx auditMessageCtx);




        /// <summary>
        /// Opens a named transaction and marks it read-only or writable. The same name is then
        /// passed to the async methods and finally to CommitTransaction or RollbackTransaction.
        /// </summary>
        void StartTransaction(
            string transactionName, 
            bool isReadOnlyTransaction);

        void CommitTransaction(
            string transactionName);

        void RollbackTransaction(
            string transactionName);

        /// <summary>
        /// Reports whether a transaction with the given name is set. It is useful before
        /// StartTransaction or when deciding whether to commit.
        /// </summary>
        bool IsTransactionSet(string transactionName);



        /// <summary>
        /// Has the same filter, order and paging shape as GetGroupInfoAsync, but no parameter has a
        /// default, so every flag must be passed.
        /// </summary>
        Task<List<UserInfoBase>> GetUserInfoBaseAsync(
            Guid? domainGuid,
            Guid? userGuid,
            Dictionary<string, string> filter,
            Dictionary<string, string> orderBy,
            uint? pageFrom,
            uint? pageTo,
            bool includingDomainInfoDetail,
            bool includingUserInfoBaseData,
            bool includingUserInfoDetail,
            bool includingPermissions,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Takes the whole UserInfoBase plus an optional auth type and domain. The history variant
        /// takes only the user.
        /// </summary>
        Task<List<AuthInfo>> GetUserAuthInfoAsync(
            UserInfoBase user,
            AuthInfo.AuthInfoKeys_Type? type,
            Guid? domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<List<AuthInfo>> GetUserAuthHistoryInfoAsync(
            UserInfoBase user,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<List<Tuple<Guid, DateTime?>>> GetUserParentGroupsAsync(
            Guid userGuid,            
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> GetUserExternalDomainsFromRoleAsync(
            Guid userGuid,            
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<List<UserMetadataInfo>> GetUserMetadataInfoAsync(
            Guid userGuid,
            uint? appId,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Takes two key lists, one for UserInfoDetail fields and one for UserInfoBaseData fields,
        /// because a UserInfoBase carries both parts.
        /// </summary>
        Task UpdateUserInfoBaseAsync(
            UserInfoBase userInfoDetail,
            List<UserInfoDetail.UserInfoDetailKeys> keysToUpdateDetail,
            List<UserInfoBaseData.UserInfoBaseDataKeys> keysToUpdateBaseData,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task UpdateUserInfoBaseLastUpdateAsync(
            Guid userId,
            DateTime lastUpdate,
            Guid lastUpdater,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Alongside the key list, updateAuthData is a separate flag, so auth data is not selected
        /// through keysToUpdate.
        /// </summary>
        Task UpdateUserAuthInfoAsync(
            Guid userGuid,
            AuthInfo authInfo,
            List<AuthInfo.AuthInfoKeys> keysToUpdate,
            bool updateAuthData,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// The record is picked by user and auth type, and only the last-login time is written.
        /// </summary>
        Task UpdateUserAuthInfoLastLoginAsync(
            Guid userGuid, 
            AuthInfo.AuthInfoKeys_Type authInfoType,
            DateTime lastLogin,            
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task UpdateUserMetadataInfoAsync(
            Guid userGuid,
            UserMetadataInfo userMetadataInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task MoveUserToAnotherDomainAsync(
            UserInfoBase userInfoBase,
            Guid newDomainGuid,
            bool moveUserPermissions,
            bool removeUserFromOldDomainGroups,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task ChangeUserDomainRoleAsync(
            UserInfoBase userInfoBase,
            DomainInfoRole domainInfoRole,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<Guid> InsertUserAsync(
            UserInfoBase userInfoBase,            
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task<Guid> InsertUserAuthInfoAsync(
            Guid userGuid,
            AuthInfo authInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Copies an auth record into history. History is read by GetUserAuthHistoryInfoAsync and
        /// removed by DeleteUserAuthHistoryInfoAsync.
        /// </summary>
        Task CopyUserAuthInfoToHistoryAsync(
            Guid userGuid,
            AuthInfo authInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task AssignUserToGroupAsync(
            Guid userGuid,
            Guid groupGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// replaceKeyIfExists tells the store how to treat metadata whose key already exists for
        /// the user.
        /// </summary>
        Task InsertUserMetadataInfoAsync(            
            Guid userGuid,
            UserMetadataInfo userMetadataInfo,
            bool replaceKeyIfExists,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task AddUserToDomainAsync(
            UserInfoBase userInfoBase,
            DomainInfoRole domainInfoRole,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteUserAsync(
            UserInfoBase user,                        
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteUserAuthInfoAsync(
            Guid userGuid,
            AuthInfo authInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task DeleteUserAuthHistoryInfoAsync(
            Guid userGuid,
            AuthInfo authInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        Task RemoveUserFromGroupAsync(
            Guid userGuid,
            Guid groupGuid,            
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Needs both the metadata Guid and its owning user's Guid.
        /// </summary>
        Task DeleteUserMetadataAsync(
            Guid metadataGuid,
            Guid userGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);
        
        Task ClearUserDiffPermissionsAsync(
            Guid userGuid,
            Guid domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// Takes the domain as a bare Guid, while AddUserToDomainAsync takes a DomainInfoRole.
        /// </summary>
        Task RemoveUserFromDomainAsync(
            UserInfoBase userInfoBase,
            Guid domain,
            string transactionName,
            AuditMessageCtx auditMessageCtx);
    }


    /// <summary>
    /// Manages the store itself rather than its data: configuration, access to the data interface,
    /// and a version string.
    /// </summary>
    public interface I_DS_API_InternalStoreSys
    {
        /// <summary>
        /// Returns the I_DS_API_InternalStore through which all data calls and transactions go.
        /// </summary>
        I_DS_API_InternalStore GetDataStore();

        /// <summary>
        /// Receives the store module configuration and a Microsoft.Extensions.Logging logger
        /// factory.
        /// </summary>
        void Initialize(
            StoreModulesConfig storeConfig,
            Microsoft.Extensions.Logging.ILoggerFactory loggerFactory);

        /// <summary>
        /// Returns the store's version as a string.
        /// </summary>
        string GetversionOfStore();
        
    }
}
