/*
 * Re-exposes the minimum, maximum and step double definitions from CommonMetadataProperties,
 * tagging each with a VariablePropertyMetadata attribute that gives a handler and a predicate as
 * strings.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions;

public static class CommonMetadataPropertiesValueEditorsBase
{
    /// <summary>
    /// The field is read once, when this class initializes. The attribute strings are plain text,
    /// so renaming their targets is not caught by the compiler.
    /// </summary>
    [VariablePropertyMetadata( "RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new string[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicatesTpg.RealTpgType" } )]
    public static readonly PropertyDefinitionBase<double> MinProperty = CommonMetadataProperties.MinProperty;

    /// <summary>
    /// The maximum carries the same handler and predicate strings as the minimum.
    /// </summary>
    [VariablePropertyMetadata( "RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new string[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicatesTpg.RealTpgType" } )]
    public static readonly PropertyDefinitionBase<double> MaxProperty = CommonMetadataProperties.MaxProperty;

    /// <summary>
    /// Step carries the same two strings as the minimum and maximum.
    /// </summary>
    [VariablePropertyMetadata( "RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new string[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicatesTpg.RealTpgType" } )]
    public static readonly PropertyDefinitionBase<double> StepProperty = CommonMetadataProperties.StepProperty;
}
