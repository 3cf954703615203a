/*
 * Request and response messages for reading and writing a domain's default settings, for reading
 * them by a link code, and for asking for system limits. Each payload, auth type policy info and
 * domain limitations, is stored as an array of key/value lists. Typed arrays go into and out of
 * that form only through the WrapKVData and UnwrapKVData extension methods. The _CheckPermission
 * variants also pass the acting user, a permission type and an optional context. Copy constructors
 * assign the payload arrays by reference, so a copied message and its source share them.
 */
using RALROVO.Domain2.Shared.DataModel;
using PermissionDataKeys = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    #region GetDomainDefaultSetting
    /// <summary>
    /// Domain is nullable, so a request can be built and sent without naming one; it starts as
    /// null.
    /// </summary>
    public class GetDomainDefaultSettingRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }

        public GetDomainDefaultSettingRequest() { }
        /// <summary>
        /// Accepts any RequestMessageBase and always lets the base copy its part. Domain is taken
        /// over only when the source is itself a GetDomainDefaultSettingRequest; for any other type
        /// the as cast yields null and Domain stays null.
        /// </summary>
        public GetDomainDefaultSettingRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            GetDomainDefaultSettingRequest otherRequest = otherReq as GetDomainDefaultSettingRequest;

            if (otherRequest != null)
            {
                this.Domain = otherRequest.Domain;
            }
        }
    }

    /// <summary>
    /// Carries two payloads that are independent of each other; both are null until one of the
    /// setters fills them.
    /// </summary>
    public class GetDomainDefaultSettingResponse : ResponseMessageBase
    {
        /// <summary>
        /// A null value means the payload was never set, and both typed getters for it then return
        /// null rather than an empty array.
        /// </summary>
        internal List<KeyValuePair<string, object>>[] AuthTypePolicyInfo { get; set; } = null;
        internal List<KeyValuePair<string, object>>[] DomainLimitation { get; set; } = null;

        public GetDomainDefaultSettingResponse() { }
        /// <summary>
        /// otherResp must not be null, because its properties are read directly. The arrays are
        /// assigned by reference, so both responses then point at the same array for each payload.
        /// </summary>
        public GetDomainDefaultSettingResponse(GetDomainDefaultSettingResponse otherResp) : base(otherResp)
        {
            this.AuthTypePolicyInfo = otherResp.AuthTypePolicyInfo;
            this.DomainLimitation = otherResp.DomainLimitation;
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so edits the caller makes to it show up in
        /// this response.
        /// </summary>
        public List<KeyValuePair<string, object>>[] GetAuthTypePolicyInfoRaw()
        {
            return AuthTypePolicyInfo;
        }

        /// <summary>
        /// Hands the stored data to UnwrapKVData_CheckPermission with the user, permission type,
        /// optional context and the two owner ids in that order, and returns its typed result.
        /// </summary>
        public AuthTypePolicyInfo[] GetAuthTypePolicyInfo_CheckPermission(UserInfoBase user,
                                                                  PermissionDataKeys.PermissionTypes type,
                                                                  PermissionDataKeys.PermissionContext? context = null,
                                                                  Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // The null check keeps the extension from being called with no data. For example, a
            // response made by the parameterless constructor and never filled yields null here.
            if (AuthTypePolicyInfo != null)
            {
                return AuthTypePolicyInfo.UnwrapKVData_CheckPermission<AuthTypePolicyInfo>(user,
                                                                               type,
                                                                               context,
                                                                               domainObjectOwner,
                                                                               userObjectOwner);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The variant with no permission check passes only the owner ids and forceAllKeys, which
        /// defaults to true, on to UnwrapKVData.
        /// </summary>
        public AuthTypePolicyInfo[] GetAuthTypePolicyInfo(Guid? domainObjectOwner = null,
                                      Guid? userObjectOwner = null,
                                      bool forceAllKeys = true)
        {
            if (AuthTypePolicyInfo != null)
            {
                return AuthTypePolicyInfo.UnwrapKVData<AuthTypePolicyInfo>(domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces whatever payload was stored before with the wrapped form of the given array,
        /// using the user and permission type for the check.
        /// </summary>
        public void SetAuthTypePolicyInfo_CheckPermission(AuthTypePolicyInfo[] authTypePolicyInfo,
                                            UserInfoBase user,
                                            PermissionDataKeys.PermissionTypes type, out bool filledPartly,
                                            PermissionDataKeys.PermissionContext? context = null)
        {
            // filledPartly is an out argument of the wrap call, so the wrap call has to assign it
            // again. The caller therefore always receives the value that the wrap reported.
            filledPartly = false;
            AuthTypePolicyInfo = authTypePolicyInfo.WrapKVData_CheckPermission<AuthTypePolicyInfo>(user,
                                                                           type,
                                                                           out filledPartly,
                                                                           context);
        }

        /// <summary>
        /// Overwrites any earlier payload without a permission check, wrapping the array exactly as
        /// it is given.
        /// </summary>
        public void SetAuthTypePolicyInfo(AuthTypePolicyInfo[] authTypePolicyInfo)
        {
            AuthTypePolicyInfo = authTypePolicyInfo.WrapKVData<AuthTypePolicyInfo>();
        }

        /// <summary>
        /// Like the auth type getter, this returns the live array, so changes to it reach the
        /// response.
        /// </summary>
        public List<KeyValuePair<string, object>>[] GetDomainLimitationRaw()
        {
            return DomainLimitation;
        }

        /// <summary>
        /// Works the same way as GetAuthTypePolicyInfo_CheckPermission, but on the DomainLimitation
        /// payload. When no limitation was stored, it returns null.
        /// </summary>
        public DomainLimitation[] GetDomainLimitation_CheckPermission(UserInfoBase user,
                                                                  PermissionDataKeys.PermissionTypes type,
                                                                  PermissionDataKeys.PermissionContext? context = null,
                                                                  Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (DomainLimitation != null)
            {
                return DomainLimitation.UnwrapKVData_CheckPermission<DomainLimitation>(user,
                                                                               type,
                                                                               context,
                                                                               domainObjectOwner,
                                                                               userObjectOwner);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// As with the auth type payload, forceAllKeys defaults to true and is passed straight to
        /// UnwrapKVData with the owner ids.
        /// </summary>
        public DomainLimitation[] GetDomainLimitation(Guid? domainObjectOwner = null,
                                      Guid? userObjectOwner = null,
                                      bool forceAllKeys = true)
        {
            if (DomainLimitation != null)
            {
                return DomainLimitation.UnwrapKVData<DomainLimitation>(domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Setting the limitations leaves the auth type payload untouched, because the two are
        /// stored in separate properties.
        /// </summary>
        public void SetDomainLimitation_CheckPermission(DomainLimitation[] domainLimitation,
                                            UserInfoBase user,
                                            PermissionDataKeys.PermissionTypes type, out bool filledPartly,
                                            PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            DomainLimitation = domainLimitation.WrapKVData_CheckPermission<DomainLimitation>(user,
                                                                           type,
                                                                           out filledPartly,
                                                                           context);
        }

        /// <summary>
        /// Replaces the limitation payload without any permission check.
        /// </summary>
        public void SetDomainLimitation(DomainLimitation[] domainLimitation)
        {
            DomainLimitation = domainLimitation.WrapKVData<DomainLimitation>();
        }
    }
    #endregion

    #region SetDomainDefaultSetting
    /// <summary>
    /// Carries new default settings for a domain: the target Domain plus both payloads in the same
    /// wire form and with the same accessor set as GetDomainDefaultSettingResponse.
    /// </summary>
    public class SetDomainDefaultSettingRequest : RequestMessageBase
    {
        public Guid? Domain { get; set; }

        /// <summary>
        /// null means the payload is not part of the request; the typed getters then return null.
        /// </summary>
        internal List<KeyValuePair<string, object>>[] AuthTypePolicyInfo { get; set; } = null;
        internal List<KeyValuePair<string, object>>[] DomainLimitation { get; set; } = null;

        public SetDomainDefaultSettingRequest() { }
        /// <summary>
        /// Copies Domain and both payload arrays only for a same-type source. The arrays are
        /// shared, not cloned. A later setter call on either request replaces only that request's
        /// reference, but an in-place edit through a Raw getter shows in both.
        /// </summary>
        public SetDomainDefaultSettingRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            SetDomainDefaultSettingRequest otherRequest = otherReq as SetDomainDefaultSettingRequest;

            if (otherRequest != null)
            {
                this.Domain = otherRequest.Domain;
                this.AuthTypePolicyInfo = otherRequest.AuthTypePolicyInfo;
                this.DomainLimitation = otherRequest.DomainLimitation;
            }
        }

        public List<KeyValuePair<string, object>>[] GetAuthTypePolicyInfoRaw()
        {
            return AuthTypePolicyInfo;
        }

        /// <summary>
        /// Passes the arguments to UnwrapKVData_CheckPermission in the same order as the response
        /// version does; it returns null when nothing was stored.
        /// </summary>
        public AuthTypePolicyInfo[] GetAuthTypePolicyInfo_CheckPermission(UserInfoBase user,
                                                                  PermissionDataKeys.PermissionTypes type,
                                                                  PermissionDataKeys.PermissionContext? context = null,
                                                                  Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (AuthTypePolicyInfo != null)
            {
                return AuthTypePolicyInfo.UnwrapKVData_CheckPermission<AuthTypePolicyInfo>(user,
                                                                               type,
                                                                               context,
                                                                               domainObjectOwner,
                                                                               userObjectOwner);
            }
            else
            {
                return null;
            }
        }

        public AuthTypePolicyInfo[] GetAuthTypePolicyInfo(Guid? domainObjectOwner = null,
                                      Guid? userObjectOwner = null,
                                      bool forceAllKeys = true)
        {
            if (AuthTypePolicyInfo != null)
            {
                return AuthTypePolicyInfo.UnwrapKVData<AuthTypePolicyInfo>(domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// As in the response, filledPartly ends up holding whatever the wrap call assigned to it.
        /// </summary>
        public void SetAuthTypePolicyInfo_CheckPermission(AuthTypePolicyInfo[] authTypePolicyInfo,
                                            UserInfoBase user,
                                            PermissionDataKeys.PermissionTypes type, out bool filledPartly,
                                            PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            AuthTypePolicyInfo = authTypePolicyInfo.WrapKVData_CheckPermission<AuthTypePolicyInfo>(user,
                                                                           type,
                                                                           out filledPartly,
                                                                           context);
        }

        public void SetAuthTypePolicyInfo(AuthTypePolicyInfo[] authTypePolicyInfo)
        {
            AuthTypePolicyInfo = authTypePolicyInfo.WrapKVData<AuthTypePolicyInfo>();
        }

        public List<KeyValuePair<string, object>>[] GetDomainLimitationRaw()
        {
            return DomainLimitation;
        }

        /// <summary>
        /// Reads the limitation payload back under a permission check for the given user and type.
        /// </summary>
        public DomainLimitation[] GetDomainLimitation_CheckPermission(UserInfoBase user,
                                                                  PermissionDataKeys.PermissionTypes type,
                                                                  PermissionDataKeys.PermissionContext? context = null,
                                                                  Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (DomainLimitation != null)
            {
                return DomainLimitation.UnwrapKVData_CheckPermission<DomainLimitation>(user,
                                                                               type,
                                                                               context,
                                                                               domainObjectOwner,
                                                                               userObjectOwner);
            }
            else
            {
                return null;
            }
        }

        public DomainLimitation[] GetDomainLimitation(Guid? domainObjectOwner = null,
                                      Guid? userObjectOwner = null,
                                      bool forceAllKeys = true)
        {
            if (DomainLimitation != null)
            {
                return DomainLimitation.UnwrapKVData<DomainLimitation>(domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Wraps the limitations under a permission check and leaves Domain and the auth type
        /// payload as they were.
        /// </summary>
        public void SetDomainLimitation_CheckPermission(DomainLimitation[] domainLimitation,
                                            UserInfoBase user,
                                            PermissionDataKeys.PermissionTypes type, out bool filledPartly,
                                            PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            DomainLimitation = domainLimitation.WrapKVData_CheckPermission<DomainLimitation>(user,
                                                                           type,
                                                                           out filledPartly,
                                                                           context);
        }

        /// <summary>
        /// Replaces the limitation payload as given, with no check.
        /// </summary>
        public void SetDomainLimitation(DomainLimitation[] domainLimitation)
        {
            DomainLimitation = domainLimitation.WrapKVData<DomainLimitation>();
        }
    }

    /// <summary>
    /// An acknowledgement with nothing beyond what ResponseMessageBase carries; its copy
    /// constructor only copies the base part.
    /// </summary>
    public class SetDomainDefaultSettingResponse : ResponseMessageBase
    {

        public SetDomainDefaultSettingResponse() { }
        public SetDomainDefaultSettingResponse(SetDomainDefaultSettingResponse otherResp) : base(otherResp) { }
    }
    #endregion

    #region GetDomainDefaultSettingBasedOnLinkCode
    /// <summary>
    /// Identifies the settings by a link code and its kind instead of by a domain id.
    /// </summary>
    public class GetDomainDefaultSettingBasedOnLinkCodeRequest : RequestMessageBase
    {
        /// <summary>
        /// Both members have explicit numbers, so each kind keeps its value even if the members are
        /// reordered.
        /// </summary>
        public enum CodeType
        {
            ResetPassword = 0,
            RegisterDomain = 1
        };

        public string Code { get; set; } = null;

        /// <summary>
        /// ResetPassword is also the enum's zero value, so a request whose Type is never set asks
        /// about a reset-password code.
        /// </summary>
        public CodeType Type { get; set; } = CodeType.ResetPassword;

        public GetDomainDefaultSettingBasedOnLinkCodeRequest() { }
        /// <summary>
        /// Code and Type are copied together only for a same-type source. For any other source they
        /// keep their defaults, null and ResetPassword.
        /// </summary>
        public GetDomainDefaultSettingBasedOnLinkCodeRequest(RequestMessageBase otherReq) : base(otherReq)
        {
            GetDomainDefaultSettingBasedOnLinkCodeRequest otherRequest = otherReq as GetDomainDefaultSettingBasedOnLinkCodeRequest;

            if (otherRequest != null)
            {
                this.Code = otherRequest.Code;
                this.Type = otherRequest.Type;
            }
        }
    }

    /// <summary>
    /// Unlike GetDomainDefaultSettingResponse, this response carries only the auth type policy
    /// payload and has no domain limitations.
    /// </summary>
    public class GetDomainDefaultSettingBasedOnLinkCodeResponse : ResponseMessageBase
    {
        internal List<KeyValuePair<string, object>>[] AuthTypePolicyInfo { get; set; } = null;

        public GetDomainDefaultSettingBasedOnLinkCodeResponse() { }
        /// <summary>
        /// Shares the source's array by reference; otherResp must not be null.
        /// </summary>
        public GetDomainDefaultSettingBasedOnLinkCodeResponse(GetDomainDefaultSettingBasedOnLinkCodeResponse otherResp) : base(otherResp)
        {
            this.AuthTypePolicyInfo = otherResp.AuthTypePolicyInfo;
        }

        public List<KeyValuePair<string, object>>[] GetAuthTypePolicyInfoRaw()
        {
            return AuthTypePolicyInfo;
        }

        /// <summary>
        /// Same permission-checked unwrap as in the other messages; it returns null when no payload
        /// is stored.
        /// </summary>
        public AuthTypePolicyInfo[] GetAuthTypePolicyInfo_CheckPermission(UserInfoBase user,
                                                                  PermissionDataKeys.PermissionTypes type,
                                                                  PermissionDataKeys.PermissionContext? context = null,
                                                                  Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            if (AuthTypePolicyInfo != null)
            {
                return AuthTypePolicyInfo.UnwrapKVData_CheckPermission<AuthTypePolicyInfo>(user,
                                                                               type,
                                                                               context,
                                                                               domainObjectOwner,
                                                                               userObjectOwner);
            }
            else
            {
                return null;
            }
        }

        public AuthTypePolicyInfo[] GetAuthTypePolicyInfo(Guid? domainObjectOwner = null,
                                      Guid? userObjectOwner = null,
                                      bool forceAllKeys = true)
        {
            if (AuthTypePolicyInfo != null)
            {
                return AuthTypePolicyInfo.UnwrapKVData<AuthTypePolicyInfo>(domainObjectOwner, userObjectOwner, forceAllKeys);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The out value comes from the wrap call, as in the other setters.
        /// </summary>
        public void SetAuthTypePolicyInfo_CheckPermission(AuthTypePolicyInfo[] authTypePolicyInfo,
                                            UserInfoBase user,
                                            PermissionDataKeys.PermissionTypes type, out bool filledPartly,
                                            PermissionDataKeys.PermissionContext? context = null)
        {
            filledPartly = false;
            AuthTypePolicyInfo = authTypePolicyInfo.WrapKVData_CheckPermission<AuthTypePolicyInfo>(user,
                                                                           type,
                                                                           out filledPartly,
                                                                           context);
        }

        public void SetAuthTypePolicyInfo(AuthTypePolicyInfo[] authTypePolicyInfo)
        {
            AuthTypePolicyInfo = authTypePolicyInfo.WrapKVData<AuthTypePolicyInfo>();
        }
    }
    #endregion

    #region GetSystemLimits
    /// <summary>
    /// Has no fields of its own, so the only data it sends is what RequestMessageBase holds, and
    /// the copy constructor copies that.
    /// </summary>
    public class GetSystemLimitsRequest : RequestMessageBase
    {
        public GetSystemLimitsRequest() { }
        public GetSystemLimitsRequest(RequestMessageBase otherReq) : base(otherReq) { }
    }
    #endregion
}
