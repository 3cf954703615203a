/*
 * Registers metadata for UniPi device settings: six enum types get a label for each of their
 * values, and nineteen device properties get a display name, hint, grid order and Modbus
 * assignability. Every entry is a static readonly MetadataDefinition built by
 * MetadataDefinition.Create from a target followed by alternating key and value pairs. Each entry
 * is marked ItemDefinition plus a Definition attribute naming System.Type or
 * PropertyDefinitionBase as the kind of target. The class declares no methods and holds no mutable
 * state; the type initializer builds every entry in one pass.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Static and never instantiated. Its members are all private fields with no modifier written,
    /// so other code can reach them only by reflection, for example by looking up the attributes
    /// they carry.
    /// </summary>
    static class UniPiPropertiesMetadata
    {
        /// <summary>
        /// Labels for each UniPiNeuronDirectSwitchEnum value, keyed by the enum value itself with
        /// the text passed through GT._. The collection initializer calls Dictionary.Add, so
        /// listing the same enum value twice throws ArgumentException while the type initializer
        /// runs, which surfaces as TypeInitializationException on first use of the class.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_UniPiNeuronDirectSwitchTypeMeta = MetadataDefinition.Create(typeof(UniPiNeuronDirectSwitchEnum),

            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { UniPiNeuronDirectSwitchEnum.Disabled, GT._("Disabled") },
                { UniPiNeuronDirectSwitchEnum.Copy, GT._("Copy") },
                { UniPiNeuronDirectSwitchEnum.CopyInvert, GT._("Copy (Invert)") },
                { UniPiNeuronDirectSwitchEnum.Toggle, GT._("Toggle") }
            }
            );

        /// <summary>
        /// Covers six UniPiNeuron2VC2RAnalogTypeEnum values, the only list here with an Off entry,
        /// and the only one whose labels include resistance modes with their wiring. For example,
        /// Resistance_3W_1960Ohm is shown as "Resistance 0..1960 Ohm (3-wire)".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_UniPiNeuronAnalog2VC2RTypeMeta = MetadataDefinition.Create(typeof(UniPiNeuron2VC2RAnalogTypeEnum),

            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { UniPiNeuron2VC2RAnalogTypeEnum.Off, GT._("Off") },
                { UniPiNeuron2VC2RAnalogTypeEnum.Voltage_0_10V, GT._("Voltage 0..10 V") },
                { UniPiNeuron2VC2RAnalogTypeEnum.Voltage_0_2V5, GT._("Voltage 0..2.5 V") },
                { UniPiNeuron2VC2RAnalogTypeEnum.Current_0_20mA, GT._("Current 0..20 mA") },
                { UniPiNeuron2VC2RAnalogTypeEnum.Resistance_3W_1960Ohm, GT._("Resistance 0..1960 Ohm (3-wire)") },
                { UniPiNeuron2VC2RAnalogTypeEnum.Resistance_2W_100kOhm, GT._("Resistance 0..100 kOhm (2-wire)") }
            }
            );

        /// <summary>
        /// Only two values are labelled here. The voltage and current texts match those in the
        /// 2VC2R and VCR-measurement lists word for word, so a change to one label has to be copied
        /// to the others to keep them consistent.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_UniPiNeuronVCAnalogTypeMeta = MetadataDefinition.Create(typeof(UniPiNeuronVCAnalogTypeEnum),

            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { UniPiNeuronVCAnalogTypeEnum.Voltage_0_10V, GT._("Voltage 0..10 V") },
                { UniPiNeuronVCAnalogTypeEnum.Current_0_20mA, GT._("Current 0..20 mA") }
            }
            );

        /// <summary>
        /// Extends the two voltage and current labels of the plain VC list with a third entry for
        /// resistance measurement up to 2000 Ohm.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_UniPiNeuronVCRMeasAnalogTypeMeta = MetadataDefinition.Create(typeof(UniPiNeuronVCRMeasAnalogTypeEnum),

            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { UniPiNeuronVCRMeasAnalogTypeEnum.Voltage_0_10V, GT._("Voltage 0..10 V") },
                { UniPiNeuronVCRMeasAnalogTypeEnum.Current_0_20mA, GT._("Current 0..20 mA") },
                { UniPiNeuronVCRMeasAnalogTypeEnum.Resistance_Measurement_2000Ohm, GT._("Resistance measurement 0..2000 Ohm") }
            }
            );

        /// <summary>
        /// Each baud-rate value maps to its plain numeral as text, so Br9600 is shown as "9600".
        /// The numerals still pass through GT._ like every other label in the class.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_UniPiExtensionBaudrateEnumMeta = MetadataDefinition.Create(typeof(UniPiExtensionBaudrateEnum),

            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { UniPiExtensionBaudrateEnum.Br2400, GT._("2400") },
                { UniPiExtensionBaudrateEnum.Br4800, GT._("4800") },
                { UniPiExtensionBaudrateEnum.Br9600, GT._("9600") },
                { UniPiExtensionBaudrateEnum.Br19200, GT._("19200") },
                { UniPiExtensionBaudrateEnum.Br38400, GT._("38400") },
                { UniPiExtensionBaudrateEnum.Br57600, GT._("57600") },
                { UniPiExtensionBaudrateEnum.Br115200, GT._("115200") }
            }
            );

        /// <summary>
        /// Three parity choices, None, Even and Odd, each keyed by its UniPiExtensionParityEnum
        /// value.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_UniPiExtensionParityEnumMeta = MetadataDefinition.Create(typeof(UniPiExtensionParityEnum),

            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { UniPiExtensionParityEnum.None, GT._("None") },
                { UniPiExtensionParityEnum.Even, GT._("Even") },
                { UniPiExtensionParityEnum.Odd, GT._("Odd") }
            }
            );

        /// <summary>
        /// The key and value pairs set the display name, hint, grid order 100, writability when
        /// prototyped, and assignability limited to the one protocol key listed. The other eighteen
        /// property entries repeat these six pairs and add their own extras after them.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition pwmPrescalePropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiPwmPrescale,

            MetadataProperties.DisplayName, GT._("PWM Prescale"),
            MetadataProperties.Hint, GT._("PWM Prescale, see technical documentation"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// Same shape as the prescale entry. Only the property key and the two texts differ.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition pwmCyclePropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiPwmCycle,

            MetadataProperties.DisplayName, GT._("PWM Cycle"),
            MetadataProperties.Hint, GT._("PWM Cycle, see technical documentation"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// First of three watchdog-group enable entries that are identical apart from the group
        /// number. The display name and hint carry the same text.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition wdtEnable1PropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiWdtEnable1,

            MetadataProperties.DisplayName, GT._("MWD Group 1 Enable"),
            MetadataProperties.Hint, GT._("MWD Group 1 Enable"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// Group 2 enable. It matches the group 1 entry except for the property key and the number
        /// in its texts.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition wdtEnable2PropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiWdtEnable2,

            MetadataProperties.DisplayName, GT._("MWD Group 2 Enable"),
            MetadataProperties.Hint, GT._("MWD Group 2 Enable"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// Group 3 enable, completing the set of three.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition wdtEnable3PropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiWdtEnable3,

            MetadataProperties.DisplayName, GT._("MWD Group 3 Enable"),
            MetadataProperties.Hint, GT._("MWD Group 3 Enable"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// Adds Ranges and Limits pairs to the common ones. Both set an upper bound of 65.535, and
        /// 65.535 multiplied by the 1000 passed beside it in the ranges is 65535, the largest value
        /// a 16-bit unsigned number holds. The other range arguments are 0, 0 and -1.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition wdtTimeout1PropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiWdtTimeout1,

            MetadataProperties.DisplayName, GT._("MWD Group 1 Timeout"),
            MetadataProperties.Hint, GT._("MWD Group 1 Timeout"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key },
            AssignableMetaProperties.Ranges, new[] { new AssignablePropertyRanges(0, 65.535, 1000, 0, 0, -1) },
            AssignableMetaProperties.Limits, new AssignablePropertyLimits(0, 65.535)
            );

        /// <summary>
        /// Group 2 timeout, with the same range and limits as group 1.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition wdtTimeout2PropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiWdtTimeout2,

            MetadataProperties.DisplayName, GT._("MWD Group 2 Timeout"),
            MetadataProperties.Hint, GT._("MWD Group 2 Timeout"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key },
            AssignableMetaProperties.Ranges, new[] { new AssignablePropertyRanges(0, 65.535, 1000, 0, 0, -1) },
            AssignableMetaProperties.Limits, new AssignablePropertyLimits(0, 65.535)
            );

        /// <summary>
        /// Group 3 timeout, with the same range and limits as groups 1 and 2.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition wdtTimeout3PropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiWdtTimeout3,

            MetadataProperties.DisplayName, GT._("MWD Group 3 Timeout"),
            MetadataProperties.Hint, GT._("MWD Group 3 Timeout"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key },
            AssignableMetaProperties.Ranges, new[] { new AssignablePropertyRanges(0, 65.535, 1000, 0, 0, -1) },
            AssignableMetaProperties.Limits, new AssignablePropertyLimits(0, 65.535)
            );

        /// <summary>
        /// Three analog-type entries share the display name "Analog type" and differ only in their
        /// hints. In a property grid they can be told apart by the hint alone.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition analogType2VC2RPropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiAnalogType,

            MetadataProperties.DisplayName, GT._("Analog type"),
            MetadataProperties.Hint, GT._("Analog type (2xU/I/2xR)"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// The hint "U/I" corresponds to the two-value voltage and current list above.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition analogTypeVCPropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiAnalogTypeUI,

            MetadataProperties.DisplayName, GT._("Analog type"),
            MetadataProperties.Hint, GT._("Analog type (U/I)"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition analogTypePropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiAnalogTypeUIRMeasure,

            MetadataProperties.DisplayName, GT._("Analog type"),
            MetadataProperties.Hint, GT._("Analog type (U/I/R Measurement)"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// Besides the common pairs, this entry adds an EnumMap that gives each direct-switch value
        /// a 64-bit number, keyed like the labels. Disabled is zero. The other three all set bit 32
        /// (0x0000000100000000). CopyInvert additionally sets bit 16 (0x10000), and Toggle
        /// additionally sets bit 0. Values left out of this map have no number here.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition directSwitchPropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiDirectSwitch,

            MetadataProperties.DisplayName, GT._("Direct switch"),
            MetadataProperties.Hint, GT._("Direct switch"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key },
            AssignableMetaProperties.EnumMap, new Dictionary<object, ulong>
            {
                { UniPiNeuronDirectSwitchEnum.Disabled,          0ul },
                
                { UniPiNeuronDirectSwitchEnum.Copy,              0x0000000100000000 },
                
                { UniPiNeuronDirectSwitchEnum.CopyInvert,        0x0000000100010000 },

                { UniPiNeuronDirectSwitchEnum.Toggle,            0x0000000100000001 }
            }
            );

        /// <summary>
        /// Built like the timeout entries but with an upper bound of 6.5535 and a factor of 10000.
        /// These multiply to 65535, the same product as 65.535 times 1000 in the timeouts. The
        /// lower bound is 0 in both Ranges and Limits.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition debouncePropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiDebounce,

            MetadataProperties.DisplayName, GT._("Debounce"),
            MetadataProperties.Hint, GT._("Debounce"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key },
            AssignableMetaProperties.Ranges, new[] { new AssignablePropertyRanges(0, 6.5535, 10000, 0, 0, -1) },
            AssignableMetaProperties.Limits, new AssignablePropertyLimits(0, 6.5535)
            );

        /// <summary>
        /// First of three "Default value" entries. Their hints name the data type: bool, uint16 or
        /// float.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition defaultBoolPropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiDefaultBool,

            MetadataProperties.DisplayName, GT._("Default value"),
            MetadataProperties.Hint, GT._("Default value (bool)"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// The uint16 variant. It has no Ranges or Limits pairs, unlike the timeout and debounce
        /// entries.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition defaultUint16PropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiDefaultUint16,

            MetadataProperties.DisplayName, GT._("Default value"),
            MetadataProperties.Hint, GT._("Default value (uint16)"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// The float variant, again with the common pairs only.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition defaultFloatPropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiDefaultFloat,

            MetadataProperties.DisplayName, GT._("Default value"),
            MetadataProperties.Hint, GT._("Default value (float)"),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// Grid order 110, while every entry above uses 100. The address, baud-rate and parity
        /// entries use 110, 120 and 130, which keeps these three in a fixed order relative to each
        /// other and apart from the shared-order group.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition moduleSwAddressPropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiModuleSwAddress,

            MetadataProperties.DisplayName, GT._("Module SW Address"),
            MetadataProperties.Hint, GT._("Module SW Address"),
            MetadataProperties.PropertyGridOrder, 110,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// Grid order 120, between the address entry and the parity entry. The display name and
        /// hint differ only in the capital R.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition extensionBaudratePropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiExtensionBaudrate,

            MetadataProperties.DisplayName, GT._("Module Baudrate"),
            MetadataProperties.Hint, GT._("Module BaudRate"),
            MetadataProperties.PropertyGridOrder, 120,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );

        /// <summary>
        /// Grid order 130, the highest in the class. Otherwise it carries only the common pairs.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition extensionParityPropertyMeta = MetadataDefinition.Create(UniPiDevice_Properties.UniPiExtensionParity,

            MetadataProperties.DisplayName, GT._("Module Parity"),
            MetadataProperties.Hint, GT._("Module Parity"),
            MetadataProperties.PropertyGridOrder, 130,
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new[] { ModbusProtocol.Key }
            );
    }
}
