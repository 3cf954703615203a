/*
 * Implements two operations of the domain API service: changing the domain role of a batch of
 * users, and reading full domain information together with its limitations and auth-type policies.
 * Each opens a store transaction under a context id made unique with a new Guid, passes that id to
 * the store calls, commits at the end, and rolls back and rethrows on any exception. The
 * permission type is computed once per call and copied onto the audit context. Each slice of
 * domain data (full user list, trimmed user list, contacts) is released only if PermissionManager
 * allows the matching key. GetDomainInfo has an expanding path that walks every matching domain
 * and may hand users to a background worker, and a direct path for one domain. The expanding path
 * also updates shared instance fields under a lock, since the service runs as a single instance
 * with concurrent calls.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;

using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.RemoteData;

using RALROVO.Domain2.Store;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.Constants;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Engine.Extensions;
using System.Threading.Tasks;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoDetail;
using static RALROVO.Domain2.Shared.DataModel.UserInfoBase;
using RALROVO.Domain2.Shared.RabbitMQ;
using RALROVO.Domain2.Shared.Remote.Api.I_DR_API;
using RALROVO.Domain2.Shared.Exceptions;
using Newtonsoft.Json;
using RALROVO.Domain2.Engine.Users;
using System.Configuration;

#endregion

namespace RALROVO.Domain2.Engine.ApiImpl
{
    [ServiceBehavior(Namespace = "http://services.example/DS_API_REST", ConcurrencyMode = ConcurrencyMode.Multiple, InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public partial class Domain2API_Impl : I_DS_API
    {
        /// <summary>
        /// Validates the whole request, then, inside one transaction, resolves each requested user,
        /// checks the caller may grant the requested role in the domain, and stores the new role.
        /// Every user in the batch shares that transaction, so a failure on any entry leads to a
        /// rollback of the whole batch before the exception is rethrown.
        /// </summary>
        public async Task<ChangeUserDomainRoleResponse> ChangeUserDomainRole(ChangeUserDomainRoleRequest req, UserInfoBase authUser, AuditMessageCtx auditMessageCtx)
        {
            // Check input values - start
            req.Users.CheckInputValue(
                "User/UserFullyQualifiedName",
                x => x == null || x.Length == 0 ||
                    Array.Exists(
                        x,
                        y => y == null || (y.User == null && String.IsNullOrEmpty(y.UserFullyQualifiedName))
                    )
            );
            // An empty Guid counts as no domain given.
            req.Domain.CheckInputValue(
                "Domain",
                x => x == Guid.Empty
            );

            // Receives the parsed value only because TryParseEnum needs an out argument; the
            // parsed role is read again later with Enum.Parse.
            DomainInfoRoleKeys_Role roleForCheckInput;
            // Each role must parse by name into DomainInfoRoleKeys_Role. This check lets the
            // Enum.Parse call inside the loop run without a parse failure.
            req.Users.CheckInputValue(
                "Role",
                x => x == null || x.Length == 0 ||
                    Array.Exists(
                        x,
                        y => !DataModelHelpers.TryParseEnum<DomainInfoRoleKeys_Role>(y.Role.ToString(), out roleForCheckInput)
                    )
            );
            // Check input values - end

            var ctxId = "ChangeUserDomainRole_" + Guid.NewGuid().ToString();
            // Must run before the first store call, because every later Store call and the commit
            // or rollback refer to the transaction by ctxId.
            Store.Store.GetInstance().StartTransaction(ctxId);

            // Any exception from here on reaches the catch, which rolls back this transaction and
            // rethrows the original exception unchanged.
            try
            {
                // Takes the first detail of the requested domain. Indexing [0] throws on an empty
                // list, and that ends in a rollback.
                var detailDomainInfo = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain, null, null, null, null, ctxId, auditMessageCtx))[0];
                // Permission type is worked out against the domain's owner context, and the same
                // value is reused for every user in the batch.
                var permType = PermissionExtension.DeterminePermissionType(authUser, this.permissionCtx, null, detailDomainInfo.OwnerContext_Domain, null);
                auditMessageCtx.PermType = permType;

                // Users are handled one after another in request order, so a failure on the third
                // entry comes after the first two changes were already sent to the store in this
                // transaction.
                foreach (UsersDomainRoleForRequests domainRol in req.Users)
                {
                    // Safe after the input check, which rejected any role that does not parse.
                    DomainInfoRoleKeys_Role role = (DomainInfoRoleKeys_Role)Enum.Parse(typeof(DomainInfoRoleKeys_Role), domainRol.Role.ToString());

                    UserInfoBase user = null;

                    // A user Guid takes precedence; the fully qualified name is used only when the
                    // Guid is absent. Input validation guarantees at least one of them is present.
                    if (domainRol.User != null)
                        user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, domainRol.User, null, null, null, null, false, false, false, false, ctxId, auditMessageCtx))[0];
                    else if (domainRol.User == null && !String.IsNullOrEmpty(domainRol.UserFullyQualifiedName))
                        user = await this.GetUserByFullyQualifiedName(domainRol.UserFullyQualifiedName, ctxId, auditMessageCtx);

                    // An unresolved user aborts the whole batch. The message carries whichever
                    // identifier was supplied.
                    if (user == null)
                        throw new DomainException(DomainExceptionType.UserInfoNotFound, "User not found in request: " + (domainRol.User != null ? domainRol.User.ToString() : domainRol.UserFullyQualifiedName));

                    // Both OwnerContext_Domain and Guid of the new role record are set to the
                    // domain's owner context.
                    var domainRole = new DomainInfoRole() { OwnerContext_Domain = detailDomainInfo.OwnerContext_Domain, Guid = detailDomainInfo.OwnerContext_Domain, Role = role, DomainInfo = detailDomainInfo };

                    // The check runs against a placeholder user that carries only the target
                    // domain and the new role, so it asks whether the caller may assign that role
                    // in that domain, whatever the target user's current state.
                    if (!PermissionManager.IsPermitted<UserInfoBase, UserInfoBaseKeys>(
                        authUser, new UserInfoBase() { OwnerContext_Domain = detailDomainInfo.OwnerContext_Domain, DomainInfoRole = domainRole }, UserInfoBaseKeys.DomainInfoRole_Role, permType, this.permissionCtx))
                        throw new DomainException(DomainExceptionType.UnauthorizedDomainRolChange, "User hasn't right for changing role of user in this domain");

                    // Stores the role change inside the transaction identified by ctxId.
                    await Store.Store.GetInstance().ChangeUserDomainRoleAsync(user, domainRole, ctxId, auditMessageCtx);

                    // UPDATE USER LAST UPDATE
                    await this.UpdateUserLastUpdateAsync(authUser.Guid.Value, user.Guid.Value);
                }

                // Commit happens once, after every user in the batch has been processed.
                Store.Store.GetInstance().CommitTransaction(ctxId);
            }
            catch (Exception)
            {
                // Rollback runs before the exception propagates, so the caller sees the original
                // error.
                Store.Store.GetInstance().RollbackTransaction(ctxId);
                throw;
            }

            // The response carries no data; success is signalled by returning without an
            // exception.
            return new ChangeUserDomainRoleResponse();
        }

        /// <summary>
        /// Returns domain information, limitations and auth-type policies for the request inside
        /// one transaction. The users and contacts in each returned domain are filtered or trimmed
        /// according to the caller's permissions.
        /// </summary>
        public async Task<GetDomainInfoResponse> GetDomainInfo(GetDomainInfoRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // Unique transaction key for this call; each store read below passes it.
            var ctxId = "GetDomainInfo_" + Guid.NewGuid().ToString();
            Store.Store.GetInstance().StartTransaction(ctxId);

            try
            {
                // Holds a single foreign-key name mapped to itself. It is passed to the
                // full-domain fetches as the selection of related data to load.
                Dictionary<string, string> defaultOrAllFK_DomainInfoFull = new List<string>() {
                    DomainInfoFull.DomainInfoFullKeys.DomainInfoDetail_FullName.ToString()
                }.ToDictionary(x => x);

                // Computed without a domain context, unlike ChangeUserDomainRole, and used for
                // every domain in the result.
                var permType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx);
                auditMessageCtx.PermType = permType;

                List<DomainInfoFull> domainsInfoFulls = null;
                // Shared instance field, reset at the start of each call.
                expanding_user = false;
                // Expanding path: only when PrefixDomainExpanding is present and true and
                // SolicitudExpandir is false. Otherwise the direct single-domain path below runs.
                if (req.PrefixDomainExpanding != null && req.PrefixDomainExpanding.Value && !SolicitudExpandir){
                    domainsInfoFulls = new List<DomainInfoFull>();
                    // Derives a cut-off date when none was sent. For example, with the day setting
                    // at 7 and MinDateDomainInfoFull null, the cut-off becomes the current UTC
                    // time minus 7 days. An explicit date is never overwritten.
                    if (req.MaxDaysFromPriorDomainUpDateWhenfetchingDomainInfoFull != 0 && req.MinDateDomainInfoFull == null)
                        req.MinDateDomainInfoFull = DateTime.UtcNow.AddDays((int)req.MaxDaysFromPriorDomainUpDateWhenfetchingDomainInfoFull * -1);

                    // First lists the matching domain details, filtered by domain, path prefixes,
                    // filters and last update. A full record is then loaded for each of them.
                    List<DomainInfoDetail> domainInfoDetails = await Store.Store.GetInstance().GetDomainInfoDetailAsync(
                        req.Domain,
                        req.PathDomain,
                        req.Filter,
                        req.FilterFK,
                        null,
                        null,
                        req.LastUpdate,
                        ctxId,
                        auditMessageCtx
                    );

                    // Each matching domain is expanded, filtered and appended to domainsInfoFulls
                    // in the order the store returned them.
                    foreach (var domainInfoDetail in domainInfoDetails)
                    {
                        // Only the last element of the returned list is kept; Last() throws if the
                        // list is empty.
                        DomainInfoFull domainInfoFull = (await Store.Store.GetInstance().GetDomainInfoFullAsync(domainInfoDetail.OwnerContext_Domain, req.PathDomain, defaultOrAllFK_DomainInfoFull, req.FilterFK, null, req.MinDateDomainInfoFull, null, ctxId, auditMessageCtx, false)).Last();

                        // FK - Users
                        if (permissionCtx == PermissionDataKeys.PermissionContext.Api)
                        {
                            // Placeholder user for the permission checks: it takes the domain's
                            // first role, or an empty role bound to the domain when the domain has
                            // no role list.
                            UserInfoBase fakeUserForCheckPerm = new UserInfoBase()
                            {
                                OwnerContext_Domain = domainInfoFull.Guid,
                                DomainInfoRole = domainInfoFull.DomainRoles != null ? domainInfoFull.DomainRoles[0] : new DomainInfoRole() { OwnerContext_Domain = domainInfoFull.Guid }
                            };

                            // Three tiers: with DomainInfoRole_Role permission users are kept
                            // whole and flagged as app users; with only UserInfoFull_Roles they
                            // are cut down to identity fields; otherwise the list is removed.
                            // Outside the Api permission context the list is always removed.
                            if (domainInfoFull.Users != null && domainInfoFull.Users.Count > 0 && PermissionManager
                                .IsPermitted<UserInfoBase, UserInfoBase.UserInfoBaseKeys>(authUser, fakeUserForCheckPerm, UserInfoBaseKeys.DomainInfoRole_Role, permType, this.permissionCtx))
                            {
                                // The UsersToIgnore setting is split on commas and semicolons with
                                // empty parts dropped. For example, "a;b,,c" gives three entries.
                                var ignoreAppUsers = ConfigurationManager.AppSettings["UsersToIgnore"].Split(new[] { ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var filteredUser in domainInfoFull.Users)
                                {
                                    // With path prefixes, only users whose fully qualified name
                                    // matches one of them get IsAppUser set; the others keep their
                                    // existing value.
                                    if (req.PathDomain != null)
                                    {
                                        foreach (var prefix in req.PathDomain)
                                        {
                                            if (Extensions.EngineExtensions.CompareDomainPrefixPath(filteredUser.FullyQualifiedName, prefix))
                                            {
                                                // A user counts as an app user when the string form
                                                // of its OwnerContext_Domain equals one of the
                                                // configured entries exactly.
                                                filteredUser.IsAppUser = Array.Exists(ignoreAppUsers, element => element == filteredUser.OwnerContext_Domain.ToString());
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        filteredUser.IsAppUser = Array.Exists(ignoreAppUsers, element => element == filteredUser.OwnerContext_Domain.ToString());
                                    }
                                }

                            }
                            else if (domainInfoFull.Users != null && domainInfoFull.Users.Count > 0 && PermissionManager
                                .IsPermitted<UserInfoBase, UserInfoBase.UserInfoBaseKeys>(authUser, fakeUserForCheckPerm, UserInfoBaseKeys.UserInfoFull_Roles, permType, this.permissionCtx))
                            {
                                // An index loop is used because entries are replaced in place, and
                                // a foreach over a List would fail when an element is assigned
                                // through the indexer.
                                for (int i = 0; i < domainInfoFull.Users.Count; i++)
                                {
                                    var filteredUser = domainInfoFull.Users[i];

                                    if (req.PathDomain != null)
                                    {
                                        foreach (var prefix in req.PathDomain)
                                        {
                                            if (Extensions.EngineExtensions.CompareDomainPrefixPath(filteredUser.FullyQualifiedName, prefix))
                                            {
                                                // The replacement keeps only owner domain, Guid,
                                                // role and fully qualified name. Users not matching
                                                // any prefix stay as full objects.
                                                domainInfoFull.Users[i] = new UserInfoBase();
                                                domainInfoFull.Users[i].OwnerContext_Domain = filteredUser.OwnerContext_Domain;

                                                domainInfoFull.Users[i].Guid = filteredUser.Guid;
                                                domainInfoFull.Users[i].DomainInfoRole = filteredUser.DomainInfoRole;
                                                domainInfoFull.Users[i].FullyQualifiedName = filteredUser.FullyQualifiedName;

                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        domainInfoFull.Users[i] = new UserInfoBase();
                                        domainInfoFull.Users[i].OwnerContext_Domain = filteredUser.OwnerContext_Domain;

                                        domainInfoFull.Users[i].Guid = filteredUser.Guid;
                                        domainInfoFull.Users[i].DomainInfoRole = filteredUser.DomainInfoRole;
                                        domainInfoFull.Users[i].FullyQualifiedName = filteredUser.FullyQualifiedName;
                                    }
                                }
                            }
                            else
                            {
                                // Without either permission the caller gets no user list for this
                                // domain at all.
                                domainInfoFull.Users = null;
                            }
                        }
                        else
                        {
                            domainInfoFull.Users = null;
                        }

                        // Contacts - Users
                        bool checkPerm = false;
                        // Collects users whose contact data should be refreshed in the background.
                        List<UserInfoBase> usersToEnqueue = new List<UserInfoBase>();
                        // The request object itself is changed here. After the first domain sets
                        // the date, later domains in the loop see it as already given and reuse
                        // the same cut-off.
                        if (req.MaxDaysFromPriorDomainUpDateWhenfetchingContactsFromUsers != 0 && req.MinDateContactFromUsers == null)
                            req.MinDateContactFromUsers = DateTime.UtcNow.AddDays((int)req.MaxDaysFromPriorDomainUpDateWhenfetchingContactsFromUsers * -1);
                        // Threshold for this domain, derived from the domain's LastUpdate and the
                        // contact cut-off date, and compared with each user's last contact check
                        // below.
                        var lastUpdateToUSer = GetLastUpdateFromDate(domainInfoFull.LastUpdate, req.MinDateContactFromUsers);

                        foreach (var user in domainInfoFull.Users ?? new List<UserInfoBase>())
                        {
                            // The placeholder user does not depend on the loop user, so once the
                            // check succeeds the short-circuit skips it for the rest. With no
                            // users, it never runs and checkPerm stays false.
                            if (!checkPerm && PermissionManager.IsPermitted<UserInfoBase, UserInfoBase.UserInfoBaseKeys>(authUser,
                                new UserInfoBase() { OwnerContext_Domain = domainInfoFull.Guid, DomainInfoRole = domainInfoFull.DomainRoles?.FirstOrDefault() ?? new DomainInfoRole() { OwnerContext_Domain = domainInfoFull.Guid } }, UserInfoBaseKeys.UserInfoFull_Contacts, permType, this.permissionCtx))
                                checkPerm = true;

                            // Stays false when no path prefixes were sent, so without prefixes no
                            // user is ever enqueued.
                            var filterFullyQualifiedNameIsOnPrefixDomainPath = false;
                            if (req.PathDomain != null)
                            {
                                foreach (var prefix in req.PathDomain)
                                {
                                    if (Extensions.EngineExtensions.CompareDomainPrefixPath(user.FullyQualifiedName, prefix))
                                    {
                                        filterFullyQualifiedNameIsOnPrefixDomainPath = true;
                                        break;
                                    }
                                }
                            }

                            // A user is enqueued only with contact permission, a prefix match,
                            // expanding requested, and either no threshold or a threshold earlier
                            // than the user's LastTimeCheckDataFromContact. .Value is safe because
                            // the branch condition already required PrefixDomainExpanding to be
                            // non-null.
                            if ((checkPerm && filterFullyQualifiedNameIsOnPrefixDomainPath) && req.PrefixDomainExpanding.Value && (lastUpdateToUSer == null || lastUpdateToUSer < user.LastTimeCheckDataFromContact))
                            {
                                usersToEnqueue.Add(user);
                            }
                        }

                        // checkPerm can only be true if at least one user was iterated, so Users
                        // is non-null inside this block.
                        if (checkPerm)
                        {
                            // Given the branch condition, the direct contact fetch is taken here
                            // only if SolicitudExpandir reads true at this point; otherwise users
                            // are handed on for background refresh.
                            if (!req.PrefixDomainExpanding.Value || SolicitudExpandir)
                            {
                                // Fetches all contacts of the domain newer than the cut-off date
                                // and merges them into each user through
                                // UpdateUserFromDomainWithContact.
                                List<ContactInfo> domainContacts = (await Store.Store.GetInstance().GetContactsOfDomainAsync(
                                    domainInfoFull.Guid, req.MinDateContactFromUsers, ctxId, auditMessageCtx));

                                if (domainContacts != null)
                                {
                                    DomainInfoFull tmp = new DomainInfoFull() { OwnerContext_Domain = domainInfoFull.Guid };
                                    domainInfoFull.Users.ForEach(item =>
                                    {
                                        tmp.Contacts = UpdateUserFromDomainWithContact(item, domainContacts);
                                    });
                                }
                            }
                            else
                            {
                                if (usersToEnqueue.Count > 0)
                                {
                                    // The contact status update gets the current UTC time only
                                    // when the caller's flag for change after first login is set,
                                    // otherwise null. The same list is then passed to the
                                    // background worker.
                                    await UpdateContactsGeneralStatus(usersToEnqueue, authUser, authUserChangeAfter1stLogin ? DateTime.UtcNow : (DateTime?)null, ctxId, auditMessageCtx);
                                    bgwA.RunWorkerAsync(usersToEnqueue);
                                }
                            }

                            // Shared field reset again once the contact handling for this domain
                            // is done.
                            expanding_user = false;

                            // Every user that ended up with contacts is replaced by the object
                            // KeepClonedUserInDomainFull returns; users without contacts stay as
                            // they are.
                            for (int j = 0; j < domainInfoFull.Users.Count; j++) {
                                UserInfoBase user = domainInfoFull.Users[j];
                                if (user.Contacts != null)
                                    domainInfoFull.Users[j] = KeepClonedUserInDomainFull(user);
                            }
                        }
                        // Domains with users removed or trimmed are still added to the result.
                        domainsInfoFulls.Add(domainInfoFull);
                    }
                    // Shared instance fields are updated under the acceso lock, because concurrent
                    // calls share this single service instance.
                    lock (acceso)
                    {
                        // The block does anything only while fi is zero, and it sets fi once it
                        // finds a user.
                        if (fi == 0)
                        {
                            if (domainsInfoFulls.Count > 0 && domainsInfoFulls[0].Users != null)
                            {
                                foreach (var user in domainsInfoFulls[0].Users)
                                {
                                    // Equivalent to IsAppUser being null or false; flagged app
                                    // users are skipped.
                                    if (user.IsAppUser == null || (user.IsAppUser != null && !user.IsAppUser.Value))
                                    {
                                        // Records the 1-based position in the first domain's user
                                        // list. For example, if users at positions 0 and 1 are app
                                        // users and position 2 is not, usuario becomes 3.
                                        usuario = domainsInfoFulls[0].Users.IndexOf(user) + 1;
                                        fi = domainsInfoFulls.Count;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Direct path: one full fetch for req.Domain, keeping only the last element
                    // wrapped in a one-item list. The loop below therefore runs exactly once.
                    domainsInfoFulls = (await Store.Store.GetInstance().GetDomainInfoFullAsync(
                        req.Domain,
                        req.PathDomain,
                        defaultOrAllFK_DomainInfoFull,
                        req.FilterFK,
                        req.LastUpdate,
                        req.MinDateDomainInfoFull,
                        null,
                        ctxId,
                        auditMessageCtx)).Last().ToSingleItemList<DomainInfoFull>();

                    // Same user filtering as the expanding path, but contacts are always fetched
                    // directly and nothing is enqueued.
                    foreach (var domainInfoFull in domainsInfoFulls)
                    {
                        // FK - Users
                        if (permissionCtx == PermissionDataKeys.PermissionContext.Api)
                        {
                            // Same placeholder construction as in the expanding path, built from
                            // the domain's first role or an empty role.
                            UserInfoBase fakeUserForCheckPerm = new UserInfoBase()
                            {
                                OwnerContext_Domain = domainInfoFull.Guid,
                                DomainInfoRole = domainInfoFull.DomainRoles != null ? domainInfoFull.DomainRoles[0] : new DomainInfoRole() { OwnerContext_Domain = domainInfoFull.Guid }
                            };

                            if (domainInfoFull.Users != null && domainInfoFull.Users.Count > 0 && PermissionManager
                                .IsPermitted<UserInfoBase, UserInfoBase.UserInfoBaseKeys>(authUser, fakeUserForCheckPerm, UserInfoBaseKeys.DomainInfoRole_Role, permType, this.permissionCtx))
                            {
                                // Same UsersToIgnore parsing and app-user flagging as above.
                                var ignoreAppUsers = ConfigurationManager.AppSettings["UsersToIgnore"].Split(new[] { ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var filteredUser in domainInfoFull.Users)
                                {
                                    if (req.PathDomain != null)
                                    {
                                        foreach (var prefix in req.PathDomain)
                                        {
                                            if (Extensions.EngineExtensions.CompareDomainPrefixPath(filteredUser.FullyQualifiedName, prefix))
                                            {
                                                filteredUser.IsAppUser = Array.Exists(ignoreAppUsers, element => element == filteredUser.OwnerContext_Domain.ToString());
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        filteredUser.IsAppUser = Array.Exists(ignoreAppUsers, element => element == filteredUser.OwnerContext_Domain.ToString());
                                    }
                                }

                            }
                            else if (domainInfoFull.Users != null && domainInfoFull.Users.Count > 0 && PermissionManager
                                .IsPermitted<UserInfoBase, UserInfoBase.UserInfoBaseKeys>(authUser, fakeUserForCheckPerm, UserInfoBaseKeys.UserInfoFull_Roles, permType, this.permissionCtx))
                            {
                                // Index loop again, so entries can be replaced with trimmed
                                // copies.
                                for (int i = 0; i < domainInfoFull.Users.Count; i++)
                                {
                                    var filteredUser = domainInfoFull.Users[i];

                                    if (req.PathDomain != null)
                                    {
                                        foreach (var prefix in req.PathDomain)
                                        {
                                            if (Extensions.EngineExtensions.CompareDomainPrefixPath(filteredUser.FullyQualifiedName, prefix))
                                            {
                                                domainInfoFull.Users[i] = new UserInfoBase();
                                                domainInfoFull.Users[i].OwnerContext_Domain = filteredUser.OwnerContext_Domain;

                                                domainInfoFull.Users[i].Guid = filteredUser.Guid;
                                                domainInfoFull.Users[i].DomainInfoRole = filteredUser.DomainInfoRole;
                                                domainInfoFull.Users[i].FullyQualifiedName = filteredUser.FullyQualifiedName;

                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        domainInfoFull.Users[i] = new UserInfoBase();
                                        domainInfoFull.Users[i].OwnerContext_Domain = filteredUser.OwnerContext_Domain;

                                        domainInfoFull.Users[i].Guid = filteredUser.Guid;
                                        domainInfoFull.Users[i].DomainInfoRole = filteredUser.DomainInfoRole;
                                        domainInfoFull.Users[i].FullyQualifiedName = filteredUser.FullyQualifiedName;
                                    }
                                }
                            }
                            else
                            {
                                domainInfoFull.Users = null;
                            }
                        }
                        else
                        {
                            domainInfoFull.Users = null;
                        }

                        // Contacts - Users
                        bool checkPerm = false;
                        // Same derivation of the contact cut-off date as in the expanding path.
                        if (req.MaxDaysFromPriorDomainUpDateWhenfetchingContactsFromUsers != 0 && req.MinDateContactFromUsers == null)
                            req.MinDateContactFromUsers = DateTime.UtcNow.AddDays((int)req.MaxDaysFromPriorDomainUpDateWhenfetchingContactsFromUsers * -1);

                        // The loop only decides whether contacts may be shown; with no users,
                        // checkPerm stays false and no contacts are fetched.
                        foreach (var user in domainInfoFull.Users ?? new List<UserInfoBase>())
                        {
                            if (!checkPerm && PermissionManager.IsPermitted<UserInfoBase, UserInfoBase.UserInfoBaseKeys>(authUser,
                                new UserInfoBase() { OwnerContext_Domain = domainInfoFull.Guid, DomainInfoRole = domainInfoFull.DomainRoles?.FirstOrDefault() ?? new DomainInfoRole() { OwnerContext_Domain = domainInfoFull.Guid } }, UserInfoBaseKeys.UserInfoFull_Contacts, permType, this.permissionCtx))
                                checkPerm = true;
                        }

                        // Reached only with at least one user and the UserInfoFull_Contacts
                        // permission, so Users is non-null.
                        if (checkPerm)
                        {
                            List<ContactInfo> domainContacts = (await Store.Store.GetInstance().GetContactsOfDomainAsync(
                                domainInfoFull.Guid, req.MinDateContactFromUsers, ctxId, auditMessageCtx));

                            if (domainContacts != null)
                            {
                                DomainInfoFull tmp = new DomainInfoFull() { OwnerContext_Domain = domainInfoFull.Guid };
                                domainInfoFull.Users.ForEach(item =>
                                {
                                    tmp.Contacts = UpdateUserFromDomainWithContact(item, domainContacts);
                                });
                            }
                        }
                    }
                }

                // Limitations
                List<DomainLimitation> filteredDomainLimits = null;
                // Limitations are read for req.Domain only, even when the expanding path returned
                // several domains. The query runs once for the null test, then again to take the
                // last element; the value is null when the first result is null.
                filteredDomainLimits = (await AdminT.GetDomainLimitationsAsync(
                        new List<Guid>() { req.Domain },
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        ctxId,
                        auditMessageCtx,
                        false)) != null ? (await AdminT.GetDomainLimitationsAsync(
                        new List<Guid>() { req.Domain },
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        ctxId,
                        auditMessageCtx,
                        false)).Last() : null;

                // AuthType
                List<AuthTypePolicyInfo> filteredAuth = null;
                // Auth-type policies for req.Domain. Last() is applied without a null or empty
                // check.
                filteredAuth = (await AdminT.GetAuthTypePolicyInfoAsync(
                        new List<Guid>() { req.Domain },
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        ctxId,
                        auditMessageCtx,
                        false)).Last();

                // Committed only after all reads succeed, before the response is built.
                Store.Store.GetInstance().CommitTransaction(ctxId);
                return new GetDomainInfoResponse() { DomainsInfoFulls = domainsInfoFulls, DomainsLimitations = filteredDomainLimits, DomainsAuthTypePolicies = filteredAuth };
            }
            catch (Exception)
            {
                // Any failure, including permission or lookup exceptions, rolls back the
                // transaction and rethrows.
                Store.Store.GetInstance().RollbackTransaction(ctxId);
                throw;
            }
        }
    }
}
