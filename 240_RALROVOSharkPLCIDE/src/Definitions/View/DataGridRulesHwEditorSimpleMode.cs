/*
 * Adds a column to the HwEditor data grid through an item definition. The column is headed by the
 * AutogenName resource string, and it shows and edits each row's GeneratedVariablesNameSet value.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HwEditor;
using static RALROVO.SharkPLC.IDE.SimpleMode.Resources.Strings;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class DataGridRulesHwEditorSimpleMode
    {
        [ItemDefinition]
        [Definition(typeof(HwEditor))]
        private static IDefinitionChunk m_HwEditorRules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = model => new[]
            {
                new SimpleDataGridColumnRules
                {
                    // Lazy is set to false. The factory ignores the row view and builds a
                    // ValueView from the row model alone.
                    Lazy = false,
                    Header = () => AutogenName,
                    ViewFactory = (rowmodel,rowview)=>ValueView.Create(rowmodel,DataPointPropertiesSimpleMode.GeneratedVariablesNameSet)
                }
            }
        };
    }
}
