using System;
using Tuple = System.Tuple;
using ComponentModel = System.ComponentModel;
using IO = System.IO;
using Math = System.Math;
using Text = System.Text;
using UI = System.Windows;
using IUI = System.Windows.Input;

using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Commands available in the data point table editor.
    /// </summary>
    public static class DpTableEditorCommands
    {
        /// <summary>
        /// Adds a data point to the collection.
        /// </summary>
        [ComponentModel.Composition.Export]
        public static readonly IUI.RoutedCommand AddDataPoint = new IUI.RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.SCADA.DpTableTemplate.AddDataPoint",
                                                                                          typeof(DpTableEditorCommands));

        /// <summary>
        /// Adds a group 
        /// </summary>
        [ComponentModel.Composition.Export]
        public static readonly IUI.RoutedCommand AddGroup = new IUI.RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.SCADA.DpTableTemplate.AddGroup",
                                                                                          typeof(DpTableEditorCommands));

        /// <summary>
        /// Imports variables used in HMI terminal into this DP table template.
        /// </summary>
        [ComponentModel.Composition.Export]
        public static readonly IUI.RoutedCommand ImportHmiVariablesFromTerminal = new IUI.RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.SCADA.DpTableTemplate.ImportHmiVariablesFromTerminal",
            typeof(DpTableEditorCommands));

        /// <summary>
        /// Selects the row a validation result names (its line and column); the go-to of a result looks it up in the
        /// editor's commands (declared from that caller; the editor offers no such command yet).
        /// </summary>
        public static readonly IUI.RoutedCommand ChangeSelectedVariableFromResults = new IUI.RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.SCADA.DpTableTemplate.ChangeSelectedVariableFromResults",
            typeof(DpTableEditorCommands));
    }
}
