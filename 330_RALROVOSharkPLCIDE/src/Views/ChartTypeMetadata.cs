/*
 * Registers translated display names for ChartType values through a MetadataDefinition keyed by
 * the enum type.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Object containing metadata for ChartType.
    /// </summary>
    static class ChartTypeMetadata
    {
        /// <summary>
        /// Only MultiSeries and VerticallyStacked get entries; the GT._ calls run once, when the
        /// static field is initialized, so the names use the translation in effect at that moment.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_ChartTypeMetadata = MetadataDefinition.Create(typeof(ChartType)
            , MetadataBaseProperties.LocalizationDictionary, new System.Collections.Generic.Dictionary<object, string>()
            {
                { ChartType.MultiSeries,         GT._("Multi-Series")         },
                { ChartType.VerticallyStacked,   GT._("Vertically Stacked")   },
            });
    }
}
