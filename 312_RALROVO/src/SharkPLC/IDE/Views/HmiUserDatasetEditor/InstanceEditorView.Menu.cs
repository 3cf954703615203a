using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using European = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
  {
  /// <summary>
  ///   Набор команд в контексте редактора HMI User DataSet.
  /// </summary>
  internal static class InstanceEditorView_Menu
    {
    #region Поля и константы

    /// <summary>
    ///   Определение пункта меню добавление элемента.
    /// </summary>
    [Menu(MenuType = MenuType.ContextMenu)]

    internal static readonly MenuPartDefinition s_Context_Specific_AddInstance
      = MenuPart.Define( MenuPath.Create( HmiUserDatasetEditorView_Menu.CM_Specific_AddEntryFolder, "3 AddInstance" ),
                         HmiUserDatasetEditorCommands.AddRootEntry,
                         "Add New Instance"._(),
                         HmiUserDatasetEditorView_Menu.InstanceEditorPresent );

      #endregion
      }
  }
