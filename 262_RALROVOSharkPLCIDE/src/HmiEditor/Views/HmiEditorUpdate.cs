/*
 * An immutable snapshot for the preview: the selected entry plus the controller's LCD warning
 * length and row count, read through HmiTextTemplateManager when it is built. The template and
 * hadChange arguments are not stored.
 */
namespace RALROVO.SharkPLC.IDE.HmiEditor.Views
{
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using System;

    public class HmiEditorUpdate
    {
        public int WarningLength { get; private set; }

        public int RowCount { get; private set; }

        public HmiTextMenuEntry SelectedEntry { get; private set; }

        public HmiEditorUpdate(HmiTextMenuEntry selectedEntry, ItemReference controller, HmiTextTemplate template, bool hadChange = false)
        {
            int numChars, warningLength;
            HmiTextTemplateManager.GetLcdLengths(controller, out numChars, out warningLength);
            this.WarningLength = Math.Max(0, warningLength); //ensure no negative showing
            this.RowCount = Math.Max(1, HmiTextTemplateManager.GetLcdRowCount(controller)); //ensure at least 1 row
            // A null selection is kept as is, and _UpdatePreview then leaves the rows unchanged.
            this.SelectedEntry = selectedEntry;
        }
    }
}
