/*
 * Holds a schema graph control's settings (kind, time range, legend and oscilloscope flags,
 * plotted lines, an optional chart template with its source URI, and quarter-hour parameters) and
 * persists them through ReadFrom and WriteTo. Three reporting methods walk the same three
 * datapoint sources in the same order: the line resources, the template's series list, and, only
 * when Kind is QuarterHourMaxGraph, the five quarter-hour datapoint references in QhParams. Each
 * reporting method calls its base version first, so the control's own references are added before
 * the graph-specific ones. The line list starts null and is created lazily by AddLine or replaced
 * wholesale by ReadFrom.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;
using RALROVO.SCADA.Shared.History.Chart;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Represents a Graph.
    /// </summary>
    [SerializationGuid("76FD2F25-CB7A-4548-95A7-541B8AECD41F")]
    public class Graph : Control
    {
        #region Fields

        /// <summary>
        /// Backing field for <see cref="Kind"/>.
        /// </summary>
        private GraphKind m_Kind;

        /// <summary>
        /// Backing field for <see cref="TimeRange"/>.
        /// </summary>
        private long m_TimeRange;

        /// <summary>
        /// Backing field for <see cref="Lines"/>.
        /// </summary>
        private List<GraphLine> m_Lines;

        /// <summary>
        /// Backing field for <see cref="QhParams"/>
        /// </summary>
        private GraphQhParams m_QhParams;

        /// <summary>
        /// Parameter for <see cref="ShowLegend"/>
        /// </summary>
        private bool m_ShowLegend;

        /// <summary>
        /// Parameter for <see cref="Oscilloscope"/>
        /// </summary>
        private bool m_Oscilloscope;

        /// <summary>
        /// Parameter for <see cref="Template"/>
        /// </summary>
        private ChartTemplate m_Template;

        /// <summary>
        /// Parameter for <see cref="SourceTemplate"/>
        /// </summary>
        private Uri m_SourceTemplate;

        #endregion

        #region Public instance properties

        /// <summary>
        /// Gets or sets the Kind of the Graph.
        /// </summary>
        public GraphKind Kind
        {
            get
            {
                // Kind does more than label the graph: QuarterHourMaxGraph is the only value that
                // makes the reporting methods include the QhParams datapoints and makes WriteTo
                // persist the "qh" element.
                return m_Kind;
            }
            set
            {
                m_Kind = value;
            }
        }

        /// <summary>
        /// Gets or sets the TimeRange in seconds that the Graph will display the past values for. A TimeRange
        /// of 0 indicates the Graph will display all of the available past values from the creation of
        /// the Graph.
        /// </summary>
        public long TimeRange
        {
            get
            {
                // The value is stored as given; nothing here rejects negative values, and 0 is the
                // "all values" case described above.
                return m_TimeRange;
            }
            set
            {
                m_TimeRange = value;
            }
        }

        /// <summary>
        /// Gets the list of lines that are plotted in this Graph.
        /// </summary>
        public List<GraphLine> Lines
        {
            get
            {
                // Returns the live backing list, not a copy, and it is null until AddLine or
                // ReadFrom has run, so callers must handle null.
                return m_Lines;
            }
        }

        /// <summary>
        /// Gets or sets the quarter hour graph parameters of the Graph.
        /// </summary>
        public GraphQhParams QhParams
        {
            get
            {
                return m_QhParams;
            }
            set
            {
                // Read by the reporting methods only when Kind is QuarterHourMaxGraph; they
                // dereference it to reach the five datapoint references without checking QhParams
                // itself.
                m_QhParams = value;
            }
        }

        /// <summary>
        /// Gets or sets the value that specifies whether the graph will include a legend or not.
        /// </summary>
        public bool ShowLegend
        {
            get
            {
                // A graph built by a constructor starts with false here, but ReadFrom falls back
                // to true when the "sl" element is absent.
                return m_ShowLegend;
            }
            set
            {
                m_ShowLegend = value;
            }
        }

        /// <summary>
        /// Gets or sets the value that specifies whether the graph operates in oscilloscope mode or not.
        /// </summary>
        public bool Oscilloscope
        {
            get
            {
                // As with ShowLegend, the constructor leaves this false while ReadFrom falls back
                // to true when "oscillo" is absent.
                return m_Oscilloscope;
            }
            set
            {
                m_Oscilloscope = value;
            }
        }

        /// <summary>
        /// Optional chart template whose Series.SeriesList entries supply project id, datapoint id
        /// and property name to the reporting methods; while it is non-null, WriteTo persists it
        /// and leaves out the line list.
        /// </summary>
        public ChartTemplate Template
        {
            get
            {
                return m_Template;
            }
            set
            {
                m_Template = value;
            }
        }

        /// <summary>
        /// Optional URI saved as the "source" element only when non-null; none of the datapoint
        /// reporting methods read it.
        /// </summary>
        public Uri SourceTemplate
        {
            get
            {
                return m_SourceTemplate;
            }
            set
            {
                m_SourceTemplate = value;
            }
        }

        #endregion

        #region Construction and initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="Graph"/> class as a time graph
        /// that displays all values.
        /// </summary>
        public Graph() : this(GraphKind.TimeGraph, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Graph"/> class that has the specified
        /// Kind and time range.
        /// </summary>
        /// <param name="kind">
        /// The Kind of the Graph.
        /// </param>
        /// <param name="timeRange">
        /// The time range in seconds that the Graph will display values for. Specify 0 for all values.
        /// </param>
        public Graph(GraphKind kind, long timeRange)
        {
            // Both values go through the property setters; the line list, template, source and
            // quarter-hour parameters keep their field defaults until AddLine, the setters or
            // ReadFrom fill them.
            Kind = kind;
            TimeRange = timeRange;
        }
        #endregion

        #region Public instance methods

        /// <summary>
        /// Appends a line to the graph, creating the list on first use.
        /// </summary>
        public void AddLine(GraphLine line)
        {
            // Lazy creation with capacity 1 means a graph with no lines never allocates a list,
            // which is why every reader of m_Lines checks for null.
            if (m_Lines == null)
                m_Lines = new List<GraphLine>(1);

            // No duplicate or null check is made, so the same line can be added twice and will
            // then be reported twice by the reporting methods.
            m_Lines.Add(line);
        }

        /// <summary>
        /// Gets the projects and data points used by this graph.
        /// </summary>
        /// <param name="result">
        /// The list of projects and data points this graph uses.
        /// </param>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            // Base references come first; the graph then adds its own datapoints, each identified
            // by a project id and datapoint id pair.
            base.GetUsedDataPoints(result);

            if (m_Lines != null)
            {
                foreach (GraphLine line in m_Lines)
                {
                    // Each line contributes the project and datapoint its Resource points to; a
                    // null Resource on a line is not guarded against here.
                    result.AddUsedDp(line.Resource.GetReferencedProjectId(), line.Resource.GetReferencedDpId());
                }
            }

            // Every level of the template chain is checked for null, so a template without series
            // or without a series list simply adds nothing.
            if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
            {
                for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
                {
                    result.AddUsedDp(m_Template.Series.SeriesList[i].ProjectId, m_Template.Series.SeriesList[i].DpId);
                }
            }

            // Quarter-hour datapoints count only for this kind; for any other kind QhParams is
            // ignored even if it holds references.
            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                // Each of the five references is optional and checked separately, so a partly
                // configured QhParams reports only the references that are set.
                if (m_QhParams.QhActLoadDp != null)
                {
                    result.AddUsedDp(m_QhParams.QhActLoadDp.GetReferencedProjectId(),
                                     m_QhParams.QhActLoadDp.GetReferencedDpId());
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
                    result.AddUsedDp(m_QhParams.QhReqdDp.GetReferencedProjectId(),
                                     m_QhParams.QhReqdDp.GetReferencedDpId());
                }

                if (m_QhParams.QhTimerDp != null)
                {
                    result.AddUsedDp(m_QhParams.QhTimerDp.GetReferencedProjectId(),
                                     m_QhParams.QhTimerDp.GetReferencedDpId());
                }
            }
        }

        /// <summary>
        /// Same traversal as GetUsedDataPoints, but each entry also carries a property name, so
        /// callers learn which property of a datapoint the schema reads.
        /// </summary>
        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            base.GetDpPropertyReferences(result);

            if (m_Lines != null)
            {
                foreach (GraphLine line in m_Lines)
                {
                    // The property name comes from the line's resource reference; for a template
                    // series it comes from the series' PropertyName field.
                    result.AddUsedDpProperty(line.Resource.GetReferencedProjectId(), line.Resource.GetReferencedDpId(), line.Resource.GetReferencedPropertyName());
                }
            }

            if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
            {
                for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
                {
                    result.AddUsedDpProperty(m_Template.Series.SeriesList[i].ProjectId, m_Template.Series.SeriesList[i].DpId, m_Template.Series.SeriesList[i].PropertyName);
                }
            }

            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                if (m_QhParams.QhActLoadDp != null)
                {
                    // Quarter-hour datapoints carry no property name of their own, so each of the
                    // five is always reported against the fixed "Output" property.
                    result.AddUsedDpProperty(m_QhParams.QhActLoadDp.GetReferencedProjectId(),
                                     m_QhParams.QhActLoadDp.GetReferencedDpId(),
                                     "Output");
                }

                if (m_QhParams.QhDp != null)
                {
                    result.AddUsedDpProperty(m_QhParams.QhDp.GetReferencedProjectId(),
                                     m_QhParams.QhDp.GetReferencedDpId(), "Output");
                }

                if (m_QhParams.QhIntLengthDp != null)
                {
                    result.AddUsedDpProperty(m_QhParams.QhIntLengthDp.GetReferencedProjectId(),
                                     m_QhParams.QhIntLengthDp.GetReferencedDpId(), "Output");
                }

                if (m_QhParams.QhReqdDp != null)
                {
                    result.AddUsedDpProperty(m_QhParams.QhReqdDp.GetReferencedProjectId(),
                                     m_QhParams.QhReqdDp.GetReferencedDpId(), "Output");
                }

                if (m_QhParams.QhTimerDp != null)
                {
                    result.AddUsedDpProperty(m_QhParams.QhTimerDp.GetReferencedProjectId(),
                                     m_QhParams.QhTimerDp.GetReferencedDpId(), "Output");
                }
            }
        }

        /// <summary>
        /// Records each referenced datapoint as an occurrence owned by this control, tagged with
        /// the control's own Name and Id.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);

            if (m_Lines != null)
            {
                foreach (GraphLine line in m_Lines)
                {
                    // Every occurrence is typed DataPoint; the Name and Id passed are this
                    // graph's, so a search for a datapoint leads back to this control.
                    dor.AddDataOccurrence(line.Resource.GetReferencedProjectId(), line.Resource.GetReferencedDpId(),
                                          OccurrenceDataType.DataPoint, Name, Id);
                }
            }

            if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
            {
                for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
                {
                    dor.AddDataOccurrence(m_Template.Series.SeriesList[i].ProjectId,
                                          m_Template.Series.SeriesList[i].DpId, OccurrenceDataType.DataPoint, Name, Id);
                }
            }

            // As in the other reporting methods, the quarter-hour references are added only for
            // QuarterHourMaxGraph and only where non-null.
            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                if (m_QhParams.QhActLoadDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhActLoadDp.GetReferencedProjectId(),
                                          m_QhParams.QhActLoadDp.GetReferencedDpId(), OccurrenceDataType.DataPoint,
                                          Name, Id);
                }

                if (m_QhParams.QhDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhDp.GetReferencedProjectId(), m_QhParams.QhDp.GetReferencedDpId(),
                                          OccurrenceDataType.DataPoint, Name, Id);
                }

                if (m_QhParams.QhIntLengthDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhIntLengthDp.GetReferencedProjectId(),
                                          m_QhParams.QhIntLengthDp.GetReferencedDpId(), OccurrenceDataType.DataPoint,
                                          Name, Id);
                }

                if (m_QhParams.QhReqdDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhReqdDp.GetReferencedProjectId(),
                                          m_QhParams.QhReqdDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, Name,
                                          Id);
                }

                if (m_QhParams.QhTimerDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhTimerDp.GetReferencedProjectId(),
                                          m_QhParams.QhTimerDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, Name,
                                          Id);
                }
            }
        }

        /// <summary>
        /// Variant used when the graph sits inside a parent control: occurrences are attributed to
        /// the parent name and id passed in rather than to this graph's own Name and Id.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName,
            string lastParentControlId)
        {
            // SetControlIds receives both values by ref and may rewrite them; running it before
            // the base call ensures base and every occurrence below use the same updated pair.
            SetControlIds(ref lastParentControlName, ref lastParentControlId);
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);

            if (m_Lines != null)
            {
                foreach (GraphLine line in m_Lines)
                {
                    // The owner recorded here is lastParentControlName and lastParentControlId,
                    // not Name and Id as in the single-argument overload.
                    dor.AddDataOccurrence(line.Resource.GetReferencedProjectId(), line.Resource.GetReferencedDpId(),
                                          OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
                }
            }

            if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
            {
                for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
                {
                    dor.AddDataOccurrence(m_Template.Series.SeriesList[i].ProjectId,
                                          m_Template.Series.SeriesList[i].DpId, OccurrenceDataType.DataPoint,
                                          lastParentControlName, lastParentControlId);
                }
            }

            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                if (m_QhParams.QhActLoadDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhActLoadDp.GetReferencedProjectId(),
                                          m_QhParams.QhActLoadDp.GetReferencedDpId(), OccurrenceDataType.DataPoint,
                                          lastParentControlName, lastParentControlId);
                }

                if (m_QhParams.QhDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhDp.GetReferencedProjectId(), m_QhParams.QhDp.GetReferencedDpId(),
                                          OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
                }

                if (m_QhParams.QhIntLengthDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhIntLengthDp.GetReferencedProjectId(),
                                          m_QhParams.QhIntLengthDp.GetReferencedDpId(), OccurrenceDataType.DataPoint,
                                          lastParentControlName, lastParentControlId);
                }

                if (m_QhParams.QhReqdDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhReqdDp.GetReferencedProjectId(),
                                          m_QhParams.QhReqdDp.GetReferencedDpId(), OccurrenceDataType.DataPoint,
                                          lastParentControlName, lastParentControlId);
                }

                if (m_QhParams.QhTimerDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhTimerDp.GetReferencedProjectId(),
                                          m_QhParams.QhTimerDp.GetReferencedDpId(), OccurrenceDataType.DataPoint,
                                          lastParentControlName, lastParentControlId);
                }
            }
        }

        #endregion

        #region IRalrovoSerializable implementation (public instance properties)

        /// <inheritdoc/>
        public override string DefaultName
        {
            get
            {
                // Fixed name "graph" for this control type.
                return "graph";
            }
        }

        /// <inheritdoc/>
        public override void ReadFrom(IReader reader)
        {
            // Base fields are read first; the graph elements then follow in the same order WriteTo
            // writes them: k, tr, sl, oscillo, qh, lines, template, source.
            base.ReadFrom(reader);

            // Each read supplies a fallback used when the element is missing: TimeGraph, 0, and
            // true for both the legend and oscilloscope flags.
            Kind = reader.ReadValueAsElement("http://schemas.vendor.example/scada/schemas", "k", GraphKind.TimeGraph);
            TimeRange = reader.ReadValueAsElement("http://schemas.vendor.example/scada/schemas", "tr", 0L);
            ShowLegend = reader.ReadValueAsElement("http://schemas.vendor.example/scada/schemas", "sl", true);
            Oscilloscope = reader.ReadValueAsElement("http://schemas.vendor.example/scada/schemas", "oscillo", true);

            // QhParams is read whatever the Kind is, even though WriteTo writes "qh" only for
            // QuarterHourMaxGraph.
            m_QhParams = reader.ReadObject<GraphQhParams>("http://schemas.vendor.example/scada/schemas", "qh");

            // The reader's list replaces any lines already added, and the result is cast to
            // List<GraphLine> so it can back Lines and AddLine directly.
            m_Lines = (List<GraphLine>)reader.ReadListOfObjects<GraphLine>("http://schemas.vendor.example/scada/schemas", "lines", LineGadgetId);

            // Template and source fall back to null when absent, which sends the reporting methods
            // and WriteTo down their no-template paths.
            m_Template = reader.ReadObject<ChartTemplate>("http://schemas.vendor.example/scada/schemas", "template", null);

            m_SourceTemplate = reader.ReadValueAsElement<Uri>("http://schemas.vendor.example/scada/schemas", "source", null);
        }

        /// <inheritdoc/>
        public override void WriteTo(IWriter writer)
        {
            // Base fields are written first, mirroring the order ReadFrom expects.
            base.WriteTo(writer);
            // The last argument on these calls is the same default ReadFrom falls back to, so the
            // two methods agree on TimeGraph, 0 and true.
            writer.WriteValueAsElement("http://schemas.vendor.example/scada/schemas", "k", Kind, GraphKind.TimeGraph);
            writer.WriteValueAsElement("http://schemas.vendor.example/scada/schemas", "tr", TimeRange, 0L);
            writer.WriteValueAsElement("http://schemas.vendor.example/scada/schemas", "sl", ShowLegend, true);
            // Unlike the other flags, this call passes no default value, although ReadFrom falls
            // back to true for "oscillo".
            writer.WriteValueAsElement("http://schemas.vendor.example/scada/schemas", "oscillo", Oscilloscope);

            // Quarter-hour parameters are saved only for QuarterHourMaxGraph, so a graph of
            // another kind that holds them loses them on a save and reload.
            if (m_Kind == GraphKind.QuarterHourMaxGraph)
                writer.WriteObject("http://schemas.vendor.example/scada/schemas", "qh", m_QhParams);

            // Lines will be empty if we have a Template
            if (m_Lines != null && m_Lines.Count > 0 && (m_Template == null))
                writer.WriteListOfObjects("http://schemas.vendor.example/scada/schemas", "lines", LineGadgetId, m_Lines);

            // The template is written whenever present; together with the check above, a graph
            // holding both lines and a template round-trips with only the template.
            if (m_Template != null)
                writer.WriteObject("http://schemas.vendor.example/scada/schemas", "template", m_Template);

            // Written only when set, so a graph without a source URI produces no "source" element
            // and reads back with null.
            if (m_SourceTemplate != null)
                writer.WriteValueAsElement("http://schemas.vendor.example/scada/schemas", "source", m_SourceTemplate);
        }

        #endregion
    }
}
