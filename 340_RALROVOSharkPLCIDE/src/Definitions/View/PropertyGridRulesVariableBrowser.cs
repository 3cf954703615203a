/*
 * Exposes CommonMetadataProperties.DescriptionProperty through a static field tagged with
 * VariablePropertyMetadata, which carries one key string and an array holding one predicate name;
 * the class has no other members.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.VariableAttributes;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class PropertyGridRulesVariableBrowser
    {
        #region Exported Code

        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", new string[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicatesBuildEngine.AlarmPoint" })]
        static readonly PropertyDefinitionBase m_DescriptionProperty = CommonMetadataProperties.DescriptionProperty;
        #endregion

    }
}
