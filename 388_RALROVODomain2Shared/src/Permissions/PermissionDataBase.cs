/*
 * Holds a fixed, process-wide catalogue of permissions and the groups they belong to, built once
 * by the static constructor and afterwards only read. Each permission is stored in a dictionary
 * under its PermissionKeys value, and it also carries a hard-coded GUID and one of the group
 * objects created alongside it. Lookups go by key through the dictionary, or by GUID through a
 * scan of all values. The two array getters return fresh arrays of the current values and groups.
 * No public member adds or removes entries, so the class only ever returns what the constructor
 * registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Domain2.Shared.Permissions
{
    /// <summary>
    /// Static, so there is one shared catalogue. The runtime runs the static constructor before the
    /// first member is used, so callers never see the fields unfilled.
    /// </summary>
    public static class PermissionDataBase
    {
        /// <summary>
        /// Groups in the order the static constructor adds them: SystemAdmin, Domain, User.
        /// GetPossibleGroups returns them in this order.
        /// </summary>
        private static readonly List<PermissionDataModel.Group> m_Groups;
        /// <summary>
        /// Keyed by PermissionKeys, so each key maps to at most one permission. readonly only fixes
        /// the reference to the dictionary; its contents are written only through Add during static
        /// construction.
        /// </summary>
        private static readonly Dictionary<PermissionDataKeys.PermissionKeys, PermissionDataModel.Permission> m_Permissions;

        /// <summary>
        /// Looks up a permission by its GUID instead of its key.
        /// </summary>
        public static PermissionDataModel.Permission GetPermission(Guid guid)
        {
            // A linear scan over every registered permission, unlike the key lookup. It returns
            // null when no registered permission has that GUID.
            return m_Permissions.Values.FirstOrDefault(x => x.Guid == guid);
        }

        /// <summary>
        /// Looks up a permission by its PermissionKeys value.
        /// </summary>
        public static PermissionDataModel.Permission GetPermission(PermissionDataKeys.PermissionKeys key)
        {
            // Checking ContainsKey before using the indexer turns a missing key into a null
            // result. The indexer alone would throw KeyNotFoundException.
            if (m_Permissions.ContainsKey(key))
                return m_Permissions[key];

            return null;
        }

        /// <summary>
        /// Returns every registered permission.
        /// </summary>
        public static PermissionDataModel.Permission[] GetPermissionDatabase()
        {
            // ToArray builds a new array on each call, so a caller that changes the array leaves
            // the catalogue untouched, although the Permission objects in it are the shared ones.
            // Dictionary does not promise to enumerate in insertion order, so callers should not
            // rely on the order of this array.
            return m_Permissions.Values.ToArray();
        }

        /// <summary>
        /// Returns every group, as a new array in list order.
        /// </summary>
        public static PermissionDataModel.Group[] GetPossibleGroups()
        {
            // The array holds the same Group instances that were passed to the permission
            // constructors, so the group objects are shared rather than duplicated.
            return m_Groups.ToArray();
        }

        /// <summary>
        /// Registers one permission under its own Key.
        /// </summary>
        private static void Add(PermissionDataModel.Permission permission)
        {
            // Dictionary.Add throws ArgumentException if the key is already present. Registering
            // two permissions with the same PermissionKeys value would therefore make the static
            // constructor fail, and every later use of the class would then throw
            // TypeInitializationException. GUIDs are not checked for uniqueness here.
            m_Permissions.Add(permission.Key, permission);
        }

        /// <summary>
        /// Runs once per process, before the class is first used. The two collections must be
        /// created first because Add writes into m_Permissions. Each group is also created and
        /// added to m_Groups before the permissions that refer to it.
        /// </summary>
        static PermissionDataBase()
        {
            m_Groups = new List<PermissionDataModel.Group>();
            m_Permissions = new Dictionary<PermissionDataKeys.PermissionKeys, PermissionDataModel.Permission>();

            // SystemAdmin ############################################################################################
            var systemAdminGroup = new PermissionDataModel.Group(new Guid("{13E06499-F810-4C12-BF7C-CFAC8B8DA138}"), PermissionDataKeys.PermissionGroupKeys.SystemAdmin);
            // Adding the group straight after creating it fixes its position in GetPossibleGroups;
            // SystemAdmin comes first.
            m_Groups.Add(systemAdminGroup);

            // The GUIDs are literals, so a given key has the same GUID in every run. That lets a
            // GUID received from elsewhere be mapped back to its permission with
            // GetPermission(Guid).
            Add(new PermissionDataModel.Permission(new Guid("{C9D4D4D8-64D3-446C-81B8-AE0978645850}"), PermissionDataKeys.PermissionKeys.SystemAdmin_ReadDomainDefault, systemAdminGroup));
            Add(new PermissionDataModel.Permission(new Guid("{4DAF64B2-705D-421F-A339-FEE0942B60BE}"), PermissionDataKeys.PermissionKeys.SystemAdmin_UpdateDomainDefault, systemAdminGroup));

            Add(new PermissionDataModel.Permission(new Guid("{2CD9B162-ABFA-4D89-99B8-2749455ECEFE}"), PermissionDataKeys.PermissionKeys.SystemAdmin_ReadRoleDefault, systemAdminGroup));
            Add(new PermissionDataModel.Permission(new Guid("{B5FF4C8B-5B1B-4DA1-8F3E-686D60A97135}"), PermissionDataKeys.PermissionKeys.SystemAdmin_UpdateRoleDefault, systemAdminGroup));

            Add(new PermissionDataModel.Permission(new Guid("{C646F648-8626-4FF3-A669-A57558AF3296}"), PermissionDataKeys.PermissionKeys.SystemAdmin_ManageAnyDomain, systemAdminGroup));


            Add(new PermissionDataModel.Permission(new Guid("{F651E95B-9F21-4F70-89C5-73F082754C9B}"), PermissionDataKeys.PermissionKeys.SystemAdmin_ReadAnyDomain, systemAdminGroup));


            // Domain #################################################################################################
            var domainGroup = new PermissionDataModel.Group(new Guid("{E6CBB168-44EE-40DB-A15A-AA50984D6DAB}"), PermissionDataKeys.PermissionGroupKeys.Domain);
            // Second group in m_Groups. The permissions below, up to the User section, are created
            // with this group object.
            m_Groups.Add(domainGroup);

            // Every entry follows the same shape: a literal GUID, a key and the group object
            // created just above.
            Add(new PermissionDataModel.Permission(new Guid("{3A5ED11E-2C0A-4009-85E0-EF5E5D2CC8A4}"), PermissionDataKeys.PermissionKeys.Domain_AuthenticateImperson, domainGroup));

            Add(new PermissionDataModel.Permission(new Guid("{0864DBD1-4796-46DC-A46D-3B915E00C2A9}"), PermissionDataKeys.PermissionKeys.Domain_ReadRoleDefault, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{6CDE2367-6D93-4258-8912-A4ADADCAB1F7}"), PermissionDataKeys.PermissionKeys.Domain_UpdateRoleDefault, domainGroup));


            Add(new PermissionDataModel.Permission(new Guid("{5ADDB5E5-5852-444F-9BC7-F71910BAA020}"), PermissionDataKeys.PermissionKeys.Domain_CreateDomain, domainGroup));

            Add(new PermissionDataModel.Permission(new Guid("{4E790004-BAE1-45EA-9A66-182E331942F4}"), PermissionDataKeys.PermissionKeys.Domain_ReadDomain, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{CB75E041-75AB-4023-A77C-D17B3AB68AE9}"), PermissionDataKeys.PermissionKeys.Domain_UpdateDomain, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{517DDBD1-0CC2-4002-87EE-C327647D045F}"), PermissionDataKeys.PermissionKeys.Domain_DeleteDomain, domainGroup));

            Add(new PermissionDataModel.Permission(new Guid("{E8C2EEBE-644F-44C3-B89E-594C8F6CD7EB}"), PermissionDataKeys.PermissionKeys.Domain_ReadAddress, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{8EEC1AEF-0A60-453B-8CBC-0F7DC5DA5923}"), PermissionDataKeys.PermissionKeys.Domain_ManageAddress, domainGroup));


            Add(new PermissionDataModel.Permission(new Guid("{0C6796A2-5DF2-4686-AE3D-B8211719A3DF}"), PermissionDataKeys.PermissionKeys.Domain_ReadContact, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{31A93153-0D3A-4D85-A04F-73BE8E4C769A}"), PermissionDataKeys.PermissionKeys.Domain_ManageContact, domainGroup));


            Add(new PermissionDataModel.Permission(new Guid("{E67AACED-6E7A-497C-822E-F01A6E025F97}"), PermissionDataKeys.PermissionKeys.Domain_ReadDomainAdmins, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{C39121C6-C299-45DE-8169-71BB283D4067}"), PermissionDataKeys.PermissionKeys.Domain_ManageDomainAdmins, domainGroup));


            Add(new PermissionDataModel.Permission(new Guid("{31C59B9C-2AA5-4B95-857C-3779A6E7C8AF}"), PermissionDataKeys.PermissionKeys.Domain_ReadAuthTypePolicy, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{8E5785E2-4C4F-445B-94DC-9D99F39D54C8}"), PermissionDataKeys.PermissionKeys.Domain_ManageAuthTypePolicy, domainGroup));


            Add(new PermissionDataModel.Permission(new Guid("{421A3895-CC48-4BF7-A228-4F8F4DF116E3}"), PermissionDataKeys.PermissionKeys.Domain_ReadLimitations, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{3C5FC09E-BF73-4D84-B2DF-3C6C4E9896FD}"), PermissionDataKeys.PermissionKeys.Domain_ManageLimitations, domainGroup));


            Add(new PermissionDataModel.Permission(new Guid("{8CE2FA44-7897-429A-BB95-18259097A0B3}"), PermissionDataKeys.PermissionKeys.Domain_ChangeValidTo, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{DB4AE01E-79EB-4FB9-B45F-47F0C43C3428}"), PermissionDataKeys.PermissionKeys.Domain_ChangeState, domainGroup));


            Add(new PermissionDataModel.Permission(new Guid("{15A75BA5-EB13-4978-A92F-AFC4CCE52D3E}"), PermissionDataKeys.PermissionKeys.Domain_CreateGroup, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{F3B19862-B4E4-4758-A592-37B72536B5FB}"), PermissionDataKeys.PermissionKeys.Domain_UpdateGroup, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{D59A0BAF-6B1D-46B4-9DE7-4B5BF93C587B}"), PermissionDataKeys.PermissionKeys.Domain_DeleteGroup, domainGroup));


            // The Std and Adm variants are separate entries with their own keys and GUIDs; nothing
            // in this class relates one to the other.
            Add(new PermissionDataModel.Permission(new Guid("{5B182DC3-E151-44EC-8FB8-088C2964C8B1}"), PermissionDataKeys.PermissionKeys.Domain_CanChangeGroupPermissionStd, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{9A1C02E2-0514-45F5-957C-05E78273533A}"), PermissionDataKeys.PermissionKeys.Domain_CanChangeGroupPermissionAdm, domainGroup));


            Add(new PermissionDataModel.Permission(new Guid("{0C813B42-51D4-412F-A18B-BFCB06246876}"), PermissionDataKeys.PermissionKeys.Domain_CreateUser, domainGroup));

            Add(new PermissionDataModel.Permission(new Guid("{01091355-BC3B-4D15-856A-E0D7CC60547D}"), PermissionDataKeys.PermissionKeys.Domain_DeleteUser, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{31375F92-C027-4FC1-83E3-EF21A31C3304}"), PermissionDataKeys.PermissionKeys.Domain_DeleteStdUser, domainGroup));
            Add(new PermissionDataModel.Permission(new Guid("{97823ECB-1A08-41E5-A6C0-1F51ADEC892C}"), PermissionDataKeys.PermissionKeys.Domain_DeleteTmpUser, domainGroup));

            // User ###################################################################################################
            var userGroup = new PermissionDataModel.Group(new Guid("{65B25720-E3BC-4FCC-8780-1C9AF18FEAA9}"), PermissionDataKeys.PermissionGroupKeys.User);
            // Third and last group in m_Groups.
            m_Groups.Add(userGroup);

            // Registered like any other entry, so it is returned by both lookups and by
            // GetPermissionDatabase.
            Add(new PermissionDataModel.Permission(new Guid("{CA807CFB-8378-4763-8C6C-F8D86F79E249}"), PermissionDataKeys.PermissionKeys.User_PLACEHOLDER_NoRights, userGroup));


            Add(new PermissionDataModel.Permission(new Guid("{EBD9B1A4-72F9-4A87-AF01-DD1928270E12}"), PermissionDataKeys.PermissionKeys.User_ReadBaseInfoNotSelf, userGroup));

            // Self and NotSelf variants are separate entries with their own keys and GUIDs.
            // Nothing here links the two members of a pair, so a lookup returns only the exact
            // variant asked for.
            Add(new PermissionDataModel.Permission(new Guid("{8E1900E1-FAC2-43C1-9593-B11A828E8EEC}"), PermissionDataKeys.PermissionKeys.User_UpdateBaseInfoSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{9E5E46BF-56CF-4A0E-A82A-6AE937EBE34F}"), PermissionDataKeys.PermissionKeys.User_UpdateBaseInfoNotSelf, userGroup));


            Add(new PermissionDataModel.Permission(new Guid("{73C4526F-4FDF-41F7-85F6-34E9C3A1833B}"), PermissionDataKeys.PermissionKeys.User_ReadDetailInfoNotSelf, userGroup));

            Add(new PermissionDataModel.Permission(new Guid("{0051C49A-C384-45C0-BA10-82CDDB2C89B4}"), PermissionDataKeys.PermissionKeys.User_UpdateDetailInfoSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{1A11619A-C32B-439A-B65B-D845FDFAE229}"), PermissionDataKeys.PermissionKeys.User_UpdateDetailInfoNotSelf, userGroup));


            Add(new PermissionDataModel.Permission(new Guid("{B795C3E6-B4CE-422E-B98A-6194DA41C4A0}"), PermissionDataKeys.PermissionKeys.User_ReadFullInfoNotSelf, userGroup));


            Add(new PermissionDataModel.Permission(new Guid("{429177E2-6F55-4A6D-87E9-060E0F3389EC}"), PermissionDataKeys.PermissionKeys.User_CreateMetadataInfoSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{EFBB9A18-55F8-4F6D-B3E9-07CA673D6942}"), PermissionDataKeys.PermissionKeys.User_CreateMetadataInfoNotSelf, userGroup));

            Add(new PermissionDataModel.Permission(new Guid("{97CE3045-6629-40F9-AAB6-5494250BA10E}"), PermissionDataKeys.PermissionKeys.User_ReadMetadataInfoSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{F3242D5C-FEBB-4C04-B3CA-176C9AA0DB48}"), PermissionDataKeys.PermissionKeys.User_ReadMetadataInfoNotSelf, userGroup));

            Add(new PermissionDataModel.Permission(new Guid("{14E1A7A1-497F-4F5A-BE1C-9680A09E1723}"), PermissionDataKeys.PermissionKeys.User_UpdateMetadataInfoSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{24D1D79A-7CB1-4AA8-92C2-2AFE2F891132}"), PermissionDataKeys.PermissionKeys.User_UpdateMetadataInfoNotSelf, userGroup));

            Add(new PermissionDataModel.Permission(new Guid("{F256EFF8-FF5E-47D7-9D75-AF4EB80230D8}"), PermissionDataKeys.PermissionKeys.User_DeleteMetadataInfoSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{53D6C5DB-E1FF-4CCC-B133-C74CDEC06166}"), PermissionDataKeys.PermissionKeys.User_DeleteMetadataInfoNotSelf, userGroup));


            Add(new PermissionDataModel.Permission(new Guid("{2378941B-52DC-460F-9F60-270950DF40D1}"), PermissionDataKeys.PermissionKeys.User_ChangeValidTo, userGroup));


            Add(new PermissionDataModel.Permission(new Guid("{C7793068-0315-4613-8B52-8470F910FF91}"), PermissionDataKeys.PermissionKeys.User_CanBlock, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{23A4D40F-3423-4FCE-A48E-9F7DB7112CDC}"), PermissionDataKeys.PermissionKeys.User_CanUnblock, userGroup));


            Add(new PermissionDataModel.Permission(new Guid("{3D26A89E-2737-4EEE-9344-402E8D1E817E}"), PermissionDataKeys.PermissionKeys.User_CanChangeMaxTmpUsers, userGroup));


            Add(new PermissionDataModel.Permission(new Guid("{B3049A7F-668E-4A9C-AF1C-D06F0328D0CD}"), PermissionDataKeys.PermissionKeys.User_ReadAuthInfoNotSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{29AB9427-E33B-4925-BBDC-EE81BF4C2869}"), PermissionDataKeys.PermissionKeys.User_CanChangeAuthInfoSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{02AB8C70-B327-4CC0-8372-B8FC94BA7581}"), PermissionDataKeys.PermissionKeys.User_CanChangeAuthInfoNotSelf, userGroup));

            Add(new PermissionDataModel.Permission(new Guid("{0FCAD483-54C2-45FE-8E6C-58A4589C7867}"), PermissionDataKeys.PermissionKeys.User_ReadGroupInfoNotSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{8E57CD06-7A10-4043-9A6D-36716BE56801}"), PermissionDataKeys.PermissionKeys.User_CanChangeGroupInfoSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{E5D79C48-7ABE-4097-9203-3013242BB55A}"), PermissionDataKeys.PermissionKeys.User_CanChangeGroupInfoNotSelf, userGroup));

            Add(new PermissionDataModel.Permission(new Guid("{5AA8DAF3-05F5-4D99-A5FD-D560A31C285D}"), PermissionDataKeys.PermissionKeys.User_ReadPermissionNotSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{0639A7EB-D8AA-4397-A05E-AD0864C22131}"), PermissionDataKeys.PermissionKeys.User_CanChangePermissionSelf, userGroup));
            Add(new PermissionDataModel.Permission(new Guid("{CFCAE12A-CA63-4ED8-B778-F5D1A57EC1DD}"), PermissionDataKeys.PermissionKeys.User_CanChangePermissionNotSelf, userGroup));


            Add(new PermissionDataModel.Permission(new Guid("{D34C3A46-448F-4058-810A-320196C6AB68}"), PermissionDataKeys.PermissionKeys.User_CanManageDevicesSelf, userGroup));
            // Last registration. After this, neither collection is changed again for the life of
            // the process.
            Add(new PermissionDataModel.Permission(new Guid("{3F1F20E7-FA92-4014-8E34-5B6C5884FFC3}"), PermissionDataKeys.PermissionKeys.User_CanManageDevicesNotSelf, userGroup));

        }
    }
}
