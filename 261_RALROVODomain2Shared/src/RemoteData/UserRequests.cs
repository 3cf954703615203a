/*
 * Defines the request and response pairs for ping, change polling and user operations: reading
 * base and full user records, creating or changing and deleting users, user metadata, moving users
 * between domains, group membership, per-user permissions and domain roles. Every request derives
 * from RequestMessageBase and every response from ResponseMessageBase, and most requests have a
 * constructor that copies another request's fields when it is of the same type. Classes whose
 * payload is a data-model object keep it in an internal key/value form and expose Raw, Get and Set
 * methods. Their _CheckPermission variants pass the acting user, permission type and context to
 * MessageBaseHelpers.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System;
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

namespace RALROVO.Domain2.Shared.RemoteData
{
    #region Ping
    #region PingRequest

    /// <summary>
    /// Has only the parameterless constructor and no fields of its own, so a ping carries nothing
    /// beyond the base request state.
    /// </summary>
    public class PingRequest : RequestMessageBase
    {

        public PingRequest()
            : base()
        { }

    }

    #endregion

    #region PingResponse

    /// <summary>
    /// ServerTime and IsOk keep their defaults, DateTime.MinValue and false, until the responder
    /// sets them, so a response that was never filled reads as not OK.
    /// </summary>
    public class PingResponse : ResponseMessageBase
    {
        public DateTime ServerTime { get; set; }
        public bool IsOk { get; set; }
        public PingResponse()
            : base()
        { }

    }

    #endregion
    #endregion

    #region GetIsChangeRequest

    public class GetIsChangeRequest : RequestMessageBase
    {
        /// <summary>
        /// Временная метка.
        /// </summary>
        public DateTime From { get; set; }
        /// <summary>
        /// FullChange and the three ids are nullable, so leaving one unset is distinguishable from
        /// false or Guid.Empty; like PingRequest, this request has only the parameterless
        /// constructor.
        /// </summary>
        public bool? FullChange { get; set; }
        public Guid? DomainId { get; set; }
        public Guid? UserId { get; set; }
        public Guid? GroupId { get; set; }

        public GetIsChangeRequest()
            : base()
        { }

    }

    #endregion

    #region GetIsChangeResponse

    /// <summary>
    /// IsChange and ServerTime default to false and DateTime.MinValue until they are set.
    /// </summary>
    public class GetIsChangeResponse : ResponseMessageBase
    {
        public bool IsChange { get; set; }
        public DateTime ServerTime { get; set; }
        public GetIsChangeResponse()
            : base()
        { }
        /// <summary>
        /// Copies both fields from otherResp after the base constructor has taken the shared
        /// response state.
        /// </summary>
        public GetIsChangeResponse(GetIsChangeResponse otherResp)
            : base(otherResp)
        {
            this.IsChange = otherResp.IsChange;
            this.ServerTime = otherResp.ServerTime;
        }

    }

    #endregion
    #region Users
    #region GetUserInfoBaseRequest

    /// <summary>
    /// Every query field is nullable so each can be left unset; the keys and values in Filter and
    /// OrderBy are not checked in this class.
    /// </summary>
    public class GetUserBaseInfoRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        public Guid? Guid { get; set; }
        public List<KeyValuePair<string, object>> Filter { get; set; }
        public List<KeyValuePair<string, object>> OrderBy { get; set; }
        public uint? PageFrom { get; set; }
        public uint? PageTo { get; set; }
        public bool? IncludingPermissionInfo { get; set; }
        public string[] AppNames { get; set; }
        public bool? IncludingDomainInfo { get; set; }

        public GetUserBaseInfoRequest() : base() { }

        /// <summary>
        /// Copies the query fields only when otherReq is a GetUserBaseInfoRequest; otherwise the as
        /// cast gives null and only the base state is taken. Filter, OrderBy and AppNames are
        /// assigned by reference, so both requests share those instances.
        /// </summary>
        public GetUserBaseInfoRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as GetUserBaseInfoRequest;
            if (other != null)
            {
                this.Domain = other.Domain;
                this.Guid = other.Guid;
                this.Filter = other.Filter;
                this.OrderBy = other.OrderBy;
                this.PageFrom = other.PageFrom;
                this.PageTo = other.PageTo;
                this.IncludingPermissionInfo = other.IncludingPermissionInfo;
                this.AppNames = other.AppNames;
                this.IncludingDomainInfo = other.IncludingDomainInfo;
            }
        }
    }

    #endregion

    #region GetUserInfoBaseResponse

    public class GetUserBaseInfoResponse : ResponseMessageBase
    {
        /// <summary>
        /// User records travel as an array of key/value lists, which matches the array overloads of
        /// MessageBaseHelpers used by the getters and setters below.
        /// </summary>
        internal List<KeyValuePair<string, object>>[] UserInfo { get; set; }
        public GetUserBaseInfoResponse() : base() { }
        /// <summary>
        /// Takes otherResp's UserInfo array by reference, so both responses see the same lists.
        /// </summary>
        public GetUserBaseInfoResponse(GetUserBaseInfoResponse otherResp)
            : base(otherResp)
        {
            this.UserInfo = otherResp.UserInfo;
        }
        /// <summary>
        /// Returns the stored array itself, undecoded, for callers that need the raw key/value
        /// form.
        /// </summary>
        public List<KeyValuePair<string, object>>[] GetUserInfoRaw()
        {
            return this.UserInfo;
        }
        /// <summary>
        /// Returns null without calling the helper when nothing was stored. Otherwise it hands the
        /// acting user, permission type, optional context and owner ids to
        /// UnwrapKVData_CheckPermission, which builds the UserInfoBase array.
        /// </summary>
        public UserInfoBase[] GetUserInfo_CheckPermission(UserInfoBase user, PermissionTypes type, PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (this.UserInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<UserInfoBase>(this.UserInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Decodes without an acting user; forceAllKeys defaults to true here and is passed on to
        /// UnwrapKVData along with the owner ids.
        /// </summary>
        public UserInfoBase[] GetUserInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (this.UserInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData<UserInfoBase>(this.UserInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            return null;
        }

        /// <summary>
        /// filledPartly is set to false first, and the helper's out assignment replaces it whenever
        /// the call returns; the wrapped result overwrites any earlier UserInfo.
        /// </summary>
        public void SetUserInfo_CheckPermission(UserInfoBase[] userInfo, UserInfoBase authUser, PermissionTypes type, out bool filledPartly, PermissionContext? context = null)
        {
            filledPartly = false;
            this.UserInfo = MessageBaseHelpers.WrapKVData_CheckPermission<UserInfoBase>(userInfo, authUser, type, out filledPartly, context);
        }
        /// <summary>
        /// Wraps without a permission check, using the helper overload that takes no key flag.
        /// </summary>
        public void SetUserInfo(UserInfoBase[] userInfo)
        {
            this.UserInfo = MessageBaseHelpers.WrapKVData<UserInfoBase>(userInfo);
        }
    }

    #endregion

    #region GetUserFullInfoRequest
    /// <summary>
    /// Besides the query fields of GetUserBaseInfoRequest, it carries nullable flags that select
    /// which related data to include. IncludingGroupsResultType is a uint rather than a flag, and
    /// every one of these fields stays null unless it is set.
    /// </summary>
    public class GetUserFullInfoRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }

        public Guid? Guid { get; set; }

        public List<KeyValuePair<string, object>> Filter { get; set; }

        public List<KeyValuePair<string, object>> OrderBy { get; set; }

        public uint? PageFrom { get; set; }

        public uint? PageTo { get; set; }

        public bool? IncludingAuthInfo { get; set; }
        public bool? IncludingGroupInfo { get; set; }
        public bool? IncludingGroupGuidsOnly { get; set; }
        public uint? IncludingGroupsResultType { get; set; }
        public bool? IncludingExternalDomains { get; set; }
        public bool? IncludingExternalDomainsWithSystemAdminRoleCheck { get; set; }
        public bool? IncludingMetadataInfo { get; set; }
        public bool? IncludingPermissionInfo { get; set; }
        public string[] AppNames { get; set; }
        public bool? IncludingDomainInfo { get; set; }
        public bool? IncludingDeviceInfo { get; set; }
        public bool? IncludingDeviceIdentifier_AYYZF1I5 { get; set; }
        public GetUserFullInfoRequest() : base() { }

        /// <summary>
        /// Copies every field of another GetUserFullInfoRequest, sharing the Filter, OrderBy and
        /// AppNames instances by reference; a request of any other type contributes only base
        /// state. A field added to the class must also be copied here, or it is lost when a request
        /// is rebuilt from another.
        /// </summary>
        public GetUserFullInfoRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as GetUserFullInfoRequest;
            if (other != null)
            {
                this.Domain = other.Domain;
                this.Guid = other.Guid;
                this.Filter = other.Filter;
                this.OrderBy = other.OrderBy;
                this.PageFrom = other.PageFrom;
                this.PageTo = other.PageTo;
                this.IncludingAuthInfo = other.IncludingAuthInfo;
                this.IncludingGroupInfo = other.IncludingGroupInfo;
                this.IncludingGroupGuidsOnly = other.IncludingGroupGuidsOnly;
                this.IncludingGroupsResultType = other.IncludingGroupsResultType;
                this.IncludingExternalDomains = other.IncludingExternalDomains;
                this.IncludingExternalDomainsWithSystemAdminRoleCheck = other.IncludingExternalDomainsWithSystemAdminRoleCheck;
                this.IncludingMetadataInfo = other.IncludingMetadataInfo;
                this.IncludingPermissionInfo = other.IncludingPermissionInfo;
                this.AppNames = other.AppNames;
                this.IncludingDomainInfo = other.IncludingDomainInfo;
                this.IncludingDeviceInfo = other.IncludingDeviceInfo;
                this.IncludingDeviceIdentifier_AYYZF1I5 = other.IncludingDeviceIdentifier_AYYZF1I5;
            }
        }
    }
    #endregion

    #region GetUserFullInfoResponse

    public class GetUserFullInfoResponse : ResponseMessageBase
    {
        /// <summary>
        /// Full user records in key/value form, handled like UserInfo in GetUserBaseInfoResponse
        /// but decoded as UserInfoFull.
        /// </summary>
        internal List<KeyValuePair<string, object>>[] UserInfoFull { get; set; }
        public GetUserFullInfoResponse()
            : base()
        { }

        /// <summary>
        /// Shares otherResp's array by reference.
        /// </summary>
        public GetUserFullInfoResponse(GetUserFullInfoResponse otherResp)
            : base(otherResp)
        {
            this.UserInfoFull = otherResp.UserInfoFull;
        }
        public List<KeyValuePair<string, object>>[] GetUserInfoFullRaw()
        {
            return this.UserInfoFull;
        }
        /// <summary>
        /// Returns null when nothing was stored; otherwise it passes the acting user, type, context
        /// and owner ids to the permission-checking helper.
        /// </summary>
        public UserInfoFull[] GetUserInfoFull_CheckPermission(UserInfoBase user, PermissionTypes type, PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (this.UserInfoFull != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<UserInfoFull>(this.UserInfoFull, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Decodes without an acting user; forceAllKeys defaults to true.
        /// </summary>
        public UserInfoFull[] GetUserInfoFull(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (this.UserInfoFull != null)
            {
                return MessageBaseHelpers.UnwrapKVData<UserInfoFull>(this.UserInfoFull, domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            return null;
        }

        /// <summary>
        /// filledPartly starts as false and is replaced by the helper's out value on return.
        /// </summary>
        public void SetUserInfoFull_CheckPermission(UserInfoFull[] userInfoFull, UserInfoBase authUser, PermissionTypes type, out bool filledPartly, PermissionContext? context = null)
        {
            filledPartly = false;
            this.UserInfoFull = MessageBaseHelpers.WrapKVData_CheckPermission<UserInfoFull>(userInfoFull, authUser, type, out filledPartly, context);
        }
        public void SetUserInfoFull(UserInfoFull[] userInfoFull)
        {
            this.UserInfoFull = MessageBaseHelpers.WrapKVData<UserInfoFull>(userInfoFull);
        }

    }
    #endregion

    #region SetUserRequest

    /// <summary>
    /// Unlike the query responses, the user payload here is a single key/value list mapped to one
    /// UserInfoFull, so every accessor in this class uses the single-object helper overloads.
    /// OperType is a plain uint that this class never checks. Domain is required, while Guid is
    /// nullable.
    /// </summary>
    public class SetUserRequest : RequestMessageBase
    {
        public uint OperType { get; set; }

        public Guid Domain { get; set; }

        public Guid? Guid { get; set; }

        internal List<KeyValuePair<string, object>> UserInfo { get; set; }
        public SetUserRequest() : base() { }

        /// <summary>
        /// Copies OperType, Domain, Guid and the UserInfo list reference when otherReq is a
        /// SetUserRequest; otherwise only the base state is taken.
        /// </summary>
        public SetUserRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as SetUserRequest;
            if (other != null)
            {
                this.OperType = other.OperType;
                this.Domain = other.Domain;
                this.Guid = other.Guid;
                this.UserInfo = other.UserInfo;
            }
        }
        public List<KeyValuePair<string, object>> GetUserInfoRaw()
        {
            return this.UserInfo;
        }
        /// <summary>
        /// Returns null when no list was stored; otherwise decodes one UserInfoFull through the
        /// permission-checking helper with the given user, type, context and owner ids.
        /// </summary>
        public UserInfoFull GetUserInfo_CheckPermission(UserInfoBase user, PermissionTypes type, PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (this.UserInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<UserInfoFull>(this.UserInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Decodes the single list without an acting user; forceAllKeys defaults to true.
        /// </summary>
        public UserInfoFull GetUserInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (this.UserInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData<UserInfoFull>(this.UserInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            return null;
        }

        /// <summary>
        /// filledPartly is preset to false and then takes the helper's out value; the result
        /// replaces any earlier UserInfo.
        /// </summary>
        public void SetUserInfo_CheckPermission(UserInfoFull userInfo, UserInfoBase user, PermissionTypes type, out bool filledPartly, PermissionContext? context = null)
        {
            filledPartly = false;
            this.UserInfo = MessageBaseHelpers.WrapKVData_CheckPermission<UserInfoFull>(userInfo, user, type, out filledPartly, context);
        }
        public void SetUserInfo(UserInfoFull userInfo)
        {
            // With all keys, as the request setters of DomainTypes.cs wrap: a new user's password
            // (AuthData, a write-only key) travels in it; without them SetUser could not create a login
            this.UserInfo = MessageBaseHelpers.WrapKVData<UserInfoFull>(userInfo, true);
        }

    }
    #endregion

    #region SetUserResponse

    public class SetUserResponse : ResponseMessageBase
    {
        public Guid? Guid { get; set; }
        public SetUserResponse()
            : base()
        {
        }

        /// <summary>
        /// Copies Guid from otherResp after the base state has been taken.
        /// </summary>
        public SetUserResponse(SetUserResponse otherResp)
            : base(otherResp)
        {
            var other = otherResp as SetUserResponse;
            if (other != null)
            {
                this.Guid = other.Guid;
            }
        }

    }

    #endregion

    #region a

    #region DeleteUserRequest

    /// <summary>
    /// Domain and Guid are non-nullable, so an unset field holds Guid.Empty instead of null.
    /// </summary>
    public class DeleteUserRequest : RequestMessageBase
    {
        public Guid Domain { get; set; }

        public Guid Guid { get; set; }
        public DeleteUserRequest() : base() { }

        /// <summary>
        /// Copies Domain and Guid only when otherReq is another DeleteUserRequest.
        /// </summary>
        public DeleteUserRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as DeleteUserRequest;
            if (other != null)
            {
                this.Domain = other.Domain;
                this.Guid = other.Guid;
            }
        }
    }

    #endregion

    #region DeleteUserResponse

    /// <summary>
    /// Carries only the base response state, and its copy constructor copies nothing more.
    /// </summary>
    public class DeleteUserResponse : ResponseMessageBase
    {
        public DeleteUserResponse()
            : base()
        {
        }

        public DeleteUserResponse(DeleteUserResponse otherResp)
            : base(otherResp)
        {
        }

    }

    #endregion

    #region SetMetadataRequest

    /// <summary>
    /// Domain and User are required Guids, App is optional and Replace defaults to false. The
    /// metadata entries are stored as key/value lists and are read or written as
    /// UserMetadataInfoData arrays.
    /// </summary>
    public class SetMetadataRequest : RequestMessageBase
    {
        public Guid Domain { get; set; }
        public Guid User { get; set; }
        public uint? App { get; set; }
        public bool Replace { get; set; }
        internal List<KeyValuePair<string, object>>[] Metadata { get; set; }
        public SetMetadataRequest() : base() { }

        /// <summary>
        /// Copies all five fields from another SetMetadataRequest, sharing the Metadata array by
        /// reference.
        /// </summary>
        public SetMetadataRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as SetMetadataRequest;
            if (other != null)
            {
                this.Domain = other.Domain;
                this.User = other.User;
                this.App = other.App;
                this.Replace = other.Replace;
                this.Metadata = other.Metadata;
            }
        }
        public List<KeyValuePair<string, object>>[] GetMetadataRaw()
        {
            return this.Metadata;
        }
        /// <summary>
        /// Returns null when no metadata was stored; otherwise decoding goes through the
        /// permission-checking helper.
        /// </summary>
        public UserMetadataInfoData[] GetMetadata_CheckPermission(UserInfoBase user, PermissionTypes type, PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (this.Metadata != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<UserMetadataInfoData>(this.Metadata, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Decodes without an acting user, passing forceAllKeys (true by default) and the owner
        /// ids.
        /// </summary>
        public UserMetadataInfoData[] GetMetadata(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (this.Metadata != null)
            {
                return MessageBaseHelpers.UnwrapKVData<UserMetadataInfoData>(this.Metadata, domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            return null;
        }

        /// <summary>
        /// filledPartly begins as false and ends with the helper's out value; any earlier Metadata
        /// is replaced.
        /// </summary>
        public void SetMetadata_CheckPermission(UserMetadataInfoData[] metadata, UserInfoBase user, PermissionTypes type, out bool filledPartly, PermissionContext? context = null)
        {
            filledPartly = false;
            this.Metadata = MessageBaseHelpers.WrapKVData_CheckPermission<UserMetadataInfoData>(metadata, user, type, out filledPartly, context);
        }
        /// <summary>
        /// Wraps with the helper's default key handling, whereas SetUserRequest.SetUserInfo passes
        /// true explicitly.
        /// </summary>
        public void SetMetadata(UserMetadataInfoData[] metadata)
        {
            this.Metadata = MessageBaseHelpers.WrapKVData<UserMetadataInfoData>(metadata);
        }
    }

    #endregion

    #region SetMetadataResponse

    public class SetMetadataResponse : ResponseMessageBase
    {
        public SetMetadataResponse()
            : base()
        {
        }

        public SetMetadataResponse(SetMetadataResponse otherResp)
            : base(otherResp)
        {
        }

    }

    #endregion

    #region DeleteMetadataRequest

    /// <summary>
    /// Key, Guid and App are all optional, and nothing in this class requires any of them to be
    /// set; Domain and User hold Guid.Empty when unset.
    /// </summary>
    public class DeleteMetadataRequest : RequestMessageBase
    {
        public Guid Domain { get; set; }
        public Guid User { get; set; }
        public uint? App { get; set; }
        public string Key { get; set; }
        public Guid? Guid { get; set; }

        public DeleteMetadataRequest() : base() { }

        /// <summary>
        /// Copies the five fields only when otherReq is a DeleteMetadataRequest.
        /// </summary>
        public DeleteMetadataRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as DeleteMetadataRequest;
            if (other != null)
            {
                this.Domain = other.Domain;
                this.User = other.User;
                this.App = other.App;
                this.Key = other.Key;
                this.Guid = other.Guid;
            }
        }
    }

    #endregion

    #region DeleteMetadataResponse

    public class DeleteMetadataResponse : ResponseMessageBase
    {
        public DeleteMetadataResponse()
            : base()
        {
        }

        public DeleteMetadataResponse(DeleteMetadataResponse otherResp)
            : base(otherResp)
        {
        }

    }

    #endregion
    #endregion
    #endregion
    #region MoveUserToAnotherDomain

    /// <summary>
    /// Both flags default to false, so a request built without setting them carries false for each.
    /// </summary>
    public class MoveUserToAnotherDomainRequest : RequestMessageBase
    {
        public Guid Guid { get; set; }

        public Guid NewDomain { get; set; }

        public bool MoveUserPermissions { get; set; }

        public bool RemoveUserFromOldDomainGroups { get; set; }
        public MoveUserToAnotherDomainRequest() : base() { }

        /// <summary>
        /// Copies the user id, the target domain and both flags from another
        /// MoveUserToAnotherDomainRequest.
        /// </summary>
        public MoveUserToAnotherDomainRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as MoveUserToAnotherDomainRequest;
            if (other != null)
            {
                this.Guid = other.Guid;
                this.NewDomain = other.NewDomain;
                this.MoveUserPermissions = other.MoveUserPermissions;
                this.RemoveUserFromOldDomainGroups = other.RemoveUserFromOldDomainGroups;
            }
        }
    }

    #endregion

    #region MoveUserToAnotherDomain
    public class MoveUserToAnotherDomainResponse : ResponseMessageBase
    {
        public MoveUserToAnotherDomainResponse() : base() { }

        public MoveUserToAnotherDomainResponse(MoveUserToAnotherDomainResponse otherResp)
            : base(otherResp)
        {
        }

    }

    #endregion

    #region AssignUserToGroup

    /// <summary>
    /// User is nullable and UserFullyQualifiedName is a string, so a request may carry either or
    /// both; this class does not check that one of them is present. Group is always a required id.
    /// </summary>
    public class AssignUserToGroupRequest : RequestMessageBase
    {
        public Guid? User { get; set; }

        public string UserFullyQualifiedName { get; set; }

        public Guid Group { get; set; }

        public AssignUserToGroupRequest() : base() { }

        /// <summary>
        /// Copies User, UserFullyQualifiedName and Group from another AssignUserToGroupRequest.
        /// </summary>
        public AssignUserToGroupRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as AssignUserToGroupRequest;
            if (other != null)
            {
                this.User = other.User;
                this.UserFullyQualifiedName = other.UserFullyQualifiedName;
                this.Group = other.Group;
            }
        }
    }
    public class AssignUserToGroupResponse : ResponseMessageBase
    {
        public AssignUserToGroupResponse() : base() { }

        public AssignUserToGroupResponse(AssignUserToGroupResponse otherResp)
            : base(otherResp)
        {
        }
    }
    #endregion

    #region RemoveUserFromGroup
    /// <summary>
    /// Same shape as AssignUserToGroupRequest: the user is given by a nullable id or a name string,
    /// and the group by a required id.
    /// </summary>
    public class RemoveUserFromGroupRequest : RequestMessageBase
    {
        public Guid? User { get; set; }

        public string UserFullyQualifiedName { get; set; }

        public Guid Group { get; set; }

        public RemoveUserFromGroupRequest() : base() { }

        public RemoveUserFromGroupRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as RemoveUserFromGroupRequest;
            if (other != null)
            {
                this.User = other.User;
                this.UserFullyQualifiedName = other.UserFullyQualifiedName;
                this.Group = other.Group;
            }
        }
    }

    public class RemoveUserFromGroupResponse : ResponseMessageBase
    {
        public RemoveUserFromGroupResponse() : base() { }

        public RemoveUserFromGroupResponse(RemoveUserFromGroupResponse otherResp)
            : base(otherResp)
        {
        }
    }
    #endregion

    #region AddUserPermission
    /// <summary>
    /// Permissions is an array of ids for one User, with Domain optional; the copy constructor
    /// shares the array by reference.
    /// </summary>
    public class AddUserPermissionRequest : RequestMessageBase
    {
        public Guid User { get; set; }

        public Guid? Domain { get; set; }

        public Guid[] Permissions { get; set; }

        public AddUserPermissionRequest() : base() { }

        public AddUserPermissionRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as AddUserPermissionRequest;
            if (other != null)
            {
                this.User = other.User;
                this.Domain = other.Domain;
                this.Permissions = other.Permissions;
            }
        }
    }

    public class AddUserPermissionResponse : ResponseMessageBase
    {
        public AddUserPermissionResponse() : base() { }

        public AddUserPermissionResponse(AddUserPermissionResponse otherResp)
            : base(otherResp)
        {
        }
    }
    #endregion

    #region RemoveUserPermission

    /// <summary>
    /// Mirrors AddUserPermissionRequest field for field.
    /// </summary>
    public class RemoveUserPermissionRequest : RequestMessageBase
    {
        public Guid User { get; set; }

        public Guid? Domain { get; set; }

        public Guid[] Permissions { get; set; }

        public RemoveUserPermissionRequest() : base() { }

        public RemoveUserPermissionRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as RemoveUserPermissionRequest;
            if (other != null)
            {
                this.User = other.User;
                this.Domain = other.Domain;
                this.Permissions = other.Permissions;
            }
        }
    }

    public class RemoveUserPermissionResponse : ResponseMessageBase
    {
        public RemoveUserPermissionResponse() : base() { }

        public RemoveUserPermissionResponse(RemoveUserPermissionResponse otherResp)
            : base(otherResp)
        {
        }
    }
    #endregion

    #region
    /// <summary>
    /// Covers several users at once. PermissionsToEnable and PermissionsToDisable each list
    /// permission and domain pairs, and nothing here prevents the same pair from appearing in both.
    /// </summary>
    public class ChangeUsersPermissionRequest : RequestMessageBase
    {
        public Guid[] Users { get; set; }

        public ChangeUsersPermissionRequestItem[] PermissionsToEnable { get; set; }

        public ChangeUsersPermissionRequestItem[] PermissionsToDisable { get; set; }

        public ChangeUsersPermissionRequest() : base() { }

        /// <summary>
        /// Copies the three arrays by reference from another ChangeUsersPermissionRequest.
        /// </summary>
        public ChangeUsersPermissionRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as ChangeUsersPermissionRequest;
            if (other != null)
            {
                this.Users = other.Users;
                this.PermissionsToEnable = other.PermissionsToEnable;
                this.PermissionsToDisable = other.PermissionsToDisable;
            }
        }
    }

    /// <summary>
    /// One permission id with an optional domain; it is not a message and derives only from object.
    /// </summary>
    public class ChangeUsersPermissionRequestItem
    {
        public Guid Permission { get; set; }

        public Guid? Domain { get; set; }

        public ChangeUsersPermissionRequestItem()
            : base()
        {
        }
    }

    public class ChangeUsersPermissionResponse : ResponseMessageBase
    {
        public ChangeUsersPermissionResponse() : base() { }

        public ChangeUsersPermissionResponse(ChangeUsersPermissionResponse otherResp)
            : base(otherResp)
        {
        }
    }
    #endregion

    #region AddUserToDomain
    /// <summary>
    /// Per-user entry shared by the add, change-role and remove domain requests. The user is given
    /// by a nullable id or by name, and Role is a plain uint.
    /// </summary>
    public class UsersDomainRoleForRequests
    {
        public Guid? User { get; set; }

        public string UserFullyQualifiedName { get; set; }

        public uint Role { get; set; }

        public UsersDomainRoleForRequests()
            : base()
        {
        }
    }

    /// <summary>
    /// Pairs the Users entries with one required Domain; the copy constructor shares the Users
    /// array by reference.
    /// </summary>
    public class AddUserToDomainRequest : RequestMessageBase
    {
        public UsersDomainRoleForRequests[] Users { get; set; }

        public Guid Domain { get; set; }

        public AddUserToDomainRequest() : base() { }

        public AddUserToDomainRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as AddUserToDomainRequest;
            if (other != null)
            {
                this.Users = other.Users;
                this.Domain = other.Domain;
            }
        }
    }

    public class AddUserToDomainResponse : ResponseMessageBase
    {
        public AddUserToDomainResponse() : base() { }

        public AddUserToDomainResponse(AddUserToDomainResponse otherResp)
            : base(otherResp)
        {
        }
    }

    #endregion

    #region ChangeUserDomainRole

    /// <summary>
    /// Same fields as AddUserToDomainRequest; each entry's Role holds the value for that user.
    /// </summary>
    public class ChangeUserDomainRoleRequest : RequestMessageBase
    {
        public UsersDomainRoleForRequests[] Users { get; set; }

        public Guid Domain { get; set; }
        public ChangeUserDomainRoleRequest() : base() { }

        public ChangeUserDomainRoleRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as ChangeUserDomainRoleRequest;
            if (other != null)
            {
                this.Users = other.Users;
                this.Domain = other.Domain;
            }
        }
    }

    public class ChangeUserDomainRoleResponse : ResponseMessageBase
    {
        public ChangeUserDomainRoleResponse() : base() { }

        public ChangeUserDomainRoleResponse(ChangeUserDomainRoleResponse otherResp)
            : base(otherResp)
        {
        }

    }

    #endregion

    #region RemoveUserFromDomain
    /// <summary>
    /// Reuses UsersDomainRoleForRequests, so each entry carries a Role field as well as the user id
    /// or name.
    /// </summary>
    public class RemoveUserFromDomainRequest : RequestMessageBase
    {
        public UsersDomainRoleForRequests[] Users { get; set; }

        public Guid Domain { get; set; }
        public RemoveUserFromDomainRequest() : base() { }

        public RemoveUserFromDomainRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var other = otherReq as RemoveUserFromDomainRequest;
            if (other != null)
            {
                this.Users = other.Users;
                this.Domain = other.Domain;
            }
        }
    }

    /// <summary>
    /// Copies only the base response state.
    /// </summary>
    public class RemoveUserFromDomainResponse : ResponseMessageBase
    {
        public RemoveUserFromDomainResponse() : base() { }

        public RemoveUserFromDomainResponse(RemoveUserFromDomainResponse otherResp)
            : base(otherResp)
        { }
    }
    #endregion
}
