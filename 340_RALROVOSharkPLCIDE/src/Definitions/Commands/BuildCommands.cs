using System.Windows.Input;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  /// <summary>
  /// The build and deploy commands, written from their callers (the build menu, the command
  /// implementations, BuildCommandsMetadata and the build/deploy dialogs), after the debug module's
  /// DebugCommands: exported routed commands named by their ids.
  /// </summary>
  public static class BuildCommands
  {
    [Export]
    public static readonly RoutedCommand CompileProject = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Build.CompileProject", typeof(BuildCommands));

    /// <summary>
    /// Takes a Tuple&lt;Item, CompilationParameters&gt;: the project and the phases to run again.
    /// </summary>
    [Export]
    public static readonly RoutedCommand RecompileProject = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Build.RecompileProject", typeof(BuildCommands));

    [Export]
    public static readonly RoutedCommand CompileSolution = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Build.CompileSolution", typeof(BuildCommands));

    [Export]
    public static readonly RoutedCommand DeployController = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Build.DeployController", typeof(BuildCommands));

    [Export]
    public static readonly RoutedCommand DeploySolution = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Build.DeploySolution", typeof(BuildCommands));

    [Export]
    public static readonly RoutedCommand BuildTerminal = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Build.BuildTerminal", typeof(BuildCommands));

    [Export]
    public static readonly RoutedCommand DeployTerminal = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Build.DeployTerminal", typeof(BuildCommands));

    /// <summary>
    /// The build/deploy dialogs' check-all and uncheck-all buttons and their column headers.
    /// </summary>
    public static readonly RoutedCommand SelectAll = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Build.SelectAll", typeof(BuildCommands));

    public static readonly RoutedCommand DeselectAll = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Build.DeselectAll", typeof(BuildCommands));

    public static readonly RoutedCommand HeaderClick = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Build.HeaderClick", typeof(BuildCommands));
  }
}
