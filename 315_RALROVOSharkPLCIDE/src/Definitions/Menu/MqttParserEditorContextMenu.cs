/*
 * Defines the "MQTT parser editor" context-menu folder and its items for adding or removing keys,
 * marking values as strings or plain values, and adding or linking data points. Visibility is
 * driven by predicates over the current menu contexts. The whole folder is hidden unless some
 * context is an MqttParserEditorDialog. Key items also need a SimpleJPathParserEditorView with
 * ShowKeys on, and string items need one with ShowStrings on. Data point items need the data point
 * view of either a JPath parser editor or a text formatter editor to have focus. Each item invokes
 * a command from MqttParserEditorCommands.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    static class MqttParserEditorContextMenu
    {
        /// <summary>
        /// Every item path below is built under this root with MenuPath.Create.
        /// </summary>
        public static readonly MenuPath CM_MQTTParserEditorDialog = MenuPath.Create("11 MQTTParserDialog");

        /// <summary>
        /// Declares the folder itself with a translated title and an empty description string.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_MQTTParserEditorDialog_MenuFolder = MenuPart.Define(
            CM_MQTTParserEditorDialog,
            GT._("MQTT parser editor"),
            string.Empty,
            null, true, true);


        private static readonly MenuEnumerablePredicate m_JpathParserEditorViewPresent
            = PredicateSources.Contexts.Any(t => t is SimpleJPathParserEditorView);

        /// <summary>
        /// Property pattern: true only when some context is a SimpleJPathParserEditorView whose
        /// ShowKeys is true.
        /// </summary>
        private static readonly MenuEnumerablePredicate m_JpathParserEditorViewPresent_WithKeys
            = PredicateSources.Contexts.Any(t => t is SimpleJPathParserEditorView {ShowKeys: true});

        /// <summary>
        /// Same check as above, but on ShowStrings.
        /// </summary>
        private static readonly MenuEnumerablePredicate m_JpathParserEditorViewPresent_WithStrings
            = PredicateSources.Contexts.Any(t => t is SimpleJPathParserEditorView {ShowStrings: true});

        /// <summary>
        /// Nested property pattern: the DataPointsView must be non-null and have IsFocused set to
        /// true.
        /// </summary>
        private static readonly MenuEnumerablePredicate m_JpathParserEditorView_DataPointsActive
            = PredicateSources.Contexts.Any(t => t is SimpleJPathParserEditorView {DataPointsView: {IsFocused: true}});
        
        private static readonly MenuEnumerablePredicate m_TextFormatterEditorView_DataPointsActive
            = PredicateSources.Contexts.Any(t => t is TextFormatterEditorView {DataPointsView: {IsFocused: true}});

        /// <summary>
        /// The predicates are combined with |, so the data point items appear when either editor
        /// kind has its data point view focused.
        /// </summary>
        private static readonly MenuEnumerablePredicate m_TextOrJsonEditor_DataPointsActive
            = m_JpathParserEditorView_DataPointsActive | m_TextFormatterEditorView_DataPointsActive;
        
        /// <summary>
        /// The predicate is negated, so the folder is hidden whenever no context is an
        /// MqttParserEditorDialog; the item predicates below then narrow the folder further.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_MQTTParserEditorDialog_Hide = MenuPart.ModifyHide(
            CM_MQTTParserEditorDialog,
            !PredicateSources.Contexts.Any(t => t is MqttParserEditorDialog));

        /// <summary>
        /// Add Key and Remove Key share the ShowKeys predicate, so the two items appear and
        /// disappear together.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_AddSimpleKey = MenuPart.Define(
            MenuPath.Create(CM_MQTTParserEditorDialog, "10_AddSimpleKey"),
            null,
            MqttParserEditorCommands.AddSimpleKey,
            GT._("Add Key"),
            GT._("Add Key"),
            otherPredicateDefinitions: 
            m_JpathParserEditorViewPresent_WithKeys);

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_RemoveSimpleKey = MenuPart.Define(
            MenuPath.Create(CM_MQTTParserEditorDialog, "11_RemoveSimpleKey"),
            null,
            MqttParserEditorCommands.RemoveSimpleKey,
            GT._("Remove Key"),
            GT._("Remove Key"),
            otherPredicateDefinitions: 
            m_JpathParserEditorViewPresent_WithKeys);
        
        /// <summary>
        /// The tooltip shows the quoted form the mapping takes once a value is treated as a string.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_AddStringPattern = MenuPart.Define(
            MenuPath.Create(CM_MQTTParserEditorDialog, "10_AddStringPattern"),
            null,
            MqttParserEditorCommands.AddStringPattern,
            GT._("Treat as string"),
            GT._("Value will be written with quotes as a string (\"temperature\": \"21.5°C\")"),
            otherPredicateDefinitions: 
            m_JpathParserEditorViewPresent_WithStrings);

        /// <summary>
        /// This is the counterpart of the string item and shares its ShowStrings predicate. The
        /// tooltip shows the unquoted form.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_RemoveStringPattern = MenuPart.Define(
            MenuPath.Create(CM_MQTTParserEditorDialog, "11_RemoveStringPattern"),
            null,
            MqttParserEditorCommands.RemoveStringPattern,
            GT._("Treat as value"),
            GT._("Mapping will be written without quotes (\"temperature\": 21.5)"),
            otherPredicateDefinitions: 
            m_JpathParserEditorViewPresent_WithStrings);
        
        /// <summary>
        /// Unlike the key and string items, the data point items depend on focus, not on view
        /// flags.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_AddDataPoint = MenuPart.Define(
            MenuPath.Create(CM_MQTTParserEditorDialog, "00_AddDataPoint"),
            null,
            MqttParserEditorCommands.AddDataPoint,
            GT._("Add Data Point"),
            GT._("Add Data Point"),
            otherPredicateDefinitions: 
            m_TextOrJsonEditor_DataPointsActive);
        
        /// <summary>
        /// Shares the predicate for a focused data point view in either editor with Add Data Point.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_LinkDataPoint = MenuPart.Define(
            MenuPath.Create(CM_MQTTParserEditorDialog, "01_LinkDataPoint"),
            null,
            MqttParserEditorCommands.LinkDatapoint,
            GT._("Link Data Point"),
            GT._("Link Data Point"),
            otherPredicateDefinitions: 
            m_TextOrJsonEditor_DataPointsActive);

    }
}
