/*
 * Attaches metadata to UserRightsProperties.UserRightProperty so the property grid hides the user
 * list and does not offer it for editing.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions {
    static internal class UserRightsMetadata {

        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        static readonly MetadataDefinition m_UserRigthsEditorParametersViewMetadata = MetadataDefinition.Create(UserRightsProperties.UserRightProperty,
            MetadataProperties.EditableInPropertyGrid, false,
            MetadataProperties.HideInPropertyGrid, true
        );

    }
}
