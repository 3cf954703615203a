/*
 * Resolves permission definitions from two sources: a fixed built-in table filled once by a static
 * constructor, and a replaceable table of external-application permissions. AllPermissionDataBase
 * is the entry point for both. Guid lookups try the built-in table and then the external one.
 * String lookups try the external table by app name plus key, and fall back to the built-in enum
 * keys only for the reserved DS2 app name. The full listing merges both tables.
 * RefreshExternalAppsPermissions swaps in the external table, and every read or write of it
 * happens under one shared lock, while the built-in table is written only during type
 * initialization.
 */
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Permission = RALROVO.Domain2.Shared.Permissions.PermissionDataModel.Permission;

namespace RALROVO.Domain2.Shared.Permissions
{
    public static class AllPermissionDataBase
    {
        /// <summary>
        /// External-app permissions keyed by AppName concatenated with ExternalAppPermissionKey,
        /// with no separator: app "Crm" with key "Read" gives "CrmRead", and so would app "Cr" with
        /// key "mRead". The whole dictionary is replaced on refresh rather than edited in place.
        /// </summary>
        static Dictionary<String, Permission> m_ExternalAppsPermissions = new Dictionary<String, Permission>();
        /// <summary>
        /// Dedicated lock object that is never reassigned, unlike the dictionary field, so every
        /// method locks on the same instance even across a refresh.
        /// </summary>
        static Object m_ExternalAppsPermissionsLock = new object();

        /// <summary>
        /// Searches the built-in table first, so a built-in Guid wins over an external permission
        /// carrying the same Guid; the external table is scanned only when the built-in lookup
        /// returns null.
        /// </summary>
        public static Permission? GetPermission(Guid guid)
        {
            var x = InternalDs2PermissionDataBase.GetPermission(guid);
            if (x == null)
            {
                lock (m_ExternalAppsPermissionsLock)
                {
                    // Linear scan over all external entries, since the dictionary is keyed by name
                    // rather than Guid; it runs inside the lock so a concurrent refresh cannot
                    // swap the field mid-enumeration.
                    x = m_ExternalAppsPermissions.Values.FirstOrDefault(p => p.Guid == guid);
                }
            }
            return x;
        }

        /// <summary>
        /// Enum keys exist only for built-in permissions, so this overload never consults the
        /// external table.
        /// </summary>
        public static Permission? GetPermission(PermissionKeys key)
        {
            return InternalDs2PermissionDataBase.GetPermission(key);
        }

        /// <summary>
        /// Builds the lookup key with the same concatenation RefreshExternalAppsPermissions uses,
        /// so an external entry takes precedence even when appName is the reserved DS2 name.
        /// </summary>
        public static Permission? GetPermission(String key, String appName)
        {
            lock (m_ExternalAppsPermissionsLock)
            {
                var x = appName + key;
                if (m_ExternalAppsPermissions.ContainsKey(x))
                {
                    return m_ExternalAppsPermissions[x];
                }
            }
            // The lock is already released here, and the built-in table needs none because only
            // its static constructor writes it. For the reserved name, key must be a
            // PermissionKeys member name such as "Domain_ReadDomain"; Enum.TryParse here is
            // case-sensitive and also accepts numeric strings, and any key it cannot parse yields
            // null.
            if (appName == AppNameReserved.DS2.ToString())
            {
                if(Enum.TryParse(key, out PermissionKeys pk))
                {
                    return GetPermission(pk);
                }
            }
            return null;
        }

        /// <summary>
        /// Snapshot of both tables: built-in entries first, then external ones, with Union dropping
        /// entries that are equal under Permission's default equality. ToArray runs inside the
        /// lock, so a later refresh does not change the result.
        /// </summary>
        public static Permission[] GetPermissionDatabase()
        {
            lock (m_ExternalAppsPermissionsLock)
            {
                return InternalDs2PermissionDataBase.GetPermissionDatabase().Union(m_ExternalAppsPermissions.Values).ToArray();
            }
        }

