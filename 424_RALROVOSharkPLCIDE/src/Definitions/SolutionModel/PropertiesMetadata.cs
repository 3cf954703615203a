/*
 * Registers descriptive metadata for Caldelio hardware module properties and for the enums those
 * properties hold, as private static readonly MetadataDefinition fields. Each field is built once
 * by MetadataDefinition.Create from a key followed by alternating metadata-key and value
 * arguments. Each is tagged with ItemDefinition plus a Definition attribute naming
 * PropertyDefinitionBase for property entries or System.Type for enum label sets. Enum label sets
 * map each enum value to a translated caption. Property entries give a caption and hint, and
 * assignable ones add protocols and, in two cases, numeric ranges and limits.
 */
using System.Collections.Generic;

using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Holds only static field initializers, so every MetadataDefinition here is built when the
    /// type is first initialized. An exception in any initializer, such as a duplicate dictionary
    /// key, surfaces as a TypeInitializationException, and every later use of the class fails the
    /// same way.
    /// </summary>
    static class PropertiesMetadata
    {
        #region DEFAULT LOAD COMPOSITION

        /// <summary>
        /// A plain property entry with no IsAssignable flag or protocol list. PropertyGridOrder 100
        /// here, against 110 on the next entry, sets their relative order, so an entry meant to
        /// fall between them needs a value from 101 to 109.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition moduleIdPropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.ModuleId,
            MetadataProperties.DisplayName, GT._( "Caldelio Module ID" ),
            MetadataProperties.Hint, GT._( "Module ID entered as decimal" ),
            MetadataProperties.PropertyGridOrder, 100
        );

        /// <summary>
        /// Same shape as the module ID entry: caption, hint and grid order only. It is neither
        /// marked assignable nor tied to any protocol.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition incInAutoPropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.IncludeInAutodetect,
            MetadataProperties.DisplayName, GT._( "Include In Autodetection" ),
            MetadataProperties.Hint, GT._( "Select if module can be added by autodetection" ),
            MetadataProperties.PropertyGridOrder, 110
        );

        /// <summary>
        /// Label set for CaldelioTVRCv2AnalogType, the widest v2 analog set here with five entries:
        /// current, two resistance spans, Pt1000 temperature and voltage. The collection
        /// initializer calls Dictionary.Add for each entry, so listing one enum value twice throws
        /// ArgumentException during class initialization. Keys are boxed enum values, and a boxed
        /// enum only equals a value of the same enum type. A value from a sibling enum such as
        /// CaldelioVRCv2AnalogType therefore finds no caption here, even when the member names
        /// match.
        /// </summary>
        [ItemDefinition, Definition( typeof( System.Type ) )]
        private static readonly MetadataDefinition m_CaldelioTVRCv2AnalogTypeMeta = MetadataDefinition.Create( typeof( CaldelioTVRCv2AnalogType ),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { CaldelioTVRCv2AnalogType.Current_0_20mA, GT._( "Current 0..20 mA" ) },
                { CaldelioTVRCv2AnalogType.Resistance_1600Ohm, GT._("Resistance 0..1600 Ohm") },
                { CaldelioTVRCv2AnalogType.Resistance_5000Ohm, GT._("Resistance 0..5000 Ohm") },
                { CaldelioTVRCv2AnalogType.Temperature_m50_150, GT._("Temperature Pt1000 -50..150 °C") },
                { CaldelioTVRCv2AnalogType.Voltage_0_10V, GT._( "Voltage 0..10 V" ) }
            }
        );

        /// <summary>
        /// Same as the TVRC v2 set minus the temperature entry, giving four labels. The caption
        /// strings repeat the TVRC ones word for word, so they share a translation, while each enum
        /// still needs its own key entries.
        /// </summary>
        [ItemDefinition, Definition( typeof( System.Type ) )]
        private static readonly MetadataDefinition m_CaldelioVRCv2AnalogTypeMeta = MetadataDefinition.Create( typeof( CaldelioVRCv2AnalogType ),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { CaldelioVRCv2AnalogType.Current_0_20mA, GT._( "Current 0..20 mA" ) },
                { CaldelioVRCv2AnalogType.Resistance_1600Ohm, GT._("Resistance 0..1600 Ohm") },
                { CaldelioVRCv2AnalogType.Resistance_5000Ohm, GT._("Resistance 0..5000 Ohm") },
                { CaldelioVRCv2AnalogType.Voltage_0_10V, GT._( "Voltage 0..10 V" ) }
            }
        );

        /// <summary>
        /// Resistance and temperature only, three labels, with no current or voltage entries. This
        /// matches the Temperature, Resistance hint on the MXIO property entry further down.
        /// </summary>
        [ItemDefinition, Definition( typeof( System.Type ) )]
        private static readonly MetadataDefinition m_CaldelioTRv2AnalogTypeMeta = MetadataDefinition.Create( typeof( CaldelioTRv2AnalogType ),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { CaldelioTRv2AnalogType.Resistance_1600Ohm, GT._("Resistance 0..1600 Ohm") },
                { CaldelioTRv2AnalogType.Resistance_5000Ohm, GT._("Resistance 0..5000 Ohm") },
                { CaldelioTRv2AnalogType.Temperature_m50_150, GT._("Temperature Pt1000 -50..150 °C") }
            }
        );

        /// <summary>
        /// The smallest label set, two resistance spans. Any CaldelioRv2AnalogType value outside
        /// these two keys has no caption in this dictionary.
        /// </summary>
        [ItemDefinition, Definition( typeof( System.Type ) )]
        private static readonly MetadataDefinition m_CaldelioRv2AnalogTypeMeta = MetadataDefinition.Create( typeof( CaldelioRv2AnalogType ),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { CaldelioRv2AnalogType.Resistance_1600Ohm, GT._("Resistance 0..1600 Ohm") },
                { CaldelioRv2AnalogType.Resistance_5000Ohm, GT._("Resistance 0..5000 Ohm") }
            }
        );

        /// <summary>
        /// The only set here with the 0..200 Ohm resistance span. Apart from that it carries the
        /// same current, resistance and voltage captions as the VRC v2 set, five entries in all.
        /// </summary>
        [ItemDefinition, Definition( typeof( System.Type ) )]
        private static readonly MetadataDefinition m_CaldelioVRCv1AnalogTypeMeta = MetadataDefinition.Create( typeof( CaldelioVRCv1AnalogType ),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { CaldelioVRCv1AnalogType.Current_0_20mA, GT._( "Current 0..20 mA" ) },
                { CaldelioVRCv1AnalogType.Resistance_1600Ohm, GT._("Resistance 0..1600 Ohm") },
                { CaldelioVRCv1AnalogType.Resistance_5000Ohm, GT._("Resistance 0..5000 Ohm") },
                { CaldelioVRCv1AnalogType.Resistance_200Ohm, GT._("Resistance 0..200 Ohm") },
                { CaldelioVRCv1AnalogType.Voltage_0_10V, GT._( "Voltage 0..10 V" ) }
            }
        );


        /// <summary>
        /// Bipolar spans for the M50x analog enum: five voltage ranges, narrowing from -10..10 V
        /// down to -0.15..0.15 V, and one -20..20 mA current range. The trailing comma after the
        /// last entry is allowed in C# collection initializers and adds nothing.
        /// </summary>
        [ItemDefinition, Definition( typeof( System.Type ) )]
        private static readonly MetadataDefinition m_CaldelioM50xAnalogTypeMeta = MetadataDefinition.Create( typeof( CaldelioM50xAnalogType ),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { CaldelioM50xAnalogType.Voltage_10V, GT._( "Voltage -10..10 V" ) },
                { CaldelioM50xAnalogType.Voltage_5V, GT._( "Voltage -5..5 V" ) },
                { CaldelioM50xAnalogType.Voltage_1V, GT._( "Voltage -1..1 V" ) },
                { CaldelioM50xAnalogType.Voltage_p5V, GT._( "Voltage -0.5..0.5 V" ) },
                { CaldelioM50xAnalogType.Voltage_p15V, GT._( "Voltage -0.15..0.15 V" ) },
                { CaldelioM50xAnalogType.Current_20mA, GT._( "Current -20..20 mA" ) },
            }
        );

        /// <summary>
        /// Captions for the four CaldelioPiranhaSampleRateForDi members, written as plain durations
        /// from 20 ns up to 33.3 ms. An enum member added later gets no caption from this set until
        /// it has its own entry here.
        /// </summary>
        [ItemDefinition, Definition( typeof( System.Type ) )]
        private static readonly MetadataDefinition m_CaldelioPiranhaSampleRateForDiMeta = MetadataDefinition.Create( typeof( CaldelioPiranhaSampleRateForDi ),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { CaldelioPiranhaSampleRateForDi.Sample_20ns, GT._( "20 ns" ) },
                { CaldelioPiranhaSampleRateForDi.Sample_1ms, GT._( "1 ms" ) },
                { CaldelioPiranhaSampleRateForDi.Sample_3p33ms, GT._( "3.33 ms" ) },
                { CaldelioPiranhaSampleRateForDi.Sample_33p3ms, GT._( "33.3 ms" ) }
            }
        );

        /// <summary>
        /// Labels for the CaldelioPiranhaMFFEdge values that the MFF Trigger Edge property uses.
        /// </summary>
        [ItemDefinition, Definition( typeof( System.Type ) )]
        private static readonly MetadataDefinition m_CaldelioMFFEdge = MetadataDefinition.Create( typeof( CaldelioPiranhaMFFEdge ),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { CaldelioPiranhaMFFEdge.Rising, GT._( "Rising" ) },
                { CaldelioPiranhaMFFEdge.Falling, GT._( "Falling" ) }
            }
        );
        #endregion

        #region PROPERTIES WTIH DYNAMIC CREATION
        /// <summary>
        /// Keyed by AssignableProperties.AssignedHwProperties rather than by a
        /// CaldelioDevice_Properties member. It carries only a caption and hint, with no
        /// IsAssignable flag, protocol list or grid order.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition assignedHwPropertyMeta = MetadataDefinition.Create( AssignableProperties.AssignedHwProperties,
            MetadataProperties.DisplayName, GT._( "Assigned HW Properties" ),
            MetadataProperties.Hint, GT._( "Assigned properties for configuring parameters of Caldelio modules" )
        );

        /// <summary>
        /// Most entries from here down share one pattern: IsWritableWhenPrototyped true,
        /// IsAssignable true, and an AssignableForProtocols array. This one, like most that follow,
        /// lists both ModbusProtocol.Key and PiranhaProtocol.Key. A new Protocol[] is created per
        /// entry, so editing one list does not change the others.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioTVRCv2AnalogTypePropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioTVRCv2AnalogTypeProperty,
            MetadataProperties.DisplayName, GT._( "Analog Type - MMIO/MCIO2" ),
            MetadataProperties.Hint, GT._( "Analog type - Temperature, Voltage, Resistance, Current (v2)" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key, PiranhaProtocol.Key }
        );

        /// <summary>
        /// Its hint, Temperature and Resistance, matches the members of the CaldelioTRv2AnalogType
        /// label set. The MXIO(1-8) caption suffix and the MMIO/MCIO2 suffix on the TVRC entry are
        /// what tell the two apart by caption.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioTRv2AnalogTypePropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioTRv2AnalogTypeProperty,
            MetadataProperties.DisplayName, GT._( "Analog Type - MXIO(1-8)" ),
            MetadataProperties.Hint, GT._( "Analog type - Temperature, Resistance (v2)" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key, PiranhaProtocol.Key }
        );

        /// <summary>
        /// Shares the bare caption Analog Type with the Rv2 entry below. Where both are shown, the
        /// two differ only by hint text.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioVRCv2AnalogTypePropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioVRCv2AnalogTypeProperty,
            MetadataProperties.DisplayName, GT._( "Analog Type" ),
            MetadataProperties.Hint, GT._( "Analog type - Voltage, Resistance, Current (v2)" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key, PiranhaProtocol.Key }
        );

        /// <summary>
        /// Resistance-only counterpart of the VRC v2 entry. Its hint matches the two resistance
        /// members labelled in the CaldelioRv2AnalogType set.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioRv2AnalogTypePropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioRv2AnalogTypeProperty,
            MetadataProperties.DisplayName, GT._( "Analog Type" ),
            MetadataProperties.Hint, GT._( "Analog type - Resistance only (v2)" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key, PiranhaProtocol.Key }
        );

        /// <summary>
        /// The v1 entry, whose hint lists the same kinds as the VRC v2 entry. The v1 label set is
        /// the one that adds the 0..200 Ohm span.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioVRCv1AnalogTypePropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioVRCv1AnalogTypeProperty,
            MetadataProperties.DisplayName, GT._( "Analog Type - MCIO" ),
            MetadataProperties.Hint, GT._( "Analog type - Voltage, Resistance, Current (v1)" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key, PiranhaProtocol.Key }
        );

        /// <summary>
        /// The property key is CaldelioM500AnalogTypeProperty, while its label set is registered for
        /// the CaldelioM50xAnalogType enum. The hint covers both M500 and M504.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioM50xAnalogTypePropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioM500AnalogTypeProperty,
            MetadataProperties.DisplayName, GT._( "Analog Type - M50x" ),
            MetadataProperties.Hint, GT._( "Analog type - M500 and M504" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key, PiranhaProtocol.Key }
            );

        /// <summary>
        /// Switch half of the no-communication pair. Per its hint, it enables driving the outputs
        /// to a requested state, and the NoComm State entry that follows holds that state. The two
        /// are separate keys, each assignable on its own.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioEnableNoCommPropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioEnableNoCommProperty,
            MetadataProperties.DisplayName, GT._( "NoComm Enable" ),
            MetadataProperties.Hint, GT._( "In case of no communication with module, this enables to set the outputs to requested state" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key, PiranhaProtocol.Key }
        );

        /// <summary>
        /// Value half of the pair. The hint describes it as the state applied when communication is
        /// lost, so it goes with NoComm Enable.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioEnableNoCommStatePropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioEnableNoCommStateProperty,
            MetadataProperties.DisplayName, GT._( "NoComm State" ),
            MetadataProperties.Hint, GT._( "Requested state if no communication with module" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key, PiranhaProtocol.Key }
        );

        /// <summary>
        /// Startup counterpart of the NoComm pair: the enable flag is here and the requested output
        /// state is in the next entry. Both allow Modbus and Piranha.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioEnableStartPropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioEnableStart,
            MetadataProperties.DisplayName, GT._( "Startup Enable" ),
            MetadataProperties.Hint, GT._( "Enable setting output at module startup" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key, PiranhaProtocol.Key }
        );

        /// <summary>
        /// Holds the output state for module startup, which its hint ties to the Startup Enable
        /// flag above.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioEnableStartStatePropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioEnableStartState,
            MetadataProperties.DisplayName, GT._( "Startup State" ),
            MetadataProperties.Hint, GT._( "Requested output state at module startup" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key, PiranhaProtocol.Key }
        );

        /// <summary>
        /// Keyed by CaldelioNoCommTimeoutProperty, open to both protocols and without Ranges or
        /// Limits. The Piranha-only No Comm Timeout at the end uses a different key,
        /// CaldelioNoCommTimeoutPiranha, and does carry ranges and limits. Despite near-identical
        /// captions, they are two separate properties.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioNoCommTimeoutPropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioNoCommTimeoutProperty,
            MetadataProperties.DisplayName, GT._( "NoComm Timeout" ),
            MetadataProperties.Hint, GT._( "After a module is not communicated for this time, it goes to No communication state" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key, PiranhaProtocol.Key }
        );

        /// <summary>
        /// Piranha only. Its values come from the CaldelioPiranhaSampleRateForDi labels registered
        /// in the default load region.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioSampleRateForDiPropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioSampleRateForDi,
            MetadataProperties.DisplayName, GT._( "Sampling Rate for Digital Inputs" ),
            MetadataProperties.Hint, GT._( "Sampling Rate for Digital Inputs" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PiranhaProtocol.Key }
        );

        /// <summary>
        /// The only IsAssignable entry here with no AssignableForProtocols argument at all. Its
        /// caption and hint are both Sub Module Address.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioStartingRegisterTransformPropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioStartingRegisterTransform,
            MetadataProperties.DisplayName, GT._( "Sub Module Address" ),
            MetadataProperties.Hint, GT._( "Sub Module Address" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true
        );

        /// <summary>
        /// The only entry restricted to ModbusProtocol.Key alone. The Piranha-only entries are the
        /// sampling rate, the three MFF entries and the last timeout.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioUiMeasureCorrectionPropertyMeta = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioUiMeasureCorrection,
            MetadataProperties.DisplayName, GT._( "UI Measured value Correction" ),
            MetadataProperties.Hint, GT._( "UI Measured value Correction" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { ModbusProtocol.Key }
        );

        /// <summary>
        /// First of three Piranha-only MFF entries; the trigger edge and the time entries follow.
        /// Per its hint, this one switches MFF on for the selected input.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioEnableMFF = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioEnableMFF,
            MetadataProperties.DisplayName, GT._( "Enable MFF" ),
            MetadataProperties.Hint, GT._( "Enable MFF On Selected Input" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PiranhaProtocol.Key }
            );

        /// <summary>
        /// Its values are labelled by the CaldelioPiranhaMFFEdge dictionary above.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioMFFEdge = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioMFFEdge,
            MetadataProperties.DisplayName, GT._( "MFF Trigger Edge" ),
            MetadataProperties.Hint, GT._( "MFF Trigger Edge" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PiranhaProtocol.Key }
        );

        /// <summary>
        /// Besides the shared flags, it adds one AssignablePropertyRanges and an
        /// AssignablePropertyLimits. The limits, 0.033 and 1.023, equal the first two arguments of
        /// that range. The two pairs repeat the same numbers and must be edited together to stay in
        /// step.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioMFFTime = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioMFFTime,
            MetadataProperties.DisplayName, GT._( "MFF Time" ),
            MetadataProperties.Hint, GT._( "MFF Time" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PiranhaProtocol.Key },
            AssignableMetaProperties.Ranges, new AssignablePropertyRanges[] {
                new AssignablePropertyRanges(0.033, 1.023, 15.15151515151515152, 0.0 -0.5, 0, -1 )
            },
            AssignableMetaProperties.Limits, new AssignablePropertyLimits(0.033, 1.023)
        );

        /// <summary>
        /// Piranha-only timeout with two AssignablePropertyRanges entries whose first two
        /// arguments, 0..8.382 and 8.382..503, meet at 8.382. Together they run from the Limits
        /// minimum 0 to its maximum 503. The third argument differs between them (15.1515… against
        /// 0.2525…), as does the fifth (0 against 1), while the sixth is 7 in both. Moving the
        /// shared 8.382 boundary means editing both ranges, and changing the upper end means
        /// editing the last range and the Limits together.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        private static readonly MetadataDefinition caldelioNoCommTimeout = MetadataDefinition.Create( CaldelioDevice_Properties.CaldelioNoCommTimeoutPiranha,
            MetadataProperties.DisplayName, GT._( "No Comm Timeout" ),
            MetadataProperties.Hint, GT._( "No Comm Timeout" ),
            MetadataProperties.IsWritableWhenPrototyped, true,
            AssignableMetaProperties.IsAssignable, true,
            AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PiranhaProtocol.Key },
            AssignableMetaProperties.Ranges, new AssignablePropertyRanges[] {
                new AssignablePropertyRanges(0, 8.382, 15.15151515151515152, 0.0, 0, 7 ),
                new AssignablePropertyRanges(8.382, 503, 0.252525252525252525, 0.0, 1, 7 )
            },
            AssignableMetaProperties.Limits, new AssignablePropertyLimits(0, 503)
        );
        #endregion
    }
}
