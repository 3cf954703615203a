/*
 * Declares property-grid display metadata for the SimpleParser settings. Most fields pair one
 * property with a display name passed through GT._ and a sort order. The last four pair a
 * parameter class with a group heading. The entries are split into protocol, device, group and
 * data-point property sets, plus one entry per parameter class. Nothing in this class reads the
 * fields. Instead, each field carries ItemDefinition and a Definition attribute that names the
 * kind of target it describes. Create takes that target first, then alternating metadata keys and
 * values.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    internal static class SimpleParserMetadata
    {
#pragma warning disable 169

        #region Protocol metadata

        /// <summary>
        /// Definition(typeof(PropertyDefinitionBase)) marks entries whose target is a property
        /// definition. The three protocol properties sort in the grid as 10, 20, 30: command
        /// definitions, then CRC algorithm, then protocol mode.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ProtocolDefinitionsMetadata =
            MetadataDefinition.Create(
                SimpleParserProtocol.DefinitionsProperty,
                MetadataProperties.DisplayName, GT._("Command defintions"), MetadataProperties.PropertyGridOrder, 10
            );

        /// <summary>
        /// Order 20 places the CRC algorithm between the command definitions and the protocol mode.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition CrcAlgorithmMetadata =
            MetadataDefinition.Create(
                SimpleParserProtocol.CrcAlgorithmProperty,
                MetadataProperties.DisplayName, GT._("CRC Algorithm"), MetadataProperties.PropertyGridOrder, 20
            );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ProtocolModeMetadata =
            MetadataDefinition.Create(
                SimpleParserProtocol.ProtocolModeProperty,
                MetadataProperties.DisplayName, GT._("Protocol mode"), MetadataProperties.PropertyGridOrder, 30
            );

        #endregion

        #region Device parameters metadata

        /// <summary>
        /// Both device-parameter entries use order 10, so this key alone does not separate the keys
        /// count from the key value.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition KeysCountMetadata =
            MetadataDefinition.Create(
                SimpleParserDeviceParameters.KeysCountProperty,
                MetadataProperties.DisplayName, GT._("Keys count"), MetadataProperties.PropertyGridOrder, 10
            );

        /// <summary>
        /// Besides the display name and order, this entry sets IsWritableWhenPrototyped to true. No
        /// other entry in this class carries that key.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition KeyValuesMetadata =
            MetadataDefinition.Create(
                SimpleParserDeviceParameters.KeyValueProperty,
                MetadataProperties.DisplayName, GT._("Key value"), MetadataProperties.PropertyGridOrder, 10,
                MetadataProperties.IsWritableWhenPrototyped, true
            );

        #endregion

        #region Data point parameters metadata

        /// <summary>
        /// The four key-value properties of the group parameters all share order 10. They therefore
        /// sort ahead of the command index (20) and the only-listen flag (30), but their order
        /// among themselves is not fixed by this value.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition Key1ValuesMetadata =
            MetadataDefinition.Create(
                SimpleParserGroupParameters.Key1ValueProperty,
                MetadataProperties.DisplayName, GT._("Key 1 values"), MetadataProperties.PropertyGridOrder, 10
            );
        
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition Key2ValuesMetadata =
            MetadataDefinition.Create(
                SimpleParserGroupParameters.Key2ValueProperty,
                MetadataProperties.DisplayName, GT._("Key 2 values"), MetadataProperties.PropertyGridOrder, 10
            );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition Key3ValuesMetadata =
            MetadataDefinition.Create(
                SimpleParserGroupParameters.Key3ValueProperty,
                MetadataProperties.DisplayName, GT._("Key 3 values"), MetadataProperties.PropertyGridOrder, 10
            );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition Key4ValuesMetadata =
            MetadataDefinition.Create(
                SimpleParserGroupParameters.Key4ValueProperty,
                MetadataProperties.DisplayName, GT._("Key 4 values"), MetadataProperties.PropertyGridOrder, 10
            );

        /// <summary>
        /// Order 20 puts the command selection after the four key-value entries and before the
        /// only-listen flag.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition CommandIndexMetadata =
            MetadataDefinition.Create(
                SimpleParserGroupParameters.CommandIndexProperty,
                MetadataProperties.DisplayName, GT._("Use command"), MetadataProperties.PropertyGridOrder, 20
            );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition OnlyListenMetadata =
            MetadataDefinition.Create(
                SimpleParserGroupParameters.OnlyListenProperty,
                MetadataProperties.DisplayName, GT._("Only listen"), MetadataProperties.PropertyGridOrder, 30
            );

        /// <summary>
        /// The data-point entries run from 20 to 70: parser type, format string, write offset gap,
        /// data offset, bit offset, byte count and byte order.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition VariableParserTypeMetadata =
            MetadataDefinition.Create(
                SimpleParserDataPointParameters.VariableParserTypeProperty,
                MetadataProperties.DisplayName, GT._("Parser type"), MetadataProperties.PropertyGridOrder, 20
            );
        
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition FormatStringMetadata =
            MetadataDefinition.Create(
                SimpleParserDataPointParameters.FormatStringProperty,
                MetadataProperties.DisplayName, GT._("Format string"), MetadataProperties.PropertyGridOrder, 30
            );
        
        /// <summary>
        /// Order 31 falls between the format string (30) and the data offset (40). That places the
        /// write offset gap directly after the format string without renumbering the later entries.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition WriteOffsetGapMetadata =
            MetadataDefinition.Create(
                SimpleParserDataPointParameters.WriteOffsetGapProperty,
                MetadataProperties.DisplayName, GT._("Write Offset Gap"), MetadataProperties.PropertyGridOrder, 31
            );

        /// <summary>
        /// Data offset and bit offset are consecutive at 40 and 50, so the grid shows the byte
        /// position before the bit position within it.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition OffsetMetadata =
            MetadataDefinition.Create(
                SimpleParserDataPointParameters.DataOffsetProperty,
                MetadataProperties.DisplayName, GT._("Data Offset (Parser)"), MetadataProperties.PropertyGridOrder, 40
            );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition BitOffsetMetadata =
            MetadataDefinition.Create(
                SimpleParserDataPointParameters.BitOffsetProperty,
                MetadataProperties.DisplayName, GT._("Bit Offset (Parser)"), MetadataProperties.PropertyGridOrder, 50
            );

        /// <summary>
        /// Order 60 places the multibyte length after both offsets and ahead of the multibyte order
        /// at 70.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ByteCountMetadata =
            MetadataDefinition.Create(
                SimpleParserDataPointParameters.ByteCountProperty,
                MetadataProperties.DisplayName, GT._("MultiByte Length (Parser)"), MetadataProperties.PropertyGridOrder, 60
            );

        /// <summary>
        /// The target is SimpleParserDataPointParameters.ByteOrderProperty. Its order of 70 is the
        /// highest in the data-point set, so it is shown last.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ModbusByteOrderMetadata =
            MetadataDefinition.Create(
                SimpleParserDataPointParameters.ByteOrderProperty,
                MetadataProperties.DisplayName, GT._("MultiByte Order (Parser)"), MetadataProperties.PropertyGridOrder, 70
            );

        #endregion

        #region Aggregate metadata

        /// <summary>
        /// Definition(typeof(System.Type)) marks entries keyed to a CLR type instead of a property.
        /// PropertyGridGroupName sets the heading under which that class's properties are grouped.
        /// These headings are passed as plain strings rather than through GT._.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition DeviceParametersMetadata =
         MetadataDefinition.Create(
             typeof(SimpleParserDeviceParameters),
             MetadataProperties.PropertyGridGroupName, "SimpleParser device parameters"
         );

        /// <summary>
        /// Gives the data-point parameter class its own group heading, separate from the device and
        /// group parameter classes.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition DataPointMetadata =
            MetadataDefinition.Create(
                typeof(SimpleParserDataPointParameters),
                MetadataProperties.PropertyGridGroupName, "SimpleParser datapoint parameters"
            );

        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition GroupParametersMetadata =
            MetadataDefinition.Create(
                typeof(SimpleParserGroupParameters),
                MetadataProperties.PropertyGridGroupName, "SimpleParser group parameters"
            );

        /// <summary>
        /// The protocol class gets its own heading, so its three properties above appear together
        /// under one group.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition ProtocolMetadata =
            MetadataDefinition.Create(
                typeof(SimpleParserProtocol),
                MetadataProperties.PropertyGridGroupName, "SimpleParser protocol parameters"
            );

        #endregion
    }
}
