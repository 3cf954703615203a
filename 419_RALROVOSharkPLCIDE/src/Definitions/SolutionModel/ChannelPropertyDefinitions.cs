/*
 * Declares the protocol properties of channel items and their property-grid metadata. A channel's
 * protocol kind is a fixed read-only value, and its communication protocol defaults to a clone of
 * the first registered protocol of that kind. The hw.server.channel definition overrides only the
 * kind, so the same protocol property yields a server protocol there.
 */
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public static class ChannelProperties
	{
		/// <summary>
		/// Read-only and the same for every channel item. The communication protocol lookup keys on
		/// it.
		/// </summary>
		[ItemDefinition]
		[Definition ("channel")]
		public static readonly PropertyDefinitionBase<string> CommunicationProtocolKind = PropertyDefinitions.DefineGet (
			"Channel.CommunicationProtocolKind",
			x => "communication",
			PropertyFlags.Serializable | PropertyFlags.PersistentValue | PropertyFlags.ReadOnly);

		[ItemDefinition]
		[Definition ("channel")]
		public static readonly PropertyDefinitionBase<Protocol> CommunicationProtocol = PropertyDefinitions.DefineSimple<Protocol> (
			"Channel.CommunicationProtocol",
			null,
			x => (Protocol)DevicePrototypeFactory.Current.Protocols
				.Where (proto => proto.Kind == CommunicationProtocolKind.Get (x)).First ().CloneTyped (),
			PropertyFlags.Serializable | PropertyFlags.PersistentValue | PropertyFlags.ReadOnly);

		[ItemDefinition]
		[Definition ("channel")]
		public static readonly PropertyDefinitionBase<Protocol> LinkProtocol = PropertyDefinitions.DefineAggregable<Protocol> (
			"Channel.LinkProtocol",
			null,
			null,
			PropertyFlags.Serializable | PropertyFlags.PersistentValue | PropertyFlags.ReadOnly);
	}

	/// <summary>
	/// Registers properties for hw.server.channel items: the kind getter is overridden to return
	/// "servercommunication", while link and communication protocol reuse the channel definitions
	/// unchanged.
	/// </summary>
	static class ChannelPropertiesHwServerModel
	{
		[ItemDefinition]
		[Definition ("hw.server.channel")]
		static readonly PropertyDefinitionBase m_CommunicationProtocolKind =
			PropertyDefinitions.OverrideGet<string> (ChannelProperties.CommunicationProtocolKind, x => "servercommunication");

		[ItemDefinition]
		[Definition ("hw.server.channel")]
		static readonly PropertyDefinitionBase<Protocol> m_LinkProtocol = ChannelProperties.LinkProtocol;

		[ItemDefinition]
		[Definition ("hw.server.channel")]
		static readonly PropertyDefinitionBase<Protocol> m_CommunicationProtocol = ChannelProperties.CommunicationProtocol;
	}

	internal static class ChannelPropertiesMetadata
	{
		[ItemDefinition ()]
		[Definition (typeof (PropertyDefinitionBase))]
		static readonly MetadataDefinition m_CommunicationProtocolKindMetadata = MetadataDefinition.Create (
			ChannelProperties.CommunicationProtocolKind,
			MetadataProperties.DisplayName, GT._("Communication Protocol Kind"),
			MetadataProperties.Hint, GT._("Kind of Communication Protocol"),
			MetadataProperties.PropertyGridOrder, 0,
			MetadataProperties.HideInPropertyGrid, true);

		[ItemDefinition ()]
		[Definition (typeof (PropertyDefinitionBase))]
		static readonly MetadataDefinition m_CommunicationProtocolMetadata = MetadataDefinition.Create (
			ChannelProperties.CommunicationProtocol,
			MetadataProperties.DisplayName, GT._("Protocol"),
			MetadataProperties.Hint, GT._("communication protocol"),
			MetadataProperties.PropertyGridOrder, 0);

		[ItemDefinition ()]
		[Definition (typeof (PropertyDefinitionBase))]
		static readonly MetadataDefinition m_LinkProtocolMetadata = MetadataDefinition.Create (
			ChannelProperties.LinkProtocol,
			MetadataProperties.DisplayName, GT._("Link Protocol"),
			MetadataProperties.Hint, GT._("link layer/hardware layer protocol"),
			MetadataProperties.PropertyGridOrder, 1);
	}
}
