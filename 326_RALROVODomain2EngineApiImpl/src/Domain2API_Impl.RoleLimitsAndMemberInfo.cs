/*
 * Reads and writes per-role quota settings in the application-setting data store, and builds user
 * and group membership views for a calling user. Both API methods run their work inside
 * EngineExtensions.BaseResponseCreator, which gets a permission check and a lambda that receives
 * the request and an audit message context. The write path compares the stored role values with
 * the new ones before it saves them. The helpers load user details, parent groups and group
 * members from Store.Store.GetInstance(), awaiting one call at a time. A group or user from a
 * domain other than the caller's stays whole only when a CanRead check for the caller passes;
 * otherwise it is replaced by a reduced object attributed to the caller's domain, and that check
 * is cached once per foreign domain within a call.
 */
using System;
using MsgCtxAudit = RALROVO.Domain2.Shared.Audit.AuditMessageCtx;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using static RALROVO.Domain2.Shared.DataModel.GroupInfo;
using static RALROVO.Domain2.Shared.DataModel.UserInfoBase;
using static RALROVO.Domain2.Shared.DataModel.UserInfoFull;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using static RALROVO.Domain2.Shared.Permissions.PermissionManager;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        #region rest API interface

        #region Settings lowlevel 

        /// <summary>
        /// Read Quota settings for one Role.
        /// </summary>
        /// <param name="getRoleLimitSettingRequest"></param>
        /// <returns></returns>
        public async Task<GetRoleLimitSettingResponse> GetRoleLimitSettingAsync(GetRoleLimitSettingRequest getRoleLimitSettingRequest)
        {
            return await EngineExtensions.BaseResponseCreator<GetRoleLimitSettingRequest, GetRoleLimitSettingResponse>(getRoleLimitSettingRequest, PermissionContext.PermChk_GetRoleLimitSetting, async (r, c, a, amc) =>
            {
                var response = new GetRoleLimitSettingResponse();
                var dsc = await Store.Store.GetInstance().GetDataStoreForContextAsync(DataStoreTypes.AppSetting);

                // The stored role quota settings for the request's domain and role are filled with
                // any missing members, so the response holds a complete set of values rather than
                // just what is stored.
                response.LimitSettings = FillRoleValuesWithMissingMembers(dsc.RoleQuotaSettings, r.Domain, r.Role, false);

                return response;
            }, true, true, false, false, null);

        }


        /// <summary>
        /// Sets Quota settings for one Role.
        /// </summary>
        /// <param name="setRoleLimitSettingRequest"></param>
        /// <returns></returns>
        public async Task<SetRoleLimitSettingResponse> SetRoleLimitSettingAsync(SetRoleLimitSettingRequest setRoleLimitSettingRequest)
        {
            return await EngineExtensions.BaseResponseCreator<SetRoleLimitSettingRequest, SetRoleLimitSettingResponse>(setRoleLimitSettingRequest, PermissionContext.PermChk_SetRoleLimitSetting, async (r, c, a, amc) =>
            {
                var response = new SetRoleLimitSettingResponse();
                var datacache = await Store.Store.GetInstance().GetDataStoreForContextAsync(DataStoreTypes.AppSetting);

                // The stored values are read before any change is applied, because the
                // shrinking-flag comparison below needs the pre-change state.
                var currentValue = FillRoleValuesWithMissingMembers(datacache.RoleQuotaSettings, r.Domain, r.Role, false);

                // OfficialDefaults is derived only when the caller left it unset. In that case the
                // value passed in is still null, so the result depends on the server's official
                // default limits and the ClearOfficialDefaults flag.
                if (!r.OfficialDefaults.HasValue)
                {
                    r.OfficialDefaults = datacache.ServerSettings.OfficialDefaultLimits.IsTouchedByInputData(r.OfficialDefaults, r.ClearOfficialDefaults);
                }

                // newValue starts from currentValue and is combined with every limit field of the
                // request, most of which are nullable.
                var newValue = CreateNewRoleValuesByChangeSetQuery(
                                    currentValue,
                                    r.OfficialDefaults,
                                    r.DeviceLimitCreateDoc,
                                    r.DeviceLimitCreateStat,
                                    r.DeviceLimitCreateTag,
                                    r.DeviceLimitCreateUnregUser,
                                    r.DeviceLimitDownGroup,
                                    r.DeviceLimitDownSignMaterialType,
                                    r.DeviceLimitDownUser,
                                    r.DeviceLimitDownUserRole,
                                    r.DeviceLimitUpdateDoc,
                                    r.LimitDocumentsCreate,
                                    r.LimitLinkedIdsCreate,
                                    r.LimitMetadatasCreate,
                                    r.LimitSignMaterialsCreate,
                                    r.LimitStatLinksCreate,
                                    r.LimitTagsCreate,
                                    r.LimitUnregUsers,
                                    r.LimitUsersCreate,
                                    r.MetadataAttributesLimitValue,
                                    r.MetadataVersionLimitValue,
                                    r.SignMaterialDocumentsLimitValue,
                                    r.UserRoleHierarchyLimit
                                    );

                var increase = (newValue.CallerControlledStateTowards == CallerControlledStateTowards.Backward) &&
                                        (newValue.ShrinkingDocumentLimitOnMetadataAllowed != currentValue.ShrinkingDocumentLimitOnMetadataAllowed ||
                                         newValue.ShrinkingMetadataLimitOnMetadataAllowed != currentValue.ShrinkingMetadataLimitOnMetadataAllowed ||
                                         newValue.ShrinkingMissingAttributesOnMetadataAllowed != currentValue.ShrinkingMissingAttributesOnMetadataAllowed)
                                ;

                // The authorization permission is appended only when one of the three shrinking
                // flags differs and the caller-controlled state is Backward. The change is stored
                // in every case.
                if ((newValue.ShrinkingDocumentLimitOnMetadataAllowed != currentValue.ShrinkingDocumentLimitOnMetadataAllowed ||
                     newValue.ShrinkingMetadataLimitOnMetadataAllowed != currentValue.ShrinkingMetadataLimitOnMetadataAllowed ||
                     newValue.ShrinkingMissingAttributesOnMetadataAllowed != currentValue.ShrinkingMissingAttributesOnMetadataAllowed) &&
                     newValue.CallerControlledStateTowards == CallerControlledStateTowards.Backward
                    )
                {
                    amc.InsertPermissionAppended(increase  ? 
                                                    PermissionDataKeys.AppendedPermissionTypes.UserChangesIncreaseValueWithAuthorization : 
                                                    PermissionDataKeys.AppendedPermissionTypes.UserChangesDecreaseValueWithAuthorization
                                                );

                }

                // The new role values are written through the data cache after the permission
                // step, so the audit context already carries any appended permission type when the
                // store changes.
                Domain2.Store.Helpers.StoreChangeHelper.RoleQuotas.ChangeRoleQuotaItem(datacache, newValue);


                return response;
            }, true, false, false, false, null);

        }

        #endregion // Settings lowlevel

        #endregion // rest API interface



        #region Helper method



        /// <summary>
        /// Builds a UserInfoFull around the given user and adds each optional section only when its
        /// flag is exactly true; a null or false flag skips that store call. The sections load one
        /// after another in a fixed order, and a trace marker follows each load when
        /// IsTest_LogTRACEDebug is set. The group, external-domain and metadata sections read
        /// user.Guid.Value, so user.Guid must have a value whenever one of those flags is true.
        /// </summary>
        private async Task<UserInfoFull> GetUserInfoFull(
                                            UserInfoBase authUser,
                                            UserInfoBase user,
                                            bool? includingAuthInfo,
                                            bool? includingGroupInfo,
                                            bool? includingGroupGuidsOnly,
                                            UInt32? IncludingGroupsResultType,
                                            bool? includingExternalDomains,
                                            bool? includingMetadataInfo,
                                            bool? includingDeviceInfo,
                                            string transactionName,
                                            MsgCtxAudit auditMessageCtx,
                                            string markToLog)
        {
            if (this.IsTest_LogTRACEDebug)
                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine F0 ({0})", markToLog);

            // The owner context is copied from the user, so the full record carries the same owner
            // user and domain as the base record.
            UserInfoFull uiFull = new UserInfoFull()
            {
                UserInfoBase = user,
                OwnerContext_User = user.OwnerContext_User,
                OwnerContext_Domain = user.OwnerContext_Domain
            };

            if (includingAuthInfo == true)
            {
                uiFull.AuthInfo = await Store.Store.GetInstance().GetUserAuthInfoAsync(user, null, null, transactionName, auditMessageCtx);
                if (this.IsTest_LogTRACEDebug)
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine F1 ({0})", markToLog);
            }

            // GroupInfo is filled when either flag is set. In guid-only mode each entry keeps only
            // Guid and OwnerContext_Domain, which CreateMembersGroupInfo handles.
            if (includingGroupInfo == true || includingGroupGuidsOnly == true)
            {
                uiFull.GroupInfo = new List<GroupInfo>();
                // Each returned tuple holds a parent group's Guid and the creation time of that
                // membership relation. The time becomes ContextRelationCreated on the top-level
                // GroupInfo.
                var resultGroups = await Store.Store.GetInstance().GetUserParentGroupsAsync(user.Guid.Value, transactionName, auditMessageCtx);
                if (this.IsTest_LogTRACEDebug)
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine F2 ({0})", markToLog);

                uiFull.GroupInfo.AddRange(await CreateMembersGroupInfo(authUser, resultGroups, includingGroupGuidsOnly, IncludingGroupsResultType, transactionName, auditMessageCtx));

                if (this.IsTest_LogTRACEDebug)
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine F3 ({0})", markToLog);
            }

            if (includingExternalDomains == true)
            {
                uiFull.ExternalsDomain = await Store.Store.GetInstance().GetUserExternalDomainsAsync(user.Guid.Value, transactionName, auditMessageCtx);
                if (this.IsTest_LogTRACEDebug)
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine F4 ({0})", markToLog);
            }

            if (includingMetadataInfo == true)
            {
                uiFull.UserMetadataInfo = await Store.Store.GetInstance().GetUserMetadataInfoAsync(user.Guid.Value, null, transactionName, auditMessageCtx);
                if (this.IsTest_LogTRACEDebug)
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine F5 ({0})", markToLog);
            }

            if (includingDeviceInfo == true)
            {
                // Unlike the other sections, this call passes the nullable user.Guid itself rather
                // than its Value.
                uiFull.DeviceInfo = await Store.Store.GetInstance().GetDeviceInfoAsync(user.Guid, null, transactionName, auditMessageCtx);
                if (this.IsTest_LogTRACEDebug)
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine F6 ({0})", markToLog);
            }

            return uiFull;
        }



        /// <summary>
        /// Turns a list of group ids into GroupInfo objects for authUser and, depending on the
        /// result type, walks each group's parents. A null result type counts as Flat, so the
        /// top-level groups come back with no parent walk. With Tree, parents hang under their
        /// child in ParentGroups; with ListAllGroups, they are appended to the same result list.
        /// For example, if the user is in A and A's parent is B, Tree gives [A{ParentGroups=[B]}],
        /// ListAllGroups gives [A, B], and Flat gives [A].
        /// </summary>
        private async Task<List<GroupInfo>> CreateMembersGroupInfo(
                                        UserInfoBase authUser,
                                        List<Tuple<Guid, DateTime?>> sourceGroupIds,
                                        bool? includingGroupGuidsOnly,
                                        UInt32? includingGroupsResultType,
                                        string transactionName,
                                        MsgCtxAudit auditMessageCtx)
        {
            // Parent trees are requested from the store only when they will be walked, meaning any
            // result type other than Flat.
            bool includingParentTree = (includingGroupsResultType ?? (UInt32)GroupInfoParentOutputType.Flat) != (UInt32)GroupInfoParentOutputType.Flat;

            // result holds what is returned: top-level groups, plus parents in ListAllGroups mode.
            var result = new List<GroupInfo>();
            // flatResult holds every group placed anywhere in the output, including tree children.
            // It is used to skip a group whose Guid was already emitted, which also stops cycles
            // in the parent graph.
            var flatResult = new List<GroupInfo>();

            // Caches the CanRead outcome per foreign owner domain. The first group met from that
            // domain decides it for every later group of the same domain within this call.
            var checkedExternalDomainsGuidPermission = new Dictionary<Guid, Boolean>();

            // The lambda is first declared as null so that its body can call itself recursively.
            Action<GroupInfo, GroupInfo, DateTime?> fillGroupInfoToResult = null;
            fillGroupInfoToResult = (giParent, giToAdd, relCreated) =>
            {
                // A group already emitted is skipped completely, including its parents. In Tree
                // mode, a group first seen as someone's parent therefore does not appear again at
                // top level.
                if (flatResult.FirstOrDefault(fr => fr.Guid == giToAdd.Guid) == null)
                {
                    var foreignWhatPermission = false;

                    if (
                            giToAdd.OwnerContext_Domain != authUser.OwnerContext_Domain &&
                            !checkedExternalDomainsGuidPermission.ContainsKey(giToAdd.OwnerContext_Domain)
                        )
                    {
                        checkedExternalDomainsGuidPermission.Add(giToAdd.OwnerContext_Domain, IsPermitted(authUser, giToAdd, 0, PermissionTypes.CanRead, auditMessageCtx.PermCtx));
                    }

                    // Sice je member mimo autDomain, ale Authuser je má viditelné. PODLE TOHO SE řídíme.
                    foreignWhatPermission = authUser.OwnerContext_Domain != giToAdd.OwnerContext_Domain && checkedExternalDomainsGuidPermission[giToAdd.OwnerContext_Domain];

                    // giClone is the same object as giToAdd unless it is replaced below, so
                    // changes to giClone also change the object the store returned.
                    var giClone = giToAdd;

                    // In guid-only mode, a new GroupInfo with only Guid and owner domain is
                    // emitted instead of the full record.
                    if (includingGroupGuidsOnly == true)
                    {
                        giClone = new GroupInfo()
                        {
                            Guid = giToAdd.Guid,
                            OwnerContext_Domain = giToAdd.OwnerContext_Domain
                        };
                    }

                    // A foreign group the caller may not read is replaced by a base-data copy
                    // attributed to the caller's own domain.
                    if (authUser.OwnerContext_Domain != giClone.OwnerContext_Domain && !foreignWhatPermission)
                    {
                        giClone = CreateNewGroupInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(giClone, giClone.DomainInfoRole?.Role, authUser.OwnerContext_Domain);
                    }

                    // Only top-level entries get the relation creation time. For nested calls,
                    // relCreated is passed but not used, because giParent is non-null.
                    if (giParent == null)
                    {
                        giClone.ContextRelationCreated = relCreated;
                        result.Add(giClone);
                        flatResult.Add(giClone);
                    }
                    else
                    {
                        // The tree child is also recorded in flatResult, so the dedup check covers
                        // nested groups.
                        if (includingGroupsResultType == (UInt32)GroupInfoParentOutputType.Tree)
                        {
                            if (giParent.ParentGroups == null)
                                giParent.ParentGroups = new List<GroupInfo>();

                            giParent.ParentGroups.Add(giClone);

                            flatResult.Add(giClone);
                        }

                        if (includingGroupsResultType == (UInt32)GroupInfoParentOutputType.ListAllGroups)
                        {
                            result.Add(giClone);
                            flatResult.Add(giClone);
                        }
                    }

                    // Parents are walked only for groups in the caller's domain or foreign groups
                    // the caller may read. A replaced group's parent chain is not followed.
                    if (authUser.OwnerContext_Domain.Equals(giToAdd.OwnerContext_Domain) || foreignWhatPermission)
                    {
                        if (includingGroupsResultType > (UInt32)GroupInfoParentOutputType.Flat && giToAdd.ParentGroups != null && giToAdd.ParentGroups.Count > 0)
                        {
                            // The parent list is copied first. In Tree mode the same object's
                            // ParentGroups is reset below and refilled by the recursive calls, and
                            // without the copy the original parents would be lost or the list
                            // would change during the loop.
                            var parentsToWalk = giToAdd.ParentGroups.ToList();
                            // The reset applies only when giClone is the store's object. A new
                            // guid-only GroupInfo starts without ParentGroups, and the recursion
                            // fills it with processed children.
                            if (includingGroupsResultType == (UInt32)GroupInfoParentOutputType.Tree && ReferenceEquals(giClone, giToAdd))
                                giClone.ParentGroups = null;

                            foreach (var pg2 in parentsToWalk)
                            {
                                // giClone is passed as the parent, so nested entries attach to the
                                // object actually emitted and not to the store's original.
                                fillGroupInfoToResult(giClone, pg2, pg2.ContextRelationCreated);
                            }
                        }
                    }
                }
            };

            foreach (var group in sourceGroupIds)
            {
                // The store result's first element is taken, so each source id is expected to
                // resolve to at least one group. Groups load one by one in the order of
                // sourceGroupIds.
                var giInfo = (await Store.Store.GetInstance().GetGroupInfoAsync(null, group.Item1, null, null, null, null, false, false, includingParentTree, false, transactionName, auditMessageCtx))[0];
                fillGroupInfoToResult(null, giInfo, group.Item2);
            }

            return result;
        }


        /// <summary>
        /// Collects the users of groupId and, for result type 1 or 2, the users of all its ancestor
        /// groups, together with the group's parent GroupInfo list shaped by the same result type.
        /// For any other value, including null, only the direct members are listed, but the parent
        /// groups are still returned.
        /// </summary>
        private async Task<Tuple<List<UserInfoBase>, List<GroupInfo>>> CreateMembersGroupsAndUsersOfGroup(
                                                                UserInfoBase authUser,
                                                                Guid groupId,
                                                                UInt32? resultType,
                                                                string transactionName,
                                                                MsgCtxAudit auditMessageCtx)
        {
            var resultUsers = new List<UserInfoBase>();
            var resultGroups = new List<GroupInfo>();

            // Holds the ids of visited groups, so a group reached through more than one parent
            // path, or through a cycle, is read only once.
            var flatGroupList = new List<Guid>();
            // Caches the CanRead outcome per foreign owner domain, keyed by the first user met
            // from that domain.
            var checkedExternalDomainsGuidPermission = new Dictionary<Guid, Boolean>();

            // The lambda is declared as null first so it can await itself for parent groups.
            Func<Guid, Task> fillUsersFromGroupToResult = null;
            fillUsersFromGroupToResult = async gId =>
            {
                // FirstOrDefault returns the id when it is present and Guid.Empty when it is not,
                // so the branch runs only for groups not yet visited.
                if (flatGroupList.FirstOrDefault(x => x == gId).Equals(Guid.Empty))
                {
                    // The group is marked as visited before its members and parents are read, so a
                    // cycle that leads back to it stops at the check above.
                    flatGroupList.Add(gId);

                    // get users / set values
                    var usersInGroup = await Store.Store.GetInstance().GetGroupUsersAsync(gId, transactionName, auditMessageCtx);

                    foreach (var userInGroup in usersInGroup)
                    {
                        // A user found in several groups is added once. The first group visited
                        // supplies its ContextRelationCreated.
                        if (resultUsers.FirstOrDefault(x => x.Guid == userInGroup.Item1) == null)
                        {
                            // The first element of the store result is taken, so each member id is
                            // expected to resolve to a user.
                            var user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, userInGroup.Item1, null, null, null, null, true, true, true, false, transactionName, auditMessageCtx, false))[0];

                            var foreignWhatPermission = false;

                            if (
                                    user.OwnerContext_Domain != authUser.OwnerContext_Domain &&
                                    !checkedExternalDomainsGuidPermission.ContainsKey(user.OwnerContext_Domain)
                                )
                            {
                                checkedExternalDomainsGuidPermission.Add(user.OwnerContext_Domain, IsPermitted(authUser, user, 0, PermissionTypes.CanRead, auditMessageCtx.PermCtx));
                            }

                            // Sice je member mimo autDomain, ale Authuser je má viditelné. PODLE TOHO SE řídíme.
                            foreignWhatPermission = user.OwnerContext_Domain != authUser.OwnerContext_Domain && checkedExternalDomainsGuidPermission[user.OwnerContext_Domain];

                            // A foreign user the caller may not read is replaced by a base-data
                            // copy attributed to the caller's domain before it is added.
                            if (user.OwnerContext_Domain != authUser.OwnerContext_Domain && !foreignWhatPermission)
                            {
                                user = CreateNewUserBaseInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(user, user.DomainInfoRole?.Role, authUser.OwnerContext_Domain);
                            }

                            // Item2 of the membership tuple is the relation creation time for this
                            // user in the group that first listed them.
                            user.ContextRelationCreated = userInGroup.Item2;
                            resultUsers.Add(user);
                        }
                    }

                    // Parent groups are followed depth-first, one await at a time; visited groups
                    // are skipped on entry.
                    if (resultType == 1 || resultType == 2)
                    {

                        var parentGroups = await Store.Store.GetInstance().GetGroupParentGroupsAsync(gId, transactionName, auditMessageCtx);

                        foreach (var parent in parentGroups)
                        {
                            await fillUsersFromGroupToResult(parent.Item1);
                        }
                    }
                }
            };

            await fillUsersFromGroupToResult(groupId);

            // The parent groups of the starting group are read again here. They feed the group
            // list of the result, which does not include the starting group itself.
            var groupParentsForResultList = await Store.Store.GetInstance().GetGroupParentGroupsAsync(groupId, transactionName, auditMessageCtx);

            // Full group records are requested (guid-only is false), and the same result type
            // decides whether parents come back flat, as a tree or as one list.
            resultGroups.AddRange(await this.CreateMembersGroupInfo(authUser, groupParentsForResultList, false, resultType, transactionName, auditMessageCtx));

            // Item1 holds the deduplicated users and Item2 holds the parent groups.
            return new Tuple<List<UserInfoBase>, List<GroupInfo>>(resultUsers, resultGroups);
        }
        #endregion // Helper method
    }
}
