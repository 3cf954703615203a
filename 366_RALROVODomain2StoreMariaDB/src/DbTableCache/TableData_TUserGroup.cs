/*
 * Holds one user-to-group relation row, carrying both the numeric id and the Guid of each side
 * plus an optional creation time.
 */
using System;
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Shared.Config;
using Microsoft.Extensions.Logging;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
	internal class TableData_TUserGroup : DbTableRowBase
	{
		public uint UserId;
		public Guid User;
		public uint GroupId;
		public Guid Group;
		public DateTime? RelationCreated;

	}
}
