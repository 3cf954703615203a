using System;
using System.Collections.Generic;
using RALROVO.SCADA.Modules.Schemas.History;
using RALROVO.SCADA.Shared.Common;
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.History.Chart;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Control pro zobrazeni historickych dat v grafu. Zobrazuje zaroven data na zaklade zaznamenu od nejakeho casu (prevzato z grafu v RALROVO)
    /// </summary>
    [SerializationGuid("1D1BBA8A-1E7A-42DE-A269-D954C5FBCE85")]
    public class PQGraphHistory : Control
    {
        /// <summary>
        /// Chart type. It decides whether QhParams is read by the data point scans and whether it
        /// is written out on save.
        /// </summary>
        GraphKind m_Kind;

        /// <summary>
        /// Kolik sekund se bude hcges zpetne oriznuti od aktualniho casu
        /// </summary>
        long m_TimeRange;

        /// <summary>
        /// Kolekce hodnot a budou nasledny kresleny v grafu
        /// </summary>
        List<PQGraphLine> m_Lines;
        
        /// <summary>
        /// specificke vlastnosti pro QuaterHourMaxGraph
        /// </summary>
        GraphQhParams m_QhParams = null;

        /// <summary>
        /// Zobrazovat-li legendu
        /// </summary>
        bool m_ShowLegend;

        /// <summary>
        /// Musi se pro offline prohlizeci zaserializovat cela sablona cele sablony
        /// </summary>
        ChartTemplate m_Template;

        /// <summary>
        /// Pokud je graf navazany na sablonu tak sem se zapisuje jeji Uri - kvuli pozdejsimu zjisteni jestli se sablona zmenila anebo je graf se sablonou ulozen
        /// </summary>
        System.Uri m_SourceTemplate;

        /// <summary>
        /// Nazev vlastnosti kterou chceme zobrazit pro aktualne zvolenou skupinu. Typicky Output nebo Source
        /// </summary>
        String m_PropertyName;

        /// <summary>
        /// Pozadovany rozsah grafu
        /// </summary>
        PQGraphRange m_Range;

        /// <summary>
        /// Typ grafu
        /// </summary>
        public GraphKind Kind
        {
            get { return m_Kind; }
            set { m_Kind = value; }
        }

        /// <summary>
        /// Kolik sekund se bude hcges zpetne oriznuti od aktuálniho casu
        /// </summary>
        public long TimeRange
        {
            get { return m_TimeRange; }
            set { m_TimeRange = value; }
        }

        /// <summary>
        /// Kolekce hodnot
        /// </summary>
        public List<PQGraphLine> Lines
        {
            get { return m_Lines; }
        }

        /// <summary>
        /// parametry nutne pro GraphKind.QuarterHourMaxGraph
        /// </summary>
        public GraphQhParams QhParams
        {
            get { return m_QhParams; }
            set { m_QhParams = value; }
        }

        /// <summary>
        /// Zobrazovat-li legendu
        /// </summary>
        public bool ShowLegend
        {
            get { return m_ShowLegend; }
            set { m_ShowLegend = value; }
        }

        /// <summary>
        /// Musi se pro offline prohlizeci zaserializovat cela sablona cele sablony
        /// </summary>
        public ChartTemplate Template
        {
            get { return m_Template; }
            set { m_Template = value; }
        }

        /// <summary>
        /// Pokud je graf navazany na sablonu tak sem se zapisuje jeji Uri - kvuli pozdejsimu zjisteni jestli se sablona zmenila anebo je graf se sablonou ulozen
        /// </summary>
        public System.Uri SourceTemplate
        {
            get { return m_SourceTemplate; }
            set { m_SourceTemplate = value; }
        }

        /// <summary>
        /// Nazev vlastnosti kterou chceme zobrazit pro aktualne zvolenou skupinu. Typicky Output nebo Source
        /// </summary>
        public String PropertyName
        {
            get { return m_PropertyName; }
            set { m_PropertyName = value; }
        }
    
        /// <summary>
        /// Volitelny rozsah grafu
        /// </summary>
        public PQGraphRange Range
        {
            get { return m_Range; }
            set { m_Range = value; }
        }

        /// <summary>
        /// pouze kvuli serializaci
        /// </summary>
        public PQGraphHistory() : this(GraphKind.TimeGraph, 0)
        {
        }

        /// <summary>
        /// Lines stays null until the first AddLine call, so every reader of m_Lines checks for
        /// null first.
        /// </summary>
        public PQGraphHistory(GraphKind kind, long timeRange)
        {
            this.Kind = kind;
            this.TimeRange = timeRange;
        }

        /// <summary>
        /// The list is created lazily with capacity 1, so a graph with no lines keeps a null list
        /// and writes no lines element.
        /// </summary>
        public void AddLine(PQGraphLine line)
        {
            if (m_Lines == null)
                m_Lines = new List<PQGraphLine>(1);

            m_Lines.Add(line);
        }


        #region DataPointy a DataPropertyReference 

        /// <summary>
        /// Reports every data point this graph shows: each line, each series of the template and,
        /// for a quarter-hour graph, each QhParams reference that is set. The same point may be
        /// added more than once.
        /// </summary>
        public override void GetUsedDataPoints(RALROVO.SCADA.Shared.Common.GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);

            if (m_Lines != null)
            {
                foreach (PQGraphLine line in m_Lines)
                {
                    // A line whose Resource is null throws here. A Resource with an empty or
                    // non-scada Uri adds Guid.Empty for both ids.
                    result.AddUsedDp(line.Resource.GetReferencedProjectId(), line.Resource.GetReferencedDpId());
                }
            }

            // The template is checked link by link because Series or SeriesList may each be
            // missing after a load.
            if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
            {
                for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
                {
                    result.AddUsedDp(m_Template.Series.SeriesList[i].ProjectId, m_Template.Series.SeriesList[i].DpId);
                }
            }

            // QhParams is dereferenced without a null check. A quarter-hour graph whose loaded
            // file has no qh element throws here, because ReadFrom takes qh as it comes.
            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                // Each quarter-hour input is optional, so only the references that are set get
                // reported.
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
                    result.AddUsedDp(m_QhParams.QhIntLengthDp.GetReferencedProjectId(), m_QhParams.QhIntLengthDp.GetReferencedDpId());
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
        /// Same three sources as GetUsedDataPoints, but it records the property as well as the data
        /// point, and the order of the sources matches that method.
        /// </summary>
        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            base.GetDpPropertyReferences(result);

            if (m_Lines != null)
            {
                foreach (PQGraphLine line in m_Lines)
                {
                    // For a line that points to a whole data point instead of a property,
                    // GetReferencedPropertyName returns an empty string, and that empty name is
                    // what gets recorded.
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

            // The quarter-hour inputs are always recorded under the "Output" property, whatever
            // property their reference names.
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
                    result.AddUsedDpProperty(m_QhParams.QhIntLengthDp.GetReferencedProjectId(), m_QhParams.QhIntLengthDp.GetReferencedDpId(), "Output");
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


        #endregion

        #region DataOccurrences


        #region DataOccurrences

        /// <summary>
        /// vola se pri vykreslovani stromu, pokud gadget uz zavedl nebo se ma aktualizovat strom, tak se gadget nenavstivi a takto nezkontroluje kde se da na jeho misto conrol gadget uz navstivil
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            // This overload records occurrences under this control's own name and id.
            base.FillDataOccurrences(dor);

            if (m_Lines != null)
            {
                foreach (PQGraphLine line in m_Lines)
                {
                    // Only the data point id is recorded here. The project id is dropped, so equal
                    // data point ids from different projects are not told apart.
                    dor.AddDataOccurrence(line.Resource.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
                }
            }

            if (m_Template != null && m_Template.Series != null && m_Template.Series.SeriesList != null)
            {
                for (int i = 0; i < m_Template.Series.SeriesList.Count; i++)
                {
                    dor.AddDataOccurrence(m_Template.Series.SeriesList[i].DpId, OccurrenceDataType.DataPoint, this.Name, this.Id);
                }
            }

            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                if (m_QhParams.QhActLoadDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhActLoadDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
                }

                if (m_QhParams.QhDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
                }

                if (m_QhParams.QhIntLengthDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhIntLengthDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
                }

                if (m_QhParams.QhReqdDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhReqdDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
                }

                if (m_QhParams.QhTimerDp != null)
                {
                    dor.AddDataOccurrence(m_QhParams.QhTimerDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, this.Name, this.Id);
                }
            }
        }

 

        /// <summary>
        /// vola se pri vykreslovani stromu, pokud gadget uz zavedl nebo se ma aktualizovat strom, tak se gadget nenavstivi a takto nezkontroluje kde se da na jeho misto conrol gadget uz navstivil
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            // Must run before the base call and the loop, because it may replace the parent name
            // and id by ref, and every occurrence below is recorded under the replaced values.
            SetControlIds(ref lastParentControlName, ref lastParentControlId);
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

            // QhParams is dereferenced without a null check here too, as in GetUsedDataPoints.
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
                    dor.AddDataOccurrence(m_QhParams.QhIntLengthDp.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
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

        #endregion


        #endregion

        #region IRalrovoSerializable Members

        public override string DefaultName
        {
            get { return "PQGraphHistory"; }
        }

        /// <summary>
        /// The elements are read by name with defaults, so an older file that lacks a newer element
        /// still loads. Missing k gives TimeGraph, missing tr gives 0, missing sl gives true.
        /// </summary>
        public override void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
        {
            base.ReadFrom(reader);

            this.Kind = reader.ReadValueAsElement<GraphKind>("http://dev.example/scada/schemas", "k", GraphKind.TimeGraph);
            this.TimeRange = reader.ReadValueAsElement<long>("http://dev.example/scada/schemas", "tr", 0);
            this.ShowLegend = reader.ReadValueAsElement<bool>("http://dev.example/scada/schemas", "sl", true);

            // Null when the file has no qh element, and WriteTo writes one only for quarter-hour
            // graphs. The Kind is not checked against it here.
            m_QhParams = reader.ReadObject<GraphQhParams>("http://dev.example/scada/schemas", "qh");
            // When lines were not saved, which happens when a template was present or the list was
            // empty, m_Lines depends on what ReadListOfObjects returns for a missing element. The
            // cast requires that result to be a List.
            m_Lines = (List<PQGraphLine>)reader.ReadListOfObjects<PQGraphLine>("http://dev.example/scada/schemas", "lines", LineGadgetId);           
            m_Template = reader.ReadObject<ChartTemplate>("http://dev.example/scada/schemas", "template");
            // A missing source element leaves SourceTemplate null. WriteTo skips the element in
            // that case, so the round trip keeps it the same.
            m_SourceTemplate = reader.ReadValueAsElement<System.Uri>("http://dev.example/scada/schemas", "source", null);
            m_PropertyName = reader.ReadValueAsElement<string>("http://dev.example/scada/schemas", "propertyName", string.Empty);
            m_Range = reader.ReadObject<PQGraphRange>("http://dev.example/scada/schemas", "range");           
        }

        /// <summary>
        /// Each written element name must match what ReadFrom reads: k, tr, sl, qh, range, lines,
        /// template, source and propertyName.
        /// </summary>
        public override void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
        {
            base.WriteTo(writer);

            // The last argument is the default, and it matches the default used in ReadFrom, so an
            // unchanged value can round-trip without loss.
            writer.WriteValueAsElement<GraphKind>("http://dev.example/scada/schemas", "k", this.Kind, GraphKind.TimeGraph);
            writer.WriteValueAsElement<long>("http://dev.example/scada/schemas", "tr", this.TimeRange, 0);
            writer.WriteValueAsElement<bool>("http://dev.example/scada/schemas", "sl", this.ShowLegend, true);

            // qh is saved only for a quarter-hour graph. Switching Kind away from that graph and
            // saving drops QhParams from the file.
            if (m_Kind == GraphKind.QuarterHourMaxGraph)
            {
                writer.WriteObject<IRalrovoSerializable>("http://dev.example/scada/schemas", "qh", m_QhParams);
            }

            writer.WriteObject<IRalrovoSerializable>("http://dev.example/scada/schemas", "range", m_Range);

            //pokud je graf navazany na sablonu tak neukladam jeho vlastni atributy vypoctu
            if (m_Lines != null && m_Lines.Count > 0 && m_Template == null)
            {
                // Lines are saved only when there is no template. When a template is set, the
                // lines kept in memory are lost on the next save and load, and the template series
                // take their place.
                writer.WriteListOfObjects<PQGraphLine>("http://dev.example/scada/schemas", "lines", LineGadgetId, m_Lines);
            }

            //pokud jsou lines i template tak jsou predefinovane ty v template - v template je vypocet anotaci i atributu volitelnych v grafu v modu detail
            if (m_Template != null)
            {
                writer.WriteObject<IRalrovoSerializable>("http://dev.example/scada/schemas", "template", m_Template);
            }

            if (m_SourceTemplate != null)
            {
                writer.WriteValueAsElement<System.Uri>("http://dev.example/scada/schemas", "source", m_SourceTemplate);
            }

            writer.WriteValueAsElement<string>("http://dev.example/scada/schemas", "propertyName", m_PropertyName);
        }

        #endregion
    }

}
