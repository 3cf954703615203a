/*
 * Implements the user-management calls of the engine API: reading a user's full info, returning a
 * domain permission list, and creating or changing a user. Each method passes its request and a
 * permission context to EngineExtensions.BaseResponseCreator along with a lambda. That lambda
 * receives the authenticated user, a flag about a required change after first login and an audit
 * context, and it builds the response. The write path validates input, works out the permission
 * type, checks permission limits and then runs every store write inside one named transaction,
 * which is committed at the end or rolled back before the exception is rethrown.
 * GetUserFullInfoAsync also has a test mode that returns a fabricated user without touching the
 * store.
 */
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Rules;
using RALROVO.StatServer.Shared.Api;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using RALROVO.StatServer.Shared;

using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using System.ServiceModel;
using RALROVO.Domain2.Engine.ApiImpl;
using System.ServiceModel.Channels;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.Crypto;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Store.Rules.Classes;
using RALROVO.Domain2.Engine.Extensions;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        #region Constructor

        #endregion Constructor

        #region Authentication & Autorization

        #endregion Authentication & Autorization


        #region Implementation of Interface DS_API

        #region UserManagement

        /// <summary>
        /// Takes the real path through BaseResponseCreator unless m_IsTestWithoutLogicAndDB is set;
        /// in that case it returns the hard-coded stub built below.
        /// </summary>
        public async Task<GetUserFullInfoResponse> GetUserFullInfoAsync(GetUserFullInfoRequest getUserFullInfo)
        {
            // The trace line carries the managed thread id and the request's MarkToLog, and
            // MarkToLog is also passed to BaseResponseCreator.
            if (IsTest_LogTRACEDebug)
            {
                Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine 0 ({0})", getUserFullInfo.MarkToLog);
            }

            // The lambda captures this context, so the outer call and the permission check inside
            // the lambda use the same PERM_C_USER value.
            PermissionDataKeys.PermissionContext permissionCtxUser = PermissionDataKeys.PermissionContext.PERM_C_USER;

            if (!m_IsTestWithoutLogicAndDB)
            {
                return await EngineExtensions.BaseResponseCreator<GetUserFullInfoRequest, GetUserFullInfoResponse>(getUserFullInfo, permissionCtxUser,
                    async (GetUserFullInfoRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx) =>
                        {
                            // The two flags are combined with bitwise OR, so the check asks for
                            // both data-read and metadata-read rights at once.
                            PermissionDataKeys.PermissionTypes permissionType = PermissionDataKeys.PermissionTypes.PERM_DATA_READ
                                                                                | PermissionDataKeys.PermissionTypes.PERM_METADATA_READ;

                            // Domain and user guid are passed as null here, while SetUserAsync
                            // supplies the resolved user domain and guid.
                            UserInfoFull userInfo = req.GetUserInfo_CheckPermission(authUser, permissionType
                                                                                    , permissionCtxUser, null, null);

                            // FullAuthData runs only when at least one auth entry exists; a null
                            // or empty list skips it.
                            if (userInfo.AuthInfo != null && userInfo.AuthInfo.Count > 0)
                            {
                                EngineExtensions.FullAuthData(userInfo.AuthInfo);
                            }

                            GetUserFullInfoResponse response = new GetUserFullInfoResponse();
                            if (userInfo != null)
                            {
                                response.SetUserInfoFull(userInfo);
                            }

                            return response;
                        }, true, true, false, IsTest_LogTRACEDebug, getUserFullInfo.MarkToLog);
            }

            // Test path only. A positive value blocks the calling thread for that many
            // milliseconds through Thread.Sleep, and zero or a negative value skips the wait. This
            // path contains no await, so it completes synchronously.
            if (m_TestWithoutLogicAndDB_ThreadSleep > 0)
            {
                System.Threading.Thread.Sleep(m_TestWithoutLogicAndDB_ThreadSleep);
            }

            // The stub user and both of its groups all share m_TestGuid, and the user's Name
            // embeds the request token. The result is a single user with two identical valid
            // groups.
            GetUserFullInfoResponse testResponse = new GetUserFullInfoResponse() { GlobalResult = new GlobalResult() { Result = 0 } };
            testResponse.SetUserInfoFull(new UserInfoFull[] {
                    new UserInfoFull()
                    {
                        UserInfoBase=new UserInfoBase()
                        {
                            Guid=m_TestGuid, UserInfoBaseData=new UserInfoBaseData() { Guid=m_TestGuid, Login="TestLogin",
                                Name="TsetName_"+getUserFullInfo.Token, State=UserInfoBaseData.UserInfoBaseDataKeys_State.USER_Valid }
                        },
                        GroupInfo=new System.Collections.Generic.List<GroupInfo>()
                        {
                            new GroupInfo()
                            {
                                Guid=m_TestGuid, GroupDetail=new GroupDetail() { Guid=m_TestGuid, Name="TestName",
                                                        State=GroupDetail.GroupDetailKeys_State.GROUP_Valid }
                            },
                            new GroupInfo()
                            {
                                Guid=m_TestGuid, GroupDetail=new GroupDetail() { Guid=m_TestGuid, Name="TestName",
                                                         State=GroupDetail.GroupDetailKeys_State.GROUP_Valid }
                            }
                        }
                    }
                });
            return testResponse;
        }

        public async Task<GetUserPermissionListForDomainResponse> GetUserPermissionListForDomainAync(GetUserPermissionListForDomainRequest getUserPermissionListForDomainRequest)
        {
            // Uses the domain-level context PERM_D_USER rather than the PERM_C_USER used by
            // GetUserFullInfoAsync.
            PermissionDataKeys.PermissionContext permissionCtxUser = PermissionDataKeys.PermissionContext.PERM_D_USER;

            return await EngineExtensions.BaseResponseCreator<GetUserPermissionListForDomainRequest, GetUserPermissionListForDomainResponse>(getUserPermissionListForDomainRequest, permissionCtxUser,
                              async (GetUserPermissionListForDomainRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx) =>
                              {
                                  GetUserPermissionListForDomainResponse response = new GetUserPermissionListForDomainResponse();

                                  return response;

                              }, true, true, false, IsTest_LogTRACEDebug, getUserPermissionListForDomainRequest.MarkToLog);
        }

        public async Task<SetUserResponse> SetUserAsync(SetUserRequest setUserRequest)
        {
            // One context, PERM_CD_USER, covers both adding and changing a user. It is reused
            // below for the group-assignment checks.
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.PERM_CD_USER;

            return await EngineExtensions.BaseResponseCreator<SetUserRequest, SetUserResponse>(setUserRequest, permissionCtx,
                async (SetUserRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx) =>
                    {
                        // Stays null unless a branch sets it. A CHANGE request whose UserInfoBase
                        // is null returns a null Guid even though the update still runs.
                        Guid? responseGuid=null;

                        // The predicates mark values to reject. For example, an OperType that is
                        // neither ADD_NEW nor CHANGE is flagged here, and the next line flags a
                        // CHANGE request that has no Guid.
                        EngineExtensions.CheckInputValue(req.OperType, "operType", x => x != (uint)ChangeType.ADD_NEW && x != (uint)ChangeType.CHANGE);
                        EngineExtensions.CheckInputValue(req.OperType, "guid", x => x == (uint)ChangeType.CHANGE && !req.Guid.HasValue);
                        EngineExtensions.CheckInputValue(req.GetUserInfoRaw(), "userInfo", null);
                        EngineExtensions.CheckInputValue(req.Domain, "domain", x => x == Guid.Empty);

                        // The permission type depends on the authenticated user, the target guid,
                        // the domain and the operation. It is stored on the audit context so that
                        // later audited store calls carry it.
                        PermissionDataKeys.PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx
                                                                                            , req.Guid, req.Domain, req.OperType);
                        auditMessageCtx.PermType = permissionType;

                        Guid userDomain = Guid.Empty;
                        Guid userGuid = Guid.Empty;
                        // For CHANGE, the domain checked is the one that owns the existing user,
                        // taken from the first store result, and not necessarily req.Domain.
                        // userGuid becomes the target user's id.
                        if (req.OperType == (uint)ChangeType.CHANGE)
                        {
                            /* get domain of user */
                            userDomain = (await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain, req.Guid.Value, auditMessageCtx: auditMessageCtx))[0].OwnerContext_Domain;
                            userGuid = req.Guid.Value;
                        }
                        else
                        {
                            // For ADD_NEW the user does not exist yet, so the request domain is
                            // used and userGuid stays Guid.Empty.
                            userDomain = req.Domain;
                        }

                        UserInfoFull userInfo = req.GetUserInfo_CheckPermission(authUser, permissionType
                                                                                , permissionCtx, userDomain, userGuid);

                        if (userInfo.AuthInfo != null && userInfo.AuthInfo.Count > 0)
                        {
                            // Auth entries are completed from the raw user info in the request,
                            // and only when at least one entry is present.
                            userInfo.AuthInfo.FillAuthDataFromKVData(req.GetUserInfoRaw());
                        }

                        if (userInfo.UserInfoBase != null)
                        {
                            // This limit check runs before any transaction is started. A refusal
                            // throws BadPermissionRight with nothing to roll back.
                            if (!(await this.CheckPermissionLimitsAsync(authUser, userInfo.UserInfoBase, req.Domain, null, auditMessageCtx)))
                            {
                                throw new DomainException(DomainExceptionType.BadPermissionRight,
                                                                            "User hasn't rights or hasn't role for permission change");
                            }
                        }

                        // A fresh Guid makes each call's transaction name unique. Every store,
                        // rules and auth call below receives this name so that all of their writes
                        // belong to the same transaction.
                        String transactionName = "SetUser_" + Guid.NewGuid().ToString();
                        Store.Store.GetInstance().StartTransaction(transactionName);
                        try
                        {
                            switch (req.OperType)
                            {
                                case (uint)ChangeType.ADD_NEW:

                                    // Creating users is refused while the authenticated user still
                                    // has to change their authentication. For CHANGE the flag is
                                    // passed on to UpdateUserAsync instead.
                                    if (authUserChangeAfter1stLogin)
                                    {
                                        throw new DomainException(DomainExceptionType.UserMustChangeAuth, "User must change his authentication");
                                    }

                                    /* chech values */
                                    userInfo.CheckInputsToNull(
                                        new UserInfoFull.UserInfoFullKeys[] {
                                            UserInfoFull.UserInfoFullKeys.AdditionalInfo,
                                            UserInfoFull.UserInfoFullKeys.UserInfoBase_Guid }
                                        );

                                    userInfo.UserInfoBase.CheckInputsToNull(
                                                new UserInfoBase.UserInfoBaseKeys[] {
                                                    UserInfoBase.UserInfoBaseKeys.DomainInfoRole_Guid } );

                                    userInfo.UserInfoBase.UserInfoBaseData.CheckInputsToNullAnToStringEmpty(
                                                new UserInfoBaseData.UserInfoBaseDataKeys[] {
                                                    UserInfoBaseData.UserInfoBaseDataKeys.Guid } );

                                    userInfo.UserInfoBase.CheckInputsToNull(
                                                new UserInfoBase.UserInfoBaseKeys[] {
                                                    UserInfoBase.UserInfoBaseKeys.Guid } );

                                    userInfo.UserInfoBase.DomainInfoRole.CheckInputsToNullAnToStringEmpty(
                                                new DomainInfoRole.DomainInfoRoleKeys[] {
                                                    DomainInfoRole.DomainInfoRoleKeys.Guid } );

                                    // The role's domain is overwritten with the request domain, so
                                    // any domain the client sent in DomainInfoRole is discarded.
                                    userInfo.UserInfoBase.DomainInfoRole.DomainInfo
                                        = new DomainInfoDetail() { Guid = req.Domain };

                                    // The creator is always the authenticated caller. State
                                    // defaults to USER_Valid only when the client left it unset.
                                    userInfo.UserInfoBase.UserInfoBaseData.Creator = authUser.Guid;
                                    if (!userInfo.UserInfoBase.UserInfoBaseData.State.HasValue)
                                    {
                                        userInfo.UserInfoBase.UserInfoBaseData.State = UserInfoBaseData.UserInfoBaseDataKeys_State.USER_Valid;
                                    }

                                    if (userInfo.UserInfoBase.UserInfoDetail == null)
                                    {
                                        userInfo.UserInfoBase.UserInfoDetail = new UserInfoDetail();
                                    }
                                    // Created copies ValidFrom, so both hold the same UtcNow
                                    // instant instead of two slightly different reads.
                                    userInfo.UserInfoBase.UserInfoDetail.ValidFrom = DateTime.UtcNow;
                                    userInfo.UserInfoBase.UserInfoDetail.Created = userInfo.UserInfoBase.UserInfoDetail.ValidFrom;

                                    if (userInfo.UserInfoBase.PermissionInfo_Diff != null && userInfo.UserInfoBase.PermissionInfo_Diff.Count > 0)
                                    {
                                        // Diff permissions are computed before the insert and
                                        // inside the same transaction. Role.Value throws
                                        // InvalidOperationException if the role has no value.
                                        await StoreRules.ComputeUserDIFFPermision(userInfo.UserInfoBase, req.Domain, userInfo.UserInfoBase.DomainInfoRole.Role.Value, transactionName, auditMessageCtx);
                                    }

                                    // The user is inserted first because the auth, group, metadata
                                    // and device records below all need the store-assigned guid.
                                    // The guid is then copied into both userInfo and UserInfoBase.
                                    Guid newUserGuid = await Store.Store.GetInstance().InsertUserAsync(userInfo.UserInfoBase, transactionName, auditMessageCtx);
                                    responseGuid = newUserGuid;
                                    userInfo.OwnerContext_User = newUserGuid;
                                    userInfo.UserInfoBase.Guid = newUserGuid;

                                    if (userInfo.AuthInfo != null && userInfo.AuthInfo.Count > 0)
                                    {
                                        foreach (AuthInfo authInfo in userInfo.AuthInfo)
                                        {
                                            // Each auth entry is stamped with the new user as
                                            // owner before it is created, within the same
                                            // transaction.
                                            authInfo.OwnerContext_User = newUserGuid;
                                            await AuthProvider.GetInstance().CreateNewAuthAsync(authInfo, userInfo.UserInfoBase, transactionName, auditMessageCtx);
                                        }
                                    }

                                    if (userInfo.GroupInfo != null && userInfo.GroupInfo.Count > 0)
                                    {
                                        foreach (GroupInfo groupInfo in userInfo.GroupInfo)
                                        {
                                            // Group entries without a Guid are skipped. Each
                                            // remaining group is loaded inside the transaction,
                                            // and the caller must be permitted on its user list
                                            // with a permission type recomputed for the group's
                                            // owning domain. A refusal throws InsufficientRights,
                                            // and the catch below then rolls back the whole
                                            // creation, including the already inserted user.
                                            if (groupInfo.Guid.HasValue)
                                            {
                                                GroupInfo gi = (await Store.Store.GetInstance().GetGroupInfoAsync(null, groupInfo.Guid.Value, transactionName: transactionName, auditMessageCtx: auditMessageCtx))[0];
                                                if (!PermissionManager.IsPermitted(authUser, gi, GroupInfo.GroupInfoKeys.UserItemList_List
                                                                , PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, gi.OwnerContext_Domain, req.OperType), permissionCtx))
                                                {
                                                    throw new DomainException(DomainExceptionType.InsufficientRights, "User hasn't right for assign/remove user from group: " + gi.Guid);
                                                }

                                                await Store.Store.GetInstance().AssignUserToGroupAsync(newUserGuid, groupInfo.Guid.Value, transactionName, auditMessageCtx);
                                            }
                                        }
                                    }

                                    if (userInfo.UserMetadataInfo != null && userInfo.UserMetadataInfo.Count > 0)
                                    {
                                        foreach (UserMetadataInfo metadataInfo in userInfo.UserMetadataInfo)
                                        {
                                            // Metadata and devices are owned by the request domain
                                            // and the new user, regardless of the owner values the
                                            // client sent.
                                            metadataInfo.OwnerContext_Domain = req.Domain;
                                            metadataInfo.OwnerContext_User = newUserGuid;
                                            await Store.Store.GetInstance().InsertUserMetadataInfoAsync(newUserGuid, metadataInfo, false, transactionName, auditMessageCtx);
                                        }
                                    }

                                    if (userInfo.DeviceInfo != null && userInfo.DeviceInfo.Count > 0)
                                    {
                                        foreach (DeviceInfo device in userInfo.DeviceInfo)
                                        {
                                            device.OwnerContext_Domain = req.Domain;
                                            device.OwnerContext_User = newUserGuid;
                                            await Store.Store.GetInstance().InsertDeviceAsync(device, transactionName, auditMessageCtx);
                                        }
                                    }
                                    break;

                                case (uint)ChangeType.CHANGE:
                                    if (userInfo.UserInfoBase != null)
                                    {
                                        // The guid from the request overrides any guid in the
                                        // body, so the update targets the user that the permission
                                        // checks were made against.
                                        userInfo.UserInfoBase.Guid = req.Guid.Value;
                                        responseGuid = req.Guid;
                                    }
                                    // Update permissions and the after-first-login rule are
                                    // handled inside UpdateUserAsync, which receives the same
                                    // transaction name.
                                    await this.UpdateUserAsync(userInfo, req.Domain, authUser, permissionType, permissionCtx, req.OperType, authUserChangeAfter1stLogin, transactionName, auditMessageCtx);
                                    break;
                            }

                            // Commit is reached only after the switch finishes without an
                            // exception, so a partially built user is never committed.
                            Store.Store.GetInstance().CommitTransaction(transactionName);
                        }
                        catch
                        {
                            // Any exception, including the DomainExceptions thrown above, rolls
                            // back every write made under this name. The bare throw then rethrows
                            // it with its original stack trace.
                            Store.Store.GetInstance().RollbackTransaction(transactionName);
                            throw;
                        }

                        // Returns the new user's guid for ADD_NEW and the request guid for CHANGE,
                        // or null when neither branch set it.
                        return new SetUserResponse() { Guid=responseGuid };
                    },true, false, false,false); //at this engine level, we don't know guid domain at the start, so "false"
        }
        #endregion UserManagement

        #endregion Implementation of Interface DS_API
    }
}
