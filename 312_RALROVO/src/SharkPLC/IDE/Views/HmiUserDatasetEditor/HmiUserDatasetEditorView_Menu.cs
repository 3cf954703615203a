/*
 * Defines menu paths and predicates for the HMI user dataset editor, plus one context-menu part.
 * The predicates test the current contexts for instance editor, type editor or type node views,
 * and the "Add" entry is shown only when either editor kind is present.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes; //ApplicationModel
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext; //Core
using RALROVO.SharkPLC.IDE.Definitions.Menu; //IDE
using RALROVO.SharkPLC.IDE.Views.Utility;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
  public static class HmiUserDatasetEditorView_Menu
  {
    // Paths *************************************************
    public static readonly MenuPath CM_Specific_AddEntryFolder =
            MenuPath.Create(BaseMenuPaths.CM_Specific, "99 AddEntry");

    public static readonly MenuPath RM_DatasetEditor_Communication =
            MenuPath.Create("84 DatasetEditor_Communication");

    // The editor could be a TypeNode Editor or an InstanceEditor.
    public static readonly MenuEnumerablePredicate InstanceEditorPresent =
            PredicateSources.Contexts.Any(Extends<InstanceEditorView>.All);

    public static readonly MenuEnumerablePredicate TypeEditorPresent =
            PredicateSources.Contexts.Any(Extends<TypeEditorView>.All);

    /// <summary>
    /// The | operator combines the two, so this is true when either editor kind is among the
    /// contexts.
    /// </summary>
    public static readonly MenuEnumerablePredicate IsEditorPresent = InstanceEditorPresent | TypeEditorPresent;

    public static readonly MenuEnumerablePredicate IsTypeNodePresent = PredicateSources.Contexts.Any(Extends<TypeNodeView>.All);
 
    //Context Menu

    [Menu(MenuType = MenuType.Context)]
    internal static readonly MenuPartDefinition s_Context_Specific_AddEntryFolder =
            MenuPart.Define(CM_Specific_AddEntryFolder, GT._("Add"), string.Empty, null, false, false,
                            IsEditorPresent);
  }
}
