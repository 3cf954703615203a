/*
 * Groups the monitored values reported by one server, together with the server id and an optional
 * data source, and serializes them as attributes plus a list. Writing skips an empty list, and
 * reading turns a missing or empty list into null. Code that reads MonitoredValues after ReadFrom,
 * or on a default instance, must therefore allow for null.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.Core.ServerMonitor.Shared
{
    [DataContract]
    [SerializationGuid("1FEF0ED7-2377-402C-9E5D-8697E7D828C6")]
    public struct ServerInfo : IRalrovoSerializable
    {
        /// <summary>
        /// Shared by this type and MonitoredValue for every attribute and list they read and write.
        /// </summary>
        public const string ServerMonitoringFileXmlNamespace = "http://dev.example/scada/srv-monitoring";

        [DataMember]
        public string ServerId;

        [DataMember]
        public string DataSource;

        [DataMember]
        public List<MonitoredValue> MonitoredValues;

        public ServerInfo(string serverId, string dataSource = null)
        {
            ServerId = serverId;
            DataSource = dataSource;
            // The constructor always starts with an empty list, unlike ReadFrom.
            MonitoredValues = new List<MonitoredValue>();
        }

        public string DefaultName
        {
            get { return "si"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            ServerId = reader.ReadValueAsAttribute<string>(ServerMonitoringFileXmlNamespace, "sId", String.Empty);
            DataSource = reader.ReadValueAsAttribute<string>(ServerMonitoringFileXmlNamespace, "ds", String.Empty);

            // The list is read under the vals element with one v element per item, which are the
            // same names WriteTo uses.
            IList<MonitoredValue> valList = reader.ReadListOfObjects<MonitoredValue>(ServerMonitoringFileXmlNamespace, "vals", "v");
            if (valList != null && valList.Count > 0)
            {
                MonitoredValues = new List<MonitoredValue>(valList);
            }
            else
            {
                MonitoredValues = null;
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ServerMonitoringFileXmlNamespace, "sId", ServerId);
            writer.WriteValueAsAttribute(ServerMonitoringFileXmlNamespace, "ds", DataSource);
            if (MonitoredValues != null && MonitoredValues.Count > 0)
            {
                writer.WriteListOfObjects(ServerMonitoringFileXmlNamespace, "vals", "v", MonitoredValues);
            }
        }
    }
}
