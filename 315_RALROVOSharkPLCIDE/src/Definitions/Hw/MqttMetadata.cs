/*
 * Supplies IDE display metadata for the MQTT driver. It covers four enums (retain handling, QoS,
 * measure type, hex prefix), single properties of the device, data point and group parameter
 * classes, and those three classes plus MqttProtocol as whole types. The class has no methods.
 * Every member is a private static readonly field built by MetadataDefinition.Create and tagged
 * with ItemDefinition and a Definition attribute, and nothing inside the class reads these fields.
 * After the first argument to Create, the arguments come as key/value pairs, such as DisplayName
 * then its text, or PropertyGridOrder then a number. All fields are set when the class's static
 * initializer runs, so an exception in any one initializer, such as a duplicate dictionary key,
 * stops every field from being set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt;
using static RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers.LengthParser;
using static RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers.HexadecimalParser;

using RALROVO.Core.Gettext;

using RALROVO.ApplicationModel.Definitions;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// MQTT metadata definitions
    /// </summary>
    internal static class MqttMetadata
    {
        /// <summary>
        /// Enum entries pass a Type as the target and so use Definition(typeof(System.Type)). The
        /// dictionary is given under the LocalizationDictionary key and maps each
        /// MqttRetainHandling value to its label. Its keys are boxed enum values in a
        /// Dictionary&lt;object, string&gt;, so listing one value twice makes the initializer's Add
        /// throw during static initialization.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition MqttRetainHandlingEnumMetadata = MetadataDefinition.Create(typeof(MqttRetainHandling),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>() {
                {MqttRetainHandling.AcceptAll, GT._("Accept all") },
                {MqttRetainHandling.AcceptNew, GT._("Accept new") },
                {MqttRetainHandling.Ignore, GT._("Ignore retain") }
            });

        /// <summary>
        /// Each label leads with the MQTT QoS level number, from 0 for AtMostOnce to 2 for
        /// ExactlyOnce, followed by the delivery guarantee. The user therefore sees the level
        /// number and its meaning together in one option.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition MqttQoSEnumMetadata = MetadataDefinition.Create(typeof(MqttQoS),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>() {
                {MqttQoS.AtMostOnce, GT._("0 - at most once") },
                {MqttQoS.AtLeastOnce, GT._("1 - at least once") },
                {MqttQoS.ExactlyOnce, GT._("2 - exactly once") }
            });

        /// <summary>
        /// Five MeasureType values get labels here, from raw buffer length to four text encodings.
        /// MeasureTypeMetadata further down carries the hint that explains how each one measures.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition MeasureTypeEnumMetadata = MetadataDefinition.Create(typeof(MeasureType), 
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>() { 
                {MeasureType.BufferLength, GT._("Buffer length") },
                {MeasureType.AsciiChars, GT._("ASCII string") },
                {MeasureType.Utf8Chars, GT._("UTF-8 string") },
                {MeasureType.Utf16BEChars, GT._("UTF-16BE string") },
                {MeasureType.Utf16LEChars, GT._("UTF-16LE string") },
            });

        /// <summary>
        /// The label texts for HexPrefix spell out the literal 0x or 0X form next to the case name.
        /// This lets the user tell the options apart by what is printed, and None gets a
        /// parenthesised label.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition HexPrefixTypeEnumMetadata = MetadataDefinition.Create(typeof(HexPrefix), 
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>() { 
                {HexPrefix.None, GT._("(None)") },
                {HexPrefix.LowerCase, GT._("0x## (lowercase)") },
                {HexPrefix.UpperCase, GT._("0X## (uppercase)") }
            });

        #region MQTT Device and Data point and group parameters

        /// <summary>
        /// Device connection entries use grid orders 10 to 12 for identity and credentials and 15
        /// to 17 for timing, leaving gaps in the numbering. None of them sets a group path, so they
        /// stay outside the subscription section that starts at 20.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ClientNameMetadata = MetadataDefinition.Create(
            MqttDeviceParameters.ClientNameProperty,
            MetadataProperties.DisplayName, GT._("Client Name"),
            MetadataProperties.PropertyGridOrder, 10
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition UserMetadata = MetadataDefinition.Create(
            MqttDeviceParameters.UserProperty,
            MetadataProperties.DisplayName, GT._("User"),
            MetadataProperties.PropertyGridOrder, 11
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PasswordMetadata = MetadataDefinition.Create(
            MqttDeviceParameters.PasswordProperty,
            MetadataProperties.DisplayName, GT._("Password"),
            MetadataProperties.PropertyGridOrder, 12
        );

        /// <summary>
        /// The labels of the three timing entries (keep-alive, QoS timeout, session expiry) end in
        /// "(s)", so the values the user enters are in seconds. The hints state what each interval
        /// governs.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition KeepAliveTimeoutMetadata = MetadataDefinition.Create(
            MqttDeviceParameters.KeepAliveTimeoutProperty,
            MetadataProperties.DisplayName, GT._("KeepAlive timeout (s)"),
            MetadataProperties.Hint, GT._("Maximal interval for sending ping messages to keep the connection alive"),
            MetadataProperties.PropertyGridOrder, 15
        );

        /// <summary>
        /// The hint ties this timeout to error handling: a missing broker acknowledgement counts as
        /// a communication error and resets the link. A maintainer changing the wording should keep
        /// that consequence visible to the user.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition QoSTimeoutMetadata = MetadataDefinition.Create(
            MqttDeviceParameters.QoSTimeoutProperty,
            MetadataProperties.DisplayName, GT._("QoS timeout (s)"),
            MetadataProperties.Hint, GT._("Maximal wait time for broker to acknowledge a QoS message before comm error and communication reset"),
            MetadataProperties.PropertyGridOrder, 16
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SessionExpiryIntervalMetadata = MetadataDefinition.Create(
            MqttDeviceParameters.SessionExpiryIntervalProperty,
            MetadataProperties.DisplayName, GT._("Session expiry interval (s)"),
            MetadataProperties.Hint, GT._("Period for which the broker and client keep their unacknowledged messages"),
            MetadataProperties.PropertyGridOrder, 17
        );

        /// <summary>
        /// Orders 20 to 23 place the four subscription entries under the "Subscription
        /// configuration" path. Each entry builds its own one-segment PropertyPath with the same
        /// text, so a change to that text must be made in all four.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceQoSMetadata = MetadataDefinition.Create(
            MqttDeviceParameters.QoSProperty,
            MetadataProperties.DisplayName, GT._("QoS"),
            MetadataProperties.Hint, GT._("QoS used for subscriptions"),
            MetadataProperties.PropertyGridOrder, 20,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath() { GT._("Subscription configuration") }
        );

        /// <summary>
        /// Second subscription entry, at order 21. The hint describes the flag in terms of the
        /// Retain value a message had when it was published.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition RetainAsPublishedMetadata = MetadataDefinition.Create(
            MqttDeviceParameters.RetainAsPublishedProperty,
            MetadataProperties.DisplayName, GT._("Retain as published"),
            MetadataProperties.Hint, GT._("Messages with Retain flag will be received with its value from when they were published"),
            MetadataProperties.PropertyGridOrder, 21,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath() { GT._("Subscription configuration") }
        );

        /// <summary>
        /// Retain handling is offered through the MqttRetainHandling labels defined at the top of
        /// this class, at order 22 within the subscription group.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition RetainHandlingMetadata = MetadataDefinition.Create(
            MqttDeviceParameters.RetainHandlingProperty,
            MetadataProperties.DisplayName, GT._("Retain handling"),
            MetadataProperties.Hint, GT._("Handling of messages with retain flag set"),
            MetadataProperties.PropertyGridOrder, 22,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath() { GT._("Subscription configuration") }
        );

        /// <summary>
        /// The hint limits the filter to messages published from this device and explicitly
        /// excludes the PLC. The displayed name "Ignore local" differs from the property name
        /// NoLocal.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition NoLocalMetadata = MetadataDefinition.Create(
            MqttDeviceParameters.NoLocalProperty,
            MetadataProperties.DisplayName, GT._("Ignore local"),
            MetadataProperties.Hint, GT._("Read groups won't receive messages that were published from this device (NOT PLC)"),
            MetadataProperties.PropertyGridOrder, 23,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath() { GT._("Subscription configuration") }
        );

        /// <summary>
        /// Data point entries start with the formatter selector at order 10. The remaining
        /// formatting entries are numbered from 20 to 28, with the preview at 30.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition FormatterTypeMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.FormatterTypeProperty,
            MetadataProperties.DisplayName, GT._("Formatter"),
            MetadataProperties.PropertyGridOrder, 10
        );

        /// <summary>
        /// The hint text contains a newline, so it shows as two lines: one for buffer length and
        /// one for the character encodings with their 0x00 or 0x0000 termination. This entry shares
        /// order 20 with PrefixMetadata and DataOffsetMetadata.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition MeasureTypeMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.MeasureTypeProperty,
            MetadataProperties.DisplayName, GT._("Measure type"),
            MetadataProperties.Hint, GT._("Buffer length - measures the remaining length of the buffer in bytes\nASCII/UTF-* string - measures characters untill they reach end or encoding specific termination (0x00 or 0x0000)"),
            MetadataProperties.PropertyGridOrder, 20
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PrefixMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.PrefixProperty,
            MetadataProperties.DisplayName, GT._("Prefix"),
            MetadataProperties.PropertyGridOrder, 20
        );

        /// <summary>
        /// FormatStringMetadata, StateMappingsMetadata and BitOffsetMetadata all use order 21.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition FormatStringMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.FormatStringProperty,
            MetadataProperties.DisplayName, GT._("Format string"),
            MetadataProperties.PropertyGridOrder, 21
        );


        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition StateMappingsMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.StateMappingsProperty,
            MetadataProperties.DisplayName, GT._("State mappings"),
            MetadataProperties.PropertyGridOrder, 21
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SuffixMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.SuffixProperty,
            MetadataProperties.DisplayName, GT._("Suffix"),
            MetadataProperties.PropertyGridOrder, 22
        );

        /// <summary>
        /// Order 23 is shared with ModbusByteOrderMetadata, and no hint is given for this flag.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition AutoamtedSpacesMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.AutomatedSpacesProperty,
            MetadataProperties.DisplayName, GT._("Automated spaces"),
            MetadataProperties.PropertyGridOrder, 23
        );

        /// <summary>
        /// ForceSignMetadata and UpperCaseMetadata both use order 24.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ForceSignMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.ForceSignProperty,
            MetadataProperties.DisplayName, GT._("Force sign"),
            MetadataProperties.PropertyGridOrder, 24
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition UpperCaseMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.UpperCaseProperty,
            MetadataProperties.DisplayName, GT._("Upper case"),
            MetadataProperties.PropertyGridOrder, 24
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition HexPrefixMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.HexPrefixProperty,
            MetadataProperties.DisplayName, GT._("Hexadecimal prefix"),
            MetadataProperties.PropertyGridOrder, 25
        );

        /// <summary>
        /// Orders 26 to 28 cover padding, minimal length and decimal places. Their hints all
        /// describe the numeric part of the formatted value, not the prefix or suffix around it.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PadSpacesMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.PadSpacesProperty,
            MetadataProperties.DisplayName, GT._("Pad with spaces"),
            MetadataProperties.Hint, GT._("Pads numeric part with spaces instead of zeroes"),
            MetadataProperties.PropertyGridOrder, 26
        );

        /// <summary>
        /// The hint describes this as the minimal length of the numeric part only. It works with
        /// PadSpacesMetadata, which picks spaces or zeroes as the fill.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition MinLengthMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.MinLengthProperty,
            MetadataProperties.DisplayName, GT._("Minimal length"),
            MetadataProperties.Hint, GT._("Minimal length of the numeric part"),
            MetadataProperties.PropertyGridOrder, 27
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DecimalPlacesMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.DecimalPlacesProperty,
            MetadataProperties.DisplayName, GT._("Decimal places"),
            MetadataProperties.Hint, GT._("Number of printed decimal places"),
            MetadataProperties.PropertyGridOrder, 28
        );

        /// <summary>
        /// The preview is the only entry in this class marked ReadOnlyInPropertyGrid. Its order 30
        /// places it after every editable formatting entry, whose highest order is 28.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DummyPreviewMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.DummyPreviewProperty,
            MetadataProperties.DisplayName, GT._("Preview"),
            MetadataProperties.ReadOnlyInPropertyGrid, true,
            MetadataProperties.PropertyGridOrder, 30
        );

        /// <summary>
        /// The parser entries use the "(Parser)" suffix in their labels and orders 20 to 23. These
        /// numbers overlap the formatter entries on the same MqttDataPointParameters type.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DataOffsetMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.DataOffsetProperty,
            MetadataProperties.DisplayName, GT._("Data Offset (Parser)"),
            MetadataProperties.PropertyGridOrder, 20
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition BitOffsetMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.BitOffsetProperty,
            MetadataProperties.DisplayName, GT._("Bit Offset (Parser)"),
            MetadataProperties.PropertyGridOrder, 21
        );

        /// <summary>
        /// Multi-byte length at order 22. The field is named ByteCountProperty, but like the others
        /// it holds a MetadataDefinition for MqttDataPointParameters.ByteCountProperty.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ByteCountProperty = MetadataDefinition.Create(
            MqttDataPointParameters.ByteCountProperty,
            MetadataProperties.DisplayName, GT._("MultiByte Length (Parser)"),
            MetadataProperties.PropertyGridOrder, 22
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ModbusByteOrderMetadata = MetadataDefinition.Create(
            MqttDataPointParameters.ByteOrderProperty,
            MetadataProperties.DisplayName, GT._("MultiByte Order (Parser)"),
            MetadataProperties.PropertyGridOrder, 23
        );

        /// <summary>
        /// Group entries place the will flag at 10, publishing QoS and retain at 20 and 21, and
        /// topic, content type and payload template at 45, 49 and 50.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition IsWillMetadata = MetadataDefinition.Create(
            MqttGroupParameters.IsWillProperty,
            MetadataProperties.DisplayName, GT._("Will message"),
            MetadataProperties.PropertyGridOrder, 10
        );

        /// <summary>
        /// This QoS targets MqttGroupParameters and, per its hint, applies to publishing.
        /// DeviceQoSMetadata targets MqttDeviceParameters and applies to subscriptions. Both show
        /// the label "QoS", so the hint is what tells them apart.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition QoSMetadata = MetadataDefinition.Create(
            MqttGroupParameters.QoSProperty,
            MetadataProperties.DisplayName, GT._("QoS"),
            MetadataProperties.Hint, GT._("QoS used when publishing"),
            MetadataProperties.PropertyGridOrder, 20
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition RetainMetadata = MetadataDefinition.Create(
            MqttGroupParameters.RetainProperty,
            MetadataProperties.DisplayName, GT._("Retain"),
            MetadataProperties.PropertyGridOrder, 21
        );


        /// <summary>
        /// Topic sits at 45, well after the QoS and retain entries, and the numbers 46 to 48 are
        /// unused before content type.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition TopicMetadata = MetadataDefinition.Create(
            MqttGroupParameters.TopicProperty,
            MetadataProperties.DisplayName, GT._("Topic"),
            MetadataProperties.PropertyGridOrder, 45
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ContentTypeMetadata = MetadataDefinition.Create(
            MqttGroupParameters.ContentTypeProperty,
            MetadataProperties.DisplayName, GT._("Content type"),
            MetadataProperties.PropertyGridOrder, 49
        );

        /// <summary>
        /// At order 50, the payload template is the last group entry in the grid.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PayloadTemplateMetadata = MetadataDefinition.Create(
            MqttGroupParameters.PayloadTemplateProperty,
            MetadataProperties.DisplayName, GT._("Payload template"),
            MetadataProperties.PropertyGridOrder, 50
        );

        #endregion

        #region MQTT Device and Datapoint Door metadata

        /// <summary>
        /// The type-level entries set PropertyGridGroupName on each parameter class. That gives the
        /// heading under which that class's properties, described above, are shown.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition MqttDeviceMetadata = MetadataDefinition.Create(
            typeof(MqttDeviceParameters),
            MetadataProperties.PropertyGridGroupName, GT._("MQTT device parameters")
        );


        /// <summary>
        /// This heading belongs to MqttDataPointParameters, whose formatter and parser entries are
        /// defined above.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition MqttDataPointMetadata = MetadataDefinition.Create(
            typeof(MqttDataPointParameters),
            MetadataProperties.PropertyGridGroupName, GT._("MQTT datapoint parameters")
        );


        /// <summary>
        /// This heading belongs to MqttGroupParameters, which holds the will, QoS, retain, topic
        /// and payload entries.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition MqttGroupMetadata = MetadataDefinition.Create(
            typeof(MqttGroupParameters),
            MetadataProperties.PropertyGridGroupName, GT._("MQTT group parameters")
        );

        /// <summary>
        /// This entry targets MqttProtocol and sets only its group heading. Despite the field's
        /// name, the text it gives is the MQTT protocol heading.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition Iec608705104ProtocolMetadata = MetadataDefinition.Create(
            typeof(MqttProtocol),
            MetadataProperties.PropertyGridGroupName, GT._("MQTT protocol parameters")
        );

        #endregion

    }
}
