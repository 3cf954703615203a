/*
 * Declares a persisted heating-curve control: a chart area bounded by integer X and Y limits, with
 * four colours, four single temperature references, and lines made of points that each pair an X
 * reference with a Y reference. The two value types HeatingCurvePoint and HeatingCurveLine
 * serialize themselves as the control's nested elements, a point as an "o" attribute plus "xr" and
 * "yr" objects, a line as two colours plus its points. The control walks every point's X and Y
 * references and then the four single references in one fixed order. That walk reports used data
 * points, used data-point properties and data occurrences, the last labelled either with the
 * control itself or with a parent control.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared.History.Chart;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	/// <summary>
	/// One curve point, a struct, so copies made by foreach or by adding to a list are independent
	/// except for the ResourceReference objects they share.
	/// </summary>
	[SerializationGuid("7039B85C-8016-4495-BF50-43B8BC2B8B35")]
	public struct HeatingCurvePoint : IRalrovoSerializable
	{
		/// <summary>
		/// Persisted as an attribute, not an element; a missing attribute reads back as 0, and
		/// nothing in this file sorts points by it.
		/// </summary>
		public int Order;

		public ResourceReference XResource;

		public ResourceReference YResource;
		/// <summary>
		/// Element name for a single point inside a line's "points" list.
		/// </summary>
		public string DefaultName {
			get { return "p"; }
		}
		/// <summary>
		/// Reads the order attribute before the child objects, matching WriteTo; a missing "xr" or
		/// "yr" leaves whatever ReadObject returns for it.
		/// </summary>
		public void ReadFrom (IReader reader)
		{
			this.Order = reader.ReadValueAsAttribute<int> ("http://dev.vendor.example/scada/schemas", "o", 0);
            this.XResource = reader.ReadObject<ResourceReference> ("http://dev.vendor.example/scada/schemas", "xr");
            this.YResource = reader.ReadObject<ResourceReference> ("http://dev.vendor.example/scada/schemas", "yr");
		}

		/// <summary>
		/// Resolved from the SerializationGuid attribute on the runtime type, so it follows that
		/// attribute's value.
		/// </summary>
		public Guid TypeId {
			get { return SerializationGuidAttribute.GetTypeGuid (this.GetType ()); }
		}
		public void WriteTo (IWriter writer)
		{
			writer.WriteValueAsAttribute<int> ("http://dev.vendor.example/scada/schemas", "o", this.Order);
			writer.WriteObject ("http://dev.vendor.example/scada/schemas", "xr", this.XResource);
			writer.WriteObject ("http://dev.vendor.example/scada/schemas", "yr", this.YResource);
		}
	}

	/// <summary>
	/// One curve line with its colours and points. Being a struct, every copy of a line holds the
	/// same Points list object, so adding points through one copy changes all of them.
	/// </summary>
	[SerializationGuid("39F32223-D4D4-4981-B29B-F7028F97E6DD")]
	public struct HeatingCurveLine : IRalrovoSerializable
	{

		public string LineColor;

		public string PointColor;

		/// <summary>
		/// Null on a default-constructed line; the control's walks skip a line whose Points is
		/// null.
		/// </summary>
		public List<HeatingCurvePoint> Points;
		public string DefaultName {
			get { return "l"; }
		}
		public void ReadFrom (IReader reader)
		{
			// A missing colour element falls back to the black colour from ColorHelper, the same
			// value WriteTo passes for that element.
			this.LineColor = reader.ReadValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "lc", ColorHelper.BlackColor);
			this.PointColor = reader.ReadValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "pc", ColorHelper.BlackColor);
			// Copies the items read from the "points" list into a new List so that Points is a
			// list this line owns.
			this.Points = new List<HeatingCurvePoint> (reader.ReadListOfObjects<HeatingCurvePoint> ("http://dev.vendor.example/scada/schemas", "points", (object[]) null));
		}

		public Guid TypeId {
			get { return SerializationGuidAttribute.GetTypeGuid (this.GetType ()); }
		}
		public void WriteTo (IWriter writer)
		{
			writer.WriteValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "lc", this.LineColor, ColorHelper.BlackColor);
			writer.WriteValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "pc", this.PointColor, ColorHelper.BlackColor);
			// Points is passed as it is, with no null or empty check, unlike the control's own
			// lines list.
			writer.WriteListOfObjects<HeatingCurvePoint> ("http://dev.vendor.example/scada/schemas", "points", this.Points);
		}
	}

	/// <summary>
	/// Heating-curve control. Its lines have no public accessor; they are filled only by AddLine or
	/// ReadFrom.
	/// </summary>
	[SerializationGuid("6466C54B-B331-4AF4-BA84-6F159742CCF6")]
	public class HeatingCurve : Control
	{

		/// <summary>
		/// A parameterless curve gets an empty name and default values: zero limits, null colours,
		/// null references and no lines.
		/// </summary>
		public HeatingCurve ()
			: this ("")
		{ }

		public HeatingCurve (string name)
		{
			// Stored in a private field that nothing in this class reads back, and also given to
			// the base Name.
			this.m_Name = name;
			this.Name = name;
		}

		private string m_Name;

		/// <summary>
		/// Axis limits are plain ints with no check that the minimum is below the maximum; all four
		/// default to 0 on read and are written with 0 as the matching value.
		/// </summary>
		private int m_MinX;
		public int MinX {
			get { return this.m_MinX; }
			set { this.m_MinX = value; }
		}

		private int m_MaxX;
		public int MaxX {
			get { return this.m_MaxX; }
			set { this.m_MaxX = value; }
		}

		private int m_MinY;
		public int MinY {
			get { return this.m_MinY; }
			set { this.m_MinY = value; }
		}

		private int m_MaxY;
		public int MaxY {
			get { return this.m_MaxY; }
			set { this.m_MaxY = value; }
		}

		/// <summary>
		/// Null until set or loaded; ReadFrom falls back to the white colour here and to black for
		/// the other three colours.
		/// </summary>
		private string m_BackgroundColor;
		public string BackgroundColor {
			get { return this.m_BackgroundColor; }
			set { this.m_BackgroundColor = value; }
		}

		private string m_GridColor;
		public string GridColor {
			get { return this.m_GridColor; }
			set { this.m_GridColor = value; }
		}

		private string m_ZeroGridColor;
		public string ZeroGridColor {
			get { return this.m_ZeroGridColor; }
			set { this.m_ZeroGridColor = value; }
		}

		private string m_LegendColor;
		public string LegendColor {
			get { return this.m_LegendColor; }
			set { this.m_LegendColor = value; }
		}

		/// <summary>
		/// The four single references are optional; every walk adds each one only when it is
		/// non-null.
		/// </summary>
		private ResourceReference m_CurrentOutsideTemperatureReference = null;
		public ResourceReference CurrentOutsideTemperatureReference {
			get { return this.m_CurrentOutsideTemperatureReference; }
			set { this.m_CurrentOutsideTemperatureReference = value; }
		}

		private ResourceReference m_CurrentOutputTemperatureReference = null;
		public ResourceReference CurrentOutputTemperatureReference {
			get { return this.m_CurrentOutputTemperatureReference; }
			set { this.m_CurrentOutputTemperatureReference = value; }
		}

		private ResourceReference m_OutputMaxTemperatureReference = null;
		public ResourceReference OutputMaxTemperatureReference {
			get { return this.m_OutputMaxTemperatureReference; }
			set { this.m_OutputMaxTemperatureReference = value; }
		}

		private ResourceReference m_OutputMinTemperatureReference = null;
		public ResourceReference OutputMinTemperatureReference {
			get { return this.m_OutputMinTemperatureReference; }
			set { this.m_OutputMinTemperatureReference = value; }
		}

		/// <summary>
		/// Null until the first AddLine or a ReadFrom; every walk and WriteTo check for null.
		/// </summary>
		private List<HeatingCurveLine> m_Lines;

		/// <summary>
		/// Allocates the list lazily with capacity 1. The line is stored as a copy, but that copy
		/// still shares the caller's Points list.
		/// </summary>
		public void AddLine (HeatingCurveLine line)
		{
			if (this.m_Lines == null) {
				this.m_Lines = new List<HeatingCurveLine> (1);
			}
			this.m_Lines.Add (line);
		}

		/// <summary>
		/// Reports each point's X and Y data points, then the four single references. For example,
		/// two lines of three points plus all four references give 2×3×2 + 4 = 16 AddUsedDp calls,
		/// with no deduplication here.
		/// </summary>
		public override void GetUsedDataPoints (GetUsedProjectsDataPointsResult result)
		{
			base.GetUsedDataPoints (result);

			if (this.m_Lines != null)
			{
				foreach (HeatingCurveLine line in this.m_Lines)
				{
					// A line with null Points contributes nothing and is skipped rather than
					// failing.
					if (line.Points != null)
					{
						foreach (HeatingCurvePoint point in line.Points)
						{
							result.AddUsedDp(point.XResource.GetReferencedProjectId(), point.XResource.GetReferencedDpId());
							result.AddUsedDp(point.YResource.GetReferencedProjectId(), point.YResource.GetReferencedDpId());
						}
					}
				}
			}
			if (this.m_CurrentOutsideTemperatureReference != null)
			{
				result.AddUsedDp(this.m_CurrentOutsideTemperatureReference.GetReferencedProjectId(), this.m_CurrentOutsideTemperatureReference.GetReferencedDpId());
			}
			if (this.m_CurrentOutputTemperatureReference != null)
			{
				result.AddUsedDp(this.m_CurrentOutputTemperatureReference.GetReferencedProjectId(), this.m_CurrentOutputTemperatureReference.GetReferencedDpId());
			}
			if (this.m_OutputMaxTemperatureReference != null)
			{
				result.AddUsedDp(this.m_OutputMaxTemperatureReference.GetReferencedProjectId(), this.m_OutputMaxTemperatureReference.GetReferencedDpId());
			}
			if (this.m_OutputMinTemperatureReference != null)
			{
				result.AddUsedDp(this.m_OutputMinTemperatureReference.GetReferencedProjectId(), this.m_OutputMinTemperatureReference.GetReferencedDpId());
			}
		}

		/// <summary>
		/// Same walk as GetUsedDataPoints, but each reference supplies its own property name rather
		/// than a fixed one.
		/// </summary>
		internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
		{
			base.GetDpPropertyReferences(result);
			if (this.m_Lines != null)
			{
				foreach (HeatingCurveLine line in this.m_Lines)
				{
					if (line.Points != null)
					{
						foreach (HeatingCurvePoint point in line.Points)
						{
							result.AddUsedDpProperty(point.XResource.GetReferencedProjectId(), point.XResource.GetReferencedDpId(), point.XResource.GetReferencedPropertyName());
							result.AddUsedDpProperty(point.YResource.GetReferencedProjectId(), point.YResource.GetReferencedDpId(), point.YResource.GetReferencedPropertyName());
						}
					}
				}
			}
			if (this.m_CurrentOutsideTemperatureReference != null)
			{
				result.AddUsedDpProperty(this.m_CurrentOutsideTemperatureReference.GetReferencedProjectId(), this.m_CurrentOutsideTemperatureReference.GetReferencedDpId(), this.m_CurrentOutsideTemperatureReference.GetReferencedPropertyName());
			}
			if (this.m_CurrentOutputTemperatureReference != null)
			{
				result.AddUsedDpProperty(this.m_CurrentOutputTemperatureReference.GetReferencedProjectId(), this.m_CurrentOutputTemperatureReference.GetReferencedDpId(), this.m_CurrentOutputTemperatureReference.GetReferencedPropertyName());
			}
			if (this.m_OutputMaxTemperatureReference != null)
			{
				result.AddUsedDpProperty(this.m_OutputMaxTemperatureReference.GetReferencedProjectId(), this.m_OutputMaxTemperatureReference.GetReferencedDpId(), this.m_OutputMaxTemperatureReference.GetReferencedPropertyName());
			}
			if (this.m_OutputMinTemperatureReference != null)
			{
				result.AddUsedDpProperty(this.m_OutputMinTemperatureReference.GetReferencedProjectId(), this.m_OutputMinTemperatureReference.GetReferencedDpId(), this.m_OutputMinTemperatureReference.GetReferencedPropertyName());
			}
		}

		/// <summary>
		/// Records occurrences by data-point id only, labelled with this control's Name and Id; the
		/// X and Y references of each point count as two occurrences.
		/// </summary>
		public override void FillDataOccurrences(Occurrences.DataOccurrencesRoot dor)
		{
			base.FillDataOccurrences(dor);
			if (this.m_Lines != null)
			{
				foreach (HeatingCurveLine line in this.m_Lines)
				{
					if (line.Points != null)
					{
						foreach (HeatingCurvePoint point in line.Points)
						{
							dor.AddDataOccurrence(point.XResource.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
							dor.AddDataOccurrence(point.YResource.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
						}
					}
				}
			}
			if (this.m_CurrentOutsideTemperatureReference != null)
			{
				dor.AddDataOccurrence(this.m_CurrentOutsideTemperatureReference.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
			}
			if (this.m_CurrentOutputTemperatureReference != null)
			{
				dor.AddDataOccurrence(this.m_CurrentOutputTemperatureReference.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
			}
			if (this.m_OutputMaxTemperatureReference != null)
			{
				dor.AddDataOccurrence(this.m_OutputMaxTemperatureReference.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
			}
			if (this.m_OutputMinTemperatureReference != null)
			{
				dor.AddDataOccurrence(this.m_OutputMinTemperatureReference.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, this.Name, this.Id);
			}
		}

		/// <summary>
		/// Parent-labelled variant of the walk: SetControlIds runs first and may rewrite the name
		/// and id through ref, and the base call and every occurrence then use those values.
		/// </summary>
		public override void FillDataOccurrences(Occurrences.DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
		{
			this.SetControlIds(ref lastParentControlName, ref lastParentControlId);
			base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
			if (this.m_Lines != null)
			{
				foreach (HeatingCurveLine line in this.m_Lines)
				{
					if (line.Points != null)
					{
						foreach (HeatingCurvePoint point in line.Points)
						{
							dor.AddDataOccurrence(point.XResource.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
							dor.AddDataOccurrence(point.YResource.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
						}
					}
				}
			}
			if (this.m_CurrentOutsideTemperatureReference != null)
			{
				dor.AddDataOccurrence(this.m_CurrentOutsideTemperatureReference.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
			}
			if (this.m_CurrentOutputTemperatureReference != null)
			{
				dor.AddDataOccurrence(this.m_CurrentOutputTemperatureReference.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
			}
			if (this.m_OutputMaxTemperatureReference != null)
			{
				dor.AddDataOccurrence(this.m_OutputMaxTemperatureReference.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
			}
			if (this.m_OutputMinTemperatureReference != null)
			{
				dor.AddDataOccurrence(this.m_OutputMinTemperatureReference.GetReferencedDpId(), Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
			}
		}

		/// <summary>
		/// Element name used when this control is serialized.
		/// </summary>
		public override string DefaultName {
			get { return "heatingCurve"; }
		}
		/// <summary>
		/// Reads the limits, colours, references and lines after the base control, in the order
		/// WriteTo writes them.
		/// </summary>
		public override void ReadFrom (IReader reader)
		{
			base.ReadFrom (reader);
			this.m_MinX = reader.ReadValueAsElement<int> ("http://dev.vendor.example/scada/schemas", "minx", 0);
			this.m_MaxX = reader.ReadValueAsElement<int> ("http://dev.vendor.example/scada/schemas", "maxx", 0);
			this.m_MinY = reader.ReadValueAsElement<int> ("http://dev.vendor.example/scada/schemas", "miny", 0);
			this.m_MaxY = reader.ReadValueAsElement<int> ("http://dev.vendor.example/scada/schemas", "maxy", 0);
			this.m_BackgroundColor = reader.ReadValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "bc", ColorHelper.WhiteColor);
			this.m_GridColor = reader.ReadValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "gc", ColorHelper.BlackColor);
			this.m_ZeroGridColor = reader.ReadValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "zgc", ColorHelper.BlackColor);
			this.m_LegendColor = reader.ReadValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "lc", ColorHelper.BlackColor);
			this.m_CurrentOutsideTemperatureReference = reader.ReadObject<ResourceReference> ("http://dev.vendor.example/scada/schemas", "outside");
			this.m_CurrentOutputTemperatureReference = reader.ReadObject<ResourceReference> ("http://dev.vendor.example/scada/schemas", "output");
			this.m_OutputMaxTemperatureReference = reader.ReadObject<ResourceReference> ("http://dev.vendor.example/scada/schemas", "outmax");
			this.m_OutputMinTemperatureReference = reader.ReadObject<ResourceReference> ("http://dev.vendor.example/scada/schemas", "outmin");
			this.m_Lines = reader.ReadListOfObjects<HeatingCurveLine> ("http://dev.vendor.example/scada/schemas", "lines", LineGadgetId);
		}

		/// <summary>
		/// Limits and colours are written with the same fallback values ReadFrom uses, so a value
		/// read back from a missing element is written out the same way.
		/// </summary>
		public override void WriteTo (IWriter writer)
		{
			base.WriteTo (writer);
			writer.WriteValueAsElement<int> ("http://dev.vendor.example/scada/schemas", "minx", this.m_MinX, 0);
			writer.WriteValueAsElement<int> ("http://dev.vendor.example/scada/schemas", "maxx", this.m_MaxX, 0);
			writer.WriteValueAsElement<int> ("http://dev.vendor.example/scada/schemas", "miny", this.m_MinY, 0);
			writer.WriteValueAsElement<int> ("http://dev.vendor.example/scada/schemas", "maxy", this.m_MaxY, 0);
			writer.WriteValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "bc", this.m_BackgroundColor, ColorHelper.WhiteColor);
			writer.WriteValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "gc", this.m_GridColor, ColorHelper.BlackColor);
			writer.WriteValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "zgc", this.m_ZeroGridColor, ColorHelper.BlackColor);
			writer.WriteValueAsElement<string> ("http://dev.vendor.example/scada/schemas", "lc", this.m_LegendColor, ColorHelper.BlackColor);
			// All four references are handed to WriteObject whether or not they are null; only the
			// lines list is guarded.
			writer.WriteObject ("http://dev.vendor.example/scada/schemas", "outside", this.m_CurrentOutsideTemperatureReference);
			writer.WriteObject ("http://dev.vendor.example/scada/schemas", "output", this.m_CurrentOutputTemperatureReference);
			writer.WriteObject ("http://dev.vendor.example/scada/schemas", "outmax", this.m_OutputMaxTemperatureReference);
			writer.WriteObject ("http://dev.vendor.example/scada/schemas", "outmin", this.m_OutputMinTemperatureReference);
			// An empty or null line list writes no "lines" element at all.
			if (this.m_Lines != null && this.m_Lines.Count > 0) {
				writer.WriteListOfObjects ("http://dev.vendor.example/scada/schemas", "lines", LineGadgetId, this.m_Lines);
			}
		}
	}
}
