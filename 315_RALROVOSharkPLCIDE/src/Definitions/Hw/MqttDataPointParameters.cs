/*
 * Declares the MQTT-specific parameter set of a datapoint as a class derived from
 * DataPointParameters, tied to the MQTT protocol through DefiningProtocol. Each setting is a
 * static PropertyDefinitionBase<T> built by PropertyDefinitions.DefineSimple from a key under
 * "DataPoint.Mqtt.", a default value and a set of flags. Every definition carries [ItemDefinition]
 * and [Definition(typeof(MqttDataPointParameters))]. All of them except DummyPreview share the
 * flags Persistent, Externalizable and Inheritable; DummyPreview is Layered and Local instead. The
 * class holds no instance state of its own: values are read and written through these definitions,
 * for example FormatterTypeProperty.Get(item).
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Adds no instance members. Everything here is static property definitions plus the protocol
    /// override.
    /// </summary>
    public class MqttDataPointParameters : DataPointParameters
    {
        /// <summary>
        /// Returns MqttProtocol.Key, which ties this parameter set to the MQTT protocol rather than
        /// to another DataPointParameters subtype.
        /// </summary>
        public override Protocol DefiningProtocol => MqttProtocol.Key;

        #region Parser Properties

        /// <summary>
        /// Typed as ParserType with the default ParserType.Length. A datapoint with no value of its
        /// own reports Length. The key string is the name the value is defined under, so changing
        /// it changes which stored value is found.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<ParserType> FormatterTypeProperty =
                                                    PropertyDefinitions.DefineSimple<ParserType>("DataPoint.Mqtt.FormatterType",
                                                                                                            ParserType.Length,
                                                                                                            flags: PropertyFlags.Persistent | PropertyFlags.Externalizable | PropertyFlags.Inheritable);

        /// <summary>
        /// The default is null, so readers must handle a missing format string when none is set or
        /// inherited.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<string> FormatStringProperty =
                                                    PropertyDefinitions.DefineSimple<string>("DataPoint.Mqtt.FormatString",
                                                                                             null,
                                                                                             flags: PropertyFlags.Persistent | PropertyFlags.Externalizable | PropertyFlags.Inheritable);

        /// <summary>
        /// A ushort defaulting to 0, so it can only hold values from 0 to 65535. Negative offsets
        /// cannot be stored.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> DataOffsetProperty =
                                                       PropertyDefinitions.DefineSimple<ushort>("DataPoint.Mqtt.DataOffset",
                                                                                              0,
                                                                                              flags: PropertyFlags.Inheritable |
                                                                                                          PropertyFlags.Externalizable |
                                                                                                          PropertyFlags.Persistent);

        /// <summary>
        /// A byte defaulting to 0, range 0 to 255. It is defined separately from DataOffset, so the
        /// two are set and inherited independently.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte> BitOffsetProperty =
                                                       PropertyDefinitions.DefineSimple<byte>("DataPoint.Mqtt.BitOffset",
                                                                                              0,
                                                                                              flags: PropertyFlags.Inheritable |
                                                                                                          PropertyFlags.Externalizable |
                                                                                                          PropertyFlags.Persistent);

        /// <summary>
        /// A byte defaulting to 0, so it reads as zero until a value is set or inherited. The
        /// largest count it can hold is 255.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte> ByteCountProperty =
                                                PropertyDefinitions.DefineSimple<byte>("DataPoint.Mqtt.ByteCount",
                                                                                       0,
                                                                                       flags: PropertyFlags.Inheritable |
                                                                                                   PropertyFlags.Externalizable |
                                                                                                   PropertyFlags.Persistent);

        /// <summary>
        /// Stored as a plain int, not an enum, with the default 12345678. Any int fits, so no range
        /// is enforced here.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<int> ByteOrderProperty =
                                               PropertyDefinitions.DefineSimple<int>("DataPoint.Mqtt.ByteOrder",
                                                                                      12345678,
                                                                                      flags: PropertyFlags.Inheritable |
                                                                                                  PropertyFlags.Externalizable |
                                                                                                  PropertyFlags.Persistent);
        /// <summary>
        /// A reference-typed StateMappings defaulting to null. Callers see null, not an empty
        /// mapping, when nothing is set.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<StateMappings> StateMappingsProperty =
                                                PropertyDefinitions.DefineSimple<StateMappings>("DataPoint.Mqtt.StateMappings",
                                                                                                 null,
                                                                                                 flags: PropertyFlags.Inheritable |
                                                                                                             PropertyFlags.Externalizable |
                                                                                                             PropertyFlags.Persistent);

        /// <summary>
        /// A byte defaulting to 3. Along with ByteOrder, it is one of the few numeric definitions
        /// here whose default is not zero.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte> DecimalPlacesProperty =
                                                PropertyDefinitions.DefineSimple<byte>("DataPoint.Mqtt.DecimalPlaces",
                                                                                       3,
                                                                                       flags: PropertyFlags.Inheritable |
                                                                                                   PropertyFlags.Externalizable |
                                                                                                   PropertyFlags.Persistent);

        /// <summary>
        /// The enum type is nested in LengthParser. The default is
        /// LengthParser.MeasureType.BufferLength.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<LengthParser.MeasureType> MeasureTypeProperty =
                                                    PropertyDefinitions.DefineSimple<LengthParser.MeasureType>("DataPoint.Mqtt.MeasureType",
                                                                                                            LengthParser.MeasureType.BufferLength,
                                                                                                            flags: PropertyFlags.Persistent | PropertyFlags.Externalizable | PropertyFlags.Inheritable);

        /// <summary>
        /// A string defaulting to null. It is defined with the same flags as SuffixProperty and is
        /// set independently of it.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<string> PrefixProperty =
                                                    PropertyDefinitions.DefineSimple<string>("DataPoint.Mqtt.Prefix",
                                                                                             null,
                                                                                             flags: PropertyFlags.Persistent | PropertyFlags.Externalizable | PropertyFlags.Inheritable);

        /// <summary>
        /// A string defaulting to null, and the counterpart of PrefixProperty.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<string> SuffixProperty =
                                                    PropertyDefinitions.DefineSimple<string>("DataPoint.Mqtt.Suffix",
                                                                                             null,
                                                                                             flags: PropertyFlags.Persistent | PropertyFlags.Externalizable | PropertyFlags.Inheritable); 

        /// <summary>
        /// A bool defaulting to false. It shares its flags with PadSpaces, ForceSign and UpperCase.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<bool> AutomatedSpacesProperty =
                                                PropertyDefinitions.DefineSimple<bool>("DataPoint.Mqtt.AutomatedSpaces",
                                                                                       false,
                                                                                       flags: PropertyFlags.Inheritable |
                                                                                                   PropertyFlags.Externalizable |
                                                                                                   PropertyFlags.Persistent);

        /// <summary>
        /// A bool defaulting to false, set independently of AutomatedSpacesProperty.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<bool> PadSpacesProperty =
                                                PropertyDefinitions.DefineSimple<bool>("DataPoint.Mqtt.PadSpaces",
                                                                                       false,
                                                                                       flags: PropertyFlags.Inheritable |
                                                                                                   PropertyFlags.Externalizable |
                                                                                                   PropertyFlags.Persistent);

        /// <summary>
        /// A bool defaulting to false.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<bool> ForceSignProperty =
                                                PropertyDefinitions.DefineSimple<bool>("DataPoint.Mqtt.ForceSign",
                                                                                       false,
                                                                                       flags: PropertyFlags.Inheritable |
                                                                                                   PropertyFlags.Externalizable |
                                                                                                   PropertyFlags.Persistent);

        /// <summary>
        /// A bool defaulting to false. It is kept separate from HexPrefixProperty, which carries
        /// its own enum value.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<bool> UpperCaseProperty =
                                                PropertyDefinitions.DefineSimple<bool>("DataPoint.Mqtt.UpperCase",
                                                                                       false,
                                                                                       flags: PropertyFlags.Inheritable |
                                                                                                   PropertyFlags.Externalizable |
                                                                                                   PropertyFlags.Persistent);

        /// <summary>
        /// Typed with the enum nested in HexadecimalParser. The default is HexPrefix.LowerCase.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<HexadecimalParser.HexPrefix> HexPrefixProperty =
                                                    PropertyDefinitions.DefineSimple<HexadecimalParser.HexPrefix>("DataPoint.Mqtt.HexPrefix",
                                                                                                            HexadecimalParser.HexPrefix.LowerCase,
                                                                                                            flags: PropertyFlags.Persistent | PropertyFlags.Externalizable | PropertyFlags.Inheritable);

        /// <summary>
        /// A byte defaulting to 0, range 0 to 255.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte> MinLengthProperty =
                                                PropertyDefinitions.DefineSimple<byte>("DataPoint.Mqtt.MinLength",
                                                                                       0,
                                                                                       flags: PropertyFlags.Inheritable |
                                                                                                   PropertyFlags.Externalizable |
                                                                                                   PropertyFlags.Persistent);

        /// <summary>
        /// Flagged only Layered and Local, without Persistent, Externalizable or Inheritable. It is
        /// the only definition here that is neither marked for persistence nor inherited. Its
        /// default is null.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MqttDataPointParameters))]
        public static readonly PropertyDefinitionBase<string> DummyPreviewProperty =
                                                PropertyDefinitions.DefineSimple<string>("DataPoint.Mqtt.DummyPreview",
                                                                                         null,
                                                                                         flags: PropertyFlags.Layered |
                                                                                                     PropertyFlags.Local);
        #endregion
    }
}
