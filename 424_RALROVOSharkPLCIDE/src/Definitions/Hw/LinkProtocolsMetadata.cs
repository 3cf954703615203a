/*
 * Attaches property-grid metadata to the link-protocol types and to their property definitions,
 * each as a static MetadataDefinition field marked with composition attributes. Fields tagged
 * Definition(typeof(Type)) give a whole type its group caption in the property grid. Fields tagged
 * Definition(typeof(PropertyDefinitionBase)) give one property its display name, hint, grid
 * position, visibility, export rule or prototype rule. Each Create call takes the target first,
 * followed by alternating metadata key and value arguments. Every user-visible string goes through
 * GT._ so that it can be translated.
 */
using System;
using System.IO.Ports;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    using RALROVO.ApplicationModel.Definitions;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;

    /// <summary>
    /// Has no methods; it only hosts the attributed static fields, and nothing in this class reads
    /// them.
    /// </summary>
    static class LinkProtocolsMetadata
    {
        /// <summary>
        /// Gives serial-line link settings their own group caption.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata6 = MetadataDefinition.Create(typeof(SerialLineLinkProtocol),
            MetadataProperties.PropertyGridGroupName, GT._("Serial Line Parameters"));

        /// <summary>
        /// TcpLinkProtocol and DeviceTcpLinkParameters below get the same caption, so
        /// protocol-level and device-level TCP settings carry one label. The UDP pair that follows
        /// does the same.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata7 = MetadataDefinition.Create(typeof(TcpLinkProtocol),
            MetadataProperties.PropertyGridGroupName, GT._("TCP Parameters"));

        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata8 = MetadataDefinition.Create(typeof(DeviceTcpLinkParameters),
                                                                                         MetadataProperties.PropertyGridGroupName, GT._("TCP Parameters"));

        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata14 = MetadataDefinition.Create(typeof(UdpLinkProtocol),
            MetadataProperties.PropertyGridGroupName, GT._("UDP Parameters"));

        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata15 = MetadataDefinition.Create(typeof(DeviceUdpLinkParameters),
                                                                                          MetadataProperties.PropertyGridGroupName, GT._("UDP Parameters"));

        /// <summary>
        /// The serial port extension type lives in the SolutionModel namespace but gets its grid
        /// caption here, alongside the link protocols.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata16 = MetadataDefinition.Create(typeof(Definitions.SolutionModel.SerialPortDeviceExtension),
            MetadataProperties.PropertyGridGroupName, GT._("Serial Port Extension"));

        /// <summary>
        /// PropertyGridOrder 1, 2 and 3 place number of ports, supported modes and port names in
        /// that order within the serial port extension group. The hint here only repeats the
        /// display name.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SerialPortDeviceExtension_PortNumbers_Meatadata = MetadataDefinition.Create(Definitions.SolutionModel.SerialPortDeviceExtension.NumberOfPortsProperty,
            MetadataProperties.DisplayName, GT._("Number of Ports"),
            MetadataProperties.Hint, GT._("Number of Ports"),
            MetadataProperties.PropertyGridOrder, 1);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SerialPortDeviceExtension_SupportedModes_Meatadata = MetadataDefinition.Create(Definitions.SolutionModel.SerialPortDeviceExtension.SupportedModesProperty,
            MetadataProperties.DisplayName, GT._("Supported Modes"),
            MetadataProperties.Hint, GT._("Supported Modes"),
            MetadataProperties.PropertyGridOrder, 2);

        /// <summary>
        /// Port names is the only extension entry whose hint says more than its caption, describing
        /// the comma-separated format that is expected.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SerialPortDeviceExtension_PortNames_Meatadata = MetadataDefinition.Create(Definitions.SolutionModel.SerialPortDeviceExtension.PortNamesProperty,
            MetadataProperties.DisplayName, GT._("Port Names"),
            MetadataProperties.Hint, GT._("Comma separated port names (eg. COM1,COM2,COMx)"),
            MetadataProperties.PropertyGridOrder, 3);

        /// <summary>
        /// Assigned port numbers get no caption, hint or order. This entry only hides them from the
        /// grid and excludes them from export, unlike the three visible extension properties above.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SerialPortDeviceExtension_AssignedNumbers_Meatadata = MetadataDefinition.Create(Definitions.SolutionModel.SerialPortDeviceExtension.AssignedPortNumbersProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.DontExportProperty, true);

        /// <summary>
        /// The serial-line settings take grid positions 1 to 7 in this order: port, baud rate, data
        /// bits, parity, stop bits, mode, flow control.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SerialLineLinkProtocol_ComPort_Meatadata = MetadataDefinition.Create(SerialLineLinkProtocol.ComPortProperty,
            MetadataProperties.DisplayName, GT._("Port Number"),
            MetadataProperties.Hint, GT._("COM Port Number"),
            MetadataProperties.PropertyGridOrder, 1);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SerialLineLinkProtocol_BaudRate_Meatadata = MetadataDefinition.Create(SerialLineLinkProtocol.BaudRateProperty,
            MetadataProperties.DisplayName, GT._("Baud Rate"),
            MetadataProperties.Hint, GT._("Baud Rate"),
            MetadataProperties.PropertyGridOrder, 2);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SerialLineLinkProtocol_DataBits_Meatadata = MetadataDefinition.Create(SerialLineLinkProtocol.DataBitsProperty,
            MetadataProperties.DisplayName, GT._("Data Bits"),
            MetadataProperties.Hint, GT._("Data Bits"),
            MetadataProperties.PropertyGridOrder, 3);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SerialLineLinkProtocol_Parity_Meatadata = MetadataDefinition.Create(SerialLineLinkProtocol.ParityProperty,
            MetadataProperties.DisplayName, GT._("Parity"),
            MetadataProperties.Hint, GT._("Parity"),
            MetadataProperties.PropertyGridOrder, 4);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SerialLineLinkProtocol_StopBits_Meatadata = MetadataDefinition.Create(SerialLineLinkProtocol.StopBitsProperty,
            MetadataProperties.DisplayName, GT._("Stop Bits"),
            MetadataProperties.Hint, GT._("Stop Bits"),
            MetadataProperties.PropertyGridOrder, 5);

        /// <summary>
        /// Mode is the one serial entry whose hint describes the unspecified value instead of
        /// repeating its caption.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SerialLineLinkProtocol_Mode_Meatadata = MetadataDefinition.Create(SerialLineLinkProtocol.ModeProperty,
            MetadataProperties.DisplayName, GT._("Mode (RS-232/RS-485)"),
            MetadataProperties.Hint, GT._("Not specified: Keeps existing mode set in the PLC"),
            MetadataProperties.PropertyGridOrder, 6);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SerialLineLinkProtocol_FlowControl_Meatadata = MetadataDefinition.Create(SerialLineLinkProtocol.FlowControlProperty,
            MetadataProperties.DisplayName, GT._("Flow Control"),
            MetadataProperties.Hint, GT._("Flow Control"),
            MetadataProperties.PropertyGridOrder, 7);

        /// <summary>
        /// The TCP and UDP hostname and port entries below differ only in their target property.
        /// All of them set IsWritableWhenPrototyped, which none of the serial-line entries do.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition propertymetadata9 = MetadataDefinition.Create(DeviceTcpLinkParameters.DeviceIpAddressProperty,
            MetadataProperties.DisplayName, GT._("Device Hostname"),
            MetadataProperties.Hint, GT._("Hostname will be resolved to IP address if target platform doesn't support hostnames"),
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// The port entry has a caption but no hint, and no grid order is given to any TCP or UDP
        /// entry.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition propertymetadata10 = MetadataDefinition.Create(DeviceTcpLinkParameters.DevicePortProperty,
            MetadataProperties.DisplayName, GT._("Device Port"),
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// Device link parameters stay writable when prototyped but are kept out of export, and
        /// they carry no hint or order.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition propertymetadata11 = MetadataDefinition.Create(Definitions.SolutionModel.DeviceProperties.DeviceLinkParameters,
            MetadataProperties.DisplayName, GT._("Device Link Parameters"),
            MetadataProperties.IsWritableWhenPrototyped, true,
            MetadataProperties.DontExportProperty, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition propertymetadata12 = MetadataDefinition.Create(DeviceUdpLinkParameters.DeviceIpAddressProperty,
            MetadataProperties.DisplayName, GT._("Device Hostname"),
            MetadataProperties.Hint, GT._("Hostname will be resolved to IP address if target platform doesn't support hostnames"),
            MetadataProperties.IsWritableWhenPrototyped, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition propertymetadata13 = MetadataDefinition.Create(DeviceUdpLinkParameters.DevicePortProperty,
            MetadataProperties.DisplayName, GT._("Device Port"),
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// A local port exists only on the UDP device parameters; the TCP parameters get the two
        /// SSL entries below instead.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition deviceLocalPortPropertyMeta = MetadataDefinition.Create(DeviceUdpLinkParameters.DeviceLocalPortProperty,
            MetadataProperties.DisplayName, GT._("Local Port"),
            MetadataProperties.Hint, GT._("Port used for listen on controller (leave zero for auto select)"),
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// SSL enabled and validate certificate both target DeviceTcpLinkParameters, and this file
        /// has no UDP counterpart for either.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition propertymetadataUseSsl = MetadataDefinition.Create(DeviceTcpLinkParameters.UseSslProperty,
            MetadataProperties.DisplayName, GT._("SSL Enabled"),
            MetadataProperties.IsWritableWhenPrototyped, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition propertymetadataValidateCertificate = MetadataDefinition.Create(DeviceTcpLinkParameters.ValidateCertificateProperty,
            MetadataProperties.DisplayName, GT._("Validate Certificate"),
            MetadataProperties.IsWritableWhenPrototyped, true);
    }
}
