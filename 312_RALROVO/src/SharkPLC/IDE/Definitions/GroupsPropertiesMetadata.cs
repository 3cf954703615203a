/*
 * Attaches metadata to GroupsProperties.Groups so the property grid hides it and does not offer it
 * for editing.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions {
    static internal class GroupsPropertiesMetadata {

        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        static readonly MetadataDefinition m_GroupsParametersViewMetadata = MetadataDefinition.Create( GroupsProperties.Groups,
            MetadataProperties.EditableInPropertyGrid, false,
            MetadataProperties.HideInPropertyGrid, true
        );
    }
}
