/*
 * Registers a data-grid rules generator for GraphicEditorPageObjectListProvider that defines two
 * columns for the page object list: name and Z-index. Each column casts the row to
 * GadgetObjectListItemView and reads one property, which drives both filtering and sorting for
 * that column. Each column also carries a comparison key naming that property.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel
{
    internal static class DataGridRulwelriRenicEditorPageObjectListProvider
    {
        /// <summary>
        /// The ItemDefinition and Definition attributes carry the registration, tying this
        /// generator to GraphicEditorPageObjectListProvider.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GraphicEditorPageObjectListProvider))]
        private static SimpleDataGridRulesGenerator m_GraphicEditorPageObjectListProviderRules =
            new EnumeratedSimpleDataGridRulesGenerator()
            {
                Rules = target => new SimpleDataGridColumnRules[]
                {
                    new ResourceColumnDataGridRules("GraphicEditorPageObjectList_Name")
                    {
                        // Rows must be GadgetObjectListItemView. For any other type the 'as' cast
                        // yields null, and reading Name then throws.
                        Filter = ContainFilter.Create<string>((i) => ((i as GadgetObjectListItemView).Name, true)),
                        Sort = new NameStringSort(i => ((i as GadgetObjectListItemView).Name, true)),
                        ComparisonKey = Tuple.Create<string>("Name")
                    },
                    new ResourceColumnDataGridRules("GraphicEditorPageObjectList_ZIndex")
                    {
                        Filter = ContainFilter.Create<int>((entry) => ((entry as GadgetObjectListItemView).ZIndex, true)),
                        Sort = Sort.Create<int>(i => ((i as GadgetObjectListItemView).ZIndex, true)),
                        ComparisonKey = Tuple.Create<string>("ZIndex")
                    }
                }
            };
    }
}
