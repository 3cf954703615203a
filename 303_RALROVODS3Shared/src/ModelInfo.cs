/*
 * Keeps a name-keyed registry of API model types for STJ serialization. The static constructor
 * builds all three tables once, before the first access to any member. ClassCreators turns a
 * type-name string into a factory for a new, empty IStjSerializable model. EnumTypes turns a name
 * into a registered enum Type, and EnumAliases is the same table inverted, so EnumAliases must be
 * built after EnumTypes and from it. A model or enum that is not listed here cannot be resolved by
 * name, so new wire types must be added to the matching table.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared;

/// <summary>
/// Every member is static and the tables are filled during type initialization. If a builder or the
/// inversion throws, the runtime reports a TypeInitializationException on the first access and on
/// every later access too, so any mistake in these tables breaks all use of the class, not just one
/// lookup.
/// </summary>
public static class ModelInfo
{
    /// <summary>
    /// Maps a model name to a parameterless factory, typed as IStjSerializable so callers can keep
    /// one table for all models. Each call to a delegate constructs a fresh instance, so callers
    /// never share a model object through this table. For example, ClassCreators["LoginRequest"]()
    /// returns a new LoginRequest that the caller casts or fills as needed. The string keys use the
    /// default comparer, so lookups are ordinal and case-sensitive. An unknown name makes the
    /// indexer throw KeyNotFoundException, while TryGetValue returns false instead.
    /// </summary>
    public static readonly Dictionary<string, Func<IStjSerializable>> ClassCreators;

    /// <summary>
    /// Maps an enum name to its Type, for example "AmUserState" to typeof(AmUserState). The field
    /// is readonly, which only stops the reference from being reassigned; the dictionary itself can
    /// still be changed with Add or Remove. Any such change would not reach EnumAliases, which was
    /// copied from this table when the class was initialized.
    /// </summary>
    public static readonly Dictionary<string, Type> EnumTypes;

    /// <summary>
    /// Reverse of EnumTypes, so a Type can be turned back into the name it is registered under. For
    /// example, EnumAliases[typeof(AmUserState)] yields "AmUserState". Keys are compared by Type
    /// equality, so only the exact registered types resolve. A type that is not in EnumTypes, such
    /// as an unlisted enum, throws KeyNotFoundException on the indexer and returns false from
    /// TryGetValue.
    /// </summary>
    public static readonly Dictionary<Type, string> EnumAliases;

    /// <summary>
    /// The runtime runs this once, before the first use of any member, so readers never see the
    /// fields in a half-built state. Its order of steps matters: EnumAliases is derived from
    /// EnumTypes, so EnumTypes must be assigned first.
    /// </summary>
    static ModelInfo()
    {
        // Built independently of the enum tables, so its place in the sequence does not matter. It
        // only has to finish before any caller reads ClassCreators.
        ClassCreators = GetApiModelClassCreators();
        // Must run before the next line. Until this assignment EnumTypes is still null, and
        // ToDictionary would throw on a null source, which would fail the whole type
        // initialization.
        EnumTypes = GetApiModelEnumTypes();
        // Swaps each pair's key and value: the Type becomes the key and the name becomes the
        // value. ToDictionary throws ArgumentException on a duplicate key, so registering one Type
        // under two different names in GetApiModelEnumTypes would make initialization fail. Two
        // distinct names for two distinct types invert cleanly, one alias per type.
        EnumAliases = EnumTypes.ToDictionary(o => o.Value, o => o.Key);
    }

    /// <summary>
    /// Returns a new dictionary on each call, and within this class it is called only from the
    /// static constructor, so the table is built exactly once. Each key is written to match the
    /// simple name of the class its lambda constructs, for example "AmUserDevice" creates
    /// AmUserDevice. Keeping that match is what lets a name read from serialized data select the
    /// right type.
    /// </summary>
    private static Dictionary<string, Func<IStjSerializable>> GetApiModelClassCreators()
    {
        // Uses indexer-assignment initializer syntax, so a repeated key does not throw. The later
        // entry silently replaces the earlier one and the earlier factory is lost, which differs
        // from the Add-based initializer in GetApiModelEnumTypes. When adding an entry, check that
        // its key is not already present, because nothing here will report the clash. Request and
        // response classes appear in pairs for most operations, but some requests, such as
        // GetTokensInfoRequest or GetUserRequest, have no response entry listed. A name without an
        // entry here cannot be instantiated through ClassCreators.
        Dictionary<string, Func<IStjSerializable>> res = new()
        {
            ["PingInputV3Stj"] = () => new PingInputV3Stj(),
            ["PingOutputV3Stj"] = () => new PingOutputV3Stj(),
            ["ClearCacheRequest"] = () => new ClearCacheRequest(),
            ["ClearCacheResponse"] = () => new ClearCacheResponse(),
            ["DumpDataRequest"] = () => new DumpDataRequest(),
            ["DumpDataResponse"] = () => new DumpDataResponse(),
            ["GetRuntimeVariablesRequest"] = () => new GetRuntimeVariablesRequest(),
            ["GetRuntimeVariablesResponse"] = () => new GetRuntimeVariablesResponse(),
            ["ResetCacheRequest"] = () => new ResetCacheRequest(),
            ["ResetCacheResponse"] = () => new ResetCacheResponse(),
            ["SetRuntimeVariablesRequest"] = () => new SetRuntimeVariablesRequest(),
            ["SetRuntimeVariablesResponse"] = () => new SetRuntimeVariablesResponse(),
            ["GetTokensInfoRequest"] = () => new GetTokensInfoRequest(),
            ["InvalidateUserTokensRequest"] = () => new InvalidateUserTokensRequest(),
            ["InvalidateUserTokensResponse"] = () => new InvalidateUserTokensResponse(),
            ["LoginImpersonatedRequest"] = () => new LoginImpersonatedRequest(),
            ["LoginImpersonatedResponse"] = () => new LoginImpersonatedResponse(),
            ["LoginRequest"] = () => new LoginRequest(),
            ["LoginResponse"] = () => new LoginResponse(),
            ["LogoutRequest"] = () => new LogoutRequest(),
            ["LogoutResponse"] = () => new LogoutResponse(),
            ["AmTokenAndUserActivity"] = () => new AmTokenAndUserActivity(),
            ["AmTokenInfo"] = () => new AmTokenInfo(),
            ["ProlongateTokenValidityRequest"] = () => new ProlongateTokenValidityRequest(),
            ["ProlongateTokenValidityResponse"] = () => new ProlongateTokenValidityResponse(),
            ["ResetPasswordPhase1ByAppRequest"] = () => new ResetPasswordPhase1ByAppRequest(),
            ["ResetPasswordPhase1ByUserRequest"] = () => new ResetPasswordPhase1ByUserRequest(),
            ["ResetPasswordPhase1Response"] = () => new ResetPasswordPhase1Response(),
            ["ResetPasswordPhase2Request"] = () => new ResetPasswordPhase2Request(),
            ["ResetPasswordPhase2Response"] = () => new ResetPasswordPhase2Response(),
            ["UpdateUserMultiFactorAuthDataRequest"] = () => new UpdateUserMultiFactorAuthDataRequest(),
            ["UpdateUserMultiFactorAuthDataResponse"] = () => new UpdateUserMultiFactorAuthDataResponse(),
            ["UpdateUserPasswordAuthDataRequest"] = () => new UpdateUserPasswordAuthDataRequest(),
            ["UpdateUserPasswordAuthDataResponse"] = () => new UpdateUserPasswordAuthDataResponse(),
            ["CreateUserDeviceRequest"] = () => new CreateUserDeviceRequest(),
            ["CreateUserDeviceResponse"] = () => new CreateUserDeviceResponse(),
            ["DeleteUserDeviceRequest"] = () => new DeleteUserDeviceRequest(),
            ["DeleteUserDeviceResponse"] = () => new DeleteUserDeviceResponse(),
            ["GetAllDevicesRequest"] = () => new GetAllDevicesRequest(),
            ["GetUserDevicesRequest"] = () => new GetUserDevicesRequest(),
            ["AmUserDevice"] = () => new AmUserDevice(),
            ["UpdateUserDeviceRequest"] = () => new UpdateUserDeviceRequest(),
            ["UpdateUserDeviceResponse"] = () => new UpdateUserDeviceResponse(),
            ["BlockDomainRequest"] = () => new BlockDomainRequest(),
            ["BlockDomainResponse"] = () => new BlockDomainResponse(),
            ["CreateDomainRequest"] = () => new CreateDomainRequest(),
            ["CreateDomainResponse"] = () => new CreateDomainResponse(),
            ["DeleteDomainPhysicallyRequest"] = () => new DeleteDomainPhysicallyRequest(),
            ["DeleteDomainPhysicallyResponse"] = () => new DeleteDomainPhysicallyResponse(),
            ["DeleteDomainVirtuallyRequest"] = () => new DeleteDomainVirtuallyRequest(),
            ["DeleteDomainVirtuallyResponse"] = () => new DeleteDomainVirtuallyResponse(),
            ["GetDefaultDomainRequest"] = () => new GetDefaultDomainRequest(),
            ["GetDomainRequest"] = () => new GetDomainRequest(),
            ["AmDomainPrefixes"] = () => new AmDomainPrefixes(),
            ["GetDomainPrefixesRequest"] = () => new GetDomainPrefixesRequest(),
            ["GetDomainPrefixesResponse"] = () => new GetDomainPrefixesResponse(),
            ["GetDomainsRequest"] = () => new GetDomainsRequest(),
            ["GetDomainStatsRequest"] = () => new GetDomainStatsRequest(),
            ["AmAuthPolicy"] = () => new AmAuthPolicy(),
            ["AmDomain"] = () => new AmDomain(),
            ["AmDomainBase"] = () => new AmDomainBase(),
            ["AmDomainBlockState"] = () => new AmDomainBlockState(),
            ["AmDomainLimitation"] = () => new AmDomainLimitation(),
            ["AmDomainLimitationToSet"] = () => new AmDomainLimitationToSet(),
            ["AmDomainStats"] = () => new AmDomainStats(),
            ["AmMultiFactorAuthPolicy"] = () => new AmMultiFactorAuthPolicy(),
            ["AmPasswordAuthPolicy"] = () => new AmPasswordAuthPolicy(),
            ["RegisterDomainPhase1Request"] = () => new RegisterDomainPhase1Request(),
            ["RegisterDomainPhase1Response"] = () => new RegisterDomainPhase1Response(),
            ["GetDomainPolicyRequest"] = () => new GetDomainPolicyRequest(),
            ["RegisterDomainPhase2Request"] = () => new RegisterDomainPhase2Request(),
            ["RegisterDomainPhase2Response"] = () => new RegisterDomainPhase2Response(),
            ["AmDomainAdminForRegistrationPhase1"] = () => new AmDomainAdminForRegistrationPhase1(),
            ["AmDomainAdminForRegistrationPhase2"] = () => new AmDomainAdminForRegistrationPhase2(),
            ["RenameDomainRequest"] = () => new RenameDomainRequest(),
            ["RenameDomainResponse"] = () => new RenameDomainResponse(),
            ["SetDefaultDomainRequest"] = () => new SetDefaultDomainRequest(),
            ["SetDefaultDomainResponse"] = () => new SetDefaultDomainResponse(),
            ["UnblockDomainRequest"] = () => new UnblockDomainRequest(),
            ["UnblockDomainResponse"] = () => new UnblockDomainResponse(),
            ["UndeleteDomainRequest"] = () => new UndeleteDomainRequest(),
            ["UndeleteDomainResponse"] = () => new UndeleteDomainResponse(),
            ["UpdateDomainRequest"] = () => new UpdateDomainRequest(),
            ["UpdateDomainResponse"] = () => new UpdateDomainResponse(),
            ["UpdateDomainAuthPolicyRequest"] = () => new UpdateDomainAuthPolicyRequest(),
            ["UpdateDomainAuthPolicyResponse"] = () => new UpdateDomainAuthPolicyResponse(),
            ["UpdateDomainPrefixesRequest"] = () => new UpdateDomainPrefixesRequest(),
            ["UpdateDomainPrefixesResponse"] = () => new UpdateDomainPrefixesResponse(),
            ["CreateGroupRequest"] = () => new CreateGroupRequest(),
            ["CreateGroupResponse"] = () => new CreateGroupResponse(),
            ["DeleteGroupPhysicallyRequest"] = () => new DeleteGroupPhysicallyRequest(),
            ["DeleteGroupPhysicallyResponse"] = () => new DeleteGroupPhysicallyResponse(),
            ["DeleteGroupVirtuallyRequest"] = () => new DeleteGroupVirtuallyRequest(),
            ["DeleteGroupVirtuallyResponse"] = () => new DeleteGroupVirtuallyResponse(),
            ["GetAllGroupsRequest"] = () => new GetAllGroupsRequest(),
            ["GetAllImplicitGroupsRequest"] = () => new GetAllImplicitGroupsRequest(),
            ["GetDomainGroupsRequest"] = () => new GetDomainGroupsRequest(),
            ["GetDomainImplicitGroupsRequest"] = () => new GetDomainImplicitGroupsRequest(),
            ["GetGroupRequest"] = () => new GetGroupRequest(),
            ["AmGroup"] = () => new AmGroup(),
            ["AmGroupBase"] = () => new AmGroupBase(),
            ["RenameGroupRequest"] = () => new RenameGroupRequest(),
            ["RenameGroupResponse"] = () => new RenameGroupResponse(),
            ["UndeleteGroupRequest"] = () => new UndeleteGroupRequest(),
            ["UndeleteGroupResponse"] = () => new UndeleteGroupResponse(),
            ["UpdateGroupRequest"] = () => new UpdateGroupRequest(),
            ["UpdateGroupResponse"] = () => new UpdateGroupResponse(),
            ["GetEffectivePermissionsRequest"] = () => new GetEffectivePermissionsRequest(),
            ["GetMemberPermissionsRequest"] = () => new GetMemberPermissionsRequest(),
            ["GetPermissionListRequest"] = () => new GetPermissionListRequest(),
            ["AmEffectivePermissionsForDomain"] = () => new AmEffectivePermissionsForDomain(),
            ["AmMemberPermission"] = () => new AmMemberPermission(),
            ["AmMemberPermissionToSet"] = () => new AmMemberPermissionToSet(),
            ["AmPermission"] = () => new AmPermission(),
            ["SetMemberPermissionsRequest"] = () => new SetMemberPermissionsRequest(),
            ["SetMemberPermissionsResponse"] = () => new SetMemberPermissionsResponse(),
            ["GetAppPermissionListRequest"] = () => new GetAppPermissionListRequest(),
            ["GetMemberAllAppPermissionsRequest"] = () => new GetMemberAllAppPermissionsRequest(),
            ["GetMemberAppPermissionsRequest"] = () => new GetMemberAppPermissionsRequest(),
            ["AmAppPermission"] = () => new AmAppPermission(),
            ["AmAppPermissionCondition"] = () => new AmAppPermissionCondition(),
            ["AmAppPermissions"] = () => new AmAppPermissions(),
            ["AmMemberAppPermissions"] = () => new AmMemberAppPermissions(),
            ["AmMemberAppPermissionToSet"] = () => new AmMemberAppPermissionToSet(),
            ["AmTheMemberAppPermissions"] = () => new AmTheMemberAppPermissions(),
            ["ConditionFilter"] = () => new ConditionFilter(),
            ["ConditionKeys"] = () => new ConditionKeys(),
            ["ConditionMatch"] = () => new ConditionMatch(),
            ["SetMemberAppPermissionsRequest"] = () => new SetMemberAppPermissionsRequest(),
            ["SetMemberAppPermissionsResponse"] = () => new SetMemberAppPermissionsResponse(),
            ["CreateAppPermissionsRequest"] = () => new CreateAppPermissionsRequest(),
            ["CreateAppPermissionsResponse"] = () => new CreateAppPermissionsResponse(),
            ["DeleteAppPermissionsRequest"] = () => new DeleteAppPermissionsRequest(),
            ["DeleteAppPermissionsResponse"] = () => new DeleteAppPermissionsResponse(),
            ["GetAppPermissionsRequest"] = () => new GetAppPermissionsRequest(),
            ["GetAppPermissionsToDomainRequest"] = () => new GetAppPermissionsToDomainRequest(),
            ["GetAppPermissionsToDomainResponse"] = () => new GetAppPermissionsToDomainResponse(),
            ["AmUserWithAllPerms"] = () => new AmUserWithAllPerms(),
            ["AmAppPermissionsRecord"] = () => new AmAppPermissionsRecord(),
            ["AmEntityIdentification"] = () => new AmEntityIdentification(),
            ["UpdateAppPermissionsRequest"] = () => new UpdateAppPermissionsRequest(),
            ["UpdateAppPermissionsResponse"] = () => new UpdateAppPermissionsResponse(),
            ["AddMemberToDomainRequest"] = () => new AddMemberToDomainRequest(),
            ["AddMemberToDomainResponse"] = () => new AddMemberToDomainResponse(),
            ["AddMemberToGroupRequest"] = () => new AddMemberToGroupRequest(),
            ["AddMemberToGroupResponse"] = () => new AddMemberToGroupResponse(),
            ["AddMemberToGroupByFullnameRequest"] = () => new AddMemberToGroupByFullnameRequest(),
            ["GetExpandedMembershipRequest"] = () => new GetExpandedMembershipRequest(),
            ["GetMembershipRequest"] = () => new GetMembershipRequest(),
            ["ChangeDomainParentDomainRequest"] = () => new ChangeDomainParentDomainRequest(),
            ["ChangeDomainParentDomainResponse"] = () => new ChangeDomainParentDomainResponse(),
            ["ChangeMemberNativeDomainRequest"] = () => new ChangeMemberNativeDomainRequest(),
            ["ChangeMemberNativeDomainResponse"] = () => new ChangeMemberNativeDomainResponse(),
            ["AmMemberByGuid"] = () => new AmMemberByGuid(),
            ["AmMemberByName"] = () => new AmMemberByName(),
            ["AmMemberExpandedRelation"] = () => new AmMemberExpandedRelation(),
            ["AmMemberRelation"] = () => new AmMemberRelation(),
            ["RemoveMemberFromDomainRequest"] = () => new RemoveMemberFromDomainRequest(),
            ["RemoveMemberFromDomainResponse"] = () => new RemoveMemberFromDomainResponse(),
            ["RemoveMemberFromGroupRequest"] = () => new RemoveMemberFromGroupRequest(),
            ["RemoveMemberFromGroupResponse"] = () => new RemoveMemberFromGroupResponse(),
            ["AmDomainIdentification"] = () => new AmDomainIdentification(),
            ["AmExtendedMemberIdentification"] = () => new AmExtendedMemberIdentification(),
            ["AmMemberIdentification"] = () => new AmMemberIdentification(),
            ["AmTimezone"] = () => new AmTimezone(),
            ["GetFullEntityIdentificationsRequest"] = () => new GetFullEntityIdentificationsRequest(),
            ["GetFullEntityIdentificationsResponse"] = () => new GetFullEntityIdentificationsResponse(),
            ["GetTimezonesRequest"] = () => new GetTimezonesRequest(),
            ["GetTimezonesResponse"] = () => new GetTimezonesResponse(),
            ["BlockUserRequest"] = () => new BlockUserRequest(),
            ["BlockUserResponse"] = () => new BlockUserResponse(),
            ["CloneUserRequest"] = () => new CloneUserRequest(),
            ["CloneUserResponse"] = () => new CloneUserResponse(),
            ["CreateUserRequest"] = () => new CreateUserRequest(),
            ["CreateUserResponse"] = () => new CreateUserResponse(),
            ["DeleteUserPhysicallyRequest"] = () => new DeleteUserPhysicallyRequest(),
            ["DeleteUserPhysicallyResponse"] = () => new DeleteUserPhysicallyResponse(),
            ["DeleteUserVirtuallyRequest"] = () => new DeleteUserVirtuallyRequest(),
            ["DeleteUserVirtuallyResponse"] = () => new DeleteUserVirtuallyResponse(),
            ["GetAllUsersRequest"] = () => new GetAllUsersRequest(),
            ["GetDomainUsersRequest"] = () => new GetDomainUsersRequest(),
            ["GetUserRequest"] = () => new GetUserRequest(),
            ["GetUserByFullnameRequest"] = () => new GetUserByFullnameRequest(),
            ["AmAuthRead"] = () => new AmAuthRead(),
            ["AmAuthWrite"] = () => new AmAuthWrite(),
            ["AmMultiFactorAuthData"] = () => new AmMultiFactorAuthData(),
            ["AmMultiFactorAuthRead"] = () => new AmMultiFactorAuthRead(),
            ["AmMultiFactorAuthWrite"] = () => new AmMultiFactorAuthWrite(),
            ["AmPasswordAuthData"] = () => new AmPasswordAuthData(),
            ["AmPasswordAuthRead"] = () => new AmPasswordAuthRead(),
            ["AmPasswordAuthWrite"] = () => new AmPasswordAuthWrite(),
            ["AmRawAppPermissionsFilter"] = () => new AmRawAppPermissionsFilter(),
            ["AmUser"] = () => new AmUser(),
            ["AmUserBase"] = () => new AmUserBase(),
            ["AmUserBlockState"] = () => new AmUserBlockState(),
            ["RenameUserRequest"] = () => new RenameUserRequest(),
            ["RenameUserResponse"] = () => new RenameUserResponse(),
            ["UnblockUserRequest"] = () => new UnblockUserRequest(),
            ["UnblockUserResponse"] = () => new UnblockUserResponse(),
            ["UndeleteUserRequest"] = () => new UndeleteUserRequest(),
            ["UndeleteUserResponse"] = () => new UndeleteUserResponse(),
            ["UpdateUserRequest"] = () => new UpdateUserRequest(),
            ["UpdateUserResponse"] = () => new UpdateUserResponse(),
        };
        // The dictionary is handed straight to the static field, with no copy or read-only wrapper
        // in between. Whoever holds the field can therefore change the live table that every
        // caller reads.
        return res;
    }

    /// <summary>
    /// Like the class factory table, this is built once and only from the static constructor. Its
    /// result is also used as the source for EnumAliases, so every entry must map a distinct name
    /// to a distinct Type for the inversion to succeed.
    /// </summary>
    private static Dictionary<string, Type> GetApiModelEnumTypes()
    {
        // This initializer uses brace pairs, which call Add. A duplicate name therefore throws
        // ArgumentException while the static constructor is running. That surfaces as a
        // TypeInitializationException on every access to ModelInfo, not only when enums are looked
        // up. The same applies if a type is listed under two names, though that failure comes
        // later, from ToDictionary in the constructor. Each name is spelled the same as its type,
        // which keeps both directions of lookup consistent.
        Dictionary<string, Type> res = new()
            {
                {"AmDumpMode", typeof(AmDumpMode)},
                {"AmEngineStatus", typeof(AmEngineStatus)},
                {"AmDomainBlockReasons", typeof(AmDomainBlockReasons)},
                {"AmDomainState", typeof(AmDomainState)},
                {"AmLimitationType", typeof(AmLimitationType)},
                {"AmPasswordAuthPolicyRequirements", typeof(AmPasswordAuthPolicyRequirements)},
                {"AmLinkCodeType", typeof(AmLinkCodeType)},
                {"AmGroupState", typeof(AmGroupState)},
                {"AmPermissionSection", typeof(AmPermissionSection)},
                {"AmEntityType", typeof(AmEntityType)},
                {"AmNotificationChannel", typeof(AmNotificationChannel)},
                {"AmUserBlockReasons", typeof(AmUserBlockReasons)},
                {"AmUserState", typeof(AmUserState)},
                {"AmEffectivePermission", typeof(AmEffectivePermission)},
                {"AmEffectivePermissionValue", typeof(AmEffectivePermissionValue)},
                {"AmEffectiveSystemPermission", typeof(AmEffectiveSystemPermission)},
                {"AmExtendedMemberType", typeof(AmExtendedMemberType)},
                {"AmMemberType", typeof(AmMemberType)},
                {"AmPermissionValue", typeof(AmPermissionValue)},
                {"AmRelationType", typeof(AmRelationType)}
            };
        // The returned dictionary becomes EnumTypes unchanged. The inverted copy made from it is
        // separate, so later edits to EnumTypes are not reflected in EnumAliases.
        return res;
    }
}
