/*
 * Adds two columns to the MappingEditor data grid: one for a row's GeneratedVariablesNameSet
 * value, and one for its CoupleReferenceProperty, whose CanRead returns false. Neither column sets
 * a Header, unlike the column in the HwEditor rules.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.ControllerEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class DataGridRulesMappingEditorSimpleMode
    {                   
        [ItemDefinition]
        [Definition(typeof(MappingEditor))]
        private static IDefinitionChunk m_ValueEditorRules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = model => new[]
            {                                
                new SimpleDataGridColumnRules
                {
                    // The Rules lambda ignores its model and builds a new array on each call, so
                    // every model gets the same two columns.
                    Lazy = false,
                    ViewFactory = (rowmodel,rowview)=>ValueView.Create(rowmodel,DataPointPropertiesSimpleMode.GeneratedVariablesNameSet)
                },

                new SimpleDataGridColumnRules
                {
                    Lazy = false,
                    ViewFactory = (rowmodel,rowview)=>ValueView.Create(rowmodel,DataPointPropertiesSimpleMode.CoupleReferenceProperty),
                    CanRead=()=>false
                }
            }
        };
    }
}
