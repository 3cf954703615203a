/*
 * Declares routed commands for HMI graphic solution items. They cover adding and replacing image
 * resources, reassigning a template, deleting a graphics template, adding gadget styles, adding,
 * deleting and moving template pages, exporting an item, and adding or deleting user datasets.
 * Each field is a static RoutedCommand exported through MEF, so handlers and menus elsewhere bind
 * to the same instances.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class SolutionItemCommandsHmiGraphic
    {
        /// <summary>
        /// Export() with empty parentheses means the same as Export with no arguments: the contract
        /// is the field's type, RoutedCommand.
        /// </summary>
        [Export()]
        public static readonly RoutedCommand AddHmiResourceImage = 
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddHmiResourceImage", typeof(SolutionItemCommands));

        [Export()]
        public static readonly RoutedCommand ReplaceHmiImageResource = 
                    new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.ReplaceHmiImageResource", typeof(SolutionItemCommands));

        [Export()]
        public static readonly RoutedCommand ReAssignHmiTemplate =
                    new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.ReAssignHmiTemplate", typeof(SolutionItemCommands));

        [Export()]
        public static readonly RoutedCommand DeleteGraphicsTemplate =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.DeleteGraphicsTemplate", typeof(SolutionItemCommandsHmiGraphic));

        [Export]
        public static readonly RoutedCommand AddHmiGraphicGadgetStyles =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddHmiGraphicGadgetStyles", typeof(SolutionItemCommands));

        [Export]
        public static readonly RoutedCommand AddGraphicTemplatePage = 
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddGraphicTemplatePage", typeof(SolutionItemCommands));

        [Export]
        public static readonly RoutedCommand DeleteGraphicTemplatePage =
           new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.DeleteGraphicTemplatePage", typeof(SolutionItemCommands));

        [Export]
        public static readonly RoutedCommand MoveGraphicTemplatePage =
           new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.MoveGraphicTemplatePage", typeof(SolutionItemCommands));

        [Export]
        public static readonly RoutedCommand ExportItem =
           new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.ExportItem", typeof(SolutionItemCommands));

        /// <summary>
        /// The field name and the registered command name differ here. Code that looks commands up
        /// by their Name string must use the registered name, not the field name.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddNewUserDataset =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.AddNewHmiUserDataset", typeof(SolutionItemCommandsHmiGraphic));

        [Export]
        public static readonly RoutedCommand DeleteUserDataset =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.DeleteHmiUserDataset", typeof(SolutionItemCommandsHmiGraphic));
    }
}
