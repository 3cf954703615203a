using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.ApplicationModel.Definitions.Commands
{
   /// <summary>
   /// The application's common commands (file, edit, view, dialog and debugging), which modules
   /// implement and menus show; exported through MEF like the dialog commands.
   /// </summary>
   public class BaseCommands
   {
      [Export]
      public static readonly RoutedCommand ActivateView = new RoutedCommand("ActivateView", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand AddItem = new RoutedCommand("AddItem", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ApplicationExit = new RoutedCommand("ApplicationExit", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ApplyColorTheme = new RoutedCommand("ApplyColorTheme", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Browse = new RoutedCommand("Browse", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Cancel = new RoutedCommand("Cancel", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Clear = new RoutedCommand("Clear", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ClearFilterValues = new RoutedCommand("ClearFilterValues", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Close = new RoutedCommand("Close", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Collapse = new RoutedCommand("Collapse", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Copy = new RoutedCommand("Copy", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand CopyDeep = new RoutedCommand("CopyDeep", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand CopyShallow = new RoutedCommand("CopyShallow", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Cut = new RoutedCommand("Cut", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Delete = new RoutedCommand("Delete", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand DeselectAll = new RoutedCommand("DeselectAll", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Expand = new RoutedCommand("Expand", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Export = new RoutedCommand("Export", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ExportAll = new RoutedCommand("ExportAll", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ExportSelected = new RoutedCommand("ExportSelected", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Find = new RoutedCommand("Find", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand GlobalSearch = new RoutedCommand("GlobalSearch", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand GoTo = new RoutedCommand("GoTo", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Help = new RoutedCommand("Help", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Import = new RoutedCommand("Import", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand LoadLayout = new RoutedCommand("LoadLayout", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand MoveDown = new RoutedCommand("MoveDown", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand MoveUp = new RoutedCommand("MoveUp", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Next = new RoutedCommand("Next", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Ok = new RoutedCommand("Ok", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Open = new RoutedCommand("Open", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand OpenLink = new RoutedCommand("OpenLink", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Paste = new RoutedCommand("Paste", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Print = new RoutedCommand("Print", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Properties = new RoutedCommand("Properties", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Redo = new RoutedCommand("Redo", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Refresh = new RoutedCommand("Refresh", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand RenameItem = new RoutedCommand("RenameItem", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand RenameItemWithoutRefactor = new RoutedCommand("RenameItemWithoutRefactor", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Replace = new RoutedCommand("Replace", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ReplaceAll = new RoutedCommand("ReplaceAll", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Reset = new RoutedCommand("Reset", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ResetLayout = new RoutedCommand("ResetLayout", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Save = new RoutedCommand("Save", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand SaveAs = new RoutedCommand("SaveAs", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand SaveLayout = new RoutedCommand("SaveLayout", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand SelectAll = new RoutedCommand("SelectAll", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Settings = new RoutedCommand("Settings", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand ShowGlobalSearchResult = new RoutedCommand("ShowGlobalSearchResult", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Sort = new RoutedCommand("Sort", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand SortMultiselect = new RoutedCommand("SortMultiselect", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand StartDebugging = new RoutedCommand("StartDebugging", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand StopDebugging = new RoutedCommand("StopDebugging", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand SwitchEditingContext = new RoutedCommand("SwitchEditingContext", typeof(BaseCommands));

      [Export]
      public static readonly RoutedCommand Undo = new RoutedCommand("Undo", typeof(BaseCommands));
   }
}
