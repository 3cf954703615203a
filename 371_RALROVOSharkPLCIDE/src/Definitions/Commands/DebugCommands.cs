/*
 * Declares the debugger's routed commands: pausing and running communication, breakpoints,
 * stepping, continue and break, resuming normal tasks, and alarm handling. Each command is
 * exported for composition and has a fixed name, with this type as its owner. The commands hold no
 * execution logic; whatever binds them supplies it. Some commands also carry a default key
 * gesture.
 */
using System.Windows.Input;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  public static class DebugCommands
  {
    #region Properties
    /// <summary>
    /// Has no key gesture, so only UI elements or code can invoke it, as with the other
    /// gesture-less commands here.
    /// </summary>
    [Export]
    public static readonly RoutedCommand PauseCommunication = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.PauseCommunication", typeof(DebugCommands));

    [Export]
    public static readonly RoutedCommand RunCommunication = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.RunCommunication", typeof(DebugCommands));

    [Export]
    public static readonly RoutedCommand InsertBreakpoint = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.InsertBreakpoint", typeof(DebugCommands));

    [Export]
    public static readonly RoutedCommand DeleteBreakpoint = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.DeleteBreakpoint", typeof(DebugCommands));

    [Export]
    public static readonly RoutedCommand ToggleBreakpoint = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.ToggleBreakpoint", typeof(DebugCommands),
      new InputGestureCollection() {
				new KeyGesture(Key.F9)
			});

    [Export]
    public static readonly RoutedCommand StepOver = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.StepOver", typeof(DebugCommands),
      new InputGestureCollection() {
				new KeyGesture(Key.F10)
			});

    [Export]
    public static readonly RoutedCommand StepInto = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.StepInto", typeof(DebugCommands),
      new InputGestureCollection() {
				new KeyGesture(Key.F11)
			});

    [Export]
    public static readonly RoutedCommand StepOut = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.StepOut", typeof(DebugCommands),
      new InputGestureCollection() {
				new KeyGesture(Key.F11, ModifierKeys.Shift)
			});

    [Export]
    public static readonly RoutedCommand Continue = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.Continue", typeof(DebugCommands),
      new InputGestureCollection() {
				new KeyGesture(Key.F5)
			});

    [Export]
    public static readonly RoutedCommand Break = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.Break", typeof(DebugCommands),
      new InputGestureCollection() {
				new KeyGesture(Key.Pause, ModifierKeys.Control|ModifierKeys.Alt)
			});

    [Export]
    public static readonly RoutedCommand ResumeNormalTasks = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.ResumeNormalTasks", typeof(DebugCommands));

    [Export]
    public static readonly RoutedCommand AcknowledgeAlarm = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.AcknowledgeAlarm", typeof(DebugCommands));

    [Export]
    public static readonly RoutedCommand ResetAlarm = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Debug.ResetAlarm", typeof(DebugCommands));
    #endregion
  }
}
