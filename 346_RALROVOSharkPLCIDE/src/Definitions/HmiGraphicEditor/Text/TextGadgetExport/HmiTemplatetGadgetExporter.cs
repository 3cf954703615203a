/*
 * Exports a template entry exactly as StaticTextGadgetExporter does, passing the entry and handler
 * straight to that constructor and adding nothing.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport 
{
    //---------------------------------------------------------------------------
    public class HmiTemplatetGadgetExporter : StaticTextGadgetExporter
    {
        public HmiTemplatetGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler) : base(entry, exportHandler)
        {
        }
    }
}
