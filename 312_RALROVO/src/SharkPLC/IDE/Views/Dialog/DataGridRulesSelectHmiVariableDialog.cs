/*
 * Declares the column rules for the grid in SelectHmiVariableDialogTreeView, which lists
 * DialogVariableView rows. The class holds no logic; its only member is a static field tagged with
 * ItemDefinition and Definition attributes that carries the rules. The generator builds four
 * columns: Name, Namespace, Typename and FieldType. Each column has a priority, a comparison key,
 * a contains-text filter and a sort, and all of them read one string property of the row.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Behavior;
using RALROVO.SharkPLC.IDE.Views.SelectVariableDialog;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Does nothing - only for static initialization of grid rules generator.
    /// </summary>
    internal static class DataGridRulesSelectHmiVariableDialog
    {
        /// <summary>
        /// The Definition attribute ties this generator to SelectHmiVariableDialogTreeView. The
        /// Rules lambda ignores its target argument, so every target gets the same four columns.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SelectHmiVariableDialogTreeView))]
        static SimpleDataGridRulesGenerator m_SelectHmiVariableDialogRules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = target => new[]
            {
                new ResourceColumnDataGridRules("SelectVariableView_Name")
                {
                    // Priorities fall from 400 for Name to 100 for FieldType. The Name column
                    // sorts with NameStringSort, while the other three use the generic
                    // Sort.Create.
                    Priority = 400,
                    ComparisonKey = nameof(DialogVariableView.Name),
                    Filter = ContainFilter.Create<string>(i => ((i as DialogVariableView).Name, true)),
                    Sort = new NameStringSort(entry => ((entry as DialogVariableView).Name, true))
                },
                new ResourceColumnDataGridRules("SelectVariableView_Namespace")
                {
                    Priority = 300,
                    ComparisonKey = "Namespace",
                    Filter = ContainFilter.Create<string>(entry => ((entry as DialogVariableView).NamespaceString, true)),
                    Sort = Sort.Create<string>(entry => ((entry as DialogVariableView).NamespaceString, true)),
                },
                new ResourceColumnDataGridRules("SelectVariableView_Typename")
                {
                    Priority = 200,
                    ComparisonKey = "Typename",
                    Filter = ContainFilter.Create<string>(entry => ((entry as DialogVariableView).TypeName, true)),
                    Sort = Sort.Create<string>(entry => ((entry as DialogVariableView).TypeName, true))
                },
                new ResourceColumnDataGridRules("SelectVariableView_FieldType")
                {
                    Priority = 100,
                    ComparisonKey = nameof(DialogVariableView.FieldType),
                    Filter = ContainFilter.Create<string>(entry => ((entry as DialogVariableView).FieldType, true)),
                    Sort = Sort.Create<string>(entry => ((entry as DialogVariableView).FieldType, true))
                },
            }
        };
    }
}
