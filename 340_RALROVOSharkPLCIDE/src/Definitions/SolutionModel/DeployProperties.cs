/*
 * Declares the Deploy property: a read-only aggregable property whose value is a persistent
 * string-to-bool table. It is registered under the key Deploy.DeployProperty for controller and
 * terminal items.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Hmi;
using RALROVO.ApplicationModel.Model.ObjectModel;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.NetworkModel;
using TagBindings = RALROVO.Core.Persistence.SerializationHelpers.PersistentHashtable<string, bool>;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class DeployProperties
    {
        #region Exported Code

        /// <summary>
        /// The item-definition and definition attributes attach this property to both item types;
        /// the two null arguments are passed unchanged to DefineAggregable.
        /// </summary>
        [ItemDefinition]
        [Definition(CmxNames.Item.Controller)]
        [Definition(CmxNames.Item.Terminal)]
        public static readonly PropertyDefinitionBase<TagBindings> Deploy = PropertyDefinitions.DefineAggregable<TagBindings>
        (
            "Deploy.DeployProperty",
            null,
            null,
            // The wide-column display flags (WideColumn, …ValueIsText, …ValueIsEditable) have no bit
            // left in PropertyFlags and nothing reads them: dropped
            PropertyFlags.ReadOnly
        );
        #endregion
    }
}
