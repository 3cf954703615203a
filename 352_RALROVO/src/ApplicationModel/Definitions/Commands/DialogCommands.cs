/*
 * Defines routed commands for editing lists in dialogs. Each one is exported through MEF, so
 * composed parts import the same shared instance, and DialogCommands is the owner type of all
 * five.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.ApplicationModel.Definitions.Commands
{
   public class DialogCommands
   {
      [Export]
      public static readonly RoutedCommand Add = new RoutedCommand("Add", typeof(DialogCommands));

      [Export]
      public static readonly RoutedCommand Remove = new RoutedCommand("Remove", typeof(DialogCommands));

      // The history profiles dialog (156) clones the selected profiles
      [Export]
      public static readonly RoutedCommand Clone = new RoutedCommand("Clone", typeof(DialogCommands));

      /// <summary>
      /// Alt+Up is attached as a default gesture, so a CommandBinding for MoveUp can run it from
      /// the keyboard without a separate KeyBinding.
      /// </summary>
      [Export]
      public static readonly RoutedCommand MoveUp = new RoutedCommand(
         "MoveUp", typeof(DialogCommands), new InputGestureCollection()
         {
            new KeyGesture(Key.Up, ModifierKeys.Alt)
         });

      [Export]
      public static readonly RoutedCommand MoveDown = new RoutedCommand(
         "MoveDown", typeof(DialogCommands), new InputGestureCollection()
         {
            new KeyGesture(Key.Down, ModifierKeys.Alt)
         });
   }
}
