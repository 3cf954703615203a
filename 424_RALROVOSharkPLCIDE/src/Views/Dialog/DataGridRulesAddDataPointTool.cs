/*
 * Supplies the column rules for the AddDataPointTool data grid through an attributed static field,
 * so nothing calls it directly. The rules are four columns, for name, namespace, kind and type.
 * Each column filters by containment and sorts on one string property of the row, which is cast to
 * DialogVariableView. The name column uses NameStringSort, and the other columns use the generic
 * string Sort. Each column has its own ComparisonKey tuple, and the Priority values fall in steps
 * of 100 from 1000 to 700.
 */
using System;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Views.SelectVariableDialog;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    static class DataGridRulesAddDataPointTool
    {
        /// <summary>
        /// The attributes register this generator as a definition tied to AddDataPointTool.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(AddDataPointTool))]
        static SimpleDataGridRulesGenerator m_AddDataPointToolRules = new EnumeratedSimpleDataGridRulesGenerator()
        {
            Rules = _ => new SimpleDataGridColumnRules[]
            {
                new ResourceColumnDataGridRules("AddDataPoint_Name")
                {
                    // Every lambda casts with as, so the grid's rows must be DialogVariableView
                    // instances for filtering and sorting to reach the property.
                    Filter = ContainFilter.Create<string>(i => ((i as DialogVariableView).Name, true), null),
                    Sort = new NameStringSort(i => ((i as DialogVariableView).Name, true)),
                    ComparisonKey = Tuple.Create("Name"),
                    Priority = 1000

                },
                new ResourceColumnDataGridRules("AddDataPoint_Namespace")
                {
                    Filter = ContainFilter.Create<string>(entry => ((entry as DialogVariableView).NamespaceString, true), null),
                    Sort = Sort.Create<string>(i => ((i as DialogVariableView).NamespaceString, true)),
                    ComparisonKey = Tuple.Create("Namespace"),
                    Priority = 900
                },
                new ResourceColumnDataGridRules("AddDataPoint_Kind")
                {
                    Filter = ContainFilter.Create<string>(entry => ((entry as DialogVariableView).FieldType, true), null),
                    Sort = Sort.Create<string>(i => ((i as DialogVariableView).FieldType, true)),
                    ComparisonKey = Tuple.Create("Kind"),
                    Priority = 800
                },
                new ResourceColumnDataGridRules("AddDataPoint_Type")
                {
                    Filter = ContainFilter.Create<string>(entry => ((entry as DialogVariableView).TypeName, true), null),
                    Sort = Sort.Create<string>(i => ((i as DialogVariableView).TypeName, true)),
                    ComparisonKey = Tuple.Create("Type"),
                    Priority = 700
                }
            }
        };
    }
}
