/*
 * Sets up the column rules and the default sort order for the HMI resource selection dialog's tree
 * view. A rules generator builds one Name column whose filter and sort both read the row's Name,
 * and a metadata entry sorts rows by an integer weight from GetWeight. Both are static fields
 * marked with definition attributes.
 */
using System;
using System.ComponentModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    internal static class DataGridRulesSelectHmiResourceDialog
    {
        [ItemDefinition]
        [Definition(typeof(SelectHmiResourceDialogTreeView))]
        static SimpleDataGridRulesGenerator m_SelectHmiResourceDialogRules =
        new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = target => new[]
            {
                new ResourceColumnDataGridRules("SelectResourceItemView_Name")
                {
                    Priority = 400,
                    ComparisonKey = Tuple.Create("@Name"),
                    Filter = ContainFilter.Create((object i) =>
                    {
                        // The filter and the sort below both cast the row to HmiResourceItemView
                        // before reading its Name.
                        return ((i as HmiResourceItemView).Name, true);
                    }),
                    Sort = Sort.Create((object entry) =>
                    {
                        return ((entry as HmiResourceItemView).Name, true);
                    })
                }
            }
        };

        /// <summary>
        /// Rows are sorted by GetWeight in ascending order, with SortOrder 1, so lower weights come
        /// first.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly
        MetadataDefinition m_SelectHmiResourceDialogSortMetadata = MetadataDefinition.Create(typeof(SelectHmiResourceDialogTreeView),
        new object[]
        {
                MetadataProperties.Sort,
                new SortBase[]
                {
                    new Sort<int> ( x => ( GetWeight(x), true )) { SortOrder = 1, SortDirection = ListSortDirection.Ascending }
                }
        });

        /// <summary>
        /// Weights are 0 for the default resources directory, 100 for another resources directory,
        /// 900 for any other HmiResourceItemView and 1000 for anything else. Sorted ascending, the
        /// default directory comes first and rows of other types come last.
        /// </summary>
        static int GetWeight(object x)
        {
            // The final else belongs to this outer type check, because both inner ifs already have
            // their own else.
            if(x is HmiResourceItemView itemView)
                if(itemView.WrappedItem.IsItem("hmi_resources_default_directory"))
                    return 0;
                else if(itemView.WrappedItem.IsItem("hmi_resources_directory"))
                    return 100;
                else
                    return 900;
            else
                return 1000;
        }
    }
}
