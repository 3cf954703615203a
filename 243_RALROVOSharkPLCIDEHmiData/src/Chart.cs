/*
 * Describes a chart that persists a collection of axes, a collection of data series and four
 * scalar settings through the serializer. The constructor fills every property with its default,
 * and ReadFrom then replaces each one from the reader, falling back to the same defaults when an
 * attribute is absent. WriteTo emits the two collections and then the four attributes in the same
 * order that ReadFrom consumes them, so the two methods should be changed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("392C638F-A887-4539-99C8-966F2F444E9D")]
    public class Chart : HmiElement
    {
        public const string XML_ELEMENT_chart = "chart";
        public const string XML_ELEMENT_axisCollection = "axisCollection";
        public const string XML_ELEMENT_seriesCollection = "seriesCollection";
        public const string XML_ATTRIBUTE_type = "type";
        public const string XML_ATTRIBUTE_sampleRate = "sampleRate";
        public const string XML_ATTRIBUTE_duration = "duration";
        public const string XML_ATTRIBUTE_legend = "legend";

        public const string DEFAULT_Type = "Line";
        /// <summary>
        /// The product evaluates to 900,000, which matches the 15-minute note.
        /// </summary>
        public const int DEFAULT_SampleRate = 15 * 60 * 1000; /* [ms] = 15min */
        /// <summary>
        /// The product evaluates to 2,678,400.
        /// </summary>
        public const int DEFAULT_Duration = 31 * 24 * 60 * 60;
        public const string DEFAULT_Legend = "show";

        public string Type { get; set; }

        public int SampleRate { get; set; }

        public int Duration { get; set; }

        public string Legend { get; set; }

        public List<ChartAxis> AxisCollection { get; set; }

        public List<ChartSeries> SeriesCollection { get; set; }

        public override string DefaultName => XML_ELEMENT_chart;

        public Chart()
        {
            this.InitializeDefaultValues();
        }

        /// <summary>
        /// Both collections start empty rather than null, so code can add axes or series to a
        /// freshly constructed chart without a null check.
        /// </summary>
        private void InitializeDefaultValues()
        {
            this.Type = Chart.DEFAULT_Type;
            this.SampleRate = Chart.DEFAULT_SampleRate;
            this.Duration = Chart.DEFAULT_Duration;
            this.Legend = Chart.DEFAULT_Legend;

            this.AxisCollection = new List<ChartAxis>();
            this.SeriesCollection = new List<ChartSeries>();
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Axes are read as abstract objects because ChartAxis itself is abstract. A missing
            // collection comes back null and is replaced by an empty array. OfType then keeps only
            // ChartAxis instances, dropping nulls and any object of another type.
            var axis = reader.ReadListOfAbstractObjects(HmiNamespace.NAMESPACE, Chart.XML_ELEMENT_axisCollection) ?? new IRalrovoSerializable[0];
            AxisCollection = axis.OfType<ChartAxis>().ToList();
            // Series are read as concrete ChartSeries objects, and a missing collection likewise
            // ends up as an empty list rather than null.
            this.SeriesCollection = (reader.ReadListOfObjects<ChartSeries>(
                HmiNamespace.NAMESPACE,
                Chart.XML_ELEMENT_seriesCollection) ?? new ChartSeries[0]).ToList();
            // Each attribute falls back to its DEFAULT_ constant, so a file without a type
            // attribute yields Type "Line".
            this.Type = reader.ReadValueAsAttribute<string>(
                HmiNamespace.NAMESPACE,
                Chart.XML_ATTRIBUTE_type,
                Chart.DEFAULT_Type);

            this.SampleRate = reader.ReadValueAsAttribute<int>(
                HmiNamespace.NAMESPACE,
                Chart.XML_ATTRIBUTE_sampleRate,
                Chart.DEFAULT_SampleRate);

            this.Duration = reader.ReadValueAsAttribute<int>(
                HmiNamespace.NAMESPACE,
                Chart.XML_ATTRIBUTE_duration,
                Chart.DEFAULT_Duration);

            this.Legend = reader.ReadValueAsAttribute<string>(
                HmiNamespace.NAMESPACE,
                Chart.XML_ATTRIBUTE_legend,
                Chart.DEFAULT_Legend);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // Uses the abstract-object writer to mirror ReadListOfAbstractObjects in ReadFrom,
            // since the list holds subclasses of the abstract ChartAxis.
            writer.WriteListOfAbstractObjects<ChartAxis>(HmiNamespace.NAMESPACE, Chart.XML_ELEMENT_axisCollection, AxisCollection);
            writer.WriteListOfObjects<ChartSeries>(
                HmiNamespace.NAMESPACE,
                Chart.XML_ELEMENT_seriesCollection,
                SeriesCollection);

            writer.WriteValueAsAttribute<string>(HmiNamespace.NAMESPACE, Chart.XML_ATTRIBUTE_type, this.Type);
            writer.WriteValueAsAttribute<int>(HmiNamespace.NAMESPACE, Chart.XML_ATTRIBUTE_sampleRate, this.SampleRate);
            writer.WriteValueAsAttribute<int>(HmiNamespace.NAMESPACE, Chart.XML_ATTRIBUTE_duration, this.Duration);
            writer.WriteValueAsAttribute<string>(HmiNamespace.NAMESPACE, Chart.XML_ATTRIBUTE_legend, this.Legend);
        }
    }
}
