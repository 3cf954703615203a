using System.ComponentModel.Composition;
using System.Windows.Input;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Menus;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands {
  /// <summary>
  ///   Commands raisable from platform context (the one whose platform is active) menu.
  /// </summary>
  /// <remarks>
  ///   Should one add such commands ad-hoc, the result will depend on one's composition filter. This may lead to nonsensical results for requested
  ///   semantics. The idea is that each platform can provide the menu items using tagging mechanisms provided by the IDE instead of using direct
  ///   references to the commands.
  /// </remarks>
  public static class ActivePlatformMenuCommands {
    /// <summary>
    ///   Asks the active Deploy Platform to validate the data model.
    /// </summary>
    [Export]
    public static readonly RoutedCommand ValidateDataModel = new RoutedCommand(
      "RALROVO.SharkPLC.IDE.BuildEngine.ActivePlatformMenu.ValidateDataModel", typeof(ActivePlatformMenuCommands));
  }
}
