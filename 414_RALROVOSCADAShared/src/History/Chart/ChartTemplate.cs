/*
 * Defines a chart template that carries an id, a name, display options, common settings, a list of
 * series and two version markers, all in the chart-file namespace. ReadFrom and WriteTo handle the
 * same attributes and child objects in the same order, and each nested object reads and writes its
 * own content. ChartTemplateOptions holds the display options for each template and fills defaults
 * for any attribute missing from the file.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.History.Chart.Settings;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Shared.History.Chart
{
    [SerializationGuid("A8A1A658-E48F-47BF-8058-BACC79A9F869")]
    public class ChartTemplate : IRalrovoSerializable, IDataVersion
    {
        #region public interface
        
        /// <summary>
        /// Read from the id attribute; an absent id leaves Guid.Empty, and nothing here checks for
        /// it.
        /// </summary>
        private Guid m_Id;

        private string m_Name;

        /// <summary>
        /// Options, common settings and series are set only by ReadFrom, so on a new instance they
        /// stay null until it runs.
        /// </summary>
        private ChartTemplateOptions m_Options;

        private CommonSettings m_CommonSettings;

        private Series m_Series;

        private string m_DataVersion;
        /// <summary>
        /// Zero when the templateVersion attribute is absent; WriteTo passes 0 as the matching
        /// default.
        /// </summary>
        private int m_TemplateVersion;
        
        /// <summary>
        /// Id, Name and DataVersion are the only template members that can be set; ReadFrom
        /// overwrites each of them with the file's values.
        /// </summary>
        public Guid Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string DefaultName
        {
            get { return "chartTemplate"; }
        }

        public ChartTemplateOptions Options
        {
            get { return m_Options; }
        }

        public CommonSettings CommonSettings 
        {
            get { return m_CommonSettings; }
        }

        public Series Series
        {
            get { return m_Series; }
        }

        public string DataVersion
        {
            get { return m_DataVersion; }
            set { m_DataVersion = value; }
        }

        public int TemplateVersion
        {
            get { return m_TemplateVersion; }
        }

        #endregion

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            m_Id = reader.ReadValueAsAttribute<Guid>(ProjectCharts.ChartFileXmlNamespace, "id", Guid.Empty);
            // The name is interned, and a missing name reads as an empty string rather than null.
            m_Name = reader.ReadValueAsAttribute<string>(ProjectCharts.ChartFileXmlNamespace, "name", "").InternSafe();
            // Nested objects are read in the same order WriteTo writes them: options,
            // commonSettings, series.
            m_Options = reader.ReadObject<ChartTemplateOptions>(ProjectCharts.ChartFileXmlNamespace, "options");
            m_CommonSettings = reader.ReadObject<CommonSettings>(ProjectCharts.ChartFileXmlNamespace, "commonSettings");
            m_Series = reader.ReadObject<Series>(ProjectCharts.ChartFileXmlNamespace, "series");
            m_DataVersion = reader.ReadValueAsAttribute<string>(ProjectCharts.ChartFileXmlNamespace, "dataVersion", string.Empty);
            m_TemplateVersion = reader.ReadValueAsAttribute<int>(ProjectCharts.ChartFileXmlNamespace, "templateVersion", 0);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "id", m_Id);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "name", m_Name);
            writer.WriteObject(ProjectCharts.ChartFileXmlNamespace, "options", m_Options);
            writer.WriteObject(ProjectCharts.ChartFileXmlNamespace, "commonSettings", m_CommonSettings);
            writer.WriteObject(ProjectCharts.ChartFileXmlNamespace, "series", m_Series);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "dataVersion", m_DataVersion);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "templateVersion", m_TemplateVersion, 0);
        }
    }

    [SerializationGuid("4D511274-9A3B-4428-BEE3-11C5673C1F91")]
    public class ChartTemplateOptions : IRalrovoSerializable
    {
        /// <summary>
        /// Stored in showMode; Mixed is the value taken when the attribute is absent.
        /// </summary>
        public enum ChartShowMode
        {
            Mixed,
            Separate
        }
        /// <summary>
        /// The defaults differ: a new ChartTemplateOptions holds OneLine (the zero member), while
        /// ReadFrom falls back to AllLines when tooltipType is absent.
        /// </summary>
        public enum ChartTooltipType
        {
            OneLine,
            AllLines
        }

        /// <summary>
        /// All options except Duration have only getters, so ReadFrom is the only way they get a
        /// value; before it runs, the strings are null.
        /// </summary>
        private string m_BackgroundColor;
        private string m_FontFamily;
        private TimeSpan m_Duration;
        private ChartShowMode m_ShowMode;
        private ChartTooltipType m_TooltipType;

        public string DefaultName
        {
            get    { return "options";}
        }

        public string BackgroundColor
        {
            get{return m_BackgroundColor;}
        }

        public string FontFamily
        {
            get{return m_FontFamily;}
        }

        /// <summary>
        /// A new instance has a duration of TimeSpan.Zero; a read without the duration attribute
        /// gives seven days.
        /// </summary>
        public TimeSpan Duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }

        public ChartShowMode ShowMode
        {
            get { return m_ShowMode; }
        }

        public ChartTooltipType TooltipType
        {
            get { return m_TooltipType; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Missing attributes fall back to a white background, the fontFamily default string,
            // seven days, Mixed and AllLines.
            m_BackgroundColor = reader.ReadValueAsAttribute<string>(ProjectCharts.ChartFileXmlNamespace,"backgroundColor","#FFFFFF");
            m_FontFamily = reader.ReadValueAsAttribute<string>(ProjectCharts.ChartFileXmlNamespace, "fontFamily", "#GLOBAL USER INTERFACE");
            m_Duration = reader.ReadValueAsAttribute<TimeSpan>(ProjectCharts.ChartFileXmlNamespace, "duration", TimeSpan.FromDays(7));
            m_ShowMode = reader.ReadValueAsAttribute<ChartShowMode>(ProjectCharts.ChartFileXmlNamespace, "showMode", ChartShowMode.Mixed);
            m_TooltipType = reader.ReadValueAsAttribute<ChartTooltipType>(ProjectCharts.ChartFileXmlNamespace, "tooltipType", ChartTooltipType.AllLines);
        }
        /// <summary>
        /// The attribute names match those ReadFrom reads, so a written options node reads back
        /// with the same values.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "backgroundColor", m_BackgroundColor);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "fontFamily", m_FontFamily);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "duration",m_Duration);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "showMode", m_ShowMode);
            writer.WriteValueAsAttribute(ProjectCharts.ChartFileXmlNamespace, "tooltipType", m_TooltipType);
        }
    }
}
