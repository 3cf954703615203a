/*
 * Attaches property grid display metadata to the properties declared in FbdModelProperties.
 * WriteOnChange gets only a localized display name. The note properties also get a grid order of
 * Title 0, Type 1, Text 2, Image 3 and Color 9, while Collapsed is hidden from the grid.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using Color=System.Windows.Media.Color;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	internal static class FbdModelPropertiesMetadata
	{
		/// <summary>
		/// Only a display name is set here, so this property keeps the grid's default ordering.
		/// </summary>
		[Definition(typeof (PropertyDefinitionBase))]
		[ItemDefinition]
		private static readonly MetadataDefinition m_WriteOnlyOnChangePropertyMetadata =
			MetadataDefinition
				.Create(FbdModelProperties.WriteOnChange,
						MetadataProperties.DisplayName, GT._("Write on Change")
				);

		#region Properties FBD Note Metadata

		[Definition(typeof (PropertyDefinitionBase))]
		[ItemDefinition]
		private static readonly MetadataDefinition m_TitlePropertyMetadata =
			MetadataDefinition
				.Create(FbdModelProperties.Title,
						MetadataProperties.DisplayName, GT._("Title"),
						MetadataProperties.PropertyGridOrder, 0
				);

		[Definition(typeof (PropertyDefinitionBase))]
		[ItemDefinition]
		private static readonly MetadataDefinition m_NoteTypePropertyMetadata =
			MetadataDefinition
				.Create(FbdModelProperties.NoteType,
						MetadataProperties.DisplayName, GT._("Type"),
						MetadataProperties.PropertyGridOrder, 1
				);

		/// <summary>
		/// Collapsed is hidden from the property grid and has no order, so it can be changed only
		/// by other means, not in the grid.
		/// </summary>
		[Definition(typeof (PropertyDefinitionBase))]
		[ItemDefinition]
		private static readonly MetadataDefinition m_CollapsedPropertyMetadata =
			MetadataDefinition
				.Create(FbdModelProperties.Collapsed,
						MetadataProperties.DisplayName, GT._("Collapsed"),
						MetadataProperties.HideInPropertyGrid, true
				);

		[Definition(typeof (PropertyDefinitionBase))]
		[ItemDefinition]
		private static readonly MetadataDefinition m_TextPropertyMetadata =
			MetadataDefinition
				.Create(FbdModelProperties.Text,
						MetadataProperties.DisplayName, GT._("Text"),
						MetadataProperties.PropertyGridOrder, 2
				);

		[Definition(typeof (PropertyDefinitionBase))]
		[ItemDefinition]
		private static readonly MetadataDefinition m_ImageNamePropertyMetadata =
			MetadataDefinition
				.Create(FbdModelProperties.ImageName,
						MetadataProperties.DisplayName, GT._("Image"),
						MetadataProperties.PropertyGridOrder, 3
				);

		/// <summary>
		/// Order 9 places Color after Image at 3 and therefore last among the visible note
		/// properties.
		/// </summary>
		[Definition(typeof (PropertyDefinitionBase))]
		[ItemDefinition]
		private static readonly MetadataDefinition m_ColorPropertyMetadata =
			MetadataDefinition
				.Create(FbdModelProperties.Color,
						MetadataProperties.DisplayName, GT._("Color"),
						MetadataProperties.PropertyGridOrder, 9
				);

		#endregion
	}
}
