/*
 * Carries one monitored value as four strings: its id, type name, value and unit. It is marked for
 * data contract serialization and also implements IRalrovoSerializable. Its ReadFrom and WriteTo
 * map the four fields to short attributes in the namespace defined by ServerInfo.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace RALROVO.Core.ServerMonitor.Shared
{
    [DataContract]
    [SerializationGuid("451AC6F7-5E43-4570-A961-A32F0F0B247A")]
    public struct MonitoredValue : IRalrovoSerializable
    {
        [DataMember]
        public string Id;

        [DataMember]
        public string TypeName;

        [DataMember]
        public string Value;

        [DataMember]
        public string Unit;

        public MonitoredValue(string id, string typeName, string value, string unit)
        {
            Id = id;
            TypeName = typeName;
            Value = value;
            Unit = unit;
        }

        public string DefaultName
        {
            get { return "smi"; }
        }

        public Guid TypeId
        {
            // Read from the SerializationGuid attribute on the runtime type, so it is the GUID
            // declared on this struct.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // The attribute names read here must match those written in WriteTo for values to
            // round-trip.
            Id = reader.ReadValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "id", String.Empty);
            Value = reader.ReadValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "val", String.Empty);
            TypeName = reader.ReadValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "t", String.Empty);
            Unit = reader.ReadValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "u", String.Empty);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ServerInfo.ServerMonitoringFileXmlNamespace, "id", Id);
            writer.WriteValueAsAttribute(ServerInfo.ServerMonitoringFileXmlNamespace, "val", Value);
            writer.WriteValueAsAttribute(ServerInfo.ServerMonitoringFileXmlNamespace, "t", TypeName);
            writer.WriteValueAsAttribute(ServerInfo.ServerMonitoringFileXmlNamespace, "u", Unit);
        }

        public override string ToString()
        {
            // Invariant culture keeps the output the same on every machine. For example, id cpu
            // and value 12 give "cpu: 12".
            return String.Format(CultureInfo.InvariantCulture, "{0}: {1}", Id, Value);
        }
    }
}
