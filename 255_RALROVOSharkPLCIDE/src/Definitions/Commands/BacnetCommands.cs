/*
 * Declares three MEF-exported routed commands for BACnet hardware definitions, kept as static
 * instances so that every binding refers to the same object.
 */
using RALROVO.ApplicationModel.Definitions.UI.Commands;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
   public static class BacnetCommands
   {
      /// <summary>
      /// Each command name is the shared prefix plus the field name via nameof, so renaming a field
      /// renames the command.
      /// </summary>
      [Export]
      public static readonly RoutedCommand ExportEDECommand = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet." + nameof(ExportEDECommand), typeof(BacnetCommands));

      [Export]
      public static readonly RoutedCommand ImportEDECommand = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet." + nameof(ImportEDECommand), typeof(BacnetCommands));

      [Export]
      public static readonly RoutedCommand ResetVariableIdentifiers = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet." + nameof(ResetVariableIdentifiers), typeof(BacnetCommands));
   }
}
