/*
 * Defines the SSCP parameter set of a terminal-assigned device: device address, user name,
 * password, proxy id, endpoint and interface. Each value is an aggregable property definition with
 * a default, and the persistence, serialization and copy flags on it control how it is saved and
 * copied. The CLR properties only forward to these definitions. ShowLinkProtocolParameters
 * replaces the base DeviceParametersProperties getter with one driven by EndPoint. A companion
 * static class attaches property-grid metadata: the group name, display names, an endpoint hint,
 * writability when prototyped and display order.
 */
using System;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Terminal;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class SscpTerminalAssignedDeviceParameters : DeviceParameters
    {
        /// <summary>
        /// Defaults to 1; being a byte, the address can only hold 0 to 255.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTerminalAssignedDeviceParameters))]
        public static readonly PropertyDefinitionBase<byte> DeviceAddressProperty = PropertyDefinitions.DefineAggregable<byte>("TerminalAssignedDevice.Sscp.DeviceAddress", 1, flags: PropertyFlags.IsPersistable | PropertyFlags.CanBeSerialized | PropertyFlags.CanBeCopied);


        /// <summary>
        /// Defaults to "user" until a value is set; PasswordProperty below defaults to "rw" the
        /// same way.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTerminalAssignedDeviceParameters))]
        public static readonly PropertyDefinitionBase<string> UsernameProperty = PropertyDefinitions.DefineAggregable<string>("TerminalAssignedDevice.Sscp.Username", "user", flags: PropertyFlags.IsPersistable | PropertyFlags.CanBeSerialized | PropertyFlags.CanBeCopied);

        [ItemDefinition]
        [Definition(typeof(SscpTerminalAssignedDeviceParameters))]
        public static readonly PropertyDefinitionBase<string> PasswordProperty = PropertyDefinitions.DefineAggregable<string>("TerminalAssignedDevice.Sscp.Password", "rw", flags: PropertyFlags.IsPersistable | PropertyFlags.CanBeSerialized | PropertyFlags.CanBeCopied);

        /// <summary>
        /// Defaults to null, so no proxy id is set until one is entered.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTerminalAssignedDeviceParameters))]
        public static readonly PropertyDefinitionBase<string> ProxyIdProperty = PropertyDefinitions.DefineAggregable<string>("TerminalAssignedDevice.Sscp.ProxyId", null, flags: PropertyFlags.IsPersistable | PropertyFlags.CanBeSerialized | PropertyFlags.CanBeCopied);

		/// <summary>
		/// Starts at Default. SolutionEventHandlersTerminalBase changes Default to HwConfiguration
		/// when the device references a dataSource item.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpTerminalAssignedDeviceParameters))]
		public static readonly PropertyDefinitionBase<SscpDeviceEndPoint> EndPointProperty = PropertyDefinitions.DefineAggregable<SscpDeviceEndPoint>("TerminalAssignedDevice.Sscp.EndPoint", SscpDeviceEndPoint.Default, flags: PropertyFlags.IsPersistable | PropertyFlags.CanBeSerialized | PropertyFlags.CanBeCopied);

		/// <summary>
		/// The controller's network interface (its identification in the controller's configuration) the
		/// device is reached through, chosen where the endpoint is the controller's configuration (its grid rules).
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpTerminalAssignedDeviceParameters))]
		public static readonly PropertyDefinitionBase<string> InterfaceProperty = PropertyDefinitions.DefineAggregable<string>("TerminalAssignedDevice.Sscp.Interface", null, flags: PropertyFlags.IsPersistable | PropertyFlags.CanBeSerialized | PropertyFlags.CanBeCopied);

		/// <summary>
		/// Computed, not stored: OverrideGet makes the base ShowLinkProtocolParameters read true
		/// for these parameters only while EndPoint is Link, and false for every other endpoint.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpTerminalAssignedDeviceParameters))]
		public static readonly PropertyDefinitionBase<bool> ShowLinkProtocolParameters = PropertyDefinitions.OverrideGet(DeviceParametersProperties.ShowLinkProtocolParameters, x => (EndPointProperty.Get(x) == SscpDeviceEndPoint.Link));

		/// <summary>
		/// This and the wrappers below only forward to the static definitions. A value set here is
		/// the same value that the property grid and serializer read through the definition.
		/// </summary>
		public byte DeviceAddress
        {
            get { return DeviceAddressProperty.Get(this); }
            set { DeviceAddressProperty.Set(this, value); }
        }

        public string Username
        {
            get { return UsernameProperty.Get(this); }
            set { UsernameProperty.Set(this, value); }
        }

        public string Password
        {
            get { return PasswordProperty.Get(this); }
            set { PasswordProperty.Set(this, value); }
        }

        public string ProxyId
        {
            get { return ProxyIdProperty.Get(this); }
            set { ProxyIdProperty.Set(this, value); }
        }

        public SscpDeviceEndPoint EndPoint
        {
            get { return EndPointProperty.Get(this); }
            set { EndPointProperty.Set(this, value); }
        }

		/// <summary>
		/// Each parameters object creates its own SscpTerminalChannelProtocol when it is
		/// constructed and returns that same instance on every read.
		/// </summary>
		public override Protocol DefiningProtocol => m_DefiningProtocol;
        readonly Protocol m_DefiningProtocol = new SscpTerminalChannelProtocol();

    }

    /// <summary>
    /// Property-grid metadata for the SSCP parameters. Every entry marks its property as writable
    /// when prototyped and gives it a grid order. Lower numbers are listed first: EndPoint 10,
    /// address 20, user name 30, password 40, proxy id 50.
    /// </summary>
    public static class SscpTerminalAssignedDeviceParametersMetadata
    {
        /// <summary>
        /// Keyed to the parameters type, not a property, so the grid groups all of these properties
        /// under "SSCP Parameters".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition m_SscpTerminalAssignedDeviceParametersMetadata = MetadataDefinition.Create(typeof(SscpTerminalAssignedDeviceParameters),
            MetadataProperties.PropertyGridGroupName, "SSCP Parameters".GT());

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition AddressMetadata = MetadataDefinition.Create(SscpTerminalAssignedDeviceParameters.DeviceAddressProperty,
            MetadataProperties.DisplayName, "Device Address".GT(), MetadataProperties.PropertyGridOrder, 20, MetadataProperties.IsWritableWhenPrototyped, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition UsernameMetadata = MetadataDefinition.Create(SscpTerminalAssignedDeviceParameters.UsernameProperty,
            MetadataProperties.DisplayName, "User Name".GT(), MetadataProperties.PropertyGridOrder, 30, MetadataProperties.IsWritableWhenPrototyped, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PasswordMetadata = MetadataDefinition.Create(SscpTerminalAssignedDeviceParameters.PasswordProperty,
            MetadataProperties.DisplayName, "Password".GT(), MetadataProperties.PropertyGridOrder, 40, MetadataProperties.IsWritableWhenPrototyped, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ProxyIdMetadata = MetadataDefinition.Create(SscpTerminalAssignedDeviceParameters.ProxyIdProperty,
            MetadataProperties.DisplayName, "Proxy ID".GT(), MetadataProperties.PropertyGridOrder, 50, MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// Order 10 puts EndPoint above the other SSCP fields. The hint gives three options,
        /// HwConfiguration, Deploy and Custom, one per line; it is passed through GT like the
        /// display names.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition EndPointMetadata = MetadataDefinition.Create(SscpTerminalAssignedDeviceParameters.EndPointProperty,
            MetadataProperties.DisplayName, "EndPoint".GT(), MetadataProperties.Hint, "HwConfiguration: As in PLC Configuration parameters - Networking. \r\nDeploy: As in PLC - Connection parameters. \r\nCustom: Enter your own endpoint.".GT(), MetadataProperties.PropertyGridOrder, 10, MetadataProperties.IsWritableWhenPrototyped, true);
    }
}
