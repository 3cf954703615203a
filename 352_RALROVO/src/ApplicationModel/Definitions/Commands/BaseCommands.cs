/*
 * Declares the shared set of routed commands as static fields, created once when the class is
 * first used. Each field is exported so a composition container can collect it, and some fields
 * carry default keyboard gestures. A command here runs nothing by itself: code runs only through a
 * CommandBinding. A gesture reaches the command only where such a binding lies on the route from
 * the focused element.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.ApplicationModel.Definitions.Commands
{
   /// <summary>
   /// The application's common commands; exported through MEF, so the base module registers each
   /// with the command manager. The usual editing keys are their gestures.
   /// </summary>
   public static class BaseCommands
   {
      /// <summary>
      /// No contract is given, so each [Export] uses the field's type. All fields here therefore
      /// publish under the single RoutedCommand contract and differ only by value. An importer
      /// receives them as a group and tells them apart by Name and OwnerType.
      /// </summary>
      [Export]
      public static readonly RoutedCommand Ok = new RoutedCommand("Ok", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Cancel = new RoutedCommand("Cancel", typeof(BaseCommands));

      /// <summary>
      /// Delete, F1 and F2 are the only gestures here with ModifierKeys.None. KeyGesture accepts
      /// these keys alone but throws NotSupportedException for a plain letter or digit without a
      /// modifier, so any such new shortcut needs Ctrl or Alt.
      /// </summary>
      [Export]
      public static readonly RoutedCommand Delete = new RoutedCommand("Delete", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.Delete, ModifierKeys.None) });

      [Export]
      public static readonly RoutedCommand AddItem = new RoutedCommand("AddItem", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Sort = new RoutedCommand("Sort", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand SortMultiselect = new RoutedCommand("SortMultiselect", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand GoTo = new RoutedCommand("GoTo", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand SwitchEditingContext = new RoutedCommand("SwitchEditingContext", typeof(BaseCommands));

      /// <summary>
      /// These are objects separate from the framework's ApplicationCommands of the same names. A
      /// binding for ApplicationCommands.Paste does not run for this Paste, even though both answer
      /// Ctrl+V.
      /// </summary>
      [Export]
      public static readonly RoutedCommand Paste = new RoutedCommand("Paste", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.V, ModifierKeys.Control) });

      /// <summary>
      /// Ctrl+S belongs only to Save; SaveAs below has no gesture of its own.
      /// </summary>
      [Export]
      public static readonly RoutedCommand Save = new RoutedCommand("Save", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.S, ModifierKeys.Control) });

      [Export]
      public static readonly RoutedCommand Copy = new RoutedCommand("Copy", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.C, ModifierKeys.Control) });

      [Export]
      public static readonly RoutedCommand Open = new RoutedCommand("Open", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.O, ModifierKeys.Control) });

      /// <summary>
      /// F2 triggers only RenameItem. RenameItemWithoutRefactor has no gesture, so it runs only
      /// where something invokes it explicitly.
      /// </summary>
      [Export]
      public static readonly RoutedCommand RenameItem = new RoutedCommand("RenameItem", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.F2, ModifierKeys.None) });

      [Export]
      public static readonly RoutedCommand ClearFilterValues = new RoutedCommand("ClearFilterValues", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Browse = new RoutedCommand("Browse", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand GlobalSearch = new RoutedCommand("GlobalSearch", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ApplicationExit = new RoutedCommand("ApplicationExit", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Clear = new RoutedCommand("Clear", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Close = new RoutedCommand("Close", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand SaveAs = new RoutedCommand("SaveAs", typeof(BaseCommands));

      /// <summary>
      /// Alt+Up and Alt+Down, so the plain arrow keys are not claimed by these commands.
      /// </summary>
      [Export]
      public static readonly RoutedCommand MoveUp = new RoutedCommand("MoveUp", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.Up, ModifierKeys.Alt) });

      [Export]
      public static readonly RoutedCommand MoveDown = new RoutedCommand("MoveDown", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.Down, ModifierKeys.Alt) });

      /// <summary>
      /// Each gesture collection holds a single gesture: Ctrl+Z here and Ctrl+Y for Redo further
      /// down, with no Ctrl+Shift+Z.
      /// </summary>
      [Export]
      public static readonly RoutedCommand Undo = new RoutedCommand("Undo", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.Z, ModifierKeys.Control) });

      [Export]
      public static readonly RoutedCommand ShowGlobalSearchResult = new RoutedCommand("ShowGlobalSearchResult", typeof(BaseCommands));

      /// <summary>
      /// Ctrl+A goes to SelectAll; DeselectAll below has no gesture.
      /// </summary>
      [Export]
      public static readonly RoutedCommand SelectAll = new RoutedCommand("SelectAll", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.A, ModifierKeys.Control) });

      [Export]
      public static readonly RoutedCommand SaveLayout = new RoutedCommand("SaveLayout", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand RenameItemWithoutRefactor = new RoutedCommand("RenameItemWithoutRefactor", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Redo = new RoutedCommand("Redo", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.Y, ModifierKeys.Control) });

      [Export]
      public static readonly RoutedCommand Collapse = new RoutedCommand("Collapse", typeof(BaseCommands));

      // The context menu's tree items "Collapse All"/"Expand All" (419) name these
      [Export]
      public static readonly RoutedCommand CollapseAll = new RoutedCommand("CollapseAll", typeof(BaseCommands));

      /// <summary>
      /// Like CollapseAll, the Expand, Collapse and ExpandAll commands carry no gesture.
      /// </summary>
      [Export]
      public static readonly RoutedCommand ExpandAll = new RoutedCommand("ExpandAll", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Next = new RoutedCommand("Next", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand LoadLayout = new RoutedCommand("LoadLayout", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Expand = new RoutedCommand("Expand", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ApplyColorTheme = new RoutedCommand("ApplyColorTheme", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Refresh = new RoutedCommand("Refresh", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand OpenLink = new RoutedCommand("OpenLink", typeof(BaseCommands));

      /// <summary>
      /// F1 with no modifier, one of the function keys KeyGesture allows alone.
      /// </summary>
      [Export]
      public static readonly RoutedCommand Help = new RoutedCommand("Help", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.F1, ModifierKeys.None) });

      [Export]
      public static readonly RoutedCommand StopDebugging = new RoutedCommand("StopDebugging", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand StartDebugging = new RoutedCommand("StartDebugging", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ResetLayout = new RoutedCommand("ResetLayout", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Reset = new RoutedCommand("Reset", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ReplaceAll = new RoutedCommand("ReplaceAll", typeof(BaseCommands));

      /// <summary>
      /// Ctrl+H goes to Replace, while ReplaceAll has no gesture; Find takes Ctrl+F below.
      /// </summary>
      [Export]
      public static readonly RoutedCommand Replace = new RoutedCommand("Replace", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.H, ModifierKeys.Control) });

      [Export]
      public static readonly RoutedCommand Print = new RoutedCommand("Print", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.P, ModifierKeys.Control) });

      [Export]
      public static readonly RoutedCommand Find = new RoutedCommand("Find", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.F, ModifierKeys.Control) });

      [Export]
      public static readonly RoutedCommand DeselectAll = new RoutedCommand("DeselectAll", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ActivateView = new RoutedCommand("ActivateView", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Settings = new RoutedCommand("Settings", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Import = new RoutedCommand("Import", typeof(BaseCommands));

      /// <summary>
      /// A field named Export next to the [Export] attribute compiles because attribute names
      /// resolve only to types, so the field does not hide ExportAttribute.
      /// </summary>
      [Export]
      public static readonly RoutedCommand Export = new RoutedCommand("Export", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Properties = new RoutedCommand("Properties", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ExportSelected = new RoutedCommand("ExportSelected", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ExportAll = new RoutedCommand("ExportAll", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Cut = new RoutedCommand("Cut", typeof(BaseCommands), new InputGestureCollection() { new KeyGesture(Key.X, ModifierKeys.Control) });

      /// <summary>
      /// CopyShallow and CopyDeep carry no gesture, so Ctrl+C always goes to Copy.
      /// </summary>
      [Export]
      public static readonly RoutedCommand CopyShallow = new RoutedCommand("CopyShallow", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand CopyDeep = new RoutedCommand("CopyDeep", typeof(BaseCommands));
   }
}
