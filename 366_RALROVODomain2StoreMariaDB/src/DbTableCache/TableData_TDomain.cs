/*
 * Holds one row's values as public fields: a numeric id, a Guid, a state enum value, two strings,
 * a start DateTime, and two nullable DateTimes that stay null unless set.
 */
using static RALROVO.Domain2.Shared.DataModel.DomainInfoDetail;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache {
	internal class TableData_TDomain : DbTableRowBase {
		public uint Id = default;
		public Guid Guid = default;
		public DomainInfoDetailKeys_State State = default;
		public string DomainName = default;
		public string Name = default;
		public DateTime ValidFrom = default;
		public DateTime? ValidTo = default;
		public DateTime? DeleteAfter = default;
	}

}
