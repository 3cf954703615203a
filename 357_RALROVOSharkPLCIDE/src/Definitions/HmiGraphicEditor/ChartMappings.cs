/*
 * Holds a chart gadget's Y axes and series as values that can be serialized, cloned and compared.
 * ChartMappings owns two lists, which it reads and writes as object lists named "Axes" and
 * "Series", deep-clones element by element, and compares in order using each element's Equals.
 * ChartAxisDefinition stores an axis id and its bounds as strings, writes them as attributes, and
 * converts itself to the HMI data's axis type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// A chart gadget's Y axis: its id (the series' YAxisRef) and range ("auto" or a number), as
    /// 399's <see cref="ChartYAxis"/> exports it. Written from its callers, in the pattern of
    /// <see cref="ChartSeriesDefinition"/>.
    /// </summary>
    [SerializationGuid("6A0F3C52-2B7D-4E19-9C84-1D5E7B3A9F20")]
    public class ChartAxisDefinition : PropertyChangedNotifierBase, ICloneable, IRalrovoSerializable
    {
        private const string Ns = "http://shark-ide.example/shark-ide-2";

        private string m_Id;
        /// <summary>
        /// Min and Max start at ChartAxis.DEFAULT_MinMax, the same fallback ReadFrom uses when an
        /// attribute is absent.
        /// </summary>
        private string m_Min = ChartAxis.DEFAULT_MinMax;
        private string m_Max = ChartAxis.DEFAULT_MinMax;

        public string DefaultName => GetType().FullName;

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public string Id
        {
            get => m_Id;
            set => DoPropertyChange(ref m_Id, nameof(Id), value);
        }

        public string Min
        {
            get => m_Min;
            set => DoPropertyChange(ref m_Min, nameof(Min), value);
        }

        public string Max
        {
            get => m_Max;
            set => DoPropertyChange(ref m_Max, nameof(Max), value);
        }

        public void ReadFrom(IReader reader)
        {
            // ReadFrom assigns the fields directly instead of going through the property setters.
            // Absent attributes give a null Id and the default bounds.
            m_Id = reader.ReadValueAsAttribute(Ns, "Id", (string)null);
            m_Min = reader.ReadValueAsAttribute(Ns, "Min", ChartAxis.DEFAULT_MinMax);
            m_Max = reader.ReadValueAsAttribute(Ns, "Max", ChartAxis.DEFAULT_MinMax);
        }

        public void WriteTo(IWriter writer)
        {
            // A null Id is left out rather than written, and reading the axis back gives null
            // again.
            if (m_Id != null)
                writer.WriteValueAsAttribute(Ns, "Id", m_Id);
            writer.WriteValueAsAttribute(Ns, "Min", m_Min);
            writer.WriteValueAsAttribute(Ns, "Max", m_Max);
        }

        public object Clone() => new ChartAxisDefinition { Id = Id, Min = Min, Max = Max };

        public override bool Equals(object obj)
        {
            // The comparison is case-sensitive, and two null values compare equal.
            return obj is ChartAxisDefinition other
                && string.Equals(other.Id, Id, StringComparison.InvariantCulture)
                && string.Equals(other.Min, Min, StringComparison.InvariantCulture)
                && string.Equals(other.Max, Max, StringComparison.InvariantCulture);
        }

        /// <summary>
        /// Null hashes like an empty string. XOR ignores which field holds which value, so Min "0"
        /// with Max "100" collides with Min "100" with Max "0", although Equals still tells them
        /// apart.
        /// </summary>
        public override int GetHashCode() => (Id ?? string.Empty).GetHashCode() ^ (Min ?? string.Empty).GetHashCode() ^ (Max ?? string.Empty).GetHashCode();

        /// <summary>The axis as the HMI data has it.</summary>
        public ChartAxis ToHmi() => new ChartYAxis { Id = Id, Min = Min, Max = Max };
    }

    /// <summary>
    /// What a chart gadget shows: its Y axes and its series (each a variable on an axis), the value
    /// of GadgetProperties.ChartMappingsProperty; cloned deeply and compared by value.
    /// </summary>
    [SerializationGuid("0C9E5B7A-4D21-4F6B-8A3E-7F2C1B9D5E46")]
    public class ChartMappings : PropertyChangedNotifierBase, ICloneable, IRalrovoSerializable
    {
        private const string Ns = "http://shark-ide.example/shark-ide-2";

        /// <summary>A new chart's mappings, shared as the property's default: one automatic Y axis ("y1") and no series (edits go to a clone).</summary>
        public static readonly ChartMappings DefaultMappings = new ChartMappings(new[] { new ChartAxisDefinition { Id = "y1" } }, new ChartSeriesDefinition[0]);

        public ChartMappings()
            : this(new ChartAxisDefinition[0], new ChartSeriesDefinition[0])
        {
        }

        public ChartMappings(IEnumerable<ChartAxisDefinition> axisCollection, IEnumerable<ChartSeriesDefinition> seriesCollection)
        {
            // The sequences are copied into new lists, so this instance never shares a list object
            // with its caller.
            AxisCollection = axisCollection.ToList();
            SeriesCollection = seriesCollection.ToList();
        }

        public List<ChartAxisDefinition> AxisCollection { get; private set; }

        public List<ChartSeriesDefinition> SeriesCollection { get; private set; }

        public string DefaultName => GetType().FullName;

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            // Reading replaces both lists instead of filling the existing ones.
            AxisCollection = reader.ReadListOfObjects<ChartAxisDefinition>(Ns, "Axes").ToList();
            SeriesCollection = reader.ReadListOfObjects<ChartSeriesDefinition>(Ns, "Series").ToList();
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects(Ns, "Axes", AxisCollection);
            writer.WriteListOfObjects(Ns, "Series", SeriesCollection);
        }

        public object Clone()
        {
            // Each axis and series is cloned too, so the copy shares no element with this
            // instance.
            return new ChartMappings(
                AxisCollection.Select(axis => (ChartAxisDefinition)axis.Clone()),
                SeriesCollection.Select(series => (ChartSeriesDefinition)series.Clone()));
        }

        public override bool Equals(object obj)
        {
            // Order matters: the same axes in a different order make the mappings unequal.
            return obj is ChartMappings other
                && other.AxisCollection.SequenceEqual(AxisCollection)
                && other.SeriesCollection.SequenceEqual(SeriesCollection);
        }

        /// <summary>
        /// Only the counts are hashed, which keeps equal mappings hashing alike. For example, 1
        /// axis and 2 series give 1 ^ (2 &lt;&lt; 8) = 513.
        /// </summary>
        public override int GetHashCode() => AxisCollection.Count ^ (SeriesCollection.Count << 8);
    }
}
