/*
 * Stores alarm records in a SQLite database and reads them back. The constructor creates the
 * database directory plus the version and tracking tables, and Initialized reports whether that
 * worked. Records are spread over several data tables whose names come from a Tables helper, keyed
 * by time, and the tracking table lists them with from/to ranges. Insert, GetRecords and
 * GetLastValues serialize on one lock and open a fresh connection per call; GetAsync takes no
 * lock. Failures are handled differently: Insert returns the exception, GetRecords returns an
 * empty list, and GetAsync throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Diagnostics;
using System.Data;
using System.Threading.Tasks;
using System.Data.SQLite;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.Core.Logging;

namespace RALROVO.AlarmServer.History
{
	public class SQLiteAccess : IHistoryAccess
	{
		/// <summary>
		/// Result of one reader pass: the number of rows read, and the running count of rows that
		/// matched the id filter.
		/// </summary>
		private struct CreateAlarmRecordListResult
		{
			public int TotalRecordsCount;
			public int AccumulatedAlarmCount;
		}

		/// <summary>
		/// Page size for the per-table GetAsync queries; a page shorter than this means the table
		/// has been read to its end.
		/// </summary>
		private const int DbTableRecordsLimit = 10000;
		/// <summary>
		/// Version number written into a newly created version table.
		/// </summary>
		private const int CurrentDbVersion = 1;
		private string m_ConnectionString;
		private bool m_HistoryInitialized;
		/// <summary>
		/// Serializes Insert, GetRecords and GetLastValues; GetAsync does not take it.
		/// </summary>
		private object m_DbOperationLock = new object();
		private RalrovoTraceSource m_ServerTraceSource;
		private int m_DbVersion;

		public SQLiteAccess(string dbFileName, RalrovoTraceSource serverTraceSource)
		{
			// DateTimeKind=Utc makes timestamps read back from the database come out as UTC
			// DateTime values.
			m_ConnectionString = "DateTimeKind=Utc;Data Source=" + dbFileName;
			m_ServerTraceSource = serverTraceSource;
			string dbDirectory = Path.GetDirectoryName(dbFileName);
			if (!String.IsNullOrEmpty(dbDirectory))
			{
				Directory.CreateDirectory(dbDirectory);
			}
			m_ServerTraceSource.TraceEvent(TraceEventType.Information, 0, "Starting SQLite history engine on {0}", m_ConnectionString);
			// A failure to open or build the tables is logged and leaves Initialized false rather
			// than throwing.
			m_HistoryInitialized = CreateBasicStructure();
		}
		/// <summary>
		/// Returns true only when the connection opens and both basic tables exist or were created.
		/// </summary>
		private bool CreateBasicStructure()
		{
			try
			{
				using (SQLiteConnection conn = new SQLiteConnection(m_ConnectionString))
				{
					conn.Open();
					CreateBasicTables(conn);
					return true;
				}
			}
			catch
			{
				m_ServerTraceSource.TraceEvent(TraceEventType.Critical, 0, "SQLite history engine cannot be started");
			}
			return false;
		}

		private void CreateBasicTables(SQLiteConnection conn)
		{
			CreateVersionTable(conn);
			CreateTrackingTable(conn);

		}

		private void CreateTrackingTable(SQLiteConnection conn)
		{
			using (SQLiteCommand command = new SQLiteCommand(conn))
			{
				// This is a probe: if the count query succeeds, the table already exists and
				// nothing is created. Any failure is taken to mean the table is missing.
				command.CommandText = "SELECT COUNT(*) FROM [tracking]";
				try
				{
					command.ExecuteScalar();
					return;
				}
				catch
				{
				}

				// Creation runs in a transaction so that a partial create is rolled back. The
				// exception is rethrown to CreateBasicStructure, which logs the failure.
				using (SQLiteTransaction trans = conn.BeginTransaction())
				{
					try
					{
						command.CommandText = "CREATE TABLE [tracking] ([id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, [tableName] TEXT NOT NULL, [from] TIMESTAMP NOT NULL, [to] TIMESTAMP NOT NULL)";
						command.ExecuteNonQuery();
						command.CommandText = "CREATE INDEX [IDX_TRACKING_] ON [tracking]([from] ASC, [to] ASC)";
						command.ExecuteNonQuery();
						trans.Commit();
						return;
					}
					catch (Exception ex)
					{
						AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Exception while creating tracking table: {0}", ex.ToString());
						trans.Rollback();
						throw ex;
					}
				}
			}
		}

		private void CreateVersionTable(SQLiteConnection conn)
		{
			using (SQLiteCommand command = new SQLiteCommand(conn))
			{
				// When the table exists, its lowest version number is read into m_DbVersion;
				// otherwise the query fails and the table is created holding CurrentDbVersion.
				command.CommandText = "SELECT [number] FROM [version] ORDER BY [number] LIMIT 1";
				try
				{
					m_DbVersion = (int)(long)command.ExecuteScalar();
					return;
				}
				catch
				{
				}

				using (SQLiteTransaction trans = conn.BeginTransaction())
				{
					try
					{
						command.CommandText = "CREATE TABLE [version] ([number] INTEGER  NOT NULL PRIMARY KEY)";
						command.ExecuteNonQuery();
						command.CommandText = "INSERT INTO [version] ([number]) VALUES (:p_number)";
						command.Parameters.Add(new SQLiteParameter("p_number", DbType.Int32));
						command.Parameters["p_number"].Value = CurrentDbVersion;
						command.ExecuteNonQuery();
						trans.Commit();
						return;
					}
					catch (Exception ex)
					{
						AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Exception while creating versions table: {0}", ex.ToString());
						trans.Rollback();
						throw ex;
					}
				}
			}
		}

		/// <summary>
		/// Wraps the record in a one-item list; returns null on success, or the caught exception.
		/// </summary>
		public Exception Insert(AlarmRecord record)
		{
			lock (m_DbOperationLock)
			{
				return InsertRecord_ReqLock(new List<AlarmRecord>() { record });
			}
		}

		public Exception Insert(IEnumerable<AlarmRecord> records)
		{
			lock (m_DbOperationLock)
			{
				return InsertRecord_ReqLock(records);
			}
		}

		/// <summary>
		/// The whole batch runs in one transaction, so any failure rolls back every row of it. Each
		/// record is routed to the table chosen by its ClientChangeTime, so one batch can write to
		/// several tables.
		/// </summary>
		private Exception InsertRecord_ReqLock(IEnumerable<AlarmRecord> records)
		{
			try
			{
				using (SQLiteConnection conn = new SQLiteConnection(m_ConnectionString))
				{
					conn.Open();
					using (SQLiteTransaction trans = conn.BeginTransaction())
					{
						try
						{
							Tables tables = new Tables(conn);

							using (SQLiteCommand command = new SQLiteCommand(conn))
							{
								DateTime utcNow = DateTime.UtcNow;

								// Parameters are declared once and given new values per record;
								// only the table name in the command text changes between rows.
								command.Parameters.Add("p_id", DbType.String);
								command.Parameters.Add("p_appState", DbType.String);
								command.Parameters.Add("p_appTag", DbType.String);
								command.Parameters.Add("p_genState", DbType.Int32);
								command.Parameters.Add("p_alrCommand", DbType.Int32);
								command.Parameters.Add("p_recordFlags", DbType.Int32);
								command.Parameters.Add("p_chMethod", DbType.String);
								command.Parameters.Add("p_clientChangeTime", DbType.DateTime);
								command.Parameters.Add("p_serverReceptionTime", DbType.DateTime);
								command.Parameters.Add("p_kind", DbType.Int32);
								command.Parameters.Add("p_logLine", DbType.String);
								command.Parameters.Add("p_importance", DbType.Double);
								command.Parameters.Add("p_subInstanceid", DbType.String);
								command.Parameters.Add("p_subInstancename", DbType.String);
								command.Parameters.Add("p_subTypeid", DbType.String);
								command.Parameters.Add("p_user", DbType.String);

								foreach (AlarmRecord record in records)
								{
									String tableName = tables.GetTableName(record.ClientChangeTime, conn);
									command.CommandText = String.Format(CultureInfo.InvariantCulture,
										@"INSERT INTO [{0}] ([id], [appState], [appTag], [genState], [alrCommand], [recordFlags], [chMethod], [clientChangeTime], [serverReceptionTime], [kind], [logLine], [importance], [subInstanceid], [subInstancename], [subTypeid], [user]) 
											VALUES (:p_id, :p_appState, :p_appTag, :p_genState, :p_alrCommand, :p_recordFlags, :p_chMethod, :p_clientChangeTime, :p_serverReceptionTime, :p_kind, :p_logLine, :p_importance, :p_subInstanceid, :p_subInstancename, :p_subTypeid, :p_user)",
										tableName);

									command.Parameters["p_id"].Value = record.Id;
									command.Parameters["p_appState"].Value = record.ApplicationState;
									command.Parameters["p_appTag"].Value = record.ApplicationTag;
									command.Parameters["p_genState"].Value = record.GenericState;
									command.Parameters["p_alrCommand"].Value = record.Command;
									command.Parameters["p_recordFlags"].Value = record.RecordFlags;
									command.Parameters["p_chMethod"].Value = record.ChangeMethod;
									command.Parameters["p_clientChangeTime"].Value = record.ClientChangeTime;
									command.Parameters["p_serverReceptionTime"].Value = record.ServerReceptionTime;
									command.Parameters["p_kind"].Value = record.Kind;
									command.Parameters["p_logLine"].Value = record.LogLine;
									command.Parameters["p_importance"].Value = record.Importance;
									command.Parameters["p_subInstanceid"].Value = record.SubmitterInstanceId;
									command.Parameters["p_subInstancename"].Value = record.SubmitterInstanceName;
									// The Guid is stored as its XML string form; CreateNewRecord
									// parses it back with XmlConvert.ToGuid.
									command.Parameters["p_subTypeid"].Value = XmlConvert.ToString(record.SubmitterTypeId);
									command.Parameters["p_user"].Value = record.User;

									command.ExecuteNonQuery();
								}

								trans.Commit();
							}
						}
						catch (Exception ex)
						{
							trans.Rollback();
							throw ex;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The error is logged and returned to the caller, not thrown.
				AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Exception while inserting record: {0}", ex.ToString());
				return ex;
			}
			return null;
		}

		[Obsolete]
		public IList<AlarmRecord> Get(DateTime from, DateTime to)
		{
			return GetRecords(null, from, to);
		}

		[Obsolete]
		public IList<AlarmRecord> Get(string id, DateTime from, DateTime to)
		{
			return GetRecords(id, from, to);
		}
		[Obsolete]
		private IList<AlarmRecord> GetRecords(string id, DateTime from, DateTime to)
		{
			lock (m_DbOperationLock)
			{
				try
				{
					using (SQLiteConnection conn = new SQLiteConnection(m_ConnectionString))
					{
						conn.Open();
						Tables tables = new Tables(conn);

						List<string> listOfTableNames = tables.GetAllTableNames(from, to);

						using (SQLiteCommand command = new SQLiteCommand(conn))
						{
							// Ordering by clientChangeTime is added only in the no-id case; with
							// an id, rows come back in the database's own order.
							string idClause = (id != null) ? "AND id = :p_id " : "ORDER BY clientChangeTime";
							List<AlarmRecord> result = new List<AlarmRecord>();

							foreach (string tableName in listOfTableNames)
							{
								command.CommandText = String.Format(CultureInfo.InvariantCulture,
									@"SELECT * FROM [{0}] WHERE clientChangeTime < :p_to AND clientChangeTime >= :p_from {1}",
									tableName, idClause);
								command.Parameters.Add("p_from", DbType.DateTime).Value = from;
								command.Parameters.Add("p_to", DbType.DateTime).Value = to;

								if (id != null)
								{
									command.Parameters.Add("p_id", DbType.String).Value = id;
								}

								int accumulatedAlarmCount = 0;
								// With a threshold of 0 and no maximum size, every matching row is
								// appended; Wait blocks until the async read finishes.
								CreateAlarmRecordList(command, result, null, accumulatedAlarmCount, 0).Wait();
							}

							return result;
						}
					}
				}
				catch (Exception ex)
				{
					AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Exception while getting records: {0}", ex.ToString());
				}
				return new List<AlarmRecord>();
			}
		}

		[Obsolete]
		public IList<AlarmRecord> Get(string[] ids, DateTime from, DateTime to, int offset, int count, out int nextOffset)
		{
			// Blocks on GetAsync and unpacks its result into the return value and nextOffset.
			var hr = GetAsync(ids, from, to, offset, count).Result;
			nextOffset = hr.NextOffset;
			return hr.History;
		}

		/// <summary>
		/// Pages through matching records across tables. offset is the number of matching records
		/// to skip and count is the page size. Each table is read in 10000-row pages ordered by
		/// clientChangeTime. Example: offset 100 and count 50 skip the first 100 rows whose id is
		/// in ids, return the next 50, and give NextOffset 150. When the tables run out first,
		/// NextOffset is -1.
		/// </summary>
		public async Task<GetHistoryResult> GetAsync(string[] ids, DateTime from, DateTime to, int offset, int count)
		{
			var idsTable = new Dictionary<string, bool>();
			// ids must be non-null; duplicate ids collapse into one key.
			for (int i = 0; i < ids.Length; ++i)
			{
				idsTable[ids[i]] = true;
			}

			var accumulatedAlarmCount = 0;

			try
			{
				using (var conn = new SQLiteConnection(m_ConnectionString))
				{
					await conn.OpenAsync();
					var tables = new Tables(conn);

					var listOfTableNames = tables.GetAllTableNames(from, to);

					var allAlarms = new List<AlarmRecord>();

					foreach (string tableName in listOfTableNames)
					{
						// Row position inside the current table, advanced by the number of rows
						// each page read.
						int offsetInTheTable = 0;
						while (true)
						{
							using (var command = new SQLiteCommand(conn))
							{
								command.CommandText = String.Format(CultureInfo.InvariantCulture, @"SELECT * FROM [{0}] WHERE clientChangeTime < :p_to AND clientChangeTime >= :p_from ORDER BY clientChangeTime LIMIT {1} OFFSET {2}",
								 tableName, DbTableRecordsLimit, offsetInTheTable);
								command.Parameters.Add("p_from", DbType.DateTime).Value = from;
								command.Parameters.Add("p_to", DbType.DateTime).Value = to;

								// accumulatedAlarmCount carries over between pages and tables, so
								// the skip of offset matches spans all of them.
								var clarc = await CreateAlarmRecordList(command, allAlarms, idsTable, accumulatedAlarmCount, offset, count);

								var recordsCountInTable = clarc.TotalRecordsCount;
								accumulatedAlarmCount = clarc.AccumulatedAlarmCount;

								// Page is full, so the search stops here even if more tables
								// remain.
								if (allAlarms.Count >= count)
								{
									int nextOffset = offset + allAlarms.Count;
									return new GetHistoryResult()
									{
										NextOffset = nextOffset,
										History = allAlarms
									};
								}

								// ak je poet record niie ako limit a sme po prechdani predchdzajcich DB - pomaly hltanie celej DB
								if (recordsCountInTable < DbTableRecordsLimit)
								{
									break;
								}

								offsetInTheTable += recordsCountInTable;
							}
						}
					}

					return new GetHistoryResult()
					{
						NextOffset = -1,
						History = allAlarms
					};
				}
			}
			catch (Exception ex)
			{
				AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Exception while getting records: {0}", ex.ToString());
				// The original exception is only logged; the caller sees an ArgumentException
				// instead.
				throw new System.ArgumentException("DB retrieval problem");
			}
		}

		/// <summary>
		/// Refreshes the CurrentRecord of alarm points from the newest stored rows. Any error is
		/// swallowed, leaving the points as they were.
		/// </summary>
		public void GetLastValues(AlarmPointCollection alarmPoints)
		{
			lock (m_DbOperationLock)
			{
				try
				{
					using (SQLiteConnection conn = new SQLiteConnection(m_ConnectionString))
					{
						conn.Open();
						DataTable tracking = new DataTable();
						FillTracking(conn, tracking);
						FillLastValues(conn, tracking, alarmPoints);
					}
				}
				catch
				{
				}
			}
		}

		private void FillLastValues(SQLiteConnection conn, DataTable tracking, AlarmPointCollection alarmPoints)
		{
			// Looks at most at the three newest tables, since tracking is ordered by from
			// descending. Rows are read newest first, and a point's record is replaced only by a
			// stored row newer than its current ClientChangeTime.
			for (int i = 0; i < Math.Min(tracking.Rows.Count, 3); i++)
			{
				// 3 posledne DB - viac by nemalo byt
				using (SQLiteCommand trackingQuery = new SQLiteCommand(
					String.Format(
						"select * from [{0}] order by clientChangeTime desc",
						tracking.Rows[i]["tableName"]), conn))
				using (SQLiteDataReader rd = trackingQuery.ExecuteReader())
				{
					while (rd.Read())
					{
						// Each row has its own try, so one row that fails to convert is skipped
						// without stopping the scan.
						try
						{
							string idx = (string)rd["id"];
							if (!String.IsNullOrEmpty(idx))
							{
								AlarmPoint ap = alarmPoints[idx];
								if (ap != null)
								{
									DateTime time = (DateTime)rd["clientChangeTime"];

									if (ap.CurrentRecord != null)
									{
										if (ap.CurrentRecord.ClientChangeTime < time)
										{
											ap.CurrentRecord = CreateNewRecord(rd);
										}
									}
								}
							}
						}
						catch
						{
						}
					}
				}

				// After each table, scanning stops early once no point has a CurrentRecord still
				// at ClientChangeTime MinValue.
				bool done = true;
				foreach (AlarmPoint item in alarmPoints.GetAllAlarmPoints())
				{
					if (item.CurrentRecord != null && item.CurrentRecord.ClientChangeTime == DateTime.MinValue)
					{
						done = false;
						break;
					}
				}

				if (done)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Reverses the insert mapping: integer columns are read as long and turned into their enum
		/// types.
		/// </summary>
		private static AlarmRecord CreateNewRecord(System.Data.Common.DbDataReader dr)
		{
			AlarmRecord r = new AlarmRecord()
			{
				Id = (string)dr["id"],
				ClientChangeTime = (DateTime)dr["clientChangeTime"],
				ServerReceptionTime = (DateTime)dr["serverReceptionTime"],
				GenericState = (State)Enum.ToObject(typeof(State), (long)dr["genState"]),
				Command = (AlarmCommand)Enum.ToObject(typeof(AlarmCommand), (long)dr["alrCommand"]),
				RecordFlags = (RecordFlags)Enum.ToObject(typeof(RecordFlags), (long)dr["recordFlags"]),
				Importance = (double)dr["importance"],
				Kind = (RecordKind)Enum.ToObject(typeof(RecordKind), (long)dr["kind"]),
				ChangeMethod = (string)dr["chMethod"],
				User = (string)dr["user"],
				SubmitterInstanceId = (string)dr["subInstanceid"],
				SubmitterInstanceName = (string)dr["subInstancename"],
				SubmitterTypeId = XmlConvert.ToGuid((string)dr["subTypeid"]),
				ApplicationState = (string)dr["appState"],
				ApplicationTag = (string)dr["appTag"],
				LogLine = (string)dr["logLine"],
			};
			return r;
		}

		/// <summary>
		/// Loads tableName, from and to for every tracked table, newest from first.
		/// </summary>
		private static void FillTracking(SQLiteConnection conn, DataTable tracking)
		{
			using (SQLiteDataAdapter trackingAdapter = new SQLiteDataAdapter(
				"select tableName, [from], [to] from tracking order by [from] desc", conn))
			{
				trackingAdapter.Fill(tracking);
			}
		}


		/// <summary>
		/// Counts every row read in TotalRecordsCount. Rows passing filterIds (null lets all
		/// through) increase accumulatedAlarmCount, and only rows past alarmCreationThreshold are
		/// built and appended. With a threshold of 100, the 101st matching row is the first added.
		/// </summary>
		private static async Task<CreateAlarmRecordListResult> CreateAlarmRecordList(SQLiteCommand command, IList<AlarmRecord> result, Dictionary<string, bool> filterIds, int accumulatedAlarmCount, int alarmCreationThreshold, int? maxResultSize = null)
		{
			using (var dr = await command.ExecuteReaderAsync())
			{
				var totalRecordsCount = 0;
				while (await dr.ReadAsync())
				{
					++totalRecordsCount;

					// Once result reaches maxResultSize, the method returns at once; the row just
					// counted in totalRecordsCount is not examined.
					if (maxResultSize.HasValue && result.Count >= maxResultSize.Value)
					{
						// result size is ok return with result
						return new CreateAlarmRecordListResult()
						{
							TotalRecordsCount = totalRecordsCount,
							AccumulatedAlarmCount = accumulatedAlarmCount
						};
					}

					var id = (string)dr["id"];
					if (filterIds == null || filterIds.ContainsKey(id))
					{
						accumulatedAlarmCount++;
						if (alarmCreationThreshold < accumulatedAlarmCount)
						{
							result.Add(CreateNewRecord(dr));
						}
					}
				}

				return new CreateAlarmRecordListResult()
				{
					TotalRecordsCount = totalRecordsCount,
					AccumulatedAlarmCount = accumulatedAlarmCount
				};
			}
		}

		/// <summary>
		/// True when the constructor found or created the basic tables.
		/// </summary>
		public bool Initialized
		{
			get
			{
				return m_HistoryInitialized;
			}
		}
	}
}
