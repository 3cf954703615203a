namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport
{
    /// <summary>
    /// What the text gadget exporters ask of the page being exported: its texts in the export
    /// language and normalized for the display.
    /// </summary>
    public interface ITextGadgetExportHandler
    {
        string GetLanguagedText(string text);

        string NormalizeString(string text);
    }
}
