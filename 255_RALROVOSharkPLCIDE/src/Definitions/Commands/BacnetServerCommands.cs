/*
 * Declares five MEF-exported routed commands for the BACnet server model editors, and three
 * context-menu entries that attach some of them to the menu. Each entry pairs a path under the
 * context-specific base menu path, the command to raise, a caption translated through gettext, and
 * a predicate from BacnetMenuPredicates passed as the last argument. SelectElement and
 * NotificationClassEditorCommitChanges get no menu entry here.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.UI.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using System.ComponentModel.Composition;
using System.Windows.Input;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
   public static class BacnetServerCommands
   {
      [Export]
      public static readonly RoutedCommand SelectElement = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel." + nameof(SelectElement), typeof(BacnetServerCommands));

      [Export]
      public static readonly RoutedCommand AddVariable = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel." + nameof(AddVariable), typeof(BacnetServerCommands));

      [Export]
      public static readonly RoutedCommand ReplaceVariable = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel." + nameof(AddVariable), typeof(BacnetServerCommands));

      [Export]
      public static readonly RoutedCommand AddNotificationClass = new RoutedCommand(
         "RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel." + nameof(AddNotificationClass), typeof(BacnetServerCommands));

      [Export]
      public static readonly RoutedCommand NotificationClassEditorCommitChanges = new RoutedCommand(
         "RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel." + nameof(NotificationClassEditorCommitChanges), typeof(BacnetServerCommands));

      /// <summary>
      /// The second MenuPath argument is a fixed, untranslated key, and only the caption goes
      /// through _(), so translating the caption leaves the path unchanged.
      /// </summary>
      [Menu(MenuType = MenuType.ContextMenu)]
      private static readonly MenuPartDefinition m_Context_AddVariable_MenuItem = MenuPart.Define(
         MenuPath.Create(BaseMenuPaths.CM_Specific, "Add Bacnet variable"),
         AddVariable,
         _("Add Variable"),
         BacnetMenuPredicates.AnyBacnetServerVariablesEditor);

      /// <summary>
      /// Uses a different predicate than the Add Variable entry, so the two items can be shown
      /// independently of each other.
      /// </summary>
      [Menu(MenuType = MenuType.ContextMenu)]
      private static readonly MenuPartDefinition m_Context_ReplaceVariable_MenuItem = MenuPart.Define(
         MenuPath.Create(BaseMenuPaths.CM_Specific, "Replace Bacnet variable"),
         ReplaceVariable,
         _("Replace Variable"),
         BacnetMenuPredicates.AnyBacnetServerLazyVariable);

      /// <summary>
      /// The path key and the caption share the same text here, but only the caption is translated.
      /// </summary>
      [Menu(MenuType = MenuType.ContextMenu)]
      private static readonly MenuPartDefinition m_Context_AddNotificationClass_MenuItem = MenuPart.Define(
         MenuPath.Create(BaseMenuPaths.CM_Specific, "Add Notification Class"),
         AddNotificationClass,
         _("Add Notification Class"),
         BacnetMenuPredicates.AnyNotificationClassesEditor);
      
   }
}
