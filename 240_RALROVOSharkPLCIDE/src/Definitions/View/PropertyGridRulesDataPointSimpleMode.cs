/*
 * Attaches the simple-mode basic and specific property grid generators to "datapoint" items.
 * Couple items register these same two generators plus their own.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;


namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesDataPointSimpleMode
    {
        [ItemDefinition]
        [Definition("datapoint")]
        static SimplePropertyGridPart m_GenRules = new PropertyGridRulesSimpleMode.BasicRulesGenerator();

        [ItemDefinition]
        [Definition("datapoint")]
        static SimplePropertyGridPart m_Gen2Rules = new PropertyGridRulesSimpleMode.SpecificRulesGenerator();
    }
}
