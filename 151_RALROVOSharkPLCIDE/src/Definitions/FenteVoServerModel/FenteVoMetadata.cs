/*
 * Attaches a translated display name and a property-grid order number to each FenteVo property
 * definition. The fields are private and nothing in the class reads them; each carries
 * ItemDefinition and Definition(typeof(PropertyDefinitionBase)) attributes. The first three
 * entries describe FenteVoDeviceParameters settings, and the remaining seven describe
 * FenteVoServerProtocol settings.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw.CanLink;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.FenteVoServerModel;

using static RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.FenteVoServerModel
{
	internal static class FenteVoMetadata
	{
		/// <summary>
		/// Order values mostly step by 10, with 15 inserted for AccessCode. Device settings
		/// therefore take 10, 15 and 20, and protocol settings take 30 to 90. A new entry placed
		/// after WritePassword (20) and before AirgateServerAddress (30) needs a free number such
		/// as 25.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ControllerAddrPropertyMetadata =
			MetadataDefinition.Create(
				FenteVoDeviceParameters.ControllerAddr,
				DisplayName, _("Controller Address"),
				PropertyGridOrder, 10
		);
		/// <summary>
		/// Labels pass through _, which is GT's gettext call imported statically, so the English
		/// text doubles as the translation lookup key and editing it detaches existing
		/// translations.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition AccessPropertyMetadata =
			MetadataDefinition.Create(
				FenteVoDeviceParameters.AccessCode,
				DisplayName, _("Access Code"),
				PropertyGridOrder, 15
		);
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition WritePasswordPropertyMetadata =
			MetadataDefinition.Create(
				FenteVoDeviceParameters.WritePassword,
				DisplayName, _("Write password"),
				PropertyGridOrder, 20
		);

		/// <summary>
		/// From here on, the entries target FenteVoServerProtocol definitions rather than
		/// FenteVoDeviceParameters ones, and they are passed to MetadataDefinition.Create in the
		/// same way.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition AirgateServerAddressPropertyMetadata =
			MetadataDefinition.Create(
				FenteVoServerProtocol.AirgateServerAddress,
				DisplayName, _("Airgate address"),
				PropertyGridOrder, 30
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition AirgateTcpPortPropertyMetadata =
			MetadataDefinition.Create(
				FenteVoServerProtocol.AirgateTcpPort,
				DisplayName, _("Airgate Tcp port"),
				PropertyGridOrder, 40
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition AirgateUdpPortPropertyMetadata =
			MetadataDefinition.Create(
				FenteVoServerProtocol.AirgateUdpPort,
				DisplayName, _("Airgate Udp port"),
				PropertyGridOrder, 50
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ControllerTypePropertyMetadata =
			MetadataDefinition.Create(
				FenteVoServerProtocol.ControllerType,
				DisplayName, _("Controller type"),
				PropertyGridOrder, 60
		);
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ControllerBranchPropertyMetadata =
			MetadataDefinition.Create(
				FenteVoServerProtocol.ControllerBranch,
				DisplayName, _("Controller branch"),
				PropertyGridOrder, 70
		);
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ControllerVersionPropertyMetadata =
			MetadataDefinition.Create(
				FenteVoServerProtocol.ControllerVersion,
				DisplayName, _("Controller version"),
				PropertyGridOrder, 80
		);

		/// <summary>
		/// Order 90 places ControllerApplication after the other controller fields: type is 60,
		/// branch 70 and version 80.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ControlleApplicationPropertyMetadata =
			MetadataDefinition.Create(
				FenteVoServerProtocol.ControllerApplication,
				DisplayName, _("Controller application"),
				PropertyGridOrder, 90
		);
	}
}
