/*
 * Declares the routed commands of the processor template editor: adding and removing simple keys
 * and string patterns, adding or linking data points, and committing a type. Each is a readonly
 * RoutedCommand exported through MEF, named under the Hw.ProcessorTemplateEditorCommands prefix
 * and owned by ProcessorTemplateEditorCommands.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Processor template editor commands (not SscpProcessorTemplateEditorCommands)
    /// </summary>
    public static class ProcessorTemplateEditorCommands
    {
        [Export]
        public static readonly RoutedCommand AddSimpleKey = 
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.ProcessorTemplateEditorCommands.AddSimpleKey",
                typeof(ProcessorTemplateEditorCommands));

        [Export]
        public static readonly RoutedCommand RemoveSimpleKey =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.ProcessorTemplateEditorCommands.RemoveSimpleKey",
                typeof(ProcessorTemplateEditorCommands));

        [Export]
        public static readonly RoutedCommand AddStringPattern =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.ProcessorTemplateEditorCommands.AddStringPattern",
                typeof(ProcessorTemplateEditorCommands));

        [Export]
        public static readonly RoutedCommand RemoveStringPattern =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.ProcessorTemplateEditorCommands.RemoveStringPattern",
                typeof(ProcessorTemplateEditorCommands));


        /// <summary>
        /// The command name is spelled LinkDataPoint while the field is LinkDatapoint, so a lookup
        /// by name must use the string's spelling.
        /// </summary>
        [Export]
        public static readonly RoutedCommand LinkDatapoint =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.ProcessorTemplateEditorCommands.LinkDataPoint",
                typeof(ProcessorTemplateEditorCommands));

        [Export]
        public static readonly RoutedCommand AddDataPoint =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.ProcessorTemplateEditorCommands.AddDataPoint",
                typeof(ProcessorTemplateEditorCommands));

        /// <summary>
        /// This is a different instance from ImportModbusTableCommands.CommitType, and a
        /// CommandBinding matches the command instance, so a binding for one does not handle the
        /// other.
        /// </summary>
        [Export]
        public static readonly RoutedCommand CommitType =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.ProcessorTemplateEditorCommands.CommitType",
                typeof(ProcessorTemplateEditorCommands));
    }
}
