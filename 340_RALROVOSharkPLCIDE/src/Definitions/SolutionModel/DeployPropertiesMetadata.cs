/*
 * Attaches metadata to DeployProperties.Deploy that sets HideInPropertyGrid to true, so the
 * property does not appear in the property grid even though it still exists on controller and
 * terminal items.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Hmi.Metadata;
using RALROVO.ApplicationModel.Model.ObjectModel;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.NetworkModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class DeployPropertiesMetadata
    {
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DeploySinglePropertyMetadata = MetadataDefinition.Create(
            DeployProperties.Deploy,
            MetadataProperties.HideInPropertyGrid, true
        );
    }
}
