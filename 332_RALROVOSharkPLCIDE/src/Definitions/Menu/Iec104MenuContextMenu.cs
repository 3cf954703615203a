/*
 * Registers the IEC 104 entries of the context menu: an Add Variable item for the server variables
 * editor, and Export and Import items inside the shared export/import group. The Menu attribute
 * marks each static field as a context-menu part. Visibility comes from the predicates in
 * Iec104MenuPredicates, except for the group itself, which this class modifies directly.
 */
using System.Linq;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationChannel.ViewModel;
using RALROVO.SharkPLC.IDE.Definitions.Dialogs.ViewModel;
using RALROVO.SharkPLC.IDE.Definitions.Language.STLibrary.ViewModel;
using RALROVO.SharkPLC.IDE.Definitions.Solution.ViewModel;
using RALROVO.SharkPLC.IDE.Definitions.Xi32ServerEditor.ViewModel;
using RALROVO.SharkPLC.IDE.Views.Symbolic;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    // ReSharper disable InconsistentNaming
    internal static class Iec104MenuContextMenu
    {
        /// <summary>
        /// Placed under the CM_Specific path, with a localized label, and shown only when a context
        /// is an IEC 104 server variables editor.
        /// </summary>
        [Menu(MenuType = ApplicationModel.Infrastructure.MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_AddVariable_MenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "Add iec104 variable"),
                Iec104ServerEditorCommands.AddVariable,
                GT._("Add Variable"),
                Iec104MenuPredicates.AnyIec104ServerVariablesEditor);
        /// <summary>
        /// Changes the existing export/import group rather than defining a new one. It makes the
        /// group visible when any context is a server device or a server channel, whatever the
        /// protocol, because the two flags are combined with a bitwise or.
        /// </summary>
        [Menu(MenuType = ApplicationModel.Infrastructure.MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ExportImportServerDevicelMenuItem =
            MenuPart.ModifyShow(BaseMenuPaths.CM_ExportImport,
                PredicateSources.Contexts.Any(IsItem.ServerDevice | IsItem.ServerChannel));

        /// <summary>
        /// Export and Import narrow this further: both entries show only for a server device on an
        /// IEC 104 channel. Other devices and channels therefore see the group without these two
        /// entries.
        /// </summary>
        [Menu(MenuType = ApplicationModel.Infrastructure.MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ExporttMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_ExportImport, "HwServerModeExportIec104Device"), null,
                Iec104ServerEditorCommands.ExportDevice,
                GT._("Export"),
                (string)null,
                (string)null,
                Iec104MenuPredicates.AnyIec104ServerDevice);
        [Menu(MenuType = ApplicationModel.Infrastructure.MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ImportMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_ExportImport, "HwServerModelmportIec104Device"), null,
                Iec104ServerEditorCommands.ImportDevice,
                GT._("Import"),
                (string)null,
                (string)null,
                Iec104MenuPredicates.AnyIec104ServerDevice);
        
    }
}
