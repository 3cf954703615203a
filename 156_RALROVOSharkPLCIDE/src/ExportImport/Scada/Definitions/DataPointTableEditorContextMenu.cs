using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.ExportImport.Scada.Definitions
{
  /// <summary>
  /// Context menu.
  /// </summary>
  public static class DataPointTableEditorContextMenu
  {
    /// <summary>
    /// Context menu item definition for 'Add Data Point' item
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.ContextMenu)]
    static readonly MenuPartDefinition m_Context_AddDataPoint =
      MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "01AddDataPoint"), null,
                      DpTableEditorCommands.AddDataPoint, GT._("Add Data Point"), null, "addDataPoint",
                      DataPointTableEditorPredicates.DataPointTableEditorPredicate | 
                      DataPointTableEditorPredicates.DataPointTableEditorItemViewPredicate);

    /// <summary>
    /// Context menu item definition for 'Add Group' item
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.ContextMenu)]
    static readonly MenuPartDefinition m_Context_AddGroup =
      MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "02AddGroup"), null,
                      DpTableEditorCommands.AddGroup, GT._("Add Group"), null, "addGroup",
                      DataPointTableEditorPredicates.DataPointTableEditorPredicate |
                      DataPointTableEditorPredicates.DataPointTableEditorItemViewPredicate);

    /// <summary>
    /// Context menu item definition for 'Move Up' item
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.ContextMenu)]
    static readonly MenuPartDefinition m_Context_MoveUp =
      MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "05MoveUp"), null,
                      BaseCommands.MoveUp, GT._("Move Up"), null, "moveUp",
                      DataPointTableEditorPredicates.DataPointTableEditorPredicate |
                      DataPointTableEditorPredicates.DataPointTableEditorItemViewPredicate);

    /// <summary>
    /// Context menu item definition for 'Move Down' item
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.ContextMenu)]
    static readonly MenuPartDefinition m_Context_MoveDown =
      MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "05MoveDown"), null,
                      BaseCommands.MoveDown, GT._("Move Down"), null, "moveDown",
                      DataPointTableEditorPredicates.DataPointTableEditorPredicate |
                      DataPointTableEditorPredicates.DataPointTableEditorItemViewPredicate);
  }
}
