/*
 * Represents one connected client session: it holds the client's callback sink, a set of
 * credentials built from the principal's name and a clear-text password, and a per-connection
 * buffer of history records. Alarm point lookups go through this connection's rights table from
 * ServerConfiguration, so only points the client may view are returned. History is served in two
 * steps: PrepareHistory clamps the interval, loads matching records from the history store and
 * sorts them, and repeated FillHistory calls then drain that buffer in small chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using RALROVO.Core.Access;
using RALROVO.Core.Access.Connections;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Data.Rights;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Access.Tree;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Access.Client;
namespace RALROVO.AlarmServer
{
    [Obsolete("Jedeme pres credentials")]
    internal class AlarmServerClientConnection : ClientConnection
    {
		/// <summary>
		/// Chunk size for FillHistory: a buffer of 40 records goes out as 16, 16 and 8.
		/// </summary>
		private const Int32 m_HistoryMaxTransmit = 16;
		/// <summary>
		/// Longest interval a single PrepareHistory call will load; longer requests are cut to this
		/// length after utcFrom.
		/// </summary>
		private static readonly TimeSpan HistoryMaxDuration = TimeSpan.FromDays(31);
		private readonly IClient				m_ClientSink;
		private readonly Queue<AlarmRecord>					m_AlarmRecords;
		private readonly Queue<MetadataChangeItem>			m_Metadata;
		/// <summary>
		/// Sorted records waiting to be sent; PrepareHistory refills it and FillHistory consumes it
		/// from the front.
		/// </summary>
		private readonly List<AlarmRecord>					m_PreparedHistory;
		private readonly ServerCredentials                  m_Credentials;

		public String Password
        {
            get
            {
                return m_Credentials.Password;
            }
        }

        public ServerCredentials Credentials
        {
            get
            {
                return m_Credentials;
            }
        }

        public IClient ClientSink => m_ClientSink;

        public AlarmServerClientConnection(String sessionId, IClient clientSink, IPrincipal principal, String password, String connectionComment, SpecificInformationDictionary clientSpecificInformation)
            : base(sessionId, principal, connectionComment, clientSpecificInformation)
        {
            m_ClientSink = clientSink;

            m_AlarmRecords = new Queue<AlarmRecord>();
            m_Metadata = new Queue<MetadataChangeItem>();
            m_PreparedHistory = new List<AlarmRecord>();

            // The password is stored as clear text under the principal's identity name, so the
            // principal and its identity must be non-null.
            m_Credentials = new ServerCredentials(principal.Identity.Name, new PasswordEntry(PasswordEncoding.ClearText, password));
        }

		/// <summary>
		/// Collects the non-folder items under path in every tree whose id equals treeId, keeping
		/// only points the client may view; an unknown tree id yields an empty list.
		/// </summary>
		internal IList<AlarmPoint> GetAvailableAlarmPoints_ReqConfReadLock(String treeId, String path, ServerConfiguration serverConfiguration)
		{
			List<AlarmPoint> aps = new List<AlarmPoint>();

			// The rights table is fetched once per call and reused for every item checked.
			Core.Access.Control.EffectiveRightsTable clientsRightsTable = ServerConfiguration.GetClientsRightsTable(this);
			foreach (Core.Access.Tree.PermissionItemTree<AlarmPointTreeItem> serverTree in serverConfiguration.AlarmTrees.Items)
			{
				if (serverTree.Id == treeId)
				{
					foreach (AlarmPointTreeItem item in
						serverTree.GetAllItems(path, AlarmItemPathName, IncludeItem))
					{
						if ((item.AlarmPoint != null) && clientsRightsTable.PermissionGranted(item.AlarmPoint, AlarmPointPermissionItem.ViewAlarmItem))
						{
							aps.Add(item.AlarmPoint);
						}
					}
				}
			}
			return aps;
		}

		private String AlarmItemPathName(AlarmPointTreeItem item)
		{
			return item.Path;
		}

		private Boolean IncludeItem(AlarmPointTreeItem item)
		{
			return item.IsFolder == false;
		}

		/// <summary>
		/// Returns the point only if it exists and the client holds the view right for it;
		/// otherwise null.
		/// </summary>
		internal AlarmPoint GetAlarmPointIfAvailable_ReqConfReadLock(String id, ServerConfiguration serverConfiguration)
        {
            EffectiveRightsTable clientsRightsTable = ServerConfiguration.GetClientsRightsTable(this);
            AlarmPoint ap = serverConfiguration.AlarmPoints[id];
            if ((ap != null) && clientsRightsTable.PermissionGranted(ap, AlarmPointPermissionItem.ViewAlarmItem))
            {
                return ap;
            }
            return null;
        }

		/// <summary>
		/// Returns the end of the interval actually loaded, or DateTime.MinValue when nothing was
		/// loaded (empty interval, or no alarm points given). Each call discards the previous
		/// buffer first.
		/// </summary>
		internal DateTime PrepareHistory(IList<AlarmPoint> availableAlarmPoints, DateTime utcFrom, DateTime utcTo, IHistoryAccess history, out Boolean intervalPruned)
		{
			intervalPruned = false;
			m_PreparedHistory.Clear();

			// Requests ending more than one day past the current UTC time are cut back to that
			// point.
			DateTime correctedUtcNow = DateTime.UtcNow + TimeSpan.FromDays(1);
			if (utcTo > correctedUtcNow)
			{
				utcTo = correctedUtcNow;
			}

			// After clamping, an empty or inverted interval loads nothing.
			if (utcTo <= utcFrom)
			{
				return DateTime.MinValue;
			}

			// A 59-day request exceeds 31 days, so utcTo becomes utcFrom plus 31 days and
			// intervalPruned is true; the caller can continue from the returned end.
			intervalPruned = (utcTo - utcFrom) > HistoryMaxDuration;
			if (intervalPruned)
			{
				utcTo = utcFrom + HistoryMaxDuration;
			}

			List<AlarmRecord> ar = new List<AlarmRecord>();
			if (availableAlarmPoints != null && availableAlarmPoints.Count > 0)
			{
				// Fewer than five points means one per-point query each; five or more means one
				// query over the whole interval, filtered by an id set.
				if (availableAlarmPoints.Count < 5)
				{
					foreach (AlarmPoint ap in availableAlarmPoints)
					{
						ar.AddRange(history.Get(ap.CurrentRecord.Id, utcFrom, utcTo));
					}
				}
				else
				{
					Dictionary<String, Boolean> subsetIds = new Dictionary<String, Boolean>();
					foreach (AlarmPoint ap in availableAlarmPoints)
					{
						subsetIds[ap.Id] = true;
					}

					foreach (AlarmRecord ra in history.Get(utcFrom, utcTo))
					{
						if (subsetIds.ContainsKey(ra.Id))
						{
							ar.Add(ra);
						}
					}
				}

				// Records from all points are merged and ordered by server reception time, so
				// chunks go out in that order.
				m_PreparedHistory.AddRange(from r in ar orderby r.ServerReceptionTime select r);
				return utcTo;
			}

			return DateTime.MinValue;
		}



		/// <summary>
		/// Moves up to 16 records from the buffer into history. With 20 buffered, the first call
		/// sends 16 and sets notFinishedYet to true; the next call sends 4 and sets it to false.
		/// </summary>
		internal void FillHistory(List<AlarmRecord> history, out Boolean notFinishedYet)
		{
			Int32 sendCount = Math.Min(m_PreparedHistory.Count, m_HistoryMaxTransmit);
			notFinishedYet = m_PreparedHistory.Count > m_HistoryMaxTransmit;

			for (Int32 i = 0; i < sendCount; i++)
			{
				history.Add(m_PreparedHistory[i]);
			}
			m_PreparedHistory.RemoveRange(0, sendCount);
		}
	}
}
