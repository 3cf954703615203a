/*
 * Groups a server identifier, a data source and that server's list of monitored values for
 * serialization, and supplies the XML namespace that MonitoredValue also reads and writes under.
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
        /// Both structs read and write under this namespace, so it must be the same on the writing
        /// and reading sides.
        /// </summary>
        public const string ServerMonitoringFileXmlNamespace = "http://dev.vendor.example/scada/srv-monitoring";

        [DataMember]
        public string ServerId;

        [DataMember]
        public string DataSource;

        [DataMember]
        public List<MonitoredValue> MonitoredValues;

        /// <summary>
        /// Starts with an empty list, whereas a default-constructed struct has MonitoredValues
        /// null.
        /// </summary>
        public ServerInfo(string serverId, string dataSource = null)
        {
            ServerId = serverId;
            DataSource = dataSource;
            MonitoredValues = new List<MonitoredValue>();
        }

        // IRalrovoSerializable
        // ----------------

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
            // Both attributes are read with string.Empty passed as the fallback value.
            ServerId = reader.ReadValueAsAttribute<string>(ServerMonitoringFileXmlNamespace, "sId", string.Empty);
            DataSource = reader.ReadValueAsAttribute<string>(ServerMonitoringFileXmlNamespace, "ds", string.Empty);

            IList<MonitoredValue> monitoredValues = reader.ReadListOfObjects<MonitoredValue>(ServerMonitoringFileXmlNamespace, "vals", "v");
            // If the reader yields null or an empty list, MonitoredValues becomes null rather than
            // an empty list.
            if (monitoredValues != null && monitoredValues.Count > 0)
            {
                MonitoredValues = new List<MonitoredValue>(monitoredValues);
            }
            else
            {
                MonitoredValues = null;
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(ServerMonitoringFileXmlNamespace, "sId", ServerId);
            writer.WriteValueAsAttribute<string>(ServerMonitoringFileXmlNamespace, "ds", DataSource);

            // An empty list is not written at all, and ReadFrom maps a null or empty result to
            // null, so a new ServerInfo's empty list does not come back as an empty list.
            if (MonitoredValues != null && MonitoredValues.Count > 0)
            {
                writer.WriteListOfObjects<MonitoredValue>(ServerMonitoringFileXmlNamespace, "vals", "v", MonitoredValues);
            }
        }

        // ---------------------------------
    }
}
