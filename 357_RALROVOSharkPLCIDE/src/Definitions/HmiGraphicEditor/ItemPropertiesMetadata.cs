/*
 * Supplies property-grid metadata for five HMI resource properties: translated display names,
 * empty hints, read-only flags and, for the preview, a grid order.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.ComponentModel.Composition;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public static class ItemPropertiesMetadata
	{
		/// <summary>
		/// Shown read-only under a translated display name with an empty hint.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_RelativeSourceMetadata = MetadataDefinition.Create(HmiResourceItemProperties.RelativeSourceProperty,
			MetadataProperties.DisplayName, _("Relative Source"),
			MetadataProperties.Hint, "",
			MetadataProperties.ReadOnlyInPropertyGrid, true
		);
		
		/// <summary>
		/// Treated the same way as the relative source.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_OriginalSourceMetadata = MetadataDefinition.Create(HmiResourceItemProperties.OriginalSourceProperty,
			MetadataProperties.DisplayName, _("Original Source"),
			MetadataProperties.Hint, "",
			MetadataProperties.ReadOnlyInPropertyGrid, true
		);
		
		/// <summary>
		/// This dictionary and the copy-paste Guid below are both marked read-only and not
		/// editable, and get no display name.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_RecreatedResourcesMetadata = MetadataDefinition.Create(HmiResourceItemProperties.RecreatedResourcesProperty,
			MetadataProperties.ReadOnlyInPropertyGrid, true,
			MetadataProperties.EditableInPropertyGrid, false
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_CopyPasteContentGuidMetadata = MetadataDefinition.Create(HmiResourceItemProperties.CopyPasteContentGuidProperty,
			MetadataProperties.ReadOnlyInPropertyGrid, true,
			MetadataProperties.EditableInPropertyGrid, false
		);

		/// <summary>
		/// The preview gets order 1100 in the grid and is read-only, matching its property, whose
		/// setter throws.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_ImagePreviewMetadata = MetadataDefinition.Create(HmiResourceItemProperties.ImagePreviewProperty,
			MetadataProperties.DisplayName, _("Preview"),
			MetadataProperties.Hint, "",
			MetadataProperties.PropertyGridOrder, 1100,
			MetadataProperties.ReadOnlyInPropertyGrid, true
		);
	}
}
