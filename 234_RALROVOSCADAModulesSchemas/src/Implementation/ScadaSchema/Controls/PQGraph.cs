/*
 * Describes a power-quality graph control, the series it plots, and how it is saved. PQGraphLine
 * holds one plotted series: a resource reference, a colour, optional fixed Y-axis bounds, a type
 * string and a datapoint index. PQGraphRange holds a minimum-range string. PQGraphActualValues
 * combines a graph kind, a time range, a legend flag, a list of lines, quarter-hour parameters, an
 * optional chart template, a source URI and a range. Its reference-reporting methods walk the same
 * sources in the same order: the lines, the template's series, and, for a QuarterHourMaxGraph
 * only, the non-null quarter-hour datapoints. WriteTo stores either the lines or the template,
 * never both.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.NumericValues;
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using RALROVO.SCADA.Shared.History.Chart;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("953935C6-FC23-42C6-BFC8-BE1BD83741B6")]
    public struct PQGraphLine : IRalrovoSerializable
    {
        public ResourceReference Resource;
        public string Color;
        /// <summary>
        /// FixedYAxisMin and FixedYAxisMax are stored whether or not FixedYAxis is set, and both
        /// fall back to 0.0.
        /// </summary>
        public bool FixedYAxis;
        public double FixedYAxisMin;
        public double FixedYAxisMax;
        public string Type;
        /// <summary>
        /// -1 means no index: WriteTo then omits dpIndex and ReadFrom falls back to -1, so 3
        /// round-trips as 3 and -1 as -1.
        /// </summary>
        public int DpIndex;

        public PQGraphLine(ResourceReference resource, string color, bool fixedYAxis, double fixedYAxisMin, double fixedYAxisMax, string type, int dpIndex)
        {
            Resource = resource;
            Color = color;
            FixedYAxis = fixedYAxis;
            FixedYAxisMin = fixedYAxisMin;
            FixedYAxisMax = fixedYAxisMax;
            Type = type;
            DpIndex = dpIndex;
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "PQGraphLine"; }
        }

        public void ReadFrom(IReader reader)
        {
            // Colour falls back to ColorHelper.BlackColor; the resource r is read with no fallback
            // argument.
            Color = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "c", ColorHelper.BlackColor);
            Resource = reader.ReadObject<ResourceReference>("http://schemas.example/scada/schemas", "r");
            FixedYAxis = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "fy", false);
            FixedYAxisMin = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "fymin", 0.0);
            FixedYAxisMax = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "fymax", 0.0);
            Type = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "type", "");
            DpIndex = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "dpIndex", -1);
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "c", Color, ColorHelper.BlackColor);
            writer.WriteObject("http://schemas.example/scada/schemas", "r", Resource);
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "fy", FixedYAxis, false);
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "fymin", FixedYAxisMin, 0.0);
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "fymax", FixedYAxisMax, 0.0);
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "type", Type, "");
            // Skipping -1 keeps the attribute out of the saved data; ReadFrom's -1 fallback
            // restores the value.
            if (DpIndex != -1)
            {
                writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "dpIndex", DpIndex, -1);
            }
        }

        #endregion
    }

    [SerializationGuid("58C0F50D-AD63-4BF2-9286-09956FA85935")]
    public struct PQGraphRange : IRalrovoSerializable
    {
        public string MinRange;
        /// <summary>
        /// Min and Max are set only by the constructor. ReadFrom and WriteTo handle MinRange alone,
        /// so Min and Max keep whatever value the struct had before reading.
        /// </summary>
        public double? Min;
        public double? Max;

        /// <summary>
        /// The arguments are non-nullable, so a range built here always has both Min and Max set.
        /// </summary>
        public PQGraphRange(string minRange, double min, double max)
        {
            MinRange = minRange;
            Min = min;
            Max = max;
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "PQGraphRange"; }
        }

        public void ReadFrom(IReader reader)
        {
            // An absent minRange attribute reads as an empty string.
            MinRange = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "minRange", "");
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "minRange", MinRange, "");
        }

        #endregion
    }

	#region PQ schema gadgets
	[SerializationGuid("3285B56D-B6BA-4455-8A15-FB93358674FA")]
    public class PQGraphActualValues : Control
    {
        private GraphKind m_Kind;
        private long m_TimeRange;
        /// <summary>
        /// Null until AddLine or ReadFrom assigns it; every method below checks for null before
        /// iterating.
        /// </summary>
        private List<PQGraphLine> m_Lines;
        /// <summary>
        /// Read on every load but written only for a QuarterHourMaxGraph, and consulted only for
        /// that kind.
        /// </summary>
        private GraphQhParams m_QhParams;
        private bool m_ShowLegend;
        /// <summary>
        /// When set, its Series.SeriesList supplies datapoints alongside the lines, and WriteTo
        /// saves it in place of the lines.
        /// </summary>
        private ChartTemplate m_Template;
        private Uri m_SourceTemplate;
        private PQGraphRange m_Range;

        public GraphKind Kind
        {
            get { return m_Kind; }
            set { m_Kind = value; }
        }

        public long TimeRange
        {
            get { return m_TimeRange; }
            set { m_TimeRange = value; }
        }

        /// <summary>
        /// There is no setter: callers add series through AddLine, and the getter can return null.
        /// </summary>
        public List<PQGraphLine> Lines
        {
            get { return m_Lines; }
        }

        public GraphQhParams QhParams
        {
            get { return m_QhParams; }
            set { m_QhParams = value; }
        }

        public bool ShowLegend
        {
            get { return m_ShowLegend; }
            set { m_ShowLegend = value; }
        }

        public ChartTemplate Template
        {
            get { return m_Template; }
            set { m_Template = value; }
        }

        public Uri SourceTemplate
        {
            get { return m_SourceTemplate; }
            set { m_SourceTemplate = value; }
        }

        public PQGraphRange Range
        {
            get { return m_Range; }
            set { m_Range = value; }
        }

        /// <summary>
        /// A new instance is a TimeGraph with time range 0 and ShowLegend false. A saved graph with
        /// no sl element reads back with ShowLegend true.
        /// </summary>
        public PQGraphActualValues()
            : this(GraphKind.TimeGraph, 0)
        {
        }

        public PQGraphActualValues(GraphKind kind, long timeRange)
        {
            Kind = kind;
            TimeRange = timeRange;
        }

        /// <summary>
        /// Creates the list on first use with capacity 1.
        /// </summary>
        public void AddLine(PQGraphLine line)
        {
            if (m_Lines == null)
            {
                m_Lines = new List<PQGraphLine>(1);
            }

            m_Lines.Add(line);
        }

        /// <summary>
        /// Passes one project/datapoint pair to result per reference, so a datapoint used by both a
        /// line and a template series is passed twice.
        /// </summary>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);

            if (m_Lines != null)
            {
                foreach (PQGraphLine line in m_Lines)
                {
                    result.AddUsedDp(line.Resource.GetReferencedProjectId(), line.Resource.GetReferencedDpId());
                }
            }

            // Each level of the template chain is checked, so a template without Series or
            // SeriesList adds nothing.
            if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
            {
                for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
                {
                    result.AddUsedDp(m_Template.Series.SeriesList[i].ProjectId,m_Template.Series.SeriesList[i].DpId);                    
                }
            }

            // Quarter-hour datapoints count only for this kind; for any other kind m_QhParams is
            // ignored even if it was loaded.
            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                if (m_QhParams.QhActLoadDp != null)
                {
                    result.AddUsedDp(m_QhParams.QhActLoadDp.GetReferencedProjectId(), m_QhParams.QhActLoadDp.GetReferencedDpId());
                }

                if (m_QhParams.QhDp != null)
                {
                    result.AddUsedDp(m_QhParams.QhDp.GetReferencedProjectId(), m_QhParams.QhDp.GetReferencedDpId());
                }

                if (m_QhParams.QhIntLengthDp != null)
                {
                	result.AddUsedDp(m_QhParams.QhIntLengthDp.GetReferencedProjectId(),
                	                 m_QhParams.QhIntLengthDp.GetReferencedDpId());
                }

                if (m_QhParams.QhReqdDp != null)
                {
                    result.AddUsedDp(m_QhParams.QhReqdDp.GetReferencedProjectId(), m_QhParams.QhReqdDp.GetReferencedDpId());
                }

                if (m_QhParams.QhTimerDp != null)
                {
                    result.AddUsedDp(m_QhParams.QhTimerDp.GetReferencedProjectId(), m_QhParams.QhTimerDp.GetReferencedDpId());
                }		
            }
        }

        /// <summary>
        /// Follows GetUsedDataPoints and adds a property name: lines use their resource's
        /// referenced property, template series use their PropertyName, and each quarter-hour
        /// datapoint uses the fixed Output property.
        /// </summary>
        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            base.GetDpPropertyReferences(result);

            if (m_Lines != null)
            {
                foreach (PQGraphLine line in m_Lines)
                {
                    result.AddUsedDpProperty(line.Resource.GetReferencedProjectId(), line.Resource.GetReferencedDpId(), line.Resource.GetReferencedPropertyName());
                }
            }

            if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
            {
                for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
                {
                    result.AddUsedDpProperty(m_Template.Series.SeriesList[i].ProjectId, m_Template.Series.SeriesList[i].DpId,m_Template.Series.SeriesList[i].PropertyName);
                }
            }

            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                if (m_QhParams.QhActLoadDp != null)
                {
                    result.AddUsedDpProperty(m_QhParams.QhActLoadDp.GetReferencedProjectId(), m_QhParams.QhActLoadDp.GetReferencedDpId(), "Output");
                }

                if (m_QhParams.QhDp != null)
                {
                    result.AddUsedDpProperty(m_QhParams.QhDp.GetReferencedProjectId(), m_QhParams.QhDp.GetReferencedDpId(), "Output");
                }

                if (m_QhParams.QhIntLengthDp != null)
                {
                	result.AddUsedDpProperty(m_QhParams.QhIntLengthDp.GetReferencedProjectId(),
                	                         m_QhParams.QhIntLengthDp.GetReferencedDpId(), "Output");
                }

                if (m_QhParams.QhReqdDp != null)
                {
                    result.AddUsedDpProperty(m_QhParams.QhReqdDp.GetReferencedProjectId(), m_QhParams.QhReqdDp.GetReferencedDpId(), "Output");
                }

                if (m_QhParams.QhTimerDp != null)
                {
                    result.AddUsedDpProperty(m_QhParams.QhTimerDp.GetReferencedProjectId(), m_QhParams.QhTimerDp.GetReferencedDpId(), "Output");
                }		
            }
        }

        /// <summary>
        /// Records each datapoint id from the three sources as a DataPoint occurrence, attributed
        /// to this control's Name and Id.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);

            if (m_Lines != null)
            {
                foreach (PQGraphLine line in m_Lines)
                {
                    dor.AddDataOccurrence(line.Resource.GetReferencedDpId(), OccurrenceDataType.DataPoint, Name, Id);
                }
            }

            if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
            {
                for(int i=0;i<m_Template.Series.SeriesList.Count;i++)
                {
                    dor.AddDataOccurrence(m_Template.Series.SeriesList[i].DpId, OccurrenceDataType.DataPoint, Name, Id);
                }
            }

            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                if (m_QhParams.QhActLoadDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhActLoadDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, Name, Id);
                }

                if (m_QhParams.QhDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, Name, Id);
                }

                if (m_QhParams.QhIntLengthDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhIntLengthDp.GetReferencedDpId(), OccurrenceDataType.DataPoint,
                                          Name, Id);
                }

                if (m_QhParams.QhReqdDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhReqdDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, Name, Id);
                }

                if (m_QhParams.QhTimerDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhTimerDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, Name, Id);
                }
            }
        }

        /// <summary>
        /// Unlike the overload above, this one attributes occurrences to the parent name and id
        /// that SetControlIds leaves in the ref arguments.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            // Runs before the base call, so the base and the loops below report under the same,
            // possibly updated, name and id.
            SetControlIds(ref lastParentControlName,ref lastParentControlId);
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            if (m_Lines != null)
            {
                foreach (PQGraphLine line in m_Lines)
                {
                    dor.AddDataOccurrence(line.Resource.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
                }
            }

            if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
            {
                for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
                {
                    dor.AddDataOccurrence(m_Template.Series.SeriesList[i].DpId, OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
                }
            }

            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                if (m_QhParams.QhActLoadDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhActLoadDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
                }

                if (m_QhParams.QhDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
                }

                if (m_QhParams.QhIntLengthDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhIntLengthDp.GetReferencedDpId(), OccurrenceDataType.DataPoint,
                                          lastParentControlName, lastParentControlId);
                }

                if (m_QhParams.QhReqdDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhReqdDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
                }

                if (m_QhParams.QhTimerDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhTimerDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
                }
            }
        }

        public override string DefaultName
        {
            get { return "PQGraphActualValues"; }
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Base data is read first; Kind then falls back to TimeGraph, TimeRange to 0 and
        /// ShowLegend to true.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            Kind = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "k", GraphKind.TimeGraph);
            TimeRange = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "tr", (long)0);
            ShowLegend = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "sl", true);            

            // Read regardless of Kind, although WriteTo writes qh only for a QuarterHourMaxGraph.
            m_QhParams = reader.ReadObject<GraphQhParams>("http://schemas.example/scada/schemas", "qh");
            // Items are read under LineGadgetId, the element name WriteTo uses for each line.
            m_Lines = (List<PQGraphLine>)reader.ReadListOfObjects<PQGraphLine>("http://schemas.example/scada/schemas", "lines", LineGadgetId);

            // Template and source fall back to null, which the reference methods and WriteTo treat
            // as having no template or no source.
            m_Template = reader.ReadObject<ChartTemplate>("http://schemas.example/scada/schemas", "template", null);
            m_SourceTemplate = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "source", (Uri)null);
            m_Range = reader.ReadObject<PQGraphRange>("http://schemas.example/scada/schemas", "range");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "k", Kind, GraphKind.TimeGraph);
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "tr", TimeRange, (long) 0);
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "sl", ShowLegend, true);            

            // Only a QuarterHourMaxGraph writes qh, the only kind for which the reference methods
            // use it.
            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                writer.WriteObject("http://schemas.example/scada/schemas", "qh", m_QhParams);
            }

            // The range is written for every graph kind.
            writer.WriteObject("http://schemas.example/scada/schemas", "range", m_Range);

            // Lines are written only when there is at least one and no template is set; with a
            // template, the series are carried by the template instead.
            if (m_Lines != null && m_Lines.Count > 0 && m_Template == null)
            {
                writer.WriteListOfObjects("http://schemas.example/scada/schemas", "lines", LineGadgetId, m_Lines);
            }

            if (m_Template != null)
            {
                writer.WriteObject("http://schemas.example/scada/schemas", "template", m_Template);
            }

            // A null source writes no element, and ReadFrom's null fallback restores null.
            if (m_SourceTemplate != null)
            {
                writer.WriteValueAsElement("http://schemas.example/scada/schemas", "source", m_SourceTemplate);
            }
        }

        #endregion
    }

	#endregion
}
