/*
 * Declares a persistent, controller-independent, public property holding GenericParserParameters.
 * It carries only ItemDefinition, with no DefinitionAttribute naming an item kind, and passes null
 * for both value arguments.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class DataPointParametersGenericParser
    {
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<GenericParserParameters> GenericParserProperty = PropertyDefinitions.DefineSimple<GenericParserParameters>(
            "DataPoint.Parameters.GenericParser",
            null,
            null,
            PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);
    }
}
