/*
 * Carries one monitored value in serialized form: identifier, type name, text value and unit,
 * written both as a data contract and as IRalrovoSerializable attributes. The constructor also
 * keeps a numeric copy of the original value in ValueAsDouble or ValueAsLong, but neither field is
 * a data member nor handled by ReadFrom or WriteTo, so both are lost on a round trip.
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
        // datacontract serialization (json)
        // ---------------------------------

        [DataMember]
        public string Id { readonly get; set; }

        [DataMember]
        public string TypeName { readonly get; set; }

        [DataMember]
        public string Value { readonly get; set; }

        [DataMember]
        public string Unit { readonly get; set; }

        // za teto hranici uz se nici nepouziva (asi) a je to jen z historickych duvodu

        public double? ValueAsDouble;

        /// <summary>
        /// At most one of ValueAsDouble and ValueAsLong is set, chosen by the boxed type of the
        /// original value.
        /// </summary>
        public long? ValueAsLong;

        // ---------------------------------


        public MonitoredValue(string id, string typeName, string value, object originalValue, string unit)
        {
            Id = id;
            TypeName = typeName;
            Value = value;
            Unit = unit;
            try
            {
                // Each branch unboxes only the exact type its is check matched; an int is widened
                // to long, so 5 gives ValueAsLong 5 and ValueAsDouble null, while a float or
                // decimal sets neither field.
                if (originalValue is double)
                {
                    ValueAsDouble = (double)originalValue;
                    ValueAsLong = null;
                }
                else if (originalValue is int)
                {
                    ValueAsDouble = null;
                    ValueAsLong = (long)(int)originalValue;
                }
                else if (originalValue is long)
                {
                    ValueAsDouble = null;
                    ValueAsLong = (long)originalValue;
                }
                else
                {
                    ValueAsDouble = null;
                    ValueAsLong = null;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with every argument in the message and keeps the original exception as
                // the inner one.
                throw new InvalidCastException(string.Format("Invalid cast exception: id={0}, typName={1}, value={2}, originalValue={3}, originalValueType={4}, unit={5}",
                    id, typeName, value, originalValue, originalValue.GetType(), unit), ex);
            }
        }

        // IRalrovoSerializable
        // ----------------


        public string DefaultName
        {
            get { return "smi"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Each attribute is read with string.Empty passed as its fallback value.
            Id = reader.ReadValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "id", string.Empty);
            Value = reader.ReadValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "val", string.Empty);
            TypeName = reader.ReadValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "t", string.Empty);
            Unit = reader.ReadValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "u", string.Empty);
        }

        public void WriteTo(IWriter writer)
        {
            // The attribute names written here must match the ones ReadFrom reads: id, val, t and
            // u.
            writer.WriteValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "id", Id);
            writer.WriteValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "val", Value);
            writer.WriteValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "t", TypeName);
            writer.WriteValueAsAttribute<string>(ServerInfo.ServerMonitoringFileXmlNamespace, "u", Unit);
        }

        // ---------------------------------

        public override string ToString()
        {
            // Invariant culture keeps the text independent of the current thread's culture
            // settings.
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1}", Id, Value);
        }
    }
}
