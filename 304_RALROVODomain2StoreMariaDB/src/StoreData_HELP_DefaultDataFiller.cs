/*
 * Fills the permission catalog and the role permission tables with their default content.
 * Create_Permissions empties c_permission_group and c_permission and rewrites them from
 * PermissionDataBase. Create_RoleDefaultAndLimitPermissions sorts every permission key into User,
 * DomainAdmin and SystemOwner lists, empties both role tables and writes each list through
 * InsertPermission. InsertNewPermission adds the SetApplicationUserRole permission to the catalog
 * and grants it to DomainAdmin. Each statement runs as its own command on a connection from
 * Store.GetConn with an empty transaction name, so a failure stops the method and leaves the rows
 * written so far in place.
 */
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Store.MariaDB
{
    #region StoreData_HELP_PermissionsDataFiller

    public class StoreData_HELP_DefaultDataFiller
    {
        /// <summary>
        /// Creating this filler constructs a Store, which blocks until a database connection
        /// succeeds or throws after about a minute of retries.
        /// </summary>
        private Store m_store = new Store();

        public void InsertNewPermission()
        {
            // The permission comes from PermissionDataBase, so its Guid, group Guid and name match
            // what Create_Permissions writes for the same key.
            Shared.Permissions.PermissionDataModel.Permission permission = Shared.Permissions.PermissionDataBase.GetPermission(Shared.Permissions.PermissionDataKeys.PermissionKeys.SetApplicationUserRole);
            // GetConn is asked to open the connection, and the using block disposes it once the
            // command has run.
            using (var conn = m_store.GetConn(string.Empty, true).Item1)
            {
                using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(
                        "insert into c_permission(Id, Guid, `Group`, GroupId, Name) values(@Id, @Guid, @Group, @GroupId, @Name)", conn))
                {
                    // This insert sets Id and GroupId explicitly to fixed values, while
                    // Create_Permissions writes only Guid, Group and Name.
                    cmd.Parameters.AddWithValue("@Id", 65);
                    cmd.Parameters.AddWithValue("@Guid", permission.Guid.ToByteArray());
                    cmd.Parameters.AddWithValue("@Group", permission.PermGroup.Guid.ToByteArray());
                    cmd.Parameters.AddWithValue("@GroupId", 2);
                    cmd.Parameters.AddWithValue("@Name", permission.Key.ToString());
                    cmd.ExecuteNonQuery();
                }
            }
            // Grants the new permission to DomainAdmin in both the default table and the limit
            // table. SetApplicationUserRole falls to the default case of the switch in
            // Create_RoleDefaultAndLimitPermissions, which deletes all role rows first, so running
            // that method afterwards removes this grant.
            InsertPermission(DomainInfoRole.DomainInfoRoleKeys_Role.DomainAdmin, permission);
        }

        /// <summary>
        /// Builds one list per role in memory and touches the database only after the switch has
        /// sorted every key, so a key that cannot be looked up fails before anything is deleted.
        /// </summary>
        public void Create_RoleDefaultAndLimitPermissions()
        {
            var SystemOwnerPermissions = new System.Collections.Generic.List<Shared.Permissions.PermissionDataModel.Permission>();
            var DomainAdminPermissions = new System.Collections.Generic.List<Shared.Permissions.PermissionDataModel.Permission>();
            var UserPermissions = new System.Collections.Generic.List<Shared.Permissions.PermissionDataModel.Permission>();

            // Each key is looked up in PermissionDataBase before the switch, including keys that
            // end up in no list.
            foreach (var permKey in Shared.DataModel.DataModelHelpers.EnumGetValues<Shared.Permissions.PermissionDataKeys.PermissionKeys>())
            {
                var perm = Shared.Permissions.PermissionDataBase.GetPermission(permKey);
                switch (permKey)
                {
                    #region SystemOwnerPermissions
                    // These keys go only to SystemOwner.
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetSystemOwnerSystemInfo:       //#3#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetSystemOwnerServerInfo:       //#4#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetSystemOwnerExternalDomainInfo://#5#                    
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.AddSystemOwnerExternalDomain:    //#6#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.RemoveSystemOwnerExternalDomain: //#7#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.EditSystemOwnerExternalDomain:   //#8#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetSystemOwnerRedirect:          //#12#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.LogSystemOwnerDomainAdmin:       //#25#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.LogSystemOwnerUser:              //#26#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetSystemOwnerServerInfoBrief:   //#27#
                    {
                        SystemOwnerPermissions.Add(perm);
                    }
                        break;
                    #endregion


                    #region DomainAdminPermissions
                    // These two keys go to both DomainAdmin and SystemOwner. They are the only
                    // keys that SystemOwner shares with another role.
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetDomainInfo:                            //#10#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetDomainUsers:                           //#11#
                    {
                        DomainAdminPermissions.Add(perm);
                        SystemOwnerPermissions.Add(perm);
                    }
                        break;
                    #endregion


                    #region UserPermissions
                    // User keys are also given to DomainAdmin but not to SystemOwner. For example,
                    // GetRoot lands in two lists and later yields four rows: one default row and
                    // one limit row each for User and for DomainAdmin.
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetRoot:                                  //#13#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.SendMessageUser:                              //#22#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.ConversationUserReady:                        //#24#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetUserInfo:                                  //#28#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.ReadMessageUser:                              //#31#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.SetProfilePictureProfileModification:         //#33#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetDomainInfoUser:                            //#36#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetRedirect:                                  //#39#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetProfilePictureDomainUser:                  //#41#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetProfilePicturesDomainUser:                 //#43#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.AddAdminRequestEntranceRequestStart:          //#45#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetEntrancesList:                             //#52#
                    {
                        UserPermissions.Add(perm);
                        DomainAdminPermissions.Add(perm);
                    }
                        break;
                    #endregion


                    #region DomainAdminPermissions
                    // This region has the same name as the one above, but these keys go only to
                    // DomainAdmin.
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.ChangePasswordProfileModification:        //#14#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.DeauthenticateProfileModification:        //#15#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetAllAdminRequestsProfileModification:    //#16#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetNumberAdminRequestsProfileModification://#17#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetProfileInfoProfileModification:        //#18#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetPublicUserInfo:                        //#19#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.RespondAdminRequestProfileModification:  //#20#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.SetPublicInfoProfileModification:        //#21#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.FileStreamUserStart:                      //#23#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetNewReceivedMessageUser:                //#29#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetOldReceivedMessageUser:                //#32#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.SetPrivateInfoProfileModification:        //#34#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetDomainUsersUser:                       //#35#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetDomainInfoExtendedUser:                //#37#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetUsersInDomainPageUser:                 //#38#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetProfilePictureUserProfile:             //#40#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.FileStreamUserEnd:                        //#42#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetProfilePicturesUserProfile:            //#44#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.AddAdminRequestEntranceRequestContinue:   //#46#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.AddAdminRequestEntranceRequestEnd:        //#47#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetEntranceInfo:                          //#48#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.AddEntrance:                              //#49#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.RemoveEntrance:                           //#50#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.EditEntrance:                             //#51#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetDomainUsersFilteredUser:               //#53#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.ReceiveUserAsync:                         //#54#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.ReceiveUserStartAsync:                    //#55#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.ReceiveUserEndAsync:                      //#56#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.ReceiveFileAsync:                         //#57#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.ReceiveFileStartAsync:                    //#58#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.ReceiveFileEndAsync:                      //#59#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.ConversationUserReadyAsync:               //#60#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.SendMessageUserAsync:                     //#61#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.ReadMessageUserAsync:                     //#62#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetNewReceivedMessageUserAsync:           //#63#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetOldReceivedMessageUserAsync:           //#64#
                    {
                        DomainAdminPermissions.Add(perm);
                    }
                        break;
                    #endregion


                    #region AllRolePermissions
                    // These keys, and any key that reaches the default case, get no role rows at
                    // all.
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.root:                                 //#0#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.AlertServiceListAndConnect:           //#1#
                    case Shared.Permissions.PermissionDataKeys.PermissionKeys.GetSystemStatisticsData:              //#2#                                    
                        break;
                    #endregion

                    default:
                        break;
                }
            }

            // Both role tables are emptied before any insert, so the result depends only on the
            // lists built above and not on earlier rows; if an insert fails, the tables hold only
            // the rows written before it.
            using (var conn = m_store.GetConn(string.Empty, true).Item1)
            {
                using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(
                        "delete from t_role_permissions_default", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(
                        "delete from t_role_permissions_limit", conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            // The lists are written in the order User, DomainAdmin, SystemOwner, and each
            // InsertPermission call opens its own connection through GetConn.
            foreach (var perm in UserPermissions)
            {
                 InsertPermission(DomainInfoRole.DomainInfoRoleKeys_Role.User, perm);
            }
            foreach (var perm in DomainAdminPermissions)
            {
                InsertPermission(DomainInfoRole.DomainInfoRoleKeys_Role.DomainAdmin, perm);
            }
            foreach (var perm in SystemOwnerPermissions)
            {
                InsertPermission(DomainInfoRole.DomainInfoRoleKeys_Role.SystemOwner, perm);
            }
        }

        /// <summary>
        /// Writes the same role and permission pair into both tables: the default table with State
        /// 0, and the limit table, which has no state column. The role is stored as its numeric
        /// enum value and the permission as its Guid bytes, so the caller's arguments decide each
        /// row; calling it twice with the same pair issues both inserts again.
        /// </summary>
        private void InsertPermission(DomainInfoRole.DomainInfoRoleKeys_Role userRole, Shared.Permissions.PermissionDataModel.Permission permission)
        {
            // Each call opens and disposes its own connection, so granting many permissions opens
            // one connection per permission.
            using (var conn = m_store.GetConn(string.Empty, true).Item1)
            {
                using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(
                        "insert into t_role_permissions_default(Role, Permission, State) values(@Role, @Permission, 0)", conn))
                {
                    cmd.Parameters.AddWithValue("@Role", (uint) userRole);
                    cmd.Parameters.AddWithValue("@Permission", permission.Guid.ToByteArray());
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(
                        "insert into t_role_permissions_limit(Role, Permission) values(@Role, @Permission)", conn))
                {
                    cmd.Parameters.AddWithValue("@Role", (uint)userRole);
                    cmd.Parameters.AddWithValue("@Permission", permission.Guid.ToByteArray());
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Rebuilds the permission catalog from PermissionDataBase. The role tables are not touched
        /// here, and their rows refer to permissions by the same Guids that this method writes.
        /// </summary>
        public void Create_Permissions()
        {
            using (var conn = m_store.GetConn(string.Empty, true).Item1)
            {
                // Both catalog tables are emptied first, so a rerun rewrites them instead of
                // adding rows next to the old ones.
                using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(
                        "delete from c_permission_group", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(
                        "delete from c_permission", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                // Groups are written before permissions, and each permission row stores its
                // group's Guid in the Group column.
                foreach (var group in Shared.Permissions.PermissionDataBase.GetPossibleGroups())
                {
                    using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(
                            "insert into c_permission_group(Id, Name) values(@Id, @Name)", conn))
                    {
                        // A group row uses the Guid bytes as its Id and the group key's text as
                        // its Name.
                        cmd.Parameters.AddWithValue("@Id", group.Guid.ToByteArray());
                        cmd.Parameters.AddWithValue("@Name", group.Key.ToString());
                        cmd.ExecuteNonQuery();
                    }
                }
                foreach (var permission in Shared.Permissions.PermissionDataBase.GetPermissionDatabase())
                {
                    // Only Guid, Group and Name are written here, so Id and GroupId are not set by
                    // this insert.
                    using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(
                            "insert into c_permission(Guid, `Group`, Name) values(@Guid, @Group, @Name)", conn))
                    {
                        cmd.Parameters.AddWithValue("@Guid", permission.Guid.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", permission.PermGroup.Guid.ToByteArray());
                        cmd.Parameters.AddWithValue("@Name", permission.Key.ToString());
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }

    #endregion
}
