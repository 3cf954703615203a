/*
 * Registers item metadata for the "device" key so that it accepts "dpcouple" items as children.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using System.Collections.Generic;
    using RALROVO.ApplicationModel.Infrastructure.Document;

    /// <summary>
    /// Item metadata for simple mode
    /// </summary>
    internal static class ItemMetadata
    {
        /// <summary>
        /// The child-key set holds only "dpcouple", which is the same key that
        /// PredicateDataPointCouple tests for.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Item))]
        private static readonly MetadataDefinition propertymetadata0 = MetadataDefinition.Create("device",
                    MetadataProperties.ValidChildKeys, new HashSet<string>() { "dpcouple" });
    }
}
