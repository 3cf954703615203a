/*
 * Registers the shared DataPointParameters definition for the hw.server.datapoint item kind
 * through a private field that holds the same instance.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    internal static class DataPointPropertiesHwServerModel
    {
        [ItemDefinition, Definition("hw.server.datapoint")]
        private static readonly PropertyDefinitionBase<DataPointParameters> m_DataPointParameters = DataPointProperties.DataPointParameters;
    }
}
