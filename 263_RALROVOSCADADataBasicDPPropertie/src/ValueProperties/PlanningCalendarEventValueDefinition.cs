/*
 * Represents one planning calendar event value as an optional index, integer or double, with text,
 * equality and hashing built on those three fields. WriteTo keeps only the first non-null field in
 * the order Index, IntValue, DoubleValue. ReadFrom fills all three, and each missing attribute
 * becomes null, so a definition with several fields set comes back with only one of them after a
 * round trip.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("6505A6CD-B5A6-4B80-AFA0-CC42A3A9742E")]
    public struct PlanningCalendarEventValueDefinition : IRalrovoSerializable
    {
        public int? Index;
        public int? IntValue;
        public double? DoubleValue;

        public readonly string DefaultName { get => "planCalValDef"; }

        public readonly System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());


        /// <summary>
        /// Every argument defaults to null, so calling this with no arguments gives a definition
        /// that ToString reports as "No Value".
        /// </summary>
        public PlanningCalendarEventValueDefinition(int? index = null, int? intValue = null, double? doubleValue = null)
        {
            Index = index;
            IntValue = intValue;
            DoubleValue = doubleValue;
        }

        public void ReadFrom(IReader reader)
        {
            Index = reader.ReadValueAsAttribute<int?>("http://dev.jalmedor.eu/scada/basic-props", "val", null);
            DoubleValue = reader.ReadValueAsAttribute<double?>("http://dev.jalmedor.eu/scada/basic-props", "dval", null);
            IntValue = reader.ReadValueAsAttribute<int?>("http://dev.jalmedor.eu/scada/basic-props", "ival", null);
        }

        /// <summary>
        /// Fields are checked in priority order, and each branch returns after one attribute. When
        /// every field is null, nothing is written.
        /// </summary>
        public readonly void WriteTo(IWriter writer)
        {
            if (Index is not null)
            {
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "val", Index.Value);
                return;
            }

            if (IntValue is not null)
            {
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "ival", IntValue.Value);
                return;
            }

            if (DoubleValue is not null)
            {
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "dval", DoubleValue.Value);
            }
        }

        /// <summary>
        /// Uses the same Index, IntValue, DoubleValue precedence as WriteTo.
        /// </summary>
        public override readonly string ToString()
        {
            if (Index != null)
                return $"Index {Index.Value}";
            if (IntValue != null)
                return $"IntValue {IntValue.Value}";
            if (DoubleValue != null)
                return $"DoubleValue {DoubleValue.Value}";
            return "No Value";
        }

        /// <summary>
        /// Compares nullable fields with lifted equality, so null equals null and two empty
        /// definitions are equal. Any object of another type gives false.
        /// </summary>
        public override readonly bool Equals(object? obj)
        {
            if (obj is PlanningCalendarEventValueDefinition)
            {
                var other = (PlanningCalendarEventValueDefinition)obj;
                return Index == other.Index && IntValue == other.IntValue && DoubleValue == other.DoubleValue;
            }
            return false;
        }

        public override readonly int GetHashCode()
        {
            // Null fields count as zero, and the sum is scaled by 1000 and truncated to int. For
            // example, Index 1 and IntValue 2 give (1 + 4) * 1000 = 5000, and DoubleValue 0.5
            // alone gives 2 * 1000 = 2000.
            return (int)(((Index ?? 0) + ((IntValue ?? 0) * 2) + ((DoubleValue ?? 0.0) * 4)) * 1000);
        }

        /// <summary>
        /// Delegates to Equals(object), which boxes the right operand before the field comparison.
        /// </summary>
        public static bool operator ==(PlanningCalendarEventValueDefinition left, PlanningCalendarEventValueDefinition right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PlanningCalendarEventValueDefinition left,  PlanningCalendarEventValueDefinition right) => !(left == right);
    }
}
