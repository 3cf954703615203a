/*
 * Attaches display metadata to the generic parser parameters for the property grid. One entry puts
 * the GenericParserParameters type under the "Parser parameters" group, and every other entry
 * gives one property definition a display name, sometimes a hint, and a sort order. The fields are
 * private and never read inside the class, so they take effect only through their ItemDefinition
 * and Definition attributes. Labels and hints pass through GT._ for translation lookup. Several
 * entries share a PropertyGridOrder value, so their order relative to each other is not set here.
 */
using System;
using System.ComponentModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using System.Windows;
using System.Windows.Controls;
using RALROVO.SharkPLC.ImageParser.Utilities;
using System.Windows.Media.Animation;
using RALROVO.Controls.Wpf;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Buffers;
using System.Resources;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    internal static class GenericParserParametersMetadata
    {
        #region Properties Metadata

        /// <summary>
        /// Definition names Type here, and the first argument is the class itself, so this group
        /// name is attached to GenericParserParameters as a whole and not to one property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition GenericParserMetadata =
            MetadataDefinition.Create(
                typeof(GenericParserParameters),
                MetadataProperties.PropertyGridGroupName, GT._("Parser parameters")
            );

        /// <summary>
        /// Order 10 is the smallest value used in this class.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition FormatterTypeMetadata =
        MetadataDefinition.Create(
        (GenericParserParameters.FormatterTypeProperty),
            MetadataProperties.DisplayName, GT._("Formatter"),
            MetadataProperties.PropertyGridOrder, 10
            );

        /// <summary>
        /// The hint is a single translated string with a newline between its two lines: one for the
        /// buffer-length measure, one for string measures that stop at a zero terminator. Order 20
        /// is shared with Prefix and Data Offset.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition MeasureTypeMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.MeasureTypeProperty),
                MetadataProperties.DisplayName, GT._("Measure type"),
                MetadataProperties.Hint,
                    GT._("Buffer length - measures the remaining length of the buffer in bytes\n"
                    + "ASCII/UTF-* string - measures characters untill they reach end or encoding specific termination (0x00 or 0x0000)"),
                MetadataProperties.PropertyGridOrder, 20
            );

        /// <summary>
        /// Prefix shares order 20 with Measure type and Data Offset.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PrefixMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.PrefixProperty),
                MetadataProperties.DisplayName, GT._("Prefix"),
                MetadataProperties.PropertyGridOrder, 20
            );

        /// <summary>
        /// Order 21 is also used by State mappings and Bit Offset.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition FormatStringMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.FormatStringProperty),
                MetadataProperties.DisplayName, GT._("Format string"),
                MetadataProperties.PropertyGridOrder, 21
            );

        /// <summary>
        /// State mappings get a display name and order only, with no hint.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition StateMappingsMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.StateMappingsProperty),
                MetadataProperties.DisplayName, GT._("State mappings"),
                MetadataProperties.PropertyGridOrder, 21
            );


        /// <summary>
        /// Order 22 is shared with the MultiByte Length entry.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SuffixMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.SuffixProperty),
                MetadataProperties.DisplayName, GT._("Suffix"),
                MetadataProperties.PropertyGridOrder, 22
            );

        /// <summary>
        /// Order 23 is the same as MultiByte Order's.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition AutoamtedSpacesMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.AutomatedSpacesProperty),
                MetadataProperties.DisplayName, GT._("Automated spaces"),
                MetadataProperties.PropertyGridOrder, 23
            );

        /// <summary>
        /// Force sign and Upper case both use order 24.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ForceSignMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.ForceSignProperty),
                MetadataProperties.DisplayName, GT._("Force sign"),
                MetadataProperties.PropertyGridOrder, 24
            );

        /// <summary>
        /// Upper case shares order 24 with Force sign.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition UpperCaseMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.UpperCaseProperty),
                MetadataProperties.DisplayName, GT._("Upper case"),
                MetadataProperties.PropertyGridOrder, 24
            );
        /// <summary>
        /// Order 25 is used by no other entry in this class.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition HexPrefixMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.HexPrefixProperty),
                MetadataProperties.DisplayName, GT._("Hexadecimal prefix"),
                MetadataProperties.PropertyGridOrder, 25
            );

        /// <summary>
        /// The hint describes padding the numeric part with spaces where zeroes would otherwise be
        /// used.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PadSpacesMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.PadSpacesProperty),
                MetadataProperties.DisplayName, GT._("Pad with spaces"),
                MetadataProperties.Hint,
                GT._("Pads numeric part with spaces instead of zeroes"),
                MetadataProperties.PropertyGridOrder, 26
            );

        /// <summary>
        /// According to its hint, the length counted here is that of the numeric part only.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition MinLengthMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.MinLengthProperty),
                MetadataProperties.DisplayName, GT._("Minimal length"),
                MetadataProperties.Hint,
                GT._("Minimal length of the numeric part"),
                MetadataProperties.PropertyGridOrder, 27
            );

        /// <summary>
        /// Order 28 is also used by Blob identifier.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DecimalPlacesMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.DecimalPlacesProperty),
                MetadataProperties.DisplayName, GT._("Decimal places"),
                MetadataProperties.Hint,
                GT._("Number of printed decimal places"),
                MetadataProperties.PropertyGridOrder, 28
            );

        /// <summary>
        /// This entry and the next three carry "(Parser)" in their labels and reuse orders 20 to
        /// 23, which are already taken by the formatting entries above.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DataOffsetMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.DataOffsetProperty),
                MetadataProperties.DisplayName, GT._("Data Offset (Parser)"),
                MetadataProperties.PropertyGridOrder, 20
            );

        /// <summary>
        /// Bit offset sits at 21, one step after Data Offset's 20.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition BitOffsetMetadata =
            MetadataDefinition.Create(
                        (GenericParserParameters.BitOffsetProperty),
                        MetadataProperties.DisplayName, GT._("Bit Offset (Parser)"),
                        MetadataProperties.PropertyGridOrder, 21
                   );

        /// <summary>
        /// Labels ByteCountProperty as "MultiByte Length (Parser)" at order 22.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ByteCountProperty =
            MetadataDefinition.Create(
                (GenericParserParameters.ByteCountProperty),
                MetadataProperties.DisplayName, GT._("MultiByte Length (Parser)"),
                MetadataProperties.PropertyGridOrder, 22
            );

        /// <summary>
        /// Attaches to ByteOrderProperty at order 23.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ModbusByteOrderMetadata =
            MetadataDefinition.Create(
                        (GenericParserParameters.ByteOrderProperty),
                        MetadataProperties.DisplayName, GT._("MultiByte Order (Parser)"),
                        MetadataProperties.PropertyGridOrder, 23
                    );
        /// <summary>
        /// Blob identifier shares order 28 with Decimal places.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition BlobIdentifierMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.BlobIdentifierProperty),
                MetadataProperties.DisplayName, GT._("Blob identifier"),
                MetadataProperties.PropertyGridOrder, 28
            );

        /// <summary>
        /// Order 29 places this just before the preview entry.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition MaxLengthMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.MaxLengthProperty),
                MetadataProperties.DisplayName, GT._("Maximal length"),
                MetadataProperties.PropertyGridOrder, 29
            );

        /// <summary>
        /// Order 30 is the largest value here, and setting ReadOnlyInPropertyGrid to true keeps the
        /// preview from being edited in the grid.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DummyPreviewMetadata =
            MetadataDefinition.Create(
                (GenericParserParameters.DummyPreviewProperty),
                MetadataProperties.DisplayName, GT._("Preview"),
                MetadataProperties.ReadOnlyInPropertyGrid, true,
                MetadataProperties.PropertyGridOrder, 30
            );
        #endregion

    }
}
