/*
 * Declares the document property definitions for terminal and controller items, and the metadata
 * that shapes how they appear in the property grid. Most definitions carry a default factory
 * computed from the item. The language properties and the connection parameters read the item's
 * hardware capabilities through HwCapabilities. The connection parameters also use
 * CommunicationProtocolKind to filter the protocol catalogue of DevicePrototypeFactory. The second
 * class pairs these definitions, and the TerminalConnectionParameters type, with display names,
 * hints, hiding flags and ordering numbers, passing labels through GT._ for translation.
 */
using System;
using System.Linq;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public static class TerminalProperties
	{
		/// <summary>
		/// DefineGet with a constant getter: every item it applies to reports the kind "terminal",
		/// whatever else it holds. ConnectionParameters relies on this value to choose protocols.
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition("terminal")]
		public readonly static ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<string> CommunicationProtocolKind =
			ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineGet<string>(
				"Terminal.CommunicationProtocolKind",
				x => "terminal",
				ApplicationModel.Infrastructure.Document.PropertyFlags.MetadataBased | ApplicationModel.Infrastructure.Document.PropertyFlags.Aggregable | ApplicationModel.Infrastructure.Document.PropertyFlags.Copyable);

		/// <summary>
		/// Applies to both controller and terminal items; its default factory yields a new, empty
		/// ControllerHwCapabilities.
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition("controller")]
		[ApplicationModel.Definitions.CompositionAttributes.Definition("terminal")]
		public readonly static ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<ControllerHwCapabilities> HwCapabilities =
			ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineAggregable<ControllerHwCapabilities>(
				"Terminal.TerminalCapabilities", null,
				x => new ControllerHwCapabilities(),
				ApplicationModel.Infrastructure.Document.PropertyFlags.MetadataBased | ApplicationModel.Infrastructure.Document.PropertyFlags.Aggregable | ApplicationModel.Infrastructure.Document.PropertyFlags.Copyable);

		/// <summary>
		/// The default factory derives the web HMI language from the item's capabilities.
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition("controller")]
		[ApplicationModel.Definitions.CompositionAttributes.Definition("terminal")]
		public readonly static ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<string> SelectedLanguageWeb =
			ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineAggregable<string>(
				"Terminal.SelectedLanguageWeb", null,
				x =>
				{
					var caps = HwCapabilities.Get(x);
					if(caps != null)
					{
						// The support flag is read with fallback 0, so a missing key counts as no
						// support and the default stays null.
						if(caps.TryGetValue("capabilities.hmi.web.languagesupport", 0) != 0)
						{
							var languages = caps.TryGetValue<System.Collections.Generic.IEnumerable<string>>("capabilities.hmi.web.languages.l", null);
							if(languages != null)
							{
								// The first listed language becomes the default: a list of "de",
								// "en" yields "de", and an empty list yields null through
								// FirstOrDefault.
								return languages.FirstOrDefault();
							}
						}
					}
					return null;
				},
				ApplicationModel.Infrastructure.Document.PropertyFlags.MetadataBased | ApplicationModel.Infrastructure.Document.PropertyFlags.Aggregable | ApplicationModel.Infrastructure.Document.PropertyFlags.Copyable);

		/// <summary>
		/// Same derivation as SelectedLanguageWeb, but from the char display capability keys.
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition("controller")]
		[ApplicationModel.Definitions.CompositionAttributes.Definition("terminal")]
		public readonly static ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<string> SelectedLanguageCharDisplay =
			ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineAggregable<string>(
				"Terminal.SelectedLanguageCharDisplay", null,
				x =>
				{
					var caps = HwCapabilities.Get(x);
					if(caps != null)
					{
						if(caps.TryGetValue("capabilities.hmi.chardisplay.languagesupport", 0) != 0)
						{
							var languages = caps.TryGetValue<System.Collections.Generic.IEnumerable<string>>("capabilities.hmi.chardisplay.languages.l", null);
							if(languages != null)
							{
								return languages.FirstOrDefault();
							}
						}
					}
					return null;
				},
				ApplicationModel.Infrastructure.Document.PropertyFlags.MetadataBased | ApplicationModel.Infrastructure.Document.PropertyFlags.Aggregable | ApplicationModel.Infrastructure.Document.PropertyFlags.Copyable);

		/// <summary>
		/// Same derivation again, using the graphical display keys; the three factories differ only
		/// in their key prefix.
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition("controller")]
		[ApplicationModel.Definitions.CompositionAttributes.Definition("terminal")]
		public readonly static ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<string> SelectedLanguageGraphicalDisplay =
			ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineAggregable<string>(
				"Terminal.SelectedLanguageGraphicalDisplay", null,
				x =>
				{
					var caps = HwCapabilities.Get(x);
					if(caps != null)
					{
						if(caps.TryGetValue("capabilities.hmi.graphicaldisplay.languagesupport", 0) != 0)
						{
							var languages = caps.TryGetValue<System.Collections.Generic.IEnumerable<string>>("capabilities.hmi.graphicaldisplay.languages.l", null);
							if(languages != null)
							{
								return languages.FirstOrDefault();
							}
						}
					}
					return null;
				},
				ApplicationModel.Infrastructure.Document.PropertyFlags.MetadataBased | ApplicationModel.Infrastructure.Document.PropertyFlags.Aggregable | ApplicationModel.Infrastructure.Document.PropertyFlags.Copyable);

		/// <summary>
		/// Default connection parameters for terminal items only. The factory starts from an empty
		/// TerminalConnectionParameters and fills it in when the capabilities name a server
		/// protocol that the device prototype factory lists.
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition("terminal")]
		public readonly static ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<TerminalConnectionParameters> ConnectionParameters =
			ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineSimple<TerminalConnectionParameters>(
				"Terminal.Connection", null,
				x =>
				{
					var p = new TerminalConnectionParameters();
					var caps = HwCapabilities.Get(x);
					if(caps != null)
					{
						try
						{
							// Server protocol ids reported by the hardware. If the key is missing
							// this is null, the Any call below throws, and the catch leaves the
							// empty default.
							var supportedServerProtocols = caps.TryGetValue<System.Collections.Generic.List<string>>("capabilities.communication.server.protocols.protocol.id", null);
							// Picks the first catalogue protocol whose Kind equals this item's
							// CommunicationProtocolKind and whose Name appears in the supported
							// list. First throws when none match, and the match is passed through
							// CloneTyped before use.
							var prot = DevicePrototypeFactory.Current.Protocols
									.Where(p1 => p1.Kind == CommunicationProtocolKind.Get(x))
									.Where(p1 => supportedServerProtocols.Any(sp => sp == p1.Name))
									.First()
									.CloneTyped<Protocol>();

							// The connection type is set first; the device parameters are then
							// built by the factory from that same protocol.
							TerminalConnectionParameters.ConnectionTypeProperty.Set(p, prot);
							TerminalConnectionParameters.ConnectionParametersDefinition.Set(p, DevicePrototypeFactory.Current.GetNewDeviceParams(prot));
						}
						catch(Exception) { }
					}
					// Any exception in the lookup, such as no matching protocol, leaves p with
					// neither value set, and that object is still returned as the default.
					return p;
				},
				ApplicationModel.Infrastructure.Document.PropertyFlags.MetadataBased | ApplicationModel.Infrastructure.Document.PropertyFlags.Aggregable | ApplicationModel.Infrastructure.Document.PropertyFlags.Copyable);

		/// <summary>
		/// Unlike the other definitions here, this one is given no default factory (the third
		/// argument is null).
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition("terminal")]
		public readonly static ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<TerminalParameters> TerminalParameters =
			ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineSimple<TerminalParameters>(
				"Terminal.Configuration.Parameters", null, null,
				ApplicationModel.Infrastructure.Document.PropertyFlags.MetadataBased | ApplicationModel.Infrastructure.Document.PropertyFlags.Aggregable | ApplicationModel.Infrastructure.Document.PropertyFlags.Copyable);

	}

	/// <summary>
	/// Each private field holds one MetadataDefinition: a target followed by key and value pairs
	/// for the property grid.
	/// </summary>
	public static class TerminalPropertiesMetadata
	{
		/// <summary>
		/// The protocol kind and the capabilities are both skipped and hidden in the property grid,
		/// so neither is edited there.
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase))]
		private readonly static ApplicationModel.Infrastructure.Document.MetadataDefinition m_CommunicationProtocolKindMetadata =
			ApplicationModel.Infrastructure.Document.MetadataDefinition.Create(
				TerminalProperties.CommunicationProtocolKind,
				MetadataProperties.SkipInPropertyGrid, true,
				MetadataProperties.HideInPropertyGrid, true
				);

		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase))]
		private readonly static ApplicationModel.Infrastructure.Document.MetadataDefinition m_HwCapabilitiesMetadata =
			ApplicationModel.Infrastructure.Document.MetadataDefinition.Create(
				TerminalProperties.HwCapabilities,
				MetadataProperties.SkipInPropertyGrid, true,
				MetadataProperties.HideInPropertyGrid, true
				);

		/// <summary>
		/// Keyed by a Type rather than a property definition, as its Definition attribute shows; it
		/// names the grid group for TerminalConnectionParameters.
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(Type))]
		private readonly static ApplicationModel.Infrastructure.Document.MetadataDefinition m_TerminalConnectionParametersGroupMetadata =
			ApplicationModel.Infrastructure.Document.MetadataDefinition.Create(
				typeof(TerminalConnectionParameters),
				MetadataProperties.PropertyGridGroupName, GT._("Terminal Connection Parameters")
				);

		/// <summary>
		/// Hidden, with group order -1; ConnectionParameters and ConnectionParametersDefinition
		/// below carry the same pair.
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase))]
		private readonly static ApplicationModel.Infrastructure.Document.MetadataDefinition m_TerminalParametersMetadata =
			ApplicationModel.Infrastructure.Document.MetadataDefinition.Create(
				TerminalProperties.TerminalParameters,
				MetadataProperties.HideInPropertyGrid, true,
				MetadataProperties.PropertyGridGroupOrder, -1
				);

		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase))]
		private readonly static ApplicationModel.Infrastructure.Document.MetadataDefinition m_ConnectionParametersGroupMetadata =
			ApplicationModel.Infrastructure.Document.MetadataDefinition.Create(
				TerminalProperties.ConnectionParameters,
				MetadataProperties.HideInPropertyGrid, true,
				MetadataProperties.PropertyGridGroupOrder, -1
				);

		/// <summary>
		/// The connection type is the entry of the connection parameters that is not hidden, with a
		/// display name and group order 1.
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase))]
		private readonly static ApplicationModel.Infrastructure.Document.MetadataDefinition m_ConnectionParametersTypeMetadata =
			ApplicationModel.Infrastructure.Document.MetadataDefinition.Create(
				TerminalConnectionParameters.ConnectionTypeProperty,
				MetadataProperties.DisplayName, GT._("Connection Type"),
				MetadataProperties.PropertyGridGroupOrder, 1
				);

		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase))]
		private readonly static ApplicationModel.Infrastructure.Document.MetadataDefinition m_ConnectionParametersDefGroupMetadata =
			ApplicationModel.Infrastructure.Document.MetadataDefinition.Create(
				TerminalConnectionParameters.ConnectionParametersDefinition,
				MetadataProperties.HideInPropertyGrid, true,
				MetadataProperties.PropertyGridGroupOrder, -1
				);

		/// <summary>
		/// The three language properties get display names, hints and grid orders 110, 120 and 130,
		/// in the sequence web, char display, graphical display.
		/// </summary>
		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase))]
		private readonly static ApplicationModel.Infrastructure.Document.MetadataDefinition m_SelectedLanguageWebMetadata =
			ApplicationModel.Infrastructure.Document.MetadataDefinition.Create(
				TerminalProperties.SelectedLanguageWeb,
				MetadataProperties.DisplayName, GT._("Language (Web)"),
				MetadataProperties.Hint, GT._("Language for Web"),
				MetadataProperties.PropertyGridOrder, 110
				);

		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase))]
		private readonly static ApplicationModel.Infrastructure.Document.MetadataDefinition m_SelectedLanguageCharDisplayMetadata =
			ApplicationModel.Infrastructure.Document.MetadataDefinition.Create(
				TerminalProperties.SelectedLanguageCharDisplay,
				MetadataProperties.DisplayName, GT._("Language (Char Display)"),
				MetadataProperties.Hint, GT._("Language for Text HMI"),
				MetadataProperties.PropertyGridOrder, 120
				);

		[ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute]
		[ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase))]
		private readonly static ApplicationModel.Infrastructure.Document.MetadataDefinition m_SelectedLanguageGraphicalDisplayMetadata =
			ApplicationModel.Infrastructure.Document.MetadataDefinition.Create(
				TerminalProperties.SelectedLanguageGraphicalDisplay,
				MetadataProperties.DisplayName, GT._("Language (Graphical Display)"),
				MetadataProperties.Hint, GT._("Language for Graphical HMI"),
				MetadataProperties.PropertyGridOrder, 130
				);
	}
}
