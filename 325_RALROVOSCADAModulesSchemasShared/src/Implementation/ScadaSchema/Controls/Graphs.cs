/*
 * Defines two schema graph controls and a small serializable range value; both controls hold a
 * graph kind, time range, plotted lines, quarter-hour parameters, legend flag, chart template,
 * source template URI and range, and PQGraphHistory adds a property name. Three traversal methods
 * on each control report every data point the graph references, gathered from up to three sources
 * in a fixed order: the lines, the template's series, and the five quarter-hour data points when
 * the kind is QuarterHourMaxGraph. ReadFrom and WriteTo map the same state to named elements in
 * one schema namespace, calling the base Control first so its state comes before the graph's own
 * elements. WriteTo leaves out the line list when a template is set and the quarter-hour block for
 * other kinds, so a read-back object may lack state it had before writing.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;
using RALROVO.SCADA.Shared.History.Chart;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls;

/// <summary>
/// Value type persisted through the serialization framework; TypeId is looked up from the
/// SerializationGuid attribute on the runtime type, so this GUID is what identifies the type in
/// stored data.
/// </summary>
[SerializationGuid("58C0F50D-AD63-4BF2-9286-09956FA85935")]
public struct PQGraphRange : IRalrovoSerializable
{
    /// <summary>
    /// The only member that ReadFrom and WriteTo carry, stored as the attribute "minRange".
    /// </summary>
    public string? MinRange;
    /// <summary>
    /// Min and Max are set by the constructor but are not part of the serialized form, so they do
    /// not survive a write and read cycle through this struct.
    /// </summary>
    public double? Min;
    public double? Max;

    /// <summary>
    /// Fills all three members; a default-constructed instance, such as the one each control holds
    /// before any assignment, has all three null.
    /// </summary>
    public PQGraphRange(string minRange, double min, double max)
    {
        MinRange = minRange;
        Min = min;
        Max = max;
    }

    public string DefaultName => "PQGraphRange";

    /// <summary>
    /// Reads only the "minRange" attribute, passing an empty string as the default argument; Min
    /// and Max are not read.
    /// </summary>
    public void ReadFrom(IReader reader)
    {
        MinRange = reader.ReadValueAsAttribute<string>("http://schemas.example/scada/schemas", "minRange", "");
    }

    public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

    /// <summary>
    /// MinRange is passed with a null-forgiving operator, so a null MinRange reaches the writer as
    /// null; the empty string is the same default argument ReadFrom uses.
    /// </summary>
    public void WriteTo(IWriter writer)
    {
        writer.WriteValueAsAttribute<string>("http://schemas.example/scada/schemas", "minRange", MinRange!, "");
    }
}

/// <summary>
/// Graph control whose referenced data points come from its lines, its chart template series and,
/// for quarter-hour maximum graphs, its quarter-hour parameters; it shares its serialized layout
/// with PQGraphHistory except for the property name.
/// </summary>
[SerializationGuid("3285B56D-B6BA-4455-8A15-FB93358674FA")]
public class PQGraphActualValues : Control
{
    private GraphKind m_Kind;
    private long m_TimeRange;
    /// <summary>
    /// Stays null until AddLine is first called or ReadFrom assigns the list read from storage.
    /// </summary>
    private List<PQGraphLine>? m_Lines;
    /// <summary>
    /// Consulted by the traversal methods only when m_Kind is QuarterHourMaxGraph, and written by
    /// WriteTo only for that kind.
    /// </summary>
    private GraphQhParams m_QhParams;
    private bool m_ShowLegend;
    /// <summary>
    /// When set, WriteTo writes it instead of the line list.
    /// </summary>
    private ChartTemplate? m_Template;
    private Uri? m_SourceTemplate;
    private PQGraphRange m_Range;

    public GraphKind Kind
    {
        get => m_Kind;
        set => m_Kind = value;
    }

    public long TimeRange
    {
        get => m_TimeRange;
        set => m_TimeRange = value;
    }

    /// <summary>
    /// Returns the live list, not a copy, and null when no line has been added or read; callers
    /// must check for null.
    /// </summary>
    public List<PQGraphLine>? Lines => m_Lines;

    public GraphQhParams QhParams
    {
        get => m_QhParams;
        set => m_QhParams = value;
    }

    public bool ShowLegend
    {
        get => m_ShowLegend;
        set => m_ShowLegend = value;
    }

    public ChartTemplate? Template
    {
        get => m_Template;
        set => m_Template = value;
    }

    public Uri? SourceTemplate
    {
        get => m_SourceTemplate;
        set => m_SourceTemplate = value;
    }

    public PQGraphRange Range
    {
        get => m_Range;
        set => m_Range = value;
    }

    /// <summary>
    /// Starts as a time graph with a time range of zero.
    /// </summary>
    public PQGraphActualValues() : this(GraphKind.TimeGraph, 0)
    {
    }

    public PQGraphActualValues(GraphKind kind, long timeRange)
    {
        Kind = kind;
        TimeRange = timeRange;
    }

    /// <summary>
    /// Creates the list lazily with capacity one on the first call, so a graph without lines keeps
    /// a null list; duplicates are not checked and each call appends.
    /// </summary>
    public void AddLine(PQGraphLine line)
    {
        m_Lines ??= new List<PQGraphLine>(1);

        m_Lines.Add(line);
    }

    /// <summary>
    /// Calls the base first, then reports one data point per line, one per template series and, for
    /// QuarterHourMaxGraph, one per set quarter-hour reference; for example two lines plus QhDp and
    /// QhTimerDp set gives four AddUsedDp calls after the base. No deduplication happens here, so a
    /// point used twice is reported twice.
    /// </summary>
    public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
    {
        base.GetUsedDataPoints(result);
        if (m_Lines != null)
        {
            foreach (var line in m_Lines)
            {
                // Every line must carry a Resource; a line without one throws here because of the
                // null-forgiving access.
                result.AddUsedDp(line.Resource!.GetReferencedProjectId()!, line.Resource.GetReferencedDpId()!);
            }
        }

        // Each link in the chain is checked, so a template without Series or without a SeriesList
        // contributes nothing instead of failing.
        if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
        {
            for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
            {
                result.AddUsedDp(m_Template.Series.SeriesList[i].ProjectId, m_Template.Series.SeriesList[i].DpId);
            }
        }

        // For other kinds the quarter-hour references are skipped even if set, so switching Kind
        // away from QuarterHourMaxGraph removes them from the report.
        if (m_Kind == GraphKind.QuarterHourMaxGraph)
        {
            if (m_QhParams.QhActLoadDp != null)
                result.AddUsedDp(m_QhParams.QhActLoadDp.GetReferencedProjectId()!, m_QhParams.QhActLoadDp.GetReferencedDpId()!);
            if (m_QhParams.QhDp != null)
                result.AddUsedDp(m_QhParams.QhDp.GetReferencedProjectId()!, m_QhParams.QhDp.GetReferencedDpId()!);
            if (m_QhParams.QhIntLengthDp != null)
                result.AddUsedDp(m_QhParams.QhIntLengthDp.GetReferencedProjectId()!, m_QhParams.QhIntLengthDp.GetReferencedDpId()!);
            if (m_QhParams.QhReqdDp != null)
                result.AddUsedDp(m_QhParams.QhReqdDp.GetReferencedProjectId()!, m_QhParams.QhReqdDp.GetReferencedDpId()!);
            if (m_QhParams.QhTimerDp != null)
                result.AddUsedDp(m_QhParams.QhTimerDp.GetReferencedProjectId()!, m_QhParams.QhTimerDp.GetReferencedDpId()!);
        }

    }

    /// <summary>
    /// Same three sources as GetUsedDataPoints, but each entry also names a property: a line's
    /// referenced property name, a series' PropertyName, or the fixed name "Output" for every
    /// quarter-hour reference.
    /// </summary>
    internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
    {
        base.GetDpPropertyReferences(result);
        if (m_Lines != null)
        {
            foreach (var line in m_Lines)
            {
                result.AddUsedDpProperty(line.Resource!.GetReferencedProjectId()!, line.Resource.GetReferencedDpId()!, line.Resource.GetReferencedPropertyName()!);
            }
        }

        if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
        {
            for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
            {
                result.AddUsedDpProperty(m_Template.Series.SeriesList[i].ProjectId!, m_Template.Series.SeriesList[i].DpId!, m_Template.Series.SeriesList[i].PropertyName);
            }
        }

        if (m_Kind == GraphKind.QuarterHourMaxGraph)
        {
            // All five quarter-hour references are reported with the property "Output" rather than
            // a name taken from the reference.
            if (m_QhParams.QhActLoadDp != null)
                result.AddUsedDpProperty(m_QhParams.QhActLoadDp.GetReferencedProjectId()!, m_QhParams.QhActLoadDp.GetReferencedDpId()!, "Output");
            if (m_QhParams.QhDp != null)
                result.AddUsedDpProperty(m_QhParams.QhDp.GetReferencedProjectId()!, m_QhParams.QhDp.GetReferencedDpId()!, "Output");
            if (m_QhParams.QhIntLengthDp != null)
                result.AddUsedDpProperty(m_QhParams.QhIntLengthDp.GetReferencedProjectId()!, m_QhParams.QhIntLengthDp.GetReferencedDpId()!, "Output");
            if (m_QhParams.QhReqdDp != null)
                result.AddUsedDpProperty(m_QhParams.QhReqdDp.GetReferencedProjectId()!, m_QhParams.QhReqdDp.GetReferencedDpId()!, "Output");
            if (m_QhParams.QhTimerDp != null)
                result.AddUsedDpProperty(m_QhParams.QhTimerDp.GetReferencedProjectId()!, m_QhParams.QhTimerDp.GetReferencedDpId()!, "Output");
        }

    }

    /// <summary>
    /// Records each referenced data point as a DataPoint occurrence attributed to this control's
    /// own Name and Id, in the same source order as the other traversals.
    /// </summary>
    public override void FillDataOccurrences(DataOccurrencesRoot dor)
    {
        base.FillDataOccurrences(dor);
        if (m_Lines != null)
        {
            foreach (var line in m_Lines)
            {
                dor.AddDataOccurrence(line.Resource!.GetReferencedProjectId()!, line.Resource.GetReferencedDpId()!, OccurrenceDataType.DataPoint, Name!, Id);
            }
        }

        if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
        {
            for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
            {
                dor.AddDataOccurrence(m_Template.Series.SeriesList[i].ProjectId, m_Template.Series.SeriesList[i].DpId, OccurrenceDataType.DataPoint, Name!, Id);
            }
        }

        if (m_Kind == GraphKind.QuarterHourMaxGraph)
        {
            if (m_QhParams.QhActLoadDp != null)
                dor.AddDataOccurrence(m_QhParams.QhActLoadDp.GetReferencedProjectId()!, m_QhParams.QhActLoadDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, Name!, Id);
            if (m_QhParams.QhDp != null)
                dor.AddDataOccurrence(m_QhParams.QhDp.GetReferencedProjectId()!, m_QhParams.QhDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, Name!, Id);
            if (m_QhParams.QhIntLengthDp != null)
                dor.AddDataOccurrence(m_QhParams.QhIntLengthDp.GetReferencedProjectId()!, m_QhParams.QhIntLengthDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, Name!, Id);
            if (m_QhParams.QhReqdDp != null)
                dor.AddDataOccurrence(m_QhParams.QhReqdDp.GetReferencedProjectId()!, m_QhParams.QhReqdDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, Name!, Id);
            if (m_QhParams.QhTimerDp != null)
                dor.AddDataOccurrence(m_QhParams.QhTimerDp.GetReferencedProjectId()!, m_QhParams.QhTimerDp.GetReferencedDpId()!,OccurrenceDataType.DataPoint, Name!, Id);
        }
    }

    /// <summary>
    /// SetControlIds runs first and may replace the two ref values; the base call and every entry
    /// below then attribute occurrences to whatever name and id it leaves, instead of this
    /// control's own Name and Id.
    /// </summary>
    public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
    {
        SetControlIds(ref lastParentControlName, ref lastParentControlId);
        base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
        if (m_Lines != null)
        {
            foreach (var line in m_Lines)
            {
                dor.AddDataOccurrence(line.Resource!.GetReferencedProjectId()!, line.Resource.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            }
        }

        if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
        {
            for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
            {
                dor.AddDataOccurrence(m_Template.Series.SeriesList[i].ProjectId, m_Template.Series.SeriesList[i].DpId, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            }
        }

        if (m_Kind == GraphKind.QuarterHourMaxGraph)
        {
            if (m_QhParams.QhActLoadDp != null)
                dor.AddDataOccurrence(m_QhParams.QhActLoadDp.GetReferencedProjectId()!, m_QhParams.QhActLoadDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            if (m_QhParams.QhDp != null)
                dor.AddDataOccurrence(m_QhParams.QhDp.GetReferencedProjectId()!, m_QhParams.QhDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            if (m_QhParams.QhIntLengthDp != null)
                dor.AddDataOccurrence(m_QhParams.QhIntLengthDp.GetReferencedProjectId()!, m_QhParams.QhIntLengthDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            if (m_QhParams.QhReqdDp != null)
                dor.AddDataOccurrence(m_QhParams.QhReqdDp.GetReferencedProjectId()!, m_QhParams.QhReqdDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            if (m_QhParams.QhTimerDp != null)
                dor.AddDataOccurrence(m_QhParams.QhTimerDp.GetReferencedProjectId()!, m_QhParams.QhTimerDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
        }
    }

    public override string DefaultName => "PQGraphActualValues";

    /// <summary>
    /// The base state is read first, matching WriteTo; the defaults passed for kind, time range and
    /// legend (TimeGraph, zero, true) are the same ones WriteTo passes.
    /// </summary>
    public override void ReadFrom(IReader reader)
    {
        base.ReadFrom(reader);
        Kind = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "k", GraphKind.TimeGraph);
        TimeRange = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "tr", 0L);
        ShowLegend = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "sl", true);
        // Read regardless of Kind, although WriteTo writes it only for QuarterHourMaxGraph.
        m_QhParams = reader.ReadObject<GraphQhParams>("http://schemas.example/scada/schemas", "qh");
        // A list read back here may be replaced by a template below; since WriteTo omits lines
        // whenever a template exists, data written by this class holds at most one of the two.
        m_Lines = (List<PQGraphLine>?)reader.ReadListOfObjects<PQGraphLine>("http://schemas.example/scada/schemas", "lines", LineGadgetId);
        m_Template = reader.ReadObject<ChartTemplate>("http://schemas.example/scada/schemas", "template", null);
        m_SourceTemplate = reader.ReadValueAsElement<Uri?>("http://schemas.example/scada/schemas", "source", null);
        // Only the range's MinRange is restored; its Min and Max come back unset.
        m_Range = reader.ReadObject<PQGraphRange>("http://schemas.example/scada/schemas", "range");
    }

    /// <summary>
    /// Writes the base first, then the scalar elements with their defaults, the range, and finally
    /// whichever of lines or template applies, followed by the source URI if set.
    /// </summary>
    public override void WriteTo(IWriter writer)
    {
        base.WriteTo(writer);
        writer.WriteValueAsElement("http://schemas.example/scada/schemas", "k", Kind, GraphKind.TimeGraph);
        writer.WriteValueAsElement("http://schemas.example/scada/schemas", "tr", TimeRange, 0L);
        writer.WriteValueAsElement("http://schemas.example/scada/schemas", "sl", ShowLegend, true);
        // For other kinds the quarter-hour parameters are not written, so they are lost when the
        // object is saved and loaded again.
        if (m_Kind == GraphKind.QuarterHourMaxGraph)
            writer.WriteObject("http://schemas.example/scada/schemas", "qh", m_QhParams);
        writer.WriteObject("http://schemas.example/scada/schemas", "range", m_Range);
        // Lines are written only when there is at least one and no template; with a template set
        // they are dropped, so a graph with three lines and a template stores only the template.
        if (m_Lines != null && m_Lines.Count > 0 && m_Template == null)
            writer.WriteListOfObjects("http://schemas.example/scada/schemas", "lines", LineGadgetId, m_Lines);
        if (m_Template != null)
            writer.WriteObject("http://schemas.example/scada/schemas", "template", m_Template);
        // A null source URI writes nothing, and ReadFrom then falls back to null.
        if (m_SourceTemplate != null)
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "source", m_SourceTemplate);
    }
}

/// <summary>
/// Graph control with the same fields, traversal and serialization rules as PQGraphActualValues,
/// plus a property name that is stored but not used by the traversal methods here.
/// </summary>
[SerializationGuid("1D1BBA8A-1E7A-42DE-A269-D954C5FBCE85")]
public class PQGraphHistory : Control
{
    private GraphKind m_Kind;
    private long m_TimeRange;
    private List<PQGraphLine>? m_Lines;
    private GraphQhParams m_QhParams;
    private bool m_ShowLegend;
    private ChartTemplate? m_Template;
    private Uri? m_SourceTemplate;
    /// <summary>
    /// Set by ReadFrom to the "propertyName" element, or to an empty string when the reader falls
    /// back to the default; null until set otherwise.
    /// </summary>
    private string? m_PropertyName;
    private PQGraphRange m_Range;

    public GraphKind Kind
    {
        get => m_Kind;
        set => m_Kind = value;
    }

    public long TimeRange
    {
        get => m_TimeRange;
        set => m_TimeRange = value;
    }

    public List<PQGraphLine>? Lines => m_Lines;

    public GraphQhParams QhParams
    {
        get => m_QhParams;
        set => m_QhParams = value;
    }

    public bool ShowLegend
    {
        get => m_ShowLegend;
        set => m_ShowLegend = value;
    }

    public ChartTemplate? Template
    {
        get => m_Template;
        set => m_Template = value;
    }

    public Uri? SourceTemplate
    {
        get => m_SourceTemplate;
        set => m_SourceTemplate = value;
    }

    /// <summary>
    /// The getter uses a null-forgiving operator, so it returns null if neither the setter nor
    /// ReadFrom has assigned the field.
    /// </summary>
    public string PropertyName
    {
        get => m_PropertyName!;
        set => m_PropertyName = value;
    }

    public PQGraphRange Range
    {
        get => m_Range;
        set => m_Range = value;
    }

    public PQGraphHistory() : this(GraphKind.TimeGraph, 0)
    {
    }

    public PQGraphHistory(GraphKind kind, long timeRange)
    {
        Kind = kind;
        TimeRange = timeRange;
    }

    /// <summary>
    /// Lazily creates the list with capacity one and appends without checking for duplicates.
    /// </summary>
    public void AddLine(PQGraphLine line)
    {
        m_Lines ??= new List<PQGraphLine>(1);

        m_Lines.Add(line);
    }

    /// <summary>
    /// Reports lines, template series and, for QuarterHourMaxGraph only, the set quarter-hour
    /// references, after the base; PropertyName plays no part.
    /// </summary>
    public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
    {
        base.GetUsedDataPoints(result);
        if (m_Lines != null)
        {
            foreach (var line in m_Lines)
            {
                result.AddUsedDp(line.Resource!.GetReferencedProjectId()!, line.Resource.GetReferencedDpId()!);
            }
        }

        if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
        {
            for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
            {
                result.AddUsedDp(m_Template.Series.SeriesList[i].ProjectId, m_Template.Series.SeriesList[i].DpId);
            }
        }

        if (m_Kind == GraphKind.QuarterHourMaxGraph)
        {
            if (m_QhParams.QhActLoadDp != null)
                result.AddUsedDp(m_QhParams.QhActLoadDp.GetReferencedProjectId()!, m_QhParams.QhActLoadDp.GetReferencedDpId()!);
            if (m_QhParams.QhDp != null)
                result.AddUsedDp(m_QhParams.QhDp.GetReferencedProjectId()!, m_QhParams.QhDp.GetReferencedDpId()!);
            if (m_QhParams.QhIntLengthDp != null)
                result.AddUsedDp(m_QhParams.QhIntLengthDp.GetReferencedProjectId()!, m_QhParams.QhIntLengthDp.GetReferencedDpId()!);
            if (m_QhParams.QhReqdDp != null)
                result.AddUsedDp(m_QhParams.QhReqdDp.GetReferencedProjectId()!, m_QhParams.QhReqdDp.GetReferencedDpId()!);
            if (m_QhParams.QhTimerDp != null)
                result.AddUsedDp(m_QhParams.QhTimerDp.GetReferencedProjectId()!, m_QhParams.QhTimerDp.GetReferencedDpId()!);
        }
    }

    /// <summary>
    /// Properties come from each line's resource, each series' PropertyName, and the fixed name
    /// "Output" for the quarter-hour references.
    /// </summary>
    internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
    {
        base.GetDpPropertyReferences(result);
        if (m_Lines != null)
        {
            foreach (var line in m_Lines)
            {
                result.AddUsedDpProperty(line.Resource!.GetReferencedProjectId()!, line.Resource.GetReferencedDpId()!, line.Resource.GetReferencedPropertyName()!);
            }
        }

        if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
        {
            for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
            {
                result.AddUsedDpProperty(m_Template.Series.SeriesList[i].ProjectId!, m_Template.Series.SeriesList[i].DpId!, m_Template.Series.SeriesList[i].PropertyName);
            }
        }

        if (m_Kind == GraphKind.QuarterHourMaxGraph)
        {
            if (m_QhParams.QhActLoadDp != null)
                result.AddUsedDpProperty(m_QhParams.QhActLoadDp.GetReferencedProjectId()!, m_QhParams.QhActLoadDp.GetReferencedDpId()!, "Output");
            if (m_QhParams.QhDp != null)
                result.AddUsedDpProperty(m_QhParams.QhDp.GetReferencedProjectId()!, m_QhParams.QhDp.GetReferencedDpId()!, "Output");
            if (m_QhParams.QhIntLengthDp != null)
                result.AddUsedDpProperty(m_QhParams.QhIntLengthDp.GetReferencedProjectId()!, m_QhParams.QhIntLengthDp.GetReferencedDpId()!, "Output");
            if (m_QhParams.QhReqdDp != null)
                result.AddUsedDpProperty(m_QhParams.QhReqdDp.GetReferencedProjectId()!, m_QhParams.QhReqdDp.GetReferencedDpId()!, "Output");
            if (m_QhParams.QhTimerDp != null)
                result.AddUsedDpProperty(m_QhParams.QhTimerDp.GetReferencedProjectId()!, m_QhParams.QhTimerDp.GetReferencedDpId()!, "Output");
        }

    }

    /// <summary>
    /// Attributes every occurrence to this control's own Name and Id.
    /// </summary>
    public override void FillDataOccurrences(DataOccurrencesRoot dor)
    {
        base.FillDataOccurrences(dor);
        if (m_Lines != null)
        {
            foreach (var line in m_Lines)
            {
                dor.AddDataOccurrence(line.Resource!.GetReferencedProjectId()!, line.Resource.GetReferencedDpId()!, OccurrenceDataType.DataPoint, Name!, Id);
            }
        }

        if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
        {
            for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
            {
                dor.AddDataOccurrence(m_Template.Series.SeriesList[i].ProjectId, m_Template.Series.SeriesList[i].DpId, OccurrenceDataType.DataPoint, Name!, Id);
            }
        }

        if (m_Kind == GraphKind.QuarterHourMaxGraph)
        {
            if (m_QhParams.QhActLoadDp != null)
                dor.AddDataOccurrence(m_QhParams.QhActLoadDp.GetReferencedProjectId()!, m_QhParams.QhActLoadDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, Name!, Id);
            if (m_QhParams.QhDp != null)
                dor.AddDataOccurrence(m_QhParams.QhDp.GetReferencedProjectId()!, m_QhParams.QhDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, Name!, Id);
            if (m_QhParams.QhIntLengthDp != null)
                dor.AddDataOccurrence(m_QhParams.QhIntLengthDp.GetReferencedProjectId()!, m_QhParams.QhIntLengthDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, Name!, Id);
            if (m_QhParams.QhReqdDp != null)
                dor.AddDataOccurrence(m_QhParams.QhReqdDp.GetReferencedProjectId()!, m_QhParams.QhReqdDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, Name!, Id);
            if (m_QhParams.QhTimerDp != null)
                dor.AddDataOccurrence(m_QhParams.QhTimerDp.GetReferencedProjectId()!, m_QhParams.QhTimerDp.GetReferencedDpId()!,OccurrenceDataType.DataPoint, Name!, Id);
        }

    }

    /// <summary>
    /// SetControlIds may rewrite the ref name and id before the base call, and all entries here use
    /// the rewritten pair.
    /// </summary>
    public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
    {
        SetControlIds(ref lastParentControlName, ref lastParentControlId);
        base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
        if (m_Lines != null)
        {
            foreach (var line in m_Lines)
            {
                dor.AddDataOccurrence(line.Resource!.GetReferencedProjectId()!, line.Resource.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            }
        }

        if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
        {
            for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
            {
                dor.AddDataOccurrence(m_Template.Series.SeriesList[i].ProjectId, m_Template.Series.SeriesList[i].DpId, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            }
        }

        if (m_Kind == GraphKind.QuarterHourMaxGraph)
        {
            if (m_QhParams.QhActLoadDp != null)
                dor.AddDataOccurrence(m_QhParams.QhActLoadDp.GetReferencedProjectId()!, m_QhParams.QhActLoadDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            if (m_QhParams.QhDp != null)
                dor.AddDataOccurrence(m_QhParams.QhDp.GetReferencedProjectId()!, m_QhParams.QhDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            if (m_QhParams.QhIntLengthDp != null)
                dor.AddDataOccurrence(m_QhParams.QhIntLengthDp.GetReferencedProjectId()!, m_QhParams.QhIntLengthDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            if (m_QhParams.QhReqdDp != null)
                dor.AddDataOccurrence(m_QhParams.QhReqdDp.GetReferencedProjectId()!, m_QhParams.QhReqdDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
            if (m_QhParams.QhTimerDp != null)
                dor.AddDataOccurrence(m_QhParams.QhTimerDp.GetReferencedProjectId()!, m_QhParams.QhTimerDp.GetReferencedDpId()!, OccurrenceDataType.DataPoint, lastParentControlName!, lastParentControlId!);
        }

    }

    public override string DefaultName => "PQGraphHistory";

    /// <summary>
    /// Reads the same elements as PQGraphActualValues and additionally the property name, with an
    /// empty string as the default argument.
    /// </summary>
    public override void ReadFrom(IReader reader)
    {
        base.ReadFrom(reader);
        Kind = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "k", GraphKind.TimeGraph);
        TimeRange = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "tr", 0L);
        ShowLegend = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "sl", true);
        // Read for every kind even though WriteTo writes it only for QuarterHourMaxGraph.
        m_QhParams = reader.ReadObject<GraphQhParams>("http://schemas.example/scada/schemas", "qh");
        m_Lines = (List<PQGraphLine>?)reader.ReadListOfObjects<PQGraphLine>("http://schemas.example/scada/schemas", "lines", LineGadgetId);
        m_Template = reader.ReadObject<ChartTemplate>("http://schemas.example/scada/schemas", "template", null);
        m_SourceTemplate = reader.ReadValueAsElement<Uri?>("http://schemas.example/scada/schemas", "source", null);
        m_PropertyName = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "propertyName", "");
        m_Range = reader.ReadObject<PQGraphRange>("http://schemas.example/scada/schemas", "range");
    }

    /// <summary>
    /// Follows the same omission rules as PQGraphActualValues: no quarter-hour block for other
    /// kinds, no lines when a template is present.
    /// </summary>
    public override void WriteTo(IWriter writer)
    {
        base.WriteTo(writer);
        writer.WriteValueAsElement("http://schemas.example/scada/schemas", "k", Kind, GraphKind.TimeGraph);
        writer.WriteValueAsElement("http://schemas.example/scada/schemas", "tr", TimeRange, 0L);
        writer.WriteValueAsElement("http://schemas.example/scada/schemas", "sl", ShowLegend, true);
        if (m_Kind == GraphKind.QuarterHourMaxGraph)
            writer.WriteObject("http://schemas.example/scada/schemas", "qh", m_QhParams);
        writer.WriteObject("http://schemas.example/scada/schemas", "range", m_Range);
        // With an empty list and no template nothing is written for lines, and ReadFrom then
        // assigns whatever ReadListOfObjects returns for an absent list.
        if (m_Lines != null && m_Lines.Count > 0 && m_Template == null)
            writer.WriteListOfObjects("http://schemas.example/scada/schemas", "lines", LineGadgetId, m_Lines);
        if (m_Template != null)
            writer.WriteObject("http://schemas.example/scada/schemas", "template", m_Template);
        if (m_SourceTemplate != null)
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "source", m_SourceTemplate);
        // Written for every kind and with no default argument, after all other elements.
        writer.WriteValueAsElement("http://schemas.example/scada/schemas", "propertyName", m_PropertyName);
    }
}
