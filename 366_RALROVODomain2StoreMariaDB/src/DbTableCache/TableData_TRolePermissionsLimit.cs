/*
 * Holds one role permission limit row: a role enum value and a permission's numeric id plus Guid,
 * with no domain columns, deriving from DbTableRowBase.
 */
using System;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.MariaDB.Extensions;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    class TableData_TRolePermissionsLimit : DbTableRowBase
    {
        public DomainInfoRole.DomainInfoRoleKeys_Role Role;
        public uint PermissionId;
        public Guid Permission;
    }
}
