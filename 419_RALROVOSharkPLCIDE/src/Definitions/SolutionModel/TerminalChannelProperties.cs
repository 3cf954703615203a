/*
 * Declares three properties for items of kind "terminalChannel" and their property-grid metadata.
 * The values form a chain. CommunicationProtocolKind always yields "terminalChannel".
 * CommunicationProtocol's initializer picks the first protocol in
 * DevicePrototypeFactory.Current.Protocols of that kind. LinkProtocol's initializer then picks the
 * first "link" co-protocol of that communication protocol. The device properties in
 * TerminalAssignedDeviceProperties read these channel values from a device's parent.
 */
using System.Linq;


using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    #region  TerminalChannelProperties

    public static class TerminalChannelProperties
    {
        /// <summary>
        /// A computed getter, not stored state: every item reads the constant "terminalChannel",
        /// whatever its contents.
        /// </summary>
        [ItemDefinition, Definition("terminalChannel")]
        public static readonly PropertyDefinitionBase<string> CommunicationProtocolKind =
                                                                          PropertyDefinitions.DefineGet<string>(
                                                                              "TerminalChannel.CommunicationProtocolKind" /* owner type plus property name */,
                                                                              x => "terminalChannel",
                                                                              flags: PropertyFlags.ItemProperty | PropertyFlags.PersistentProperty | PropertyFlags.ClonedProperty | PropertyFlags.CatProtectedOverride
                                                                                  );

        /// <summary>
        /// Matches on the kind string, so with the constant above the first registered protocol
        /// whose Kind is "terminalChannel" is chosen and returned through
        /// CloneTyped&lt;Protocol&gt;(). First throws InvalidOperationException when no protocol of
        /// that kind is registered.
        /// </summary>
        [ItemDefinition, Definition("terminalChannel")]
        public static readonly PropertyDefinitionBase<Protocol> CommunicationProtocol =
                                                                          PropertyDefinitions.DefineSimple<Protocol>(
                                                                              "TerminalChannel.CommunicationProtocol" /* owner type plus property name */,
                                                                              defaultValue: null,
                                                                              initializer: x => DevicePrototypeFactory.Current.Protocols.Where(proto => proto.Kind == CommunicationProtocolKind.Get(x)).First().CloneTyped<Protocol>(),
                                                                              flags: PropertyFlags.ItemProperty | PropertyFlags.PersistentProperty | PropertyFlags.ClonedProperty | PropertyFlags.CatProtectedOverride
                                                                                  );

        /// <summary>
        /// Defined with DefineAggregable, unlike CommunicationProtocol. Its initializer first calls
        /// CommunicationProtocol.Get, so the communication protocol must resolve, then takes the
        /// first SupportedCoProtocols entry with Kind "link", throwing InvalidOperationException if
        /// none exists. Example: a protocol listing co-protocols of kinds "other" and "link" yields
        /// the "link" one.
        /// </summary>
        [ItemDefinition, Definition("terminalChannel")]
        public static readonly PropertyDefinitionBase<Protocol> LinkProtocol =
                                                                          PropertyDefinitions.DefineAggregable<Protocol>(
                                                                              "TerminalChannel.LinkProtocol" /* owner type plus property name */,
                                                                              defaultValue: null,
                                                                              initializer: x => CommunicationProtocol.Get(x).SupportedCoProtocols.Where(y => y.Kind == "link").First().CloneTyped<Protocol>(), 
                                                                              flags: PropertyFlags.ItemProperty | PropertyFlags.PersistentProperty | PropertyFlags.ClonedProperty | PropertyFlags.CatProtectedOverride
                                                                                  );
    }

    #endregion

    #region TerminalChannelPropertiesMetadata

    /// <summary>
    /// Sets labels and order for the three channel properties: the kind is hidden, Protocol has
    /// order 0, and Link Protocol has order 1.
    /// </summary>
    public static class TerminalChannelPropertiesMetadata
    {

        /// <summary>
        /// Hidden from the grid; the value it would show is always "terminalChannel".
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CommunicationProtocolKindMetadata =
            MetadataDefinition.Create(
                TerminalChannelProperties.CommunicationProtocolKind,
                MetadataProperties.DisplayName, GT._("Communication Protocol Kind"),
                MetadataProperties.Hint, GT._("Kind of Communication Protocol"),
                MetadataProperties.PropertyGridOrder, 0,
                MetadataProperties.HideInPropertyGrid, true
                    );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CommunicationProtocolMetadata =
            MetadataDefinition.Create(
                TerminalChannelProperties.CommunicationProtocol,
                MetadataProperties.DisplayName, GT._("Protocol"),
                MetadataProperties.Hint, GT._("communication protocol"),
                MetadataProperties.PropertyGridOrder, 0
                    );

        /// <summary>
        /// Order 1 against Protocol's 0 matches the initializer chain, in which the link protocol
        /// is derived from the communication protocol.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_LinkProtocolMetadata =
            MetadataDefinition.Create(
                TerminalChannelProperties.LinkProtocol,
                MetadataProperties.DisplayName, GT._("Link Protocol"),
                MetadataProperties.Hint, GT._("link layer/hardware layer protocol"),
                MetadataProperties.PropertyGridOrder, 1
                    );
    }

    #endregion

}
