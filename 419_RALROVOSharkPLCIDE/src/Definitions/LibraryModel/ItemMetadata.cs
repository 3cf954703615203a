/*
 * Registers, through the composition attributes, a metadata definition for items with target
 * "project". It declares one standalone part: a MetadataDocument kept under the key "smt" and
 * exposed as the Metadata property, with its boolean flag set.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    internal static class ItemMetadata
    {
        [ItemDefinition]
        [Definition(typeof(Item))]
        private static readonly MetadataDefinition m_ProjectStandalonePartsMetadata = MetadataDefinition.Create(
            target: "project",
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.StandaloneParts, new StandalonePartMetadata[]
            {
                StandalonePartMetadata.Create<MetadataDocument>("smt", MetadataProperties.Metadata, true)
            });
    }
}
