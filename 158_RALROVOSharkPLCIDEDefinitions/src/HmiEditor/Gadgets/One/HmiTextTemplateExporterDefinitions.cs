/*
 * Registers a TextSetterLcdMenuExportPart through MEF as the export part for TextSetterGadget
 * under the "HmiEditor.TextTemplate.XmlExporter" key.
 */
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.Gadgets.One
{    
    public static class HmiTextTemplateExporterDefinitions
    {
        [Export(typeof(IHmiTemplateExportPart))]
        [HmiTemplateExporterPartMetadata("HmiEditor.TextTemplate.XmlExporter", typeof(TextSetterGadget))]
        private static readonly IHmiTemplateExportPart HmiTextXmlExporter_TextSetterPart = new TextSetterLcdMenuExportPart();
    }
}
