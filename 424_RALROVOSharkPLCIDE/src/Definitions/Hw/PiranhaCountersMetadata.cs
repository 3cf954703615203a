/*
 * Exports a property-grid part, built by CreateHide with a predicate that returns false for every
 * target and property, as an item definition registered under "device".
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    internal static class PiranhaCountersMetadata
    {
        [ItemDefinition]
        [Definition("device")]
        private static SimplePropertyGridPart m_Filter0 =
            SimplePropertyGridPart.CreateHide((target, property) => false);
    }
}
