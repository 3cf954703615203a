/*
 * Implements a schema chart control that stores axis limits, colours, four optional temperature
 * references and a lazily created list of curve lines. GetUsedDataPoints, GetDpPropertyReferences
 * and both FillDataOccurrences overloads walk the same references in the same order: the X and Y
 * resource of every point of every line, then each temperature reference that is set. ReadFrom and
 * WriteTo persist the same fields under matching element names and defaults. Each of these methods
 * first calls the base implementation, so the inherited Control state is always handled before
 * this chart's own data.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// A heating-curve chart control with fixed axis ranges, colours, up to four live temperature
    /// references and a list of curve lines whose point coordinates are themselves data-point
    /// references.
    /// </summary>
    [SerializationGuid("6466C54B-B331-4AF4-BA84-6F159742CCF6")]
    public class HeatingCurve : Control
    {
        #region fields

        private string m_Name;

        /// <summary>
        /// Axis range of the chart, stored exactly as given; ReadFrom and WriteTo move these fields
        /// directly without going through the properties.
        /// </summary>
        private int m_MinX;
        private int m_MaxX;
        private int m_MinY;
        private int m_MaxY;
        /// <summary>
        /// Colours are kept as strings; their defaults come from the white and black constants of
        /// ColorHelper.
        /// </summary>
        private string m_BackgroundColor;
        private string m_GridColor;
        private string m_LegendColor;
        private string m_ZeroGridColor;

        
        /// <summary>
        /// Live data point references, each optional. A null reference is skipped by every walker,
        /// so the chart then reports no data point for it.
        /// </summary>
        private ResourceReference m_CurrentOutsideTemperatureReference;
        private ResourceReference m_CurrentOutputTemperatureReference;
        private ResourceReference m_OutputMaxTemperatureReference;
        private ResourceReference m_OutputMinTemperatureReference;
        /// <summary>
        /// Null until AddLine runs or ReadFrom loads a non-empty list, so every walker checks it
        /// for null before iterating.
        /// </summary>
        private List<HeatingCurveLine> m_Lines;

        #endregion

        #region Properties

        /// <summary>
        /// Plain accessors: a value set here is saved unchanged by WriteTo, because WriteTo reads
        /// the fields.
        /// </summary>
        public int MinX
        {
            get { return m_MinX; }
            set { m_MinX = value; }
        }

        public int MaxX
        {
            get { return m_MaxX; }
            set { m_MaxX = value; }
        }

        public int MinY
        {
            get { return m_MinY; }
            set { m_MinY = value; }
        }

        public int MaxY
        {
            get { return m_MaxY; }
            set { m_MaxY = value; }
        }

        public string BackgroundColor
        {
            get { return m_BackgroundColor; }
            set { m_BackgroundColor = value; }
        }

        public string GridColor
        {
            get { return m_GridColor; }
            set { m_GridColor = value; }
        }

        public string ZeroGridColor
        {
            get { return m_ZeroGridColor; }
            set { m_ZeroGridColor = value; }
        }

        public string LegendColor
        {
            get { return m_LegendColor; }
            set { m_LegendColor = value; }
        }

        /// <summary>
        /// Setting any of these references to null removes that data point from the output of all
        /// the walkers below.
        /// </summary>
        public ResourceReference CurrentOutsideTemperatureReference
        {
            get { return m_CurrentOutsideTemperatureReference; }
            set { m_CurrentOutsideTemperatureReference = value; }
        }

        public ResourceReference CurrentOutputTemperatureReference
        {
            get { return m_CurrentOutputTemperatureReference; }
            set { m_CurrentOutputTemperatureReference = value; }
        }

        public ResourceReference OutputMaxTemperatureReference
        {
            get { return m_OutputMaxTemperatureReference; }
            set { m_OutputMaxTemperatureReference = value; }
        }

        public ResourceReference OutputMinTemperatureReference
        {
            get { return m_OutputMinTemperatureReference; }
            set { m_OutputMinTemperatureReference = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Chains to the named constructor with an empty name, so both construction paths set the
        /// name in the same way.
        /// </summary>
        public HeatingCurve()
            : this(String.Empty)
        { }

        public HeatingCurve(String name)
        {
            m_Name = name;
            // Name is the inherited property that the first FillDataOccurrences overload records
            // as the occurrence owner.
            Name = name;
        }

        #endregion

        #region member methods
        /// <summary>
        /// Lines are created lazily, so m_Lines stays null until the first line is added or a
        /// non-empty list is read.
        /// </summary>
        public void AddLine(HeatingCurveLine line)
        {
            if (m_Lines == null)
            {
                // The list starts with room for one line and grows as more lines are added.
                m_Lines = new List<HeatingCurveLine>(1);

            }
            m_Lines.Add(line);
        }

        /// <summary>
        /// Reports every data point the chart reads, both axes of each line point and each
        /// temperature reference that is set; null line lists, null point lists and unset
        /// references are skipped.
        /// </summary>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            // The base class reports its own data points first, so this chart's entries follow
            // them in the result.
            base.GetUsedDataPoints(result);

            if (m_Lines != null)
            {
                foreach (var line in m_Lines)
                {
                    // A line whose point list is null contributes nothing and the walk moves on to
                    // the next line.
                    if (line.Points != null)
                    {
                        foreach (var p in line.Points)
                        {
                            // Each point contributes two data points, one for X and one for Y, so
                            // a line with 3 points adds 6 entries.
                            result.AddUsedDp(p.XResource.GetReferencedProjectId(), p.XResource.GetReferencedDpId());
                            result.AddUsedDp(p.YResource.GetReferencedProjectId(), p.YResource.GetReferencedDpId());

                        }
                    }
                }
            }

            // The temperature references come after all line points, adding at most four more
            // entries.
            if (m_CurrentOutsideTemperatureReference != null)
            {
                result.AddUsedDp(m_CurrentOutsideTemperatureReference.GetReferencedProjectId(), m_CurrentOutsideTemperatureReference.GetReferencedDpId());
            }

            if (m_CurrentOutputTemperatureReference != null)
            {
                result.AddUsedDp(m_CurrentOutputTemperatureReference.GetReferencedProjectId(), m_CurrentOutputTemperatureReference.GetReferencedDpId());
            }

            if (m_OutputMaxTemperatureReference != null)
            {
                result.AddUsedDp(m_OutputMaxTemperatureReference.GetReferencedProjectId(), m_OutputMaxTemperatureReference.GetReferencedDpId());
            }

            if (m_OutputMinTemperatureReference != null)
            {
                result.AddUsedDp(m_OutputMinTemperatureReference.GetReferencedProjectId(), m_OutputMinTemperatureReference.GetReferencedDpId());
            }

        }

        /// <summary>
        /// Same walk as GetUsedDataPoints, but records the referenced property name as well as
        /// project and data point.
        /// </summary>
        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            // As in GetUsedDataPoints, the base references are recorded first.
            base.GetDpPropertyReferences(result);
            if (m_Lines != null)
            {
                foreach (var line in m_Lines)
                {
                    if (line.Points != null)
                    {
                        foreach (var p in line.Points)
                        {
                            // Each point again yields two entries, now as project, data point and
                            // referenced property name triples.
                            result.AddUsedDpProperty(p.XResource.GetReferencedProjectId(), p.XResource.GetReferencedDpId(), p.XResource.GetReferencedPropertyName());
                            result.AddUsedDpProperty(p.YResource.GetReferencedProjectId(), p.YResource.GetReferencedDpId(), p.YResource.GetReferencedPropertyName());

                        }
                    }
                }
            }

            // The four optional references follow in the same order as in GetUsedDataPoints, each
            // skipped when null.
            if (m_CurrentOutsideTemperatureReference != null)
            {
                result.AddUsedDpProperty(m_CurrentOutsideTemperatureReference.GetReferencedProjectId(), m_CurrentOutsideTemperatureReference.GetReferencedDpId(), m_CurrentOutsideTemperatureReference.GetReferencedPropertyName());
            }

            if (m_CurrentOutputTemperatureReference != null)
            {
                result.AddUsedDpProperty(m_CurrentOutputTemperatureReference.GetReferencedProjectId(), m_CurrentOutputTemperatureReference.GetReferencedDpId(), m_CurrentOutputTemperatureReference.GetReferencedPropertyName());
            }

            if (m_OutputMaxTemperatureReference != null)
            {
                result.AddUsedDpProperty(m_OutputMaxTemperatureReference.GetReferencedProjectId(), m_OutputMaxTemperatureReference.GetReferencedDpId(), m_OutputMaxTemperatureReference.GetReferencedPropertyName());
            }

            if (m_OutputMinTemperatureReference != null)
            {
                result.AddUsedDpProperty(m_OutputMinTemperatureReference.GetReferencedProjectId(), m_OutputMinTemperatureReference.GetReferencedDpId(), m_OutputMinTemperatureReference.GetReferencedPropertyName());
            }

        }
        /// <summary>
        /// Records each data point used by this chart as an occurrence owned by this control's own
        /// name and id.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            // The base records the control's own occurrences before this chart adds the
            // occurrences of its data points.
            base.FillDataOccurrences(dor);

            if (m_Lines != null)
            {
                foreach (var line in m_Lines)
                {
                    if (line.Points != null)
                    {
                        foreach (var p in line.Points)
                        {
                            // The owner recorded here is this control's own Name and Id, whereas
                            // the overload below uses the owner that SetControlIds hands back.
                            dor.AddDataOccurrence(p.XResource.GetReferencedProjectId(), p.XResource.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
                            dor.AddDataOccurrence(p.YResource.GetReferencedProjectId(), p.YResource.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
                        }
                    }
                }
            }

            // Example: two lines of three points each, with all four references set, add 2 * 3 * 2
            // + 4 = 16 occurrences in this method.
            if (m_CurrentOutsideTemperatureReference != null)
            {
                dor.AddDataOccurrence(m_CurrentOutsideTemperatureReference.GetReferencedProjectId(), m_CurrentOutsideTemperatureReference.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
            }

            if (m_CurrentOutputTemperatureReference != null)
            {
                dor.AddDataOccurrence(m_CurrentOutputTemperatureReference.GetReferencedProjectId(), m_CurrentOutputTemperatureReference.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
            }

            if (m_OutputMaxTemperatureReference != null)
            {
                dor.AddDataOccurrence(m_OutputMaxTemperatureReference.GetReferencedProjectId(), m_OutputMaxTemperatureReference.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
            }

            if (m_OutputMinTemperatureReference != null)
            {
                dor.AddDataOccurrence(m_OutputMinTemperatureReference.GetReferencedProjectId(), m_OutputMinTemperatureReference.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
            }

        }


        /// <summary>
        /// Variant used when the chart sits inside a parent; SetControlIds may replace the name and
        /// id, and every occurrence below is recorded under whatever they hold afterwards.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            // This must run before the base call and the loops, because they all use the possibly
            // updated owner name and id.
            SetControlIds(ref lastParentControlName, ref lastParentControlId);

            // The base class records its own occurrences under the same owner name and id as the
            // loops below.
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);

            if (m_Lines != null)
            {
                foreach (var line in m_Lines)
                {
                    if (line.Points != null)
                    {
                        foreach (var p in line.Points)
                        {
                            // Every occurrence in this overload is attributed to
                            // lastParentControlName and lastParentControlId rather than to
                            // this.Name and this.Id.
                            dor.AddDataOccurrence(p.XResource.GetReferencedProjectId(), p.XResource.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
                            dor.AddDataOccurrence(p.YResource.GetReferencedProjectId(), p.YResource.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
                        }
                    }
                }
            }

            if (m_CurrentOutsideTemperatureReference != null)
            {
                dor.AddDataOccurrence(m_CurrentOutsideTemperatureReference.GetReferencedProjectId(), m_CurrentOutsideTemperatureReference.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
            }

            if (m_CurrentOutputTemperatureReference != null)
            {
                dor.AddDataOccurrence(m_CurrentOutputTemperatureReference.GetReferencedProjectId(), m_CurrentOutputTemperatureReference.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
            }

            if (m_OutputMaxTemperatureReference != null)
            {
                dor.AddDataOccurrence(m_OutputMaxTemperatureReference.GetReferencedProjectId(), m_OutputMaxTemperatureReference.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
            }

            if (m_OutputMinTemperatureReference != null)
            {
                dor.AddDataOccurrence(m_OutputMinTemperatureReference.GetReferencedProjectId(), m_OutputMinTemperatureReference.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
            }
        }

        #endregion

        #region Implementation of IRalrovoSerializable

        public override string DefaultName
        {
            get { return "heatingCurve"; }
        }

        /// <summary>
        /// Missing elements fall back to the same defaults WriteTo omits, so a round trip keeps
        /// values: axis limits default to 0, background to white, grid, zero-grid and legend
        /// colours to black.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            // Base state is read first, mirroring WriteTo, which writes it first.
            base.ReadFrom(reader);

            // Each element is looked up by namespace and local name, and the last argument is what
            // the field gets when the element is absent.
            m_MinX = reader.ReadValueAsElement<int>("http://dev.scada.example/scada/schemas", "minx", 0);
            m_MaxX = reader.ReadValueAsElement<int>("http://dev.scada.example/scada/schemas", "maxx", 0);
            m_MinY = reader.ReadValueAsElement<int>("http://dev.scada.example/scada/schemas", "miny", 0);
            m_MaxY = reader.ReadValueAsElement<int>("http://dev.scada.example/scada/schemas", "maxy", 0);

            // The background falls back to white and the other three colours to black; these must
            // match the defaults passed in WriteTo.
            m_BackgroundColor = reader.ReadValueAsElement<String>("http://dev.scada.example/scada/schemas", "bc", ColorHelper.WhiteColor);
            m_GridColor = reader.ReadValueAsElement<String>("http://dev.scada.example/scada/schemas", "gc", ColorHelper.BlackColor);
            m_ZeroGridColor = reader.ReadValueAsElement<String>("http://dev.scada.example/scada/schemas", "zgc", ColorHelper.BlackColor);
            m_LegendColor = reader.ReadValueAsElement<String>("http://dev.scada.example/scada/schemas", "lc", ColorHelper.BlackColor);

            // References are read without a default; the walkers skip any reference that ends up
            // null.
            m_CurrentOutsideTemperatureReference = reader.ReadObject<ResourceReference>("http://dev.scada.example/scada/schemas", "outside");
            m_CurrentOutputTemperatureReference = reader.ReadObject<ResourceReference>("http://dev.scada.example/scada/schemas", "output");
            m_OutputMaxTemperatureReference = reader.ReadObject<ResourceReference>("http://dev.scada.example/scada/schemas", "outmax");
            m_OutputMinTemperatureReference = reader.ReadObject<ResourceReference>("http://dev.scada.example/scada/schemas", "outmin");
            
            // The list elements are named by LineGadgetId, which must match the name WriteTo uses
            // for them.
            m_Lines = (List<HeatingCurveLine>) reader.ReadListOfObjects<HeatingCurveLine>("http://dev.scada.example/scada/schemas", "lines", LineGadgetId);
        }

        /// <summary>
        /// Element names here must stay identical to those in ReadFrom, or saved schemas lose their
        /// values when loaded again.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            // Base state is written before this control's own elements, the same order ReadFrom
            // reads them in.
            base.WriteTo(writer);

            // The last argument is the default for the element; it has to equal the fallback that
            // ReadFrom uses for the same name.
            writer.WriteValueAsElement<int>("http://dev.scada.example/scada/schemas", "minx", m_MinX, 0);
            writer.WriteValueAsElement<int>("http://dev.scada.example/scada/schemas", "maxx", m_MaxX, 0);
            writer.WriteValueAsElement<int>("http://dev.scada.example/scada/schemas", "miny", m_MinY, 0);
            writer.WriteValueAsElement<int>("http://dev.scada.example/scada/schemas", "maxy", m_MaxY, 0);
            writer.WriteValueAsElement<string>("http://dev.scada.example/scada/schemas", "bc", m_BackgroundColor, ColorHelper.WhiteColor);
            writer.WriteValueAsElement<string>("http://dev.scada.example/scada/schemas", "gc", m_GridColor, ColorHelper.BlackColor);
            writer.WriteValueAsElement<string>("http://dev.scada.example/scada/schemas", "zgc", m_ZeroGridColor, ColorHelper.BlackColor);
            writer.WriteValueAsElement<string>("http://dev.scada.example/scada/schemas", "lc", m_LegendColor, ColorHelper.BlackColor);

            // All four references are passed to the writer whether they are set or not.
            writer.WriteObject("http://dev.scada.example/scada/schemas", "outside", m_CurrentOutsideTemperatureReference);
            writer.WriteObject("http://dev.scada.example/scada/schemas", "output", m_CurrentOutputTemperatureReference);
            writer.WriteObject("http://dev.scada.example/scada/schemas", "outmax", m_OutputMaxTemperatureReference);
            writer.WriteObject("http://dev.scada.example/scada/schemas", "outmin", m_OutputMinTemperatureReference);
           

            // An empty or null line list is not written at all, so after loading it may come back
            // in a different form than it was saved in.
            if (m_Lines != null && m_Lines.Count > 0)
            {
                writer.WriteListOfObjects<HeatingCurveLine>("http://dev.scada.example/scada/schemas", "lines", LineGadgetId, m_Lines);
            }
        }
        #endregion
    }
}
