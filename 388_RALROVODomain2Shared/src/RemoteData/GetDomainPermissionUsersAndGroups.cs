/*
 * Carries a query for the users and groups tied to a domain permission, and the answer to it. The
 * response holds four sets (users, groups, external users and external groups). Each set is stored
 * as an array of key/value lists that MessageBaseHelpers builds and reads back. Every set has a
 * raw getter, a plain getter and a permission-checked typed getter, and a plain setter and a
 * permission-checked setter. A sender fills the sets with the Set methods and a receiver rebuilds
 * objects with the matching Get methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetDomainPermissionUsersAndGroupsRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        public Guid? Permission { get; set; }

        public GetDomainPermissionUsersAndGroupsRequest() : base() { }
        /// <summary>
        /// Accepts any request type. Base fields are always copied, but Domain and Permission are
        /// copied only when otherReq really is a GetDomainPermissionUsersAndGroupsRequest;
        /// otherwise they stay null.
        /// </summary>
        public GetDomainPermissionUsersAndGroupsRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            GetDomainPermissionUsersAndGroupsRequest otherReqCast = otherReq as GetDomainPermissionUsersAndGroupsRequest;
            if (otherReqCast != null)
            {
                this.Domain = otherReqCast.Domain;
                this.Permission = otherReqCast.Permission;
            }
        }
    }

    public class GetDomainPermissionUsersAndGroupsResponse : ResponseMessageBase
    {
        /// <summary>
        /// Internal, so code outside this assembly reaches the wrapped data only through the
        /// Get...Raw methods. Each array element is one object flattened into key/value pairs.
        /// </summary>
        internal List<KeyValuePair<string, object>>[] UserInfo { get; set; }
        internal List<KeyValuePair<string, object>>[] GroupInfo { get; set; }
        internal List<KeyValuePair<string, object>>[] ExternalUserInfo { get; set; }
        internal List<KeyValuePair<string, object>>[] ExternalGroupInfo { get; set; }

        public GetDomainPermissionUsersAndGroupsResponse() : base() { }
        public GetDomainPermissionUsersAndGroupsResponse(GetDomainPermissionUsersAndGroupsResponse otherResp)
            : base(otherResp)
        {
            // Assigns the same array instances, so the copy and the source share the wrapped
            // lists; a change to an inner list in one shows in the other.
            this.UserInfo = otherResp.UserInfo;
            this.GroupInfo = otherResp.GroupInfo;
            this.ExternalUserInfo = otherResp.ExternalUserInfo;
            this.ExternalGroupInfo = otherResp.ExternalGroupInfo;
        }

        #region Users

        public List<KeyValuePair<string, object>>[] GetUserInfoRaw()
        {
            return this.UserInfo;
        }
        /// <summary>
        /// Returns null when no user data has been set. Otherwise the helper rebuilds UserInfoBase
        /// objects from the wrapped lists, and the permission check against user, type and context
        /// happens inside that helper call.
        /// </summary>
        public DataModel.UserInfoBase[] GetUserInfo_CheckPermission(DataModel.UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (this.UserInfo != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<DataModel.UserInfoBase>(this.UserInfo, user, type, context, domainObjectOwner, userObjectOwner);
            return null;
        }
        /// <summary>
        /// Unwraps with no permission check. The two owner Guids and forceAllKeys go straight to
        /// the helper.
        /// </summary>
        public DataModel.UserInfoBase[] GetUserInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (this.UserInfo != null)
                return MessageBaseHelpers.UnwrapKVData<DataModel.UserInfoBase>(this.UserInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }
        /// <summary>
        /// Wraps each user under a permission check, but remembers outcomes so that a repeated
        /// combination of domain, role and self-ness skips the check. filledPartly ends true if any
        /// checked user was wrapped only partly.
        /// </summary>
        public void SetUserInfo_CheckPermission(DataModel.UserInfoBase[] userInfo, DataModel.UserInfoBase authUser, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            // Cache key: owner domain, the role in that domain, and whether the user is authUser
            // itself. A key is added only after a check that filled the item completely, so a hit
            // means an equivalent user already passed in full.
            List<Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role, bool>> someAllowRoles = new List<Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role, bool>>();
            List<List<KeyValuePair<string, object>>> authUserInfos = new List<List<KeyValuePair<string, object>>>();
            // userInfo must not be null. Each item needs a non-null DomainInfoRole whose Role has
            // a value, because Role.Value is read below.
            foreach (DataModel.UserInfoBase uib in userInfo)
            {
                // Example: three users in domain D with role R, none of them authUser. The first
                // is checked; if it comes back complete, (D, R, false) is stored, and the second
                // and third take this branch with no check. If authUser were among them, its key
                // would be (D, R, true), so it would be checked on its own.
                if (someAllowRoles.FirstOrDefault(x => x.Item1 == uib.OwnerContext_Domain && x.Item2 == uib.DomainInfoRole.Role && x.Item3 == (authUser.OwnerContext_User == uib.OwnerContext_User)) != null)
                {
                    // Cache hit: wrapped without a permission check, so this item adds nothing to
                    // filledPartly.
                    authUserInfos.Add(MessageBaseHelpers.WrapKVData<DataModel.UserInfoBase>(uib, false));
                }
                else
                {
                    bool itemFilledPartly;
                    authUserInfos.Add(MessageBaseHelpers.WrapKVData_CheckPermission<DataModel.UserInfoBase>(uib, authUser, type, out itemFilledPartly, context, true));
                    // The OR keeps filledPartly true once any item has been only partly filled.
                    filledPartly |= itemFilledPartly;
                    // Only fully filled results are cached. A partly filled user leaves its key
                    // out, so the next user with the same key is checked again.
                    if (!itemFilledPartly)
                        someAllowRoles.Add(new Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role, bool>(uib.OwnerContext_Domain, uib.DomainInfoRole.Role.Value, authUser.OwnerContext_User == uib.OwnerContext_User));
                }
            }
            // Replaces any earlier user data, and the output keeps the input order.
            this.UserInfo = authUserInfos.ToArray();
        }
        /// <summary>
        /// Wraps all users with no permission check and replaces any earlier data.
        /// </summary>
        public void SetUserInfo(DataModel.UserInfoBase[] userInfo)
        {
            this.UserInfo = MessageBaseHelpers.WrapKVData<DataModel.UserInfoBase>(userInfo, true);
        }

        #endregion

        #region Groups

        /// <summary>
        /// Returns the stored group lists as they are, or null if none have been set.
        /// </summary>
        public List<KeyValuePair<string, object>>[] GetGroupInfoRaw()
        {
            return this.GroupInfo;
        }
        /// <summary>
        /// Returns null when no group data has been set; otherwise the helper unwraps and checks
        /// permission in the same call.
        /// </summary>
        public DataModel.GroupInfo[] GetGroupInfo_CheckPermission(DataModel.UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (this.GroupInfo != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<DataModel.GroupInfo>(this.GroupInfo, user, type, context, domainObjectOwner, userObjectOwner);
            return null;
        }
        public DataModel.GroupInfo[] GetGroupInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (this.GroupInfo != null)
                return MessageBaseHelpers.UnwrapKVData<DataModel.GroupInfo>(this.GroupInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }
        /// <summary>
        /// Uses the same caching as SetUserInfo_CheckPermission, but the key is only owner domain
        /// and role. For groups, whether the caller is the owning user plays no part.
        /// </summary>
        public void SetGroupInfo_CheckPermission(DataModel.GroupInfo[] groupInfo, DataModel.UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            List<Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role>> someAllowRoles = new List<Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role>>();
            List<List<KeyValuePair<string, object>>> authUserInfos = new List<List<KeyValuePair<string, object>>>();
            foreach (DataModel.GroupInfo gi in groupInfo)
            {
                // Example: groups G1 and G2 are both in domain D with role R. If G1 is checked and
                // filled completely, (D, R) is stored, and G2 is wrapped here without a check.
                if (someAllowRoles.FirstOrDefault(x => x.Item1 == gi.OwnerContext_Domain && x.Item2 == gi.DomainInfoRole.Role) != null)
                {
                    authUserInfos.Add(MessageBaseHelpers.WrapKVData<DataModel.GroupInfo>(gi, false));
                }
                else
                {
                    bool itemFilledPartly = false;
                    authUserInfos.Add(MessageBaseHelpers.WrapKVData_CheckPermission<DataModel.GroupInfo>(gi, user, type, out itemFilledPartly, context, true));
                    filledPartly |= itemFilledPartly;
                    if (!itemFilledPartly)
                        someAllowRoles.Add(new Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role>(gi.OwnerContext_Domain, gi.DomainInfoRole.Role.Value));
                }
            }
            // Replaces any earlier group data.
            this.GroupInfo = authUserInfos.ToArray();
        }
        /// <summary>
        /// Wraps all groups with no permission check.
        /// </summary>
        public void SetGroupInfo(DataModel.GroupInfo[] groupInfo)
        {
            this.GroupInfo = MessageBaseHelpers.WrapKVData<DataModel.GroupInfo>(groupInfo, true);
        }

        #endregion

        #region ExternalUsers

        public List<KeyValuePair<string, object>>[] GetlExternalUserInfoRaw()
        {
            return this.ExternalUserInfo;
        }
        /// <summary>
        /// Same contract as GetUserInfo_CheckPermission, read from the external-user set.
        /// </summary>
        public DataModel.UserInfoBase[] GetExternalUserInfo_CheckPermission(DataModel.UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (this.ExternalUserInfo != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<DataModel.UserInfoBase>(this.ExternalUserInfo, user, type, context, domainObjectOwner, userObjectOwner);
            return null;
        }
        public DataModel.UserInfoBase[] GetExternalUserInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (this.ExternalUserInfo != null)
                return MessageBaseHelpers.UnwrapKVData<DataModel.UserInfoBase>(this.ExternalUserInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }
        /// <summary>
        /// Same logic and three-part cache key as SetUserInfo_CheckPermission, but the result goes
        /// to ExternalUserInfo. Each call starts with an empty cache, so results from other Set
        /// calls are never reused.
        /// </summary>
        public void SetExternalUserInfo_CheckPermission(DataModel.UserInfoBase[] userInfo, DataModel.UserInfoBase authUser, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            List<Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role, bool>> someAllowRoles = new List<Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role, bool>>();
            List<List<KeyValuePair<string, object>>> authUserInfos = new List<List<KeyValuePair<string, object>>>();
            foreach (DataModel.UserInfoBase uib in userInfo)
            {
                if (someAllowRoles.FirstOrDefault(x => x.Item1 == uib.OwnerContext_Domain && x.Item2 == uib.DomainInfoRole.Role && x.Item3 == (authUser.OwnerContext_User == uib.OwnerContext_User)) != null)
                {
                    authUserInfos.Add(MessageBaseHelpers.WrapKVData<DataModel.UserInfoBase>(uib, false));
                }
                else
                {
                    bool itemFilledPartly;
                    authUserInfos.Add(MessageBaseHelpers.WrapKVData_CheckPermission<DataModel.UserInfoBase>(uib, authUser, type, out itemFilledPartly, context, true));
                    filledPartly |= itemFilledPartly;
                    if (!itemFilledPartly)
                        someAllowRoles.Add(new Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role, bool>(uib.OwnerContext_Domain, uib.DomainInfoRole.Role.Value, authUser.OwnerContext_User == uib.OwnerContext_User));
                }
            }
            this.ExternalUserInfo = authUserInfos.ToArray();
        }
        /// <summary>
        /// Wraps all external users with no permission check and replaces earlier data.
        /// </summary>
        public void SetExternalUserInfo(DataModel.UserInfoBase[] userInfo)
        {
            this.ExternalUserInfo = MessageBaseHelpers.WrapKVData<DataModel.UserInfoBase>(userInfo, true);
        }

        #endregion

        #region ExternalGroups

        public List<KeyValuePair<string, object>>[] GetExternalGroupInfoRaw()
        {
            return this.ExternalGroupInfo;
        }
        /// <summary>
        /// Same contract as GetGroupInfo_CheckPermission, read from the external-group set.
        /// </summary>
        public DataModel.GroupInfo[] GetExternalGroupInfo_CheckPermission(DataModel.UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (this.ExternalGroupInfo != null)
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<DataModel.GroupInfo>(this.ExternalGroupInfo, user, type, context, domainObjectOwner, userObjectOwner);
            return null;
        }
        public DataModel.GroupInfo[] GetExternalGroupInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (this.ExternalGroupInfo != null)
                return MessageBaseHelpers.UnwrapKVData<DataModel.GroupInfo>(this.ExternalGroupInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            return null;
        }
        /// <summary>
        /// Mirrors SetGroupInfo_CheckPermission, including the two-part domain and role key, and
        /// writes ExternalGroupInfo.
        /// </summary>
        public void SetExternalGroupInfo_CheckPermission(DataModel.GroupInfo[] groupInfo, DataModel.UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            List<Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role>> someAllowRoles = new List<Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role>>();
            List<List<KeyValuePair<string, object>>> authUserInfos = new List<List<KeyValuePair<string, object>>>();
            foreach (DataModel.GroupInfo gi in groupInfo)
            {
                if (someAllowRoles.FirstOrDefault(x => x.Item1 == gi.OwnerContext_Domain && x.Item2 == gi.DomainInfoRole.Role) != null)
                {
                    authUserInfos.Add(MessageBaseHelpers.WrapKVData<DataModel.GroupInfo>(gi, false));
                }
                else
                {
                    bool itemFilledPartly = false;
                    authUserInfos.Add(MessageBaseHelpers.WrapKVData_CheckPermission<DataModel.GroupInfo>(gi, user, type, out itemFilledPartly, context, true));
                    filledPartly |= itemFilledPartly;
                    if (!itemFilledPartly)
                        someAllowRoles.Add(new Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role>(gi.OwnerContext_Domain, gi.DomainInfoRole.Role.Value));
                }
            }
            this.ExternalGroupInfo = authUserInfos.ToArray();
        }
        /// <summary>
        /// Wraps all external groups with no permission check and replaces earlier data.
        /// </summary>
        public void SetExternalGroupInfo(DataModel.GroupInfo[] groupInfo)
        {
            this.ExternalGroupInfo = MessageBaseHelpers.WrapKVData<DataModel.GroupInfo>(groupInfo, true);
        }

        #endregion
    }
}
