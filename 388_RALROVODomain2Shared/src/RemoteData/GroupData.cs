using System;
using System.Collections.Generic;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.ExceptionTypes;
using RALROVO.Domain2.Shared.Permissions;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Linq;

namespace RALROVO.Domain2.Shared.RemoteData
{
    /// <summary>
    /// Gets/Adds/Modifies/Removes a 'group' from/to the system
    /// </summary>
    #region GetGroupInfoResponse

    /// <summary>
    /// A response of group info from the service, must use the 'GetGroupInfo_CheckPermission()' below
    /// to access the data in it
    /// <see cref="RALROVO.Domain2.Shared.DataModel.GroupInfo"/>
    /// </summary>
    public class GetGroupInfoResponse : ResponseMessageBase
    {
        /// <summary>
        /// Each array entry is one group packed as key/value pairs. A key the caller may not see is
        /// left out, so an entry can have fewer keys than a full GroupInfo.
        /// </summary>
        internal List<KeyValuePair<String, Object>>[] GroupInfo { get; set; }

        #region Constructors

        public GetGroupInfoResponse() { }

        public GetGroupInfoResponse(GetGroupInfoResponse otherResp)
            : base(otherResp)
        {
            // The arrays are shared with otherResp by reference, so changing one response's list
            // is seen by the other.
            this.GroupInfo = otherResp.GroupInfo;
        }

        #endregion

        #region Getters

        /// <summary>
        /// Returns the packed form unfiltered. Callers that need the caller's view must use
        /// GetGroupInfo_CheckPermission instead.
        /// </summary>
        public List<KeyValuePair<String, Object>>[] GetGroupInfoRaw()
        {
            return this.GroupInfo;
        }

        /// <summary>
        /// This is a check permission on the fly for get groups when going thru the domain
        /// </summary>
        /// <param name="user"></param>
        /// <param name="type"></param>
        /// <param name="domainObjectOwner"></param>
        /// <param name="userObjectOwner"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public GroupInfo[] GetGroupInfo_CheckPermission(UserInfoBase user,
            PermissionDataKeys.PermissionTypes type,
            PermissionDataKeys.PermissionContext? context = null,
            Guid? domainObjectOwner = null, 
            Guid? userObjectOwner = null)
        {
            // A response that was never filled returns null, not an empty array.
            if (this.GroupInfo == null) return null;
            return MessageBaseHelpers.UnwrapKVData_CheckPermission<GroupInfo>(
                            this.GroupInfo, user, type, context, domainObjectOwner, userObjectOwner);
        }

