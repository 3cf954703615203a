/*
 * Registers display metadata for the Daikin iTC protocol's editable settings, so the property grid
 * can show them with translated labels, hints and ordering. Two enum entries give each listed
 * status kind and property kind a translated label. The property entries attach names, hints and
 * grid order to the parameter definitions declared on the device, group and data point parameter
 * classes. Four type entries set the grid group heading for each parameter class and for the
 * protocol. Each entry is a static readonly field marked as a definition, so nothing here is
 * called directly.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    internal static class DaikinItcMetadata
    {
        /// <summary>
        /// Maps each listed ItcStatusKind value to a translated label through the localization
        /// dictionary, so the status kind choice on a data point shows these texts.
        /// </summary>
        [ItemDefinition, Definition]
        private static readonly MetadataDefinition m_ItcStatusKindMeta = MetadataDefinition.Create(typeof(ItcStatusKind),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { ItcStatusKind.Status, GT._("Status") },
                { ItcStatusKind.MalfunctionCode, GT._("Malfunction code") },
                { ItcStatusKind.OnOffControl, GT._("On/Off control") },
                { ItcStatusKind.OperationMode, GT._("Operation mode") },
                { ItcStatusKind.VentilationMode, GT._("Ventilation mode") },
                { ItcStatusKind.VentilationAmount, GT._("Ventilation amount") },
                { ItcStatusKind.EnableDisableTemperature, GT._("Enable/Disable temperature") },
                { ItcStatusKind.TemperatureSetpoint, GT._("Temperature setpoint") },
                { ItcStatusKind.RoomTemperature, GT._("Room temperature") },
                { ItcStatusKind.FanSpeed, GT._("Fan speed") },
                { ItcStatusKind.FanDirection, GT._("Fan direction") },
                { ItcStatusKind.FilterSign, GT._("Filter sign") }
            });

        /// <summary>
        /// Same scheme for ItcPropertyKind: each of the four listed values gets a translated label.
        /// </summary>
        [ItemDefinition, Definition]
        private static readonly MetadataDefinition m_ItcPropertyKindMeta = MetadataDefinition.Create(typeof(ItcPropertyKind),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { ItcPropertyKind.ShortName, GT._("Short name") },
                { ItcPropertyKind.LongName, GT._("Long name") },
                { ItcPropertyKind.Type, GT._("Type") },
                { ItcPropertyKind.InnerType, GT._("Inner type") }
            });

        /// <summary>
        /// Order 10 places the endpoint ahead of the communication timeout (order 20) in the device
        /// parameters. The hint describes the value as a relative path, and the endpoint validator
        /// checks that form.
        /// </summary>
        [ItemDefinition, Definition]
        private static readonly MetadataDefinition EndpointMetadata = MetadataDefinition.Create(
            DaikinItcDeviceParameters.EndpointProperty,
            MetadataProperties.DisplayName, GT._("Endpoint"),
            MetadataProperties.Hint, GT._("Relative path for Daikin Itc commands (ex: /cmd/)"),
            MetadataProperties.PropertyGridOrder, 10);

        /// <summary>
        /// The property this describes is a TimeSpan that defaults to ten seconds, as declared on
        /// DaikinItcDeviceParameters.
        /// </summary>
        [ItemDefinition, Definition]
        private static readonly MetadataDefinition CommunicationTimeoutMetadata = MetadataDefinition.Create(
            DaikinItcDeviceParameters.CommunicationTimeoutProperty,
            MetadataProperties.DisplayName, GT._("Communication timeout"),
            MetadataProperties.Hint, GT._("Maximal time for protocol command response"),
            MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// Describes the GroupType property. It is the only group parameter entry in this class.
        /// </summary>
        [ItemDefinition, Definition]
        private static readonly MetadataDefinition GroupAddressMetadata = MetadataDefinition.Create(
            DaikinItcGroupParameters.GroupType,
            MetadataProperties.DisplayName, GT._("Group Type"),
            MetadataProperties.PropertyGridOrder, 10);

        /// <summary>
        /// Address gets order 10, so it is listed before the status kind and the property kind,
        /// which both use order 20.
        /// </summary>
        [ItemDefinition, Definition]
        private static readonly MetadataDefinition DpIndexMetadata = MetadataDefinition.Create(
            DaikinItcDataPointParameters.Address,
            MetadataProperties.DisplayName, GT._("Address"),
            MetadataProperties.PropertyGridOrder, 10);

        [ItemDefinition, Definition]
        private static readonly MetadataDefinition DpStatusKindMetadata = MetadataDefinition.Create(
            DaikinItcDataPointParameters.StatusKind,
            MetadataProperties.DisplayName, GT._("Status Kind"),
            MetadataProperties.PropertyGridOrder, 20);

        [ItemDefinition, Definition]
        private static readonly MetadataDefinition DpPropertyKindMetadata = MetadataDefinition.Create(
            DaikinItcDataPointParameters.PropertyKind,
            MetadataProperties.DisplayName, GT._("Property Kind"),
            MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// This entry and the three that follow give each parameter class, and the protocol class,
        /// its heading in the property grid.
        /// </summary>
        [ItemDefinition, Definition]
        private static readonly MetadataDefinition DeviceParametersMetadata = MetadataDefinition.Create(typeof(DaikinItcDeviceParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Daikin iTC Device Parameters"));

        [ItemDefinition, Definition]
        private static readonly MetadataDefinition GroupParametersMetadata = MetadataDefinition.Create(typeof(DaikinItcGroupParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Daikin iTC Group Parameters"));

        [ItemDefinition, Definition]
        private static readonly MetadataDefinition DataPointMetadata = MetadataDefinition.Create(typeof(DaikinItcDataPointParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Daikin iTC Data Point Parameters"));
        
        [ItemDefinition, Definition]
        private static readonly MetadataDefinition ProtocolMetadata = MetadataDefinition.Create(typeof(DaikinItcProtocol),
            MetadataProperties.PropertyGridGroupName, GT._("Daikin iTC Protocol Parameters"));
    }
}
