/*
 * Builds a UserInfoFull for one user. It starts from the base record and its owner context, then
 * fills only the sections whose nullable flags are true, fetching each from the Store singleton.
 * Each fetch is timed under the caller's parent timing key. A flag that is null or false leaves
 * its section at the UserInfoFull default.
 */
namespace RALROVO.Domain2.Engine {
    using RALROVO.Domain2.Shared.Audit;
    using RALROVO.Domain2.Shared.DataModel;
    using RALROVO.Domain2.Shared.DebugDiagnostic;
    using RALROVO.Domain2.Store;

    public partial class Domain2ApiImpl {
        /// <summary>
        /// Flags are compared with "== true", so null means not requested. user must be non-null.
        /// Its Guid must have a value when group or metadata info is requested, because Guid.Value
        /// is read there. authUser is used only when building group info.
        /// </summary>
        private async System.Threading.Tasks.Task<UserInfoFull> GetUserInfoFull(
            UserInfoBase authUser,
            UserInfoBase user,
            bool? includingAuthInfo,
            bool? includingGroupInfo,
            bool? includingGroupGuidsOnly,
            uint? IncludingGroupsResultType,
            bool? includingExternalDomains,
            bool? includingExternalDomainsWithSystemAdminRoleCheck,
            bool? includingMetadataInfo,
            bool? includingDeviceInfo,
            bool? includingDeviceIdentifier,
            bool removeGroupsWithoutRightsForThem,
            string transactionName,
            AuditMessageCtx auditMessageCtx,
            string markToLog,
            string timePerformanceVer2_ParentKey) {

                UserInfoFull uiFull = new UserInfoFull();
                uiFull.UserInfoBase = user;
                uiFull.OwnerContext_User = user.OwnerContext_User;
                uiFull.OwnerContext_Domain = user.OwnerContext_Domain;

                if (includingAuthInfo == true) {
                    TimePerformanceVer2.GetInstance.Start(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.GetUserAuthInfoAsync");
                    uiFull.AuthInfo = await Store.GetInstance().GetUserAuthInfoAsync(user, null, null, transactionName, auditMessageCtx);
                    TimePerformanceVer2.GetInstance.Stop(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.GetUserAuthInfoAsync");
                }
                // Either flag triggers the parent-group lookup. GroupInfo is created as an empty
                // list first, so it is non-null even when the user has no parent groups.
                if ((includingGroupInfo == true) || (includingGroupGuidsOnly == true)) {
                    TimePerformanceVer2.GetInstance.Start(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.GetUserParentGroupsAsync");

                    uiFull.GroupInfo = new System.Collections.Generic.List<GroupInfo>();
                    var listGroupGuidsAndDates = await Store.GetInstance().GetUserParentGroupsAsync(user.Guid.Value, transactionName, auditMessageCtx);

                    TimePerformanceVer2.GetInstance.Stop(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.GetUserParentGroupsAsync");
                    TimePerformanceVer2.GetInstance.Start(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.CreateMembersGroupInfo");

                    // The store result is forwarded to CreateMembersGroupInfo with the caller, the
                    // guids-only flag, the result-type value and the removal flag, and its entries
                    // are appended to GroupInfo.
                    uiFull.GroupInfo.AddRange(await this.CreateMembersGroupInfo(authUser, false, listGroupGuidsAndDates, includingGroupGuidsOnly, IncludingGroupsResultType, removeGroupsWithoutRightsForThem, transactionName, auditMessageCtx));

                    TimePerformanceVer2.GetInstance.Stop(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.CreateMembersGroupInfo");
                }
                if (includingExternalDomains == true) {
                    TimePerformanceVer2.GetInstance.Start(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.GetUserExternalDomainsAsync");
                    // The nullable admin-role-check flag becomes a plain bool, with null treated
                    // as false.
                    uiFull.ExternalsDomain = await Store.GetInstance().GetUserExternalDomainsAsync(user, includingExternalDomainsWithSystemAdminRoleCheck == true, transactionName, auditMessageCtx);
                    TimePerformanceVer2.GetInstance.Stop(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.GetUserExternalDomainsAsync");
                }
                if (includingMetadataInfo == true) {
                    TimePerformanceVer2.GetInstance.Start(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.GetUserMetadataInfoAsync");
                    uiFull.UserMetadataInfo = await Store.GetInstance().GetUserMetadataInfoAsync(user.Guid.Value, null, transactionName, auditMessageCtx);
                    TimePerformanceVer2.GetInstance.Stop(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.GetUserMetadataInfoAsync");
                }
                if (includingDeviceInfo == true) {
                    TimePerformanceVer2.GetInstance.Start(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.GetDeviceInfoAsync");
                    // Unlike the group and metadata lookups, this call passes the nullable Guid
                    // itself rather than Guid.Value.
                    uiFull.DeviceInfo = await Store.GetInstance().GetDeviceInfoAsync(user.Guid, null, null, transactionName, auditMessageCtx);
                    // Device identifiers are kept only when includingDeviceIdentifier is true; for
                    // null or false they are set to null on each returned device.
                    if (includingDeviceIdentifier != true) {
                        uiFull?.DeviceInfo.ForEach(x => x.DeviceIdentifier = null);
                    }
                    TimePerformanceVer2.GetInstance.Stop(timePerformanceVer2_ParentKey, "Engine.GetUserInfoFull.GetDeviceInfoAsync");
                }
                // Sections that were not requested keep whatever default UserInfoFull gives them.
                return uiFull;
        }
    }
}
