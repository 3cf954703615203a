/*
 * A response that lists a domain's external users as two independent UserInfoFull lists,
 * ExtUsersFromDomainRole and ExtUsersFromDomainGroup. Each list lives in its own private
 * GetUserFullInfoResponse. Every accessor here forwards its arguments unchanged to one of them, so
 * wrapping, unwrapping and permission checks happen there. The internal properties read and
 * replace the inner wire arrays directly.
 */
using RALROVO.Domain2.Shared.DataModel;
using PermissionDataKeys = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetDomainExternalUsersVer2Response : ResponseMessageBase
    {
        /// <summary>
        /// Holds no state of its own. Getting returns the inner GetUserInfoFullRaw array, and
        /// setting replaces the inner UserInfoFull payload.
        /// </summary>
        internal List<KeyValuePair<string, object>>[] ExtUsersFromDomainRole
        {
            get
            {
                return m_ExtUsersFromDomainRole_Internal.GetUserInfoFullRaw();
            }
            set
            {
                m_ExtUsersFromDomainRole_Internal.UserInfoFull = value;
            }
        }
        
        internal List<KeyValuePair<string, object>>[] ExtUsersFromDomainGroup
        {
            get
            {
                return m_ExtUsersFromDomainGroup_Internal.GetUserInfoFullRaw();
            }
            set
            {
                m_ExtUsersFromDomainGroup_Internal.UserInfoFull = value;
            }
        }

        /// <summary>
        /// Created at construction, so the forwarding members can use them at once. Within this
        /// class they are only reassigned in the copy constructor, from another instance built the
        /// same way.
        /// </summary>
        private GetUserFullInfoResponse m_ExtUsersFromDomainRole_Internal = new GetUserFullInfoResponse();
        private GetUserFullInfoResponse m_ExtUsersFromDomainGroup_Internal = new GetUserFullInfoResponse();

        public GetDomainExternalUsersVer2Response() { }
        /// <summary>
        /// Shares the source's inner responses instead of copying them. A later Set call on either
        /// outer response changes what both of them return. otherResp must not be null.
        /// </summary>
        public GetDomainExternalUsersVer2Response(GetDomainExternalUsersVer2Response otherResp) : base(otherResp)
        {
            this.m_ExtUsersFromDomainRole_Internal = otherResp.m_ExtUsersFromDomainRole_Internal;
            this.m_ExtUsersFromDomainGroup_Internal = otherResp.m_ExtUsersFromDomainGroup_Internal;
        }  
        

        /// <summary>
        /// Returns the inner response's raw array for the role list, which is the same value the
        /// ExtUsersFromDomainRole property gives.
        /// </summary>
        public List<KeyValuePair<string, object>>[] GetExtUsersFromDomainRoleRaw()
        {
            return this.m_ExtUsersFromDomainRole_Internal.GetUserInfoFullRaw();
        }

        public List<KeyValuePair<string, object>>[] GetExtUsersFromDomainGroupRaw()
        {
            return this.m_ExtUsersFromDomainGroup_Internal.GetUserInfoFullRaw();
        }

        /// <summary>
        /// Forwards the user, type, context and both owner ids in their order to the role list's
        /// permission-checked getter.
        /// </summary>
        public UserInfoFull[] GetExtUsersFromDomainRole_CheckPermission(UserInfoBase user,
                                                  PermissionDataKeys.PermissionTypes type,
                                                  PermissionDataKeys.PermissionContext? context = null,
                                                  Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            return this.m_ExtUsersFromDomainRole_Internal.GetUserInfoFull_CheckPermission(user, type, context,
                                         domainObjectOwner, userObjectOwner);
        }

        public UserInfoFull[] GetExtUsersFromDomainGroup_CheckPermission(UserInfoBase user,
                                                  PermissionDataKeys.PermissionTypes type,
                                                  PermissionDataKeys.PermissionContext? context = null,
                                                  Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            return this.m_ExtUsersFromDomainGroup_Internal.GetUserInfoFull_CheckPermission(user, type, context,
                                         domainObjectOwner, userObjectOwner);
        }

        /// <summary>
        /// forceAllKeys defaults to true and is passed along with the owner ids to GetUserInfoFull.
        /// </summary>
        public UserInfoFull[] GetExtUsersFromDomainRole(Guid? domainObjectOwner = null, Guid? userObjectOwner = null,
                                      bool forceAllKeys = true)
        {
            return this.m_ExtUsersFromDomainRole_Internal.GetUserInfoFull(domainObjectOwner, userObjectOwner, forceAllKeys);
        }

        public UserInfoFull[] GetExtUsersFromDomainGroup(Guid? domainObjectOwner = null, Guid? userObjectOwner = null,
                                      bool forceAllKeys = true)
        {
            return this.m_ExtUsersFromDomainGroup_Internal.GetUserInfoFull(domainObjectOwner, userObjectOwner, forceAllKeys);
        }

        /// <summary>
        /// filledPartly is passed on as an out argument, so whatever the inner
        /// SetUserInfoFull_CheckPermission reports is what the caller receives.
        /// </summary>
        public void SetExtUsersFromDomainRole_CheckPermission(UserInfoFull[] userInfo,
                                            UserInfoBase authUser,
                                            PermissionDataKeys.PermissionTypes type, out bool filledPartly,
                                            PermissionDataKeys.PermissionContext? context = null)
        {
            this.m_ExtUsersFromDomainRole_Internal.SetUserInfoFull_CheckPermission(userInfo, authUser, type,
                                              out filledPartly,
                                              context);
        }

        public void SetExtUsersFromDomainGroup_CheckPermission(UserInfoFull[] userInfo,
                                            UserInfoBase authUser,
                                            PermissionDataKeys.PermissionTypes type, out bool filledPartly,
                                            PermissionDataKeys.PermissionContext? context = null)
        {
            this.m_ExtUsersFromDomainGroup_Internal.SetUserInfoFull_CheckPermission(userInfo, authUser, type,
                                              out filledPartly,
                                              context);
        }

        /// <summary>
        /// Replaces only the role list; the group list keeps its current data.
        /// </summary>
        public void SetExtUsersFromDomainRole(UserInfoFull[] userInfo)
        {
            this.m_ExtUsersFromDomainRole_Internal.SetUserInfoFull(userInfo);
        }

        public void SetExtUsersFromDomainGroup(UserInfoFull[] userInfo)
        {
            this.m_ExtUsersFromDomainGroup_Internal.SetUserInfoFull(userInfo);
        }
    }
}
