/*
 * Creates or updates a user together with its authentication entries, group memberships, metadata
 * and devices, and inserts or updates one user's metadata for a single application. Both entry
 * points hand a lambda to EngineExtensions.BaseResponseCreator, which passes in the authenticated
 * user, a flag for a user who must still change authentication after first login, and an audit
 * context. Each lambda first validates input and checks permissions, then does all its writes
 * under one store transaction whose name includes a fresh Guid. Any exception inside that scope
 * rolls the transaction back and is rethrown; otherwise the transaction is committed before the
 * response is built.
 */
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Rules;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.Engine.Extensions;

namespace RALROVO.Domain2.Engine
{
  #region API IMPLEMENTATION

  /**
  * Implementing individual API calls.
  * Each call creates prepared input data in input message, calls
  * specific methods for performing actual operations, encapsulated in data
  * and relation managers. Results (processed data) are encapsulated in api return
  * class.
  *  */
  public partial class Domain2ApiImpl : IDisposable
  {
    #region Interface methods

    #region USER

    /// <summary>
    ///
    /// OperType
    /// - 0: Create
    ///   Params: userInfoBase, optional list of groups, domain1..n
    /// - 1: Update userInfoBase and GroupList
    ///   Params: guid (for searching)
    ///           userInfoBase
    ///           optional new list of groups
    ///           domain1..n
    /// </summary>
    /// <param name="setUserRequest"></param>
    /// <param name="debugDiagnostic"></param>
    /// <returns></returns>
    public async Task<SetUserResponse> SetUserAsync(SetUserRequest setUserRequest, DebugDiagnostic debugDiagnostic)
    {
      // The SetUser permission context is passed both to the response wrapper and to every
      // permission decision below, so all checks in this call are judged in the same context.
      var permissionCtx = PermissionDataKeys.PermissionContext.SetUser;
      // Whatever the lambda returns becomes the response. Exceptions thrown inside it, including
      // the DomainException cases below, leave through the wrapper.
      return await EngineExtensions.BaseResponseCreator<SetUserRequest, SetUserResponse>(
          setUserRequest,
          Logger,
          permissionCtx,
          debugDiagnostic,
          async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
          {
            // This stays null unless a user is created, or an update carries a UserInfoBase. So an
            // update that changes only other parts returns a response with a null Guid.
            Nullable<Guid> responseGuid = null;

            // operType
            EngineExtensions.CheckInputValue(req.OperType, "operType",
                (x) => { return !(x == (uint)DB.OperType.CreateUpdate || x == (uint)DB.OperType.Update); });
            // for update - need guid
            EngineExtensions.CheckInputValue(req.OperType, "guid",
                (x) => { return ((x == (uint)DB.OperType.Update) && req.Guid == null); });
            // userInfo
            EngineExtensions.CheckInputValue(req.GetUserInfoRaw(), "userInfo", null);
            // check domain guid
            EngineExtensions.CheckInputValue(req.Domain, "domain", (x) => { return x == Guid.Empty; });
            //DOMAIN (append also the domain guid specified in the request or NULL if part of parent object (i.e. user guid))
            PermissionDataKeys.PermissionTypes permissionType =
                PermissionExtension.DeterminePermissionType(authUser, permissionCtx, req.Guid, req.Domain, req.OperType);
            // update permissionType for further auditMessage
            auditMessageCtx.PermType = permissionType;

            // These defaults apply to a create: the permission check gets req.Domain and
            // Guid.Empty as the target guid.
            Guid containingDomain = Guid.Empty;
            // For an update this receives the target user's guid before it is passed to
            // GetUserInfo_CheckPermission.
            Guid updateGuidForPermCheck = Guid.Empty;
            // On update, the permission check uses the domain that the stored user belongs to, not
            // the domain in the request. The lookup runs before the transaction starts, so it is
            // not part of the rolled-back work.
            if (req.OperType == (uint)DB.OperType.Update)
            {
              //we need the domain of the user to be updated
              containingDomain = (await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain, req.Guid.Value, null, null, null, null, false, false, false, false, null, auditMessageCtx))[0].OwnerContext_Domain;
              // req.Guid has a value here because the earlier guid check rejects an Update request
              // without one.
              updateGuidForPermCheck = req.Guid.Value;
            }
            else
            {
              // we need domain only to make permission check later on
              containingDomain = req.Domain;
            }
            // GET USER INFO
            UserInfoFull userInfo = req.GetUserInfo_CheckPermission(authUser, permissionType, permissionCtx, containingDomain, updateGuidForPermCheck);

            // AUTH (any kind of)
            if (userInfo.AuthInfo != null && userInfo.AuthInfo.Count > 0)
            {
              // The raw user info is cast to a list of key/value pairs, and the auth entries take
              // their data from those same pairs. The cast throws InvalidCastException if the raw
              // value has another type.
              userInfo.AuthInfo.FillAuthDataFromKVData((List<KeyValuePair<string, object>>)req.GetUserInfoRaw());
            }

            //check permission limits of target user
            if (userInfo.UserInfoBase != null)
            {
              // The limit check needs only the parsed UserInfoBase and the request domain. It runs
              // before any write, so a refusal leaves nothing to roll back.
              bool permLimitOk = await CheckPermissionLimitsAsync(authUser, userInfo.UserInfoBase, req.Domain, null, auditMessageCtx);
              if (!permLimitOk)
              {
                // Raised before the transaction starts, so the catch block below never sees it.
                throw new DomainException(DomainExceptionType.DOMAIN_LIMITS_EXCEEDED, "User hasn't rights or hasn't role for permission change");
              }
            }

            // Appending a new Guid gives each call its own transaction name. Every store and auth
            // call below passes this name so that all of them commit or roll back together.
            String transactionName = "SetUser_" + Guid.NewGuid().ToString();
            // transaction scope for insert and update, including metadata and more tables
            Store.Store.GetInstance().StartTransaction(transactionName);
            // The try covers both branches and the commit. The bare throw in the catch rethrows
            // the original exception after rollback, keeping its stack trace.
            try
            {
              // Only the two accepted operation types reach this point, because the operType check
              // above rejects every other value. That is why there is no default case.
              switch (req.OperType)
              {
                // Create runs five steps in order: user, auth entries, groups, metadata, devices.
                // Every later step needs the guid returned by the user insert.
                case (uint)DB.OperType.CreateUpdate:
                  {
                    //1. create user
                    //check if is authUserChangeAfter1stLogin and need to change password
                    if (authUserChangeAfter1stLogin)
                    {
                      // A user still bound to change authentication after first login may not
                      // create users. The transaction is already open but nothing has been written
                      // yet.
                      throw new DomainException(DomainExceptionType.CHANGE_AFTER_1ST_LOGIN,
                          "User must change his authentication");
                    }

                    // check if minimal params are entered
                    // userinfobase and auth mandatory
                    userInfo.CheckInputsToNull(UserInfoFull.UserInfoFullKeys.UserInfoBase, UserInfoFull.UserInfoFullKeys.AuthInfo);
                    // domain role mandatory
                    userInfo.UserInfoBase.CheckInputsToNull(UserInfoBase.UserInfoBaseKeys.DomainInfoRole);
                    // name must not be empty
                    userInfo.UserInfoBase.UserInfoBaseData.CheckInputsToNullAnToStringEmpty(UserInfoBaseData.UserInfoBaseDataKeys.Name);
                    // email (261 keeps it in UserInfoDetail.Mail) is filled with an empty
                    // string below when not sent
                    // over domain mandatory
                    userInfo.UserInfoBase.DomainInfoRole.CheckInputsToNullAnToStringEmpty(DomainInfoRole.DomainInfoRoleKeys.Role);

                    // prepare other data for insert
                    // prepare domain info for role
                    userInfo.UserInfoBase.DomainInfoRole.DomainInfo = new DomainInfoDetail() { Guid = req.Domain };
                    //creator is user inside the authentication token
                    userInfo.UserInfoBase.UserInfoBaseData.Creator = authUser.Guid;
                    // A missing state defaults to OK, so a new user is active unless the request
                    // says otherwise.
                    if (userInfo.UserInfoBase.UserInfoBaseData.State == null)
                    {
                      userInfo.UserInfoBase.UserInfoBaseData.State = UserInfoBaseData.UserInfoBaseDataKeys_State.OK;
                    }
                    // prepare UserInfoDetail for transaction
                    if (userInfo.UserInfoBase.UserInfoDetail == null)
                      userInfo.UserInfoBase.UserInfoDetail = new UserInfoDetail();
                    // Mail is stored as an empty string rather than null when the request leaves
                    // it out.
                    if (userInfo.UserInfoBase.UserInfoDetail.Mail == null)
                      userInfo.UserInfoBase.UserInfoDetail.Mail = string.Empty;
                    // ValidFrom and Created get the same UTC instant, because Created is copied
                    // from ValidFrom rather than read from the clock a second time.
                    userInfo.UserInfoBase.UserInfoDetail.ValidFrom = DateTime.UtcNow;
                    userInfo.UserInfoBase.UserInfoDetail.Created = userInfo.UserInfoBase.UserInfoDetail.ValidFrom;

                    // prepare difference in permissions - if exist
                    if (userInfo.UserInfoBase.PermissionInfo_Diff != null && userInfo.UserInfoBase.PermissionInfo_Diff.Count > 0)
                    {
                      // The permission difference is computed before the insert, inside the same
                      // transaction. Role.Value is present because the role checks above reject a
                      // missing or empty role.
                      await StoreRules.ComputeUserDIFFPermision(userInfo.UserInfoBase, req.Domain,
                          userInfo.UserInfoBase.DomainInfoRole.Role.Value, transactionName, auditMessageCtx);
                    }

                    // insert user
                    Guid newUserGuid = await Store.Store.GetInstance().InsertUserAsync(userInfo.UserInfoBase, transactionName, auditMessageCtx);
                    // The store-generated guid is copied to the response, the full info and the
                    // base record, so the following steps all point at the new user.
                    responseGuid = newUserGuid;
                    userInfo.OwnerContext_User = newUserGuid;
                    userInfo.UserInfoBase.Guid = newUserGuid;

                    // 2. create auth  (for given domain - provider splitted ) - can be more authentications in list
                    if (userInfo.AuthInfo != null && userInfo.AuthInfo.Count > 0)
                    {
                      // Each auth entry is created through the auth provider under the same
                      // transaction name. A failure in any entry rolls back the user insert as
                      // well.
                      foreach (AuthInfo ai in userInfo.AuthInfo)
                      {
                        // set guid in the authInfo
                        ai.OwnerContext_User = newUserGuid;
                        // call provider - to ensure consistency and stay inside provider segment
                        await AuthProvider.GetInstance().CreateNewAuthAsync(ai, userInfo.UserInfoBase, transactionName, auditMessageCtx);
                      }
                    }
                    // 3. add user to group - can be more groups in list
                    if (userInfo.GroupInfo != null && userInfo.GroupInfo.Count > 0)
                    {
                      // Groups are handled one at a time. An exception on any of them abandons the
                      // whole create.
                      foreach (GroupInfo gi in userInfo.GroupInfo)
                      {
                        // A group entry without a guid is skipped silently and produces no error.
                        if (gi.Guid != null)
                        {
                          // The group is read inside the transaction. Permission is then judged
                          // against the group's own owning domain, not the request domain.
                          GroupInfo groupInfo = (await Store.Store.GetInstance().GetGroupInfoAsync(null, gi.Guid.Value, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx))[0];
                          // check if user can assign group to them & if user can be saved to the domain
                          if (!PermissionManager.IsPermitted(authUser, groupInfo, GroupInfo.GroupInfoKeys.ChildUsers,
                              PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, groupInfo.OwnerContext_Domain, req.OperType),
                              permissionCtx))
                          {
                            // Refusing one group rolls back the new user and any groups already
                            // assigned in this call.
                            throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                                "User hasn't right for assign/remove user from group: " + groupInfo.Guid);
                          }
                          // Membership is recorded by the two guids alone; the other fields of the
                          // request's group entry are not used.
                          await Store.Store.GetInstance().AssignUserToGroupAsync(newUserGuid, gi.Guid.Value, transactionName, auditMessageCtx);
                        }
                      }
                    }
                    // 4. add metadata
                    if (userInfo.UserMetadataInfo != null && userInfo.UserMetadataInfo.Count > 0)
                    {
                      // Each metadata entry is forced into the request domain and the new user,
                      // overriding whatever owner values the request sent.
                      foreach (UserMetadataInfo umi in userInfo.UserMetadataInfo)
                      {
                        // set guid for fields
                        umi.OwnerContext_Domain = req.Domain;
                        umi.OwnerContext_User = newUserGuid;
                        // Passing false for the replace flag, unlike SetMetadataAsync which
                        // forwards req.Replace.
                        await Store.Store.GetInstance().InsertUserMetadataInfoAsync(newUserGuid, umi, false, transactionName, auditMessageCtx);
                      }
                    }
                    // 5. add device(s) (if any)
                    if (userInfo.DeviceInfo != null && userInfo.DeviceInfo.Count > 0)
                    {
                      // Devices are stamped with the same owner context as metadata before each
                      // insert.
                      foreach (DeviceInfo di in userInfo.DeviceInfo)
                      {
                        // set guid for fields
                        di.OwnerContext_Domain = req.Domain;
                        di.OwnerContext_User = newUserGuid;
                        await Store.Store.GetInstance().InsertDeviceAsync(di, transactionName, auditMessageCtx);
                      }
                    }
                  }
                  break;
                // Updates are delegated to UpdateUserAsync, which gets the same transaction name,
                // so its writes commit or roll back with this call.
                case (uint)DB.OperType.Update:
                  {
                    // assign guid - for other methods
                    if (userInfo.UserInfoBase != null)
                    {
                      // Setting the base guid tells UpdateUserAsync which stored user to change.
                      userInfo.UserInfoBase.Guid = req.Guid.Value;
                      // we have to alter data in response
                      responseGuid = req.Guid;
                    }
                    await UpdateUserAsync(userInfo, req.Domain, authUser, permissionType, permissionCtx, req.OperType, authUserChangeAfter1stLogin, transactionName, auditMessageCtx);
                  }
                  break;
              }
              //commit
              Store.Store.GetInstance().CommitTransaction(transactionName);
            }
            catch
            {
              //rollback
              Store.Store.GetInstance().RollbackTransaction(transactionName);
              throw;
            }
            // Built only after a successful commit. For a create it carries the new user's guid.
            return new SetUserResponse() { Guid = responseGuid };
          });
    }

    #endregion USER

    #region SET_METADATA

    /// <summary>
    /// Inserts and updates metadata entries for one user and one application, splitting them by
    /// whether an entry already has a guid.
    /// </summary>
    public async Task<SetMetadataResponse> SetMetadataAsync(
        SetMetadataRequest setMetadataRequest,
        DebugDiagnostic debugDiagnostic)
    {
      // Uses the SetMetadata context, which is separate from SetUser, for every check in this
      // call.
      var permissionCtx = PermissionDataKeys.PermissionContext.SetMetadata;
      return await EngineExtensions.BaseResponseCreator<SetMetadataRequest, SetMetadataResponse>(
              setMetadataRequest,
              Logger,
              permissionCtx,
              debugDiagnostic,
              async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
              {
                                EngineExtensions.CheckInputValue(req.GetMetadataRaw(), "metadata", null);
                                // At least one of App and AppId must be sent. The request is
                                // rejected only when both are null.
                                EngineExtensions.CheckInputValue(req.App, "app or appId", (x) => { return ((x == null) && req.AppId == null); });

                                // App takes precedence: with App = 5 and AppId = 7 the id used is
                                // 5; with App null and AppId = 7 it is 7.
                                uint appId = req.App != null ? req.App.Value : req.AppId.Value;
                                // distinguish data to update and insert
                                UserMetadataInfo umi2Ins = new UserMetadataInfo()
                                {
                                  ApplicationInfo = await Store.Store.GetInstance().GetApplicationInfoAsync(appId, null,
                                  auditMessageCtx),
                                  Metadata = new List<UserMetadataInfoData>()
                                };
                                // The insert container is tied to the request's domain and user,
                                // so each new entry is saved against them.
                                umi2Ins.OwnerContext_Domain = req.Domain;
                                umi2Ins.OwnerContext_User = req.User;

                                // A second container for updates fetches the application info
                                // again, with the same id, as a separate call.
                                UserMetadataInfo umi2Upd = new UserMetadataInfo()
                                {
                                  ApplicationInfo = await Store.Store.GetInstance().GetApplicationInfoAsync(appId, null,
                                  auditMessageCtx),
                                  Metadata = new List<UserMetadataInfoData>()
                                };
                                umi2Upd.OwnerContext_Domain = req.Domain;
                                umi2Upd.OwnerContext_User = req.User;

                                // Each entry goes into exactly one container, based only on its
                                // guid.
                                foreach (UserMetadataInfoData umid in req.GetMetadata(req.Domain, req.User, true))
                                {
                                  // An entry with a null or empty key rejects the whole request
                                  // before the transaction starts.
                                  EngineExtensions.CheckInputValue(umid.Key, "key can not be empty", EngineExtensions.CheckInputsNotNullOrEmtyPredicate);
                                  // A null guid or Guid.Empty means insert. For example, an entry
                                  // with Guid.Empty is treated as new, not as an update to an
                                  // existing entry.
                                  if (umid.Guid != null && umid.Guid != Guid.Empty)
                                  {
                                    umi2Upd.Metadata.Add(umid);
                                  }
                                  else
                                  {
                                    umi2Ins.Metadata.Add(umid);
                                  }
                                }

                                String transactionName = "SetMetadata_" + Guid.NewGuid().ToString();
                                // transaction scope - update and insert
                                Store.Store.GetInstance().StartTransaction(transactionName);
                                try
                                {
                                  // Inserts are checked with operation type 0. The key-level check
                                  // is made against the first entry of the container only.
                                  if (umi2Ins.Metadata.Count > 0)
                                  {
                                    // check permidDenied
                                    PermissionDataKeys.PermissionTypes permissionType =
                                            PermissionExtension.DeterminePermissionType(authUser, permissionCtx, req.User, req.Domain, 0);
                                    if (!PermissionManager.IsPermitted(authUser, umi2Ins.Metadata[0], UserMetadataInfoData.UserMetadataInfoDataKeys.Key, permissionType, permissionCtx))
                                    {
                                      throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to create metadata for this user (II)");
                                    }

                                    // req.Replace is forwarded to the store's insert unchanged.
                                    await Store.Store.GetInstance().InsertUserMetadataInfoAsync(req.User, umi2Ins, req.Replace, transactionName, auditMessageCtx);
                                  }
                                  // Updates are checked with operation type 1 and must pass two
                                  // checks: one on the container's Metadata key and one on the
                                  // first entry's Key.
                                  if (umi2Upd.Metadata.Count > 0)
                                  {
                                    // check if can be updated
                                    PermissionDataKeys.PermissionTypes permissionType =
                                            PermissionExtension.DeterminePermissionType(authUser, permissionCtx, req.User, req.Domain, 1);
                                    if (!PermissionManager.IsPermitted(authUser, umi2Upd, UserMetadataInfo.UserMetadataInfoKeys.Metadata, permissionType, permissionCtx))
                                    {
                                      throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to update metadata for this user (I)");
                                    }
                                    if (!PermissionManager.IsPermitted(authUser, umi2Upd.Metadata[0], UserMetadataInfoData.UserMetadataInfoDataKeys.Key, permissionType, permissionCtx))
                                    {
                                      throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to update metadata for this user (II)");
                                    }

                                    // Runs after any inserts in the same transaction. After this
                                    // block the last-update record is refreshed even when both
                                    // lists were empty.
                                    await Store.Store.GetInstance().UpdateUserMetadataInfoAsync(req.User, umi2Upd, transactionName, auditMessageCtx);
                                  }
                                  // update usermetadataInfo lastupdate
                                  await UpdateUserLastUpdateAsync(authUser.Guid.Value, req.User);

                                  //commit
                                  Store.Store.GetInstance().CommitTransaction(transactionName);
                                }
                                catch
                                {
                                  //rollback
                                  Store.Store.GetInstance().RollbackTransaction(transactionName);
                                  // Rethrows after rollback, so the wrapper sees the original
                                  // failure.
                                  throw;
                                }

                                // Success carries no data; reaching this line means the
                                // transaction was committed.
                                return new SetMetadataResponse();
                              });
    }
    #endregion

    #endregion Interface methods
  }

  #endregion API IMPLEMENTATION
}
