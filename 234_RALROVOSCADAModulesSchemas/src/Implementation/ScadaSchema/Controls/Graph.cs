/*
 * Declares a persisted graph control for a schema, configured by a kind, a time range, legend
 * visibility, optional quarter-hour parameters, plain lines, an optional chart template and a
 * source URI. Three walks share one order of sources: the lines, then the template's series, then
 * the five quarter-hour references, the last only when Kind is QuarterHourMaxGraph. Through these
 * walks the control reports which data points it uses, which data-point properties it reads, and
 * where each data point occurs. ReadFrom and WriteTo persist the settings as elements in the
 * schema namespace, using short element names and matching fallback values.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared.History.Chart;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	/// <summary>
	/// Graph control whose data-point references come from three places: added or loaded lines, the
	/// series of a chart template, and quarter-hour parameters.
	/// </summary>
	[SerializationGuid("76FD2F25-CB7A-4548-95A7-541B8AECD41F")]
	public class Graph : Control
	{
		/// <summary>
		/// A parameterless graph is a time graph with a zero time range and no lines, template or
		/// quarter-hour parameters.
		/// </summary>
		public Graph ()
			: this (GraphKind.TimeGraph, 0)
		{ }

		public Graph (GraphKind kind, long timeRange)
		{
			this.Kind = kind;
			this.TimeRange = timeRange;
		}

		private GraphKind m_Kind;
		public GraphKind Kind {
			get { return this.m_Kind; }
			set { this.m_Kind = value; }
		}

		private long m_TimeRange;
		public long TimeRange {
			get { return this.m_TimeRange; }
			set { this.m_TimeRange = value; }
		}

		/// <summary>
		/// Get-only and null until AddLine or ReadFrom fills it, so every walk below checks it for
		/// null before iterating.
		/// </summary>
		private List<GraphLine> m_Lines;
		public List<GraphLine> Lines {
			get { return this.m_Lines; }
		}

		/// <summary>
		/// Read by the walks and by WriteTo only when Kind is QuarterHourMaxGraph; for other kinds
		/// it is loaded but never written back.
		/// </summary>
		private GraphQhParams m_QhParams;
		public GraphQhParams QhParams {
			get { return this.m_QhParams; }
			set { this.m_QhParams = value; }
		}

		/// <summary>
		/// Starts false for a new graph, but ReadFrom falls back to true when the "sl" element is
		/// absent, so a loaded graph can differ from a constructed one.
		/// </summary>
		private bool m_ShowLegend = false;
		public bool ShowLegend {
			get { return this.m_ShowLegend; }
			set { this.m_ShowLegend = value; }
		}

		/// <summary>
		/// When set, its series are reported alongside the lines, and WriteTo stops writing the
		/// lines at all.
		/// </summary>
		private ChartTemplate m_Template;
		public ChartTemplate Template {
			get { return this.m_Template; }
			set { this.m_Template = value; }
		}

		/// <summary>
		/// Only stored and persisted here; WriteTo emits it only when non-null.
		/// </summary>
		private Uri m_SourceTemplate;
		public Uri SourceTemplate {
			get { return this.m_SourceTemplate; }
			set { this.m_SourceTemplate = value; }
		}

		/// <summary>
		/// Creates the list on first use with capacity 1; null lines are not rejected, and the
		/// walks below then dereference each line's Resource.
		/// </summary>
		public void AddLine (GraphLine line)
		{
			if (this.m_Lines == null) {
				this.m_Lines = new List<GraphLine> (1);
			}
			this.m_Lines.Add (line);
		}

		/// <summary>
		/// Reports a project id and data-point id pair for every line, every template series and
		/// every non-null quarter-hour reference, after the base control's own points. Nothing is
		/// deduplicated here; two lines on the same point give two calls.
		/// </summary>
		public override void GetUsedDataPoints (GetUsedProjectsDataPointsResult result)
		{
			base.GetUsedDataPoints (result);

			if (this.m_Lines != null) {
				foreach (GraphLine line in this.m_Lines) {
					result.AddUsedDp (line.Resource.GetReferencedProjectId (), line.Resource.GetReferencedDpId ());
				}
			}
			// Each link in the Template, Series, SeriesList chain is checked, so a template
			// without series contributes nothing rather than failing.
			if (this.m_Template != null && this.m_Template.Series != null && this.m_Template.Series.SeriesList != null)
			{
				for (int i = 0; i < this.m_Template.Series.SeriesList.Count; i++)
				{
					result.AddUsedDp(this.m_Template.Series.SeriesList[i].ProjectId, this.m_Template.Series.SeriesList[i].DpId);
				}
			}
			// The quarter-hour references count only for this kind; each of the five is added only
			// when it is non-null.
			if (this.m_Kind == GraphKind.QuarterHourMaxGraph)
			{
				if (this.m_QhParams.QhActLoadDp != null)
				{
					result.AddUsedDp(this.m_QhParams.QhActLoadDp.GetReferencedProjectId(), this.m_QhParams.QhActLoadDp.GetReferencedDpId());
				}
				if (this.m_QhParams.QhDp != null)
				{
					result.AddUsedDp(this.m_QhParams.QhDp.GetReferencedProjectId(), this.m_QhParams.QhDp.GetReferencedDpId());
				}
				if (this.m_QhParams.QhIntLengthDp != null)
				{
					result.AddUsedDp(this.m_QhParams.QhIntLengthDp.GetReferencedProjectId(), this.m_QhParams.QhIntLengthDp.GetReferencedDpId());
				}
				if (this.m_QhParams.QhReqdDp != null)
				{
					result.AddUsedDp(this.m_QhParams.QhReqdDp.GetReferencedProjectId(), this.m_QhParams.QhReqdDp.GetReferencedDpId());
				}
				if (this.m_QhParams.QhTimerDp != null)
				{
					result.AddUsedDp(this.m_QhParams.QhTimerDp.GetReferencedProjectId(), this.m_QhParams.QhTimerDp.GetReferencedDpId());
				}
			}
		}
		/// <summary>
		/// Same three sources as GetUsedDataPoints, now with a property name: lines and template
		/// series supply their own names.
		/// </summary>
		internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
		{
			base.GetDpPropertyReferences(result);

			if (this.m_Lines != null) {
				foreach (GraphLine line in this.m_Lines) {
					result.AddUsedDpProperty(line.Resource.GetReferencedProjectId(), line.Resource.GetReferencedDpId(), line.Resource.GetReferencedPropertyName());
				}
			}
			if (this.m_Template != null && this.m_Template.Series != null && this.m_Template.Series.SeriesList != null)
			{
				for (int i = 0; i < this.m_Template.Series.SeriesList.Count; i++)
				{
					result.AddUsedDpProperty(this.m_Template.Series.SeriesList[i].ProjectId, this.m_Template.Series.SeriesList[i].DpId, this.m_Template.Series.SeriesList[i].PropertyName);
				}
			}
			// Quarter-hour references carry no property name of their own, so each one is recorded
			// against the fixed property "Output".
			if (this.m_Kind == GraphKind.QuarterHourMaxGraph)
			{
				if (this.m_QhParams.QhActLoadDp != null)
				{
					result.AddUsedDpProperty(this.m_QhParams.QhActLoadDp.GetReferencedProjectId(), this.m_QhParams.QhActLoadDp.GetReferencedDpId(), "Output");
				}
				if (this.m_QhParams.QhDp != null)
				{
					result.AddUsedDpProperty(this.m_QhParams.QhDp.GetReferencedProjectId(), this.m_QhParams.QhDp.GetReferencedDpId(), "Output");
				}
				if (this.m_QhParams.QhIntLengthDp != null)
				{
					result.AddUsedDpProperty(this.m_QhParams.QhIntLengthDp.GetReferencedProjectId(), this.m_QhParams.QhIntLengthDp.GetReferencedDpId(), "Output");
				}
				if (this.m_QhParams.QhReqdDp != null)
				{
					result.AddUsedDpProperty(this.m_QhParams.QhReqdDp.GetReferencedProjectId(), this.m_QhParams.QhReqdDp.GetReferencedDpId(), "Output");
				}
				if (this.m_QhParams.QhTimerDp != null)
				{
					result.AddUsedDpProperty(this.m_QhParams.QhTimerDp.GetReferencedProjectId(), this.m_QhParams.QhTimerDp.GetReferencedDpId(), "Output");
				}
			}
		}

		/// <summary>
		/// Records one data-point occurrence per reference, labelled with this control's own Name
		/// and Id; only the data-point id is passed, not the project id.
		/// </summary>
		public override void FillDataOccurrences(Occurrences.DataOccurrencesRoot dor)
		{
			base.FillDataOccurrences(dor);
			if (this.m_Lines != null)
			{
				foreach (GraphLine line in this.m_Lines)
				{
					dor.AddDataOccurrence(line.Resource.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
				}
			}
			if (this.m_Template != null && this.m_Template.Series != null && this.m_Template.Series.SeriesList != null)
			{
				for (int i = 0; i < this.m_Template.Series.SeriesList.Count; i++)
				{
					dor.AddDataOccurrence(this.m_Template.Series.SeriesList[i].DpId, Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
				}
			}
			if (this.m_Kind == GraphKind.QuarterHourMaxGraph)
			{
				if (this.m_QhParams.QhActLoadDp != null)
				{
					dor.AddDataOccurrence(this.m_QhParams.QhActLoadDp.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
				}
				if (this.m_QhParams.QhDp != null)
				{
					dor.AddDataOccurrence(this.m_QhParams.QhDp.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
				}
				if (this.m_QhParams.QhIntLengthDp != null)
				{
					dor.AddDataOccurrence(this.m_QhParams.QhIntLengthDp.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
				}
				if (this.m_QhParams.QhReqdDp != null)
				{
					dor.AddDataOccurrence(this.m_QhParams.QhReqdDp.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
				}
				if (this.m_QhParams.QhTimerDp != null)
				{
					dor.AddDataOccurrence(this.m_QhParams.QhTimerDp.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
				}
			}
		}

		/// <summary>
		/// Variant used when the control sits inside a parent: occurrences are labelled with the
		/// parent name and id, as adjusted by SetControlIds, instead of this control's own.
		/// </summary>
		public override void FillDataOccurrences(Occurrences.DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
		{
			// Must run first because it may replace both values through ref, and both the base
			// call and every occurrence below use the updated values.
			this.SetControlIds(ref lastParentControlName, ref lastParentControlId);
			base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
			if (this.m_Lines != null)
			{
				foreach (GraphLine line in this.m_Lines)
				{
					dor.AddDataOccurrence(line.Resource.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
				}
			}
			if (this.m_Template != null && this.m_Template.Series != null && this.m_Template.Series.SeriesList != null)
			{
				for (int i = 0; i < this.m_Template.Series.SeriesList.Count; i++)
				{
					dor.AddDataOccurrence(this.m_Template.Series.SeriesList[i].DpId, Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
				}
			}
			if (this.m_Kind == GraphKind.QuarterHourMaxGraph)
			{
				if (this.m_QhParams.QhActLoadDp != null)
				{
					dor.AddDataOccurrence(this.m_QhParams.QhActLoadDp.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
				}
				if (this.m_QhParams.QhDp != null)
				{
					dor.AddDataOccurrence(this.m_QhParams.QhDp.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
				}
				if (this.m_QhParams.QhIntLengthDp != null)
				{
					dor.AddDataOccurrence(this.m_QhParams.QhIntLengthDp.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
				}
				if (this.m_QhParams.QhReqdDp != null)
				{
					dor.AddDataOccurrence(this.m_QhParams.QhReqdDp.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
				}
				if (this.m_QhParams.QhTimerDp != null)
				{
					dor.AddDataOccurrence(this.m_QhParams.QhTimerDp.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
				}
			}
		}

		/// <summary>
		/// Element name used when this control is serialized.
		/// </summary>
		public override string DefaultName {
			get { return "graph"; }
		}
		/// <summary>
		/// Reads elements in the same order WriteTo writes them; each scalar falls back to the same
		/// value WriteTo passes for it, for example a missing "tr" gives 0.
		/// </summary>
		public override void ReadFrom (IReader reader)
		{
			base.ReadFrom (reader);
			this.Kind = reader.ReadValueAsElement<GraphKind> ("http://dev.vendor.example/scada/schemas", "k", GraphKind.TimeGraph);
			this.TimeRange = reader.ReadValueAsElement<long> ("http://dev.vendor.example/scada/schemas", "tr", 0L);
			this.ShowLegend = reader.ReadValueAsElement<bool>("http://dev.vendor.example/scada/schemas", "sl", true);
			// Read whatever the kind, although WriteTo writes "qh" only for quarter-hour graphs.
			this.m_QhParams = reader.ReadObject<GraphQhParams>("http://dev.vendor.example/scada/schemas", "qh");
			this.m_Lines = reader.ReadListOfObjects<GraphLine> ("http://dev.vendor.example/scada/schemas", "lines", LineGadgetId);
			this.m_Template = reader.ReadObject<ChartTemplate>("http://dev.vendor.example/scada/schemas", "template", (object[]) null);
			this.m_SourceTemplate = reader.ReadValueAsElement<Uri>("http://dev.vendor.example/scada/schemas", "source", null);
		}

		/// <summary>
		/// Writes the base control first, then the graph settings, each under the same element name
		/// ReadFrom expects.
		/// </summary>
		public override void WriteTo (IWriter writer)
		{
			base.WriteTo (writer);
			writer.WriteValueAsElement<GraphKind> ("http://dev.vendor.example/scada/schemas", "k", this.Kind, GraphKind.TimeGraph);
			writer.WriteValueAsElement<long> ("http://dev.vendor.example/scada/schemas", "tr", this.TimeRange, 0L);
			writer.WriteValueAsElement<bool>("http://dev.vendor.example/scada/schemas", "sl", this.ShowLegend, true);
			// Quarter-hour parameters are persisted only for this kind, so switching Kind away and
			// saving drops them.
			if (this.m_Kind == GraphKind.QuarterHourMaxGraph)
			{
				writer.WriteObject("http://dev.vendor.example/scada/schemas", "qh", this.m_QhParams);
			}
			// Lines are written only when the list is non-empty and no template is set; for
			// example two lines plus a template save only the template, and the lines are not
			// there on the next load.
			if (this.m_Lines != null && this.m_Lines.Count > 0 && this.m_Template == null) {
				writer.WriteListOfObjects("http://dev.vendor.example/scada/schemas", "lines", LineGadgetId, this.m_Lines);
			}
			if (this.m_Template != null)
			{
				writer.WriteObject("http://dev.vendor.example/scada/schemas", "template", this.m_Template);
			}
			// Written only when set, so a null source leaves no "source" element and ReadFrom then
			// returns its null fallback.
			if (this.m_SourceTemplate != null)
			{
				writer.WriteValueAsElement("http://dev.vendor.example/scada/schemas", "source", this.m_SourceTemplate);
			}
		}
	}
}
