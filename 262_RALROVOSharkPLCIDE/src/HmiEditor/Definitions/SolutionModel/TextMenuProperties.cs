/*
 * Keeps the text-menu (LCD) settings of terminals and controllers: a definition path stored
 * relative to the device's nearest definition stream directory, and a template export record. The
 * assign methods write these two properties, and GetAssignedTemplate reads them back into a full
 * path. A stored path wins over the template's export path. The remaining properties and the
 * metadata class give defaults and property-grid grouping.
 */
using System;
using System.IO;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using GT = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel
{
	public static class TextMenuProperties
	{
		public static AssignedTemplateInfo GetAssignedTemplate(Item device)
		{
			// Other item kinds have no text menu, so they get null.
			if (device.IsAnyItemOf("terminal", "controller"))
			{
				var exportInfo = DeviceTemplate.Get(device);
				var deploymentDir = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(device);
				var definitionPath = DefinitionPath.Get(device);
				// With no stored path, the path is rebuilt from the linked template's export
				// location.
				if (string.IsNullOrEmpty(definitionPath))
				{
					var templateLink = exportInfo?.TargetTemplate;
					if (templateLink != null)
					{
						// The trailing separator makes Uri treat the deployment directory as a
						// folder, so its last segment is kept. E.g. dir C:\p\deploy and export
						// C:\p\hmi\m.txt give ../hmi/m.txt.
						var deploymentRelativeUri = new Uri(deploymentDir + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(templateLink.GetExportPath(device)));
						// The example becomes C:\p\deploy\..\hmi\m.txt: the path is unescaped,
						// uses backslashes and is prefixed with the directory.
						definitionPath = deploymentDir + Path.DirectorySeparatorChar + Uri.UnescapeDataString(deploymentRelativeUri.OriginalString).Replace("/", "\\");
					}
					else
					{
						// The warning is raised only when an export record exists but has no
						// resolvable target; a device with no record returns null silently.
						if (exportInfo != null) DeployTask.EmitWarning(device, new[] { device }, HmiTemplateValidationErrors.UnresolvedTemplateReferenceExportSkipped);
						return null;
					}
				}
				else
				{
					// A stored path is relative, so only the directory prefix is added.
					definitionPath = deploymentDir + Path.DirectorySeparatorChar + definitionPath;
				}
				return new AssignedTemplateInfo(exportInfo?.TargetTemplate, definitionPath);
			}
			return null;
		}

		public static void AssignTemplate(Item device, TemplateLink templateLink)
		{
			// A null device is a no-op; a null link clears both the path and the template record.
			if (device == null) return;
			if (templateLink == null)
			{
				DefinitionPath.Set(device, null);
				DeviceTemplate.Set(device, null);
				return;
			}
			// The new export record is built from the device's current one before its target link
			// is replaced.
			var exportInfo = new HmiTemplateExportInfo(DeviceTemplate.Get(device));
			HmiTemplateExportInfoProperties.TargetTemplateLink.Set(exportInfo, templateLink);
			DeviceTemplate.Set(device, exportInfo);
			// Only text templates also store a relative path, computed as in GetAssignedTemplate.
			// For any other template, the previously stored path stays as it was.
			if (templateLink.Template is HmiTextTemplate)
			{
				var deploymentDir = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(device);
				var relativeTemplateDir = Uri.UnescapeDataString(new Uri(deploymentDir + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(((HmiTextTemplate)templateLink.Template).GetExportPath(device))).OriginalString).Replace("/", "\\");
				DefinitionPath.Set(device, relativeTemplateDir);
			}
			DeviceTemplate.Set(device, exportInfo);
		}

		public static void AssignTemplateFile(Item device, string definitionPath)
		{
			if (device == null) return;
			// A file path replaces any template record, so the stored path then takes precedence
			// in GetAssignedTemplate. An empty or null path clears both properties.
			if (!string.IsNullOrEmpty(definitionPath))
			{
				var deploymentDir = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(device);
				// Same relative-path conversion as above. definitionPath must be absolute for new
				// Uri to accept it.
				var relativeDefinitionPath = Uri.UnescapeDataString(new Uri(deploymentDir + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(definitionPath)).OriginalString).Replace("/", "\\");
				DefinitionPath.Set(device, relativeDefinitionPath);
				DeviceTemplate.Set(device, null);
				return;
			}

			DefinitionPath.Set(device, null);
			DeviceTemplate.Set(device, null);
		}


		/// <summary>
		/// Stored relative to the nearest definition stream directory, not as an absolute path.
		/// </summary>
		[ItemDefinition]
		[Definition("terminal")]
		[Definition("controller")]
		public static readonly PropertyDefinitionBase<string> DefinitionPath = PropertyDefinitions.DefineSimple<string>("Hmi.TextMenuDefinitionPath", null, null);

		[ItemDefinition]
		[Definition("terminal")]
		[Definition("controller")]
		public static readonly PropertyDefinitionBase<HmiTemplateExportInfo> DeviceTemplate = PropertyDefinitions.DefineAggregable<HmiTemplateExportInfo>("Hmi.TextMenuDeviceTemplate", null, null);

		/// <summary>
		/// Controllers only; defaults to 30 seconds.
		/// </summary>
		[ItemDefinition]
		[Definition("controller")]
		public static readonly PropertyDefinitionBase<TimeSpan> BacklightDimDelay = PropertyDefinitions.DefineAggregable<TimeSpan>("Hmi.BacklightDimDelay", TimeSpan.FromSeconds(30), null);

		/// <summary>
		/// Controllers only; defaults to 5.
		/// </summary>
		[ItemDefinition]
		[Definition("controller")]
		public static readonly PropertyDefinitionBase<int> ScrollSpeed = PropertyDefinitions.DefineAggregable<int>("Hmi.ScrollSpeed", 5, null);
	}

	public static class TextMenuPropertiesMetadata
	{
		/// <summary>
		/// A shared group path that places all four properties under one translated property-grid
		/// heading.
		/// </summary>
		public static readonly PropertyPath TextParameters = new PropertyPath
		{
			GT._("LCD Parameters - integrated HMI editor")
		};


		/// <summary>
		/// Group order 10 through 40 lays the four properties out in declaration order.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_LcdMenuPath = MetadataDefinition.Create
		(
			TextMenuProperties.DefinitionPath,
			MetadataProperties.DisplayName, GT._("Definition Path"),
			MetadataProperties.Hint, GT._(""),
			MetadataProperties.PropertyGridGroupPath, TextParameters,
			MetadataProperties.PropertyGridGroupOrder, 10
		);


		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_DeviceHmiTemplateMetadata = MetadataDefinition.Create
		(
			TextMenuProperties.DeviceTemplate,
			MetadataProperties.DisplayName, GT._("Device Template"),
			MetadataProperties.Hint, GT._(""),
			MetadataProperties.PropertyGridGroupPath, TextParameters,
			MetadataProperties.PropertyGridGroupOrder, 20
		);


		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_BacklightDimMetadata = MetadataDefinition.Create
		(
			TextMenuProperties.BacklightDimDelay,
			MetadataProperties.DisplayName, GT._("Backlight Dim Timeout"),
			MetadataProperties.Hint, GT._(""),
			MetadataProperties.PropertyGridGroupPath, TextParameters,
			MetadataProperties.PropertyGridGroupOrder, 30
		);


		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ScrollSpeedMetadata = MetadataDefinition.Create
		(
			TextMenuProperties.ScrollSpeed,
			MetadataProperties.DisplayName, GT._("Scroll Speed [1-30]"),
			MetadataProperties.Hint, GT._(""),
			MetadataProperties.PropertyGridGroupPath, TextParameters,
			MetadataProperties.PropertyGridGroupOrder, 40
		);
	}
}
