/*
 * Holds four on/off HMI feature flags that persist through the RALROVO serialization framework,
 * which finds the class by its serialization GUID. ReadFrom and WriteTo each handle the flags as
 * child elements in the shared HMI namespace, and HmiSettings nests this object under its own
 * element.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel
{
    [SerializationGuid("BC2EFE65-E56D-439D-B52E-EA3C3080F1BD")]
    public class HmiCapabilities : IRalrovoSerializable
    {
        /// <summary>
        /// This namespace string is repeated in HmiHandlers and HmiSettings, and all three must
        /// match so the nested elements resolve in one document.
        /// </summary>
        private const string XML_NAMESPACE = "http://dev.example/shark-hmi";
        private const string XML_ATTRIBUTE_ChartView = "chartView";
        private const string XML_ATTRIBUTE_LogView = "logView";
        private const string XML_ATTRIBUTE_AlarmView = "alarmView";
        private const string XML_ATTRIBUTE_SystemConfiguration = "systemConfiguration";

        public bool LogView { get; set; }

        public bool AlarmView { get; set; }

        public bool ChartView { get; set; }

        public bool SystemConfiguration { get; set; }

        #region IRalrovoSerializable members

        public string DefaultName { get { return "capabilities"; } }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        public void ReadFrom(IReader reader)
        {
            // Each flag falls back to false when its element is absent, so an older file without a
            // flag reads as disabled.
            this.LogView = reader.ReadValueAsElement(XML_NAMESPACE, XML_ATTRIBUTE_LogView, false);
            this.AlarmView = reader.ReadValueAsElement(XML_NAMESPACE, XML_ATTRIBUTE_AlarmView, false);
            this.ChartView = reader.ReadValueAsElement(XML_NAMESPACE, XML_ATTRIBUTE_ChartView, false);
            this.SystemConfiguration = reader.ReadValueAsElement(XML_NAMESPACE, XML_ATTRIBUTE_SystemConfiguration, false);
        }

        /// <summary>
        /// Writes the same four elements in the same order that ReadFrom reads them, so the written
        /// output can be read back unchanged.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement(XML_NAMESPACE, XML_ATTRIBUTE_LogView, this.LogView);
            writer.WriteValueAsElement(XML_NAMESPACE, XML_ATTRIBUTE_AlarmView, this.AlarmView);
            writer.WriteValueAsElement(XML_NAMESPACE, XML_ATTRIBUTE_ChartView, this.ChartView);
            writer.WriteValueAsElement(XML_NAMESPACE, XML_ATTRIBUTE_SystemConfiguration, this.SystemConfiguration);
        }

        #endregion
    }
}
