/*
 * Builds the property-grid metadata for the code unit properties. Each private static field pairs
 * one CodeUnitProperties key with key/value settings such as display name, hint, grid order, hide
 * flag and read-only flag. The arguments to Create alternate between a MetadataProperties key and
 * its value. The fields are marked with ItemDefinition and
 * Definition(typeof(PropertyDefinitionBase)) and are never read inside the class itself.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
	static class CodeUnitPropertiesMetadata
	{
        /// <summary>
        /// Namespace and Version set no ReadOnlyInPropertyGrid entry, so, unlike the kind and
        /// language entries below, they carry no read-only flag.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CodeUnitNamespacePropertyMetadata = 
            MetadataDefinition.Create(
                CodeUnitProperties.CodeUnitNamespaceProperty,
                    MetadataProperties.DisplayName, GT._("Namespace"),
                    MetadataProperties.Hint, GT._("The namespace the declaration will reside in"),
                    MetadataProperties.PropertyGridOrder, -2);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_VersionPropertyMetadata = 
            MetadataDefinition.Create(CodeUnitProperties.VersionProperty,
				MetadataProperties.DisplayName, GT._("Version"),
				MetadataProperties.Hint, GT._("Version of the code unit"),
				MetadataProperties.PropertyGridOrder, -2);

		/// <summary>
		/// Code kind is given a name and hint like the editable entries, but is flagged read-only
		/// in the grid.
		/// </summary>
		[ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CodeUnitKindPropertyMetadata = 
            MetadataDefinition.Create(CodeUnitProperties.CodeUnitKindProperty,
                    MetadataProperties.DisplayName, GT._("Code Kind"),
                    MetadataProperties.Hint, GT._("The kind of declaration"),
                    MetadataProperties.PropertyGridOrder, -2,
                    MetadataProperties.ReadOnlyInPropertyGrid, true);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_CodeUnitLanguageTypePropertyMetadata = 
            MetadataDefinition.Create(CodeUnitProperties.CodeUnitLanguageTypeProperty,
				MetadataProperties.DisplayName, GT._("Implementation Language"),
				MetadataProperties.Hint, GT._("The language the declaration(s) is implemented in"),
				MetadataProperties.PropertyGridOrder, -2,
				MetadataProperties.ReadOnlyInPropertyGrid, true);

        /// <summary>
        /// The two name properties are hidden from the grid, so they carry only the hide flag, with
        /// no display name, hint or order.
        /// </summary>
        [ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_DeclarationFullNamePropertyMetadata = 
            MetadataDefinition.Create(CodeUnitProperties.DeclarationFullNameProperty,
				MetadataProperties.HideInPropertyGrid, true);

        [ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_FullnamePropertyMetadata = 
            MetadataDefinition.Create(CodeUnitProperties.FullnameProperty,
				MetadataProperties.HideInPropertyGrid, true);

		/// <summary>
		/// Only this entry sets HideInPropertyGrid to false explicitly, and with the read-only flag
		/// the resulting declaration is shown but not editable. Every visible entry uses order -2,
		/// so this value alone does not rank them against each other.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_DeclarationReferencePropertyMetadata = 
            MetadataDefinition.Create(CodeUnitProperties.DeclarationReference,
				MetadataProperties.DisplayName, GT._("Resulting Declaration"),
				MetadataProperties.Hint, GT._("The declaration which results from this code unit"),
				MetadataProperties.PropertyGridOrder, -2,
				MetadataProperties.HideInPropertyGrid, false,
				MetadataProperties.ReadOnlyInPropertyGrid, true);
    }
}
