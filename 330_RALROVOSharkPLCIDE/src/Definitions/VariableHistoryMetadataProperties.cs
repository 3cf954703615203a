using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// (written from its callers: the variables' history grid rules and the log's Import Variables
    /// command): a variable's "for history import" flag, set in the variable browser's property grid on a
    /// variable model or an FBD node and saved with it; Import Variables takes the flagged variables of a
    /// controller into a history log (as 312's HMI import and 156's SCADA import flags).
    /// </summary>
    public static class VariableHistoryMetadataProperties
    {
        [ItemDefinition,
        Definition("library.metadata.vmodel"),
        Definition("library.metadata.call"),
        Definition("library.metadata.parameter"),
        Definition("library.metadata.common"),
        Definition(typeof(FbdNode))]
        public static readonly PropertyDefinitionBase<bool> HistoryImportProperty = PropertyDefinitions.DefineSimple<bool>(
            "VariableHistoryMetadataProperties.HistoryImport", false, null, PropertyFlags.Normal);

        /// <summary>
        /// False while the flag holds its default (nothing set), so no default is made for the target; else the flag.
        /// </summary>
        public static bool GetHistoryImportDeferred(object target)
        {
            return !HistoryImportProperty.HasDefaultValue(target) && HistoryImportProperty.Get(target);
        }

        public static bool GetHistoryImportDeferred(this VariableModel variable) => GetHistoryImportDeferred((object)variable);
    }
}
