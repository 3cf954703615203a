/*
 * A request and a response for listing a domain's external groups. The response keeps two
 * independent group lists, ExtGroupsFromDomainRole and ExtGroupsFromDomainGroup, each in its own
 * private GetGroupInfoResponse. Every public method forwards its arguments unchanged to one of the
 * two, so wrapping, unwrapping and permission checks happen there. The internal properties read
 * and replace the inner wire arrays directly.
 */
using RALROVO.Domain2.Shared.DataModel;
using PermissionDataKeys = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    /// <summary>
    /// All three filters are optional and start as null.
    /// </summary>
    public class GetDomainExternalGroupsRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }

        /// <summary>
        /// Because the flag is nullable, leaving it unset (null) can be told apart from an explicit
        /// false.
        /// </summary>
        public bool? IncludingPermissionInfoForDomain { get; set; } = null;

        public string[] AppNames { get; set; } = null;

        public GetDomainExternalGroupsRequest() { }
        /// <summary>
        /// Copies the three filters only when otherReq is a GetDomainExternalGroupsRequest. The
        /// AppNames array is shared, not cloned.
        /// </summary>
        public GetDomainExternalGroupsRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            GetDomainExternalGroupsRequest otherRequest = otherReq as GetDomainExternalGroupsRequest;

            if (otherRequest != null)
            {
                this.Domain = otherRequest.Domain;
                this.IncludingPermissionInfoForDomain = otherRequest.IncludingPermissionInfoForDomain;
                this.AppNames = otherRequest.AppNames;
            }
        }
    }  

    public class GetDomainExternalGroupsResponse : ResponseMessageBase
    {

        /// <summary>
        /// Holds no state of its own. Reading returns the inner response's raw array, and writing
        /// replaces that inner response's GroupInfo.
        /// </summary>
        internal List<KeyValuePair<string, object>>[] ExtGroupsFromDomainRole
        {
            get
            {
                return m_ExtGroupsFromDomainRole_Internal.GetGroupInfoRaw();
            }
            set
            {
                m_ExtGroupsFromDomainRole_Internal.GroupInfo = value;
            }
        }

        internal List<KeyValuePair<string, object>>[] ExtGroupsFromDomainGroup
        {
            get
            {
                return m_ExtGroupsFromDomainGroup_Internal.GetGroupInfoRaw();
            }
            set
            {
                m_ExtGroupsFromDomainGroup_Internal.GroupInfo = value;
            }
        }

        /// <summary>
        /// Created at construction so that the properties and forwarding methods can use them at
        /// once. Within this class they are only reassigned by the copy constructor, which takes
        /// them from another instance that built them the same way.
        /// </summary>
        private GetGroupInfoResponse m_ExtGroupsFromDomainRole_Internal = new GetGroupInfoResponse();
        private GetGroupInfoResponse m_ExtGroupsFromDomainGroup_Internal = new GetGroupInfoResponse();

        public GetDomainExternalGroupsResponse() { }
        /// <summary>
        /// Takes over the inner response objects themselves, not copies. Afterwards a Set call on
        /// either outer response changes what both of them return.
        /// </summary>
        public GetDomainExternalGroupsResponse(GetDomainExternalGroupsResponse otherResp) : base(otherResp)
        {
            this.m_ExtGroupsFromDomainRole_Internal = otherResp.m_ExtGroupsFromDomainRole_Internal;
            this.m_ExtGroupsFromDomainGroup_Internal = otherResp.m_ExtGroupsFromDomainGroup_Internal;
        }

        public List<KeyValuePair<string, object>>[] GetExtGroupsFromDomainRoleRaw()
        {
            return this.m_ExtGroupsFromDomainRole_Internal.GetGroupInfoRaw();
        }

        public List<KeyValuePair<string, object>>[] GetExtGroupsFromDomainGroupRaw()
        {
            return this.m_ExtGroupsFromDomainGroup_Internal.GetGroupInfoRaw();
        }

        /// <summary>
        /// Forwards to the role list. groupObjectOwner fills the parameter that comes after
        /// domainObjectOwner in GetGroupInfo_CheckPermission.
        /// </summary>
        public GroupInfo[] GetExtGroupsFromDomainRole_CheckPermission(UserInfoBase user,
                                                             PermissionDataKeys.PermissionTypes type,
                                                             PermissionDataKeys.PermissionContext? context = null,
                                                             Guid? domainObjectOwner = null,
                                                             Guid? groupObjectOwner = null)
        {
            return this.m_ExtGroupsFromDomainRole_Internal.GetGroupInfo_CheckPermission(user,
                                                         type,
                                                         context,
                                                         domainObjectOwner,
                                                         groupObjectOwner);
        }

        /// <summary>
        /// The same forwarding as the role version, but it reads the group list instead.
        /// </summary>
        public GroupInfo[] GetExtGroupsFromDomainGroup_CheckPermission(UserInfoBase user,
                                                             PermissionDataKeys.PermissionTypes type,
                                                             PermissionDataKeys.PermissionContext? context = null,
                                                             Guid? domainObjectOwner = null,
                                                             Guid? groupObjectOwner = null)
        {
            return this.m_ExtGroupsFromDomainGroup_Internal.GetGroupInfo_CheckPermission(user,
                                                         type,
                                                         context,
                                                         domainObjectOwner,
                                                         groupObjectOwner);
        }

        /// <summary>
        /// forceAllKeys defaults to true here and is passed to GetGroupInfo without change.
        /// </summary>
        public GroupInfo[] GetExtGroupsFromDomainRole(Guid? domainObjectOwner = null,
                                          Guid? groupObjectOwner = null,
                                          bool forceAllKeys = true)
        {
            return this.m_ExtGroupsFromDomainRole_Internal.GetGroupInfo(domainObjectOwner,
                                          groupObjectOwner,
                                          forceAllKeys);
        }

        public GroupInfo[] GetExtGroupsFromDomainGroup(Guid? domainObjectOwner = null,
                                  Guid? groupObjectOwner = null,
                                  bool forceAllKeys = true)
        {
            return this.m_ExtGroupsFromDomainGroup_Internal.GetGroupInfo(domainObjectOwner,
                                          groupObjectOwner,
                                          forceAllKeys);
        }

        /// <summary>
        /// filledPartly is passed on as an out argument, so its value comes from the inner
        /// SetGroupInfo_CheckPermission.
        /// </summary>
        public void SetExtGroupsFromDomainRole_CheckPermission(GroupInfo[] groupInfo,
                                                  UserInfoBase authUser,
                                                  PermissionDataKeys.PermissionTypes type, out bool filledPartly,
                                                  PermissionDataKeys.PermissionContext? context = null)
        {
            this.m_ExtGroupsFromDomainRole_Internal.SetGroupInfo_CheckPermission(groupInfo, authUser, type, out filledPartly,
                                             context);
        }

        public void SetExtGroupsFromDomainGroup_CheckPermission(GroupInfo[] groupInfo,
                                                  UserInfoBase authUser,
                                                  PermissionDataKeys.PermissionTypes type, out bool filledPartly,
                                                  PermissionDataKeys.PermissionContext? context = null)
        {
            this.m_ExtGroupsFromDomainGroup_Internal.SetGroupInfo_CheckPermission(groupInfo, authUser, type, out filledPartly,
                                             context);
        }

        /// <summary>
        /// Replaces only the role list; the group list stays as it was.
        /// </summary>
        public void SetExtGroupsFromDomainRole(GroupInfo[] groupInfo)
        {
            this.m_ExtGroupsFromDomainRole_Internal.SetGroupInfo(groupInfo);
        }

        public void SetExtGroupsFromDomainGroup(GroupInfo[] groupInfo)
        {
            this.m_ExtGroupsFromDomainGroup_Internal.SetGroupInfo(groupInfo);
        }
    }
}
