/*
 * Models the series list of a chart template, where each series names a project, a data point id,
 * a property name, a chart type, a duration and optional settings. Series reads and writes its
 * list as serie child nodes. Each Serie reads its attributes and then a settings object that is
 * written and read as an abstract object. SerieSettings is the abstract base that concrete
 * settings types derive from to take part in that abstract read and write.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.History.Chart
{
    [SerializationGuid("8993BD2C-4DEC-4370-B2E9-48AE0445AD21")]
    public class Serie : IRalrovoSerializable
    {
        /// <summary>
        /// All Serie members are read-only and only ReadFrom gives them values, so a new Serie
        /// holds a zero id, null strings and Guid.Empty ids.
        /// </summary>
        private int m_Id;

        private string m_Name;

        private Guid m_ProjectId;

        private Guid m_DpId;

        private string m_PropertyName;

        private ChartType m_Type;

        private TimeSpan m_Duration;

        private SerieSettings m_Settings;

        public int Id
        {
            get
            {
                return m_Id;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public Guid ProjectId
        {
            get
            {
                return m_ProjectId;
            }
        }

        public Guid DpId
        {
            get
            {
                return m_DpId;
            }
        }

        public string PropertyName
        {
            get
            {
                return m_PropertyName;
            }
        }

        public ChartType Type
        {
            get
            {
                return m_Type;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return m_Duration;
            }
        }

        public SerieSettings Settings
        {
            get
            {
                return m_Settings;
            }
        }

        public string DefaultName => "serie";

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void ReadFrom(IReader reader)
        {
            m_Id = reader.ReadValueAsAttribute<int>(ProjectCharts.ChartFileXmlNamespace, "id", 0);
            // The name and the property name are interned and fall back to an empty string, not
            // null.
            m_Name = reader.ReadValueAsAttribute<string>(ProjectCharts.ChartFileXmlNamespace, "name", "").InternSafe();
            m_ProjectId = reader.ReadValueAsAttribute<Guid>(ProjectCharts.ChartFileXmlNamespace, "projectId", Guid.Empty);
            m_DpId = reader.ReadValueAsAttribute<Guid>(ProjectCharts.ChartFileXmlNamespace, "dpId", Guid.Empty);
            m_PropertyName = reader.ReadValueAsAttribute<string>(ProjectCharts.ChartFileXmlNamespace, "propertyName", "").InternSafe();
            m_Type = reader.ReadValueAsAttribute<ChartType>(ProjectCharts.ChartFileXmlNamespace, "chartType", ChartType.Line);
            // A missing duration reads as seven days; the chartType fallback is ChartType.Line.
            m_Duration = reader.ReadValueAsAttribute<TimeSpan>(ProjectCharts.ChartFileXmlNamespace, "duration", TimeSpan.FromDays(7));

            var settings = reader.ReadAbstractObject(ProjectCharts.ChartFileXmlNamespace, "settings");

            // Only a SerieSettings result is kept; null or any other type leaves m_Settings as it
            // was, which is null on a fresh instance.
            if(settings != null && settings is SerieSettings)
            {
                m_Settings = settings as SerieSettings;
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "id", m_Id);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "name", m_Name);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "projectId", m_ProjectId);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "dpId", m_DpId);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "propertyName", m_PropertyName);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "chartType", m_Type);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "duration", m_Duration);
            // Paired with ReadAbstractObject in ReadFrom under the same settings name.
            writer.WriteAbstractObject(ProjectCharts.ChartFileXmlNamespace, "settings", m_Settings);
        }
    }

    [SerializationGuid("1392999F-4EB5-4E6F-9F11-838ED79B40BF")]
    public class Series : IRalrovoSerializable
    {
        private List<Serie> m_SeriesList;

        public List<Serie>SeriesList
        {
            get { return m_SeriesList; }
        }

        public string DefaultName => "series";

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // The cast needs the reader to return a List<Serie>; a null result passes the cast and
            // leaves SeriesList null.
            m_SeriesList = (List<Serie>)reader.ReadListOfObjects<Serie>(ProjectCharts.ChartFileXmlNamespace, "seriesList", "serie");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects(ProjectCharts.ChartFileXmlNamespace, "seriesList", "serie", m_SeriesList);
        }
    }

    /// <summary>
    /// Derived settings supply DefaultName and override ReadFrom and WriteTo; the base versions
    /// read and write nothing.
    /// </summary>
    public abstract class SerieSettings : IRalrovoSerializable
    {
        public abstract string DefaultName { get; }

        /// <summary>
        /// Uses the runtime type, so the derived class's SerializationGuid gives the id.
        /// </summary>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public virtual void ReadFrom(IReader reader) { }

        public virtual void WriteTo(IWriter writer) { }
    }
}
