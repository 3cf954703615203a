/*
 * Holds a schedule state's value, description and color in two forms. The generic class is used in
 * memory and compares by value. The sealed class keeps all three as strings and reads or writes
 * them as attributes in one fixed XML namespace.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    public class ScheduleStateDescription<T> : ICloneable, IEquatable<ScheduleStateDescription<T>>, IScheduleStateDescription
    {
        object IScheduleStateDescription.Value { get { return Value; } }

        public T Value { get; set; }

        public string Description { get; set; }

        public string Color { get; set; }

#pragma warning disable CC0034 // 'GetHashCode' can be replaced with 'System.HashCode'

        /// <summary>
        /// Hashes the same three fields that Equals compares, using zero for null, so equal
        /// instances hash alike.
        /// </summary>
        public override int GetHashCode() => (Description != null ? Description.GetHashCode() : 0) ^ (Color != null ? Color.GetHashCode() : 0) ^ (Value != null ? Value.GetHashCode() : 0) ;

#pragma warning restore CC0034 // 'GetHashCode' can be replaced with 'System.HashCode'

        public override bool Equals(object obj) => obj is ScheduleStateDescription<T> d && Equals(d);

        /// <summary>
        /// Value is compared with the default comparer for T, so two null values count as equal and
        /// no exception is thrown.
        /// </summary>
        public bool Equals(ScheduleStateDescription<T> other) => other != null && other.Description == Description && other.Color == Color && EqualityComparer<T>.Default.Equals(other.Value, Value);

        /// <summary>
        /// This is a shallow copy, so a Value of reference type is shared with the clone.
        /// </summary>
        public object Clone() => MemberwiseClone();

        public override string ToString() => $"{Value} => {Description}, {Color}";
    }

    public sealed class SchedulePersistentStateDescription : IRalrovoSerializable, ICloneable
    {
        private const string NsUri = "http://dev.vendor.example/shark-ide-2";

        public string Description { get; set; }
        public string Color { get; set; }
        public string Value { get; set; }

        public object Clone() => MemberwiseClone();

        public string DefaultName { get { return "desc"; } }

        public void ReadFrom(IReader reader)
        {
            // Value is read first because Description falls back to it when its attribute is
            // absent. For example, value "3" with no description gives description "3".
            Value = reader.ReadValueAsAttribute<string>(NsUri, "value", string.Empty);
            Description = reader.ReadValueAsAttribute<string>(NsUri, "description", Value);
            // A missing color attribute falls back to black.
            Color = reader.ReadValueAsAttribute<string>(NsUri, "color", "#000000");
        }

        public Guid TypeId { get { throw new NotSupportedException(); } }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(NsUri, "value", Value);
            writer.WriteValueAsAttribute(NsUri, "description", Description);
            writer.WriteValueAsAttribute(NsUri, "color", Color);
        }
    }
}
