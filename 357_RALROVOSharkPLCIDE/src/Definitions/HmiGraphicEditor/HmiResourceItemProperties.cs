/*
 * Declares the item properties of HMI image resources and their folders. An image's path is stored
 * as RelativeSource. The temporary Source property converts it to and from an absolute URI against
 * the item's nearest definition stream directory, and the file info, extension and file name are
 * derived from it. ImageDocument wraps the file info so that the two standalone-part metadata
 * entries at the end can expose the image file as a part of both regular and default images, using
 * the extension, the name and the fixed HmiResources folder. Copy and paste are switched off for
 * the default images, styles and directory.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	/// <summary>
	/// Every member is a static property or metadata definition, and its Definition attributes list
	/// item-definition names such as "hmi_resources_image".
	/// </summary>
	public static class HmiResourceItemProperties
	{
		/// <summary>
		/// Absolute source of the resource.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_resources_image")]
		[Definition("hmi_resources_default_image")]
		public static readonly TemporaryPropertyDefinition<Uri, object> SourceProperty = new TemporaryPropertyDefinition<Uri, object>("Temporary.Source",
			getter: x =>
			{
				// With no stored relative URI there is no absolute source, and the directory is
				// only read when a relative URI exists.
				Uri relativeUri = RelativeSourceProperty.Get(x);
				if (relativeUri == null)
					return null;
				return ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(x).MakeAbsoluteUriFromRelative(relativeUri);
			},
			setter: (x, value) =>
			{
				// Clearing the absolute source clears the stored relative one without reading the
				// working directory.
				if (value == null)
				{
					RelativeSourceProperty.Set(x, null);
					return;
				}
				string workingDirectory = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(x);
				// The absolute value is not kept; a later Get rebuilds it from this relative URI
				// and whatever the directory is at that time.
				Uri relativeUri = value.CreateRelativeUri(workingDirectory);
				RelativeSourceProperty.Set(x, relativeUri);
			});

		/// <summary>
		/// Source of the resource relative to the HmiResources folder.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_resources_image")]
		[Definition("hmi_resources_default_image")]
		public static readonly SimplePropertyDefinition<Uri> RelativeSourceProperty
			= PropertyDefinitions.DefineSimple<Uri>("RelativeSource", null, null,
				PropertyFlags.Serializable | PropertyFlags.AffectsDirtying | PropertyFlags.HiddenAttribute);

		/// <summary>
		/// In case this resource was copied recreated and has new relative source, this property holds original path in case
		/// user had changed resource's image.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_resources_image")]
		[Definition("hmi_resources_default_image")]
		public static readonly SimplePropertyDefinition<Uri> OriginalSourceProperty
			= PropertyDefinitions.DefineSimple<Uri>("OriginalSource", null, null,
				PropertyFlags.Serializable | PropertyFlags.AffectsDirtying | PropertyFlags.HiddenAttribute);

		/// <summary>
		/// Defined only for hmi_resources_image, and flagged CopySerializable rather than
		/// Serializable like the source properties.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_resources_image")]
		public static readonly SimplePropertyDefinition<Guid> CopyPasteContentGuidProperty = PropertyDefinitions
			.DefineSimple<Guid>(typeof(HmiImageResource).FullName + ".CopyPasteContentGuid", Guid.Empty, null,
				PropertyFlags.CopySerializable | PropertyFlags.HiddenAttribute | PropertyFlags.AffectsDirtying);

		/// <summary>
		/// Lives on the resources root directory; when it is unset, the default factory returns a
		/// new empty dictionary keyed by Guid.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_resources_root_directory")]
		public static readonly SimplePropertyDefinition<Dictionary<Guid, ItemReference>> RecreatedResourcesProperty
			= PropertyDefinitions.DefineSimple<Dictionary<Guid, ItemReference>>("RecreatedResources", null, x => new Dictionary<Guid, ItemReference>(),
				PropertyFlags.AffectsDirtying | PropertyFlags.Serializable | PropertyFlags.HiddenAttribute);

		[ItemDefinition]
		[Definition("hmi_resources_image")]
		private static readonly TemporaryPropertyDefinition<System.IO.FileInfo, object> FileInfoProperty = new TemporaryPropertyDefinition<System.IO.FileInfo, object>("Temporary.FileInfo",
			x =>
			{
				// Returns null unless Source resolves to an absolute file URI, for example on an
				// item with no RelativeSource; LocalPath is unescaped before the FileInfo is
				// built.
				Uri source = SourceProperty.Get(x);
				if (source == null || !source.IsFile || !source.IsAbsoluteUri)
					return null;
				return new System.IO.FileInfo(Uri.UnescapeDataString(source.LocalPath));
			}, (x, value) => { throw new NotSupportedException(); });

		/// <summary>
		/// The default creates a DummyCopyDocument over FileInfoProperty for each item, and the
		/// standalone-part metadata below names this property as the part's document.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_resources_image")]
		public static readonly SimplePropertyDefinition<ApplicationModel.Infrastructure.HelperStructures.DummyCopyDocument> ImageDocumentProperty
			= new SimplePropertyDefinition<ApplicationModel.Infrastructure.HelperStructures.DummyCopyDocument>(nameof(ImageDocumentProperty), null,
				i => new ApplicationModel.Infrastructure.HelperStructures.DummyCopyDocument(FileInfoProperty, i), isInternal: false, isReadonly: false, flags: PropertyFlags.CopySerializable);

		[ItemDefinition]
		[Definition("hmi_resources_image")]
		public static readonly TemporaryPropertyDefinition<HmiImageResource, object> ImagePreviewProperty = new TemporaryPropertyDefinition<HmiImageResource, object>(
				"Temporary." + typeof(HmiImageResource).Namespace + ".ImagePreview",
				getter: x =>
				{
					// Only image and default-image items get a preview, looked up by item
					// reference through HmiResourcesManager.Current; any other target gets null.
					if (x is Item item && item.IsAnyItemOf("hmi_resources_default_image", "hmi_resources_image"))
						return HmiResourcesManager.Current.GetImageResource(item.GetRef());
					return null;
				},
				setter: (x, value) => { throw new NotSupportedException(); }
			);

		/// <summary>
		/// If true, item supports copy.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_resources_default_image")]
		[Definition("hmi_default_graphic_gadget_styles")]
		[Definition("hmi_resources_default_directory")]
		public static readonly PropertyDefinitionBase m_SupportsCopyOverride = PropertyDefinitions
			.OverrideGet<bool>(ItemProperties.SupportsCopyProperty, x => false);

		/// <summary>
		/// If true, item supports paste.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_resources_default_directory")]
		public static readonly PropertyDefinitionBase m_SupportsPasteOverride = PropertyDefinitions
			.OverrideGet<bool>(ItemProperties.SupportsPasteProperty, x => false);

		/// <summary>
		/// Reuses the shared IsExpanded property so that the three resource directory kinds also
		/// carry it.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_resources_directory")]
		[Definition("hmi_resources_root_directory")]
		[Definition("hmi_resources_default_directory")]
		private static readonly SimplePropertyDefinition<bool?> m_IsExpandedProperty = ItemProperties.IsExpandedProperty;

		private static readonly TemporaryPropertyDefinition<string, object> ExtensionProperty = new TemporaryPropertyDefinition<string, object>("Temporary.HmiResourceImage.Extension",
			getter: x =>
			{
				Uri sourceUri = RelativeSourceProperty.Get(x);
				if (sourceUri == null)
					return null;
				// Example: a RelativeSource of "img/logo%20a.png" is unescaped to "img/logo
				// a.png", GetExtension gives ".png", and the dot is stripped to leave "png"; a
				// name with no extension yields an empty string.
				string ext = System.IO.Path.GetExtension(Uri.UnescapeDataString(sourceUri.OriginalString));
				if (ext.StartsWith(".", StringComparison.OrdinalIgnoreCase))
					ext = ext.Substring(1);
				return ext;
			},
			setter: (x, y) => { throw new DivideByZeroException(); }
		);

		/// <summary>
		/// File name of source (without extension)
		/// </summary>
		private static readonly TemporaryPropertyDefinition<string, object> FileNameProperty = new TemporaryPropertyDefinition<string, object>("Temporary.HmiResourceImage.FileName",
			getter: x =>
			{
				Uri sourceUri = RelativeSourceProperty.Get(x);
				if (sourceUri == null)
					return null;
				// Uses the same unescaping as the extension, so "img/logo%20a.png" gives "logo a".
				return System.IO.Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(sourceUri.OriginalString));
			},
			setter: (x, y) => { throw new DivideByZeroException(); }
		);

		/// <summary>
		/// Returns the same constant for every item; the stored relative source does not affect it.
		/// </summary>
		private static readonly TemporaryPropertyDefinition<string, object> RelativePathProperty = new TemporaryPropertyDefinition<string, object>("Temporary.HmiResourceImage.RelativePath",
			getter: x => "HmiResources",
			setter: (x, y) => { throw new DivideByZeroException(); });

		/// <summary>
		/// Standalone document parts metadata
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		private static readonly MetadataDefinition m_HmiResourcesImageStandalonePartsMetadata = MetadataDefinition.Create("hmi_resources_image",
			MetadataProperties.StandaloneParts,
				new[]
				{
					StandalonePartMetadata.Create(ImageDocumentProperty, ExtensionProperty, FileNameProperty, RelativePathProperty)
				}
		);

		/// <summary>
		/// Standalone document parts metadata
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		private static readonly MetadataDefinition m_HmiDefaultImageStandalonePartsMetadata = MetadataDefinition.Create("hmi_resources_default_image",
			MetadataProperties.StandaloneParts,
				new[]
				{
					StandalonePartMetadata.Create(ImageDocumentProperty, ExtensionProperty, FileNameProperty, RelativePathProperty)
				}
		);
	}
}
