using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
   /// <summary>
   ///    Contains the M-Bus commands (e.g. <see cref="MbusCommands.SearchForMeters"/>, ...).
   /// </summary>
   /// <see cref="T:System.Windows.Input.CommandBinding" />
   /// <see cref="T:System.Windows.Input.CommandBindingCollection" />
   public static class MbusCommands
   {
      #region Commands
      /// <summary>
      /// ImportXmlDefinition
      /// </summary>
      [Export]
      public static readonly RoutedCommand ImportXmlDefinition = new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.Mbus",
                                                                        typeof(Commands.MbusCommands));
      /// <summary>
      /// Create Mbus Meter
      /// </summary>
      [Export]
      public static readonly RoutedCommand CreateMbusMeter = new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.Mbus.CreateMbusMeter",
                                                                        typeof(Commands.MbusCommands));
      /// <summary>
      /// Search for Meters
      /// </summary>
      [Export]
      public static readonly RoutedCommand SearchForMeters = new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.Mbus.SearchForMeters",
                                                                        typeof(Commands.MbusCommands));
      #endregion Commands

      #region Commands
      /// <summary>
      /// Set primary address
      /// </summary>
      [Export]
      public static readonly RoutedCommand SetPrimaryAddress = new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.Mbus.SetPrimaryAddress",
                                                                        typeof(Commands.MbusCommands));
      #endregion commands
   }
}
