/*
 * Defines request and response messages for group operations and for reading permission lists and
 * role default and limit settings. Every request subclasses RequestMessageBase and has two
 * constructors: a parameterless one, and a copy constructor that accepts any RequestMessageBase,
 * hands it to the base, and copies its own fields only when the source has the same concrete type.
 * Messages that carry entity data store it as internal arrays of key/value lists. Outside the
 * assembly that data is read and written only through Get/Set wrappers that call
 * MessageBaseHelpers, either plainly or with a permission check for a given user. Where copy
 * constructors copy arrays they copy the reference, so the copy and its source share the same
 * arrays.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    /// <summary>
    /// Adds one nullable Guid to the base response fields, so a response can carry no identifier at
    /// all.
    /// </summary>
    public class SetGroupResponse : ResponseMessageBase
    {
        public Guid? Guid { get; set; }

        public SetGroupResponse()
        { }

        /// <summary>
        /// The parameter is already typed SetGroupResponse, so the as-cast below yields null only
        /// when otherResp itself is null.
        /// </summary>
        public SetGroupResponse(SetGroupResponse otherResp) : base(otherResp)
        {
            SetGroupResponse sgResp = otherResp as SetGroupResponse;
            if (sgResp != null)
            {
                this.Guid = sgResp.Guid;
            }
        }
    }

    /// <summary>
    /// Domain is nullable and may be omitted. Guid is a value type and always carries some value.
    /// </summary>
    public class DeleteGroupRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        public Guid Guid { get; set; }

        public DeleteGroupRequest()
        { }

        /// <summary>
        /// Accepts any RequestMessageBase so that a request of another type can seed the shared
        /// base fields. For a different concrete type the as-cast returns null, Domain stays null
        /// and Guid keeps its default value. Only a DeleteGroupRequest source copies both fields.
        /// Every request copy constructor below follows this same pattern.
        /// </summary>
        public DeleteGroupRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            DeleteGroupRequest dgReq = otherReq as DeleteGroupRequest;
            if (dgReq != null)
            {
                this.Domain = dgReq.Domain;
                this.Guid = dgReq.Guid;
            }
        }
    }
    /// <summary>
    /// Carries only the base response fields; its copy constructor does nothing beyond delegating
    /// to the base.
    /// </summary>
    public class DeleteGroupResponse : ResponseMessageBase
    {
        public DeleteGroupResponse()
        { }

        public DeleteGroupResponse(DeleteGroupResponse otherResp) : base(otherResp)
        {
        }
    }


    /// <summary>
    /// Unlike DeleteGroupRequest, Domain here is non-nullable, so the request cannot express an
    /// absent domain. ResultType is the only optional field.
    /// </summary>
    public class GetGroupUsersAndGroupsRequest : RequestMessageBase
    {
        public Guid Domain { get; set; }
        public Guid Guid { get; set; }
        public uint? ResultType { get; set; }

        public GetGroupUsersAndGroupsRequest()
        { }

        /// <summary>
        /// When the source is another request type, ResultType stays null and the two Guids keep
        /// their defaults.
        /// </summary>
        public GetGroupUsersAndGroupsRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            GetGroupUsersAndGroupsRequest ggReq = otherReq as GetGroupUsersAndGroupsRequest;
            if (ggReq != null)
            {
                this.Domain = ggReq.Domain;
                this.Guid = ggReq.Guid;
                this.ResultType = ggReq.ResultType;
            }
        }
    }
    /// <summary>
    /// Holds two independently wrapped collections, users and groups. Each one has a raw accessor
    /// pair, a plain Get/Set pair and a permission-checked Get/Set pair.
    /// </summary>
    public class GetGroupUsersAndGroupsResponse : ResponseMessageBase
    {
        #region Access not through wrapper method is internal only (if at all) because we want to do more things with wrapped contents
        /// <summary>
        /// Because this is internal, code outside the assembly can reach the wrapped data only
        /// through the methods below. Null means nothing has been set.
        /// </summary>
        internal List<KeyValuePair<string, Object>>[] Users { get; set; }
        internal List<KeyValuePair<string, Object>>[] Groups { get; set; }
        #endregion

        public GetGroupUsersAndGroupsResponse()
        {
        }
        /// <summary>
        /// otherResp must not be null, because its fields are read directly without a cast. Both
        /// arrays are shared with the source rather than duplicated.
        /// </summary>
        public GetGroupUsersAndGroupsResponse(GetGroupUsersAndGroupsResponse otherResp) : base(otherResp)
        {
            this.Users = otherResp.Users;
            this.Groups = otherResp.Groups;
        }

        #region Get/Set Users
        /// <summary>
        /// Returns the stored array itself, with no unwrapping and no permission check, so changes
        /// made through the result also change this response.
        /// </summary>
        public List<KeyValuePair<string, Object>>[] GetUsersRaw()
        {
            return Users;
        }
        /// <summary>
        /// Stores the array exactly as given, with no wrapping or checking, so the caller is
        /// responsible for passing data that is already in wrapped form.
        /// </summary>
        public void SetUsersRaw(List<KeyValuePair<string, Object>>[] users)
        {
            Users = users;
        }
        /// <summary>
        /// Returns null without calling the helper when no users were set. Otherwise it passes the
        /// wrapped data, the requesting user, the permission type, and the optional context and
        /// owner Guids to UnwrapKVData_CheckPermission and returns that method's result.
        /// </summary>
        public UserInfoBase[] GetUsers_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (Users != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<UserInfoBase>(Users, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Unwraps without a permission check. The arguments are passed by name, and forceAllKeys
        /// defaults to true unless the caller overrides it.
        /// </summary>
        public UserInfoBase[] GetUsers(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (Users != null)
            {
                return MessageBaseHelpers.UnwrapKVData<UserInfoBase>(Users, domainObjectOwner: domainObjectOwner, userObjectOwner: userObjectOwner, forceAllKeys: forceAllKeys);
            }
            return null;
        }
        /// <summary>
        /// filledPartly is set to false first and then receives whatever the helper reports through
        /// its own out parameter. The previous Users value is replaced entirely by the helper's
        /// result.
        /// </summary>
        public void SetUsers_CheckPermission(UserInfoBase[] users, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            Users = MessageBaseHelpers.WrapKVData_CheckPermission<UserInfoBase>(users, user, type, out filledPartly, context);
        }
        /// <summary>
        /// Replaces Users with the wrapped form of the array and performs no permission check.
        /// </summary>
        public void SetUsers(UserInfoBase[] users)
        {
            Users = MessageBaseHelpers.WrapKVData(users);
        }
        #endregion

        #region Get/Set Groups
        /// <summary>
        /// Returns the stored Groups array itself, with no copy, so the caller and this response
        /// share it.
        /// </summary>
        public List<KeyValuePair<string, Object>>[] GetGroupsRaw()
        {
            return Groups;
        }
        /// <summary>
        /// Stores already-wrapped group data without conversion.
        /// </summary>
        public void SetGroupsRaw(List<KeyValuePair<string, Object>>[] groups)
        {
            Groups = groups;
        }
        /// <summary>
        /// Same flow as GetUsers_CheckPermission: null when Groups is unset, otherwise the
        /// permission-checked unwrap as GroupInfo.
        /// </summary>
        public GroupInfo[] GetGroups_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (Groups != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<GroupInfo>(Groups, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Plain unwrap to GroupInfo. Returns null when Groups was never set.
        /// </summary>
        public GroupInfo[] GetGroups(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (Groups != null)
            {
                return MessageBaseHelpers.UnwrapKVData<GroupInfo>(Groups, domainObjectOwner: domainObjectOwner, userObjectOwner: userObjectOwner, forceAllKeys: forceAllKeys);
            }
            return null;
        }
        /// <summary>
        /// The out flag starts at false and is then taken from the helper. Groups is overwritten
        /// with the checked, wrapped result.
        /// </summary>
        public void SetGroups_CheckPermission(GroupInfo[] groups, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            Groups = MessageBaseHelpers.WrapKVData_CheckPermission<GroupInfo>(groups, user, type, out filledPartly, context);
        }
        /// <summary>
        /// Wraps the groups without a permission check and overwrites any earlier value.
        /// </summary>
        public void SetGroups(GroupInfo[] groups)
        {
            Groups = MessageBaseHelpers.WrapKVData(groups);
        }
        #endregion
    }


    /// <summary>
    /// Members are listed twice over: by Guid in Users and Groups, and by string in the _External
    /// arrays. All four arrays are independent and any of them may be null.
    /// </summary>
    public class SetGroupUsersAndGroupsRequest : RequestMessageBase
    {
        public Guid Domain { get; set; }
        public Guid Guid { get; set; }
        public Guid[] Users { get; set; }
        public string[] Users_External { get; set; }
        public Guid[] Groups { get; set; }
        public string[] Groups_External { get; set; }

        public SetGroupUsersAndGroupsRequest()
        { }

        /// <summary>
        /// All four arrays are copied by reference, so later edits to an array show up in both
        /// requests.
        /// </summary>
        public SetGroupUsersAndGroupsRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            SetGroupUsersAndGroupsRequest sugReq = otherReq as SetGroupUsersAndGroupsRequest;
            if (sugReq != null)
            {
                this.Domain = sugReq.Domain;
                this.Guid = sugReq.Guid;
                this.Users = sugReq.Users;
                this.Users_External = sugReq.Users_External;
                this.Groups = sugReq.Groups;
                this.Groups_External = sugReq.Groups_External;
            }
        }
    }
    public class SetGroupUsersAndGroupsResponse : ResponseMessageBase
    {
        public SetGroupUsersAndGroupsResponse()
        { }
        public SetGroupUsersAndGroupsResponse(SetGroupUsersAndGroupsResponse otherResp) : base(otherResp)
        {
        }
    }


    /// <summary>
    /// Group is nullable and sits beside GroupFullyQualifiedName, so a request can leave the Guid
    /// unset and carry only the name. GroupTarget is non-nullable.
    /// </summary>
    public class AssignGroupToGroupRequest : RequestMessageBase
    {
        public Guid? Group { get; set; }
        public string GroupFullyQualifiedName { get; set; }
        public Guid GroupTarget { get; set; }

        public AssignGroupToGroupRequest()
        { }

        /// <summary>
        /// With a source of another type, Group stays null, the name stays null and GroupTarget
        /// keeps its default.
        /// </summary>
        public AssignGroupToGroupRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            AssignGroupToGroupRequest agReq = otherReq as AssignGroupToGroupRequest;
            if (agReq != null)
            {
                this.Group = agReq.Group;
                this.GroupFullyQualifiedName = agReq.GroupFullyQualifiedName;
                this.GroupTarget = agReq.GroupTarget;
            }
        }
    }
    public class AssignGroupToGroupResponse : ResponseMessageBase
    {
        public AssignGroupToGroupResponse()
        { }
        public AssignGroupToGroupResponse(AssignGroupToGroupResponse otherResp) : base(otherResp)
        {
        }
    }


    /// <summary>
    /// Both flags default to false, both on a new instance and when the copy source is another
    /// request type.
    /// </summary>
    public class MoveGroupToAnotherDomainRequest : RequestMessageBase
    {
        public Guid Guid { get; set; }
        public Guid NewDomain { get; set; }
        public bool MoveGroupPermissions { get; set; }
        public bool RemoveGroupFromOldDomainGroups { get; set; }

        public MoveGroupToAnotherDomainRequest()
        { }

        /// <summary>
        /// Copies the two Guids and both flags only when the source is a
        /// MoveGroupToAnotherDomainRequest.
        /// </summary>
        public MoveGroupToAnotherDomainRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            MoveGroupToAnotherDomainRequest mgReq = otherReq as MoveGroupToAnotherDomainRequest;
            if (mgReq != null)
            {
                this.Guid = mgReq.Guid;
                this.NewDomain = mgReq.NewDomain;
                this.MoveGroupPermissions = mgReq.MoveGroupPermissions;
                this.RemoveGroupFromOldDomainGroups = mgReq.RemoveGroupFromOldDomainGroups;
            }
        }

    }
    public class MoveGroupToAnotherDomainResponse : ResponseMessageBase
    {
        public MoveGroupToAnotherDomainResponse()
        { }
        public MoveGroupToAnotherDomainResponse(MoveGroupToAnotherDomainResponse otherResp) : base(otherResp)
        {
        }
    }


    /// <summary>
    /// Same shape as AssignGroupToGroupRequest: an optional Guid or a name for the group, plus a
    /// required GroupTarget.
    /// </summary>
    public class RemoveGroupFromGroupRequest : RequestMessageBase
    {
        public Guid? Group { get; set; }
        public string GroupFullyQualifiedName { get; set; }
        public Guid GroupTarget { get; set; }

        public RemoveGroupFromGroupRequest()
        { }

        /// <summary>
        /// Source fields are copied only for a matching type. Otherwise Group and the name stay
        /// null.
        /// </summary>
        public RemoveGroupFromGroupRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            RemoveGroupFromGroupRequest rgReq = otherReq as RemoveGroupFromGroupRequest;
            if (rgReq != null)
            {
                this.Group = rgReq.Group;
                this.GroupFullyQualifiedName = rgReq.GroupFullyQualifiedName;
                this.GroupTarget = rgReq.GroupTarget;
            }
        }
    }
    public class RemoveGroupFromGroupResponse : ResponseMessageBase
    {
        public RemoveGroupFromGroupResponse()
        { }
        public RemoveGroupFromGroupResponse(RemoveGroupFromGroupResponse otherResp) : base(otherResp)
        {
        }
    }


    /// <summary>
    /// Permissions lists permission Guids to add to one group. The array is nullable and has no
    /// length check here.
    /// </summary>
    public class AddGroupPermissionRequest : RequestMessageBase
    {
        public Guid Group { get; set; }
        public Guid? Domain { get; set; } // In which Target's Group's Permissions should this be added under - userd for Domain/Group at Target restrictions
        public Guid[] Permissions { get; set; }

        public AddGroupPermissionRequest()
        { }

        /// <summary>
        /// Permissions is copied by reference.
        /// </summary>
        public AddGroupPermissionRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            AddGroupPermissionRequest agReq = otherReq as AddGroupPermissionRequest;
            if (agReq != null)
            {
                this.Group = agReq.Group;
                this.Domain = agReq.Domain;
                this.Permissions = agReq.Permissions;
            }
        }
    }
    public class AddGroupPermissionResponse : ResponseMessageBase
    {
        public AddGroupPermissionResponse()
        { }
        public AddGroupPermissionResponse(AddGroupPermissionResponse otherResp) : base(otherResp)
        {
        }
    }


    /// <summary>
    /// Mirrors AddGroupPermissionRequest field for field, for removal.
    /// </summary>
    public class RemoveGroupPermissionRequest : RequestMessageBase
    {
        public Guid Group { get; set; }
        public Guid? Domain { get; set; } // In which Target's Group's Permissions should this be removed from - userd for Domain/Group at Target restrictions
        public Guid[] Permissions { get; set; }

        public RemoveGroupPermissionRequest()
        { }

        /// <summary>
        /// Copies Group, Domain and the shared Permissions array when the source is the same type.
        /// </summary>
        public RemoveGroupPermissionRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            RemoveGroupPermissionRequest rgReq = otherReq as RemoveGroupPermissionRequest;
            if (rgReq != null)
            {
                this.Group = rgReq.Group;
                this.Domain = rgReq.Domain;
                this.Permissions = rgReq.Permissions;
            }
        }
    }
    public class RemoveGroupPermissionResponse : ResponseMessageBase
    {
        public RemoveGroupPermissionResponse()
        { }
        public RemoveGroupPermissionResponse(RemoveGroupPermissionResponse otherResp) : base(otherResp)
        {
        }
    }

    
    /// <summary>
    /// Applies one set of enable and disable items to every group in Groups. Nothing in this class
    /// checks whether the same permission appears in both arrays.
    /// </summary>
    public class ChangeGroupsPermissionRequest : RequestMessageBase
    {
        public Guid[] Groups { get; set; }

        public ChangeGroupsPermissionRequestItem[] PermissionsToEnable { get; set; }
        public ChangeGroupsPermissionRequestItem[] PermissionsToDisable { get; set; }

        public ChangeGroupsPermissionRequest()
        { }

        /// <summary>
        /// Copies all three arrays by reference. The item objects are shared too, because the items
        /// are reference types.
        /// </summary>
        public ChangeGroupsPermissionRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            ChangeGroupsPermissionRequest cgpReq = otherReq as ChangeGroupsPermissionRequest;
            if (cgpReq != null)
            {
                this.Groups = cgpReq.Groups;
                this.PermissionsToEnable = cgpReq.PermissionsToEnable;
                this.PermissionsToDisable = cgpReq.PermissionsToDisable;
            }
        }
    }
    /// <summary>
    /// Pairs a permission Guid with an optional Domain. It has no copy constructor, so every copy
    /// of a request refers to the same item instances.
    /// </summary>
    public class ChangeGroupsPermissionRequestItem
    {
        public Guid Permission { get; set; }
        public Guid? Domain { get; set; }
    }
    public class ChangeGroupsPermissionResponse : ResponseMessageBase
    {
        public ChangeGroupsPermissionResponse()
        { }
        public ChangeGroupsPermissionResponse(ChangeGroupsPermissionResponse otherResp) : base(otherResp)
        {
        }
    }


    /// <summary>
    /// A per-group entry shared by the add, change-role and remove domain requests. The group is
    /// given by an optional Guid or by name, and Role is a uint code.
    /// </summary>
    public class GroupsDomainRoleForRequests
    {
        public Guid? Group { get; set; }
        public string GroupFullyQualifiedName { get; set; }
        public uint Role { get; set; }
    }
    /// <summary>
    /// Applies each entry in Groups to the single Domain.
    /// </summary>
    public class AddGroupToDomainRequest : RequestMessageBase
    {
        public GroupsDomainRoleForRequests[] Groups { get; set; }
        public Guid Domain { get; set; }

        public AddGroupToDomainRequest()
        { }

        /// <summary>
        /// Groups is copied by reference, so both requests share the same entry objects.
        /// </summary>
        public AddGroupToDomainRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            AddGroupToDomainRequest agReq = otherReq as AddGroupToDomainRequest;
            if (agReq != null)
            {
                this.Groups = agReq.Groups;
                this.Domain = agReq.Domain;
            }
        }
    }
    public class AddGroupToDomainResponse : ResponseMessageBase
    {
        public AddGroupToDomainResponse()
        { }
        public AddGroupToDomainResponse(AddGroupToDomainResponse otherResp) : base(otherResp)
        {
        }
    }


    /// <summary>
    /// Same layout as AddGroupToDomainRequest; here Role is the value each group should take in the
    /// domain.
    /// </summary>
    public class ChangeGroupDomainRoleRequest : RequestMessageBase
    {
        public GroupsDomainRoleForRequests[] Groups { get; set; }
        public Guid Domain { get; set; }

        public ChangeGroupDomainRoleRequest()
        { }

        /// <summary>
        /// Copies the shared entry array and the domain only from a ChangeGroupDomainRoleRequest.
        /// </summary>
        public ChangeGroupDomainRoleRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            ChangeGroupDomainRoleRequest cgReq = otherReq as ChangeGroupDomainRoleRequest;
            if (cgReq != null)
            {
                this.Groups = cgReq.Groups;
                this.Domain = cgReq.Domain;
            }
        }
    }
    public class ChangeGroupDomainRoleResponse : ResponseMessageBase
    {
        public ChangeGroupDomainRoleResponse()
        { }
        public ChangeGroupDomainRoleResponse(ChangeGroupDomainRoleResponse otherResp) : base(otherResp)
        {
        }
    }


    /// <summary>
    /// Reuses the role-carrying entry type, although removal copies it unchanged.
    /// </summary>
    public class RemoveGroupFromDomainRequest : RequestMessageBase
    {
        public GroupsDomainRoleForRequests[] Groups { get; set; }
        public Guid Domain { get; set; }

        public RemoveGroupFromDomainRequest()
        { }

        /// <summary>
        /// With a non-matching source, Groups stays null and Domain keeps its default.
        /// </summary>
        public RemoveGroupFromDomainRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            RemoveGroupFromDomainRequest rgReq = otherReq as RemoveGroupFromDomainRequest;
            if (rgReq != null)
            {
                this.Groups = rgReq.Groups;
                this.Domain = rgReq.Domain;
            }
        }
    }
    public class RemoveGroupFromDomainResponse : ResponseMessageBase
    {
        public RemoveGroupFromDomainResponse()
        { }
        public RemoveGroupFromDomainResponse(RemoveGroupFromDomainResponse otherResp) : base(otherResp)
        {
        }
    }

    /// <summary>
    /// AppNames is a plain string array and may be null.
    /// </summary>
    public class GetPermissionListRequest : RequestMessageBase
    {
        public String[] AppNames { get; set; }

        public GetPermissionListRequest()
        { }

        /// <summary>
        /// Copies the AppNames reference only when the source is a GetPermissionListRequest.
        /// </summary>
        public GetPermissionListRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            GetPermissionListRequest gReq = otherReq as GetPermissionListRequest;
            if (gReq != null)
            {
                this.AppNames = gReq.AppNames;
            }
        }
    }
    /// <summary>
    /// Uses the same wrapped-storage pattern as GetGroupUsersAndGroupsResponse, for one
    /// PermissionInfo collection.
    /// </summary>
    public class GetPermissionListResponse : ResponseMessageBase
    {
        #region Access not through wrapper method is internal only (if at all) because we want to do more things with wrapped contents
        /// <summary>
        /// The property has the same name as the PermissionInfo type. C# resolves type positions
        /// such as PermissionInfo[] to the type and expressions in this class to this property.
        /// </summary>
        internal List<KeyValuePair<string, Object>>[] PermissionInfo { get; set; }
        #endregion

        public GetPermissionListResponse()
        {
        }
        /// <summary>
        /// otherResp must not be null. The wrapped array is shared with the source.
        /// </summary>
        public GetPermissionListResponse(GetPermissionListResponse otherResp) : base(otherResp)
        {
            this.PermissionInfo = otherResp.PermissionInfo;
        }

        #region Get/Set PermissionInfo
        /// <summary>
        /// Returns the stored wrapped array by reference, with no permission check.
        /// </summary>
        public List<KeyValuePair<string, Object>>[] GetPermissionInfoRaw()
        {
            return PermissionInfo;
        }
        /// <summary>
        /// Returns null when nothing is stored. Otherwise it unwraps as PermissionInfo, filtered by
        /// the helper for the given user, permission type and optional context.
        /// </summary>
        public PermissionInfo[] GetPermissionInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (PermissionInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<PermissionInfo>(PermissionInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Plain unwrap. forceAllKeys is true unless the caller says otherwise.
        /// </summary>
        public PermissionInfo[] GetPermissionInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (PermissionInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData<PermissionInfo>(PermissionInfo, domainObjectOwner: domainObjectOwner, userObjectOwner: userObjectOwner, forceAllKeys : forceAllKeys);
            }
            return null;
        }
        /// <summary>
        /// The out flag is initialised to false and then set by the helper. The stored value is
        /// replaced.
        /// </summary>
        public void SetPermissionInfo_CheckPermission(PermissionInfo[] permissionInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission<PermissionInfo>(permissionInfo, user, type, out filledPartly, context);
        }
        /// <summary>
        /// Wraps without any permission check.
        /// </summary>
        public void SetPermissionInfo(PermissionInfo[] permissionInfo)
        {
            PermissionInfo = MessageBaseHelpers.WrapKVData(permissionInfo);
        }
        #endregion
    }

    /// <summary>
    /// Domain is optional, and Role and AppNames select which defaults to fetch.
    /// </summary>
    public class GetRoleDefaultSettingRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        public uint Role { get; set; }
        public String[] AppNames { get; set; }

        public GetRoleDefaultSettingRequest()
        { }

        /// <summary>
        /// Copies Domain, Role and AppNames only from a GetRoleDefaultSettingRequest. Otherwise
        /// Role stays 0.
        /// </summary>
        public GetRoleDefaultSettingRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            GetRoleDefaultSettingRequest gReq = otherReq as GetRoleDefaultSettingRequest;
            if (gReq != null)
            {
                this.Domain = gReq.Domain;
                this.Role = gReq.Role;
                this.AppNames = gReq.AppNames;
            }
        }
    }

    /// <summary>
    /// Structurally identical to GetPermissionListResponse; only the class differs.
    /// </summary>
    public class GetRoleDefaultSettingResponse : ResponseMessageBase
    {
        #region Access not through wrapper method is internal only (if at all) because we want to do more things with wrapped contents
        internal List<KeyValuePair<string, Object>>[] PermissionInfo { get; set; }
        #endregion

        public GetRoleDefaultSettingResponse()
        {
        }
        /// <summary>
        /// The copy shares the wrapped array with otherResp, which must not be null.
        /// </summary>
        public GetRoleDefaultSettingResponse(GetRoleDefaultSettingResponse otherResp) : base(otherResp)
        {
            this.PermissionInfo = otherResp.PermissionInfo;
        }

        #region Get/Set PermissionInfo
        public List<KeyValuePair<string, Object>>[] GetPermissionInfoRaw()
        {
            return PermissionInfo;
        }
        /// <summary>
        /// Returns null when PermissionInfo is unset. Otherwise it delegates to the
        /// permission-checked unwrap.
        /// </summary>
        public PermissionInfo[] GetPermissionInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (PermissionInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<PermissionInfo>(PermissionInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Unwraps without a check, passing the owner Guids and forceAllKeys by name.
        /// </summary>
        public PermissionInfo[] GetPermissionInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (PermissionInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData<PermissionInfo>(PermissionInfo, domainObjectOwner: domainObjectOwner, userObjectOwner: userObjectOwner, forceAllKeys: forceAllKeys);
            }
            return null;
        }
        /// <summary>
        /// Overwrites PermissionInfo with the checked, wrapped data and reports partial filling
        /// through filledPartly.
        /// </summary>
        public void SetPermissionInfo_CheckPermission(PermissionInfo[] permissionInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission<PermissionInfo>(permissionInfo, user, type, out filledPartly, context);
        }
        public void SetPermissionInfo(PermissionInfo[] permissionInfo)
        {
            PermissionInfo = MessageBaseHelpers.WrapKVData(permissionInfo);
        }
        #endregion
    }

    /// <summary>
    /// The only request in this set that carries wrapped entity data, so it has the same internal
    /// storage and wrapper methods as the responses.
    /// </summary>
    public class SetRoleDefaultSettingRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        public uint Role { get; set; }
        #region Access not through wrapper method is internal only (if at all) because we want to do more things with wrapped contents
        internal List<KeyValuePair<string, Object>>[] PermissionInfo { get; set; }
        #endregion
        public String[] AppNames { get; set; }

        public SetRoleDefaultSettingRequest()
        { }

        /// <summary>
        /// Because this constructor lives in the same class, it can copy the internal
        /// PermissionInfo directly. With a matching source, both requests share that array.
        /// </summary>
        public SetRoleDefaultSettingRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            SetRoleDefaultSettingRequest sReq = otherReq as SetRoleDefaultSettingRequest;
            if (sReq != null)
            {
                this.Domain = sReq.Domain;
                this.Role = sReq.Role;
                this.PermissionInfo = sReq.PermissionInfo;
                this.AppNames = sReq.AppNames;
            }
        }

        #region Get/Set PermissionInfo
        /// <summary>
        /// Returns the wrapped array by reference.
        /// </summary>
        public List<KeyValuePair<string, Object>>[] GetPermissionInfoRaw()
        {
            return PermissionInfo;
        }
        /// <summary>
        /// Returns null when no settings were attached. Otherwise it unwraps them with a permission
        /// check.
        /// </summary>
        public PermissionInfo[] GetPermissionInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (PermissionInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<PermissionInfo>(PermissionInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Unwraps without any check. Returns null when nothing is stored.
        /// </summary>
        public PermissionInfo[] GetPermissionInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (PermissionInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData<PermissionInfo>(PermissionInfo, domainObjectOwner: domainObjectOwner, userObjectOwner: userObjectOwner, forceAllKeys: forceAllKeys);
            }
            return null;
        }
        /// <summary>
        /// filledPartly starts at false and is then set by the helper. Any earlier PermissionInfo
        /// is discarded.
        /// </summary>
        public void SetPermissionInfo_CheckPermission(PermissionInfo[] permissionInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission<PermissionInfo>(permissionInfo, user, type, out filledPartly, context);
        }
        /// <summary>
        /// Stores the wrapped form of the given settings without checking.
        /// </summary>
        public void SetPermissionInfo(PermissionInfo[] permissionInfo)
        {
            PermissionInfo = MessageBaseHelpers.WrapKVData(permissionInfo);
        }
        #endregion
    }
    public class SetRoleDefaultSettingResponse : ResponseMessageBase
    {
        public SetRoleDefaultSettingResponse()
        { }

        public SetRoleDefaultSettingResponse(SetRoleDefaultSettingResponse otherResp) : base(otherResp)
        {
        }
    }

    /// <summary>
    /// Same fields as GetRoleDefaultSettingRequest: optional Domain, Role and AppNames.
    /// </summary>
    public class GetRoleLimitSettingRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        public uint Role { get; set; }
        public String[] AppNames { get; set; }

        public GetRoleLimitSettingRequest()
        { }

        /// <summary>
        /// With a source of another type, Domain and AppNames stay null and Role stays 0.
        /// </summary>
        public GetRoleLimitSettingRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            GetRoleLimitSettingRequest gReq = otherReq as GetRoleLimitSettingRequest;
            if (gReq != null)
            {
                this.Domain = gReq.Domain;
                this.Role = gReq.Role;
                this.AppNames = gReq.AppNames;
            }
        }
    }
    /// <summary>
    /// Same wrapped PermissionInfo storage and accessors as the default-setting response.
    /// </summary>
    public class GetRoleLimitSettingResponse : ResponseMessageBase
    {
        #region Access not through wrapper method is internal only (if at all) because we want to do more things with wrapped contents
        internal List<KeyValuePair<string, Object>>[] PermissionInfo { get; set; }
        #endregion

        public GetRoleLimitSettingResponse()
        {
        }
        /// <summary>
        /// otherResp must not be null. The copy and its source share the wrapped array.
        /// </summary>
        public GetRoleLimitSettingResponse(GetRoleLimitSettingResponse otherResp) : base(otherResp)
        {
            this.PermissionInfo = otherResp.PermissionInfo;
        }

        #region Get/Set PermissionInfo
        public List<KeyValuePair<string, Object>>[] GetPermissionInfoRaw()
        {
            return PermissionInfo;
        }
        /// <summary>
        /// Returns null when unset. Otherwise it returns the helper's permission-filtered
        /// PermissionInfo array.
        /// </summary>
        public PermissionInfo[] GetPermissionInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (PermissionInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<PermissionInfo>(PermissionInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Plain unwrap with optional owners. forceAllKeys defaults to true.
        /// </summary>
        public PermissionInfo[] GetPermissionInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (PermissionInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData<PermissionInfo>(PermissionInfo, domainObjectOwner: domainObjectOwner, userObjectOwner: userObjectOwner, forceAllKeys: forceAllKeys);
            }
            return null;
        }
        /// <summary>
        /// The out flag is taken from the helper after an initial false. The stored value is
        /// replaced.
        /// </summary>
        public void SetPermissionInfo_CheckPermission(PermissionInfo[] permissionInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission<PermissionInfo>(permissionInfo, user, type, out filledPartly, context);
        }
        /// <summary>
        /// Wraps the array and replaces the stored value, with no permission check.
        /// </summary>
        public void SetPermissionInfo(PermissionInfo[] permissionInfo)
        {
            PermissionInfo = MessageBaseHelpers.WrapKVData(permissionInfo);
        }
        #endregion
    }
}
