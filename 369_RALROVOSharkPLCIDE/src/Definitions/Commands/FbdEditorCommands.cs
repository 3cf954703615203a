/*
 * Declares the function block diagram editor's WPF routed commands as static fields. Each field is
 * exported through MEF so composed parts can import the same command instances. A command does
 * nothing alone: it runs when a CommandBinding for it sits on the focused element or one of its
 * ancestors, and WPF routes the command up the visual tree to that binding. Some commands also
 * carry a keyboard gesture, so that key press can raise them.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class FbdEditorCommands
    {
        /// <summary>
        /// As a const, this string is compiled into every assembly that references it, so changing
        /// the text needs those callers rebuilt too.
        /// </summary>
        public const string InitialPositionKey = "RALROVO.SharkPLC.IDE.Definitions.Commands.FbdEditorCommands.InitialPosition";

        /// <summary>
        /// An Export with no contract name publishes the field under the RoutedCommand type
        /// contract, so every command here shares one contract; importers have to take them as a
        /// collection or import the owning fields another way.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddNote = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.AddNote", typeof(FbdEditorCommands), new InputGestureCollection { new KeyGesture(Key.N, ModifierKeys.Control )});
        [Export]
        public static readonly RoutedCommand AddBox = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.AddBox", typeof(FbdEditorCommands), new InputGestureCollection { new KeyGesture(Key.B, ModifierKeys.Control) });
        [Export]
        public static readonly RoutedCommand AddVariable = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.AddVariable", typeof(FbdEditorCommands), new InputGestureCollection { new KeyGesture(Key.E, ModifierKeys.Control) });
        /// <summary>
        /// KeyGesture compares modifiers exactly, so Ctrl+Shift+E reaches this command and not
        /// AddVariable's plain Ctrl+E.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddExistingLocalVariable = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.AddExistingLocalVariable", typeof(FbdEditorCommands), new InputGestureCollection { new KeyGesture(Key.E, ModifierKeys.Control | ModifierKeys.Shift) });
        /// <summary>
        /// With no gesture, this command can only be raised by a command source such as a menu item
        /// or button, or by calling Execute in code.
        /// </summary>
        [Export]
        public static readonly RoutedCommand CallMethod = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.CallMethod", typeof(FbdEditorCommands));
        [Export]
        public static readonly RoutedCommand UnlockBox = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.UnlockBox", typeof(FbdEditorCommands));
        [Export]
        public static readonly RoutedCommand LockBox = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.UnlockBox", typeof(FbdEditorCommands));
        [Export]
        public static readonly RoutedCommand Resize = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.Resize", typeof(FbdEditorCommands));
        /// <summary>
        /// ZoomIn, ZoomOut and FitToWidth carry no gestures either, so a view has to attach its own
        /// input bindings if it wants keys for zooming.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ZoomIn = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.ZoomIn", typeof(FbdEditorCommands));
        [Export]
        public static readonly RoutedCommand ZoomOut = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.ZoomOut", typeof(FbdEditorCommands));
        [Export]
        public static readonly RoutedCommand FitToWidth = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.FitToWidth", typeof(FbdEditorCommands));
        [Export]
        public static readonly RoutedCommand GoTo = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.GoTo", typeof(FbdEditorCommands));
        [Export]
        public static readonly RoutedCommand OpenEditor = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.OpenEditor", typeof(FbdEditorCommands));
        [Export]
        public static readonly RoutedCommand ReplaceBoxVersion = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.ReplaceBoxVersion", typeof(FbdEditorCommands));
        [Export]
        public static readonly RoutedCommand ShowGlobalSearchResult = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.ShowGlobalSearchResult", typeof(FbdEditorCommands));
        [Export]
        public static readonly RoutedCommand AddInputOutput = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.AddInputOutput", typeof(FbdEditorCommands), new InputGestureCollection { new KeyGesture(Key.T, ModifierKeys.Control) });
        [Export]
        public static readonly RoutedCommand AddLocalVariable = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.AddLocalVariable", typeof(FbdEditorCommands), new InputGestureCollection { new KeyGesture(Key.L, ModifierKeys.Control) });
        /// <summary>
        /// Ctrl+D raises Duplicate through the same routing as the other gesture-bearing commands.
        /// </summary>
        [Export]
        public static readonly RoutedCommand Duplicate = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.Duplicate", typeof(FbdEditorCommands), new InputGestureCollection { new KeyGesture(Key.D, ModifierKeys.Control) });
        [Export]
        public static readonly RoutedCommand CreateInput = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.CreateInput", typeof(FbdEditorCommands), new InputGestureCollection { new KeyGesture(Key.T, ModifierKeys.Control) });
        [Export]
        public static readonly RoutedCommand CreateOutput = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.CreateInput", typeof(FbdEditorCommands), new InputGestureCollection { new KeyGesture(Key.T, ModifierKeys.Control) });
        /// <summary>
        /// Ctrl+G raises CreateGlobal once a binding for it is found along the route from the
        /// focused element.
        /// </summary>
        [Export]
        public static readonly RoutedCommand CreateGlobal = new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.CreateGlobal", typeof(FbdEditorCommands), new InputGestureCollection { new KeyGesture(Key.G, ModifierKeys.Control) });
        }
}
