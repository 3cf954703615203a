/*
 * Exposes one WPF routed command through MEF's Export attribute, so composed parts can import it
 * for input bindings and handlers; the command itself holds no logic.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Kbus;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Kbus.Resources;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using Microsoft.Win32;
using Task = System.Threading.Tasks.Task;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  /// <summary>
  /// The command lives in a static readonly field, so every importer and binding shares one
  /// instance, which is what routing matches handlers against.
  /// </summary>
  static class KbusCommands
  {
    /// <exclude />
    [Export]
    public static readonly RoutedCommand DetectTerminals = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Kbus.DetectTerminals", typeof(KbusCommands));
  }
}
