/*
 * Holds one metadata entry of a variable probe as a key, an IsKey flag and a value. It streams
 * these as three attributes in a fixed namespace. ReadFrom restores each attribute, with a default
 * for any that is absent. WriteTo writes the attributes in the same order, and ToString renders
 * all three as one line.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Globalization;

namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    public class VariableProbeMetadata: IRalrovoSerializable
    {
        public string Key { get; set; }

        public bool IsKey { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Leaves Key and Value null and IsKey false until ReadFrom or the setters fill them.
        /// </summary>
        public VariableProbeMetadata()
        {
        }

        public VariableProbeMetadata(bool isKey, string value)
        {
            this.Key = "xxx";
            this.IsKey = isKey;
            this.Value = value;
        }

        public VariableProbeMetadata(string key, bool isKey, string value)
        {
            this.Key = key;
            this.IsKey = isKey;
            this.Value = value;
        }

        public string DefaultName => "VariableProbeMetadataItem";

        static class SerializationNames
        {
            public const string Namespace = "http://dev.vendor.example/shark-ide-2";
            public const string Key = "key";
            public const string IsKey = "isKey";
            public const string Value = "value";
        }// SerializationNames

        public void ReadFrom(IReader reader)
        {
            // Absent attributes fall back to empty strings and false, unlike the parameterless
            // constructor, which leaves the strings null.
            Key = reader.ReadValueAsAttribute<string>(SerializationNames.Namespace, SerializationNames.Key, string.Empty);
            IsKey = reader.ReadValueAsAttribute<bool>(SerializationNames.Namespace, SerializationNames.IsKey, false);
            Value = reader.ReadValueAsAttribute<string>(SerializationNames.Namespace, SerializationNames.Value, string.Empty);
        }// ReadFrom()

        /// <summary>
        /// A new Guid is parsed on every access, but each access yields the same value.
        /// </summary>
        public System.Guid TypeId => new System.Guid("BE30C435-11F3-4863-B275-4907C5A20E4B");

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(SerializationNames.Namespace, SerializationNames.Key, Key);
            writer.WriteValueAsAttribute(SerializationNames.Namespace, SerializationNames.IsKey, IsKey);
            writer.WriteValueAsAttribute(SerializationNames.Namespace, SerializationNames.Value, Value);
        }// WriteTo()

        /// <summary>
        /// Example: IsKey true, Key "unit" and Value "mm" give "True,unit=mm". The invariant
        /// culture keeps the output independent of the current culture.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}={2}", IsKey, Key, Value);
    } // class VariableProbeMetadata
} // namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
