/*
 * Serializable server statistics, all in the srv-stats namespace. ServerStats wraps a list of
 * ServerStatsItem entries, and each entry holds a server id, a start time, a project count, a
 * running flag and optional monitoring info.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.ServerMonitor.Shared;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("C7E27F18-E15C-4E1D-BB36-C37E752134DB")]
	public struct ServerStatsItem : IRalrovoSerializable
	{
		public string DefaultName
		{
			get { return "ssi"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// Missing attributes fall back to an empty id, a DateTime.MinValue start time, zero
			// projects and false for running.
			this.ServerId = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/srv-stats", "id", string.Empty);
			this.ServerStart = reader.ReadValueAsAttribute<DateTime>("http://dev.vendor.example/scada/srv-stats", "serverStart", DateTime.MinValue);
			this.ProjectCount = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/srv-stats", "projCount", 0);
            this.ServerIsRunning = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/srv-stats", "running", false);
            // The monitoring info is read as a nested object, and one whose ServerId is null is
            // treated as absent and stored as null; WriteTo writes the element only when a value
            // is present.
            this.ServerMonitoringInfo = reader.ReadObject<ServerInfo>("http://dev.vendor.example/scada/srv-stats", "serverMonitoringInfo");
            if (this.ServerMonitoringInfo.Value.ServerId == null)
                this.ServerMonitoringInfo = null;
        }

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/srv-stats", "id", this.ServerId);
			writer.WriteValueAsAttribute<DateTime>("http://dev.vendor.example/scada/srv-stats", "serverStart", this.ServerStart);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/srv-stats", "running", this.ServerIsRunning);
            writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/srv-stats", "projCount", this.ProjectCount);
            
            if (this.ServerMonitoringInfo.HasValue)
            {
                writer.WriteObject("http://dev.vendor.example/scada/srv-stats", "serverMonitoringInfo", this.ServerMonitoringInfo);
            }
        }

        public string ServerId;
		public int ProjectCount;
		public DateTime ServerStart;
        public bool ServerIsRunning;
        public ServerInfo? ServerMonitoringInfo;
	}

	/// <summary>
	/// Container for the per-server statistics list.
	/// </summary>
	[SerializationGuid("133B200C-E52E-4D1E-8233-28E331B6FF31")]
	public struct ServerStats : IRalrovoSerializable
	{
		public string DefaultName
		{
			get { return "serverStats"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// Stats is never null after a read: a null result from the reader becomes an empty
			// list.
			IList<ServerStatsItem> list = reader.ReadListOfObjects<ServerStatsItem>("http://dev.vendor.example/scada/srv-stats", "servers", "server", new object[0]);
			if (list != null)
			{
				this.Stats = new List<ServerStatsItem>(list);
				return;
			}
			this.Stats = new List<ServerStatsItem>();
		}

		public void WriteTo(IWriter writer)
		{
			// A null or empty Stats writes nothing, so such output reads back as an empty list.
			if (this.Stats != null && this.Stats.Count > 0)
			{
				writer.WriteListOfObjects<ServerStatsItem>("http://dev.vendor.example/scada/srv-stats", "servers", "server", this.Stats);
			}
		}

		public const string ServerStatsFileXmlNamespace = "http://dev.vendor.example/scada/srv-stats";
		public List<ServerStatsItem> Stats;
	}
}
