/*
 * Declares the routed commands for the graphic states mapping dialog: clearing, selecting or
 * resetting an image source, selecting a variable, and resetting all text formatting. Each is
 * owned by this class and exported through MEF.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class GraphicStatesMappingDialogCommands
    {
        [Export]
        public static readonly RoutedCommand ClearImageSource =
                    new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.ClearImageSource", typeof(GraphicStatesMappingDialogCommands));

        [Export]
        public static readonly RoutedCommand SelectImageSource =
                    new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.SelectImageSource", typeof(GraphicStatesMappingDialogCommands));

        [Export]
        public static readonly RoutedCommand ResetImageSource =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.ResetImageSource", typeof(GraphicStatesMappingDialogCommands));

        /// <summary>
        /// This is a separate instance from the chart mappings dialog's SelectVariable, so a
        /// binding for one does not handle the other even though both fields have the same name.
        /// </summary>
        [Export]
        public static readonly RoutedCommand SelectVariable =
                    new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.SelectVariable", typeof(GraphicStatesMappingDialogCommands));

        [Export]
        public static readonly RoutedCommand ResetAllTextFormatting =
                   new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.ResetAllTextFormatting", typeof(GraphicStatesMappingDialogCommands));
    }
}
