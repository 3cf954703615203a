/*
 * Defines the request and response messages for membership operations: deleting metadata, moving a
 * user to another domain, assigning users to groups and domains, changing domain roles, and
 * adding, removing, changing or listing permissions. Each request has a constructor that takes any
 * RequestMessageBase; it copies its own properties after the base constructor has copied the
 * shared part. When the source is a different request type, only that shared part is copied.
 * Responses add nothing to their base, except the permission-list response, which stores
 * permission data as key/value lists and converts it through MessageBaseHelpers.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class DeleteMetadataRequest : RequestMessageBase
    {
        public Guid Domain { get; set; }
        public Guid User { get; set; }

        /// <summary>
        /// App, Key and Guid are all optional, and this class does not require any of them to be
        /// set.
        /// </summary>
        public uint? App { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// The property shares its name with its type. In `Guid = other.Guid` below, Guid refers to
        /// the property, while in this declaration `Guid?` is the type.
        /// </summary>
        public Guid? Guid { get; set; }

        public DeleteMetadataRequest() { }

        /// <summary>
        /// The base constructor runs first and copies whatever RequestMessageBase holds.
        /// </summary>
        public DeleteMetadataRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            // The `as` cast yields null when the source is another request type, and the early
            // return then leaves Domain, User, App, Key and Guid at their defaults.
            var other = otherReq as DeleteMetadataRequest;
            if (other == null) return;

            Domain = other.Domain;
            User = other.User;

            App = other.App;
            Key = other.Key;
            Guid = other.Guid;
        }
    }

    public class DeleteMetadataResponse : ResponseMessageBase
    {
        public DeleteMetadataResponse() { }

        /// <summary>
        /// Takes the same response type rather than the base type and only forwards it to the base
        /// constructor, because this class has no properties of its own. The other empty responses
        /// below have the same shape.
        /// </summary>
        public DeleteMetadataResponse(DeleteMetadataResponse otherResp) : base(otherResp)
        {

        }
    }

    public class MoveUserToAnotherDomainRequest : RequestMessageBase
    {
        public Guid Guid { get; set; }
        public Guid NewDomain { get; set; }

        /// <summary>
        /// Both flags default to false with the parameterless constructor. The copy constructor
        /// copies them as plain values.
        /// </summary>
        public bool MoveUserPermissions { get; set; }

        public bool RemoveUserFromOldDomainGroups { get; set; }

        public MoveUserToAnotherDomainRequest() { }

        public MoveUserToAnotherDomainRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            var other = otherReq as MoveUserToAnotherDomainRequest;
            if (other == null) return;

            Guid = other.Guid;
            NewDomain = other.NewDomain;

            MoveUserPermissions = other.MoveUserPermissions;
            RemoveUserFromOldDomainGroups = other.RemoveUserFromOldDomainGroups;
        }
    }

    public class MoveUserToAnotherDomainResponse : ResponseMessageBase
    {
        public MoveUserToAnotherDomainResponse() { }

        public MoveUserToAnotherDomainResponse(MoveUserToAnotherDomainResponse otherResp) : base(otherResp)
        {

        }
    }

    public class AssignUserToGroupRequest : RequestMessageBase
    {
        /// <summary>
        /// User is nullable and sits beside UserFullyQualifiedName, so a request can carry either
        /// identifier. Both are copied unchanged, and nothing here decides which one a handler
        /// uses.
        /// </summary>
        public Guid? User { get; set; }
        public string UserFullyQualifiedName { get; set; }
        public Guid Group { get; set; }

        public AssignUserToGroupRequest() { }

        public AssignUserToGroupRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            var other = otherReq as AssignUserToGroupRequest;
            if (other == null) return;

            User = other.User;
            UserFullyQualifiedName = other.UserFullyQualifiedName;

            Group = other.Group;
        }
    }

    public class AssignUserToGroupResponse : ResponseMessageBase
    {
        public AssignUserToGroupResponse() { }

        public AssignUserToGroupResponse(AssignUserToGroupResponse otherResp) : base(otherResp)
        {

        }
    }

    /// <summary>
    /// Has the same fields and copy logic as AssignUserToGroupRequest but is a separate type. The
    /// `as` cast in each constructor therefore accepts only its own type and falls back to copying
    /// just the base part for the other.
    /// </summary>
    public class RemoveUserFromGroupRequest : RequestMessageBase
    {
        public Guid? User { get; set; }
        public string UserFullyQualifiedName { get; set; }
        public Guid Group { get; set; }

        public RemoveUserFromGroupRequest() { }

        public RemoveUserFromGroupRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            var other = otherReq as RemoveUserFromGroupRequest;
            if (other == null) return;

            User = other.User;
            UserFullyQualifiedName = other.UserFullyQualifiedName;

            Group = other.Group;
        }
    }

    public class RemoveUserFromGroupResponse : ResponseMessageBase
    {
        public RemoveUserFromGroupResponse() { }

        public RemoveUserFromGroupResponse(RemoveUserFromGroupResponse otherResp) : base(otherResp)
        {

        }
    }

    public class AddUserPermissionRequest : RequestMessageBase
    {
        public Guid User { get; set; }
        /// <summary>
        /// Domain is nullable while User is not.
        /// </summary>
        public Guid? Domain { get; set; }

        /// <summary>
        /// Permission GUIDs. PermissionDataBase.GetPermission(Guid) maps such a GUID back to its
        /// permission, or returns null if none is registered.
        /// </summary>
        public Guid[] Permissions { get; set; }

        public AddUserPermissionRequest() { }

        public AddUserPermissionRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            var other = otherReq as AddUserPermissionRequest;
            if (other == null) return;

            User = other.User;
            Domain = other.Domain;

            // Assigns the array reference, so the copy and the source share one array. A change to
            // an element made through either request is seen by both.
            Permissions = other.Permissions;
        }
    }

    public class AddUserPermissionResponse : ResponseMessageBase
    {
        public AddUserPermissionResponse() { }

        public AddUserPermissionResponse(AddUserPermissionResponse otherResp) : base(otherResp)
        {

        }
    }

    public class RemoveUserPermissionRequest : RequestMessageBase
    {
        public Guid User { get; set; }
        public Guid? Domain { get; set; }

        public Guid[] Permissions { get; set; }

        public RemoveUserPermissionRequest() { }

        public RemoveUserPermissionRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            var other = otherReq as RemoveUserPermissionRequest;
            if (other == null) return;

            User = other.User;
            Domain = other.Domain;

            // As in AddUserPermissionRequest, the copy and the source share the same Permissions
            // array.
            Permissions = other.Permissions;
        }
    }

    public class RemoveUserPermissionResponse : ResponseMessageBase
    {
        public RemoveUserPermissionResponse() { }

        public RemoveUserPermissionResponse(RemoveUserPermissionResponse otherResp) : base(otherResp)
        {

        }
    }

    public class ChangeUsersPermissionRequest : RequestMessageBase
    {
        public Guid[] Users { get; set; }

        /// <summary>
        /// The enable list and the disable list are separate arrays. Each item names a permission
        /// GUID and an optional domain.
        /// </summary>
        public ChangeUsersPermissionRequestItem[] PermissionsToEnable { get; set; }
        public ChangeUsersPermissionRequestItem[] PermissionsToDisable { get; set; }

        public ChangeUsersPermissionRequest() { }

        public ChangeUsersPermissionRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            var other = otherReq as ChangeUsersPermissionRequest;
            if (other == null) return;

            // All three arrays are shared with the source rather than copied.
            Users = other.Users;

            PermissionsToEnable = other.PermissionsToEnable;
            PermissionsToDisable = other.PermissionsToDisable;
        }
    }

    /// <summary>
    /// A plain data item with no base class and no copy constructor. Copying the request that holds
    /// these items shares the items themselves.
    /// </summary>
    public class ChangeUsersPermissionRequestItem
    {
        public Guid Permission { get; set; }
        public Guid? Domain { get; set; }

        public ChangeUsersPermissionRequestItem() { }
    }

    public class ChangeUsersPermissionResponse : ResponseMessageBase
    {
        public ChangeUsersPermissionResponse() { }

        public ChangeUsersPermissionResponse(ChangeUsersPermissionResponse otherResp) : base(otherResp)
        {

        }
    }

    /// <summary>
    /// Pairs a user, given by GUID or by fully qualified name, with a numeric Role. The add,
    /// change-role and remove domain requests all use this type.
    /// </summary>
    public class UsersDomainRoleForRequests
    {
        public Guid? User { get; set; }
        public string UserFullyQualifiedName { get; set; }
        public uint Role { get; set; }

        public UsersDomainRoleForRequests() { }
    }

    public class AddUserToDomainRequest : RequestMessageBase
    {
        public UsersDomainRoleForRequests[] Users { get; set; }
        public Guid Domain { get; set; }

        public AddUserToDomainRequest() { }

        public AddUserToDomainRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            var other = otherReq as AddUserToDomainRequest;
            if (other == null) return;

            // The Users array is shared by reference, so both requests hold the same
            // UsersDomainRoleForRequests instances.
            Users = other.Users;
            Domain = other.Domain;
        }
    }

    public class AddUserToDomainResponse : ResponseMessageBase
    {
        public AddUserToDomainResponse() { }

        public AddUserToDomainResponse(AddUserToDomainResponse otherResp) : base(otherResp)
        {

        }
    }

    public class ChangeUserDomainRoleRequest : RequestMessageBase
    {
        public UsersDomainRoleForRequests[] Users { get; set; }
        public Guid Domain { get; set; }

        public ChangeUserDomainRoleRequest() { }

        public ChangeUserDomainRoleRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            var other = otherReq as ChangeUserDomainRoleRequest;
            if (other == null) return;

            Users = other.Users;
            Domain = other.Domain;
        }
    }

    public class ChangeUserDomainRoleResponse : ResponseMessageBase
    {
        public ChangeUserDomainRoleResponse() { }

        public ChangeUserDomainRoleResponse(ChangeUserDomainRoleResponse otherResp) : base(otherResp)
        {

        }
    }

    public class RemoveUserFromDomainRequest : RequestMessageBase
    {
        /// <summary>
        /// Uses the same item type as the add and change-role requests, so each entry here also
        /// carries a Role value.
        /// </summary>
        public UsersDomainRoleForRequests[] Users { get; set; }
        public Guid Domain { get; set; }

        public RemoveUserFromDomainRequest() { }

        public RemoveUserFromDomainRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            var other = otherReq as RemoveUserFromDomainRequest;
            if (other == null) return;

            Users = other.Users;
            Domain = other.Domain;
        }
    }

    public class RemoveUserFromDomainResponse : ResponseMessageBase
    {
        public RemoveUserFromDomainResponse() { }

        public RemoveUserFromDomainResponse(RemoveUserFromDomainResponse otherResp) : base(otherResp)
        {

        }
    }

    public class GetUserPermissionListForDomainRequest : RequestMessageBase
    {
        public Guid Domain { get; set; }
        public Guid User { get; set; }

        public GetUserPermissionListForDomainRequest() { }

        public GetUserPermissionListForDomainRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            var other = otherReq as GetUserPermissionListForDomainRequest;
            if (other == null) return;

            Domain = other.Domain;
            User = other.User;
        }
    }

    public class GetUserPermissionListForDomainResponse : ResponseMessageBase
    {
        /// <summary>
        /// Each array element is one list of key/value pairs. The property is internal, so code
        /// outside this assembly reaches it only through GetPermissionInfoRaw and the get and set
        /// methods below.
        /// </summary>
        internal List<KeyValuePair<string, object>>[] PermissionInfo { get; set; }

        public GetUserPermissionListForDomainResponse() { }

        public GetUserPermissionListForDomainResponse(GetUserPermissionListForDomainResponse otherResp) : base(otherResp)
        {
            // Shares the source's array instead of copying it. Because otherResp.PermissionInfo is
            // read here, otherResp must not be null.
            PermissionInfo = otherResp.PermissionInfo;
        }
        
        /// <summary>
        /// Returns the stored array itself, not a copy, and returns null when nothing has been set.
        /// </summary>
        public List<KeyValuePair<string, object>>[] GetPermissionInfoRaw()
        {
            return PermissionInfo;
        }

        /// <summary>
        /// Returns null when no data is stored. Otherwise it passes the stored lists, along with
        /// the user, the permission type, the optional context and the owner GUIDs, to
        /// MessageBaseHelpers.UnwrapKVData_CheckPermission and returns the array that helper
        /// produces.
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
        /// Follows the same null rule as the method above, but passes no user or permission type.
        /// forceAllKeys defaults to true and goes unchanged to MessageBaseHelpers.UnwrapKVData.
        /// </summary>
        public PermissionInfo[] GetPermissionInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (PermissionInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData<PermissionInfo>(PermissionInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            }

            return null;
        }

        /// <summary>
        /// Replaces any stored data with what the helper wraps.
        /// </summary>
        public void SetPermissionInfo_CheckPermission(PermissionInfo[] permissionInfo, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null)
        {
            // filledPartly is preset to false and then overwritten by the helper's out value. The
            // last argument passed here is false, where SetPermissionInfo passes true.
            filledPartly = false;
            PermissionInfo = MessageBaseHelpers.WrapKVData_CheckPermission<PermissionInfo>(permissionInfo, user, type, out filledPartly, context, false);
        }

        /// <summary>
        /// Replaces the stored lists without any user or permission check, and passes true as the
        /// final flag.
        /// </summary>
        public void SetPermissionInfo(PermissionInfo[] permissionInfo)
        {
            PermissionInfo = MessageBaseHelpers.WrapKVData<PermissionInfo>(permissionInfo, true);
        }
    }
}
