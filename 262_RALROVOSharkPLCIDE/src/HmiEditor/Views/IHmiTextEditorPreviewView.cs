using System.Windows;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Views
{
    /// <summary>
    /// This interface defines the Preview view to be displayed
    /// in the preview window for the text editor
    /// </summary>
    public interface IHmiTextEditorPreviewView
    {
        /// <summary>
        /// Gets the text of the FORMATTING_STRING_LCD field.
        /// This string is used to compute whether we have enough space of the LCD screen
        /// to display this pattern.
        /// </summary>
        string FullFormattingStringLcd { get; }

        /// <summary>
        /// When displaying the "Overlap" extra range (when the editor is made wider)
        /// we need to highlight this extra range using a separate TextBlock.
        /// </summary>
        string Overlap { get; }

        /// <summary>
        /// Update the Overlap value to reflect how many extra characters are set
        /// </summary>
        void UpdateOverlap(int newMaxLength);

        /// <summary>
        /// Gets or sets a value indicating whether the preview has been moved since we last opened it.
        /// </summary>
        bool IsMoved { get; set; }

        /// <summary>
        /// Gets the Hmi text entry which is being previewed
        /// </summary>
        HmiTextMenuEntry PreviewedEntry { get; }
    }
}
