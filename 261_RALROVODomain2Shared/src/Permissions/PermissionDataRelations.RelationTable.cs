/*
 * Fills the static table of permission relations once, in the static constructor. For each data
 * model type it creates a PermissionDataTypeRelation for that type and its key enum, passes the
 * relation to Add, and registers rules on it with AddPermission. Each rule names a field key, an
 * operation (READ, CREATE, UPDATE, DELETE, their _SELF forms, or AUTH) and a permission key, and
 * may add an operation context and a condition c on the model. ENABLED_AT_ALL and DENIED_AT_ALL
 * stand in the key position where no real permission key applies.
 */
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

namespace RALROVO.Domain2.Shared.Permissions
{
    /// <summary>
    /// Relations between permissions and the containing data
    /// </summary>
    public static partial class PermissionDataRelations
    {
      
        #region --- constructor ---

        /// <summary>
        /// Runs once, before the class is first used. An exception thrown anywhere in here turns
        /// into a TypeInitializationException on every later use of PermissionDataRelations.
        /// </summary>
        static PermissionDataRelations()
        {
            // Created first, because every Add call below writes into it.
            m_PermissionDataRelations = new Dictionary<Type, object>();

            // The bare block after each Add only groups that type's rules. The relation variable
            // is declared outside it and stays in scope to the end of the constructor.
            var apiKey = new PermissionDataTypeRelation<ApplicationInfo, ApplicationInfo.ApplicationInfoKeys>();
            Add(apiKey);
            {
                // The application's Guid is readable under ENABLED_AT_ALL.
                apiKey.AddPermission(ApplicationInfo.ApplicationInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.ENABLED_AT_ALL);
                // Id rules of ApplicationInfo exist only in the SetUser, SetMetadata and
                // DeleteMetadata contexts. Each context repeats the same create, update and delete
                // keys as the metadata entries further down.
                apiKey.AddPermission(ApplicationInfo.ApplicationInfoKeys.Id, PermissionTypes.CREATE, PermissionKeys.User_CreateMetadataInfoNotSelf, PermissionContext.SetUser);
                // Rights come in pairs: the plain type takes the NotSelf key and the _SELF type
                // takes the matching Self key. For example, CREATE pairs with
                // User_CreateMetadataInfoNotSelf and CREATE_SELF with User_CreateMetadataInfoSelf.
                apiKey.AddPermission(ApplicationInfo.ApplicationInfoKeys.Id, PermissionTypes.CREATE_SELF, PermissionKeys.User_CreateMetadataInfoSelf, PermissionContext.SetUser);
                apiKey.AddPermission(ApplicationInfo.ApplicationInfoKeys.Id, PermissionTypes.CREATE, PermissionKeys.User_CreateMetadataInfoNotSelf, PermissionContext.SetMetadata);
                apiKey.AddPermission(ApplicationInfo.ApplicationInfoKeys.Id, PermissionTypes.CREATE_SELF, PermissionKeys.User_CreateMetadataInfoSelf, PermissionContext.SetMetadata);
                // Update is registered in the same two contexts as create, SetUser and
                // SetMetadata.
                apiKey.AddPermission(ApplicationInfo.ApplicationInfoKeys.Id, PermissionTypes.UPDATE, PermissionKeys.User_UpdateMetadataInfoNotSelf, PermissionContext.SetUser);
                apiKey.AddPermission(ApplicationInfo.ApplicationInfoKeys.Id, PermissionTypes.UPDATE_SELF, PermissionKeys.User_UpdateMetadataInfoSelf, PermissionContext.SetUser);
                apiKey.AddPermission(ApplicationInfo.ApplicationInfoKeys.Id, PermissionTypes.UPDATE, PermissionKeys.User_UpdateMetadataInfoNotSelf, PermissionContext.SetMetadata);
                apiKey.AddPermission(ApplicationInfo.ApplicationInfoKeys.Id, PermissionTypes.UPDATE_SELF, PermissionKeys.User_UpdateMetadataInfoSelf, PermissionContext.SetMetadata);
                // Delete rules exist only in DeleteMetadata, so SetUser and SetMetadata have
                // create and update entries for Id but no delete entry.
                apiKey.AddPermission(ApplicationInfo.ApplicationInfoKeys.Id, PermissionTypes.DELETE, PermissionKeys.User_DeleteMetadataInfoNotSelf, PermissionContext.DeleteMetadata);
                apiKey.AddPermission(ApplicationInfo.ApplicationInfoKeys.Id, PermissionTypes.DELETE_SELF, PermissionKeys.User_DeleteMetadataInfoSelf, PermissionContext.DeleteMetadata);
            }

            // Most AuthInfo rules are keyed on Guid. The field keys AuthData, ChangeAfter1stLogin
            // and ChangeDataDisabled get their own entries further down.
            var auth = new PermissionDataTypeRelation<AuthInfo, AuthInfo.AuthInfoKeys>();
            Add(auth);
            {
                // Others' auth info is readable with either system key or
                // User_ReadAuthInfoNotSelf; one's own is readable under ENABLED_AT_ALL.
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // In this block SystemAdmin_ReadAnyDomain appears only for READ. Create, update
                // and delete of any user's auth info go through SystemAdmin_ManageAnyDomain
                // instead.
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadAuthInfoNotSelf);
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                // Creating another user's auth info needs SystemAdmin_ManageAnyDomain or
                // User_CanChangeAuthInfoNotSelf. The same two keys cover UPDATE and DELETE below.
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.CREATE, PermissionKeys.User_CanChangeAuthInfoNotSelf);
                // Authentication data for a domain's first user may be created while creating a
                // domain (SetDomain) or in either registration phase, under Domain_CreateDomain.
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain, PermissionContext.SetDomain);
                // The same Domain_CreateDomain rule is registered for both registration phases.
                // The UserInfoBase, UserInfoBaseData and UserInfoDetail blocks list only
                // RegisterDomain_phase1.
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain, PermissionContext.RegisterDomain_phase1);
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain, PermissionContext.RegisterDomain_phase2);
                // A user's own authentication data may be created in the SetUser context with
                // Domain_CreateUser, or without a context with User_CanChangeAuthInfoSelf.
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_CreateUser, PermissionContext.SetUser);
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.User_CanChangeAuthInfoSelf);
                // UPDATE and DELETE follow one pattern: the system key and
                // User_CanChangeAuthInfoNotSelf for others, and User_CanChangeAuthInfoSelf for
                // one's own record.
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.User_CanChangeAuthInfoNotSelf);
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.User_CanChangeAuthInfoSelf);
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.DELETE, PermissionKeys.User_CanChangeAuthInfoNotSelf);
                auth.AddPermission(AuthInfo.AuthInfoKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.User_CanChangeAuthInfoSelf);

                // Stored authentication data is registered as DENIED_AT_ALL for READ. Update
                // entries are registered, but no READ path exists.
                auth.AddPermission(AuthInfo.AuthInfoKeys.AuthData, PermissionTypes.READ, PermissionKeys.DENIED_AT_ALL);
                // The AuthData field uses the same three update keys as the Guid rules above, and
                // has no create or delete entries of its own.
                auth.AddPermission(AuthInfo.AuthInfoKeys.AuthData, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                auth.AddPermission(AuthInfo.AuthInfoKeys.AuthData, PermissionTypes.UPDATE, PermissionKeys.User_CanChangeAuthInfoNotSelf);
                auth.AddPermission(AuthInfo.AuthInfoKeys.AuthData, PermissionTypes.UPDATE_SELF, PermissionKeys.User_CanChangeAuthInfoSelf);

                // ChangeAfter1stLogin and ChangeDataDisabled have update entries only. No read,
                // create or delete rule names these two fields here.
                auth.AddPermission(AuthInfo.AuthInfoKeys.ChangeAfter1stLogin, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                auth.AddPermission(AuthInfo.AuthInfoKeys.ChangeAfter1stLogin, PermissionTypes.UPDATE, PermissionKeys.User_CanChangeAuthInfoNotSelf);
                auth.AddPermission(AuthInfo.AuthInfoKeys.ChangeAfter1stLogin, PermissionTypes.UPDATE_SELF, PermissionKeys.User_CanChangeAuthInfoNotSelf);

                auth.AddPermission(AuthInfo.AuthInfoKeys.ChangeDataDisabled, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                auth.AddPermission(AuthInfo.AuthInfoKeys.ChangeDataDisabled, PermissionTypes.UPDATE, PermissionKeys.User_CanChangeAuthInfoNotSelf);
                auth.AddPermission(AuthInfo.AuthInfoKeys.ChangeDataDisabled, PermissionTypes.UPDATE_SELF, PermissionKeys.User_CanChangeAuthInfoNotSelf);
            }

            // DomainInfoDetail covers a domain's own record. Its Guid rules decide the whole
            // record, and the field rules after them add to or restrict single fields.
            var ddi = new PermissionDataTypeRelation<DomainInfoDetail, DomainInfoDetail.DomainInfoDetailKeys>();
            Add(ddi);
            {
                // The domain detail Guid follows the common pattern: system keys for any domain,
                // and a Domain_* key per action for one's own domain.
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // READ_SELF on the Guid needs Domain_ReadDomain, while the DomainName field below
                // opens READ_SELF to ENABLED_AT_ALL.
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadDomain);
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // This domain-key create has no context, unlike the AuthInfo Domain_CreateDomain
                // rules, which each name SetDomain or a registration phase.
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain);
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateDomain);
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteDomain);

                // DomainName is readable for one's own domain and for AUTH under ENABLED_AT_ALL,
                // with no further key.
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.DomainName, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                // AUTH appears in only two places in this table: here, and on the Guid of
                // UserInfoBaseData.
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.DomainName, PermissionTypes.AUTH, PermissionKeys.ENABLED_AT_ALL);

                // deny modification of readonly data
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.ValidFrom, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);

                // State and ValidTo of one's own domain each need their own key,
                // Domain_ChangeState or Domain_ChangeValidTo, apart from Domain_UpdateDomain.
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.State, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ChangeState);
                // Both fields get only UPDATE_SELF entries. The plain UPDATE with
                // SystemAdmin_ManageAnyDomain above is registered on the Guid key, not on these
                // field keys.
                ddi.AddPermission(DomainInfoDetail.DomainInfoDetailKeys.ValidTo, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ChangeValidTo);

            }

            // DomainInfoFull bundles the parts of a domain. Each part is a field key with its own
            // read and update keys, and no create or delete entries.
            var fdi = new PermissionDataTypeRelation<DomainInfoFull, DomainInfoFull.DomainInfoFullKeys>();
            Add(fdi);
            {
                // Each part follows the same five-line pattern. READ accepts both system keys,
                // READ_SELF takes a Domain_* key, UPDATE takes SystemAdmin_ManageAnyDomain, and
                // UPDATE_SELF takes the part's Domain_* manage key.
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AdminInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AdminInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // Admin info of one's own domain is both read and updated under
                // Domain_ManageDomainAdmins.
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AdminInfo, PermissionTypes.READ_SELF, PermissionKeys.Domain_ManageDomainAdmins);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AdminInfo, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AdminInfo, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageDomainAdmins);

                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.ContactInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.ContactInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // For contact data, read and manage are split: Domain_ReadContact alone grants
                // READ_SELF, but UPDATE_SELF needs Domain_ManageContact. These are the same keys
                // the standalone ContactInfo rules use.
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.ContactInfo, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadContact);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.ContactInfo, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.ContactInfo, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageContact);

                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AddressInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AddressInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // Addresses follow the contact pattern, with Domain_ReadAddress and
                // Domain_ManageAddress, the same keys as the standalone AddressInfo block.
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AddressInfo, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadAddress);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AddressInfo, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AddressInfo, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageAddress);

                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AuthTypePolicyInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AuthTypePolicyInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // The auth type policy part uses Domain_ReadAuthTypePolicy and
                // Domain_ManageAuthTypePolicy, the same keys as the AuthTypePolicyInfo block
                // further down.
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AuthTypePolicyInfo, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadAuthTypePolicy);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AuthTypePolicyInfo, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.AuthTypePolicyInfo, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageAuthTypePolicy);

                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainInfoDetail, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainInfoDetail, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // These keys, Domain_ReadDomain and Domain_UpdateDomain, are the ones on
                // DomainInfoDetail's own Guid rules. The nested detail and the standalone record
                // therefore answer to the same keys.
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainInfoDetail, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainInfoDetail, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainInfoDetail, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateDomain);

                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainLimitation_Limit, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainLimitation_Limit, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // Limits can also be read and updated through the domain-default keys,
                // SystemAdmin_ReadDomainDefault and SystemAdmin_UpdateDomainDefault, next to the
                // any-domain keys.
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainLimitation_Limit, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadDomainDefault);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainLimitation_Limit, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadLimitations);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainLimitation_Limit, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainLimitation_Limit, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_UpdateDomainDefault);
                // Domain_ReadLimitations and Domain_ManageLimitations are also the self keys of
                // the standalone DomainLimitation block below.
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainLimitation_Limit, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageLimitations);

                // Used has the same READ entries as Limit, apart from the domain-default read key,
                // and has no UPDATE_SELF entry.
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainLimitation_Used, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainLimitation_Used, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // There is no domain-default read key here, so SystemAdmin_ReadDomainDefault
                // covers Limit but not Used.
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainLimitation_Used, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadLimitations);
                // deny modification of readonly data
                fdi.AddPermission(DomainInfoFull.DomainInfoFullKeys.DomainLimitation_Used, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
               
            }

            // DomainLimitation records are matched on their Guid key only. There are no
            // field-level entries.
            var dl = new PermissionDataTypeRelation<DomainLimitation, DomainLimitation.DomainLimitationKeys>();
            Add(dl);
            {
                // Limitation records are never created or deleted here; only read and update are
                // registered.
                dl.AddPermission(DomainLimitation.DomainLimitationKeys.Guid, PermissionTypes.CREATE, PermissionKeys.DENIED_AT_ALL);
                // READ also accepts SystemAdmin_ReadDomainDefault, and UPDATE accepts
                // SystemAdmin_UpdateDomainDefault, the same as the Limit field of DomainInfoFull
                // above.
                dl.AddPermission(DomainLimitation.DomainLimitationKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                dl.AddPermission(DomainLimitation.DomainLimitationKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                dl.AddPermission(DomainLimitation.DomainLimitationKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadDomainDefault);
                dl.AddPermission(DomainLimitation.DomainLimitationKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadLimitations);
                dl.AddPermission(DomainLimitation.DomainLimitationKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                dl.AddPermission(DomainLimitation.DomainLimitationKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_UpdateDomainDefault);
                dl.AddPermission(DomainLimitation.DomainLimitationKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageLimitations);
                // DELETE has only this DENIED_AT_ALL entry, and no DELETE_SELF is registered.
                dl.AddPermission(DomainLimitation.DomainLimitationKeys.Guid, PermissionTypes.DELETE, PermissionKeys.DENIED_AT_ALL);
            }

            var sl = new PermissionDataTypeRelation<SystemLimitation, SystemLimitation.SystemLimitationKeys>();
            Add(sl);
            {
                // System limitations are never created or deleted, and only
                // SystemAdmin_ManageAnyDomain may update them. There is no SELF entry, so a domain
                // key grants nothing here.
                sl.AddPermission(SystemLimitation.SystemLimitationKeys.Guid, PermissionTypes.CREATE, PermissionKeys.DENIED_AT_ALL);
                // READ takes any of the three system read keys, the domain-default one included.
                // None of the Domain_* limitation keys appear in this block.
                sl.AddPermission(SystemLimitation.SystemLimitationKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                sl.AddPermission(SystemLimitation.SystemLimitationKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                sl.AddPermission(SystemLimitation.SystemLimitationKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadDomainDefault);
                sl.AddPermission(SystemLimitation.SystemLimitationKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                sl.AddPermission(SystemLimitation.SystemLimitationKeys.Guid, PermissionTypes.DELETE, PermissionKeys.DENIED_AT_ALL);
            }

            // Group detail rules: generic groups are protected on update and delete.
            var gd = new PermissionDataTypeRelation<GroupDetail, GroupDetail.GroupDetailKeys>();
            // GroupDetail is matched on its Guid for whole-record actions. Its field keys control
            // reading and changing single properties, with IsGeneric and the audit fields locked.
            Add(gd);
            {
                // A group in one's own domain may be created with either Domain_CreateGroup or
                // Domain_ManageDomainAdmins. The role split is applied on GroupInfo and
                // DomainInfoRole.
                gd.AddPermission(GroupDetail.GroupDetailKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_CreateGroup);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_ManageDomainAdmins);
                // Reading another domain's groups by Guid needs a system key.
                // User_ReadGroupInfoNotSelf is accepted only on the Name, Description and
                // FullyQualifiedName fields below.
                gd.AddPermission(GroupDetail.GroupDetailKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                // Generic groups (IsGeneric true) are excluded from update and delete even for the
                // system-wide admin key. The test is "!= true", so a null IsGeneric counts as not
                // generic and passes.
                gd.AddPermission(GroupDetail.GroupDetailKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain, c: (m) => m.IsGeneric != true);
                // The condition reads m.IsGeneric with no null test on m, unlike the GroupInfo
                // conditions, so it expects a model to be present. For example, IsGeneric true
                // gives true != true, which is false, and the rule does not apply.
                gd.AddPermission(GroupDetail.GroupDetailKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateGroup, c: (m) => m.IsGeneric != true);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain, c: (m) => m.IsGeneric != true);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteGroup, c: (m) => m.IsGeneric != true);

                // IsGeneric itself can never be set, changed or cleared through the API. This
                // keeps the generic-group exclusions above from being bypassed by first flipping
                // the flag.
                gd.AddPermission(GroupDetail.GroupDetailKeys.IsGeneric, PermissionTypes.CREATE, PermissionKeys.DENIED_AT_ALL);
                // Create, update and delete are all locked, so no key can set IsGeneric on a new
                // group either.
                gd.AddPermission(GroupDetail.GroupDetailKeys.IsGeneric, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
                gd.AddPermission(GroupDetail.GroupDetailKeys.IsGeneric, PermissionTypes.DELETE, PermissionKeys.DENIED_AT_ALL);

                // Name is readable by four rules: ENABLED_AT_ALL for one's own groups, and for
                // others' groups either system key or User_ReadGroupInfoNotSelf. Description and
                // FullyQualifiedName repeat these four rules.
                gd.AddPermission(GroupDetail.GroupDetailKeys.Name, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Name, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Name, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Name, PermissionTypes.READ, PermissionKeys.User_ReadGroupInfoNotSelf);
                // Name and Description of one's own groups may be changed only when the group is
                // not generic. FullyQualifiedName has no update entry.
                gd.AddPermission(GroupDetail.GroupDetailKeys.Name, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateGroup, c: (m) => m.IsGeneric != true);

                gd.AddPermission(GroupDetail.GroupDetailKeys.Description, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Description, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Description, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                gd.AddPermission(GroupDetail.GroupDetailKeys.Description, PermissionTypes.READ, PermissionKeys.User_ReadGroupInfoNotSelf);
                // Same condition as the Name update above. A group with IsGeneric true keeps its
                // Description as well.
                gd.AddPermission(GroupDetail.GroupDetailKeys.Description, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateGroup, c: (m) => m.IsGeneric != true);

                gd.AddPermission(GroupDetail.GroupDetailKeys.FullyQualifiedName, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                gd.AddPermission(GroupDetail.GroupDetailKeys.FullyQualifiedName, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                gd.AddPermission(GroupDetail.GroupDetailKeys.FullyQualifiedName, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // FullyQualifiedName has read entries only, so none of the update keys above reach
                // it.
                gd.AddPermission(GroupDetail.GroupDetailKeys.FullyQualifiedName, PermissionTypes.READ, PermissionKeys.User_ReadGroupInfoNotSelf);

                // deny modification of readonly data
                gd.AddPermission(GroupDetail.GroupDetailKeys.ValidTo, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
                // Audit fields are registered as DENIED_AT_ALL for UPDATE.
                gd.AddPermission(GroupDetail.GroupDetailKeys.Created, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
                // Creator and LastUpdater are locked the same way as the timestamps Created and
                // LastUpdate.
                gd.AddPermission(GroupDetail.GroupDetailKeys.Creator, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
                gd.AddPermission(GroupDetail.GroupDetailKeys.LastUpdate, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
                gd.AddPermission(GroupDetail.GroupDetailKeys.LastUpdater, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
            }

            // Group info rules: creation and permission changes are split by the group's role.
            var gi = new PermissionDataTypeRelation<GroupInfo, GroupInfo.GroupInfoKeys>();
            // GroupInfo is the full group record. Its Guid rules decide whole-group create, update
            // and delete, and its field keys cover detail, permissions, role and membership.
            Add(gi);
            {
                // A plain CREATE with the system key has no role or detail condition, unlike the
                // two CREATE_SELF rules below.
                gi.AddPermission(GroupInfo.GroupInfoKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // A STANDARD-role group may be created in the caller's own domain with
                // Domain_CreateGroup, a DOMAIN_ADMIN-role group only with
                // Domain_ManageDomainAdmins. Both conditions also require a non-null model,
                // GroupDetail and DomainInfoRole, so a group sent without a role or detail matches
                // neither of these two rules.
                gi.AddPermission(GroupInfo.GroupInfoKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_CreateGroup, c: (m) => m != null && m.GroupDetail != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                // Same create rule as above for the DOMAIN_ADMIN role. Splitting by role keeps the
                // right to make admin groups apart from the right to make ordinary groups.
                gi.AddPermission(GroupInfo.GroupInfoKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_ManageDomainAdmins, c: (m) => m != null && m.GroupDetail != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);
                gi.AddPermission(GroupInfo.GroupInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                gi.AddPermission(GroupInfo.GroupInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // Any group in one's own domain is readable under ENABLED_AT_ALL. Others' groups
                // need a system key.
                gi.AddPermission(GroupInfo.GroupInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                // GroupInfo update and delete depend on the nested GroupDetail. A GroupInfo
                // without a GroupDetail fails these conditions, and a generic group is excluded
                // whatever key the caller holds.
                gi.AddPermission(GroupInfo.GroupInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain, c: (m) => m.GroupDetail != null && m.GroupDetail.IsGeneric != true);
                gi.AddPermission(GroupInfo.GroupInfoKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain, c: (m) => m.GroupDetail != null && m.GroupDetail.IsGeneric != true);
                // There is no context-free UPDATE_SELF on the Guid. The only domain-key update on
                // the Guid is the SetUser-bound Domain_UpdateGroup entry below.
                gi.AddPermission(GroupInfo.GroupInfoKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteGroup, c: (m) => m.GroupDetail != null && m.GroupDetail.IsGeneric != true);


                // CAUTION! use also other relevant keys for this!
                gi.AddPermission(GroupInfo.GroupInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain, PermissionContext.SetUser);
                // In SetUser, UPDATE uses the system key and UPDATE_SELF uses Domain_UpdateGroup.
                // Neither has the GroupDetail and IsGeneric condition of the context-free rules
                // above.
                gi.AddPermission(GroupInfo.GroupInfoKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateGroup,     PermissionContext.SetUser);

                // Others' group detail may also be read with User_ReadGroupInfoNotSelf. This
                // matches the Name and Description reads on GroupDetail.
                gi.AddPermission(GroupInfo.GroupInfoKeys.GroupDetail, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                gi.AddPermission(GroupInfo.GroupInfoKeys.GroupDetail, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                gi.AddPermission(GroupInfo.GroupInfoKeys.GroupDetail, PermissionTypes.READ, PermissionKeys.User_ReadGroupInfoNotSelf);
                gi.AddPermission(GroupInfo.GroupInfoKeys.GroupDetail, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                gi.AddPermission(GroupInfo.GroupInfoKeys.GroupDetail, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                gi.AddPermission(GroupInfo.GroupInfoKeys.GroupDetail, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateGroup);
                // A group's detail in one's own domain may be updated with Domain_UpdateGroup or
                // Domain_ManageDomainAdmins. Unlike the Guid rules, these entries have no
                // IsGeneric condition.
                gi.AddPermission(GroupInfo.GroupInfoKeys.GroupDetail, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageDomainAdmins);

                // The diff is readable in one's own domain under ENABLED_AT_ALL, and in others
                // only with a system key.
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // Changing a group's own permission diff is split by the group's role.
                // Domain_CanChangeGroupPermissionStd applies only to STANDARD groups and
                // Domain_CanChangeGroupPermissionAdm only to DOMAIN_ADMIN groups. A group whose
                // role is SYSTEM_ADMIN or missing matches neither rule.
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_CanChangeGroupPermissionStd,     c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_CanChangeGroupPermissionAdm,     c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);

                // each group reference (user, parent, child) has its own permission keys! See GroupPermissionInfoKeys.
                // (a) pattern for referenced entity keys
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain, PermissionContext.AddGroupPermission);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain, PermissionContext.RemoveGroupPermission);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain, PermissionContext.ChangeGroupsPermission);
                // (b) pattern for referenced entity keys
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.Domain_CanChangeGroupPermissionStd, PermissionContext.AddGroupPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.Domain_CanChangeGroupPermissionStd, PermissionContext.RemoveGroupPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.Domain_CanChangeGroupPermissionStd, PermissionContext.ChangeGroupsPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);

                // UPDATE_SELF mirror of the block above for groups in the caller's own domain. It
                // keeps the same STANDARD condition.
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_CanChangeGroupPermissionStd, PermissionContext.AddGroupPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                // Each of the three contexts gets its own line, so a new group-permission context
                // needs a line added in every one of the four blocks here.
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_CanChangeGroupPermissionStd, PermissionContext.RemoveGroupPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_CanChangeGroupPermissionStd, PermissionContext.ChangeGroupsPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                // (b) pattern for referenced entity keys
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.Domain_CanChangeGroupPermissionAdm, PermissionContext.AddGroupPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);
                // These mirror the STANDARD block for Domain_CanChangeGroupPermissionAdm with the
                // DOMAIN_ADMIN condition. A SYSTEM_ADMIN group matches no domain-key rule in any
                // of these contexts.
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.Domain_CanChangeGroupPermissionAdm, PermissionContext.RemoveGroupPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.Domain_CanChangeGroupPermissionAdm, PermissionContext.ChangeGroupsPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);

                // UPDATE_SELF mirror of the DOMAIN_ADMIN block.
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_CanChangeGroupPermissionAdm, PermissionContext.AddGroupPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);
                // This is the last of the twelve role-split context rules. Its condition text is
                // the same as the lines above, so a change to the role test must be made on every
                // one of them.
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_CanChangeGroupPermissionAdm, PermissionContext.RemoveGroupPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_CanChangeGroupPermissionAdm, PermissionContext.ChangeGroupsPermission, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);



                // PermissionInfo_Effective has only READ and READ_SELF entries. No update, create
                // or delete rule names it.
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Effective, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Effective, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                gi.AddPermission(GroupInfo.GroupInfoKeys.PermissionInfo_Effective, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);

                // The role is readable in one's own domain under ENABLED_AT_ALL. No plain READ
                // entry is registered for others' groups.
                gi.AddPermission(GroupInfo.GroupInfoKeys.DomainInfoRole, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                // The system key changes the role with no condition. Only this rule reaches a
                // group whose role is SYSTEM_ADMIN.
                gi.AddPermission(GroupInfo.GroupInfoKeys.DomainInfoRole, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // A domain may reassign a group's role with Domain_ManageDomainAdmins, but not
                // when the group's role is SYSTEM_ADMIN. Only the system-wide key covers that
                // case.
                gi.AddPermission(GroupInfo.GroupInfoKeys.DomainInfoRole, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageDomainAdmins, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role != DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMIN);

                // ParentGroups, ChildGroups and ChildUsers are registered for UPDATE only; no READ
                // entry is listed for them.
                gi.AddPermission(GroupInfo.GroupInfoKeys.ParentGroups, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // Changing parent groups, child groups and child users of one's own groups uses
                // Domain_UpdateGroup, with no IsGeneric condition.
                gi.AddPermission(GroupInfo.GroupInfoKeys.ParentGroups, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateGroup);

                gi.AddPermission(GroupInfo.GroupInfoKeys.ChildGroups, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                gi.AddPermission(GroupInfo.GroupInfoKeys.ChildGroups, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateGroup);

                gi.AddPermission(GroupInfo.GroupInfoKeys.ChildUsers, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // Membership changes need the same key as the parent and child group lists.
                // Holding Domain_UpdateGroup covers all three.
                gi.AddPermission(GroupInfo.GroupInfoKeys.ChildUsers, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateGroup);

            }

            var ai = new PermissionDataTypeRelation<AuthTypePolicyInfo, AuthTypePolicyInfo.AuthTypePolicyInfoKeys>();
            // AuthTypePolicyInfo records are matched on their Guid key only. There are no
            // field-level entries.
            Add(ai);
            {
                // Auth type policy records are never created or deleted here; read and update use
                // the same key pattern as domain limitations.
                ai.AddPermission(AuthTypePolicyInfo.AuthTypePolicyInfoKeys.Guid, PermissionTypes.CREATE, PermissionKeys.DENIED_AT_ALL);
                ai.AddPermission(AuthTypePolicyInfo.AuthTypePolicyInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ai.AddPermission(AuthTypePolicyInfo.AuthTypePolicyInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                ai.AddPermission(AuthTypePolicyInfo.AuthTypePolicyInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadDomainDefault);
                // Domain_ReadAuthTypePolicy and Domain_ManageAuthTypePolicy are the same keys as
                // on the AuthTypePolicyInfo field of DomainInfoFull.
                ai.AddPermission(AuthTypePolicyInfo.AuthTypePolicyInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadAuthTypePolicy);
                ai.AddPermission(AuthTypePolicyInfo.AuthTypePolicyInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ai.AddPermission(AuthTypePolicyInfo.AuthTypePolicyInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_UpdateDomainDefault);
                ai.AddPermission(AuthTypePolicyInfo.AuthTypePolicyInfoKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageAuthTypePolicy);
                ai.AddPermission(AuthTypePolicyInfo.AuthTypePolicyInfoKeys.Guid, PermissionTypes.DELETE, PermissionKeys.DENIED_AT_ALL);
            }

            // Permission info rules are bound to operation contexts, not to fields.
            var pi = new PermissionDataTypeRelation<PermissionInfo, PermissionInfo.PermissionInfoKeys>();
            // Every PermissionInfo rule is keyed on the Guid. Almost all of them are bound to a
            // context, so what a key grants depends on the operation that asks.
            Add(pi);
            {
                // The caller's own permission list is readable under ENABLED_AT_ALL, but only in
                // the listed read contexts.
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL, PermissionContext.GetUserBaseInfo);
                // GetGroupInfo has a READ_SELF entry here, but no context-bound READ entry for
                // others' permissions further down.
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL, PermissionContext.GetUserInfo);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL, PermissionContext.GetUserFullInfo);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL, PermissionContext.GetGroupInfo);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL, PermissionContext.GetDomainPermissionUsersAndGroups);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL, PermissionContext.GetUserPermissionListForDomain);

                // In the GetPermissionList context, READ is registered under ENABLED_AT_ALL.
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.ENABLED_AT_ALL, PermissionContext.GetPermissionList);

                // These two system-key rules are the only READ entries without a context.
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // Reading others' permissions depends on the context. User_ReadBaseInfoNotSelf
                // covers the base, listing and external-user contexts; User_ReadFullInfoNotSelf
                // covers full info, group members and the per-domain list.
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf, PermissionContext.GetUserBaseInfo);
                // GetGroupUsersAndGroups and GetUserPermissionListForDomain accept both
                // User_ReadBaseInfoNotSelf and User_ReadFullInfoNotSelf. GetUserFullInfo accepts
                // only the Full key, and the other base contexts accept only the Base key.
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf, PermissionContext.GetGroupUsersAndGroups);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf, PermissionContext.GetDomainExternalUsers);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf, PermissionContext.GetDomainExternalUsersVer2);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf, PermissionContext.GetDomainPermissionUsersAndGroups);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf, PermissionContext.GetUserPermissionListForDomain);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadFullInfoNotSelf, PermissionContext.GetUserFullInfo);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadFullInfoNotSelf, PermissionContext.GetGroupUsersAndGroups);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadFullInfoNotSelf, PermissionContext.GetUserPermissionListForDomain);

                // Role-default and role-limit settings use separate read and update keys,
                // SystemAdmin_* for any domain and Domain_* for one's own, each bound to its Get
                // or Set context.
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadRoleDefault, PermissionContext.GetRoleDefaultSetting);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadRoleDefault, PermissionContext.GetRoleDefaultSetting);
                // GetDomainUsedPermissionList reuses the role-default read keys, and no update
                // entry is registered for it.
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadRoleDefault, PermissionContext.GetDomainUsedPermissionList);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadRoleDefault, PermissionContext.GetDomainUsedPermissionList);
               
                // Updates of role defaults are bound to SetRoleDefaultSetting. The same keys are
                // reused for role limits below.
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_UpdateRoleDefault, PermissionContext.SetRoleDefaultSetting);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateRoleDefault, PermissionContext.SetRoleDefaultSetting);

                // Role limits have no keys of their own. Reading them uses
                // SystemAdmin_ReadRoleDefault and Domain_ReadRoleDefault, as role defaults do.
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadRoleDefault, PermissionContext.GetRoleLimitSetting);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadRoleDefault, PermissionContext.GetRoleLimitSetting);

                // Updating limits also reuses the role-default update keys, bound to
                // SetRoleLimitSetting.
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_UpdateRoleDefault, PermissionContext.SetRoleLimitSetting);
                pi.AddPermission(PermissionInfo.PermissionInfoKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateRoleDefault, PermissionContext.SetRoleLimitSetting);

            }

            // Domain-role rules: create, update and delete depend on the record's role and on the
            // operation context.
            var di = new PermissionDataTypeRelation<DomainInfoRole, DomainInfoRole.DomainInfoRoleKeys>();
            // DomainInfoRole records tie a user or group to a role in a domain. Nearly every write
            // rule checks m.Role, and several are also bound to a context.
            Add(di);
            {
                // Others' role records are readable with either system key,
                // User_ReadBaseInfoNotSelf or User_ReadGroupInfoNotSelf. One's own records are
                // readable under ENABLED_AT_ALL.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf);
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadGroupInfoNotSelf);
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);

                // The system key creates role records with no role condition or context.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // A domain-role record may be created while creating or registering a domain
                // (SetDomain, RegisterDomain_phase1), and only for the DOMAIN_ADMIN role. It
                // carries the Domain_CreateDomain key, so the first admin of a new domain can be
                // set up.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain, PermissionContext.SetDomain, c: (m) => m != null && m.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain, PermissionContext.RegisterDomain_phase1, c: (m) => m != null && m.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);
                // Creating a SYSTEM_ADMIN role record is registered with DENIED_AT_ALL, with no
                // context. This is the one create rule that names that role.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.CREATE, PermissionKeys.DENIED_AT_ALL, c: (m) => m != null && m.Role == DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMIN);
                // A user created in the caller's own domain through SetUser may get only the
                // STANDARD role with Domain_CreateUser. Other roles need Domain_ManageDomainAdmins
                // on the next line, which has no role condition.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_CreateUser, PermissionContext.SetUser, c: (m) => m != null && m.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                // This rule also has no context, so it applies in SetUser, SetGroup and any other
                // context.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_ManageDomainAdmins);
                // Group creation in the SetGroup context allows only STANDARD role records with
                // Domain_CreateGroup.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_CreateGroup, PermissionContext.SetGroup,  c: (m) => m != null && m.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                // UPDATE with the system key has no role condition or context.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // Role changes inside one's own domain, in SetGroup and SetUser contexts, are
                // refused for SYSTEM_ADMIN records under the domain key.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageDomainAdmins, PermissionContext.SetGroup, c: (m) => m != null && m.Role != DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMIN);
                // Example: a record with Role STANDARD or DOMAIN_ADMIN passes, while SYSTEM_ADMIN
                // or a null model fails. Only SetGroup and SetUser get this UPDATE_SELF rule, and
                // no other domain key updates role records.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageDomainAdmins, PermissionContext.SetUser, c: (m) => m != null && m.Role != DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMIN);
                // This system-key delete has no condition. The DENIED_AT_ALL line after it carries
                // the SYSTEM_ADMIN condition.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // Deleting a SYSTEM_ADMIN role record is registered as DENIED_AT_ALL, alongside
                // the unconditional system-wide delete rule above it.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.DELETE, PermissionKeys.DENIED_AT_ALL, c: (m) => m != null && m.Role == DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMIN);
                // Domain_DeleteUser grants DELETE_SELF with no context or role condition. It sits
                // next to the narrower DeleteUser-context rules that follow.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteUser);
                // In the DeleteUser context, deleting a STANDARD user's role record needs
                // Domain_DeleteStdUser or Domain_DeleteTmpUser. Both lines carry the same role
                // condition; the temporary or permanent split is made on UserInfoBase and
                // UserInfoBaseData below.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteStdUser, PermissionContext.DeleteUser, c: (m) => m != null && m.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                // Example: in DeleteUser, a STANDARD record matches both this line and the StdUser
                // line. A DOMAIN_ADMIN record matches neither and falls to the
                // Domain_ManageDomainAdmins rule below.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteTmpUser, PermissionContext.DeleteUser, c: (m) => m != null && m.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                // Deleting a group's role record in the DeleteGroup context needs
                // Domain_DeleteGroup and a STANDARD role.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteGroup,  PermissionContext.DeleteGroup, c: (m) => m != null && m.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                // Removing a DOMAIN_ADMIN role record in one's own domain needs
                // Domain_ManageDomainAdmins, with no context restriction.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_ManageDomainAdmins, c: (m) => m != null && m.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);

                // The domain link is readable with either system key or User_ReadBaseInfoNotSelf.
                // Unlike the Guid reads above, User_ReadGroupInfoNotSelf is not listed.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.DomainInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.DomainInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.DomainInfo, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf);
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.DomainInfo, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                // The DomainInfo link of a role record can never be created, changed or removed
                // here, so a role record cannot be moved to another domain.
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.DomainInfo, PermissionTypes.CREATE, PermissionKeys.DENIED_AT_ALL);
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.DomainInfo, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
                di.AddPermission(DomainInfoRole.DomainInfoRoleKeys.DomainInfo, PermissionTypes.DELETE, PermissionKeys.DENIED_AT_ALL);

            }

            // User base rules: create and delete depend on role and, for delete, on IsTemporary.
            var ubi = new PermissionDataTypeRelation<UserInfoBase, UserInfoBase.UserInfoBaseKeys>();
            // UserInfoBase rules on the Guid check role and temporariness through the nested
            // UserInfoBaseData and DomainInfoRole. The field keys after them cover the parts of a
            // user.
            Add(ubi);
            {
                // Others' base records are readable with either system key or
                // User_ReadBaseInfoNotSelf, and one's own under ENABLED_AT_ALL.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);

                // This plain system-key CREATE has no condition, so even a user sent without role
                // data matches it.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // While a domain is created or registered in phase 1, its first user may be
                // created with Domain_CreateDomain, but only as DOMAIN_ADMIN. The model, its
                // UserInfoBaseData and its DomainInfoRole must all be non-null.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain, PermissionContext.SetDomain, c: (m) => m != null && m.UserInfoBaseData != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);
                // This repeats the SetDomain rule for RegisterDomain_phase1. Phase 2 has no
                // user-create entry here.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain, PermissionContext.RegisterDomain_phase1, c: (m) => m != null && m.UserInfoBaseData != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);
                // Creating a user whose role is SYSTEM_ADMIN is registered as DENIED_AT_ALL.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.CREATE, PermissionKeys.DENIED_AT_ALL, c: (m) => m != null && m.UserInfoBaseData != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMIN);
                // In one's own domain, Domain_CreateUser covers STANDARD users and
                // Domain_ManageDomainAdmins covers DOMAIN_ADMIN users. A user with no role matches
                // neither rule.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_CreateUser, c: (m) => m != null && m.UserInfoBaseData != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                // Example: a new user with UserInfoBaseData set and Role DOMAIN_ADMIN matches this
                // rule but not the STANDARD rule above. With UserInfoBaseData null, both fail even
                // when the role is set.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_ManageDomainAdmins, c: (m) => m != null && m.UserInfoBaseData != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN);
                // Plain UPDATE and DELETE of any user take the system key with no condition. The
                // domain keys have no context-free UPDATE_SELF on this Guid.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // Deleting a SYSTEM_ADMIN user is registered as DENIED_AT_ALL.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.DELETE, PermissionKeys.DENIED_AT_ALL, c: (m) => m != null && m.UserInfoBaseData != null && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMIN);
                // This DELETE_SELF rule has no condition, next to the two narrower rules that
                // follow.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteUser);
                // The temporary or permanent split is made on IsTemporary with "== false" or "==
                // true". When IsTemporary is null, neither the StdUser nor the TmpUser rule
                // matches; only the unconditional Domain_DeleteUser rule remains.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteStdUser, c: (m) => m != null && m.UserInfoBaseData != null && m.UserInfoBaseData.IsTemporary == false && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);
                // Example: IsTemporary true with Role STANDARD matches this line. IsTemporary true
                // with Role DOMAIN_ADMIN matches neither this line nor the StdUser line.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteTmpUser, c: (m) => m != null && m.UserInfoBaseData != null && m.UserInfoBaseData.IsTemporary == true && m.DomainInfoRole != null && m.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD);


                // Others' base data is read with User_ReadBaseInfoNotSelf and updated with
                // User_UpdateBaseInfoNotSelf. One's own is readable under ENABLED_AT_ALL and
                // updated with User_UpdateBaseInfoSelf.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoBaseData, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoBaseData, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoBaseData, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoBaseData, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoBaseData, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoBaseData, PermissionTypes.UPDATE, PermissionKeys.User_UpdateBaseInfoNotSelf);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoBaseData, PermissionTypes.UPDATE_SELF, PermissionKeys.User_UpdateBaseInfoSelf);

                // UserInfoDetail reads are registered only as READ_SELF.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoDetail, PermissionTypes.READ_SELF, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoDetail, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                // Updates use the detail key pair, User_UpdateDetailInfoNotSelf for others and
                // User_UpdateDetailInfoSelf for oneself, plus the system key.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoDetail, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoDetail, PermissionTypes.UPDATE, PermissionKeys.User_UpdateDetailInfoNotSelf);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.UserInfoDetail, PermissionTypes.UPDATE_SELF, PermissionKeys.User_UpdateDetailInfoSelf);

                // The user's role is readable for oneself under ENABLED_AT_ALL. No plain READ
                // entry is registered for this field.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.DomainInfoRole, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                // Only the system key changes any user's role without a condition. Note that the
                // domain-key rule after it is a plain UPDATE, not UPDATE_SELF.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.DomainInfoRole, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // Role change of a user through the Domain_ManageDomainAdmins key is refused when
                // the user's current role is SYSTEM_ADMIN.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.DomainInfoRole, PermissionTypes.UPDATE, PermissionKeys.Domain_ManageDomainAdmins, c: (m) => m != null && m.DomainInfoRole != null && m.DomainInfoRole.Role != DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMIN);

                // The permission diff of others accepts any of the three User_Read*NotSelf keys,
                // for base, detail or full info. Effective permissions below use the same five
                // read rules.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.READ, PermissionKeys.User_ReadDetailInfoNotSelf);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.READ, PermissionKeys.User_ReadFullInfoNotSelf);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // Without a context, the diff is changed with User_CanChangePermissionNotSelf for
                // others and User_CanChangePermissionSelf for oneself.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.User_CanChangePermissionNotSelf);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.User_CanChangePermissionSelf);

                // each referenced entity keys usage pattern
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain, PermissionContext.AddUserPermission);
                // In AddUserPermission, RemoveUserPermission and ChangeUsersPermission the
                // context-free keys are repeated without any role condition, unlike the role-split
                // group permission rules.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain, PermissionContext.RemoveUserPermission);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain, PermissionContext.ChangeUsersPermission);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.User_CanChangePermissionNotSelf, PermissionContext.AddUserPermission);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.User_CanChangePermissionNotSelf, PermissionContext.RemoveUserPermission);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE, PermissionKeys.User_CanChangePermissionNotSelf, PermissionContext.ChangeUsersPermission);

                // These are the UPDATE_SELF context entries with User_CanChangePermissionSelf, one
                // per context, the same as the UPDATE lines above.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.User_CanChangePermissionSelf, PermissionContext.AddUserPermission);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.User_CanChangePermissionSelf, PermissionContext.RemoveUserPermission);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, PermissionTypes.UPDATE_SELF, PermissionKeys.User_CanChangePermissionSelf, PermissionContext.ChangeUsersPermission);

                // PermissionInfo_Effective has read entries only, so it cannot be written through
                // this table.
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Effective, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Effective, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Effective, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Effective, PermissionTypes.READ, PermissionKeys.User_ReadDetailInfoNotSelf);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Effective, PermissionTypes.READ, PermissionKeys.User_ReadFullInfoNotSelf);
                ubi.AddPermission(UserInfoBase.UserInfoBaseKeys.PermissionInfo_Effective, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
            }

            // User base data rules: the State change rules depend on the target state.
            var udi = new PermissionDataTypeRelation<UserInfoBaseData, UserInfoBaseData.UserInfoBaseDataKeys>();
            // UserInfoBaseData holds a user's core data. Its rules add State-dependent updates and
            // a delete split on IsTemporary.
            Add(udi);
            {
                // Creation follows the UserInfoBase context pattern: the system key always,
                // Domain_CreateDomain in SetDomain and RegisterDomain_phase1, and CREATE_SELF with
                // Domain_CreateUser or Domain_ManageDomainAdmins. Here, none of these rules checks
                // the role.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain, PermissionContext.SetDomain);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain, PermissionContext.RegisterDomain_phase1);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_CreateUser);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_ManageDomainAdmins);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadBaseInfoNotSelf);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadDetailInfoNotSelf);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadFullInfoNotSelf);
                // Reading others' base data accepts any of the three User_Read*NotSelf keys, and
                // one's own is readable under ENABLED_AT_ALL.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                // AUTH is registered under ENABLED_AT_ALL, the same as on DomainInfoDetail's
                // DomainName.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.AUTH, PermissionKeys.ENABLED_AT_ALL);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.User_UpdateBaseInfoNotSelf);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.User_UpdateBaseInfoSelf);

                // ValidTo of a user may be changed with User_ChangeValidTo or the system-wide key;
                // only UPDATE is registered.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.ValidTo, PermissionTypes.UPDATE, PermissionKeys.User_ChangeValidTo);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.ValidTo, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);

                // MaxTmpUsers is registered only for UPDATE with User_CanChangeMaxTmpUsers; there
                // is no UPDATE_SELF entry and no system-wide entry.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.MaxTmpUsers, PermissionTypes.UPDATE, PermissionKeys.User_CanChangeMaxTmpUsers);

                // IsTemporary is registered only for UPDATE_SELF, with Domain_ManageDomainAdmins.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.IsTemporary, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageDomainAdmins);

                // State rules are keyed on the model's State value, and m is the record being
                // written, so this checks the target state. BLOCKED needs User_CanBlock, OK needs
                // User_CanUnblock, and DELETED is registered as DENIED_AT_ALL. The system-wide key
                // covers BLOCKED and OK only.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.State, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain, c: (m) => m != null && m.State == UserInfoBaseData.UserInfoBaseDataKeys_State.BLOCKED);
                // Example: writing State BLOCKED matches this line and the system-key line above.
                // OK matches only the next two lines, and DELETED only the DENIED_AT_ALL line. Any
                // other State value matches none of these five.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.State, PermissionTypes.UPDATE, PermissionKeys.User_CanBlock, c: (m) => m != null && m.State == UserInfoBaseData.UserInfoBaseDataKeys_State.BLOCKED);
                // These lines are the same as the BLOCKED pair, with State OK, and use
                // User_CanUnblock for the non-system key.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.State, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain, c: (m) => m != null && m.State == UserInfoBaseData.UserInfoBaseDataKeys_State.OK);
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.State, PermissionTypes.UPDATE, PermissionKeys.User_CanUnblock, c: (m) => m != null && m.State == UserInfoBaseData.UserInfoBaseDataKeys_State.OK);
                // DENIED_AT_ALL is registered with the DELETED condition. No other rule on the
                // State field names DELETED.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.State, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL, c: (m) => m != null && m.State == UserInfoBaseData.UserInfoBaseDataKeys_State.DELETED);

                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // DELETE_SELF with Domain_DeleteUser has no condition, as on UserInfoBase.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteUser);
                // Delete split for base data: Domain_DeleteStdUser for IsTemporary false and
                // Domain_DeleteTmpUser for true. A null IsTemporary matches neither rule.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteStdUser, c: (m) => m != null && m.IsTemporary == false);
                // Example: IsTemporary true selects the TmpUser rule and false the StdUser rule.
                // Unlike the UserInfoBase rules, no role is checked here.
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_DeleteTmpUser, c: (m) => m != null && m.IsTemporary == true);

                // deny
                udi.AddPermission(UserInfoBaseData.UserInfoBaseDataKeys.Creator, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
            }

            var ui = new PermissionDataTypeRelation<UserInfoDetail, UserInfoDetail.UserInfoDetailKeys>();
            // UserInfoDetail holds a user's detail record. Its rules follow the base data pattern,
            // without conditions.
            Add(ui);
            {
                // Creation mirrors UserInfoBaseData: the system key, Domain_CreateDomain in
                // SetDomain or RegisterDomain_phase1, and CREATE_SELF with Domain_CreateUser or
                // Domain_ManageDomainAdmins.
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain, PermissionContext.SetDomain);
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.CREATE, PermissionKeys.Domain_CreateDomain, PermissionContext.RegisterDomain_phase1);
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_CreateUser);
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_ManageDomainAdmins);
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                // Reading others' detail needs User_ReadDetailInfoNotSelf or
                // User_ReadFullInfoNotSelf. Unlike UserInfoBaseData, User_ReadBaseInfoNotSelf is
                // not listed.
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadDetailInfoNotSelf);
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadFullInfoNotSelf);

                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.User_UpdateDetailInfoNotSelf);
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.User_UpdateDetailInfoSelf);
                // Audit fields of user detail are registered as DENIED_AT_ALL for UPDATE.
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.Created, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
                // LastUpdate and LastUpdater are locked together with Created. No Creator entry is
                // listed for this type.
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.LastUpdate, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
                ui.AddPermission(UserInfoDetail.UserInfoDetailKeys.LastUpdater, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);
            }

            var uf = new PermissionDataTypeRelation<UserInfoFull, UserInfoFull.UserInfoFullKeys>();
            // UserInfoFull bundles the parts of a user. Each part is a field key with its own read
            // and update keys.
            Add(uf);
            {
                // The base info of others is read with User_ReadFullInfoNotSelf and changed with
                // the base-info update keys.
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserInfoBase, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserInfoBase, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserInfoBase, PermissionTypes.READ, PermissionKeys.User_ReadFullInfoNotSelf);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserInfoBase, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserInfoBase, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserInfoBase, PermissionTypes.UPDATE, PermissionKeys.User_UpdateBaseInfoNotSelf);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserInfoBase, PermissionTypes.UPDATE_SELF, PermissionKeys.User_UpdateBaseInfoSelf);

                // The auth part uses the same read and change keys as the AuthInfo block above:
                // User_ReadAuthInfoNotSelf, User_CanChangeAuthInfoNotSelf and
                // User_CanChangeAuthInfoSelf.
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.AuthInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.AuthInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.AuthInfo, PermissionTypes.READ, PermissionKeys.User_ReadAuthInfoNotSelf);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.AuthInfo, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.AuthInfo, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.AuthInfo, PermissionTypes.UPDATE, PermissionKeys.User_CanChangeAuthInfoNotSelf);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.AuthInfo, PermissionTypes.UPDATE_SELF, PermissionKeys.User_CanChangeAuthInfoSelf);

                // Group membership of others is read with User_ReadGroupInfoNotSelf.
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.GroupInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.GroupInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.GroupInfo, PermissionTypes.READ, PermissionKeys.User_ReadGroupInfoNotSelf);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.GroupInfo, PermissionTypes.READ_SELF, PermissionKeys.ENABLED_AT_ALL);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.GroupInfo, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // Plain UPDATE also accepts Domain_UpdateGroup, a domain key, next to the system
                // key.
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.GroupInfo, PermissionTypes.UPDATE, PermissionKeys.Domain_UpdateGroup);
                // Group membership in a user's full info is updated under Domain_UpdateGroup for
                // both UPDATE and UPDATE_SELF.
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.GroupInfo, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_UpdateGroup);

                // Metadata uses the User_*MetadataInfo key pairs, the same keys as the Metadata
                // field of UserMetadataInfo below.
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserMetadataInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserMetadataInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserMetadataInfo, PermissionTypes.READ, PermissionKeys.User_ReadMetadataInfoNotSelf);
                // Reading one's own metadata needs User_ReadMetadataInfoSelf, whereas the other
                // parts above are readable for oneself under ENABLED_AT_ALL.
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserMetadataInfo, PermissionTypes.READ_SELF, PermissionKeys.User_ReadMetadataInfoSelf);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserMetadataInfo, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserMetadataInfo, PermissionTypes.UPDATE, PermissionKeys.User_UpdateMetadataInfoNotSelf);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.UserMetadataInfo, PermissionTypes.UPDATE_SELF, PermissionKeys.User_UpdateMetadataInfoSelf);

                // ExternalsDomain is readable under ENABLED_AT_ALL and is never updated.
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.ExternalsDomain, PermissionTypes.READ, PermissionKeys.ENABLED_AT_ALL);
                // deny modification of readonly data
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.ExternalsDomain, PermissionTypes.UPDATE, PermissionKeys.DENIED_AT_ALL);

                // Devices have no separate read keys. The manage keys User_CanManageDevicesNotSelf
                // and User_CanManageDevicesSelf grant both reading and updating.
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.DeviceInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.DeviceInfo, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.DeviceInfo, PermissionTypes.READ, PermissionKeys.User_CanManageDevicesNotSelf);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.DeviceInfo, PermissionTypes.READ_SELF, PermissionKeys.User_CanManageDevicesSelf);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.DeviceInfo, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.DeviceInfo, PermissionTypes.UPDATE, PermissionKeys.User_CanManageDevicesNotSelf);
                uf.AddPermission(UserInfoFull.UserInfoFullKeys.DeviceInfo, PermissionTypes.UPDATE_SELF, PermissionKeys.User_CanManageDevicesSelf);
            }

            var um = new PermissionDataTypeRelation<UserMetadataInfo, UserMetadataInfo.UserMetadataInfoKeys>();
            // UserMetadataInfo has two field keys. Metadata gets read and update, and
            // ApplicationInfo gets the full create, update and delete set.
            Add(um);
            {
                // Read and update follow the usual three-key pattern: the system keys, the NotSelf
                // key for others, and the Self key for oneself.
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.Metadata, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.Metadata, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.Metadata, PermissionTypes.READ, PermissionKeys.User_ReadMetadataInfoNotSelf);
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.Metadata, PermissionTypes.READ_SELF, PermissionKeys.User_ReadMetadataInfoSelf);
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.Metadata, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.Metadata, PermissionTypes.UPDATE, PermissionKeys.User_UpdateMetadataInfoNotSelf);
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.Metadata, PermissionTypes.UPDATE_SELF, PermissionKeys.User_UpdateMetadataInfoSelf);

                // ApplicationInfo inside metadata is readable under ENABLED_AT_ALL; create, update
                // and delete use the metadata create, update and delete keys for self and
                // not-self.
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.ApplicationInfo, PermissionTypes.READ, PermissionKeys.ENABLED_AT_ALL);
                // These keys match the context-bound ApplicationInfo Id rules at the top, so both
                // places must change together.
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.ApplicationInfo, PermissionTypes.CREATE, PermissionKeys.User_CreateMetadataInfoNotSelf);
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.ApplicationInfo, PermissionTypes.CREATE_SELF, PermissionKeys.User_CreateMetadataInfoSelf);
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.ApplicationInfo, PermissionTypes.UPDATE, PermissionKeys.User_UpdateMetadataInfoNotSelf);
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.ApplicationInfo, PermissionTypes.UPDATE_SELF, PermissionKeys.User_UpdateMetadataInfoSelf);
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.ApplicationInfo, PermissionTypes.DELETE, PermissionKeys.User_DeleteMetadataInfoNotSelf);
                // ApplicationInfo has no SystemAdmin_ManageAnyDomain entries for create, update or
                // delete. System-wide create and delete of metadata are registered on
                // UserMetadataInfoData below.
                um.AddPermission(UserMetadataInfo.UserMetadataInfoKeys.ApplicationInfo, PermissionTypes.DELETE_SELF, PermissionKeys.User_DeleteMetadataInfoSelf);
            }

            var umd = new PermissionDataTypeRelation<UserMetadataInfoData, UserMetadataInfoData.UserMetadataInfoDataKeys>();
            // UserMetadataInfoData is matched on its Guid only, with the full create, read, update
            // and delete set.
            Add(umd);
            {
                // For each operation, the system key covers any user, the NotSelf key covers
                // others and the Self key covers oneself.
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.CREATE, PermissionKeys.User_CreateMetadataInfoNotSelf);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.User_CreateMetadataInfoSelf);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.READ, PermissionKeys.User_ReadMetadataInfoNotSelf);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.User_ReadMetadataInfoSelf);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.User_UpdateMetadataInfoNotSelf);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.User_UpdateMetadataInfoSelf);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.DELETE, PermissionKeys.User_DeleteMetadataInfoNotSelf);
                umd.AddPermission(UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.User_DeleteMetadataInfoSelf);
            }

            var ci = new PermissionDataTypeRelation<ContactInfo, ContactInfo.ContactInfoKeys>();
            Add(ci);
            {
                // Contact, contact data and address records in one's own domain are managed under
                // one key each for create, update and delete, and have a separate read key.
                ci.AddPermission(ContactInfo.ContactInfoKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // These are the same two keys as the ContactInfo field of DomainInfoFull:
                // Domain_ReadContact for READ_SELF and Domain_ManageContact for every self write.
                ci.AddPermission(ContactInfo.ContactInfoKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_ManageContact);
                ci.AddPermission(ContactInfo.ContactInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ci.AddPermission(ContactInfo.ContactInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                ci.AddPermission(ContactInfo.ContactInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadContact);
                ci.AddPermission(ContactInfo.ContactInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ci.AddPermission(ContactInfo.ContactInfoKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageContact);
                ci.AddPermission(ContactInfo.ContactInfoKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                ci.AddPermission(ContactInfo.ContactInfoKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_ManageContact);
            }

            var cid = new PermissionDataTypeRelation<ContactInfoData, ContactInfoData.ContactInfoDataKeys>();
            // ContactInfoData repeats the ContactInfo block key for key, apart from the type and
            // its key enum.
            Add(cid);
            {
                // If the contact keys change, this block and the ContactInfo block above must
                // change together to stay the same.
                cid.AddPermission(ContactInfoData.ContactInfoDataKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                cid.AddPermission(ContactInfoData.ContactInfoDataKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_ManageContact);
                cid.AddPermission(ContactInfoData.ContactInfoDataKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                cid.AddPermission(ContactInfoData.ContactInfoDataKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                cid.AddPermission(ContactInfoData.ContactInfoDataKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadContact);
                cid.AddPermission(ContactInfoData.ContactInfoDataKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                cid.AddPermission(ContactInfoData.ContactInfoDataKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageContact);
                cid.AddPermission(ContactInfoData.ContactInfoDataKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                cid.AddPermission(ContactInfoData.ContactInfoDataKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_ManageContact);
            }

            var adi = new PermissionDataTypeRelation<AddressInfo, AddressInfo.AddressInfoKeys>();
            // AddressInfo follows the contact pattern with Domain_ManageAddress and
            // Domain_ReadAddress, the keys of the AddressInfo field of DomainInfoFull.
            Add(adi);
            {
                // Domain_ManageAddress covers CREATE_SELF, UPDATE_SELF and DELETE_SELF, while
                // Domain_ReadAddress covers only READ_SELF.
                adi.AddPermission(AddressInfo.AddressInfoKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                adi.AddPermission(AddressInfo.AddressInfoKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.Domain_ManageAddress);
                adi.AddPermission(AddressInfo.AddressInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                adi.AddPermission(AddressInfo.AddressInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                adi.AddPermission(AddressInfo.AddressInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.Domain_ReadAddress);
                adi.AddPermission(AddressInfo.AddressInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                adi.AddPermission(AddressInfo.AddressInfoKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.Domain_ManageAddress);
                adi.AddPermission(AddressInfo.AddressInfoKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                adi.AddPermission(AddressInfo.AddressInfoKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.Domain_ManageAddress);
            }

            var dev = new PermissionDataTypeRelation<DeviceInfo, DeviceInfo.DeviceInfoKeys>();
            // DeviceInfo is matched on its Guid only. It has the same keys as the DeviceInfo field
            // of UserInfoFull, plus create and delete.
            Add(dev);
            {
                // Device records use User_CanManageDevicesSelf and User_CanManageDevicesNotSelf
                // for every action, including read, together with the system-wide keys.
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.CREATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                // User_CanManageDevicesNotSelf grants CREATE for another user's device, and the
                // same key grants READ, UPDATE and DELETE below.
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.CREATE, PermissionKeys.User_CanManageDevicesNotSelf);
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.CREATE_SELF, PermissionKeys.User_CanManageDevicesSelf);
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ManageAnyDomain);
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.SystemAdmin_ReadAnyDomain);
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.READ, PermissionKeys.User_CanManageDevicesNotSelf);
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.READ_SELF, PermissionKeys.User_CanManageDevicesSelf);
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.UPDATE, PermissionKeys.User_CanManageDevicesNotSelf);
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.UPDATE_SELF, PermissionKeys.User_CanManageDevicesSelf);
                // DELETE follows the create pattern: the system key, User_CanManageDevicesNotSelf
                // for others and User_CanManageDevicesSelf for oneself.
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.DELETE, PermissionKeys.SystemAdmin_ManageAnyDomain);
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.DELETE, PermissionKeys.User_CanManageDevicesNotSelf);
                dev.AddPermission(DeviceInfo.DeviceInfoKeys.Guid, PermissionTypes.DELETE_SELF, PermissionKeys.User_CanManageDevicesSelf);

            }

        }
        #endregion constructor

    }
}
