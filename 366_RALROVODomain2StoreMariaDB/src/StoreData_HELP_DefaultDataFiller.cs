/*
 * Rewrites the MariaDB permission tables from the in-code permission database. Create_Permissions
 * replaces every permission group and permission row. Create_RoleDefaultAndLimitPermissions sorts
 * every PermissionKeys value into USER, ADMIN and OTHERS lists, then replaces the role default and
 * limit tables. InsertPermission writes one row to each of those two tables for a role and
 * permission pair. InsertNewPermission adds the AccessPluginCloseSave permission and grants it to
 * ADMIN. Role rows refer to permissions by the same Guid bytes that Create_Permissions writes.
 * Each block takes its own connection from m_store, and no transaction spans the statements.
 */
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using RALROVO.Domain2.Shared.Permissions;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace RALROVO.Domain2.Store.MariaDB
{
public class StoreData_HELP_DefaultDataFiller
{
    /// <summary>
    /// Each use calls GetConn and takes Item1 of the returned tuple as the MySqlConnection. That
    /// connection is disposed at the end of its using block.
    /// </summary>
    Store m_store = new Store();

    /// <summary>
    /// Unlike Create_Permissions, this supplies fixed Id and GroupId values alongside the Guid,
    /// Group and Name.
    /// </summary>
    public void InsertNewPermission()
    {
        Permission newPermission = InternalDs2PermissionDataBase.GetPermission(PermissionKeys.AccessPluginCloseSave);

        using (MySqlConnection conn = m_store.GetConn().Item1)
        {
            var sql = "insert into c_permission(Id, Guid, `Group`, GroupId, Name) values(@Id, @Guid, @Group, @GroupId, @Name)";
            using (var command = new MySqlCommand(sql, conn))
            {
                command.Parameters.AddWithValue("@Id", 65);
                command.Parameters.AddWithValue("@Guid", newPermission.Guid.ToByteArray());
                command.Parameters.AddWithValue("@Group", newPermission.PermGroup.Guid.ToByteArray());
                command.Parameters.AddWithValue("@GroupId", 2);
                // Name holds the enum member name of the permission key.
                command.Parameters.AddWithValue("@Name", newPermission.Key.ToString());

                command.ExecuteNonQuery();
            }
        }

        // Runs after the connection above is disposed, because InsertPermission gets a connection
        // of its own.
        InsertPermission(DomainInfoRoleKeys_Role.ADMIN, newPermission);
    }



    /// <summary>
    /// Each permission key's case chooses which role lists get it. One key can land in two lists,
    /// and then it gets rows for both roles.
    /// </summary>
    public void Create_RoleDefaultAndLimitPermissions()
    {
        var adminsPermissions = new List<Permission>();
        var usersPermissions = new List<Permission>();
        var othersPermissions = new List<Permission>();

        // Keys that match no case fall out of the switch and get no role rows, the same as the
        // explicit Invalid group.
        foreach (PermissionKeys permissionKey in DataModelHelpers.EnumGetValues<PermissionKeys>())
        {
            var p = InternalDs2PermissionDataBase.GetPermission(permissionKey);
            switch (permissionKey)
            {
                case PermissionKeys.PrivateBatchManagement:
                case PermissionKeys.PrivateBatchTemplateManagement:
                case PermissionKeys.PrivateConsumptionView:
                case PermissionKeys.PrivateConsumptionViewGraph:
                case PermissionKeys.DomainDataManaging:
                case PermissionKeys.PrivateUsersManagement:
                case PermissionKeys.DomainView:
                case PermissionKeys.DomainManageTree:
                case PermissionKeys.DomainRulesManagement:
                case PermissionKeys.UserProfileView:
                    // OTHERS only; USER and ADMIN get no rows for these.
                    othersPermissions.Add(p);
                    break;
                case PermissionKeys.PrivateGroupsManagement:
                case PermissionKeys.DomainGroupsManagement:
                    // ADMIN and OTHERS, but not USER.
                    adminsPermissions.Add(p);
                    othersPermissions.Add(p);
                    break;
                case PermissionKeys.DomainUsersManagement:
                case PermissionKeys.SinglePointUserStatusViewStatus:
                case PermissionKeys.PrivateViewInvoices:
                case PermissionKeys.PrivateViewBill:
                case PermissionKeys.LogFileManagement:
                case PermissionKeys.FileManagement:
                case PermissionKeys.FileManagementGroupManagement:
                case PermissionKeys.FileManagementGroupManagementView:
                case PermissionKeys.FileManagementFileManagement:
                case PermissionKeys.FileManagementFileManagementView:
                case PermissionKeys.DataRetriverGroupManagement:
                case PermissionKeys.DataRetriverGroupManagementView:
                    // USER and ADMIN, but not OTHERS.
                    usersPermissions.Add(p);
                    adminsPermissions.Add(p);
                    break;
                case PermissionKeys.UserProfileCreate:
                case PermissionKeys.SuperAdminAccess:
                case PermissionKeys.PermissionsManagement:
                case PermissionKeys.DomainPermissionsManagement:
                case PermissionKeys.WebPanelAccess:
                case PermissionKeys.SinglePointGroupRoleDefaultAccess:
                case PermissionKeys.SinglePointGroupRoleLimitAccess:
                case PermissionKeys.SinglePointGroupRoleUserPermissionDiffAccess:
                case PermissionKeys.SinglePointUserAuthenticationCredentialsAccess:
                case PermissionKeys.SinglePointUserAuthenticationBulkCredentialsAccess:
                case PermissionKeys.SinglePointUserAuthTokenAccess:
                case PermissionKeys.SinglePointUserAuthHistoryAccess:
                case PermissionKeys.SinglePointUserAuthLockUnlockUserAccess:
                case PermissionKeys.SinglePointUserAuthSessionTimeout:
                case PermissionKeys.SinglePointUserAuthClearSuspendedTokenAndChangePassword:
                case PermissionKeys.SinglePointUserAuthTokenViewNewTokenFromDevice:
                case PermissionKeys.DomainUsersManagement_ViewLastAccess:
                case PermissionKeys.DomainUsersManagement_CreateUserDomainUserRole:
                case PermissionKeys.SinglePointAdmin:
                case PermissionKeys.PrivatePrintInvoices:
                case PermissionKeys.PrivatePrintBill:
                case PermissionKeys.LogFileManagementClear:
                case PermissionKeys.FileManagementAdmin:
                case PermissionKeys.FileManagementGroupManagementLog:
                case PermissionKeys.FileManagementGroupManagementCreate:
                case PermissionKeys.FileManagementGroupManagementDelete:
                case PermissionKeys.FileManagementGroupManagementUpdate:
                case PermissionKeys.FileManagementFileManagementLog:
                case PermissionKeys.FileManagementFileManagementCreate:
                case PermissionKeys.FileManagementFileManagementDelete:
                case PermissionKeys.FileManagementFileManagementUpdate:
                case PermissionKeys.DataRetriverGroupManagementCreate:
                case PermissionKeys.AuditUsersManagemrnt:
                case PermissionKeys.PrivateDistributionSystemActionBuild:
                case PermissionKeys.PrivateDistributionSystemActionFirmware:
                    // ADMIN only.
                    adminsPermissions.Add(p);
                    break;
                // Listed keys are skipped on purpose, so no role gets them.
                case PermissionKeys.Invalid:
                case PermissionKeys.CloseApplication:
                case PermissionKeys.ExportCompleteJSONData:
                    break;
            }
        }

        using (MySqlConnection conn = m_store.GetConn().Item1)
        {
            // Both role tables are emptied before refilling, so the method replaces all role rows.
            // AccessPluginCloseSave matches no case, so the ADMIN rows InsertNewPermission wrote
            // for it are not restored.
            var sql = "delete from t_role_permissions_default";
            using (var command = new MySqlCommand(sql, conn))
            {
                command.ExecuteNonQuery();
            }

            sql = "delete from t_role_permissions_limit";
            using (var command = new MySqlCommand(sql, conn))
            {
                command.ExecuteNonQuery();
            }
        }

        // Inserts go in the order USER, ADMIN, OTHERS, and each call writes two rows. For example,
        // DomainUsersManagement is in the USER and ADMIN lists, so it yields four rows in total.
        foreach (var x in usersPermissions)
        {
            InsertPermission(DomainInfoRoleKeys_Role.USER, x);
        }

        foreach (var x in adminsPermissions)
        {
            InsertPermission(DomainInfoRoleKeys_Role.ADMIN, x);
        }

        foreach (var x in othersPermissions)
        {
            InsertPermission(DomainInfoRoleKeys_Role.OTHERS, x);
        }
    }

    /// <summary>
    /// Writes a default row with State 0 and a limit row, both with the same Role and Permission
    /// values. The role enum is stored as its uint value.
    /// </summary>
    void InsertPermission(DomainInfoRoleKeys_Role userRole, Permission permission)
    {
        using (MySqlConnection conn = m_store.GetConn().Item1)
        {
            var sql = "insert into t_role_permissions_default(Role, Permission, State) values(@Role, @Permission, 0)";
            using (var command = new MySqlCommand(sql, conn))
            {
                command.Parameters.AddWithValue("@Role", (uint) userRole);
                // The permission is stored as the 16 bytes from Guid.ToByteArray, matching the
                // form Create_Permissions writes to c_permission.Guid.
                command.Parameters.AddWithValue("@Permission", permission.Guid.ToByteArray());

                command.ExecuteNonQuery();
            }

            sql = "insert into t_role_permissions_limit(Role, Permission) values(@Role, @Permission)";
            using (var command = new MySqlCommand(sql, conn))
            {
                command.Parameters.AddWithValue("@Role", (uint) userRole);
                command.Parameters.AddWithValue("@Permission", permission.Guid.ToByteArray());

                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Deletes and then reinserts all permission groups and permissions on one connection.
    /// Statements run one at a time without a transaction. An exception midway stops the method,
    /// and rows already deleted or inserted stay that way.
    /// </summary>
    public void Create_Permissions()
    {
        using (MySqlConnection conn = m_store.GetConn().Item1)
        {
            var sql = "delete from c_permission_group";
            using (var command = new MySqlCommand(sql, conn))
            {
                command.ExecuteNonQuery();
            }

            sql = "delete from c_permission";
            using (var command = new MySqlCommand(sql, conn))
            {
                command.ExecuteNonQuery();
            }

            foreach (Group x in InternalDs2PermissionDataBase.GetPossibleGroups())
            {
                // The group's Guid bytes go in the Id column, and the group enum key name goes in
                // Name.
                sql = "insert into c_permission_group(Id, Name) values(@Id, @Name)";
                using (var command = new MySqlCommand(sql, conn))
                {
                    command.Parameters.AddWithValue("@Id", x.Guid.ToByteArray());
                    command.Parameters.AddWithValue("@Name", x.Key.ToString());

                    command.ExecuteNonQuery();
                }
            }

            foreach (Permission x in InternalDs2PermissionDataBase.GetPermissionDatabase())
            {
                // No Id is supplied here. The Group column holds the same Guid bytes written to
                // c_permission_group.Id, which links each permission to its group.
                sql = "insert into c_permission(Guid, `Group`, Name) values(@Guid, @Group, @Name)";
                using (var command = new MySqlCommand(sql, conn))
                {
                    command.Parameters.AddWithValue("@Guid", x.Guid.ToByteArray());
                    command.Parameters.AddWithValue("@Group", x.PermGroup.Guid.ToByteArray());
                    command.Parameters.AddWithValue("@Name", x.Key.ToString());

                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
}
