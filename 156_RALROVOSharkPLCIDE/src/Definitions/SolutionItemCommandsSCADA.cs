using IO = System.IO;
using Linq = System.Linq;
using IUI = System.Windows.Input;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Document.AsyncMessaging;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using Ioc = CommonServiceLocator.ServiceLocator;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// SCADA related commands
    /// </summary>
    public static class SolutionItemCommandsSCADA
    {
        /// <summary>
        /// Reassigns the HMI template.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly IUI.RoutedCommand ReAssignHmiTemplate =
            new IUI.RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.SCADA.ReAssignHmiTemplate", typeof(SolutionItemCommandsSCADA));

        /// <summary>
        /// Reimports HMI variables from HMI terminal.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly IUI.RoutedCommand ReImportHmiVariables =
            new IUI.RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.SCADA.ReImportHmiVariables", typeof(SolutionItemCommandsSCADA));
    }
}
