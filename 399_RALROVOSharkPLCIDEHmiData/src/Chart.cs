using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Chart element holding axes, series and sampling settings; defaults are set in the
    /// constructor and used again as fallbacks on read.
    /// </summary>
    [SerializationGuid("392C638F-A887-4539-99C8-966F2F444E9D")]
    public class Chart : HmiElement
    {
        /// <summary>
        /// Default
        /// </summary>
        public const string XML_ELEMENT_chart = "chart";

        public const string XML_ELEMENT_axisCollection = "axisCollection";
        public const string XML_ELEMENT_seriesCollection = "seriesCollection";

        public const string XML_ATTRIBUTE_type = "type";
        public const string XML_ATTRIBUTE_sampleRate = "sampleRate";
        public const string XML_ATTRIBUTE_duration = "duration";
        public const string XML_ATTRIBUTE_legend = "legend";

        public const string DEFAULT_Type = "Line";
        /// <summary>
        /// Default value for <see cref="SampleRate"/> in [ms].
        /// </summary>
        public const int DEFAULT_SampleRate = 900000;
        /// <summary>
        /// Default value for <see cref="Duration"/> in [s].
        /// </summary>
        public const int DEFAULT_Duration = 2678400;
        /// <summary>
        /// Default value for <see cref="Legend"/>.
        /// </summary>
        public const string DEFAULT_Legend = "show";

        /// <summary>
        /// "Line"
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Chart sample rate in [ms].
        /// <para>In HMI, this is a wrapper property around SampleRateValue (and SampleRateUnit).</para>
        /// Default value (<see cref="DEFAULT_SampleRate"/>) 15min = 900000.
        /// </summary>
        public int SampleRate { get; set; }
        /// <summary>
        /// Time interval in [s] for defining a chart as historized.
        /// <para>In HMI, this is a wrapper property around DurationValue (and DurationUnit).</para>
        /// Default value: 31d (<see cref="DEFAULT_Duration"/>) = 2678400.
        /// </summary>
        public int Duration { get; set; }
        /// <summary>
        /// Make legend visible in the chart.
        /// </summary>
        public string Legend { get; set; }

        /// <summary>
        /// The X and Y axis configurations for the chart.
        /// </summary>
        public List<ChartAxis> AxisCollection { get; set; }
        /// <summary>
        /// The series collection of the chart.
        /// </summary>
        public List<ChartSeries> SeriesCollection { get; set; }

        /// <summary>
        /// Default
        /// </summary>
        public override string DefaultName => XML_ELEMENT_chart;

        /// <summary>
        /// Constructor
        /// </summary>
        public Chart()
            : base()
        {
            InitializeDefaultValues();
        }

        private void InitializeDefaultValues()
        {
            Type = DEFAULT_Type;
            SampleRate = DEFAULT_SampleRate;
            Duration = DEFAULT_Duration;
            Legend = DEFAULT_Legend;

            AxisCollection = new List<ChartAxis>();
            SeriesCollection = new List<ChartSeries>();
        }

        /// <summary>
        /// Deserialize from an Xml payload
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadFrom(IReader reader)
        {
            // Base data is read first, then the collections, then the chart's own attributes.
            base.ReadFrom(reader);

            // A missing axis collection yields an empty list, and entries that are not ChartAxis
            // are dropped by OfType.
            var axisCollection = reader.ReadListOfAbstractObjects(
                Namespaces.shark_hmi,
                XML_ELEMENT_axisCollection) ?? new IRalrovoSerializable[0];
            AxisCollection = axisCollection.OfType<ChartAxis>().ToList();

            // Unlike the axes, this has no null fallback, so it relies on ReadListOfObjects
            // returning a list when the element is absent.
            SeriesCollection = reader.ReadListOfObjects<ChartSeries>(
                Namespaces.shark_hmi,
                XML_ELEMENT_seriesCollection).ToList();

            // Each missing attribute falls back to the matching DEFAULT_ value, not to the value
            // currently held.
            Type = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_type, DEFAULT_Type);
            SampleRate = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_sampleRate, DEFAULT_SampleRate);
            Duration = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_duration, DEFAULT_Duration);
            Legend = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_legend, DEFAULT_Legend);
        }

        /// <summary>
        /// Serialize to an Xml payload
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // Axes are written as abstract objects so each concrete axis type can be told apart on
            // read.
            writer.WriteListOfAbstractObjects(
                Namespaces.shark_hmi,
                XML_ELEMENT_axisCollection, AxisCollection);

            writer.WriteListOfObjects(
                Namespaces.shark_hmi,
                XML_ELEMENT_seriesCollection, SeriesCollection);

            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_type, Type);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_sampleRate, SampleRate);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_duration, Duration);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_legend, Legend);
        }
    }
}
