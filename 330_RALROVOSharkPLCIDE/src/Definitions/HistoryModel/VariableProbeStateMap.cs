/*
 * Maps one numeric value of a probed variable to a state text, for the probe's StateMap property,
 * and streams both as attributes in a fixed namespace. ReadFrom falls back to an empty text and 0
 * when an attribute is absent. WriteTo writes the text first and then the value.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Globalization;

namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    public class VariableProbeStateMap : IRalrovoSerializable
    {
        public string StateText { get; set; }

        /// <summary>
        /// Unsigned 64-bit, so a negative raw value cannot be stored here directly.
        /// </summary>
        public ulong Value { get; set; }

        public VariableProbeStateMap()
        {
        }

        public VariableProbeStateMap(string stateText, ulong value)
        {
            StateText = stateText;
            Value = value;
        }

        public string DefaultName => "VariableProbeStateMap";

        static class SerializationNames
        {
            public const string Namespace = "http://dev.vendor.example/shark-ide-2";
            public const string StateText = "stateText";
            public const string Value = "value";
        }// SerializationNames

        public void ReadFrom(IReader reader)
        {
            // The reader infers the attribute type from each default argument: string.Empty yields
            // a string, and 0ul yields a ulong.
            this.StateText = reader.ReadValueAsAttribute(SerializationNames.Namespace, SerializationNames.StateText, string.Empty);
            this.Value = reader.ReadValueAsAttribute(SerializationNames.Namespace, SerializationNames.Value, 0ul);
        }// ReadFrom()

        public Guid TypeId => new Guid("E1E8BCBB-BF64-4D7A-96DB-E3BD0768CAC8");

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(SerializationNames.Namespace, SerializationNames.StateText, StateText);
            writer.WriteValueAsAttribute(SerializationNames.Namespace, SerializationNames.Value, Value);
        }// WriteTo()

        /// <summary>
        /// Example: Value 3 with StateText "Running" renders as "3: Running". The invariant culture
        /// keeps the number's format fixed.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}: {1}", Value, StateText);
    }// VariableProbeStateMap
}// RALROVO.SharkPLC.IDE.Definitions.HistoryModel
