/*
 * Adds two yes/no columns to the variable browser's data grid: whether each variable is used by
 * the HMI and whether it is marked for deferred HMI import. Each column reads its value from
 * HmiTemporaryProperties on the variable's wrapped item. That same lookup feeds the column's
 * equality filter, its sort key and the cell editor. A nested helper builds contain-filters over
 * variable views.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.View;
    using RALROVO.ApplicationModel.View.Filtering;
    using RALROVO.ApplicationModel.View.Sorting;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.View;
    using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
    using Gettext = RALROVO.Core.Gettext.GT;

    internal static class DataGridRulesVariableBrowser
    {
        /// <summary>
        /// The rules lambda ignores its target and returns the same two column definitions for any
        /// grid it is applied to.
        /// </summary>
        [Definition(typeof(VariableBrowser))]
        [ItemDefinition]
        private static SimpleDataGridRulesGenerator m_ValueEditorRules2 = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = (target) => new SimpleDataGridColumnRules[]
            {
                new ResourceColumnDataGridRules("VariableBrowser_HmiUsed")
                {
                    // Both filter lambdas return a (value, applies) tuple. A VariableView yields
                    // its flag paired with true, and any other row yields (false, false).
                    Priority = 2,
                    ComparisonKey = "VariableBrowser_HmiUsed",
                    Filter = EqualFilter.Create(
                        x => (x is VariableView vv) ? (HmiTemporaryProperties.HmiUsed.Get(vv.WrappedItem), true) : (false, false),
                        new EnumeratedFilterValue<bool>()
                        {
                            Options = new[] { true, false }
                        }),
                    Sort = Sort.Create<RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView, bool>((x => HmiTemporaryProperties.HmiUsed.Get(x.WrappedItem))),
                    CellViewGenerator = (rowmodel, rowview) => new RALROVO.SharkPLC.IDE.Views.HmiEditor.HmiValuesView((RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModel)rowmodel),
                },
                new ResourceColumnDataGridRules("VariableBrowser_HmiImport")
                {
                    Priority = 1,
                    ComparisonKey = "VariableBrowser_HmiImport",
                    Filter = EqualFilter.Create(
                        x => (x is VariableView vv) ? (HmiTemporaryProperties.GetHmiImportDeferred(vv.WrappedItem), true) : (false, false),
                        new EnumeratedFilterValue<bool>()
                        {
                            Options = new[] { true, false }
                        }),
                    Sort = Sort.Create<RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView, bool>((x => HmiTemporaryProperties.GetHmiImportDeferred(x.WrappedItem))),
                    CellViewGenerator = (rowmodel, rowview) => new RALROVO.SharkPLC.IDE.Views.HmiEditor.HmiValuesView((RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModel)rowmodel),
                },
            }
        };

        /// <summary>
        /// Shares its name with the framework's ContainFilter&lt;T&gt;, so the framework type is
        /// written out in full inside it.
        /// </summary>
        public static class ContainFilter
        {
            /// <summary>
            /// Casts every filtered value to VariableView without a type check, so a row of another
            /// type throws InvalidCastException. This differs from the EqualFilter lambdas above,
            /// which tolerate such rows. The applies flag is always true.
            /// </summary>
            public static RALROVO.ApplicationModel.View.Filtering.ContainFilter<T> Create<T>(System.Func<RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView, T> targetValue) where T : System.IComparable<T>
                => new RALROVO.ApplicationModel.View.Filtering.ContainFilter<T>((value => (targetValue((RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView)value), true)), new RALROVO.ApplicationModel.View.Filtering.FilterValue<T>());
        }
    }
}
