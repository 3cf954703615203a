using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text
{
    /// <summary>
    /// Pairs a text gadget type with the exporter type that turns it into HMI menu data;
    /// <see cref="TextGadgetExport.TextGadgetExportManager"/> imports them and creates the exporter
    /// with the menu entry and the export handler.
    /// </summary>
    public class TextGadgetExportRegistration
    {
        public TextGadgetExportRegistration(Type exporterType, Type gadgetType)
        {
            ExporterType = exporterType;
            GadgetType = gadgetType;
        }

        public Type ExporterType { get; }

        public Type GadgetType { get; }
    }
}
