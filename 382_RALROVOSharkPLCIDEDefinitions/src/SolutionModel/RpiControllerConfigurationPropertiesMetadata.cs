/*
 * Attaches property-grid metadata for the UniPi settings. The UnipiSpecificParameters type gets a
 * group name, the UnipiSpecific container property is flagged hidden, and the two SSH properties
 * get display names. All user-facing text goes through GT._ for translation.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using System;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	/// <summary>
	/// Represents the Rpi-specific metadata of controller configuration parameters properties in editding document.
	/// </summary>
	static class RpiControllerConfigurationPropertiesMetadata
	{
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition unipiSpecificMeta = MetadataDefinition.Create(typeof(UnipiSpecificParameters),
			MetadataProperties.PropertyGridGroupName, GT._("UniPi specific"));

		/// <summary>
		/// HideInPropertyGrid is set to true on the container property itself, while its type keeps
		/// the group name above.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition unipiSpec
			= MetadataDefinition.Create(RpiControllerConfigurationProperties.UnipiSpecific,
				MetadataProperties.HideInPropertyGrid, true);


		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition unipiSpecSshEnable
			= MetadataDefinition.Create(UnipiSpecificParameters.SshServerEnableProperty,
				MetadataProperties.DisplayName, GT._("SSH Enabled"));

		/// <summary>
		/// Labels the password property; only the display name is set here, with no other metadata.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition unipiSpecSshUnipiPassword = MetadataDefinition.Create(UnipiSpecificParameters.SshUnipiPasswordProperty,
				MetadataProperties.DisplayName, GT._("SSH Password for UniPi user"));
	}
}
