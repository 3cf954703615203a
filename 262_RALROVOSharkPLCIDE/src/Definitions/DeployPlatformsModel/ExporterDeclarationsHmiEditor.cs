/*
 * Declares two exporters for the LCD platform. Each one wraps a different text template exporter
 * definition, and both use the same resolver to find the template assigned to an item.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Deklarace exportérů textových šablon pro platformu LCD.
    /// </summary>
    public static class ExporterDeclarationsHmiEditor
    {
        /// <summary>
        /// Delegates to TextMenuProperties, so both wrappers resolve the assigned template and its
        /// paired string in the same way.
        /// </summary>
        private static Tuple<HmiTextTemplate, string> GetAssignedTemplate(Item arg) => TextMenuProperties.GetAssignedTemplate(arg);

        [DeployPlatformExporter(DeployPlatformsHmiEditor.LCDPlatformKey, "terminaltext")]
        public static IDeployPlatformExporter TerminalExporter = new TextTemplateExporterWrapper(HmiTextTemplateExporterDefinitions.HmiTextTerminalExporter, GetAssignedTemplate);
        /// <summary>
        /// Uses the same platform key as TerminalExporter; only the tag and the wrapped exporter
        /// definition differ.
        /// </summary>
        [DeployPlatformExporter(DeployPlatformsHmiEditor.LCDPlatformKey, "plctext")]
        public static IDeployPlatformExporter PlcExporter = new TextTemplateExporterWrapper(HmiTextTemplateExporterDefinitions.HmiTextXmlExporter, GetAssignedTemplate);
    }
}
