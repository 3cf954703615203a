/*
 * Request and response messages for reading, creating or updating, and deleting users and for
 * setting user metadata. Each message keeps its payload in an internal property as lists of
 * string/object key-value pairs. Typed getters turn those lists back into objects through
 * UnwrapKVData or its permission-checked variant. Setters turn objects into lists through
 * WrapKVData or WrapKVData_CheckPermission. Copy constructors assign the other message's fields,
 * so both messages share the same payload lists. SetUserInfoFull_CheckPermission also remembers
 * which domain, role and ownership combinations fully passed a check, so later users with the same
 * combination skip the full check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Serialization;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using Newtonsoft.Json;

namespace RALROVO.Domain2.Shared.RemoteData
{
  #region USERS

  #region GET
  /// <summary>
  /// Carries the full info of zero or more users; callers fill it through one of the two setters
  /// and read it back through the matching getters.
  /// </summary>
  public class GetUserFullInfoResponse : ResponseMessageBase
  {
    /// <summary>
    /// One key-value list per user. It stays null until a setter runs, and the getters treat null
    /// as "no data".
    /// </summary>
    internal List<KeyValuePair<String, Object>>[] UserInfoFull { get; set; }

    public GetUserFullInfoResponse() : base() { }
    /// <summary>
    /// Shares the other response's array instead of cloning it, so changing elements through one
    /// response is visible through the other.
    /// </summary>
    public GetUserFullInfoResponse(GetUserFullInfoResponse otherResp) : base(otherResp)
    {
      this.UserInfoFull = otherResp.UserInfoFull;
    }

    /// <summary>
    /// Returns the wrapped lists unchanged, without unwrapping them and without any permission
    /// filtering.
    /// </summary>
    public List<KeyValuePair<String, Object>>[] GetUserInfoFullRaw()
    {
      return UserInfoFull;
    }

    /// <summary>
    /// Unwraps every user entry with a permission check for the given user and permission type.
    /// Returns null rather than an empty array when no payload was set.
    /// </summary>
    public UserInfoFull[] GetUserInfoFull_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type
      , PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null
      , Guid? userObjectOwner = null)
    {
      if (UserInfoFull != null)
      {
        return this.UserInfoFull.UnwrapKVData_CheckPermission<UserInfoFull>
          (user, type, context, domainObjectOwner, userObjectOwner);
      }
      return null;
    }

    /// <summary>
    /// Unwraps without a permission check. forceAllKeys defaults to true, so by default all keys
    /// are requested during unwrapping.
    /// </summary>
    public UserInfoFull[] GetUserInfoFull(Guid? domainObjectOwner = null, Guid? userObjectOwner = null
      , bool forceAllKeys = true)
    {
      if (UserInfoFull != null)
      {
        return this.UserInfoFull.UnwrapKVData<UserInfoFull>(domainObjectOwner
          , userObjectOwner, forceAllKeys);
      }
      return null;
    }

    /// <summary>
    /// Wraps each user in input order, producing exactly one key-value list per user. A user whose
    /// parent context and every sub-item context already passed a full check earlier in this call
    /// takes the fast path; all others get a full permission-checked wrap. filledPartly ends true
    /// if any full check reported a partial fill.
    /// </summary>
    public void SetUserInfoFull_CheckPermission(UserInfoFull[] userInfoFull, UserInfoBase authUser
      , PermissionDataKeys.PermissionTypes type, out bool filledPartly
      , PermissionDataKeys.PermissionContext? context = null)
    {
      filledPartly = false;
      // Cache of parent contexts that passed fully. Each tuple holds the domain, the role, and
      // whether authUser owns the object.
      List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role, bool>> userPermissionOnDomainAndRoleChecked
        = new List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role, bool>>();
      List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role, bool>>
        userAuthInfoPermissionOnDomainAndRoleChecked
        = new List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role, bool>>();
      List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role, bool>>
        userMetadataInfoPermissionOnDomainAndRoleChecked
        = new List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role, bool>>();
      List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role, bool>>
        userDeviceInfoPermissionOnDomainAndRoleChecked
        = new List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role, bool>>();
      // Group and external-domain caches leave out the ownership flag, so they match on domain and
      // role alone.
      List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>
        userGroupReadPermissionOnDomainAndRoleChecked
        = new List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>();
      List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>
        userExtDomainsReadPermissionOnDomainAndRoleChecked
        = new List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>();
      List<List<KeyValuePair<String, Object>>> wrappedUserInfoFull
        = new List<List<KeyValuePair<String, Object>>>();
      // Adds one cache tuple per distinct (domain, owner) pair. For example, with authUser owner
      // U, items in domain D owned by U, U and V give two tuples: (D, role, true) and (D, role,
      // false).
      Action<List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role, bool>>,
        List<IKVData>, DomainInfoRole.DomainInfoRoleKeys_Role> iterateOnPermissionCheckedContext
        = (sourceCollection, checkedObjects, role) =>
        {
          sourceCollection.AddRange(checkedObjects.Select(o =>
            new
              {
                Context_Domain = o.OwnerContext_Domain
                ,
                Context_User = o.OwnerContext_User,
              })
            .Distinct()
            .Select(x =>
              new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role, bool>
              (x.Context_Domain, role, authUser.OwnerContext_User == x.Context_User)));
        };
      // Read-only variant: adds one tuple per distinct domain, with no ownership flag.
      Action<List<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>,
        List<IKVData>, DomainInfoRole.DomainInfoRoleKeys_Role> iterateOnPermissionCheckedReadOnlyContext
        = (sourceCollection, checkedObjects, role) =>
        {
          sourceCollection.AddRange
          (
            checkedObjects.Select(o => o.OwnerContext_Domain).Distinct()
              .Select(x => new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(x, role))
          );
        };
      #region SYNC VARIANT -1, but without Task.Run(), and WaitAll()
      foreach (UserInfoFull uif in userInfoFull)
      {
        #region Full parent check
        // The fast path first needs this user's own domain, role and ownership to be cached;
        // FirstOrDefault returning null means no cached match.
        if (userPermissionOnDomainAndRoleChecked
          .FirstOrDefault(x => x.Item1 == uif.OwnerContext_Domain
            && x.Item2 == uif.UserInfoBase.DomainInfoRole.Role
            && x.Item3 == (authUser.OwnerContext_User == uif.OwnerContext_User)) != null)
        {
          // Each sub-collection passes if it is null, or if every one of its entries has a
          // matching cached context. An empty collection passes because All is true on no
          // elements.
          if (uif.AuthInfo == null || (uif.AuthInfo != null
            && uif.AuthInfo.All(a =>
              userAuthInfoPermissionOnDomainAndRoleChecked
                .FirstOrDefault(x => x.Item1 == a.OwnerContext_Domain
                  && x.Item2 == uif.UserInfoBase.DomainInfoRole.Role
                  && x.Item3 == (authUser.OwnerContext_User == a.OwnerContext_User)) != null)))
          {
            if (uif.UserMetadataInfo == null || (uif.UserMetadataInfo != null
              && uif.UserMetadataInfo.All(m =>
                userMetadataInfoPermissionOnDomainAndRoleChecked
                  .FirstOrDefault(x => x.Item1 == m.OwnerContext_Domain
                    && x.Item2 == uif.UserInfoBase.DomainInfoRole.Role
                    && x.Item3 == (authUser.OwnerContext_User == m.OwnerContext_User)) != null)))
            {
              if (uif.DeviceInfo == null || (uif.DeviceInfo != null
                && uif.DeviceInfo.All(m =>
                  userDeviceInfoPermissionOnDomainAndRoleChecked
                    .FirstOrDefault(x => x.Item1 == m.OwnerContext_Domain
                      && x.Item2 == uif.UserInfoBase.DomainInfoRole.Role
                      && x.Item3 == (authUser.OwnerContext_User == m.OwnerContext_User)) != null)))
              {
                // Groups and external domains are checked against the read-only caches, so
                // ownership does not matter for them.
                if (uif.GroupInfo == null || (uif.GroupInfo != null
                  && uif.GroupInfo.All(g =>
                    userGroupReadPermissionOnDomainAndRoleChecked
                      .FirstOrDefault(x => x.Item1 == g.OwnerContext_Domain
                        && x.Item2 == uif.UserInfoBase.DomainInfoRole.Role) != null)))
                {
                  if (uif.ExternalsDomain == null || (uif.ExternalsDomain != null
                    && uif.ExternalsDomain.All(d =>
                      userExtDomainsReadPermissionOnDomainAndRoleChecked
                        .FirstOrDefault(x => x.Item1 == d.OwnerContext_Domain
                          && x.Item2 == uif.UserInfoBase.DomainInfoRole.Role) != null)))
                  {
                    // The false argument is the opposite of the "all keys" flag that
                    // SetUserInfoFull passes. The continue skips the full check for this user.
                    wrappedUserInfoFull.Add(uif.WrapKVData(false)); //SET_(part)_OK_WAS_CONFIRMED
                    continue;
                  }
                }
              }
            }
          }
        }

        #endregion //ok, do full check with inner parts
        #region Full check
        bool resultOfCheckPermissions;
        // The full check wraps the user with the permission filter applied. The out value reports
        // whether only part of the data could be filled.
        wrappedUserInfoFull.Add(uif.WrapKVData_CheckPermission
          (authUser, type, out resultOfCheckPermissions, context, true)); //SET_(full)
        // Sticky OR, so a single partly filled user marks the whole result as partial.
        filledPartly = filledPartly || resultOfCheckPermissions;

        // Contexts are cached only after a complete pass. A partly filled user's contexts are
        // never cached, so later users with those contexts are always fully checked again.
        if (!resultOfCheckPermissions) //next time parent context check is OK, but possibly some parts is NOT OK
        {
          // Stores Role.Value, while the lookups compare against the nullable Role. A cached entry
          // matches whenever the role has the same value.
          userPermissionOnDomainAndRoleChecked.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role, bool>
            (uif.OwnerContext_Domain, uif.UserInfoBase.DomainInfoRole.Role.Value
            , authUser.OwnerContext_User == uif.OwnerContext_User));
          // Null and empty sub-collections add nothing to their caches.
          if (uif.AuthInfo != null && uif.AuthInfo.Count > 0)
          {
            iterateOnPermissionCheckedContext
              (userAuthInfoPermissionOnDomainAndRoleChecked, uif.AuthInfo.OfType<IKVData>().ToList()
              , uif.UserInfoBase.DomainInfoRole.Role.Value);
          }
          if (uif.UserMetadataInfo != null && uif.UserMetadataInfo.Count > 0)
          {
            iterateOnPermissionCheckedContext
              (userMetadataInfoPermissionOnDomainAndRoleChecked
              , uif.UserMetadataInfo.OfType<IKVData>().ToList()
              , uif.UserInfoBase.DomainInfoRole.Role.Value);
          }
          if (uif.DeviceInfo != null && uif.DeviceInfo.Count > 0)
          {
            iterateOnPermissionCheckedContext
              (userDeviceInfoPermissionOnDomainAndRoleChecked
              , uif.DeviceInfo.OfType<IKVData>().ToList()
              , uif.UserInfoBase.DomainInfoRole.Role.Value);
          }
          if (uif.GroupInfo != null && uif.GroupInfo.Count > 0)
          {
            iterateOnPermissionCheckedReadOnlyContext
              (userGroupReadPermissionOnDomainAndRoleChecked
              , uif.GroupInfo.OfType<IKVData>().ToList()
              , uif.UserInfoBase.DomainInfoRole.Role.Value);
          }
          if (uif.ExternalsDomain != null && uif.ExternalsDomain.Count > 0)
          {
            iterateOnPermissionCheckedReadOnlyContext
              (userExtDomainsReadPermissionOnDomainAndRoleChecked
              , uif.ExternalsDomain.OfType<IKVData>().ToList()
              , uif.UserInfoBase.DomainInfoRole.Role.Value);
          }
        }
        #endregion
      }
      #endregion

      // The payload is replaced only after every user has been processed, so an exception partway
      // through leaves the earlier payload in place.
      this.UserInfoFull = wrappedUserInfoFull.ToArray();
    }

    /// <summary>
    /// Wraps all users without a permission check, forcing every key.
    /// </summary>
    public void SetUserInfoFull(UserInfoFull[] userInfoFull)
    {
      UserInfoFull = userInfoFull.WrapKVData(true/*Set for UserInfoFull all keys*/);
    }

  }
  #endregion

  #region SET
  /// <summary>
  /// Single-user set request. OperType, Domain and Guid travel as public properties next to the
  /// internal wrapped user payload.
  /// </summary>
  public class SetUserRequest : RequestMessageBase
  {
    public UInt32 OperType { get; set; }
    public Guid Domain { get; set; }
    public Guid? Guid { get; set; }
    internal List<KeyValuePair<String, Object>> UserInfo { get; set; }

    public SetUserRequest() : base() { }
    /// <summary>
    /// Accepts any request. When otherReq is not a SetUserRequest, only the base fields are copied
    /// and the user-specific fields keep their defaults.
    /// </summary>
    public SetUserRequest(RequestMessageBase otherReq) : base(otherReq)
    {
      var otherCasted = otherReq as SetUserRequest;
      if (otherCasted != null)
      {
        this.OperType = otherCasted.OperType;
        this.Domain = otherCasted.Domain;
        this.Guid = otherCasted.Guid;
        this.UserInfo = otherCasted.UserInfo;
      }
    }

    public List<KeyValuePair<String, Object>> GetUserInfoRaw()
    {
      return UserInfo;
    }

    /// <summary>
    /// Single-object counterpart of GetUserInfoFull_CheckPermission. Returns null when no payload
    /// was set.
    /// </summary>
    public UserInfoFull GetUserInfo_CheckPermission(UserInfoBase user, PermissionDataKeys.PermissionTypes type
      , PermissionDataKeys.PermissionContext? context = null
      , Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
    {
      if (UserInfo != null)
      {
        return this.UserInfo.UnwrapKVData_CheckPermission<UserInfoFull>
          (user, type, context, domainObjectOwner, userObjectOwner);
      }
      return null;
    }

    /// <summary>
    /// Unwraps without a permission check. forceAllKeys defaults to true.
    /// </summary>
    public UserInfoFull GetUserInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null
      , bool forceAllKeys = true)
    {
      if (UserInfo != null)
      {
        return this.UserInfo.UnwrapKVData<UserInfoFull>(domainObjectOwner
          , userObjectOwner, forceAllKeys);
      }
      return null;
    }

    /// <summary>
    /// The early assignment is overwritten by the out argument of the wrap call below; its
    /// partial-fill result is passed straight back to the caller.
    /// </summary>
    public void SetUserInfo_CheckPermission(UserInfoFull userInfo, UserInfoBase user
      , PermissionDataKeys.PermissionTypes type, out bool filledPartly
      , PermissionDataKeys.PermissionContext? context = null)
    {
      filledPartly = false;
      UserInfo = userInfo.WrapKVData_CheckPermission<UserInfoFull>
        (user, type, out filledPartly, context, true);
    }

    /// <summary>
    /// Wraps without a permission check and forces all keys.
    /// </summary>
    public void SetUserInfo(UserInfoFull userInfo)
    {
      UserInfo = userInfo.WrapKVData(true/*Set for UserInfoFull all keys*/);
    }
  }

  /// <summary>
  /// Response to a set-user request; besides the base fields it carries only the optional Guid.
  /// </summary>
  public class SetUserResponse : ResponseMessageBase
  {
    /// <summary>
    /// Guid created for new user. This value will be null in case of update and other operations are performed.
    /// </summary>
    public Guid? Guid { get; set; }

    public SetUserResponse() : base() { }
    /// <summary>
    /// otherResp already has this type, so no cast is needed and the null check only guards the
    /// field copy.
    /// </summary>
    public SetUserResponse(SetUserResponse otherResp) : base(otherResp)
    {
      SetUserResponse otherCasted = otherResp;
      if (otherCasted != null)
      {
        this.Guid = otherCasted.Guid;
      }
    }
  }
  #endregion

  #region DELETE
  /// <summary>
  /// Identifies the user to delete by domain and user Guid; both are non-nullable here.
  /// </summary>
  public class DeleteUserRequest : RequestMessageBase
  {
    public Guid Domain { get; set; }
    public Guid Guid { get; set; }

    public DeleteUserRequest() : base() { }
    /// <summary>
    /// Copies Domain and Guid only when otherReq really is a DeleteUserRequest.
    /// </summary>
    public DeleteUserRequest(RequestMessageBase otherReq) : base(otherReq)
    {
      var otherCasted = otherReq as DeleteUserRequest;
      if (otherCasted != null)
      {
        this.Domain = otherCasted.Domain;
        this.Guid = otherCasted.Guid;
      }
    }
  }

  /// <summary>
  /// Adds nothing to the base response.
  /// </summary>
  public class DeleteUserResponse : ResponseMessageBase
  {
    public DeleteUserResponse() : base() { }
    public DeleteUserResponse(DeleteUserResponse otherResp) : base(otherResp)
    {
    }
  }
  #endregion

  #region METADATA
  /// <summary>
  /// Metadata set request for one user in one domain. App is nullable, and Replace is passed
  /// through as a plain flag.
  /// </summary>
  public class SetMetadataRequest : RequestMessageBase
  {
    public Guid Domain { get; set; }
    public Guid User { get; set; }
    public UInt32? App { get; set; }
    public Boolean Replace { get; set; }
    /// <summary>
    /// One key-value list per metadata item; it stays null until a setter runs.
    /// </summary>
    internal List<KeyValuePair<String, Object>>[] Metadata { get; set; }

    public SetMetadataRequest() : base() { }
    /// <summary>
    /// Copies the other request's fields only when it is a SetMetadataRequest; Metadata is shared
    /// by reference.
    /// </summary>
    public SetMetadataRequest(RequestMessageBase otherReq) : base(otherReq)
    {
      var otherCasted = otherReq as SetMetadataRequest;
      if (otherCasted != null)
      {
        this.Domain = otherCasted.Domain;
        this.User = otherCasted.User;
        this.App = otherCasted.App;
        this.Replace = otherCasted.Replace;
        this.Metadata = otherCasted.Metadata;
      }
    }

    public List<KeyValuePair<String, Object>>[] GetMetadataRaw()
    {
      return Metadata;
    }

    /// <summary>
    /// Returns null when no metadata was set; otherwise unwraps each item with a permission check.
    /// </summary>
    public UserMetadataInfoData[] GetMetadata_CheckPermission(UserInfoBase user
      , PermissionDataKeys.PermissionTypes type
      , PermissionDataKeys.PermissionContext? context = null
      , Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
    {
      if (Metadata != null)
      {
        return this.Metadata.UnwrapKVData_CheckPermission<UserMetadataInfoData>
          (user, type, context, domainObjectOwner, userObjectOwner);
      }
      return null;
    }

    /// <summary>
    /// Unwraps without a permission check; forceAllKeys defaults to true.
    /// </summary>
    public UserMetadataInfoData[] GetMetadata(Guid? domainObjectOwner = null, Guid? userObjectOwner = null
      , bool forceAllKeys = true)
    {
      if (Metadata != null)
      {
        return this.Metadata.UnwrapKVData<UserMetadataInfoData>(domainObjectOwner
          , userObjectOwner, forceAllKeys);
      }
      return null;
    }

    /// <summary>
    /// Unlike the user-full setter, this keeps no context cache: the whole array goes to one
    /// permission-checked wrap call, whose out value becomes filledPartly.
    /// </summary>
    public void SetMetadata_CheckPermission(UserMetadataInfoData[] metadata, UserInfoBase user
      , PermissionDataKeys.PermissionTypes type, out bool filledPartly
      , PermissionDataKeys.PermissionContext? context = null)
    {
      filledPartly = false;
      Metadata = metadata.WrapKVData_CheckPermission<UserMetadataInfoData>
        (user, type, out filledPartly, context, true);
    }

    /// <summary>
    /// Wraps all items without a permission check and forces every key.
    /// </summary>
    public void SetMetadata(UserMetadataInfoData[] metadata)
    {
      Metadata = metadata.WrapKVData(true /*Set for UserMetadataInfoData all keys*/);
    }
  }

  /// <summary>
  /// Adds nothing to the base response.
  /// </summary>
  public class SetMetadataResponse : ResponseMessageBase
  {
    public SetMetadataResponse() : base() { }
    public SetMetadataResponse(SetMetadataResponse otherResp) : base(otherResp)
    {
    }
  }
  #endregion

  #endregion

}
