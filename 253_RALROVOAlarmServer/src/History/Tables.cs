/*
 * Keeps an in-memory list of monthly alarm tables read from the tracking table. It maps a
 * timestamp to the table whose range covers it, and creates, indexes and tracks a new month table
 * when none does. The constructor must run on an open connection before GetTableName or
 * GetAllTableNames. The list is the only state: GetTableName appends to it after creating a table,
 * so later lookups find the new table without rereading tracking.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;

namespace RALROVO.AlarmServer.History
{
	/// <summary>
	/// Time range of one table as stored in tracking; lookups treat it as half-open, From inclusive
	/// and To exclusive.
	/// </summary>
	internal struct TableInfo
	{
		public string Name;
		public DateTime From;
		public DateTime To;

		public TableInfo(string name, DateTime from, DateTime to)
		{
			Name = name;
			From = from;
			To = to;
		}
	}

	internal class Tables
	{
		private const string TableNamePrefix = "alarms_";
		/// <summary>
		/// Starts in From order from the query; entries added later by GetTableName go at the end,
		/// which is why both readers sort with OrderBy again.
		/// </summary>
		private List<TableInfo> m_Tables;

		public Tables(SQLiteConnection conn)
		{
			m_Tables = new List<TableInfo>();
			using (var qr = new SQLiteCommand(conn)) {
				qr.CommandText = "SELECT [tableName], [from], [to] FROM [tracking] ORDER BY [from]";
				using (var r = qr.ExecuteReader()) {
					if (r.HasRows) {
						while (r.Read()) {
							var info = new TableInfo(
								r.GetString(0),
								r.GetDateTime(1),
								r.GetDateTime(2));
							m_Tables.Add(info);
						}
					}
				}
			}
		}

		public string GetTableName(DateTime time, SQLiteConnection conn)
		{
			// A time exactly equal to one month's To falls into the next month's table; if
			// tracking ranges overlap, the earliest From wins.
			var thisMonth = m_Tables
				.Where(r => r.From <= time && time < r.To)
				.OrderBy(r => r.From);

			if (thisMonth.Count() > 0)
				return thisMonth.First().Name;

			var newInfo = new TableInfo();
			// Month is not zero-padded, so a time in March 2024 gives alarms_2024_3.
			newInfo.Name = string.Format("{0}{1}_{2}", TableNamePrefix, time.Year, time.Month);
			// Year and month are taken from time as given and the start is midnight UTC on the
			// first, whatever time's Kind is.
			newInfo.From = new DateTime(time.Year, time.Month, 1, 0, 0, 0, DateTimeKind.Utc);

			var nextYear = time.Year;
			var nextMonth = time.Month;

			// December rolls over: for 2024-12 nextMonth goes to 0, then is incremented to 1 with
			// nextYear 2025, so To is 2025-01-01.
			if (time.Month == 12) {
				nextYear++;
				nextMonth = 0;
			}
			nextMonth++;

			newInfo.To = new DateTime(nextYear, nextMonth, 1, 0, 0, 0, DateTimeKind.Utc);

			// If CreateTable throws, the list is left unchanged, because Add only runs after it
			// returns.
			CreateTable(conn, newInfo);
			m_Tables.Add(newInfo);

			return newInfo.Name;
		}

		private void CreateTable(SQLiteConnection conn, TableInfo info)
		{
			using (var qr = new SQLiteCommand(conn)) {
				qr.CommandText = string.Format(@"CREATE TABLE [{0}] (
						[id_key] INTEGER PRIMARY KEY AUTOINCREMENT,
						[id] text NOT NULL,
						[appState] text NOT NULL,
						[appTag] text NOT NULL,
						[genState] INTEGER NOT NULL,
						[alrCommand] INTEGER NOT NULL,
						[recordFlags] INTEGER NOT NULL,
						[chMethod] text NOT NULL,
						[clientChangeTime] DATETIME NOT NULL,
						[serverReceptionTime] DATETIME NOT NULL,
						[kind] INTEGER NOT NULL,
						[logLine] text NOT NULL,
						[importance] FLOAT NOT NULL,
						[subInstanceid] text NOT NULL,
						[subInstancename] text NOT NULL,
						[subTypeid] text NOT NULL,
						[user] text  NOT NULL)",
					info.Name);
				qr.ExecuteNonQuery();

				// SQLite index names are shared across the database, so the table name is built
				// into the index name.
				qr.CommandText = string.Format("CREATE INDEX [IDX_DATE_ID_{0}] ON [{0}]([clientChangeTime]  ASC, [id_key]  ASC)", info.Name);
				qr.ExecuteNonQuery();

				// The same command object is reused; the values are bound by named parameters with
				// a colon prefix.
				qr.CommandText = "INSERT INTO [tracking] ([tableName], [from], [to]) VALUES (:p_tableName, :p_from, :p_to)";
				qr.Parameters.Add(new SQLiteParameter("p_tableName", DbType.String));
				qr.Parameters["p_tableName"].Value = info.Name;

				qr.Parameters.Add(new SQLiteParameter("p_from", DbType.DateTime));
				qr.Parameters["p_from"].Value = info.From;

				qr.Parameters.Add(new SQLiteParameter("p_to", DbType.DateTime));
				qr.Parameters["p_to"].Value = info.To;

				qr.ExecuteNonQuery();
			}
		}

		internal List<string> GetAllTableNames(DateTime utcFrom, DateTime utcTo)
		{
			// Overlap test, both ends inclusive on the query: for utcFrom 2024-01-15 and utcTo
			// 2024-03-01 it yields the January, February and March tables, since March's From
			// equals utcTo.
			return m_Tables
				.Where(t => t.From <= utcTo && t.To > utcFrom)
				.OrderBy(t => t.From)
				.Select(t => t.Name)
				.ToList();
		}
	}
}
