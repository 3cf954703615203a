/*
 * Attaches property-grid metadata to the channel parameters. A type-level entry names their group
 * and collapses it at first. One entry per property sets its display name, translated through
 * GT._, and its sort order. HWCCPP is an alias for CloudAccessChannelParameters.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	using HWCCPP = CloudAccessChannelParameters;

	public static class CloudAccessChannelParametersMetadata
	{
		/// <summary>
		/// Keyed by the type itself, so the group settings apply to the whole channel object rather
		/// than to one property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof (System.Type))]
		private static readonly MetadataDefinition m_CloudAccessChannelParametersType = MetadataDefinition.Create(
			typeof (HWCCPP),
			MetadataProperties.PropertyGridGroupName, GT._("Cloud Access Channel Parameters"),
			MetadataProperties.PropertyGridGroupInitiallyCollapsed, true);

		/// <summary>
		/// Orders run 100, 103, 105, 110, 115, 120 with gaps, so another property can fit between
		/// two of them without renumbering; this class gives Name no entry.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_Enable = MetadataDefinition.Create(
			HWCCPP.Enable,
			MetadataProperties.DisplayName, GT._("Enable"),
			MetadataProperties.PropertyGridOrder, 100);

		[ItemDefinition]
		[Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_ChannelId = MetadataDefinition.Create(
			HWCCPP.ChannelId,
			MetadataProperties.DisplayName, GT._("Channel Id"),
			MetadataProperties.PropertyGridOrder, 103);

		[ItemDefinition]
		[Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_User = MetadataDefinition.Create(
			HWCCPP.User,
			MetadataProperties.DisplayName, GT._("User"),
			MetadataProperties.PropertyGridOrder, 105);

		[ItemDefinition]
		[Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_Password = MetadataDefinition.Create(
			HWCCPP.Password,
			MetadataProperties.DisplayName, GT._("Password"),
			MetadataProperties.PropertyGridOrder, 110);

		[ItemDefinition]
		[Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_Address = MetadataDefinition.Create(
			HWCCPP.Address,
			MetadataProperties.DisplayName, GT._("Address"),
			MetadataProperties.PropertyGridOrder, 115);

		[ItemDefinition]
		[Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_Port = MetadataDefinition.Create(
			HWCCPP.Port,
			MetadataProperties.DisplayName, GT._("Port"),
			MetadataProperties.PropertyGridOrder, 120);

		/// <summary>
		/// Timeout's order is the double 1.0, unlike the integer orders above; compared numerically
		/// it would sit before Enable's 100.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_Timeout = MetadataDefinition.Create(
			HWCCPP.Timeout,
			MetadataProperties.DisplayName, GT._("Timeout"),
			MetadataProperties.PropertyGridOrder, 1.0);
	}
}