        /// <summary>
        /// Groups come only from the built-in table; external permissions contribute none.
        /// </summary>
        public static Group[] GetPossibleGroups()
        {
            return InternalDs2PermissionDataBase.GetPossibleGroups();
        }

        /// <summary>
        /// Replaces the whole external set, so entries missing from the new sequence disappear from
        /// every lookup.
        /// </summary>
        public static void RefreshExternalAppsPermissions(IEnumerable<Permission> permission)
        {
            lock (m_ExternalAppsPermissionsLock)
            {
                m_ExternalAppsPermissions.Clear();
                // ToDictionary throws on a duplicate AppName+ExternalAppPermissionKey pair, and
                // also on a null sequence. Because Clear already ran, the field then still points
                // at the emptied old dictionary, and lookups find no external permissions.
                m_ExternalAppsPermissions = permission.ToDictionary(x => x.AppName + x.ExternalAppPermissionKey, x => x);
            }
        }
    }

    /// <summary>
    /// Base Permission Database
    /// </summary>
    public static class InternalDs2PermissionDataBase
    {
        // read only -> no writting unless init.
        static readonly List<Group> m_Groups = new List<Group>();
        /// <summary>
        /// Keyed by PermissionKeys, so each enum key maps to at most one permission; only the
        /// static constructor adds entries, through Add.
        /// </summary>
        static readonly Dictionary<PermissionKeys, Permission> m_Permissions = new Dictionary<PermissionKeys, Permission>();

        /// <summary>
        /// Linear scan over the values, because Guids are not indexed.
        /// </summary>
        public static Permission? GetPermission(Guid guid)
        {
            return m_Permissions.Values.FirstOrDefault(x => x.Guid == guid);
        }

        public static Permission? GetPermission(PermissionKeys key)
        {
            // Returns null for an enum member that the static constructor never added.
            if (m_Permissions.ContainsKey(key) == true)
                return m_Permissions[key];
            else return null;
        }

        /// <summary>
        /// Get internal DS2 database.
        /// </summary>
        public static Permission[] GetPermissionDatabase()
        {
            // A new array on each call, so callers cannot add or remove table entries through it.
            return m_Permissions.Values.ToArray();
        }

