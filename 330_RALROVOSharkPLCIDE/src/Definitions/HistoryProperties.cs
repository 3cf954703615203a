/*
 * Defines a boolean property, keyed "VariableModelHistoryLogProperties.UsedInHistoryLog",
 * defaulting to false and flagged Visible, declared for four library metadata keys and for
 * FbdNode.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

namespace RALROVO.SharkPLC.IDE.Definitions {
    public static class HistoryProperties {
        /// <summary>
        /// Each Definition attribute names one target: four by string key and one by the FbdNode
        /// type.
        /// </summary>
        [ItemDefinition,
        Definition("library.metadata.vmodel"),
        Definition("library.metadata.call"),
        Definition("library.metadata.parameter"),
        Definition("library.metadata.common"),
        Definition(typeof(FbdNode))]
        public static readonly PropertyDefinitionBase<bool> UsedInHistoryLog = PropertyDefinitions.DefineSimple<bool>(
            "VariableModelHistoryLogProperties.UsedInHistoryLog", false, null,
            PropertyFlags.Visible);
    }
}
