/*
 * Attaches property-grid metadata to DeviceCloudAccessLinkParameters: one group name for the whole
 * type, plus a display name, writability when prototyped and a grid position for each of the
 * channel id, user and password properties. Each entry is a private static field that nothing here
 * reads. The ItemDefinition and Definition attributes mark it, and Definition's argument tells
 * which kind of target it describes.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	internal static class DeviceCloudAccessLinkParametersMetadata
	{
		/// <summary>
		/// Keyed by the parameters type itself, so the translated group name covers that type
		/// rather than a single property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition propertymetadata8 = MetadataDefinition.Create(typeof(DeviceCloudAccessLinkParameters),
			MetadataProperties.PropertyGridGroupName, GT._("Cloud Access Parameters"));
		
		/// <summary>
		/// The orders 101, 102 and 103 place the channel id, then the user, then the password, in
		/// that sequence in the grid.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition propertymetadataChannelIdProperty = MetadataDefinition.Create(DeviceCloudAccessLinkParameters.ChannelIdProperty,
			MetadataProperties.DisplayName, GT._("Channel Id"),
			MetadataProperties.IsWritableWhenPrototyped, true,
			MetadataProperties.PropertyGridOrder, 101);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition propertymetadataUserProperty = MetadataDefinition.Create(DeviceCloudAccessLinkParameters.UserProperty,
			MetadataProperties.DisplayName, GT._("User"),
			MetadataProperties.IsWritableWhenPrototyped, true,
			MetadataProperties.PropertyGridOrder, 102);
		
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition propertymetadataPasswordProperty = MetadataDefinition.Create(DeviceCloudAccessLinkParameters.PasswordProperty,
			MetadataProperties.DisplayName, GT._("Password"),
			MetadataProperties.IsWritableWhenPrototyped, true,
			MetadataProperties.PropertyGridOrder, 103);
		
	}
}
