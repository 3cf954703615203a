using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.ExportImport.Scada.Definitions
{
  /// <summary>
  /// Definition of 'Dp Table' editor ribbon menu.
  /// </summary>
  public static class DataPointTableEditorRibbonMenu
  {
    /// <summary>
    /// Ribbon menu item definition for 'Dp Table' editor group
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.RibbonMenu)]
    static readonly MenuPartDefinition m_Ribbon_DpTableEditor_MenuGroup =
      MenuPart.Define(MenuPaths.RM_DpTableEditor, GT._("Dp Table"), string.Empty, null, false, false,
                      DataPointTableEditorPredicates.DataPointTableEditorPredicate);

    /// <summary>
    /// Ribbon menu item definition for 'Add Data Point' item
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.RibbonMenu)]
    static readonly MenuPartDefinition m_Ribbon_DpTableEditor_AddDataPoint =
      MenuPart.Define(MenuPath.Create(MenuPaths.RM_DpTableEditor, "01AddDataPoint"), null,
                      DpTableEditorCommands.AddDataPoint, GT._("Add Data Point"), GT._("Add data point item"), "addDataPoint",
                      DataPointTableEditorPredicates.DataPointTableEditorPredicate |
                      DataPointTableEditorPredicates.DataPointTableEditorItemViewPredicate);

    /// <summary>
    /// Ribbon menu item definition for 'Add Group' item
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.RibbonMenu)]
    static readonly MenuPartDefinition m_Ribbon_DpTableEditor_AddGroup =
      MenuPart.Define(MenuPath.Create(MenuPaths.RM_DpTableEditor, "02AddGroup"), null,
                      DpTableEditorCommands.AddGroup, GT._("Add Group"), GT._("Add group item"), "addGroup",
                      DataPointTableEditorPredicates.DataPointTableEditorPredicate |
                      DataPointTableEditorPredicates.DataPointTableEditorItemViewPredicate);

    /// <summary>
    /// Ribbon menu item definition for 'Move Up' item
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.RibbonMenu)]
    static readonly MenuPartDefinition m_Ribbon_DpTableEditor_MoveUp =
      MenuPart.Define(MenuPath.Create(MenuPaths.RM_DpTableEditor, "05MoveUp"), null, BaseCommands.MoveUp, GT._("Move Up"), GT._("Move item up"), "moveUp",
                      DataPointTableEditorPredicates.DataPointTableEditorPredicate |
                      DataPointTableEditorPredicates.DataPointTableEditorItemViewPredicate);

    /// <summary>
    /// Ribbon menu item definition for 'Move Down' item
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.RibbonMenu)]
    static readonly MenuPartDefinition m_Ribbon_DpTableEditor_MoveDown =
      MenuPart.Define(MenuPath.Create(MenuPaths.RM_DpTableEditor, "05MoveDown"), null, BaseCommands.MoveDown, GT._("Move Down"), GT._("Move item down"), "moveDown",
                      DataPointTableEditorPredicates.DataPointTableEditorPredicate |
                      DataPointTableEditorPredicates.DataPointTableEditorItemViewPredicate);
  }
}
