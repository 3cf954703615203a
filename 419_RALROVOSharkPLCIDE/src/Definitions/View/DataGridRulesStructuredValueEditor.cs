/*
 * Registers a single name column for the StructuredValueEditor grid, filtering on and sorting by
 * each row's VariableView name.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class DataGridRulesStructuredValueEditor
    {
        [ItemDefinition]
        [Definition(typeof(Views.VariableBrowser.StructuredValueEditor))]
        private static SimpleDataGridRulesGenerator m_ValueEditorRules2 =
            new EnumeratedSimpleDataGridRulesGenerator
                {
                    Rules =
                            target => new[]
                                   {
                                       new ResourceColumnDataGridRules("VariableBrowser_Name")
                                           {
                                               // Priority 1000 places this column first. The
                                               // ComparisonKey here is the plain resource string
                                               // rather than a tuple. The filter casts each row
                                               // directly to VariableView, while the sort uses a
                                               // typed lambda over the same Name.
                                               Priority = 1000,
                                               ComparisonKey = "VariableBrowser_Name",
                                               Filter =
                                                   ContainFilter.Create((object xx) => (((Views.VariableBrowser.VariableView)xx).Name, true)),
                                               Sort = Sort.Create((Views.VariableBrowser.VariableView xx) => xx.Name)
                                           }
                                   }
                };
    }
}
