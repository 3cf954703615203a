using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	/// <summary>
	/// Commands for adding, removing, moving up/down state mappings in state mapping editor dialog
	/// </summary>
	public static class StateMappingsDialogCommands
	{
		/// <summary>
		/// Export routed command
		/// </summary>
		[Export]
		public static readonly RoutedCommand Add = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.StateMappingsDialog.Add", typeof(StateMappingsDialogCommands));
		/// <summary>
		/// Export routed command
		/// </summary>
		[Export]
		public static readonly RoutedCommand Remove = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.StateMappingsDialog.Remove", typeof(StateMappingsDialogCommands));
		/// <summary>
		/// Export routed command
		/// </summary>
		[Export]
		public static readonly RoutedCommand MoveUp = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.StateMappingsDialog.MoveUp", typeof(StateMappingsDialogCommands));
		/// <summary>
		/// Export routed command
		/// </summary>
		[Export]
		public static readonly RoutedCommand MoveDown = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.StateMappingsDialog.MoveDown", typeof(StateMappingsDialogCommands));

		/// <summary>
		/// Simple add binding
		/// </summary>
		public static readonly KeyBinding AddKeyBindings = new KeyBinding(Add, Key.Insert, ModifierKeys.Alt);
		/// <summary>
		/// Simple remove binding
		/// </summary>
		public static readonly KeyBinding RemoveKeyBindings = new KeyBinding(Remove, Key.Delete, ModifierKeys.Alt);
		/// <summary>
		/// Simple moveup binding
		/// </summary>
		public static readonly KeyBinding MoveUpKeyBindings = new KeyBinding(MoveUp, Key.Up, ModifierKeys.Alt);
		/// <summary>
		/// Simple movedown binding
		/// </summary>
		public static readonly KeyBinding MoveDownKeyBindings = new KeyBinding(MoveDown, Key.Down, ModifierKeys.Alt);
	}

}
