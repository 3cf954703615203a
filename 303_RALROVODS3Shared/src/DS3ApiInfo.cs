/*
 * Builds the lookup tables that describe a POST-only REST API and its model types, and the
 * converter array used to serialize them. ApiMethodInfo maps a method key to its relative URI,
 * HTTP verb, response kind, input and output types and an output key set. ApiModelClassCreators
 * maps a model class's simple name to a factory that returns a new instance as IStjSerializable.
 * ApiModelEnumTypes maps names to types, and ApiModelEnumAliases is its inverse.
 * CallerSerializationConverters holds one System.Text.Json converter per request and response
 * type, with Object or Collection chosen to match each method's response kind. All five fields are
 * filled once by static initializers that run in declaration order, so the alias table depends on
 * the enum table above it, and a duplicate key in any Add call makes the whole type fail to
 * initialize.
 */
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// The tables here are kept in step by hand. Each method entry's input and output types also
    /// have a creator keyed by their simple name and a converter in the array. A new method
    /// therefore needs an entry in ApiMethodInfo, creators for any new model classes, and an Object
    /// or Collection converter that matches its ResponseKind. The class has no static constructor,
    /// so the runtime may run these initializers at or before the first access to any of its static
    /// fields, and only once.
    /// </summary>
    public static class DS3ApiInfo
    {
        /// <summary>
        /// Lookups use the dictionary's default string comparer, which is ordinal and
        /// case-sensitive. TryGetValue("Login") finds an entry, but "login" or "LOGIN" does not.
        /// The readonly modifier only stops the field from being reassigned. Add, Remove and
        /// changes to the entry objects are still possible, and every reader of this field would
        /// see them.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, ApiMethodProcessInfo> ApiMethodInfo = CreateApiMethodInfo();
        /// <summary>
        /// Values are factories rather than shared instances, so every reader gets its own object
        /// from each call. For example, ApiModelClassCreators["AmUser"]() twice yields two separate
        /// AmUser objects typed as IStjSerializable, and the caller must cast them to reach members
        /// beyond that interface.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, Func<IStjSerializable>> ApiModelClassCreators = CreateApiModelClassCreators();
        /// <summary>
        /// Keys are the simple names of the registered types, for example "AmUserState" to
        /// typeof(AmUserState). This table must be initialized before ApiModelEnumAliases, which is
        /// why it is declared directly above that field.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, Type> ApiModelEnumTypes = CreateApiModelEnumTypes();
        /// <summary>
        /// Static field initializers run in textual order. If this line moved above
        /// ApiModelEnumTypes, that field would still be null here and ToDictionary would throw,
        /// which would surface as a type-initialization failure on first use. Tracing the
        /// inversion: the pair "AmDomainState" to typeof(AmDomainState) becomes
        /// typeof(AmDomainState) to "AmDomainState". If two names ever mapped to the same Type,
        /// ToDictionary would throw on the duplicate key, so each registered type may appear only
        /// once.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<Type, string> ApiModelEnumAliases = ApiModelEnumTypes.ToDictionary(o => o.Value, o => o.Key);
        /// <summary>
        /// The array is built once and the same converter instances are shared by every reader of
        /// the field. Element order is the order written in CreateCallerSerializationConverters.
        /// </summary>
        public static readonly JsonConverter[] CallerSerializationConverters = CreateCallerSerializationConverters(); 
 
        /// <summary>
        /// Every entry is added under a key equal to its Name, and every entry uses HttpMethod
        /// "POST", including pure reads such as GetUser. So the verb says nothing about whether a
        /// call changes state. Most relative URIs follow an "api/verb/noun" pattern, but the key is
        /// what callers look up, and the URI does not always mirror it.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, ApiMethodProcessInfo> CreateApiMethodInfo()
        {
            // Dictionary.Add throws ArgumentException on a duplicate key. Because this method runs
            // from a static initializer, a repeated key would leave the whole class unusable
            // rather than silently replacing the earlier entry.
            var d = new System.Collections.Generic.Dictionary<string, ApiMethodProcessInfo>();

            // An empty OutputKey set, as here, is the shape most Object entries use. The converter
            // array pairs this entry with StjConverter_Object<DumpDataRequest> and
            // StjConverter_Object<DumpDataResponse>, and the creator table has factories under
            // both type names.
            d.Add("DumpData", new ApiMethodProcessInfo
            {
                Name = "DumpData",
                RelativeUri = "api/admin/dump/data",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(DumpDataRequest),
                OutputDataType = typeof(DumpDataResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // Each entry builds its own HashSet, so the empty OutputKey sets of different entries
            // are distinct objects. Adding a string to this set at runtime would not affect
            // ClearCache or any other method.
            d.Add("ResetCache", new ApiMethodProcessInfo
            {
                Name = "ResetCache",
                RelativeUri = "api/admin/reset/cache",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(ResetCacheRequest),
                OutputDataType = typeof(ResetCacheResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The URI differs from ResetCache only in its verb segment ("clear" instead of
            // "reset"). The two keys are distinct, so both entries coexist, but another Add under
            // "ClearCache" would throw.
            d.Add("ClearCache", new ApiMethodProcessInfo
            {
                Name = "ClearCache",
                RelativeUri = "api/admin/clear/cache",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(ClearCacheRequest),
                OutputDataType = typeof(ClearCacheResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is a read, yet it is registered as POST with a request body type like every
            // other entry. A caller that picks the verb from HttpMethod will therefore send POST
            // here too.
            d.Add("GetRuntimeVariables", new ApiMethodProcessInfo
            {
                Name = "GetRuntimeVariables",
                RelativeUri = "api/admin/get/runtimeVariables",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(GetRuntimeVariablesRequest),
                OutputDataType = typeof(GetRuntimeVariablesResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The URI differs from GetRuntimeVariables only in the "set" segment. The request and
            // response types are separate classes with their own creators and converters, so
            // changes to one pair do not affect the other.
            d.Add("SetRuntimeVariables", new ApiMethodProcessInfo
            {
                Name = "SetRuntimeVariables",
                RelativeUri = "api/admin/set/runtimeVariables",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(SetRuntimeVariablesRequest),
                OutputDataType = typeof(SetRuntimeVariablesResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This URI has a single segment after "api/", unlike the verb/noun pattern of most
            // entries. The key "Login" is matched case-sensitively.
            d.Add("Login", new ApiMethodProcessInfo
            {
                Name = "Login",
                RelativeUri = "api/login",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(LoginRequest),
                OutputDataType = typeof(LoginResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The URI nests under the Login path ("api/login/impersonated"), but the two entries
            // are independent. Each has its own key, request and response types and converters.
            d.Add("LoginImpersonated", new ApiMethodProcessInfo
            {
                Name = "LoginImpersonated",
                RelativeUri = "api/login/impersonated",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(LoginImpersonatedRequest),
                OutputDataType = typeof(LoginImpersonatedResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This entry has an Object response kind with its own response type and an empty
            // OutputKey set, the same shape as Login. Its URI is also a single segment after
            // "api/".
            d.Add("Logout", new ApiMethodProcessInfo
            {
                Name = "Logout",
                RelativeUri = "api/logout",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(LogoutRequest),
                OutputDataType = typeof(LogoutResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The key "Impersonate" is distinct from "LoginImpersonated". The two register
            // different request and response types and different URIs.
            d.Add("Impersonate", new ApiMethodProcessInfo
            {
                Name = "Impersonate",
                RelativeUri = "api/impersonate",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(ImpersonateRequest),
                OutputDataType = typeof(ImpersonateResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is the first Collection entry. Here OutputDataType names the element type,
            // AmTokenInfo, rather than a response wrapper class. The converter array matches this
            // with StjConverter_Collection<AmTokenInfo> instead of an Object converter. Changing
            // ResponseKind here without changing that converter would leave the two tables
            // disagreeing about the response shape.
            d.Add("GetTokensInfo", new ApiMethodProcessInfo
            {
                Name = "GetTokensInfo",
                RelativeUri = "api/get/tokensInfo",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetTokensInfoRequest),
                OutputDataType = typeof(AmTokenInfo),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The Object response is InvalidateUserTokensResponse, and the OutputKey set is empty.
            // Its request and response types each have a creator and an Object converter, like the
            // other mutating entries.
            d.Add("InvalidateUserTokens", new ApiMethodProcessInfo
            {
                Name = "InvalidateUserTokens",
                RelativeUri = "api/invalidate/userTokens",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(InvalidateUserTokensRequest),
                OutputDataType = typeof(InvalidateUserTokensResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The output type, ResetPasswordPhase1Response, is shared with
            // ResetPasswordPhase1ByApp. The creator table and converter array each register it
            // once, under one name and one converter, and that registration serves both methods.
            d.Add("ResetPasswordPhase1ByUser", new ApiMethodProcessInfo
            {
                Name = "ResetPasswordPhase1ByUser",
                RelativeUri = "api/reset/passwordPhase1ByUser",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(ResetPasswordPhase1ByUserRequest),
                OutputDataType = typeof(ResetPasswordPhase1Response),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This entry differs from ResetPasswordPhase1ByUser only in its key, URI and input
            // type. Because the output type is shared, a change to ResetPasswordPhase1Response
            // affects both methods.
            d.Add("ResetPasswordPhase1ByApp", new ApiMethodProcessInfo
            {
                Name = "ResetPasswordPhase1ByApp",
                RelativeUri = "api/reset/passwordPhase1ByApp",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(ResetPasswordPhase1ByAppRequest),
                OutputDataType = typeof(ResetPasswordPhase1Response),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // Only one phase-2 entry exists, and it follows both phase-1 variants. Nothing in this
            // table links the phases or enforces an order between them.
            d.Add("ResetPasswordPhase2", new ApiMethodProcessInfo
            {
                Name = "ResetPasswordPhase2",
                RelativeUri = "api/reset/passwordPhase2",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(ResetPasswordPhase2Request),
                OutputDataType = typeof(ResetPasswordPhase2Response),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is a Collection of AmUserDevice, the same element type as GetUserDevices. A
            // single StjConverter_Collection<AmUserDevice> in the converter array serves both
            // entries.
            d.Add("GetAllDevices", new ApiMethodProcessInfo
            {
                Name = "GetAllDevices",
                RelativeUri = "api/get/allDevices",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetAllDevicesRequest),
                OutputDataType = typeof(AmUserDevice),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The output element type and response kind are the same as GetAllDevices. Only the
            // key, URI and request type differ.
            d.Add("GetUserDevices", new ApiMethodProcessInfo
            {
                Name = "GetUserDevices",
                RelativeUri = "api/get/userDevices",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetUserDevicesRequest),
                OutputDataType = typeof(AmUserDevice),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This follows the create/update/delete pattern used for devices, domains, groups and
            // users. Each mutating call has its own Request and Response class, an Object response
            // kind and an empty OutputKey set.
            d.Add("CreateUserDevice", new ApiMethodProcessInfo
            {
                Name = "CreateUserDevice",
                RelativeUri = "api/create/userDevice",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(CreateUserDeviceRequest),
                OutputDataType = typeof(CreateUserDeviceResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // Its URI differs from CreateUserDevice only in the verb segment. The response kind is
            // Object and OutputKey is empty.
            d.Add("UpdateUserDevice", new ApiMethodProcessInfo
            {
                Name = "UpdateUserDevice",
                RelativeUri = "api/update/userDevice",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UpdateUserDeviceRequest),
                OutputDataType = typeof(UpdateUserDeviceResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This closes the device group of entries. Its Object converters appear in the array
            // directly after the Update ones, in the same order as this table.
            d.Add("DeleteUserDevice", new ApiMethodProcessInfo
            {
                Name = "DeleteUserDevice",
                RelativeUri = "api/delete/userDevice",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(DeleteUserDeviceRequest),
                OutputDataType = typeof(DeleteUserDeviceResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is the first entry with a non-empty OutputKey set, holding the single string
            // "guid". Because it is a HashSet, listing "guid" twice would collapse to one element
            // rather than fail. The output AmDomain is paired with StjConverter_Object<AmDomain>
            // in the converter array.
            d.Add("GetDomain", new ApiMethodProcessInfo
            {
                Name = "GetDomain",
                RelativeUri = "api/get/domain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(GetDomainRequest),
                OutputDataType = typeof(AmDomain),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "guid",
                }
            });

            // The element type is the same AmDomain as GetDomain, but with Collection kind. That
            // is why the converter array carries both StjConverter_Object<AmDomain> and
            // StjConverter_Collection<AmDomain>. Its "guid" set is a separate instance from the
            // one in GetDomain.
            d.Add("GetDomains", new ApiMethodProcessInfo
            {
                Name = "GetDomains",
                RelativeUri = "api/get/domains",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetDomainsRequest),
                OutputDataType = typeof(AmDomain),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "guid",
                }
            });

            // The output here is AmDomainBase rather than AmDomain, still with Object kind and the
            // key "guid". The converter array includes StjConverter_Object<AmDomainBase> for this
            // entry, and the creator table registers AmDomainBase and AmDomain separately.
            d.Add("GetDefaultDomain", new ApiMethodProcessInfo
            {
                Name = "GetDefaultDomain",
                RelativeUri = "api/get/defaultDomain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(GetDefaultDomainRequest),
                OutputDataType = typeof(AmDomainBase),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "guid",
                }
            });

            // The response is a dedicated CreateDomainResponse wrapper with an empty OutputKey
            // set, unlike the Get entries above, which return model types directly.
            d.Add("CreateDomain", new ApiMethodProcessInfo
            {
                Name = "CreateDomain",
                RelativeUri = "api/create/domain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(CreateDomainRequest),
                OutputDataType = typeof(CreateDomainResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is the first step of domain registration. GetDomainPolicyByCode sits between it
            // and phase 2 in this table, but the table does not constrain call order.
            d.Add("RegisterDomainPhase1", new ApiMethodProcessInfo
            {
                Name = "RegisterDomainPhase1",
                RelativeUri = "api/register/domainPhase1",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(RegisterDomainPhase1Request),
                OutputDataType = typeof(RegisterDomainPhase1Response),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The key "GetDomainPolicyByCode" matches neither the URI segment "domainAuthPolicy"
            // nor the input type GetDomainPolicyRequest, so lookups must use the key exactly as
            // written. The empty braces initializer produces an empty set, the same as the
            // parentheses used elsewhere. Its URI differs from UpdateDomainAuthPolicy's only in
            // the "get" versus "update" segment.
            d.Add("GetDomainPolicyByCode", new ApiMethodProcessInfo
            {
                Name = "GetDomainPolicyByCode",
                RelativeUri = "api/get/domainAuthPolicy",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(GetDomainPolicyRequest),
                OutputDataType = typeof(AmAuthPolicy),
                OutputKey = new System.Collections.Generic.HashSet<string> { }
            });

            // The request and response types are distinct from phase 1's. Each pair has its own
            // creator and converter.
            d.Add("RegisterDomainPhase2", new ApiMethodProcessInfo
            {
                Name = "RegisterDomainPhase2",
                RelativeUri = "api/register/domainPhase2",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(RegisterDomainPhase2Request),
                OutputDataType = typeof(RegisterDomainPhase2Response),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The response is UpdateDomainResponse with an empty OutputKey set. Auth policy
            // changes go through the separate UpdateDomainAuthPolicy entry below.
            d.Add("UpdateDomain", new ApiMethodProcessInfo
            {
                Name = "UpdateDomain",
                RelativeUri = "api/update/domain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UpdateDomainRequest),
                OutputDataType = typeof(UpdateDomainResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This shares the "domainAuthPolicy" URI noun with GetDomainPolicyByCode, but its
            // input and output are a dedicated Request/Response pair, not AmAuthPolicy itself.
            d.Add("UpdateDomainAuthPolicy", new ApiMethodProcessInfo
            {
                Name = "UpdateDomainAuthPolicy",
                RelativeUri = "api/update/domainAuthPolicy",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UpdateDomainAuthPolicyRequest),
                OutputDataType = typeof(UpdateDomainAuthPolicyResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // Renaming is separate from UpdateDomain, with its own request and response classes. A
            // change to UpdateDomainRequest does not alter what this method accepts.
            d.Add("RenameDomain", new ApiMethodProcessInfo
            {
                Name = "RenameDomain",
                RelativeUri = "api/rename/domain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(RenameDomainRequest),
                OutputDataType = typeof(RenameDomainResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // BlockDomain and UnblockDomain are separate keys and URIs with symmetric
            // Request/Response pairs.
            d.Add("BlockDomain", new ApiMethodProcessInfo
            {
                Name = "BlockDomain",
                RelativeUri = "api/block/domain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(BlockDomainRequest),
                OutputDataType = typeof(BlockDomainResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This mirrors BlockDomain. Its URI differs only in the "unblock" verb segment.
            d.Add("UnblockDomain", new ApiMethodProcessInfo
            {
                Name = "UnblockDomain",
                RelativeUri = "api/unblock/domain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UnblockDomainRequest),
                OutputDataType = typeof(UnblockDomainResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // Deletion is split into three entries: this one, UndeleteDomain and
            // DeleteDomainPhysically. Each has its own key, URI and types.
            d.Add("DeleteDomainVirtually", new ApiMethodProcessInfo
            {
                Name = "DeleteDomainVirtually",
                RelativeUri = "api/delete/domainVirtually",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(DeleteDomainVirtuallyRequest),
                OutputDataType = typeof(DeleteDomainVirtuallyResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is paired with DeleteDomainVirtually by naming, but the table holds no link
            // between them beyond their shared "domain" URI noun.
            d.Add("UndeleteDomain", new ApiMethodProcessInfo
            {
                Name = "UndeleteDomain",
                RelativeUri = "api/undelete/domain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UndeleteDomainRequest),
                OutputDataType = typeof(UndeleteDomainResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The URI uses "delete/domainPhysically", so it differs from DeleteDomainVirtually
            // only in the final word of its noun.
            d.Add("DeleteDomainPhysically", new ApiMethodProcessInfo
            {
                Name = "DeleteDomainPhysically",
                RelativeUri = "api/delete/domainPhysically",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(DeleteDomainPhysicallyRequest),
                OutputDataType = typeof(DeleteDomainPhysicallyResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // Unlike most Get entries, this returns an Object wrapper, GetDomainPrefixesResponse,
            // with an empty OutputKey set rather than a model type keyed by "guid".
            d.Add("GetDomainPrefixes", new ApiMethodProcessInfo
            {
                Name = "GetDomainPrefixes",
                RelativeUri = "api/get/domainPrefixes",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(GetDomainPrefixesRequest),
                OutputDataType = typeof(GetDomainPrefixesResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is paired with GetDomainPrefixes through a separate Update Request/Response
            // pair. The creator table also holds AmDomainPrefixes, which no method entry here
            // names directly.
            d.Add("UpdateDomainPrefixes", new ApiMethodProcessInfo
            {
                Name = "UpdateDomainPrefixes",
                RelativeUri = "api/update/domainPrefixes",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UpdateDomainPrefixesRequest),
                OutputDataType = typeof(UpdateDomainPrefixesResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This has the same shape as GetDomain: Object kind, a model output type AmGroup and
            // the key "guid". The converter array pairs it with StjConverter_Object<AmGroup>.
            d.Add("GetGroup", new ApiMethodProcessInfo
            {
                Name = "GetGroup",
                RelativeUri = "api/get/group",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(GetGroupRequest),
                OutputDataType = typeof(AmGroup),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "guid",
                }
            });

            // This is a Collection of AmGroup. GetAllGroups shares this element type, so one
            // StjConverter_Collection<AmGroup> serves both entries alongside the Object converter
            // used by GetGroup.
            d.Add("GetDomainGroups", new ApiMethodProcessInfo
            {
                Name = "GetDomainGroups",
                RelativeUri = "api/get/domainGroups",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetDomainGroupsRequest),
                OutputDataType = typeof(AmGroup),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "guid",
                }
            });

            // Only the key, URI and request type differ from GetDomainGroups. The output element
            // type and the "guid" key are the same.
            d.Add("GetAllGroups", new ApiMethodProcessInfo
            {
                Name = "GetAllGroups",
                RelativeUri = "api/get/allGroups",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetAllGroupsRequest),
                OutputDataType = typeof(AmGroup),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "guid",
                }
            });

            // The element type is AmGroupBase, not AmGroup, so the converter array needs a
            // separate StjConverter_Collection<AmGroupBase>. It appears right after the
            // GetAllImplicitGroupsRequest converter.
            d.Add("GetAllImplicitGroups", new ApiMethodProcessInfo
            {
                Name = "GetAllImplicitGroups",
                RelativeUri = "api/get/allImplicitGroups",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetAllImplicitGroupsRequest),
                OutputDataType = typeof(AmGroupBase),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "guid",
                }
            });

            // This begins the group mutation entries, which copy the domain pattern: create,
            // update, rename, then three deletion variants. Each has an Object response kind and
            // an empty key set.
            d.Add("CreateGroup", new ApiMethodProcessInfo
            {
                Name = "CreateGroup",
                RelativeUri = "api/create/group",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(CreateGroupRequest),
                OutputDataType = typeof(CreateGroupResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // UpdateGroupResponse is this method's own output type. RenameGroup below has separate
            // types even though both change a group.
            d.Add("UpdateGroup", new ApiMethodProcessInfo
            {
                Name = "UpdateGroup",
                RelativeUri = "api/update/group",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UpdateGroupRequest),
                OutputDataType = typeof(UpdateGroupResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This has the same shape as RenameDomain and RenameUser. Only the noun segment of the
            // URI and the type names differ.
            d.Add("RenameGroup", new ApiMethodProcessInfo
            {
                Name = "RenameGroup",
                RelativeUri = "api/rename/group",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(RenameGroupRequest),
                OutputDataType = typeof(RenameGroupResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is the group counterpart of DeleteDomainVirtually. Its URI noun is
            // "groupVirtually".
            d.Add("DeleteGroupVirtually", new ApiMethodProcessInfo
            {
                Name = "DeleteGroupVirtually",
                RelativeUri = "api/delete/groupVirtually",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(DeleteGroupVirtuallyRequest),
                OutputDataType = typeof(DeleteGroupVirtuallyResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This undoes a virtual delete by naming only. The table itself ties it to nothing.
            d.Add("UndeleteGroup", new ApiMethodProcessInfo
            {
                Name = "UndeleteGroup",
                RelativeUri = "api/undelete/group",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UndeleteGroupRequest),
                OutputDataType = typeof(UndeleteGroupResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is the last of the group mutations. Its converters close the group block in the
            // converter array.
            d.Add("DeleteGroupPhysically", new ApiMethodProcessInfo
            {
                Name = "DeleteGroupPhysically",
                RelativeUri = "api/delete/groupPhysically",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(DeleteGroupPhysicallyRequest),
                OutputDataType = typeof(DeleteGroupPhysicallyResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The output key here is "permissionGuid" rather than "guid", so code reading
            // OutputKey must not assume one fixed name. The element type AmPermission has its own
            // Collection converter.
            d.Add("GetPermissionList", new ApiMethodProcessInfo
            {
                Name = "GetPermissionList",
                RelativeUri = "api/get/permissionList",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetPermissionListRequest),
                OutputDataType = typeof(AmPermission),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "permissionGuid",
                }
            });

            // This uses the key "memberGuid" over AmMemberPermission elements. The creator table
            // also registers AmMemberPermissionToSet, which no method entry here names.
            d.Add("GetMemberPermissions", new ApiMethodProcessInfo
            {
                Name = "GetMemberPermissions",
                RelativeUri = "api/get/memberPermissions",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetMemberPermissionsRequest),
                OutputDataType = typeof(AmMemberPermission),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "memberGuid",
                }
            });

            // The setter returns an Object wrapper with an empty key set, while its getter above
            // returns a keyed collection. So the OutputKey content depends on the entry, not on
            // the noun.
            d.Add("SetMemberPermissions", new ApiMethodProcessInfo
            {
                Name = "SetMemberPermissions",
                RelativeUri = "api/set/memberPermissions",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(SetMemberPermissionsRequest),
                OutputDataType = typeof(SetMemberPermissionsResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is a Collection entry with an empty OutputKey set. It shows that Collection
            // kind does not require a key. Its element type AmEffectivePermissionsForDomain has
            // its own Collection converter.
            d.Add("GetEffectivePermissions", new ApiMethodProcessInfo
            {
                Name = "GetEffectivePermissions",
                RelativeUri = "api/get/effectivePermissions",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetEffectivePermissionsRequest),
                OutputDataType = typeof(AmEffectivePermissionsForDomain),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is another Collection with an empty key set, over AmAppPermission elements.
            // AmAppPermissionCondition is registered as a creator but is not the output of any
            // entry.
            d.Add("GetAppPermissionList", new ApiMethodProcessInfo
            {
                Name = "GetAppPermissionList",
                RelativeUri = "api/get/appPermissionList",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetAppPermissionListRequest),
                OutputDataType = typeof(AmAppPermission),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The output is AmMemberAppPermissions with the key "memberGuid". The creator table
            // also holds a different class, AmTheMemberAppPermissions, so the two names must not
            // be swapped.
            d.Add("GetMemberAppPermissions", new ApiMethodProcessInfo
            {
                Name = "GetMemberAppPermissions",
                RelativeUri = "api/get/memberAppPermissions",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetMemberAppPermissionsRequest),
                OutputDataType = typeof(AmMemberAppPermissions),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "memberGuid",
                }
            });

            // The Object response pattern is the same as SetMemberPermissions, with app-permission
            // Request and Response types.
            d.Add("SetMemberAppPermissions", new ApiMethodProcessInfo
            {
                Name = "SetMemberAppPermissions",
                RelativeUri = "api/set/memberAppPermissions",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(SetMemberAppPermissionsRequest),
                OutputDataType = typeof(SetMemberAppPermissionsResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The output is a Collection of AmMemberRelation with no OutputKey entries.
            d.Add("GetMembership", new ApiMethodProcessInfo
            {
                Name = "GetMembership",
                RelativeUri = "api/get/membership",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetMembershipRequest),
                OutputDataType = typeof(AmMemberRelation),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The output AddMemberToGroupResponse is shared with AddMemberToGroupByFullname. One
            // creator and one converter serve both entries.
            d.Add("AddMemberToGroup", new ApiMethodProcessInfo
            {
                Name = "AddMemberToGroup",
                RelativeUri = "api/add/memberToGroup",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(AddMemberToGroupRequest),
                OutputDataType = typeof(AddMemberToGroupResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This differs from AddMemberToGroup only in its key, URI and request type. The
            // converter array therefore adds just
            // StjConverter_Object<AddMemberToGroupByFullnameRequest> for it.
            d.Add("AddMemberToGroupByFullname", new ApiMethodProcessInfo
            {
                Name = "AddMemberToGroupByFullname",
                RelativeUri = "api/add/memberToGroupByFullname",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(AddMemberToGroupByFullnameRequest),
                OutputDataType = typeof(AddMemberToGroupResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The response is RemoveMemberFromGroupResponse and the key set is empty. Its types
            // are separate from the add entries above.
            d.Add("RemoveMemberFromGroup", new ApiMethodProcessInfo
            {
                Name = "RemoveMemberFromGroup",
                RelativeUri = "api/remove/memberFromGroup",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(RemoveMemberFromGroupRequest),
                OutputDataType = typeof(RemoveMemberFromGroupResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The add/remove pair for domains mirrors the group pair above, each with its own
            // Request and Response types.
            d.Add("AddMemberToDomain", new ApiMethodProcessInfo
            {
                Name = "AddMemberToDomain",
                RelativeUri = "api/add/memberToDomain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(AddMemberToDomainRequest),
                OutputDataType = typeof(AddMemberToDomainResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The URI is "remove/memberFromDomain". The shape is the same as
            // RemoveMemberFromGroup, with domain-specific types.
            d.Add("RemoveMemberFromDomain", new ApiMethodProcessInfo
            {
                Name = "RemoveMemberFromDomain",
                RelativeUri = "api/remove/memberFromDomain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(RemoveMemberFromDomainRequest),
                OutputDataType = typeof(RemoveMemberFromDomainResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The types and URI are specific to this entry. ChangeDomainParentDomain below follows
            // the same pattern for domains.
            d.Add("ChangeMemberNativeDomain", new ApiMethodProcessInfo
            {
                Name = "ChangeMemberNativeDomain",
                RelativeUri = "api/change/memberNativeDomain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(ChangeMemberNativeDomainRequest),
                OutputDataType = typeof(ChangeMemberNativeDomainResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is the last of the membership and hierarchy entries. Its Request and Response
            // converters come just before the user block in the array.
            d.Add("ChangeDomainParentDomain", new ApiMethodProcessInfo
            {
                Name = "ChangeDomainParentDomain",
                RelativeUri = "api/change/domainParentDomain",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(ChangeDomainParentDomainRequest),
                OutputDataType = typeof(ChangeDomainParentDomainResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This has the same shape as GetDomain and GetGroup: Object kind, a model output
            // AmUser and the key "guid".
            d.Add("GetUser", new ApiMethodProcessInfo
            {
                Name = "GetUser",
                RelativeUri = "api/get/user",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(GetUserRequest),
                OutputDataType = typeof(AmUser),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "guid",
                }
            });

            // This shares the AmUser output and the "guid" key with GetUser, so
            // StjConverter_Object<AmUser> serves both entries.
            d.Add("GetUserByFullname", new ApiMethodProcessInfo
            {
                Name = "GetUserByFullname",
                RelativeUri = "api/get/userByFullname",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(GetUserByFullnameRequest),
                OutputDataType = typeof(AmUser),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "guid",
                }
            });

            // This is a Collection of AmUser. GetAllUsers uses the same element type, and the
            // array holds StjConverter_Collection<AmUser> once for both.
            d.Add("GetDomainUsers", new ApiMethodProcessInfo
            {
                Name = "GetDomainUsers",
                RelativeUri = "api/get/domainUsers",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetDomainUsersRequest),
                OutputDataType = typeof(AmUser),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "guid",
                }
            });

            // Only the key, URI and request type differ from GetDomainUsers. The output element
            // type and the "guid" key are the same.
            d.Add("GetAllUsers", new ApiMethodProcessInfo
            {
                Name = "GetAllUsers",
                RelativeUri = "api/get/allUsers",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Collection,
                InputDataType = typeof(GetAllUsersRequest),
                OutputDataType = typeof(AmUser),
                OutputKey = new System.Collections.Generic.HashSet<string>
                {
                    "guid",
                }
            });

            // This starts the user mutation entries. The response is a CreateUserResponse wrapper
            // with an empty key set, not an AmUser.
            d.Add("CreateUser", new ApiMethodProcessInfo
            {
                Name = "CreateUser",
                RelativeUri = "api/create/user",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(CreateUserRequest),
                OutputDataType = typeof(CreateUserResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is kept separate from UpdateUserPasswordAuthData, which has its own
            // Request/Response pair and URI.
            d.Add("UpdateUser", new ApiMethodProcessInfo
            {
                Name = "UpdateUser",
                RelativeUri = "api/update/user",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UpdateUserRequest),
                OutputDataType = typeof(UpdateUserResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The request and response types are UpdateUserPasswordAuthData ones. The creator
            // table also registers AmPasswordAuthData, which no entry uses directly as input or
            // output.
            d.Add("UpdateUserPasswordAuthData", new ApiMethodProcessInfo
            {
                Name = "UpdateUserPasswordAuthData",
                RelativeUri = "api/update/userPasswordAuthData",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UpdateUserPasswordAuthDataRequest),
                OutputDataType = typeof(UpdateUserPasswordAuthDataResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // Renaming users follows the same Object, empty-key shape as RenameDomain and
            // RenameGroup.
            d.Add("RenameUser", new ApiMethodProcessInfo
            {
                Name = "RenameUser",
                RelativeUri = "api/rename/user",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(RenameUserRequest),
                OutputDataType = typeof(RenameUserResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The block/unblock pair is symmetric. The creator table also registers
            // AmUserBlockState for user block data.
            d.Add("BlockUser", new ApiMethodProcessInfo
            {
                Name = "BlockUser",
                RelativeUri = "api/block/user",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(BlockUserRequest),
                OutputDataType = typeof(BlockUserResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This mirrors BlockUser, and its URI differs only in the "unblock" verb segment.
            d.Add("UnblockUser", new ApiMethodProcessInfo
            {
                Name = "UnblockUser",
                RelativeUri = "api/unblock/user",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UnblockUserRequest),
                OutputDataType = typeof(UnblockUserResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is the user counterpart of the domain and group virtual deletes, with its own
            // types.
            d.Add("DeleteUserVirtually", new ApiMethodProcessInfo
            {
                Name = "DeleteUserVirtually",
                RelativeUri = "api/delete/userVirtually",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(DeleteUserVirtuallyRequest),
                OutputDataType = typeof(DeleteUserVirtuallyResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The table does not tie this entry to DeleteUserVirtually. The pairing exists only in
            // their names.
            d.Add("UndeleteUser", new ApiMethodProcessInfo
            {
                Name = "UndeleteUser",
                RelativeUri = "api/undelete/user",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(UndeleteUserRequest),
                OutputDataType = typeof(UndeleteUserResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // This is the third deletion variant, with URI noun "userPhysically".
            d.Add("DeleteUserPhysically", new ApiMethodProcessInfo
            {
                Name = "DeleteUserPhysically",
                RelativeUri = "api/delete/userPhysically",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(DeleteUserPhysicallyRequest),
                OutputDataType = typeof(DeleteUserPhysicallyResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // Its Request/Response pair is distinct from CreateUser's, even though both produce a
            // user.
            d.Add("CloneUser", new ApiMethodProcessInfo
            {
                Name = "CloneUser",
                RelativeUri = "api/clone/user",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(CloneUserRequest),
                OutputDataType = typeof(CloneUserResponse),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The input and output types come from the RALROVO.Service.Shared.Rest.V3 namespace
            // imported at the top, not from this namespace's Request/Response naming. The creator
            // and converter tables name them fully qualified.
            d.Add("Ping", new ApiMethodProcessInfo
            {
                Name = "Ping",
                RelativeUri = "api/ping",
                HttpMethod = "POST",
                ResponseKind = ApiMethodResponseKind.Object,
                InputDataType = typeof(PingInputV3Stj),
                OutputDataType = typeof(PingOutputV3Stj),
                OutputKey = new System.Collections.Generic.HashSet<string>()
            });

            // The dictionary is only published through the static field after every Add has
            // succeeded. Until then, no other code holds a reference to it.
            return d;
        }
 
        /// <summary>
        /// Each value is a lambda that runs new on every call. The key is always the class's simple
        /// name, matching the names used for input and output types in ApiMethodInfo. The table
        /// also contains classes that no method entry names directly, such as AmDomainBlockState,
        /// AmPasswordAuthPolicy and AmMemberPermissionToSet, so it can build those model types by
        /// name too.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, Func<IStjSerializable>> CreateApiModelClassCreators()
        {
            // Add throws on a duplicate key here as well. A type shared by several methods, such
            // as ResetPasswordPhase1Response, must therefore be registered only once.
            var d = new System.Collections.Generic.Dictionary<string, Func<IStjSerializable>>();

            // Each lambda returns its concrete type, which the delegate's return type converts to
            // IStjSerializable. A class that did not implement that interface would fail to
            // compile here rather than at runtime.
            d.Add("DumpDataRequest", () => { return new DumpDataRequest(); });
            d.Add("DumpDataResponse", () => { return new DumpDataResponse(); });
            d.Add("ResetCacheRequest", () => { return new ResetCacheRequest(); });
            d.Add("ResetCacheResponse", () => { return new ResetCacheResponse(); });
            d.Add("ClearCacheRequest", () => { return new ClearCacheRequest(); });
            d.Add("ClearCacheResponse", () => { return new ClearCacheResponse(); });
            d.Add("GetRuntimeVariablesRequest", () => { return new GetRuntimeVariablesRequest(); });
            d.Add("GetRuntimeVariablesResponse", () => { return new GetRuntimeVariablesResponse(); });
            d.Add("SetRuntimeVariablesRequest", () => { return new SetRuntimeVariablesRequest(); });
            d.Add("SetRuntimeVariablesResponse", () => { return new SetRuntimeVariablesResponse(); });
            // AmTokenInfo is the element type of GetTokensInfo's Collection response. Its factory
            // builds one element, not a list.
            d.Add("AmTokenInfo", () => { return new AmTokenInfo(); });
            d.Add("LoginRequest", () => { return new LoginRequest(); });
            d.Add("LoginResponse", () => { return new LoginResponse(); });
            d.Add("LoginImpersonatedRequest", () => { return new LoginImpersonatedRequest(); });
            d.Add("LoginImpersonatedResponse", () => { return new LoginImpersonatedResponse(); });
            d.Add("LogoutRequest", () => { return new LogoutRequest(); });
            d.Add("LogoutResponse", () => { return new LogoutResponse(); });
            d.Add("ImpersonateRequest", () => { return new ImpersonateRequest(); });
            d.Add("ImpersonateResponse", () => { return new ImpersonateResponse(); });
            d.Add("GetTokensInfoRequest", () => { return new GetTokensInfoRequest(); });
            // The ByApp and ByUser requests are registered separately, while the response below
            // them is registered once for both methods.
            d.Add("ResetPasswordPhase1ByAppRequest", () => { return new ResetPasswordPhase1ByAppRequest(); });
            d.Add("ResetPasswordPhase1ByUserRequest", () => { return new ResetPasswordPhase1ByUserRequest(); });
            // This is the single registration of the response shared by both phase-1 reset
            // entries. Adding it again would throw during type initialization.
            d.Add("ResetPasswordPhase1Response", () => { return new ResetPasswordPhase1Response(); });
            d.Add("ResetPasswordPhase2Request", () => { return new ResetPasswordPhase2Request(); });
            d.Add("ResetPasswordPhase2Response", () => { return new ResetPasswordPhase2Response(); });
            d.Add("InvalidateUserTokensRequest", () => { return new InvalidateUserTokensRequest(); });
            d.Add("InvalidateUserTokensResponse", () => { return new InvalidateUserTokensResponse(); });
            d.Add("AmUserDevice", () => { return new AmUserDevice(); });
            d.Add("GetAllDevicesRequest", () => { return new GetAllDevicesRequest(); });
            d.Add("GetUserDevicesRequest", () => { return new GetUserDevicesRequest(); });
            d.Add("CreateUserDeviceRequest", () => { return new CreateUserDeviceRequest(); });
            d.Add("CreateUserDeviceResponse", () => { return new CreateUserDeviceResponse(); });
            d.Add("UpdateUserDeviceRequest", () => { return new UpdateUserDeviceRequest(); });
            d.Add("UpdateUserDeviceResponse", () => { return new UpdateUserDeviceResponse(); });
            d.Add("DeleteUserDeviceRequest", () => { return new DeleteUserDeviceRequest(); });
            d.Add("DeleteUserDeviceResponse", () => { return new DeleteUserDeviceResponse(); });
            // AmDomainBase and AmDomain are registered under separate keys, because
            // GetDefaultDomain outputs the former and GetDomain and GetDomains the latter.
            d.Add("AmDomainBase", () => { return new AmDomainBase(); });
            d.Add("AmDomain", () => { return new AmDomain(); });
            // From here to AmDomainPrefixes, the classes are not named as input or output by any
            // method entry. They are reachable through this table by name but have no entry in the
            // converter array.
            d.Add("AmDomainBlockState", () => { return new AmDomainBlockState(); });
            d.Add("AmAuthPolicy", () => { return new AmAuthPolicy(); });
            d.Add("AmPasswordAuthPolicy", () => { return new AmPasswordAuthPolicy(); });
            d.Add("AmDomainLimitation", () => { return new AmDomainLimitation(); });
            // This is a separate class from AmDomainLimitation above. The two keys differ only by
            // the "ToSet" suffix, and each builds its own type.
            d.Add("AmDomainLimitationToSet", () => { return new AmDomainLimitationToSet(); });
            d.Add("AmDomainAdminForRegistrationPhase1", () => { return new AmDomainAdminForRegistrationPhase1(); });
            d.Add("AmDomainAdminForRegistrationPhase2", () => { return new AmDomainAdminForRegistrationPhase2(); });
            d.Add("AmDomainPrefixes", () => { return new AmDomainPrefixes(); });
            d.Add("GetDomainRequest", () => { return new GetDomainRequest(); });
            d.Add("GetDomainsRequest", () => { return new GetDomainsRequest(); });
            d.Add("GetDefaultDomainRequest", () => { return new GetDefaultDomainRequest(); });
            d.Add("CreateDomainRequest", () => { return new CreateDomainRequest(); });
            d.Add("CreateDomainResponse", () => { return new CreateDomainResponse(); });
            d.Add("RegisterDomainPhase1Request", () => { return new RegisterDomainPhase1Request(); });
            d.Add("RegisterDomainPhase1Response", () => { return new RegisterDomainPhase1Response(); });
            d.Add("GetDomainPolicyRequest", () => { return new GetDomainPolicyRequest(); });
            d.Add("RegisterDomainPhase2Request", () => { return new RegisterDomainPhase2Request(); });
            d.Add("RegisterDomainPhase2Response", () => { return new RegisterDomainPhase2Response(); });
            d.Add("UpdateDomainRequest", () => { return new UpdateDomainRequest(); });
            d.Add("UpdateDomainResponse", () => { return new UpdateDomainResponse(); });
            d.Add("UpdateDomainAuthPolicyRequest", () => { return new UpdateDomainAuthPolicyRequest(); });
            d.Add("UpdateDomainAuthPolicyResponse", () => { return new UpdateDomainAuthPolicyResponse(); });
            d.Add("RenameDomainRequest", () => { return new RenameDomainRequest(); });
            d.Add("RenameDomainResponse", () => { return new RenameDomainResponse(); });
            d.Add("BlockDomainRequest", () => { return new BlockDomainRequest(); });
            d.Add("BlockDomainResponse", () => { return new BlockDomainResponse(); });
            d.Add("UnblockDomainRequest", () => { return new UnblockDomainRequest(); });
            d.Add("UnblockDomainResponse", () => { return new UnblockDomainResponse(); });
            d.Add("DeleteDomainVirtuallyRequest", () => { return new DeleteDomainVirtuallyRequest(); });
            d.Add("DeleteDomainVirtuallyResponse", () => { return new DeleteDomainVirtuallyResponse(); });
            d.Add("UndeleteDomainRequest", () => { return new UndeleteDomainRequest(); });
            d.Add("UndeleteDomainResponse", () => { return new UndeleteDomainResponse(); });
            d.Add("DeleteDomainPhysicallyRequest", () => { return new DeleteDomainPhysicallyRequest(); });
            d.Add("DeleteDomainPhysicallyResponse", () => { return new DeleteDomainPhysicallyResponse(); });
            d.Add("GetDomainPrefixesRequest", () => { return new GetDomainPrefixesRequest(); });
            d.Add("GetDomainPrefixesResponse", () => { return new GetDomainPrefixesResponse(); });
            d.Add("UpdateDomainPrefixesRequest", () => { return new UpdateDomainPrefixesRequest(); });
            d.Add("UpdateDomainPrefixesResponse", () => { return new UpdateDomainPrefixesResponse(); });
            // AmGroupBase is the element type of GetAllImplicitGroups, and AmGroup that of the
            // other group reads. Both need creators.
            d.Add("AmGroupBase", () => { return new AmGroupBase(); });
            d.Add("AmGroup", () => { return new AmGroup(); });
            d.Add("GetGroupRequest", () => { return new GetGroupRequest(); });
            d.Add("GetDomainGroupsRequest", () => { return new GetDomainGroupsRequest(); });
            d.Add("GetAllGroupsRequest", () => { return new GetAllGroupsRequest(); });
            d.Add("GetAllImplicitGroupsRequest", () => { return new GetAllImplicitGroupsRequest(); });
            d.Add("CreateGroupRequest", () => { return new CreateGroupRequest(); });
            d.Add("CreateGroupResponse", () => { return new CreateGroupResponse(); });
            d.Add("UpdateGroupRequest", () => { return new UpdateGroupRequest(); });
            d.Add("UpdateGroupResponse", () => { return new UpdateGroupResponse(); });
            d.Add("RenameGroupRequest", () => { return new RenameGroupRequest(); });
            d.Add("RenameGroupResponse", () => { return new RenameGroupResponse(); });
            d.Add("DeleteGroupVirtuallyRequest", () => { return new DeleteGroupVirtuallyRequest(); });
            d.Add("DeleteGroupVirtuallyResponse", () => { return new DeleteGroupVirtuallyResponse(); });
            d.Add("UndeleteGroupRequest", () => { return new UndeleteGroupRequest(); });
            d.Add("UndeleteGroupResponse", () => { return new UndeleteGroupResponse(); });
            d.Add("DeleteGroupPhysicallyRequest", () => { return new DeleteGroupPhysicallyRequest(); });
            d.Add("DeleteGroupPhysicallyResponse", () => { return new DeleteGroupPhysicallyResponse(); });
            // The permission model types are registered before their request types. Position in
            // this method has no effect on lookups.
            d.Add("AmPermission", () => { return new AmPermission(); });
            d.Add("AmMemberPermission", () => { return new AmMemberPermission(); });
            // AmMemberPermissionToSet is named by no method entry as input or output. It is only
            // reachable by name here.
            d.Add("AmMemberPermissionToSet", () => { return new AmMemberPermissionToSet(); });
            d.Add("AmEffectivePermissionsForDomain", () => { return new AmEffectivePermissionsForDomain(); });
            d.Add("GetPermissionListRequest", () => { return new GetPermissionListRequest(); });
            d.Add("GetMemberPermissionsRequest", () => { return new GetMemberPermissionsRequest(); });
            d.Add("SetMemberPermissionsRequest", () => { return new SetMemberPermissionsRequest(); });
            d.Add("SetMemberPermissionsResponse", () => { return new SetMemberPermissionsResponse(); });
            d.Add("GetEffectivePermissionsRequest", () => { return new GetEffectivePermissionsRequest(); });
            d.Add("AmAppPermission", () => { return new AmAppPermission(); });
            d.Add("AmAppPermissionCondition", () => { return new AmAppPermissionCondition(); });
            // AmTheMemberAppPermissions and AmMemberAppPermissions on the next line are different
            // classes. Only the latter is GetMemberAppPermissions' output type.
            d.Add("AmTheMemberAppPermissions", () => { return new AmTheMemberAppPermissions(); });
            d.Add("AmMemberAppPermissions", () => { return new AmMemberAppPermissions(); });
            d.Add("AmMemberAppPermissionToSet", () => { return new AmMemberAppPermissionToSet(); });
            d.Add("GetAppPermissionListRequest", () => { return new GetAppPermissionListRequest(); });
            d.Add("GetMemberAppPermissionsRequest", () => { return new GetMemberAppPermissionsRequest(); });
            d.Add("SetMemberAppPermissionsRequest", () => { return new SetMemberAppPermissionsRequest(); });
            d.Add("SetMemberAppPermissionsResponse", () => { return new SetMemberAppPermissionsResponse(); });
            d.Add("AmMemberRelation", () => { return new AmMemberRelation(); });
            d.Add("GetMembershipRequest", () => { return new GetMembershipRequest(); });
            d.Add("AddMemberToGroupRequest", () => { return new AddMemberToGroupRequest(); });
            d.Add("AddMemberToGroupByFullnameRequest", () => { return new AddMemberToGroupByFullnameRequest(); });
            // This single registration serves both AddMemberToGroup and
            // AddMemberToGroupByFullname, which share this response type.
            d.Add("AddMemberToGroupResponse", () => { return new AddMemberToGroupResponse(); });
            d.Add("RemoveMemberFromGroupRequest", () => { return new RemoveMemberFromGroupRequest(); });
            d.Add("RemoveMemberFromGroupResponse", () => { return new RemoveMemberFromGroupResponse(); });
            d.Add("AddMemberToDomainRequest", () => { return new AddMemberToDomainRequest(); });
            d.Add("AddMemberToDomainResponse", () => { return new AddMemberToDomainResponse(); });
            d.Add("RemoveMemberFromDomainRequest", () => { return new RemoveMemberFromDomainRequest(); });
            d.Add("RemoveMemberFromDomainResponse", () => { return new RemoveMemberFromDomainResponse(); });
            d.Add("ChangeMemberNativeDomainRequest", () => { return new ChangeMemberNativeDomainRequest(); });
            d.Add("ChangeMemberNativeDomainResponse", () => { return new ChangeMemberNativeDomainResponse(); });
            d.Add("ChangeDomainParentDomainRequest", () => { return new ChangeDomainParentDomainRequest(); });
            d.Add("ChangeDomainParentDomainResponse", () => { return new ChangeDomainParentDomainResponse(); });
            // AmUserBase is not used as a method output. Only AmUser is, in GetUser,
            // GetUserByFullname, GetDomainUsers and GetAllUsers.
            d.Add("AmUserBase", () => { return new AmUserBase(); });
            d.Add("AmUser", () => { return new AmUser(); });
            d.Add("AmUserBlockState", () => { return new AmUserBlockState(); });
            // The Read and Write auth classes, plain and password variants, are four separate
            // keys. None is named as a method input or output here.
            d.Add("AmAuthRead", () => { return new AmAuthRead(); });
            d.Add("AmAuthWrite", () => { return new AmAuthWrite(); });
            d.Add("AmPasswordAuthRead", () => { return new AmPasswordAuthRead(); });
            d.Add("AmPasswordAuthWrite", () => { return new AmPasswordAuthWrite(); });
            d.Add("AmPasswordAuthData", () => { return new AmPasswordAuthData(); });
            d.Add("GetUserRequest", () => { return new GetUserRequest(); });
            d.Add("GetUserByFullnameRequest", () => { return new GetUserByFullnameRequest(); });
            d.Add("GetDomainUsersRequest", () => { return new GetDomainUsersRequest(); });
            d.Add("GetAllUsersRequest", () => { return new GetAllUsersRequest(); });
            d.Add("CreateUserRequest", () => { return new CreateUserRequest(); });
            d.Add("CreateUserResponse", () => { return new CreateUserResponse(); });
            // This pair is added before UpdateUserRequest, the reverse of the method table's
            // order. That has no effect, since dictionary lookups do not depend on insertion
            // order.
            d.Add("UpdateUserPasswordAuthDataRequest", () => { return new UpdateUserPasswordAuthDataRequest(); });
            d.Add("UpdateUserPasswordAuthDataResponse", () => { return new UpdateUserPasswordAuthDataResponse(); });
            d.Add("UpdateUserRequest", () => { return new UpdateUserRequest(); });
            d.Add("UpdateUserResponse", () => { return new UpdateUserResponse(); });
            d.Add("RenameUserRequest", () => { return new RenameUserRequest(); });
            d.Add("RenameUserResponse", () => { return new RenameUserResponse(); });
            d.Add("BlockUserRequest", () => { return new BlockUserRequest(); });
            d.Add("BlockUserResponse", () => { return new BlockUserResponse(); });
            d.Add("UnblockUserRequest", () => { return new UnblockUserRequest(); });
            d.Add("UnblockUserResponse", () => { return new UnblockUserResponse(); });
            d.Add("DeleteUserVirtuallyRequest", () => { return new DeleteUserVirtuallyRequest(); });
            d.Add("DeleteUserVirtuallyResponse", () => { return new DeleteUserVirtuallyResponse(); });
            d.Add("UndeleteUserRequest", () => { return new UndeleteUserRequest(); });
            d.Add("UndeleteUserResponse", () => { return new UndeleteUserResponse(); });
            d.Add("DeleteUserPhysicallyRequest", () => { return new DeleteUserPhysicallyRequest(); });
            d.Add("DeleteUserPhysicallyResponse", () => { return new DeleteUserPhysicallyResponse(); });
            d.Add("CloneUserRequest", () => { return new CloneUserRequest(); });
            d.Add("CloneUserResponse", () => { return new CloneUserResponse(); });
            // The fully qualified name pins both Ping factories to the
            // RALROVO.Service.Shared.Rest.V3 namespace, which is also imported by the using
            // directive at the top. The keys remain the simple names, to match the types in the
            // Ping method entry.
            d.Add("PingInputV3Stj", () => { return new RALROVO.Service.Shared.Rest.V3.PingInputV3Stj(); });
            d.Add("PingOutputV3Stj", () => { return new RALROVO.Service.Shared.Rest.V3.PingOutputV3Stj(); });
            // The finished dictionary is published only after every Add has run without a
            // duplicate.
            return d;
        }

        /// <summary>
        /// Each key equals the simple name of its type, which keeps the inversion in
        /// ApiModelEnumAliases one-to-one. For example, "AmLimitationType" maps to
        /// typeof(AmLimitationType) and back.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, Type> CreateApiModelEnumTypes()
        {
            // A duplicate name would throw here. A duplicate Type under a different name would
            // pass here but then make the ToDictionary in ApiModelEnumAliases throw.
            var d = new System.Collections.Generic.Dictionary<string, Type>();

            // None of these types has a factory in ApiModelClassCreators or a converter in the
            // converter array. They are reachable only through this table and its inverse.
            d.Add("AmEngineStatus", typeof(AmEngineStatus));
            d.Add("AmDumpMode", typeof(AmDumpMode));
            d.Add("AmMemberType", typeof(AmMemberType));
            d.Add("AmExtendedMemberType", typeof(AmExtendedMemberType));
            d.Add("AmRelationType", typeof(AmRelationType));
            d.Add("AmPermissionValue", typeof(AmPermissionValue));
            d.Add("AmPermissionSection", typeof(AmPermissionSection));
            d.Add("AmEffectivePermissionValue", typeof(AmEffectivePermissionValue));
            d.Add("AmEffectivePermission", typeof(AmEffectivePermission));
            d.Add("AmEffectiveSystemPermission", typeof(AmEffectiveSystemPermission));
            d.Add("AmDomainState", typeof(AmDomainState));
            d.Add("AmGroupState", typeof(AmGroupState));
            d.Add("AmUserState", typeof(AmUserState));
            d.Add("AmLinkCodeType", typeof(AmLinkCodeType));
            // Domain and user block reasons are separate types under separate keys. Neither name
            // can stand in for the other in a lookup.
            d.Add("AmDomainBlockReasons", typeof(AmDomainBlockReasons));
            d.Add("AmUserBlockReasons", typeof(AmUserBlockReasons));
            d.Add("AmPasswordAuthPolicyRequirements", typeof(AmPasswordAuthPolicyRequirements));
            d.Add("AmLimitationType", typeof(AmLimitationType));
            // The returned dictionary is immediately inverted by the ApiModelEnumAliases
            // initializer, which runs after this field's initializer.
            return d;
        }

        /// <summary>
        /// Each call would build new converter instances. It is called once, from the
        /// CallerSerializationConverters initializer, so a single array is shared.
        /// </summary>
        private static JsonConverter[] CreateCallerSerializationConverters()
        {
            // Each method contributes an Object converter for its request type and, for its
            // output, an Object converter if ResponseKind is Object or a Collection converter for
            // the element type if it is Collection. Types shared by several methods, like AmDomain
            // for Object or AddMemberToGroupResponse, appear once per converter kind. If this
            // array is placed in System.Text.Json options, the serializer uses the first converter
            // whose CanConvert accepts a type, so order matters where two might.
            // SequenceResponseDataConverter is the only non-generic entry, and enum types get no
            // converter here.
            return new JsonConverter[]
            {
                new StjConverter_Object<DumpDataRequest>(),
                new StjConverter_Object<DumpDataResponse>(),
                new StjConverter_Object<ResetCacheRequest>(),
                new StjConverter_Object<ResetCacheResponse>(),
                new StjConverter_Object<ClearCacheRequest>(),
                new StjConverter_Object<ClearCacheResponse>(),
                new StjConverter_Object<GetRuntimeVariablesRequest>(),
                new StjConverter_Object<GetRuntimeVariablesResponse>(),
                new StjConverter_Object<SetRuntimeVariablesRequest>(),
                new StjConverter_Object<SetRuntimeVariablesResponse>(),
                new StjConverter_Object<LoginRequest>(),
                new StjConverter_Object<LoginResponse>(),
                new StjConverter_Object<LoginImpersonatedRequest>(),
                new StjConverter_Object<LoginImpersonatedResponse>(),
                new StjConverter_Object<LogoutRequest>(),
                new StjConverter_Object<LogoutResponse>(),
                new StjConverter_Object<ImpersonateRequest>(),
                new StjConverter_Object<ImpersonateResponse>(),
                new StjConverter_Object<GetTokensInfoRequest>(),
                new StjConverter_Collection<AmTokenInfo>(),
                new StjConverter_Object<InvalidateUserTokensRequest>(),
                new StjConverter_Object<InvalidateUserTokensResponse>(),
                new StjConverter_Object<ResetPasswordPhase1ByUserRequest>(),
                new StjConverter_Object<ResetPasswordPhase1Response>(),
                new StjConverter_Object<ResetPasswordPhase1ByAppRequest>(),
                new StjConverter_Object<ResetPasswordPhase2Request>(),
                new StjConverter_Object<ResetPasswordPhase2Response>(),
                new StjConverter_Object<GetAllDevicesRequest>(),
                new StjConverter_Collection<AmUserDevice>(),
                new StjConverter_Object<GetUserDevicesRequest>(),
                new StjConverter_Object<CreateUserDeviceRequest>(),
                new StjConverter_Object<CreateUserDeviceResponse>(),
                new StjConverter_Object<UpdateUserDeviceRequest>(),
                new StjConverter_Object<UpdateUserDeviceResponse>(),
                new StjConverter_Object<DeleteUserDeviceRequest>(),
                new StjConverter_Object<DeleteUserDeviceResponse>(),
                new StjConverter_Object<GetDomainRequest>(),
                new StjConverter_Object<AmDomain>(),
                new StjConverter_Object<GetDomainsRequest>(),
                new StjConverter_Collection<AmDomain>(),
                new StjConverter_Object<GetDefaultDomainRequest>(),
                new StjConverter_Object<AmDomainBase>(),
                new StjConverter_Object<CreateDomainRequest>(),
                new StjConverter_Object<CreateDomainResponse>(),
                new StjConverter_Object<RegisterDomainPhase1Request>(),
                new StjConverter_Object<RegisterDomainPhase1Response>(),
                new StjConverter_Object<GetDomainPolicyRequest>(),
                new StjConverter_Object<AmAuthPolicy>(),
                new StjConverter_Object<RegisterDomainPhase2Request>(),
                new StjConverter_Object<RegisterDomainPhase2Response>(),
                new StjConverter_Object<UpdateDomainRequest>(),
                new StjConverter_Object<UpdateDomainResponse>(),
                new StjConverter_Object<UpdateDomainAuthPolicyRequest>(),
                new StjConverter_Object<UpdateDomainAuthPolicyResponse>(),
                new StjConverter_Object<RenameDomainRequest>(),
                new StjConverter_Object<RenameDomainResponse>(),
                new StjConverter_Object<BlockDomainRequest>(),
                new StjConverter_Object<BlockDomainResponse>(),
                new StjConverter_Object<UnblockDomainRequest>(),
                new StjConverter_Object<UnblockDomainResponse>(),
                new StjConverter_Object<DeleteDomainVirtuallyRequest>(),
                new StjConverter_Object<DeleteDomainVirtuallyResponse>(),
                new StjConverter_Object<UndeleteDomainRequest>(),
                new StjConverter_Object<UndeleteDomainResponse>(),
                new StjConverter_Object<DeleteDomainPhysicallyRequest>(),
                new StjConverter_Object<DeleteDomainPhysicallyResponse>(),
                new StjConverter_Object<GetDomainPrefixesRequest>(),
                new StjConverter_Object<GetDomainPrefixesResponse>(),
                new StjConverter_Object<UpdateDomainPrefixesRequest>(),
                new StjConverter_Object<UpdateDomainPrefixesResponse>(),
                new StjConverter_Object<GetGroupRequest>(),
                new StjConverter_Object<AmGroup>(),
                new StjConverter_Object<GetDomainGroupsRequest>(),
                new StjConverter_Collection<AmGroup>(),
                new StjConverter_Object<GetAllGroupsRequest>(),
                new StjConverter_Object<GetAllImplicitGroupsRequest>(),
                new StjConverter_Collection<AmGroupBase>(),
                new StjConverter_Object<CreateGroupRequest>(),
                new StjConverter_Object<CreateGroupResponse>(),
                new StjConverter_Object<UpdateGroupRequest>(),
                new StjConverter_Object<UpdateGroupResponse>(),
                new StjConverter_Object<RenameGroupRequest>(),
                new StjConverter_Object<RenameGroupResponse>(),
                new StjConverter_Object<DeleteGroupVirtuallyRequest>(),
                new StjConverter_Object<DeleteGroupVirtuallyResponse>(),
                new StjConverter_Object<UndeleteGroupRequest>(),
                new StjConverter_Object<UndeleteGroupResponse>(),
                new StjConverter_Object<DeleteGroupPhysicallyRequest>(),
                new StjConverter_Object<DeleteGroupPhysicallyResponse>(),
                new StjConverter_Object<GetPermissionListRequest>(),
                new StjConverter_Collection<AmPermission>(),
                new StjConverter_Object<GetMemberPermissionsRequest>(),
                new StjConverter_Collection<AmMemberPermission>(),
                new StjConverter_Object<SetMemberPermissionsRequest>(),
                new StjConverter_Object<SetMemberPermissionsResponse>(),
                new StjConverter_Object<GetEffectivePermissionsRequest>(),
                new StjConverter_Collection<AmEffectivePermissionsForDomain>(),
                new StjConverter_Object<GetAppPermissionListRequest>(),
                new StjConverter_Collection<AmAppPermission>(),
                new StjConverter_Object<GetMemberAppPermissionsRequest>(),
                new StjConverter_Collection<AmMemberAppPermissions>(),
                new StjConverter_Object<SetMemberAppPermissionsRequest>(),
                new StjConverter_Object<SetMemberAppPermissionsResponse>(),
                new StjConverter_Object<GetMembershipRequest>(),
                new StjConverter_Collection<AmMemberRelation>(),
                new StjConverter_Object<AddMemberToGroupRequest>(),
                new StjConverter_Object<AddMemberToGroupResponse>(),
                new StjConverter_Object<AddMemberToGroupByFullnameRequest>(),
                new StjConverter_Object<RemoveMemberFromGroupRequest>(),
                new StjConverter_Object<RemoveMemberFromGroupResponse>(),
                new StjConverter_Object<AddMemberToDomainRequest>(),
                new StjConverter_Object<AddMemberToDomainResponse>(),
                new StjConverter_Object<RemoveMemberFromDomainRequest>(),
                new StjConverter_Object<RemoveMemberFromDomainResponse>(),
                new StjConverter_Object<ChangeMemberNativeDomainRequest>(),
                new StjConverter_Object<ChangeMemberNativeDomainResponse>(),
                new StjConverter_Object<ChangeDomainParentDomainRequest>(),
                new StjConverter_Object<ChangeDomainParentDomainResponse>(),
                new StjConverter_Object<GetUserRequest>(),
                new StjConverter_Object<AmUser>(),
                new StjConverter_Object<GetUserByFullnameRequest>(),
                new StjConverter_Object<GetDomainUsersRequest>(),
                new StjConverter_Collection<AmUser>(),
                new StjConverter_Object<GetAllUsersRequest>(),
                new StjConverter_Object<CreateUserRequest>(),
                new StjConverter_Object<CreateUserResponse>(),
                new StjConverter_Object<UpdateUserRequest>(),
                new StjConverter_Object<UpdateUserResponse>(),
                new StjConverter_Object<UpdateUserPasswordAuthDataRequest>(),
                new StjConverter_Object<UpdateUserPasswordAuthDataResponse>(),
                new StjConverter_Object<RenameUserRequest>(),
                new StjConverter_Object<RenameUserResponse>(),
                new StjConverter_Object<BlockUserRequest>(),
                new StjConverter_Object<BlockUserResponse>(),
                new StjConverter_Object<UnblockUserRequest>(),
                new StjConverter_Object<UnblockUserResponse>(),
                new StjConverter_Object<DeleteUserVirtuallyRequest>(),
                new StjConverter_Object<DeleteUserVirtuallyResponse>(),
                new StjConverter_Object<UndeleteUserRequest>(),
                new StjConverter_Object<UndeleteUserResponse>(),
                new StjConverter_Object<DeleteUserPhysicallyRequest>(),
                new StjConverter_Object<DeleteUserPhysicallyResponse>(),
                new StjConverter_Object<CloneUserRequest>(),
                new StjConverter_Object<CloneUserResponse>(),
                new StjConverter_Object<RALROVO.Service.Shared.Rest.V3.PingInputV3Stj>(),
                new StjConverter_Object<RALROVO.Service.Shared.Rest.V3.PingOutputV3Stj>(),
                new SequenceResponseDataConverter(),
            };
        }                                 
    }
}
