/*
 * Row shape for role permission limits: the domain and the permission, each as a numeric id and a
 * Guid, plus the role.
 */
using RALROVO.Domain2.Shared.Config;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using static RALROVO.Domain2.Shared.DataModel.PermissionInfo;
using Microsoft.Extensions.Logging;
using System;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
	internal class TableData_TDomainRolePermissionsLimit : DbTableRowBase
	{
		public uint DomainId;
		public Guid Domain;
		public DomainInfoRoleKeys_Role Role;
		public uint PermissionId;
		public Guid Permission;

		public TableData_TDomainRolePermissionsLimit()
		{
		}
	}
}
