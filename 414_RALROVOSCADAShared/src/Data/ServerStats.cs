/*
 * Serializable server status list. ServerStats holds ServerStatsItem entries, each with a server
 * id, start time, running flag, project count and optional monitoring info, all under the
 * ServerStatsFileXmlNamespace constant. ServerStats passes the list to the reader and writer,
 * which process each item through its own ReadFrom and WriteTo.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.ServerMonitor.Shared;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuid("C7E27F18-E15C-4E1D-BB36-C37E752134DB")]
    public struct ServerStatsItem : IRalrovoSerializable
    {
        public string DefaultName => "ssi";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public string ServerId;
        public int ProjectCount;
        public DateTime ServerStart;
        public bool ServerIsRunning;
        /// <summary>
        /// Nullable so that absent monitoring info can be told apart from present info; WriteTo
        /// emits the element only when this has a value.
        /// </summary>
        public ServerInfo? ServerMonitoringInfo;

        /// <summary>
        /// Absent attributes read as an empty id, a DateTime.MinValue start, zero projects and not
        /// running.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            ServerId = reader.ReadValueAsAttribute<string>(ServerStats.ServerStatsFileXmlNamespace, "id", string.Empty);
            ServerStart = reader.ReadValueAsAttribute<DateTime>(ServerStats.ServerStatsFileXmlNamespace, "serverStart", DateTime.MinValue);
            ProjectCount = reader.ReadValueAsAttribute<int>(ServerStats.ServerStatsFileXmlNamespace, "projCount", 0);
            ServerIsRunning = reader.ReadValueAsAttribute<bool>(ServerStats.ServerStatsFileXmlNamespace, "running", false);
            ServerMonitoringInfo = reader.ReadObject<ServerInfo>(ServerStats.ServerStatsFileXmlNamespace, "serverMonitoringInfo");
            if (ServerMonitoringInfo.Value.ServerId == null) // other properties cannot be null, so we need to check something that should occurs always
                ServerMonitoringInfo = null;
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(ServerStats.ServerStatsFileXmlNamespace, "id", ServerId);
            writer.WriteValueAsAttribute<DateTime>(ServerStats.ServerStatsFileXmlNamespace, "serverStart", ServerStart);
            writer.WriteValueAsAttribute<bool>(ServerStats.ServerStatsFileXmlNamespace, "running", ServerIsRunning);
            writer.WriteValueAsAttribute<int>(ServerStats.ServerStatsFileXmlNamespace, "projCount", ProjectCount);
            // Skipped when null, which leaves the element absent for ReadFrom's null-ServerId
            // check to detect.
            if (ServerMonitoringInfo != null) writer.WriteObject(ServerStats.ServerStatsFileXmlNamespace, "serverMonitoringInfo", ServerMonitoringInfo);
        }
    }

    [SerializationGuid("133B200C-E52E-4D1E-8233-28E331B6FF31")]
    public struct ServerStats : IRalrovoSerializable
    {
        public const string ServerStatsFileXmlNamespace = "http://dev.vendor.example/scada/srv-stats";

        public string DefaultName => "serverStats";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public List<ServerStatsItem> Stats;

        /// <summary>
        /// Stats is non-null after reading: a null result from the list reader becomes an empty
        /// list.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            IList<ServerStatsItem> stats = reader.ReadListOfObjects<ServerStatsItem>(ServerStatsFileXmlNamespace, "servers", "server");
            if (stats != null)
                Stats = new List<ServerStatsItem>(stats);
            else
                Stats = new List<ServerStatsItem>();
        }

        /// <summary>
        /// Writes nothing at all when Stats is null or empty.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if (Stats != null && Stats.Count > 0)
                writer.WriteListOfObjects<ServerStatsItem>(ServerStatsFileXmlNamespace, "servers", "server", Stats);
        }
    }
}