        /// <summary>
        /// Returns all groups that Domain has internally.
        /// </summary>
        public static Group[] GetPossibleGroups()
        {
            // A new array of the groups in insertion order: SystemAdmin, Domain, User.
            return m_Groups.ToArray();
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so two entries with the same PermissionKeys
        /// would make type initialization fail, and every later use of this class would throw
        /// TypeInitializationException.
        /// </summary>
        static void Add(Permission permission)
        {
            m_Permissions.Add(permission.Key, permission);
        }

        #region GENERATED PERMISSION DATABASE
        /// <summary>
        /// Runs once, before the first access to any member of the class. It creates three groups,
        /// each followed by its permissions: 7 for SystemAdmin, 28 for Domain and 31 for User, 66
        /// in all. Each Permission gets a fixed Guid, its enum key and its group, with the last two
        /// constructor arguments null.
        /// </summary>
        static InternalDs2PermissionDataBase()
        {
            // Every permission added below, up to the next group, refers to this same Group
            // instance.
            Group SystemAdmin = new Group(new Guid("{13E06499-F810-4C12-BF7C-CFAC8B8DA138}"), PermissionGroupKeys.SystemAdmin);
            m_Groups.Add(SystemAdmin);
            Add(new Permission(new Guid("{C9D4D4D8-64D3-446C-81B8-AE0978645850}"), PermissionKeys.SystemAdmin_ReadDomainDefault, SystemAdmin, null, null));
            Add(new Permission(new Guid("{4DAF64B2-705D-421F-A339-FEE0942B60BE}"), PermissionKeys.SystemAdmin_UpdateDomainDefault, SystemAdmin, null, null));
            Add(new Permission(new Guid("{2CD9B162-ABFA-4D89-99B8-2749455ECEFE}"), PermissionKeys.SystemAdmin_ReadRoleDefault, SystemAdmin, null, null));
            Add(new Permission(new Guid("{B5FF4C8B-5B1B-4DA1-8F3E-686D60A97135}"), PermissionKeys.SystemAdmin_UpdateRoleDefault, SystemAdmin, null, null));
            Add(new Permission(new Guid("{C646F648-8626-4FF3-A669-A57558AF3296}"), PermissionKeys.SystemAdmin_ManageAnyDomain, SystemAdmin, null, null));
            Add(new Permission(new Guid("{F651E95B-9F21-4F70-89C5-73F082754C9B}"), PermissionKeys.SystemAdmin_ReadAnyDomain, SystemAdmin, null, null));
            Add(new Permission(new Guid("{A83F8D9D-EECD-4FB4-A9E7-87C5390ADEC6}"), PermissionKeys.SystemAdmin_AuthenticateImperson, SystemAdmin, null, null));

            Group Domain = new Group(new Guid("{E6CBB168-44EE-40DB-A15A-AA50984D6DAB}"), PermissionGroupKeys.Domain);
            m_Groups.Add(Domain);
            Add(new Permission(new Guid("{3A5ED11E-2C0A-4009-85E0-EF5E5D2CC8A4}"), PermissionKeys.Domain_AuthenticateImperson, Domain, null, null));
            Add(new Permission(new Guid("{0864DBD1-4796-46DC-A46D-3B915E00C2A9}"), PermissionKeys.Domain_ReadRoleDefault, Domain, null, null));
            Add(new Permission(new Guid("{6CDE2367-6D93-4258-8912-A4ADADCAB1F7}"), PermissionKeys.Domain_UpdateRoleDefault, Domain, null, null));
            Add(new Permission(new Guid("{5ADDB5E5-5852-444F-9BC7-F71910BAA020}"), PermissionKeys.Domain_CreateDomain, Domain, null, null));
            Add(new Permission(new Guid("{4E790004-BAE1-45EA-9A66-182E331942F4}"), PermissionKeys.Domain_ReadDomain, Domain, null, null));
            Add(new Permission(new Guid("{CB75E041-75AB-4023-A77C-D17B3AB68AE9}"), PermissionKeys.Domain_UpdateDomain, Domain, null, null));
            Add(new Permission(new Guid("{517DDBD1-0CC2-4002-87EE-C327647D045F}"), PermissionKeys.Domain_DeleteDomain, Domain, null, null));
            Add(new Permission(new Guid("{E8C2EEBE-644F-44C3-B89E-594C8F6CD7EB}"), PermissionKeys.Domain_ReadAddress, Domain, null, null));
            Add(new Permission(new Guid("{8EEC1AEF-0A60-453B-8CBC-0F7DC5DA5923}"), PermissionKeys.Domain_ManageAddress, Domain, null, null));
            Add(new Permission(new Guid("{0C6796A2-5DF2-4686-AE3D-B8211719A3DF}"), PermissionKeys.Domain_ReadContact, Domain, null, null));
            Add(new Permission(new Guid("{31A93153-0D3A-4D85-A04F-73BE8E4C769A}"), PermissionKeys.Domain_ManageContact, Domain, null, null));
            Add(new Permission(new Guid("{E67AACED-6E7A-497C-822E-F01A6E025F97}"), PermissionKeys.Domain_ReadDomainAdmins, Domain, null, null));
            Add(new Permission(new Guid("{C39121C6-C299-45DE-8169-71BB283D4067}"), PermissionKeys.Domain_ManageDomainAdmins, Domain, null, null));
            Add(new Permission(new Guid("{31C59B9C-2AA5-4B95-857C-3779A6E7C8AF}"), PermissionKeys.Domain_ReadAuthTypePolicy, Domain, null, null));
            Add(new Permission(new Guid("{8E5785E2-4C4F-445B-94DC-9D99F39D54C8}"), PermissionKeys.Domain_ManageAuthTypePolicy, Domain, null, null));
            Add(new Permission(new Guid("{421A3895-CC48-4BF7-A228-4F8F4DF116E3}"), PermissionKeys.Domain_ReadLimitations, Domain, null, null));
            Add(new Permission(new Guid("{3C5FC09E-BF73-4D84-B2DF-3C6C4E9896FD}"), PermissionKeys.Domain_ManageLimitations, Domain, null, null));
            Add(new Permission(new Guid("{8CE2FA44-7897-429A-BB95-18259097A0B3}"), PermissionKeys.Domain_ChangeValidTo, Domain, null, null));
            Add(new Permission(new Guid("{DB4AE01E-79EB-4FB9-B45F-47F0C43C3428}"), PermissionKeys.Domain_ChangeState, Domain, null, null));
            Add(new Permission(new Guid("{15A75BA5-EB13-4978-A92F-AFC4CCE52D3E}"), PermissionKeys.Domain_CreateGroup, Domain, null, null));
            Add(new Permission(new Guid("{F3B19862-B4E4-4758-A592-37B72536B5FB}"), PermissionKeys.Domain_UpdateGroup, Domain, null, null));
            Add(new Permission(new Guid("{D59A0BAF-6B1D-46B4-9DE7-4B5BF93C587B}"), PermissionKeys.Domain_DeleteGroup, Domain, null, null));
            Add(new Permission(new Guid("{5B182DC3-E151-44EC-8FB8-088C2964C8B1}"), PermissionKeys.Domain_CanChangeGroupPermissionStd, Domain, null, null));
            Add(new Permission(new Guid("{9A1C02E2-0514-45F5-957C-05E78273533A}"), PermissionKeys.Domain_CanChangeGroupPermissionAdm, Domain, null, null));
            Add(new Permission(new Guid("{0C813B42-51D4-412F-A18B-BFCB06246876}"), PermissionKeys.Domain_CreateUser, Domain, null, null));
            Add(new Permission(new Guid("{01091355-BC3B-4D15-856A-E0D7CC60547D}"), PermissionKeys.Domain_DeleteUser, Domain, null, null));
            Add(new Permission(new Guid("{31375F92-C027-4FC1-83E3-EF21A31C3304}"), PermissionKeys.Domain_DeleteStdUser, Domain, null, null));
            Add(new Permission(new Guid("{97823ECB-1A08-41E5-A6C0-1F51ADEC892C}"), PermissionKeys.Domain_DeleteTmpUser, Domain, null, null));

            Group User = new Group(new Guid("{65B25720-E3BC-4FCC-8780-1C9AF18FEAA9}"), PermissionGroupKeys.User);
            m_Groups.Add(User);
            Add(new Permission(new Guid("{CA807CFB-8378-4763-8C6C-F8D86F79E249}"), PermissionKeys.User_PLACEHOLDER_NoRights, User, null, null));
            Add(new Permission(new Guid("{EBD9B1A4-72F9-4A87-AF01-DD1928270E12}"), PermissionKeys.User_ReadBaseInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{8E1900E1-FAC2-43C1-9593-B11A828E8EEC}"), PermissionKeys.User_UpdateBaseInfoSelf, User, null, null));
            Add(new Permission(new Guid("{9E5E46BF-56CF-4A0E-A82A-6AE937EBE34F}"), PermissionKeys.User_UpdateBaseInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{73C4526F-4FDF-41F7-85F6-34E9C3A1833B}"), PermissionKeys.User_ReadDetailInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{0051C49A-C384-45C0-BA10-82CDDB2C89B4}"), PermissionKeys.User_UpdateDetailInfoSelf, User, null, null));
            Add(new Permission(new Guid("{1A11619A-C32B-439A-B65B-D845FDFAE229}"), PermissionKeys.User_UpdateDetailInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{B795C3E6-B4CE-422E-B98A-6194DA41C4A0}"), PermissionKeys.User_ReadFullInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{429177E2-6F55-4A6D-87E9-060E0F3389EC}"), PermissionKeys.User_CreateMetadataInfoSelf, User, null, null));
            Add(new Permission(new Guid("{EFBB9A18-55F8-4F6D-B3E9-07CA673D6942}"), PermissionKeys.User_CreateMetadataInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{97CE3045-6629-40F9-AAB6-5494250BA10E}"), PermissionKeys.User_ReadMetadataInfoSelf, User, null, null));
            Add(new Permission(new Guid("{F3242D5C-FEBB-4C04-B3CA-176C9AA0DB48}"), PermissionKeys.User_ReadMetadataInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{14E1A7A1-497F-4F5A-BE1C-9680A09E1723}"), PermissionKeys.User_UpdateMetadataInfoSelf, User, null, null));
            Add(new Permission(new Guid("{24D1D79A-7CB1-4AA8-92C2-2AFE2F891132}"), PermissionKeys.User_UpdateMetadataInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{F256EFF8-FF5E-47D7-9D75-AF4EB80230D8}"), PermissionKeys.User_DeleteMetadataInfoSelf, User, null, null));
            Add(new Permission(new Guid("{53D6C5DB-E1FF-4CCC-B133-C74CDEC06166}"), PermissionKeys.User_DeleteMetadataInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{2378941B-52DC-460F-9F60-270950DF40D1}"), PermissionKeys.User_ChangeValidTo, User, null, null));
            Add(new Permission(new Guid("{C7793068-0315-4613-8B52-8470F910FF91}"), PermissionKeys.User_CanBlock, User, null, null));
            Add(new Permission(new Guid("{23A4D40F-3423-4FCE-A48E-9F7DB7112CDC}"), PermissionKeys.User_CanUnblock, User, null, null));
            Add(new Permission(new Guid("{3D26A89E-2737-4EEE-9344-402E8D1E817E}"), PermissionKeys.User_CanChangeMaxTmpUsers, User, null, null));
            Add(new Permission(new Guid("{B3049A7F-668E-4A9C-AF1C-D06F0328D0CD}"), PermissionKeys.User_ReadAuthInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{29AB9427-E33B-4925-BBDC-EE81BF4C2869}"), PermissionKeys.User_CanChangeAuthInfoSelf, User, null, null));
            Add(new Permission(new Guid("{02AB8C70-B327-4CC0-8372-B8FC94BA7581}"), PermissionKeys.User_CanChangeAuthInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{0FCAD483-54C2-45FE-8E6C-58A4589C7867}"), PermissionKeys.User_ReadGroupInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{8E57CD06-7A10-4043-9A6D-36716BE56801}"), PermissionKeys.User_CanChangeGroupInfoSelf, User, null, null));
            Add(new Permission(new Guid("{E5D79C48-7ABE-4097-9203-3013242BB55A}"), PermissionKeys.User_CanChangeGroupInfoNotSelf, User, null, null));
            Add(new Permission(new Guid("{5AA8DAF3-05F5-4D99-A5FD-D560A31C285D}"), PermissionKeys.User_ReadPermissionNotSelf, User, null, null));
            Add(new Permission(new Guid("{0639A7EB-D8AA-4397-A05E-AD0864C22131}"), PermissionKeys.User_CanChangePermissionSelf, User, null, null));
            Add(new Permission(new Guid("{CFCAE12A-CA63-4ED8-B778-F5D1A57EC1DD}"), PermissionKeys.User_CanChangePermissionNotSelf, User, null, null));
            Add(new Permission(new Guid("{D34C3A46-448F-4058-810A-320196C6AB68}"), PermissionKeys.User_CanManageDevicesSelf, User, null, null));
            Add(new Permission(new Guid("{3F1F20E7-FA92-4014-8E34-5B6C5884FFC3}"), PermissionKeys.User_CanManageDevicesNotSelf, User, null, null));
        }
        #endregion
    }
}
