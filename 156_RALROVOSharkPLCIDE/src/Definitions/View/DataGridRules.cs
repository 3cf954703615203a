/*
 * Adds a SCADA import column to the variable browser grid, whose filtering and sorting both use
 * the deferred SCADAImport value of each row's wrapped item.
 */
using System.Windows.Controls;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class DataGridRules
    {
        /// <summary>
        /// Rules is a lambda over the target, so the rule array is built when the generator calls
        /// it; here the array holds one column rule.
        /// </summary>
        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(Views.VariableBrowser.VariableBrowser))]
        static SimpleDataGridRulesGenerator m_VariableBrowserRules =
            new EnumeratedSimpleDataGridRulesGenerator
            {
                Rules = target => new[] {
                    new ResourceColumnDataGridRules("VariableBrowser_SCADAImport") {
                        // The filter lambda yields a pair: a VariableView gives its deferred
                        // SCADAImport value and true, while any other row gives (false, false).
                        // The filter offers true and false as options. Sort reads the same value,
                        // while the cell view casts the row model to VariableModel.
                        Priority = 1,
                        ComparisonKey = "VariableBrowser_SCADAImport",
                        Filter = EqualFilter.Create((object x)=>x is VariableView?(ScadaTemporaryProperties.GetSCADAImportDeferred((x as VariableView).WrappedItem), true):(false, false), new EnumeratedFilterValue<bool> { Options = new[] { true, false } }),
                        Sort = RALROVO.ApplicationModel.View.Sorting.Sort.Create<VariableView,bool>(x => ScadaTemporaryProperties.GetSCADAImportDeferred(x.WrappedItem)),
                        CellViewGenerator = (rowmodel, rowview) => new ScadaValuesView((VariableModel)rowmodel)
                    }
                }
            };
    }
}
