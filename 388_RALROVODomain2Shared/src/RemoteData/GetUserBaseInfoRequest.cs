/*
 * Request for basic user data plus a response that stores users as wrapped key-value lists. The
 * response fills those lists from UserInfoBase objects, either directly or with a permission check
 * for an authenticated user, and unwraps them the same ways or returns them raw. The checked
 * setter caches outcomes, so users sharing a domain, role and relation to the caller are checked
 * once.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Filter;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.Sorting;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetUserBaseInfoRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        public Guid? Guid { get; set; }
        public List<KeyValuePair<string, object>> Filter { get; set; }
        public List<KeyValuePair<string, object>> OrderBy { get; set; }
        public uint? PageFrom { get; set; }
        public uint? PageTo { get; set; }
        public bool? IncludingPermissionInfo { get; set; }
        public bool? IncludingDomainInfo { get; set; }

        public GetUserBaseInfoRequest() : base() { }
        public GetUserBaseInfoRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            // Request types that don't match leave these fields at their defaults and copy only
            // the base part. The filter and order lists are shared, not cloned.
            var otherMsg = otherReq as GetUserBaseInfoRequest;
            if (otherMsg != null)
            {
                this.Domain = otherMsg.Domain;
                this.Guid = otherMsg.Guid;
                this.Filter = otherMsg.Filter;
                this.OrderBy = otherMsg.OrderBy;
                this.PageFrom = otherMsg.PageFrom;
                this.PageTo = otherMsg.PageTo;
                this.IncludingPermissionInfo = otherMsg.IncludingPermissionInfo;
                this.IncludingDomainInfo = otherMsg.IncludingDomainInfo;
            }
        }
    }

    public class GetUserBaseInfoResponse : ResponseMessageBase
    {
        internal List<KeyValuePair<string, object>>[] UserInfo { get; set; }

        public GetUserBaseInfoResponse()
        {

        }

        public GetUserBaseInfoResponse(GetUserBaseInfoResponse otherResp) : base(otherResp)
        {
            this.UserInfo = otherResp.UserInfo;
        }

        public List<KeyValuePair<string, object>>[] GetUserInfoRaw()
        {
            return UserInfo;
        }

        public UserInfoBase[] GetUserInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // Returns null when no data is set, without calling the helper.
            if (this.UserInfo == null)
                return null;
            else
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<UserInfoBase>(this.UserInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
        }

        public UserInfoBase[] GetUserInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (this.UserInfo == null)
                return null;
            else
            {
                return MessageBaseHelpers.UnwrapKVData<UserInfoBase>(this.UserInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            }
        }

        /// <summary>
        /// userInfo must not be null, since the loop enumerates it directly.
        /// </summary>
        public void SetUserInfo_CheckPermission(UserInfoBase[] userInfo, UserInfoBase authUser, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;

            // Each entry records a domain, a role and whether the target is the caller's own user.
            // Only combinations that passed the full check without partial filling are recorded.
            var filledTestCache = new List<Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role, bool>>();
            var filledData = new List<List<KeyValuePair<string, object>>>();
            foreach (var uib in userInfo)
            {
                // A cached match skips the check. For example, with three users in domain D and
                // role R, none of them the caller, the first is checked. If it fills fully, (D, R,
                // false) is cached and the next two are wrapped directly. A target whose role is
                // null never matches.
                if (filledTestCache.FirstOrDefault(x => 
                    (x.Item1 == uib.OwnerContext_Domain) && 
                    (x.Item2 == uib.DomainInfoRole.Role) && 
                    x.Item3 == (authUser.OwnerContext_User == uib.OwnerContext_User)) != null)
                {
                    filledData.Add(MessageBaseHelpers.WrapKVData(uib, false));
                }
                else
                {
                    filledData.Add(MessageBaseHelpers.WrapKVData_CheckPermission(uib, authUser, type, out bool fp, context, true));
                    // Only checked entries can set the flag; cached ones never do.
                    filledPartly |= fp;
                    // A partly filled result is not cached, so the next user with the same
                    // combination is checked again. Caching reads Role.Value, so those users must
                    // have a role.
                    if (!fp)
                        filledTestCache.Add(new Tuple<Guid, DataModel.DomainInfoRole.DomainInfoRoleKeys_Role, bool>(uib.OwnerContext_Domain, uib.DomainInfoRole.Role.Value, authUser.OwnerContext_User == uib.OwnerContext_User));
                }
            }
            UserInfo = filledData.ToArray();
        }

        public void SetUserInfo(UserInfoBase[] userInfo)
        {
            UserInfo = MessageBaseHelpers.WrapKVData(userInfo, true);
        }
    }
}
