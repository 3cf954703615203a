/*
 * Hides both controller-level cloud-access properties from the property grid and marks their
 * groups initially collapsed.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public static class CloudAccessControllerPropertiesMetadata
	{
		/// <summary>
		/// The web entry also sets a two-segment group path, with Web Parameters before Cloud
		/// Access Parameters; the networking entry sets no path.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_WebParametersPropertyMetadata = MetadataDefinition.Create(
			CloudAccessControllerProperties.WebParametersProperty,
			MetadataProperties.HideInPropertyGrid, true,
			MetadataProperties.PropertyGridGroupPath, new PropertyPath
			{
				GT._("Web Parameters"),
				GT._("Cloud Access Parameters")
			},
			MetadataProperties.PropertyGridGroupInitiallyCollapsed, true);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_NetworkingParametersPropertyMetadata = MetadataDefinition.Create(
			CloudAccessControllerProperties.NetworkingParametersProperty,
			MetadataProperties.HideInPropertyGrid, true,
			MetadataProperties.PropertyGridGroupInitiallyCollapsed, true);
	}
}
