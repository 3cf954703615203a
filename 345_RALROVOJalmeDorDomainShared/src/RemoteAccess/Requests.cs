/*
 * Declares the request and response messages of the web administration interface for users and
 * groups, each a RequestMessage subclass whose DataContract Name fixes its wire name. Requests
 * acting on one record carry the whole UserInfo or GroupInfo, even for deletion, while list
 * requests carry nothing. Responses also derive from RequestMessage, and only the two list
 * responses carry data. SetGroupRelationsRequestMessage nests structs to send a group id together
 * with the ids of its users.
 */
using System;
using System.Runtime.Serialization;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
    [DataContract(Name = "checkCredentialsRequest")]
    public class CheckCredentialsRequestMessage : RequestMessage { }    
    [DataContract(Name = "getAllUsersRequest")]
    public class GetAllUsersRequestMessage : RequestMessage { }
    [DataContract(Name = "addUserRequest")]
    public class AddUserRequestMessage : RequestMessage { [DataMember] public UserInfo User; }
    [DataContract(Name = "updateUserRequest")]
    public class UpdateUserRequestMessage : RequestMessage { [DataMember] public UserInfo User; }
    /// <summary>
    /// Deletion carries the whole UserInfo, unlike IDomainEditor.DeleteUser, which takes only a
    /// name.
    /// </summary>
    [DataContract(Name = "deleteUserRequest")]
    public class DeleteUserRequestMessage : RequestMessage { [DataMember] public UserInfo User; }
    [DataContract(Name = "addGroupRequest")]
    public class AddGroupRequestMessage : RequestMessage { [DataMember] public GroupInfo Group; }
    [DataContract(Name = "updateGroupRequest")]
    public class UpdateGroupRequestMessage : RequestMessage { [DataMember] public GroupInfo Group; }
    [DataContract(Name = "deleteGroupRequest")]
    public class DeleteGroupRequestMessage : RequestMessage { [DataMember] public GroupInfo Group; }
    [DataContract(Name = "getAllGroupsRequest")]
    public class GetAllGroupsRequestMessage : RequestMessage { }

    #region GroupRelationsReuestBody

    /// <summary>
    /// Body of SetGroupRelationsRequestMessage: Id is the group and Relations lists its users.
    /// Example: group G with users A and B is sent as Id = G and Relations.User = [{Id = A}, {Id =
    /// B}].
    /// </summary>
    [DataContract(Name = "groupRelationsRequestBody")]
    public struct GroupRelationsReuestBody
    {
        [DataMember(Name = "Id")]
        public Guid Id;
        [DataMember(Name = "Relations")]
        public GroupRelations Relations;
    }

    #region GroupRelations

    [DataContract(Name = "groupRelations")]
    public struct GroupRelations
    {
        [DataMember(Name = "User")]
        public IdParams[] User;
    }

    #region IdParams

    /// <summary>
    /// Wraps a single id so each list entry serializes as an object with an Id member rather than
    /// as a bare value.
    /// </summary>
    [DataContract(Name = "idParams")]
    public struct IdParams
    {
        [DataMember(Name = "Id")]
        public Guid Id;
    }

    #endregion

    #endregion

    #endregion

    [DataContract(Name = "setGroupRelationsRequest")]
    public class SetGroupRelationsRequestMessage : RequestMessage { [DataMember(Name="Group")] public GroupRelationsReuestBody Group; }
    
    [DataContract(Name = "checkCredentialsResponse")]
    public class CheckCredentialsResponseMessage : RequestMessage { }
    
    /// <summary>
    /// Member names are set explicitly, so the wire names Users and Groups stay fixed if the fields
    /// are renamed.
    /// </summary>
    [DataContract(Name = "getAllUsersResponse")]
    public class GetAllUsersResponseMessage : RequestMessage { [DataMember(Name="Users")]public UserInfo[] Users; }
    
    [DataContract(Name = "addUserResponse")]
    public class AddUserResponseMessage : RequestMessage { }
    
    [DataContract(Name = "updateUserResponse")]
    public class UpdateUserResponseMessage : RequestMessage { }
    
    [DataContract(Name = "deleteUserResponse")]
    public class DeleteUserResponseMessage : RequestMessage { }
    
    [DataContract(Name = "getAllGroupsResponse")]
    public class GetAllGroupsResponseMessage : RequestMessage { [DataMember(Name="Groups")]public GroupInfo[] Groups; }
    
    [DataContract(Name = "addGroupResponse")]
    public class AddGroupResponseMessage : RequestMessage { }
    
    [DataContract(Name = "updateGroupResponse")]
    public class UpdateGroupResponseMessage : RequestMessage { }
    
    [DataContract(Name = "deleteGroupResponse")]
    public class DeleteGroupResponseMessage : RequestMessage { }
    
    [DataContract(Name = "setGroupRelationsResponse")]
    public class SetGroupRelationsResponseMessage : RequestMessage { }
}
