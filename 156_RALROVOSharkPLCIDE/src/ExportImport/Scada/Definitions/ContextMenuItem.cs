using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.ExportImport.Scada.Definitions
{
  /// <summary>
  /// The fields below are never read in this class; the Menu attribute is what makes each
  /// definition visible to the menu composition.
  /// </summary>
  internal static class ContextMenuItem
  {
    /// <summary>
    /// Context menu item definition for 'Re-Import HMI variables' item
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.ContextMenu)]
    static readonly MenuPartDefinition m_Context_ReImportHmiTempalteMenuItem =
      MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "ReImportHmiTemplate_DpTableTemplate"),
      SolutionItemCommandsSCADA.ReImportHmiVariables,
      GT._("Re-Import HMI variables"),
      MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.OfType("dp_table_template")));

    /// <summary>
    /// Context menu item definition for invoking ReAssignHmiTemplate command
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.ContextMenu)]
    static readonly MenuPartDefinition m_ReAssignHmiTempalteMenuItem =
      MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "ReAssignHmiTemplate_DpTableTemplate"),
      SolutionItemCommandsSCADA.ReAssignHmiTemplate,
      GT._("Re-Assign HMI template"),
      MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.OfType("dp_table_template")));

    /// <summary>
    /// Shows the 'Open Editor' context menu item for data point table templates
    /// </summary>
    [Menu(MenuType = RALROVO.ApplicationModel.Infrastructure.MenuType.ContextMenu)]
    static readonly MenuPartDefinition m_OpenEditorMenuItem =
      MenuPart.ModifyShow(
        SolutionMenuPaths.CM_OpenEditor,
        MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.OfType("dp_table_template")));
  }
}
