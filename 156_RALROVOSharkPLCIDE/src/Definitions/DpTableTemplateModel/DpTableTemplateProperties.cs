/*
 * Declares two transient properties on a data-point table template: a visual tree key and a
 * hierarchy given as a string array. The metadata class hides both properties from the property
 * grid.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    public static class DpTableTemplateProperties
    {
        /// <summary>
        /// Keyed by this class's full name plus ".VisualTreeKey". The display name is "Visual
        /// tree", and with no default value the property starts out null.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(DpTableTemplate))]
        public static readonly PropertyDefinitionBase<string> VisualTreeKeyProperty = PropertyDefinitions.DefineSimple<string>(
            typeof(DpTableTemplateProperties).FullName + ".VisualTreeKey",
            "Visual tree",
            null,
            PropertyFlags.TransientByDefault);

        /// <summary>
        /// Has no display name and no default value. Like the visual tree key, it is transient by
        /// default.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(DpTableTemplate))]
        public static readonly PropertyDefinitionBase<string[]> HierarchyProperty = PropertyDefinitions.DefineSimple<string[]>(
            typeof(DpTableTemplateProperties).FullName + ".Hierarchy",
            null,
            null,
            PropertyFlags.TransientByDefault);
    }

    /// <summary>
    /// The two metadata definitions set HideInPropertyGrid on each property, so neither one shows
    /// up in the grid.
    /// </summary>
    static class DpTableTemplatePropertiesMetadata
    {
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_VisualTreeKeyMetadata = MetadataDefinition.Create(DpTableTemplateProperties.VisualTreeKeyProperty,
                                                                      MetadataProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_HierarchyMetadata = MetadataDefinition.Create(DpTableTemplateProperties.HierarchyProperty,
                                                                      MetadataProperties.HideInPropertyGrid, true);
    }
}
