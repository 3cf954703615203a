using System.Windows.Input;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  //------------------------------------------------------
  // Commands defined in Controller Editor
  //------------------------------------------------------
  public static class ControllerEditorCommands
  {
    /// <summary>
    /// Command for editing variables mapping in the plc program.
    /// </summary>
    [Export]
    public static readonly RoutedCommand EditProgramMapping =
      new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.ControllerEditor.EditProgramMapping",
                          typeof(ControllerEditorCommands));
  }
}
