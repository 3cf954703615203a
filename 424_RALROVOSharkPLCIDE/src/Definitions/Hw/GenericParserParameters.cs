/*
 * Declares the editable settings of a generic message parser as static property descriptors. Each
 * descriptor is registered with the document model under a "GenericParser." key, with a default
 * value and flags. The class holds no instance state of its own: values live in the Parameters
 * base and are read through the descriptors, as GenericParserParametersHelpers does with calls
 * like FormatterTypeProperty.Get(parameters). The descriptors fall into groups for the formatter
 * choice, bit mapping, numeric text, hexadecimal text, padding and type-specific options, and the
 * helpers turn part of them into a preview string.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using static RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers.HexadecimalParser;
using static RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers.LengthParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Every descriptor below carries ItemDefinition and a Definition attribute naming this class,
    /// which ties it to this parameter set. A new setting needs both attributes to be grouped the
    /// same way.
    /// </summary>
    public class GenericParserParameters : Parameters
    {
        public GenericParserParameters() { }
        #region Formatter Parameters
        /// <summary>
        /// Selects which branch GeneratePreview and IsValidTypeForFormatter take. The default None
        /// makes the preview an empty string and is accepted for any element.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<ParserType> FormatterTypeProperty = PropertyDefinitions.DefineSimple("GenericParser.FormatterType",
            ParserType.None,
            flags: PropertyFlags.Serializable |
            PropertyFlags.CustomCategory |
            PropertyFlags.CustomSortIndex);

        /// <summary>
        /// Only the Date, DateTime and Time formatters use this in the preview, where the string
        /// itself is shown between prefix and suffix. With the default null and no prefix or
        /// suffix, the preview is null.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<string> FormatStringProperty = PropertyDefinitions.DefineSimple("GenericParser.FormatString",
            default(string),
            flags: PropertyFlags.Serializable |
            PropertyFlags.CustomCategory |
            PropertyFlags.CustomSortIndex);

        /// <summary>
        /// Stored as ushort, while BitOffset below is a byte. Neither is read by
        /// GenericParserParametersHelpers, so neither affects the preview.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<ushort> DataOffsetProperty = PropertyDefinitions.DefineSimple("GenericParser.DataOffset",
            default(ushort),
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<byte> BitOffsetProperty = PropertyDefinitions.DefineSimple("GenericParser.BitOffset",
            default(byte),
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        #endregion

        #region Bit Mapping Parameters
        //ByteCount
        //ByteOrder
        //StateMappings
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<byte> ByteCountProperty = PropertyDefinitions.DefineSimple("GenericParser.ByteCount",
            default(byte),
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        /// <summary>
        /// Unlike the neighbouring numeric settings, its default is a fixed int literal rather than
        /// zero. It is not part of the preview subscription or the preview text.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<int> ByteOrderProperty = PropertyDefinitions.DefineSimple("GenericParser.ByteOrder",
            12345678,
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        /// <summary>
        /// The Mapping formatter type that this setting sits beside gets an empty preview. It is
        /// also the only type IsReadOnlyFormatter reports as read-only.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<StateMappings> StateMappingsProperty = PropertyDefinitions.DefineSimple("GenericParser.StateMappings",
            default(StateMappings),
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);
        #endregion

        #region Normal Numeric Parameters
        //DecimalPlaces
        //MeasureType
        //Prefix
        //Suffix
        //AutomatedSpaces
        //PadSpaces
        //ForceSign
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<byte> DecimalPlacesProperty = PropertyDefinitions.DefineSimple("GenericParser.DecimalPlaces",
            (byte)3,
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        /// <summary>
        /// MeasureType comes from LengthParser through the static using. Its default is
        /// BufferLength, and no helper reads it.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<MeasureType> MeasureTypeProperty = PropertyDefinitions.DefineSimple("GenericParser.MeasureType",
            MeasureType.BufferLength,
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        /// <summary>
        /// CreatePreview joins Prefix and Suffix around the sample value. It treats null and empty
        /// alike, so the null defaults add nothing to the preview.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<string> PrefixProperty = PropertyDefinitions.DefineSimple("GenericParser.Prefix",
            default(string),
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<string> SuffixProperty = PropertyDefinitions.DefineSimple("GenericParser.Suffix",
            default(string),
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        /// <summary>
        /// When true, CreatePreview puts one space between each pair of non-empty parts, e.g.
        /// prefix "V" and value "1.123" give "V 1.123" instead of "V1.123". It has no effect when
        /// both prefix and suffix are empty.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<bool> AutomatedSpacesProperty = PropertyDefinitions.DefineSimple("GenericParser.AutomatedSpaces",
            false,
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<bool> PadSpacesProperty = PropertyDefinitions.DefineSimple("GenericParser.PadSpaces",
            false,
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        /// <summary>
        /// Adds a leading '+' to the integer and floating-point samples, making them one character
        /// longer. The hexadecimal sample ignores it.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<bool> ForceSignProperty = PropertyDefinitions.DefineSimple("GenericParser.ForceSign",
            false,
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);
        #endregion

        #region Hexadecimal Parameters
        //UpperCase
        //HexPrefix
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<bool> UpperCaseProperty = PropertyDefinitions.DefineSimple("GenericParser.UpperCase",
            false,
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        /// <summary>
        /// The None default adds no characters, while LowerCase and UpperCase prepend "0x" or "0X".
        /// This is independent of UpperCaseProperty, which only sets the case of the sample's
        /// letter digits.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<HexPrefix> HexPrefixProperty = PropertyDefinitions.DefineSimple("GenericParser.HexPrefix",
            HexPrefix.None,
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);
        #endregion

        #region Padding and Preview
        /// <summary>
        /// Sets the number of integer digits in the preview sample. Each sample builder raises 0 to
        /// 1, so the default Integer preview is "1" and the default FloatingPoint preview, with
        /// DecimalPlaces 3, is "1.123".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<byte> MinLengthProperty = PropertyDefinitions.DefineSimple("GenericParser.MinLength",
            default(byte),
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);
        #endregion

        #region Type Specific Parameters
        //BlobIdentifier
        //MaxLength
        //DummyPreview
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<string> BlobIdentifierProperty = PropertyDefinitions.DefineSimple("GenericParser.BlobIdentifier",
            default(string),
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        /// <summary>
        /// An int with default 255, while MinLength is a byte. Nothing here enforces any relation
        /// between the two.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<int> MaxLengthProperty = PropertyDefinitions.DefineSimple("GenericParser.MaxLength",
            255,
            flags: PropertyFlags.Serializable |
                   PropertyFlags.CustomCategory |
                   PropertyFlags.CustomSortIndex);

        /// <summary>
        /// The only descriptor flagged NonSerializable rather than Serializable with custom
        /// category and sort index, so it is the only one here not marked for saving.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GenericParserParameters))]
        public static readonly PropertyDefinitionBase<string> DummyPreviewProperty = PropertyDefinitions.DefineSimple("GenericParser.DummyPreview",
            default(string),
            flags: PropertyFlags.NonSerializable);
        #endregion
    }
}
