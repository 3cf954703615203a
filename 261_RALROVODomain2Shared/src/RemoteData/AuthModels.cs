/*
 * Defines the request and response messages for sign-in, impersonation, logout, token lookup,
 * password reset and mobile device management, all built on RequestMessageBase and
 * ResponseMessageBase. Structured payloads such as AuthInfo, UserInfoBase and DeviceInfo are not
 * held as typed objects but as lists of key/value pairs in internal properties. Callers fill these
 * through Set methods and read them back through Get methods, and both route through
 * MessageBaseHelpers to the IKVData implementation. Each payload has a plain accessor pair and a
 * _CheckPermission pair that also passes a user, a permission type and optional context and
 * owners. Request copy constructors accept any RequestMessageBase and copy the derived fields only
 * when the source has the same type, while response copy constructors take their own type.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Domain2.Shared.RemoteData
{
    /// <summary>
    /// Adds no fields of its own, so anything it sends travels in the inherited Token, AppId,
    /// MarkToLog and key/value AuthInfo.
    /// </summary>
    public class AuthRequest : RequestMessageBase
    {
        public AuthRequest() { }
        /// <summary>
        /// Only the base fields are copied, whatever the concrete type of otherReq.
        /// </summary>
        public AuthRequest(RequestMessageBase otherReq) : base(otherReq)
        {
        }
    }

    /// <summary>
    /// Returned after authentication with the issued token, the user and domain identifiers, and
    /// the names alongside them.
    /// </summary>
    public class AuthResponse : ResponseMessageBase
    {
        public string Token { get; set; }
        public Guid User { get; set; }
        public Guid Domain { get; set; }
        public string DomainName { get; set; } //canonical domain name
        public string Login { get; set; } //user login
        public string FullyQualifiedName { get; set; } //fully qualified name
        public AuthResponse() { }
        /// <summary>
        /// Copies every field here and GlobalResult through the base constructor, so the two
        /// responses then share the same GlobalResult instance.
        /// </summary>
        public AuthResponse(AuthResponse otherResp) : base(otherResp)
        {
            Token = otherResp.Token;
            User = otherResp.User;
            Domain = otherResp.Domain;
            DomainName = otherResp.DomainName;
            Login = otherResp.Login;
            FullyQualifiedName = otherResp.FullyQualifiedName;
        }
    }

    /// <summary>
    /// Carries the login of the user to act as, on top of the base credentials.
    /// </summary>
    public class AuthImpersonRequest : RequestMessageBase
    {
        public string UserToImpersonate { get; set; }
        public AuthImpersonRequest() { }
        public AuthImpersonRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            // When otherReq is some other request type, only AppId, Token, AuthInfo and MarkToLog
            // are taken and UserToImpersonate stays null; the request types below repeat this
            // pattern.
            if (otherReq is AuthImpersonRequest req)
            {
                UserToImpersonate = req.UserToImpersonate;
            }
        }
    }

    public class AuthImpersonResponse : ResponseMessageBase
    {
        public string Token { get; set; }
        public Guid User { get; set; }
        public Guid Domain { get; set; }
        public AuthImpersonResponse() { }
        /// <summary>
        /// Built from an AuthResponse rather than from another AuthImpersonResponse; it keeps
        /// Token, User and Domain and leaves out DomainName, Login and FullyQualifiedName, which
        /// this type lacks.
        /// </summary>
        public AuthImpersonResponse(AuthResponse otherResp) : base(otherResp)
        {
            Token = otherResp.Token;
            User = otherResp.User;
            Domain = otherResp.Domain;
        }
    }

    /// <summary>
    /// Logout needs nothing beyond the base fields, such as the token being ended.
    /// </summary>
    public class LogoutRequest : RequestMessageBase
    {
        public LogoutRequest() { }
        public LogoutRequest(RequestMessageBase otherReq) : base(otherReq)
        {
        }
    }

    /// <summary>
    /// Its outcome is reported only through the inherited GlobalResult.
    /// </summary>
    public class LogoutResponse : ResponseMessageBase
    {
        public LogoutResponse() { }
        public LogoutResponse(LogoutResponse otherResp) : base(otherResp)
        {
        }
    }

    /// <summary>
    /// Asks for information about a token given in ForeignToken, with the caller's device details
    /// optionally attached.
    /// </summary>
    public class GetTokenInfoRequest : RequestMessageBase
    {
        public string ForeignToken { get; set; }
        /// <summary>
        /// The caller's mobile device, whose push token 410's GetTokenInfo keeps when it is sent.
        /// </summary>
        public MobileDeviceInfo MobileDeviceInfo { get; set; }
        public GetTokenInfoRequest() { }

        public GetTokenInfoRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            if (otherReq is GetTokenInfoRequest req)
            {
                ForeignToken = req.ForeignToken;
            }
        }
    }

    /// <summary>
    /// Carries user data as key/value pairs that are read back as a UserInfoBase.
    /// </summary>
    public class GetTokenInfoResponse : ResponseMessageBase
    {
        /// <summary>
        /// Internal, so code outside this assembly reaches the pairs only through the Get and Set
        /// methods below.
        /// </summary>
        internal List<KeyValuePair<string, object>> UserBaseInfo { get; set; }
        public GetTokenInfoResponse() { }
        /// <summary>
        /// The list reference is assigned, not cloned, so both responses share one list and a
        /// change through either is seen by the other.
        /// </summary>
        public GetTokenInfoResponse(GetTokenInfoResponse otherResp) : base(otherResp)
        {
            UserBaseInfo = otherResp.UserBaseInfo;
        }
        /// <summary>
        /// Hands out the stored list itself, without any permission filtering; changes the caller
        /// makes to it change this response.
        /// </summary>
        public List<KeyValuePair<string, object>> GetUserBaseInfoRaw()
        {
            return UserBaseInfo;
        }
        /// <summary>
        /// Returns null when no list is stored; otherwise a new UserInfoBase loads itself from the
        /// pairs through LoadFromKVData_CheckPermissions, with the given user, permission type,
        /// context and owners.
        /// </summary>
        public UserInfoBase GetUserBaseInfo_CheckPermission(UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (UserBaseInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<UserInfoBase>(UserBaseInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// forceAllKeys defaults to true here, while the helper it calls defaults to false, so
        /// callers of this method get the all-keys behaviour unless they opt out.
        /// </summary>
        public UserInfoBase GetUserBaseInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (UserBaseInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData<UserInfoBase>(UserBaseInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            return null;
        }
        /// <summary>
        /// filledPartly is cleared first and then set by the helper; a null userBaseInfo leaves
        /// UserBaseInfo null.
        /// </summary>
        public void SetUserBaseInfo_CheckPermission(UserInfoBase userBaseInfo, UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            UserBaseInfo = MessageBaseHelpers.WrapKVData_CheckPermission(userBaseInfo, user, type, out filledPartly, context, true);
        }
        /// <summary>
        /// Always wraps with forceAllKeys set to true; a null argument clears the stored list to
        /// null.
        /// </summary>
        public void SetUserBaseInfo(UserInfoBase userBaseInfo)
        {
            UserBaseInfo = MessageBaseHelpers.WrapKVData(userBaseInfo, true);
        }
    }

    /// <summary>
    /// Bundles several token lookups into one request.
    /// </summary>
    public class GetBatchTokenInfoRequest : RequestMessageBase
    {
        public GetTokenInfoRequest[] GetTokenInfoRequests { get; set; }
        public GetBatchTokenInfoRequest() { }
        public GetBatchTokenInfoRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            if (otherReq is GetBatchTokenInfoRequest req)
            {
                // Each inner request is rebuilt through the GetTokenInfoRequest copy constructor,
                // so the array and its elements are new objects; for example, a source with 2
                // inner requests yields a new array of length 2 holding 2 new requests.
                this.GetTokenInfoRequests = new GetTokenInfoRequest[req.GetTokenInfoRequests.Length];
                for (int i = 0; i < req.GetTokenInfoRequests.Length; i++)
                {
                    this.GetTokenInfoRequests[i] = new GetTokenInfoRequest(req.GetTokenInfoRequests[i]);
                }
            }
        }
    }

    /// <summary>
    /// Holds one GetTokenInfoResponse for each lookup in the batch.
    /// </summary>
    public class GetBatchTokenInfoResponse : ResponseMessageBase
    {
        public GetTokenInfoResponse[] GetTokenInfoResponses { get; set; }
        public GetBatchTokenInfoResponse() { }
        public GetBatchTokenInfoResponse(GetBatchTokenInfoResponse otherResp) : base(otherResp)
        {
            if (otherResp != null)
            {
                // Rebuilds the array element by element, as the batch request does, through the
                // GetTokenInfoResponse copy constructor, which still shares each element's
                // UserBaseInfo list.
                this.GetTokenInfoResponses = new GetTokenInfoResponse[otherResp.GetTokenInfoResponses.Length];
                for (int i = 0; i < otherResp.GetTokenInfoResponses.Length; i++)
                {
                    this.GetTokenInfoResponses[i] = new GetTokenInfoResponse(otherResp.GetTokenInfoResponses[i]);
                }
            }
        }
        /// <summary>
        /// Turns one nested JSON object into a GetTokenInfoResponse through the
        /// JsonToObjectConverter extension, replacing the base method that throws.
        /// </summary>
        public override ResponseMessageBase DeserializeInsideResponse(JObject insideResponse)
        {
            return insideResponse.JsonToObjectConverter<GetTokenInfoResponse>();
        }
    }

    /// <summary>
    /// First step of a password reset: it identifies the account and supplies the link base and the
    /// message to send.
    /// </summary>
    public class ResetPassword_phase1_Request : RequestMessageBase
    {
        public Guid? Domain { get; set; }
        public Guid? User { get; set; }
        public string FullyQualifiedName { get; set; }
        public string Mail { get; set; }//optional but must be provided if User is not set
        public string UrlBase { get; set; }
        public string Login { get; set; }
        public string MessageSubject { get; set; }
        public string MessageBody { get; set; }
        public string MessageType { get; set; }
        public ResetPassword_phase1_Request() { }
        public ResetPassword_phase1_Request(RequestMessageBase otherReq) : base(otherReq)
        {
            // All nine fields are copied, including the optional Domain and User identifiers,
            // which stay nullable.
            if (otherReq is ResetPassword_phase1_Request req)
            {
                this.Domain = req.Domain;
                this.User = req.User;
                this.FullyQualifiedName = req.FullyQualifiedName;
                this.Mail = req.Mail;
                this.UrlBase = req.UrlBase;
                this.Login = req.Login;
                this.MessageSubject = req.MessageSubject;
                this.MessageBody = req.MessageBody;
                this.MessageType = req.MessageType;
            }
        }
    }

    /// <summary>
    /// LinkValidTo tells the caller until when the reset link issued in phase one can be used.
    /// </summary>
    public class ResetPassword_phase1_Response : ResponseMessageBase
    {
        public DateTime LinkValidTo { get; set; }
        public ResetPassword_phase1_Response() { }
        public ResetPassword_phase1_Response(ResetPassword_phase1_Response otherResp) : base(otherResp)
        {
            this.LinkValidTo = otherResp.LinkValidTo;
        }
    }

    /// <summary>
    /// Second step of a password reset, carrying a code and the new authentication data as
    /// key/value pairs.
    /// </summary>
    public class ResetPassword_phase2_Request : RequestMessageBase
    {
        public string Code { get; set; }
        internal List<KeyValuePair<string, object>> UserNewAuthInfo { get; set; }
        public ResetPassword_phase2_Request() { }
        public ResetPassword_phase2_Request(RequestMessageBase otherReq) : base(otherReq)
        {
            if (otherReq is ResetPassword_phase2_Request req)
            {
                this.Code = req.Code;
                // The list reference is shared with the source request, not cloned.
                this.UserNewAuthInfo = req.UserNewAuthInfo;
            }
        }
        public List<KeyValuePair<string, object>> GetUserNewAuthInfoRaw()
        {
            return UserNewAuthInfo;
        }
        /// <summary>
        /// Unlike the GetTokenInfoResponse getters there is no null check here: the stored list
        /// goes to LoadFromKVData_CheckPermissions as it is, even when null.
        /// </summary>
        public AuthInfo GetUserNewAuthInfo_CheckPermission(UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            return MessageBaseHelpers.UnwrapKVData_CheckPermission<AuthInfo>(UserNewAuthInfo, user, type, context, domainObjectOwner, userObjectOwner);
        }
        /// <summary>
        /// Also passes a null list straight through, with forceAllKeys defaulting to true.
        /// </summary>
        public AuthInfo GetUserNewAuthInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            return MessageBaseHelpers.UnwrapKVData<AuthInfo>(UserNewAuthInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
        }
        public void SetUserNewAuthInfo_CheckPermission(AuthInfo domainAdminNewAuthInfo, UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            // Permission failures thrown by GetKVData_CheckPermissions propagate to the caller; a
            // null argument stores null.
            UserNewAuthInfo = MessageBaseHelpers.WrapKVData_CheckPermission(domainAdminNewAuthInfo, user, type, out filledPartly, context, true);
        }
        public void SetUserNewAuthInfo(AuthInfo domainAdminNewAuthInfo)
        {
            UserNewAuthInfo = MessageBaseHelpers.WrapKVData(domainAdminNewAuthInfo, true);
        }
    }
    /// <summary>
    /// Its outcome is reported only through the inherited GlobalResult.
    /// </summary>
    public class ResetPassword_phase2_Response : ResponseMessageBase
    {
        public ResetPassword_phase2_Response() { }
        public ResetPassword_phase2_Response(ResetPassword_phase2_Response otherResp) : base(otherResp)
        {
        }
    }

    /// <summary>
    /// Converts between IKVData objects and lists of key/value pairs, for single items and, as
    /// extension methods, for arrays; the permission-checked variants hand the user, permission
    /// type and context on to the IKVData object.
    /// </summary>
    public static class MessageBaseHelpers
    {
        /// <summary>
        /// Creates a fresh T with its parameterless constructor and lets it fill itself from the
        /// pairs, so the result is never null even if loading leaves it empty.
        /// </summary>
        public static T UnwrapKVData_CheckPermission<T>(List<KeyValuePair<string, object>> kvData, UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null) where T : IKVData, new()
        {
            T data = new T();
            data.LoadFromKVData_CheckPermissions(kvData, user, type, context, domainObjectOwner, userObjectOwner);
            return data;
        }
        /// <summary>
        /// forceAllKeys defaults to false here; the message getters pass true unless told
        /// otherwise.
        /// </summary>
        public static T UnwrapKVData<T>(List<KeyValuePair<string, object>> kvData, Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = false) where T : IKVData, new()
        {
            T data = new T();
            data.LoadFromKVData(kvData, domainObjectOwner, userObjectOwner, forceAllKeys);
            return data;
        }
        /// <summary>
        /// A null object yields a null list with filledPartly false; otherwise the object produces
        /// its own pairs, filtered by the permission check, and reports through filledPartly
        /// whether only some were included.
        /// </summary>
        public static List<KeyValuePair<string, object>> WrapKVData_CheckPermission<T>(T kvDataObject, UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null, bool throwNoDataRightsExceptionOnFirstOccurence = true) where T : IKVData, new()
        {
            filledPartly = false;
            if (kvDataObject == null)
            {
                return null;
            }
            return kvDataObject.GetKVData_CheckPermissions(user, type, out filledPartly, context);
        }
        /// <summary>
        /// A null object yields null; otherwise the object's own GetKVData builds the list.
        /// </summary>
        public static List<KeyValuePair<string, object>> WrapKVData<T>(T kvDataObject, bool forceAllKeys = false) where T : IKVData, new()
        {
            if (kvDataObject == null)
            {
                return null;
            }
            return kvDataObject.GetKVData(forceAllKeys);
        }
        /// <summary>
        /// Maps each list in order to a new T, so the output array has the same length as the
        /// input.
        /// </summary>
        public static T[] UnwrapKVData_CheckPermission<T>(this List<KeyValuePair<string, object>>[] kvData, UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null) where T : IKVData, new()
        {
            return kvData.Select(x => UnwrapKVData_CheckPermission<T>(x, user, type, context, domainObjectOwner, userObjectOwner)).ToArray();
        }
        /// <summary>
        /// Same mapping without permission checks; each element gets a newly created T.
        /// </summary>
        public static T[] UnwrapKVData<T>(this List<KeyValuePair<string, object>>[] kvData, Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = false) where T : IKVData, new()
        {
            return kvData.Select(x => UnwrapKVData<T>(x, domainObjectOwner, userObjectOwner, forceAllKeys)).ToArray();
        }
        /// <summary>
        /// Wraps each object in turn and combines the partial-fill flags with OR. With
        /// throwNoDataRightsExceptionOnFirstOccurence true, the default, any DomainException stops
        /// the loop and propagates. With it false, elements that fail with USR_NO_DATA_RIGHT are
        /// left out, so the result can be shorter than the input: for 3 objects where the second
        /// lacks rights, the result holds 2 lists and filledPartly is true.
        /// </summary>
        public static List<KeyValuePair<string, object>>[] WrapKVData_CheckPermission<T>(this T[] kvDataObject, UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null, bool throwNoDataRightsExceptionOnFirstOccurence = true) where T : IKVData, new()
        {
            filledPartly = false;
            List<List<KeyValuePair<string, object>>> result = new List<List<KeyValuePair<string, object>>>();
            foreach (var data in kvDataObject)
            {
                try
                {
                    bool fpart = false;
                    // Every element is wrapped with the flag set to true, so the handling below
                    // decides whether a rights failure is swallowed.
                    result.Add(WrapKVData_CheckPermission(data, user, type, out fpart, context, true));
                    filledPartly = filledPartly || fpart;
                }
                catch (Exception.DomainException ex)
                {
                    // Only a missing-data-right error is tolerated, and only when the caller
                    // turned off throwing on first occurrence; any other DomainException, or this
                    // one with the flag on, is rethrown.
                    if (throwNoDataRightsExceptionOnFirstOccurence == false && ex.ExceptionType == Exception.DomainExceptionType.USR_NO_DATA_RIGHT)
                    {
                        filledPartly = filledPartly || true;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            // When every element was dropped for missing rights the call still fails: 2 objects
            // that both lack rights leave result empty with filledPartly true, so
            // USR_NO_DATA_RIGHT is thrown. An empty input array returns an empty array, because
            // filledPartly stays false.
            if (throwNoDataRightsExceptionOnFirstOccurence == false && filledPartly && result.Count == 0)
            {
                throw new Exception.DomainException(Exception.DomainExceptionType.USR_NO_DATA_RIGHT);
            }
            return result.ToArray();
        }
        /// <summary>
        /// Null elements become null entries, so positions line up with the input.
        /// </summary>
        public static List<KeyValuePair<string, object>>[] WrapKVData<T>(this T[] kvDataObject, bool forceAllKeys = false) where T : IKVData, new()
        {
            return kvDataObject.Select(x => WrapKVData(x, forceAllKeys)).ToArray();
        }
    }




    /// <summary>
    /// Shared fields of every request: the application id, the session token, authentication data
    /// as key/value pairs, and an optional log marker.
    /// </summary>
    public abstract class RequestMessageBase
    {
        public uint? AppId { get; set; } = null;
        public string Token { get; set; } = null;

        /// <summary>
        /// Internal, so outside code reaches it only through the Get and Set methods below or the
        /// copy constructor.
        /// </summary>
        internal List<KeyValuePair<string, object>> AuthInfo { get; set; }
        /// <summary>
        /// if set, than it represent unique identifier which will be writtet in SecLogs.RequestId table
        /// must be unique across all platform and must have max. 64 characters
        /// unsupported in v1
        /// </summary>
        public string MarkToLog { get; set; } = null;
        public RequestMessageBase() { }
        /// <summary>
        /// AuthInfo is assigned by reference, so the copy and the source share one list.
        /// </summary>
        public RequestMessageBase(RequestMessageBase otherBase)
        {
            this.AppId = otherBase.AppId;
            this.AuthInfo = otherBase.AuthInfo;
            this.Token = otherBase.Token;
            this.MarkToLog = otherBase.MarkToLog;
        }
        /// <summary>
        /// Returns the stored list itself, unfiltered.
        /// </summary>
        public List<KeyValuePair<string, object>> GetAuthInfoRaw()
        {
            return AuthInfo;
        }
        /// <summary>
        /// Passes the stored list, even when null, to a new AuthInfo's
        /// LoadFromKVData_CheckPermissions.
        /// </summary>
        public AuthInfo GetAuthInfo_CheckPermission(UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            return MessageBaseHelpers.UnwrapKVData_CheckPermission<AuthInfo>(AuthInfo, user, type, context, domainObjectOwner, userObjectOwner);
        }
        /// <summary>
        /// forceAllKeys defaults to true, unlike the helper's default of false.
        /// </summary>
        public AuthInfo GetAuthInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            return MessageBaseHelpers.UnwrapKVData<AuthInfo>(AuthInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
        }
        public void SetAuthInfo_CheckPermission(AuthInfo authInfo, UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            // filledPartly is cleared, then set from what the permission check left out; a null
            // authInfo stores null.
            AuthInfo = MessageBaseHelpers.WrapKVData_CheckPermission(authInfo, user, type, out filledPartly, context, true);
        }
        public void SetAuthInfo(AuthInfo authInfo)
        {
            AuthInfo = MessageBaseHelpers.WrapKVData(authInfo, true);
        }
        /// <summary>
        /// Stores the given list as it is, with no conversion and no permission filtering, for
        /// callers that already hold raw pairs.
        /// </summary>
        public void SetAuthInfoRaw(List<KeyValuePair<string, object>> authInfoRaw)
        {
            AuthInfo = authInfoRaw;
        }
    }

    /// <summary>
    /// Shared part of every response: the GlobalResult status.
    /// </summary>
    public abstract class ResponseMessageBase
    {
        public GlobalResult GlobalResult { get; set; }
        public ResponseMessageBase() { }
        public ResponseMessageBase(ResponseMessageBase otherBase)
        {
            // GlobalResult is assigned by reference, so the copy and the source share one
            // instance.
            this.GlobalResult = otherBase.GlobalResult;
        }

        /// <summary>
        /// The base version always throws NotSupportedException; among the types here only
        /// GetBatchTokenInfoResponse overrides it.
        /// </summary>
        public virtual ResponseMessageBase DeserializeInsideResponse(JObject insideResponse){ throw new NotSupportedException(); }
    }

    /// <summary>
    /// Status of a response as a numeric code with a text form.
    /// </summary>
    public class GlobalResult
    {
        public uint Result { get; set; }
        public string ResultStr { get; set; }
        public GlobalResult() { }
    }

    /// <summary>
    /// Requesting list of registered user device. If Guid is specified, than only single device is returned.
    /// If is not specified, than by default all device are returned but the result may be limited according 
    /// to other params
    /// If is Domain is not specified, than device of authorized user is returned (to whom the token belongs to).
    /// If Guid is specified, than Domain must be specified as well. If this is not done, than again device
    /// of authorized user is assumed
    /// It application is not specified, than devices of all applications are returned
    /// </summary>
    public class GetUserDevicesRequest : RequestMessageBase
    {
        /// <summary>
        /// Null Domain, Guid and Application each widen the query as the summary above describes.
        /// </summary>
        public Guid? Domain { get; set; } = null;
        public Guid? Guid { get; set; } = null;
        public string Application { get; set; } = null;
        /// <summary>
        /// filed was added after the interface went live
        /// system elements should NOT assume this filed exists
        /// the purpose of this filed is to have backward compatibility of XML casting after
        /// interface was modified
        /// </summary>
        public bool? IncludingDeviceIdentifier_WWIQXS2W { get; set; } = null; //PRIVATE FIELD - DO NOT USE
        public GetUserDevicesRequest() { }
        public GetUserDevicesRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            if (otherReq is GetUserDevicesRequest req)
            {
                this.Domain = req.Domain;
                this.Guid = req.Guid;
                this.Application = req.Application;
                this.IncludingDeviceIdentifier_WWIQXS2W = req.IncludingDeviceIdentifier_WWIQXS2W;
            }
        }
    }

    /// <summary>
    /// Holds the found devices as an array with one key/value list per device.
    /// </summary>
    public class GetUserDevicesResponse : ResponseMessageBase
    {
        internal List<KeyValuePair<string, object>>[] DeviceInfo { get; set; }
        public GetUserDevicesResponse() { }
        public GetUserDevicesResponse(GetUserDevicesResponse otherResp) : base(otherResp)
        {
            DeviceInfo = otherResp.DeviceInfo;
        }
        public List<KeyValuePair<string, object>>[] GetDeviceInfoRaw()
        {
            return DeviceInfo;
        }
        /// <summary>
        /// Returns null when nothing is stored; otherwise one DeviceInfo per stored list, in the
        /// same order.
        /// </summary>
        public DeviceInfo[] GetDeviceInfo_CheckPermission(UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (DeviceInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<DeviceInfo>(DeviceInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Same mapping without permission checks, with forceAllKeys defaulting to true.
        /// </summary>
        public DeviceInfo[] GetDeviceInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (DeviceInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData<DeviceInfo>(DeviceInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            return null;
        }
        public void SetDeviceInfo_CheckPermission(DeviceInfo[] deviceInfo, UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            // The array overload is called with the flag true, so a permission failure on any
            // single device propagates and nothing is stored.
            DeviceInfo = MessageBaseHelpers.WrapKVData_CheckPermission(deviceInfo, user, type, out filledPartly, context, true);
        }
        public void SetDeviceInfo(DeviceInfo[] deviceInfo)
        {
            // A null array stores null; null elements become null lists, so the length is kept.
            DeviceInfo = MessageBaseHelpers.WrapKVData(deviceInfo, true);
        }
    }

    public class SetDeviceRequest : RequestMessageBase
    {
        /// <summary>
        /// 1 .. Set Registration
        /// 2 .. Update Registration
        /// 3 .. Remove Registration
        /// 4 .. Update Location
        /// </summary>
        public uint OperType { get; set; } = 0;
        public Guid Domain { get; set; }
        public Guid User { get; set; }
        public Guid? Guid { get; set; } = null;
        /// <summary>
        /// A single key/value list here, unlike the array in GetUserDevicesResponse.
        /// </summary>
        internal List<KeyValuePair<string, object>> DeviceInfo { get; set; }
        public SetDeviceRequest() { }
        public SetDeviceRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            if (otherReq is SetDeviceRequest req)
            {
                this.OperType = req.OperType;
                this.Domain = req.Domain;
                this.User = req.User;
                this.Guid = req.Guid;
                this.DeviceInfo = req.DeviceInfo;
            }
        }
        public List<KeyValuePair<string, object>> GetDeviceInfoRaw()
        {
            return DeviceInfo;
        }
        /// <summary>
        /// Returns null when no list is stored; otherwise a new DeviceInfo loads itself under the
        /// permission check.
        /// </summary>
        public DeviceInfo GetDeviceInfo_CheckPermission(UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (DeviceInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData_CheckPermission<DeviceInfo>(DeviceInfo, user, type, context, domainObjectOwner, userObjectOwner);
            }
            return null;
        }
        /// <summary>
        /// Same as above without permission checks, with forceAllKeys defaulting to true.
        /// </summary>
        public DeviceInfo GetDeviceInfo(Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = true)
        {
            if (DeviceInfo != null)
            {
                return MessageBaseHelpers.UnwrapKVData<DeviceInfo>(DeviceInfo, domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            return null;
        }
        public void SetDeviceInfo_CheckPermission(DeviceInfo deviceInfo, UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            // Permission failures from the device's own GetKVData_CheckPermissions propagate; a
            // null device stores null.
            DeviceInfo = MessageBaseHelpers.WrapKVData_CheckPermission(deviceInfo, user, type, out filledPartly, context, true);
        }
        public void SetDeviceInfo(DeviceInfo deviceInfo)
        {
            DeviceInfo = MessageBaseHelpers.WrapKVData(deviceInfo, true);
        }
    }

    public class SetDeviceResponse : ResponseMessageBase
    {
        /// <summary>
        /// In case of succesful registration (nonUpdate regoestration), 
        /// the GUID of registration is returned. 
        /// The GUID makes it possible to easily locate particulara
        /// device with desired registration information.
        /// All other possible outcomes, the Guid is NULL
        /// or argument missing in case of registration update
        /// </summary>
        public Guid? Guid { get; set; }

        public SetDeviceResponse() { }
        /// <summary>
        /// Guid is copied only when otherResp is not null; the local resp is just another name for
        /// it.
        /// </summary>
        public SetDeviceResponse(SetDeviceResponse otherResp) : base(otherResp)
        {
            SetDeviceResponse resp = otherResp;
            if (resp != null)
            {
                this.Guid = resp.Guid;
            }
        }
    }

    /// <summary>
    /// deletes device with given identifier (or DeviceGuid if known) for given domain and user
    /// 
    /// device can have ether DeviceIdentifier as well as a GUID
    /// 
    /// if the device is known by its GUID, than DeviceGuid should be set to the GUID of the device, otherwise it is null
    /// 
    /// if device is known by other means (like its token id) than DeviceIdentifier is specified in the request
    /// DeviceIdentifier is a string accompanied by Application.
    /// The Application can be NULL in which case the remaining part of the request should contain unique identifier of the device
    /// 
    /// User by are obligated by Domain, user and whatever identifies the device and will be able to remove the device.
    /// the logic is that the normal users can remove only their own device registrations but
    /// domain admins can remove device registration of users of their own domain.
    /// Super admins can remove any device.
    /// This assumes that super admin can specify any GUID of the device whereas the normal admin can do so only in relation to users of his own domain
    /// 
    /// 
    /// </summary>
    public class DeleteDeviceRequest : RequestMessageBase
    {
        /// <summary>
        /// Domain and User are non-nullable, so when unset they are Guid.Empty rather than null.
        /// </summary>
        public Guid Domain { get; set; }
        public Guid User { get; set; }
        public Guid? DeviceGuid { get; set; } = null;
        public string DeviceIdentifier { get; set; } = null;
        public string Application { get; set; } = null;
        public DeleteDeviceRequest() { }
        /// <summary>
        /// All five fields are copied from a same-type source, with DeviceGuid, DeviceIdentifier
        /// and Application staying null when unset there.
        /// </summary>
        public DeleteDeviceRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            if (otherReq is DeleteDeviceRequest req)
            {
                this.Domain = req.Domain;
                this.User = req.User;
                this.DeviceGuid = req.DeviceGuid;
                this.DeviceIdentifier = req.DeviceIdentifier;
                this.Application = req.Application;
            }
        }
    }

    /// <summary>
    /// Its outcome is reported only through the inherited GlobalResult.
    /// </summary>
    public class DeleteDeviceResponse : ResponseMessageBase
    {
        public DeleteDeviceResponse() { }
        public DeleteDeviceResponse(DeleteDeviceResponse otherResp) : base(otherResp)
        {
        }
    }
}

namespace RALROVO.Domain2.Shared.RemoteData
{
    /// <summary>
    /// Written from 410's GetTokenInfo, which reads a device's push token and the vendor of its push service.
    /// </summary>
    public class MobileDeviceInfo
    {
        /// <summary>
        /// Both properties default to null, so a request built without them carries no push
        /// details.
        /// </summary>
        public string PushToken { get; set; }
        public string PushTokenVendor { get; set; }
    }
}
