using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Class ImportModbusTableCommands containing commands related to importing modbus table
    /// </summary>
    public static class ImportModbusTableCommands
    {
        /// <summary>
        /// Command used for committing variable
        /// </summary>
        [Export]
        public static readonly RoutedCommand CommitVariable = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.IecDialog.CommitVariable", typeof(ImportModbusTableCommands)
        );

        /// <summary>
        /// Command used for committing variable's type
        /// </summary>
        [Export]
        public static readonly RoutedCommand CommitType = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.IecDialog.CommitType", typeof(ImportModbusTableCommands)
        );
    }
}