        /// <summary>
        /// Unpacks without any permission filter. forceAllKeys is passed through to the helper
        /// unchanged.
        /// </summary>
        public GroupInfo[] GetGroupInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, Boolean forceAllKeys = true)
        {
            if (this.GroupInfo == null) return null;
            return MessageBaseHelpers.UnwrapKVData<GroupInfo>(
                            this.GroupInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
        }

        #endregion

        #region Setter Functions

        /// <summary>
        /// Wraps each group, filtering by the caller's permissions, and reuses a verified (domain,
        /// role) pair to skip checking again. The result replaces any earlier GroupInfo.
        /// </summary>
        public void SetGroupInfo_CheckPermission(GroupInfo[] groupInfo,
            UserInfoBase user,
            PermissionDataKeys.PermissionTypes type,
            out Boolean filledPartly,
            PermissionDataKeys.PermissionContext? context = null)
        {
            // Must be set before the loop because it is an out parameter and is only ever OR-ed
            // afterwards.
            filledPartly = false;
            List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> theDomainKeys = new List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>();
            List<List<KeyValuePair<String, Object>>> kvTempList = new List<List<KeyValuePair<String, Object>>>();
            // A null groupInfo throws here. An empty array leaves GroupInfo as an empty array, not
            // null.
            foreach (var gi in groupInfo)
            {
                //Did we already verified this permission in this domain?
                bool filledPartlyGroup = false;
                // Each entry in theDomainKeys is a (domain, role) pair whose earlier
                // permission-checked wrap was not partial. A later group with the same pair is
                // wrapped unfiltered, so the permission check runs once per pair, not once per
                // group. Example: five groups in domain D with role R cost one checked wrap and
                // four plain wraps, provided the first was not partial.
                if(theDomainKeys.FirstOrDefault(x=>x.Item1 == gi.OwnerContext_Domain && x.Item2 == gi.DomainInfoRole.Role) != null)
                {
                    //if we got verified, it means we can see everything (due of the mother domain permissions)
                    kvTempList.Add(MessageBaseHelpers.WrapKVData<GroupInfo>(gi, false));
                }
                else
                {
                    // This empty list is always replaced by the result of the wrap on the next
                    // line.
                    var tempKV = new List<KeyValuePair<String, Object>>();
                    tempKV = MessageBaseHelpers.WrapKVData_CheckPermission<GroupInfo>(
                                    gi, user, type, out filledPartlyGroup, context);
                    kvTempList.Add(tempKV);
                    // filledPartly collects the result with OR, so it ends up true if any one
                    // group was cut down by the permission filter.
                    filledPartly |= filledPartlyGroup;
                    // Only a wrap that was not partial marks the pair as verified. If the first
                    // group in a pair was cut down, the next group with that pair is checked again
                    // rather than being sent in full.
                    if(!filledPartlyGroup)
                        theDomainKeys.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(gi.OwnerContext_Domain, gi.DomainInfoRole.Role.Value));
                }
            }
            // The array keeps the order and count of groupInfo, one entry per group, including
            // groups whose permitted key set was reduced.
            this.GroupInfo = kvTempList.ToArray();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="groupInfo"></param>
        public void SetGroupInfo(GroupInfo[] groupInfo)
        {
            this.GroupInfo = MessageBaseHelpers.WrapKVData<GroupInfo>(groupInfo);
        }

        #endregion
    }
    #endregion

    #region SetGroupRequest

    /// <summary>
    /// Sets a group data (create or update)
    /// Must use the 'GetGroupInfo_CheckPermission' to access the data inside
    /// <see cref="RALROVO.Domain2.Shared.DataModel.GroupInfo"/>
    /// </summary>
    public class SetGroupRequest : RequestMessageBase
    {
        /// <summary>
        /// OperType is copied as a raw number. Its values are not checked anywhere in this message.
        /// </summary>
        public UInt32 OperType { get; set; }
        public Guid Domain { get; set; }
        /// <summary>
        /// A null Guid is allowed, because the field is nullable. The value is only carried through
        /// by this message.
        /// </summary>
        public Guid? Guid { get; set; }

        internal List<KeyValuePair<String, Object>> GroupInfo { get; set; }

        #region Constructors

        public SetGroupRequest() { }

        public SetGroupRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            // A request of another type leaves the group fields at their defaults and copies only
            // the base data.
            SetGroupRequest realReq = otherReq as SetGroupRequest;
            if (realReq != null)
            {
                this.OperType = realReq.OperType;
                this.Domain = realReq.Domain;
                this.Guid = realReq.Guid;
                // The packed group list is shared by reference with the source request.
                this.GroupInfo = realReq.GroupInfo;
            }
        }

        #endregion

        #region Getters

        public List<KeyValuePair<String, Object>> GetGroupInfoRaw()
        {
            return this.GroupInfo;
        }

        /// <summary>
        /// Returns null when no group data was set, so a caller can tell an absent group from an
        /// empty one.
        /// </summary>
        public GroupInfo GetGroupInfo_CheckPermission(UserInfoBase user,
            PermissionDataKeys.PermissionTypes type, 
            PermissionDataKeys.PermissionContext? context = null,
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (this.GroupInfo == null) return null;
            return MessageBaseHelpers.UnwrapKVData_CheckPermission<GroupInfo>(
                                this.GroupInfo, user, type, context, domainObjectOwner, userObjectOwner);
        }

        public GroupInfo GetGroupInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, Boolean forceAllKeys = true)
        {
            if (this.GroupInfo == null) return null;
            return MessageBaseHelpers.UnwrapKVData<GroupInfo>(
                                this.GroupInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
        }

        #endregion

        #region Setters

        /// <summary>
        /// Packs a single group filtered by the caller's permissions. filledPartly is true when
        /// some keys were left out.
        /// </summary>
        public void SetGroupInfo_CheckPermission(GroupInfo groupInfo,
            UserInfoBase user,
            PermissionDataKeys.PermissionTypes type,
            out Boolean filledPartly,
            PermissionDataKeys.PermissionContext? context = null)
        {
            // This is overwritten by the helper's out argument. The assignment only exists to
            // satisfy the out rule if the call throws first.
            filledPartly = false;
            this.GroupInfo = MessageBaseHelpers.WrapKVData_CheckPermission<GroupInfo>(
                                    groupInfo, user, type, out filledPartly, context);
        }
        public void SetGroupInfo(GroupInfo groupInfo)
        {
            this.GroupInfo = MessageBaseHelpers.WrapKVData<GroupInfo>(groupInfo);
        }

        #endregion

    }

    #endregion

    #region SetGroupResponse

    /// <summary>
    /// A set group response.
    /// </summary>
    public class SetGroupResponse : ResponseMessageBase
    {
        public Guid? Guid { get; set; }

        #region Constructors

        public SetGroupResponse() { }

        /// <summary>
        /// The argument is already of this type, so only a null argument skips the copy. A null
        /// argument still reaches the base constructor first.
        /// </summary>
        public SetGroupResponse(SetGroupResponse otherResp):base(otherResp)
        {
            SetGroupResponse newResp = otherResp;
            if (newResp != null)
            {
                this.Guid = newResp.Guid;
            }
        }

        #endregion
    }

    #endregion

    #region DeleteGroupRequest

    /// <summary>
    /// Removes a group data
    /// </summary>
    public class DeleteGroupRequest:RequestMessageBase
    {
        /// <summary>
        /// Domain is optional here, unlike the group Guid, which always has a value.
        /// </summary>
        public Guid? Domain { get; set; }
        public Guid Guid { get; set; }

        #region Constructors

        public DeleteGroupRequest() { }

        public DeleteGroupRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            DeleteGroupRequest realReq = otherReq as DeleteGroupRequest;
            if (realReq != null)
            {
                this.Domain = realReq.Domain;
                this.Guid = realReq.Guid;
            }
        }

        #endregion
    }

    #endregion

    #region DeleteGroupResponse

    public class DeleteGroupResponse : ResponseMessageBase
    {

        #region Constructors

        public DeleteGroupResponse() { }

        public DeleteGroupResponse(DeleteGroupResponse otherResp)
            : base(otherResp)
        {
        }

        #endregion
    }

    #endregion

    #region GetGroupUsersAndGroupsRequest
    
    /// <summary>
    /// Gets the group assigned users and groups
    /// </summary>
    public class GetGroupUsersAndGroupsRequest : RequestMessageBase
    {
        public Guid Domain { get; set; }
        public Guid Guid { get; set; } //of the group

        /// <summary>
        /// ResultType is carried as a raw number. It is null when the caller does not set it.
        /// </summary>
        public UInt32? ResultType { get; set; }

        #region Constructors
        public GetGroupUsersAndGroupsRequest() { }

        public GetGroupUsersAndGroupsRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            GetGroupUsersAndGroupsRequest realReq = otherReq as GetGroupUsersAndGroupsRequest;
            if (realReq != null)
            {
                this.Domain = realReq.Domain;
                this.Guid = realReq.Guid;
                this.ResultType = realReq.ResultType;
            }
        }

        #endregion
    }
    
    #endregion

    #region GetGroupUsersAndGroupsResponse
    
    /// <summary>
    /// Gets the group assigned users and groups
    /// <see cref="RALROVO.Domain2.Shared.DataModel.UserGroupInfo.SingleUser_IpadEmailUserName"/>
    /// </summary>
    public class GetGroupUsersAndGroupsResponse : ResponseMessageBase
    {
        internal List<KeyValuePair<String, Object>>[] Users { get; set; }
        internal List<KeyValuePair<String, Object>>[] Groups { get; set; }

        #region Constructors

        public GetGroupUsersAndGroupsResponse() { }

        public GetGroupUsersAndGroupsResponse(GetGroupUsersAndGroupsResponse otherResp)
            : base(otherResp)
        {
            // Both arrays are shared by reference with the source response.
            this.Users = otherResp.Users;
            this.Groups = otherResp.Groups;
        }

        #endregion

        #region Getters/Setters For Users

        /// <summary>
        /// This is an internal function because it is the users in the message, (i.e. KeyValuPair) structure, which is
        /// use internally in the network. This class supplies the GetUsers which get a higher level structure of Users.
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<String, Object>>[] GetUsersRaw()
        {
            return this.Users;
        }

        /// <summary>
        /// This is an internal function because it is the users in the message, (i.e. KeyValuPair) structure, which is
        /// use internally in the network.
        /// This class supplies the SetUsers which set a higher level structure of Users.
        /// </summary>
        /// <param name="users"></param>
        public void SetUsersRaw(List<KeyValuePair<String, Object>>[] users)
        {
            this.Users = users;
        }

        /// <summary>
        /// This is a check permission on the fly for get user when going thru the domain
        /// </summary>
        /// <param name="user"></param>
        /// <param name="type"></param>
        /// <param name="domainObjectOwner"></param>
        /// <param name="userObjectOwner"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public UserInfoBase[] GetUsers_CheckPermission(UserInfoBase user,
            PermissionDataKeys.PermissionTypes type,
            PermissionDataKeys.PermissionContext? context = null,
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (this.Users == null) return null;
            return MessageBaseHelpers.UnwrapKVData_CheckPermission<UserInfoBase>(
                                this.Users, user, type, context, domainObjectOwner, userObjectOwner);
        }
        /// <summary>
        /// a non-filtered version of 'GetUsers_CheckPermission'
        /// </summary>
        /// <param name="domainObjectOwner"></param>
        /// <param name="userObjectOwner"></param>
        /// <param name="forceAllKeys"></param>
        /// <returns></returns>
        public UserInfoBase[] GetUsers(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, Boolean forceAllKeys = true)
        {
            if (this.Users == null) return null;
            return MessageBaseHelpers.UnwrapKVData<UserInfoBase>(
                                this.Users, domainObjectOwner, userObjectOwner, forceAllKeys);
        }

        /// <summary>
        /// Replaces Users with the caller-filtered packed form. filledPartly reports whether any
        /// user was cut down.
        /// </summary>
        public void SetUsers_CheckPermission(
            UserInfoBase[] users, 
            UserInfoBase user,
            PermissionDataKeys.PermissionTypes type, 
            out Boolean filledPartly, 
            PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            // A null array of users is passed straight to the helper. This setter itself does no
            // null check.
            this.Users = MessageBaseHelpers.WrapKVData_CheckPermission<UserInfoBase>(
                                users, user, type, out filledPartly, context);

        }

        /// <summary>
        /// a non-filtered version of 'SetUsers_CheckPermission'
        /// </summary>
        /// <param name="users"></param>
        public void SetUsers(UserInfoBase[] users)
        {
            this.Users = MessageBaseHelpers.WrapKVData<UserInfoBase>(users);

        }

        #endregion

        #region Getters/Setters For Groups

        /// <summary>
        /// This is an internal function because it is the groups in the message, (i.e. KeyValuPair) structure, which is
        /// use internally in the network. This class supplies the GetGroups which get a higher level structure of Groups.
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<String, Object>>[] GetGroupsRaw()
        {
            return this.Groups;
        }

        /// <summary>
        /// This is an internal function because it is the groups in the message, (i.e. KeyValuPair) structure, which is
        /// use internally in the network. This class supplies the SetGroups which set a higher level structure of Groups.
        /// </summary>
        /// <param name="groups"></param>
        public void SetGroupsRaw(List<KeyValuePair<String, Object>>[] groups)
        {
            this.Groups = groups;
        }

        /// <summary>
        /// This is a check permission on the fly for get groups when going thru the domain
        /// </summary>
        /// <param name="user"></param>
        /// <param name="type"></param>
        /// <param name="domainObjectOwner"></param>
        /// <param name="userObjectOwner"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public GroupInfo[] GetGroups_CheckPermission(UserInfoBase user,
            PermissionDataKeys.PermissionTypes type,
            PermissionDataKeys.PermissionContext? context = null,
            Guid? domainObjectOwner = null, 
            Guid? userObjectOwner = null)
        {
            if (this.Groups == null) return null;
            return MessageBaseHelpers.UnwrapKVData_CheckPermission<GroupInfo>(
                            this.Groups, user, type, context, domainObjectOwner, userObjectOwner);
        }

        /// <summary>
        /// a non-filtered version of 'GetGroups_CheckPermission'
        /// </summary>
        /// <param name="domainObjectOwner"></param>
        /// <param name="userObjectOwner"></param>
        /// <param name="forceAllKeys"></param>
        /// <returns></returns>
        public GroupInfo[] GetAuthInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, Boolean forceAllKeys = true)
        {
            if (this.Groups == null) return null;
            return MessageBaseHelpers.UnwrapKVData<GroupInfo>(
                            this.Groups, domainObjectOwner, userObjectOwner, forceAllKeys);
        }

        /// <summary>
        /// This is a check permission on the fly for get groups when going thru the domain
        /// </summary>
        /// <param name="groups"></param>
        /// <param name="user"></param>
        /// <param name="type"></param>
        /// <param name="filledPartly"></param>
        /// <param name="context"></param>
        public void SetGroups_CheckPermission(
            GroupInfo[] groups,
            UserInfoBase user,
            PermissionDataKeys.PermissionTypes type,
            out Boolean filledPartly,
            PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            // Replaces any earlier Groups value, filtered by the caller's permissions.
            this.Groups = MessageBaseHelpers.WrapKVData_CheckPermission<GroupInfo>(
                                groups, user, type, out filledPartly, context);
                                
        }
        /// <summary>
        /// a non-filtered version of 'SetGroups_CheckPermission'
        /// </summary>
        /// <param name="groups"></param>
        public void SetGroups(GroupInfo[] groups)
        {
            this.Groups = MessageBaseHelpers.WrapKVData<GroupInfo>(groups);
        }
        #endregion

    }

    #endregion

    #region SetGroupUsersAndGroupsRequest

    /// <summary>
    /// Sets the group assigned users and groups
    /// </summary>
    public class SetGroupUsersAndGroupsRequest : RequestMessageBase
    {
        public Guid Domain { get; set; }
        public Guid Guid { get; set; }

        /// <summary>
        /// Internal guids and external string names are kept in separate arrays. Each array is
        /// copied by reference in the constructor below.
        /// </summary>
        public Guid[] Users { get; set; }
        public String[] Users_External { get; set; }

        public Guid[] Groups { get; set; }
        public String[] Groups_External { get; set; }

        #region Constructors

        public SetGroupUsersAndGroupsRequest() { }

        public SetGroupUsersAndGroupsRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            SetGroupUsersAndGroupsRequest realReq = otherReq as SetGroupUsersAndGroupsRequest;
            if (realReq != null)
            {
                this.Domain = realReq.Domain;
                this.Guid = realReq.Guid;
                // The arrays are shared with realReq, not copied element by element.
                this.Users = realReq.Users;
                this.Users_External = realReq.Users_External;
                this.Groups = realReq.Groups;
                this.Groups_External = realReq.Groups_External;
            }
        }

        #endregion
    }

    #endregion

    #region SetGroupUsersAndGroupsResponse

    /// <summary>
    /// A set group response.
    /// </summary>
    public class SetGroupUsersAndGroupsResponse : ResponseMessageBase
    {

        #region Constructors

        public SetGroupUsersAndGroupsResponse() { }

        public SetGroupUsersAndGroupsResponse(SetGroupUsersAndGroupsResponse otherResp)
            : base(otherResp)
        {
        }

        #endregion
    }

    #endregion

    #region AssignGroupToGroupRequest

    /// <summary>
    /// Actually a combination of Get/SetGroupUsersAndGroupsRequest
    /// It just set group to group without really requesting all group users...
    /// </summary>
    public class AssignGroupToGroupRequest : RequestMessageBase
    {
        /// <summary>
        /// Either this guid OR the fullyqualified name should be set
        /// </summary>
        public Guid? Group { get; set; }
        
        /// <summary>
        /// Either the guid OR this fullyqualified name should be set
        /// </summary>
        public String GroupFullyQualifiedName { get; set; }

        /// <summary>
        /// The target group, must be set.
        /// </summary>
        public Guid GroupTarget { get; set; }

        #region Constructors

        public AssignGroupToGroupRequest() { }

        public AssignGroupToGroupRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            AssignGroupToGroupRequest realReq = otherReq as AssignGroupToGroupRequest;
            if (realReq != null)
            {
                // Group and GroupFullyQualifiedName are both copied as they are. The message does
                // not enforce that only one of them is set.
                this.Group = realReq.Group;
                this.GroupFullyQualifiedName = realReq.GroupFullyQualifiedName;
                this.GroupTarget = realReq.GroupTarget;
            }
        }

        #endregion
    }

    #endregion

    #region AssignGroupToGroupResponse

    public class AssignGroupToGroupResponse : ResponseMessageBase
    {

        #region Constructors

        public AssignGroupToGroupResponse() { }

        public AssignGroupToGroupResponse(AssignGroupToGroupResponse otherResp)
            : base(otherResp)
        {
        }

        #endregion
    }

    #endregion

    #region MoveGroupToAnotherDomainRequest

    /// <summary>
    /// Moves an existing group to another domain.
    /// You need Promote & Destroy permissions at the old domain.
    /// You need New Instance Writer permission at the new domain
    /// </summary>
    public class MoveGroupToAnotherDomainRequest : RequestMessageBase
    {
        /// <summary>
        /// The guid of the group
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Guid of the NEW domain to where create the group.
        /// Please note. If moving the group to another domain, the group will loose
        /// the OLD domain permissions/assigned permissions
        /// </summary>
        public Guid NewDomain { get; set; }

        /// <summary>
        /// Whether to keep the existing old domain permissions, if any
        /// </summary>
        public Boolean MoveGroupPermissions { get; set; }
        /// <summary>
        /// Whether to copy or remove the existing group assignments to other AD groups
        /// </summary>
        public Boolean RemoveGroupFromOldDomainGroups { get; set; }

        #region Constructors

        public MoveGroupToAnotherDomainRequest() { }

        public MoveGroupToAnotherDomainRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            MoveGroupToAnotherDomainRequest realReq = otherReq as MoveGroupToAnotherDomainRequest;
            if (realReq != null)
            {
                this.Guid = realReq.Guid;
                this.NewDomain = realReq.NewDomain;
                // The two flags are independent booleans, so a move may keep permissions and also
                // drop the old group assignments, or the other way round.
                this.MoveGroupPermissions = realReq.MoveGroupPermissions;
                this.RemoveGroupFromOldDomainGroups = realReq.RemoveGroupFromOldDomainGroups;
            }
        }
        #endregion
    }

    #endregion

    #region MoveGroupToAnotherDomainResponse

    public class MoveGroupToAnotherDomainResponse : ResponseMessageBase
    {
        #region Constructors
        public MoveGroupToAnotherDomainResponse() { }

        public MoveGroupToAnotherDomainResponse(MoveGroupToAnotherDomainResponse otherResp)
            : base(otherResp)
        {
        }
        #endregion
    }

    #endregion

    #region RemoveGroupFromGroupRequest

    /// <summary>
    /// Removes a group to a group assignment.
    /// This means that all its group user will no longer have *any* access to the logged in domain.
    /// </summary>
    public class RemoveGroupFromGroupRequest : RequestMessageBase
    {
        /// <summary>
        /// Either this guid OR the fullyqualified name should be set
        /// </summary>
        public Guid? Group { get; set; }

        /// <summary>
        /// Either the guid OR this fullyqualified name should be set
        /// </summary>
        public String GroupFullyQualifiedName { get; set; }

        /// <summary>
        /// The target group, must be set.
        /// </summary>
        public Guid GroupTarget { get; set; }

        #region Constructors

        public RemoveGroupFromGroupRequest() { }

        public RemoveGroupFromGroupRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            RemoveGroupFromGroupRequest realReq = otherReq as RemoveGroupFromGroupRequest;
            if (realReq != null)
            {
                // Both ways of naming the group are copied, and neither one is checked against the
                // other here.
                this.Group = realReq.Group;
                this.GroupFullyQualifiedName = realReq.GroupFullyQualifiedName;
                this.GroupTarget = realReq.GroupTarget;
            }
        }

        #endregion
    }

    #endregion

    #region RemoveGroupFromGroupResponse

    public class RemoveGroupFromGroupResponse : ResponseMessageBase
    {

        #region Constructors

        public RemoveGroupFromGroupResponse() { }

        public RemoveGroupFromGroupResponse(RemoveGroupFromGroupResponse otherResp)
            : base(otherResp)
        {
        }

        #endregion
    }

    #endregion

    #region AddGroupPermissionRequest

    /// <summary>
    /// adds a group to multiple permissions
    /// </summary>
    [DataContract]
    public class AddGroupPermissionRequest : RequestMessageBase
    {
        /// <summary>
        /// The DataMember orders fix the field order in the data contract. Renumbering them changes
        /// the wire form.
        /// </summary>
        [DataMember(Order = 0)]
        public Guid Group { get; set; }
        [DataMember(Order = 1)]
        public Guid? Domain { get; set; }
        [DataMember(Order = 2)]
        public Guid[] Permissions { get; set; }

        #region Constructors

        public AddGroupPermissionRequest() { }

        public AddGroupPermissionRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            AddGroupPermissionRequest realReq = otherReq as AddGroupPermissionRequest;
            if (realReq != null)
            {
                this.Group = realReq.Group;
                this.Domain = realReq.Domain;
                this.Permissions = realReq.Permissions;
            }
        }

        #endregion
    }

    #endregion

    #region AddGroupPermissionResponse

    public class AddGroupPermissionResponse : ResponseMessageBase
    {

        #region Constructors

        public AddGroupPermissionResponse() { }

        public AddGroupPermissionResponse(AddGroupPermissionResponse otherResp)
            : base(otherResp)
        {
        }

        #endregion
    }

    #endregion

    #region RemoveGroupPermissionRequest

    /// <summary>
    /// Removes a group from multiple permissions
    /// </summary>
    [DataContract]
    public class RemoveGroupPermissionRequest : RequestMessageBase
    {
        /// <summary>
        /// These orders match AddGroupPermissionRequest, so the add and remove messages share the
        /// same layout.
        /// </summary>
        [DataMember(Order = 0)]
        public Guid Group { get; set; }
        [DataMember(Order = 1)]
        public Guid? Domain { get; set; }
        [DataMember(Order = 2)]
        public Guid[] Permissions { get; set; }

        #region Constructors

        public RemoveGroupPermissionRequest() { }

        public RemoveGroupPermissionRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            RemoveGroupPermissionRequest realReq = otherReq as RemoveGroupPermissionRequest;
            if (realReq != null)
            {
                this.Group = realReq.Group;
                this.Domain = realReq.Domain;
                this.Permissions = realReq.Permissions;
            }
        }

        #endregion
    }

    #endregion

    #region RemoveGroupPermissionResponse

    public class RemoveGroupPermissionResponse : ResponseMessageBase
    {

        #region Constructors

        public RemoveGroupPermissionResponse() { }

        public RemoveGroupPermissionResponse(RemoveGroupPermissionResponse otherResp)
            : base(otherResp)
        {
        }

        #endregion
    }

    #endregion

    #region ChangeGroupsPermissionRequest

    /// <summary>
    /// Change multiple groups to multiple permissions mass action
    /// This is to be used for example, for BigBlueButton clients, where there large amounts of users/permission options
    /// The groups will be assigned or unassigned to the permissions
    /// </summary>
    [DataContract]
    public class ChangeGroupsPermissionRequest : RequestMessageBase
    {
        [DataMember(Order = 0)]
        public Guid[] Groups {get; set; }
        /// <summary>
        /// Enable and disable are separate lists. This message does not settle what happens when
        /// the same item appears in both.
        /// </summary>
        [DataMember(Order = 1)]
        public ChangeGroupsPermissionRequestItem[] PermissionsToEnable { get; set; }
        [DataMember(Order = 2)]
        public ChangeGroupsPermissionRequestItem[] PermissionsToDisable { get; set; }

        #region Constructors

        public ChangeGroupsPermissionRequest() { }

        public ChangeGroupsPermissionRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            ChangeGroupsPermissionRequest realReq = otherReq as ChangeGroupsPermissionRequest;
            if (realReq != null)
            {
                this.Groups = realReq.Groups;
                this.PermissionsToEnable = realReq.PermissionsToEnable;
                this.PermissionsToDisable = realReq.PermissionsToDisable;
            }
        }

        #endregion
    }
    /// <summary>
    /// One permission, with an optional domain. It is used in both lists of
    /// ChangeGroupsPermissionRequest.
    /// </summary>
    [DataContract]
    public class ChangeGroupsPermissionRequestItem
    {
        [DataMember(Order = 0)]
        public Guid Permission { get; set; }
        [DataMember(Order = 1)]
        public Guid? Domain { get; set; }

        public ChangeGroupsPermissionRequestItem() 
        { 
            
        }
    }

    #endregion

    #region ChangeGroupsPermissionResponse

    public class ChangeGroupsPermissionResponse : ResponseMessageBase
    {

        #region Constructors

        public ChangeGroupsPermissionResponse() { }

        public ChangeGroupsPermissionResponse(ChangeGroupsPermissionResponse otherResp)
            : base(otherResp)
        {
        }

        #endregion
    }

    #endregion

    #region AddGroupToDomainRequest

    /// <summary>
    /// One group, named by a guid or a fully qualified name, with a raw role number. It is shared
    /// by the add, change-role and remove domain requests.
    /// </summary>
    [DataContract]
    public class GroupsDomainRoleForRequests
    {
        [DataMember(Order = 0)]
        public Guid? Group { get; set; }
        [DataMember(Order = 1)]
        public String GroupFullyQualifiedName { get; set; }
        /// <summary>
        /// Role is a plain UInt32. Its meaning is not checked in this message.
        /// </summary>
        [DataMember(Order = 2)]
        public UInt32 Role { get; set; }
    }

    [DataContract]
    public class AddGroupToDomainRequest : RequestMessageBase
    {
        [DataMember(Order = 0)]
        public GroupsDomainRoleForRequests[] Groups { get; set; }
        [DataMember(Order = 1)]
        public Guid Domain { get; set; }

        #region Constructors

        public AddGroupToDomainRequest() { }

        public AddGroupToDomainRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            AddGroupToDomainRequest realReq = otherReq as AddGroupToDomainRequest;
            if (realReq != null)
            {
                this.Groups = realReq.Groups;
                this.Domain = realReq.Domain;
            }
        }

        #endregion
    }

    #endregion

    #region AddGroupToDomainResponse

    public class AddGroupToDomainResponse : ResponseMessageBase
    {

        #region Constructors

        public AddGroupToDomainResponse() { }

        public AddGroupToDomainResponse(AddGroupToDomainResponse otherResp)
            : base(otherResp)
        {
        }

        #endregion
    }

    #endregion

    #region ChangeGroupDomainRoleRequest

    /// <summary>
    /// Changes a group to another role
    /// </summary>
    [DataContract]
    public class ChangeGroupDomainRoleRequest : RequestMessageBase
    {
        [DataMember(Order = 0)]
        public GroupsDomainRoleForRequests[] Groups { get; set; }

        [DataMember(Order = 1)]
        public Guid Domain { get; set; }

        #region Constructors

        public ChangeGroupDomainRoleRequest() { }

        public ChangeGroupDomainRoleRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            ChangeGroupDomainRoleRequest realReq = otherReq as ChangeGroupDomainRoleRequest;
            if (realReq != null)
            {
                this.Groups = realReq.Groups;
                this.Domain = realReq.Domain;
            }
        }

        #endregion
    }

    #endregion

    #region ChangeGroupDomainRoleResponse

    public class ChangeGroupDomainRoleResponse : ResponseMessageBase
    {

        #region Constructors

        public ChangeGroupDomainRoleResponse() { }

        public ChangeGroupDomainRoleResponse(ChangeGroupDomainRoleResponse otherResp)
            : base(otherResp)
        {
        }

        #endregion
    }

    #endregion

    #region RemoveGroupFromDomainRequest

    /// <summary>
    /// Removes a group from the domain, this means that in essence
    /// that user will not have access to the domain using that group.
    /// </summary>
    [DataContract]
    public class RemoveGroupFromDomainRequest : RequestMessageBase
    {
        /// <summary>
        /// Unlike the other domain requests, these orders start at 1. Changing them alters the
        /// contract order.
        /// </summary>
        [DataMember(Order = 1)]
        public GroupsDomainRoleForRequests[] Groups { get; set; }
        [DataMember(Order = 2)]
        public Guid Domain { get; set; }

        #region Constructors

        public RemoveGroupFromDomainRequest() { }

        public RemoveGroupFromDomainRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            RemoveGroupFromDomainRequest realReq = otherReq as RemoveGroupFromDomainRequest;
            if (realReq != null)
            {
                this.Groups = realReq.Groups;
                this.Domain = realReq.Domain;
            }
        }

        #endregion
    }

    #endregion

    #region RemoveGroupFromDomainResponse

    public class RemoveGroupFromDomainResponse : ResponseMessageBase
    {

        #region Constructors

        public RemoveGroupFromDomainResponse() { }

        public RemoveGroupFromDomainResponse(RemoveGroupFromDomainResponse otherResp)
            : base(otherResp)
        {
        }

        #endregion
    }

    #endregion

    #region GetPermissionListRequest

    /// <summary>
    /// This request carries no fields of its own and has no copy constructor.
    /// </summary>
    public class GetPermissionListRequest : RequestMessageBase
    {
        #region Constructors

        public GetPermissionListRequest() { }

        #endregion
    }
    #endregion

    #region GetPermissionListResponse

    /// <summary>
    /// Gets the permission info, must use the 'GetPermissionInfo_CheckPermission()' to get the data off this resp.
    /// </summary>
    public class GetPermissionListResponse : ResponseMessageBase
    {
        /// <summary>
        /// Each entry is one permission packed as key/value pairs, and keys can be left out by the
        /// permission filter.
        /// </summary>
        internal List<KeyValuePair<String, Object>>[] PermissionInfo { get; set; }

        #region Constructors

        public GetPermissionListResponse() { }

        public GetPermissionListResponse(GetPermissionListResponse otherResp)
            : base(otherResp)
        {
            // Shared by reference with the source response.
            this.PermissionInfo = otherResp.PermissionInfo;
        }

        #endregion

        #region Getters

        public List<KeyValuePair<String, Object>>[] GetPermissionInfoRaw()
        {
            return this.PermissionInfo;
        }

        /// <summary>
        /// This is a check permission on the fly for get PermissionInfos when going thru the domain
        /// </summary>
        /// <param name="user"></param>
        /// <param name="type"></param>
        /// <param name="domainObjectOwner"></param>
        /// <param name="userObjectOwner"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public PermissionInfo[] GetPermissionInfo_CheckPermission(UserInfoBase user,
            PermissionDataKeys.PermissionTypes type,
            PermissionDataKeys.PermissionContext? context = null,
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // Returns null when nothing was set.
            if (this.PermissionInfo == null) return null;
            return MessageBaseHelpers.UnwrapKVData_CheckPermission<PermissionInfo>(
                            this.PermissionInfo, user, type, context, domainObjectOwner, userObjectOwner);
        }
        public PermissionInfo[] GetPermissionInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, Boolean forceAllKeys = true)
        {
            if (this.PermissionInfo == null) return null;
            return MessageBaseHelpers.UnwrapKVData<PermissionInfo>(
                            this.PermissionInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
        }

        #endregion

        #region Setter Functions

        public void SetPermissionInfo_CheckPermission(PermissionInfo[] permissionInfo,
            UserInfoBase user,
            PermissionDataKeys.PermissionTypes type,
            out Boolean filledPartly,
            PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            // Replaces PermissionInfo with the filtered pack. filledPartly comes from the helper.
            this.PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission<PermissionInfo>(
                                    permissionInfo, user, type, out filledPartly, context);
        }
        public void SetPermissionInfo(PermissionInfo[] permissionInfo)
        {
            this.PermissionInfo = MessageBaseHelpers.WrapKVData<PermissionInfo>(permissionInfo);
        }

        #endregion
    }
    #endregion

    #region GetRoleDefaultSettingRequest

    /// <summary>
    /// Gets the default permissions for a specific role, for that domain, if this is a specific role
    /// or getting the ROLE_EMPTY (the permissions that are always set in all instances)
    /// </summary>
    public class GetRoleDefaultSettingRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        /// <summary>
        /// Role is a raw number, and the value for the empty role is defined outside this message.
        /// </summary>
        public UInt32 Role { get; set; }

        #region Constructors

        public GetRoleDefaultSettingRequest() { }

        public GetRoleDefaultSettingRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            GetRoleDefaultSettingRequest realReq = otherReq as GetRoleDefaultSettingRequest;
            if (realReq != null)
            {
                this.Domain = realReq.Domain;
                this.Role = realReq.Role;
            }
        }

        #endregion
    }

    #endregion

    #region GetRoleDefaultSettingsResponse

    /// <summary>
    /// Gets the default permissions for a specific role, for that domain, if this is a specific role
    /// or getting the ROLE_EMPTY (the permissions that are always set in all instances)
    /// </summary>
    public class GetRoleDefaultSettingResponse : ResponseMessageBase
    {
        /// <summary>
        /// This has the same packed layout as GetPermissionListResponse.PermissionInfo, and it is
        /// filled and read the same way.
        /// </summary>
        internal List<KeyValuePair<String, Object>>[] PermissionInfo { get; set; }

        #region Constructors

        public GetRoleDefaultSettingResponse() { }

        public GetRoleDefaultSettingResponse(GetRoleDefaultSettingResponse otherResp)
            : base(otherResp)
        {
            // Shared by reference with the source response.
            this.PermissionInfo = otherResp.PermissionInfo;
        }

        #endregion

        #region Getters

        public List<KeyValuePair<String, Object>>[] GetPermissionInfoRaw()
        {
            return this.PermissionInfo;
        }

        /// <summary>
        /// This is a check permission on the fly for get PermissionInfos when going thru the domain
        /// </summary>
        /// <param name="user"></param>
        /// <param name="type"></param>
        /// <param name="domainObjectOwner"></param>
        /// <param name="userObjectOwner"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public PermissionInfo[] GetPermissionInfo_CheckPermission(UserInfoBase user,
            PermissionDataKeys.PermissionTypes type,
            PermissionDataKeys.PermissionContext? context = null,
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // Returns null when nothing was set.
            if (this.PermissionInfo == null) return null;
            return MessageBaseHelpers.UnwrapKVData_CheckPermission<PermissionInfo>(
                            this.PermissionInfo, user, type, context, domainObjectOwner, userObjectOwner);
        }
        public PermissionInfo[] GetPermissionInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, Boolean forceAllKeys = true)
        {
            if (this.PermissionInfo == null) return null;
            return MessageBaseHelpers.UnwrapKVData<PermissionInfo>(
                            this.PermissionInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
        }

        #endregion

        #region Setter Functions

        public void SetPermissionInfo_CheckPermission(PermissionInfo[] permissionInfo,
            UserInfoBase user,
            PermissionDataKeys.PermissionTypes type,
            out Boolean filledPartly,
            PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            // Replaces any earlier value with the caller-filtered pack.
            this.PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission<PermissionInfo>(
                                    permissionInfo, user, type, out filledPartly, context);
        }
        public void SetPermissionInfo(PermissionInfo[] permissionInfo)
        {
            this.PermissionInfo = MessageBaseHelpers.WrapKVData<PermissionInfo>(permissionInfo);
        }

        #endregion
    }
    #endregion
}
