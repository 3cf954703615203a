/*
 * Declares the alarm log entries of the main menu and the context menu as attributed static
 * fields, each built by MenuPart.Define. The main menu gets a group at BaseMenuPaths.RM_AlarmLog,
 * with Refresh and Save items whose paths are built under that group path. The context menu
 * repeats Refresh and Save under BaseMenuPaths.CM_Specific, bound to the same two
 * AlarmLogCommands.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
   /// <summary>
   /// Nothing inside the class reads these fields; each one carries a Menu attribute that gives its
   /// menu type.
   /// </summary>
   internal static class AlarmLogViewMenu
   {
      /// <summary>
      /// Compound main-menu group, not expanded, with an empty hint and no icon. It alone carries
      /// the AnyAlarmLogView predicate on the main-menu side; the two items below set none of their
      /// own.
      /// </summary>
      [Menu(MenuType = MenuType.MainMenu)]
      private static readonly MenuPartDefinition m_Ribbon_AlarmLogView_MenuGroup =
         MenuPart.Define(path: BaseMenuPaths.RM_AlarmLog,
                         name: GT._("Alarm Log"),
                         hint: string.Empty,
                         icon: null,
                         compound: true,
                         expanded: false,
                         visibilityPredicates: HwToolsMenuPredicates.AnyAlarmLogView);


      /// <summary>
      /// The path segment "1 Refresh" is separate from the translated display name, so changing the
      /// GT._ label leaves the path unchanged.
      /// </summary>
      [Menu(MenuType = MenuType.MainMenu)]
      private static readonly MenuPartDefinition m_Ribbon_AlarmLog_Refresh_MenuItem =
         MenuPart.Define(path: RALROVO.ApplicationModel.Infrastructure.MenuPath.Create(BaseMenuPaths.RM_AlarmLog, "1 Refresh"), 
                         parameter: null,
                         command: AlarmLogCommands.Refresh,
                         name: GT._("Refresh"),
                         hint: GT._("Refresh Alarm Log"),
                         iconName: "alarmLogRefresh");

      /// <summary>
      /// Same shape as Refresh, but with the segment "2 Save", the Save command and the
      /// alarmLogSave icon.
      /// </summary>
      [Menu(MenuType = MenuType.MainMenu)]
      private static readonly MenuPartDefinition m_Ribbon_AlarmLog_Save_MenuItem =
         MenuPart.Define(path: RALROVO.ApplicationModel.Infrastructure.MenuPath.Create(BaseMenuPaths.RM_AlarmLog, "2 Save"),
                         parameter: null,
                         command: AlarmLogCommands.Save,
                         name: GT._("Save"),
                         hint: GT._("Save Alarm Log"),
                         iconName: "alarmLogSave");

      /// <summary>
      /// Copy of the main-menu Refresh item for the context menu. Its root is the shared
      /// CM_Specific path rather than the alarm log group, so it repeats the AnyAlarmLogView
      /// predicate itself. Keep its name, hint, icon and command in step with the main-menu item by
      /// hand.
      /// </summary>
      [Menu(MenuType = MenuType.ContextMenu)]
      private static readonly MenuPartDefinition m_Context_AlarmLog_Refresh_MenuItem =
         MenuPart.Define(path: RALROVO.ApplicationModel.Infrastructure.MenuPath.Create(BaseMenuPaths.CM_Specific, "1 Refresh"),
                         parameter: null,
                         command: AlarmLogCommands.Refresh,
                         name: GT._("Refresh"),
                         hint: GT._("Refresh Alarm Log"),
                         iconName: "alarmLogRefresh",
                         visibilityPredicates: HwToolsMenuPredicates.AnyAlarmLogView);

      /// <summary>
      /// Context-menu copy of Save, which carries its own AnyAlarmLogView predicate for the same
      /// reason as the Refresh entry above.
      /// </summary>
      [Menu(MenuType = MenuType.ContextMenu)]
      private static readonly MenuPartDefinition m_Context_AlarmLog_Save_MenuItem =
         MenuPart.Define(path: RALROVO.ApplicationModel.Infrastructure.MenuPath.Create(BaseMenuPaths.CM_Specific, "2 Save"),
                         parameter: null,
                         command: AlarmLogCommands.Save,
                         name: GT._("Save"),
                         hint: GT._("Save Alarm Log"),
                         iconName: "alarmLogSave",
                         visibilityPredicates: HwToolsMenuPredicates.AnyAlarmLogView);
   }

} // Namespace RALROVO.SharkPLC.IDE.Definitions.Menu
