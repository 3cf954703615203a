/*
 * Declares the context menu of the processor template editor dialog. It has one folder, which is
 * hidden unless a ProcessorTemplateEditorDialog is among the current contexts. Under that folder
 * it places key, string-pattern and data point commands. Each entry is gated by a predicate that
 * tests the contexts for a SimpleJPathParserEditorView or a TextFormatterEditorView in a given
 * state. Static initializers run in textual order, so each predicate must be declared above the
 * fields that use it.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System.ComponentModel.Composition;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// Context menu of the processor template editor dialog
    /// </summary>
    internal static class ProcessorTemplateEditorDialogContextMenu
    {
        /// <summary>
        /// Root path of this menu, which every entry below extends with MenuPath.Create.
        /// </summary>
        public static readonly MenuPath CM_MQTTParserEditorDialog = MenuPath.Create(
            "11 ProcessorTemplateEditor"
            );

        /// <summary>
        /// Folder entry at the root path, with the translated title shown as the submenu caption.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_MQTTParserEditorDialog_MenuFolder = MenuPart.Define(
            CM_MQTTParserEditorDialog,
            GT._("Message processor editor"),
            string.Empty, string.Empty, true, false
            );

        /// <summary>
        /// Each predicate below runs Any over the current contexts, so a single matching view is
        /// enough to enable an entry.
        /// </summary>
        static readonly MenuEnumerablePredicate m_JpathParserEditorViewPresent =
            PredicateSources
            .Contexts
            .Any(t => t is SimpleJPathParserEditorView);

        /// <summary>
        /// True only while a JSONPath parser view has ShowKeys set, so the key commands stay away
        /// from views that do not show keys.
        /// </summary>
        static readonly MenuEnumerablePredicate m_JpathParserEditorViewPresent_WithKeys =
            PredicateSources
            .Contexts
            .Any(t => t is SimpleJPathParserEditorView v && v.ShowKeys);

        /// <summary>
        /// Same as the key predicate but driven by ShowStrings, gating the string and value quoting
        /// commands.
        /// </summary>
        static readonly MenuEnumerablePredicate m_JpathParserEditorViewPresent_WithStrings =
            PredicateSources
            .Contexts
            .Any(t => t is SimpleJPathParserEditorView v && v.ShowStrings);

        /// <summary>
        /// Requires keyboard focus inside the view's data point list, not just the view's presence.
        /// </summary>
        static readonly MenuEnumerablePredicate m_JpathParserEditorView_DataPointsActive =
            PredicateSources
            .Contexts
            .Any(t => t is SimpleJPathParserEditorView v && v.DataPointsView.IsFocused);

        static readonly MenuEnumerablePredicate m_TextFormatterEditorView_DataPointsActive =
            PredicateSources
            .Contexts
            .Any(t => t is TextFormatterEditorView v && v.DataPointsView.IsFocused);

        /// <summary>
        /// Joins the two focus predicates with the | operator so both data point commands share one
        /// condition for either editor kind. Its operands must be initialized earlier in the class,
        /// or they would still be null here.
        /// </summary>
        static readonly MenuEnumerablePredicate m_TextOrJsonEditor_DataPointsActive =
            m_JpathParserEditorView_DataPointsActive
            | m_TextFormatterEditorView_DataPointsActive;

        /// <summary>
        /// Negates the dialog-present test, so the whole folder is hidden whenever no
        /// ProcessorTemplateEditorDialog is in the contexts.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_MQTTParserEditorDialog_Hide = MenuPart.ModifyHide(
            CM_MQTTParserEditorDialog,
            !PredicateSources
            .Contexts
            .Any(t => t is ProcessorTemplateEditorDialog)
            );


        
        // ## Add / remove key ##
        
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddSimpleKey = MenuPart
            .Define(
                MenuPath.Create(CM_MQTTParserEditorDialog, "10_AddSimpleKey"),
                null,
                ProcessorTemplateEditorCommands.AddSimpleKey,
                GT._("Add Key"),
                GT._("Add Key"),
                "",
                m_JpathParserEditorViewPresent_WithKeys
                );

        /// <summary>
        /// Uses the same predicate as Add Key, so adding and removing keys always appear together.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_RemoveSimpleKey = MenuPart
            .Define(
                MenuPath.Create(CM_MQTTParserEditorDialog, "11_RemoveSimpleKey"),
                null,
                ProcessorTemplateEditorCommands.RemoveSimpleKey,
                GT._("Remove Key"),
                GT._("Remove Key"),
                "",
                m_JpathParserEditorViewPresent_WithKeys
                );



        // ## Add / remove string ##
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddStringPattern = MenuPart
            .Define(
                MenuPath.Create(CM_MQTTParserEditorDialog, "10_AddStringPattern"),
                null,
                ProcessorTemplateEditorCommands.AddStringPattern,
                GT._("Treat as string"),
                GT._("Value will be written with quotes as a string (\"temperature\": \"21.5°C\")"),
                "",
                m_JpathParserEditorViewPresent_WithStrings
            );

        /// <summary>
        /// Counterpart of Treat as string; both entries stay visible together while strings are
        /// shown.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_RemoveStringPattern = MenuPart
            .Define(
                MenuPath.Create(CM_MQTTParserEditorDialog, "11_RemoveStringPattern"),
                null,
                ProcessorTemplateEditorCommands.RemoveStringPattern,
                GT._("Treat as value"),
                GT._("Mapping will be written without quotes (\"temperature\": 21.5)"),
                "",
                m_JpathParserEditorViewPresent_WithStrings
            );


        // ## Add / remove datapoint ##
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddDataPoint = MenuPart
            .Define(
                MenuPath.Create(CM_MQTTParserEditorDialog, "00_AddDataPoint"),
                null,
                ProcessorTemplateEditorCommands.AddDataPoint,
                GT._("Add Data Point"),
                GT._("Add Data Point"),
                "",
                m_TextOrJsonEditor_DataPointsActive
                );

        /// <summary>
        /// Shares the focus condition with Add Data Point, so linking is offered only where adding
        /// is.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_LinkDataPoint = MenuPart
            .Define(
                MenuPath.Create(CM_MQTTParserEditorDialog, "01_LinkDataPoint"),
                null,
                ProcessorTemplateEditorCommands.LinkDatapoint,
                GT._("Link Data Point"),
                GT._("Link Data Point"),
                "",
                m_TextOrJsonEditor_DataPointsActive
                );
    }
}
