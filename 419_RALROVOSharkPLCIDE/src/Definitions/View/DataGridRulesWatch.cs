using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// Supplies the column set of the watch list and the helpers that find, for any row, the watch
    /// entry it belongs to and that entry's target controller.
    /// </summary>
    public static class DataGridRulesWatch
    {

        /// <summary>
        /// Nested rows (members of structures or arrays) are VariableViews too, so this walks up
        /// through parents until it reaches the WatchVariableView that owns the row. It returns
        /// null when the start object, or any parent on the way, is not a VariableView.
        /// </summary>
        public static Views.WatchVariableView? GetWatchVariableView(object rowView)
        {
            // The loop ends at the first ancestor that is not a VariableView, so a row outside any
            // watch entry yields null rather than throwing.
            while (rowView is Views.VariableBrowser.VariableView view)
            {
                if (view is Views.WatchVariableView watchVariableView)
                    return watchVariableView;

                // Steps to the enclosing row. A nested member has no target of its own and takes
                // the one set on its top-level watch entry.
                rowView = view.ParentInfo.Parent;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the row has no owning watch entry, when that entry has no target, or
        /// when the target has no element. Callers treat all three cases as "no controller".
        /// </summary>
        public static ApplicationModel.Infrastructure.Document.Item? GetTargetPlc(object rowView)
        {
            return GetWatchVariableView(rowView)?.TargetPlc?.Element;
        }

        /// <summary>
        /// Builds the live value cell for a row. The value is always read against the controller of
        /// the row's watch entry.
        /// </summary>
        private static IViewModel? ValueCellViewGenerator(object rowModel, IViewModel rowView)
        {
            var targetPlc = GetTargetPlc(rowView);
            // Without a controller there is nothing to read from, so the row gets no value cell at
            // all.
            if (targetPlc is null)
                return null;

            // The cast assumes every row model in this grid is a VariableModel. Any other model
            // type throws InvalidCastException.
            return new Views.CodeModel.ValueView((Definitions.CodeModel.VariableModel)rowModel, targetPlc);
        }


        /// <summary>
        /// Registered for the Watch view. Rules is a factory, so each grid gets fresh column
        /// instances.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Views.Watch) })]
        static ApplicationModel.View.SimpleDataGridRulesGenerator m_WatchColumnRules = new EnumeratedSimpleDataGridRulesGenerator()
        {
            Rules = l => new[] {
                new SimpleDataGridColumnRules()
                {
                    // Each selector returns a pair: the cell value and whether the row applies to
                    // this column. Rows that are not VariableViews report false instead of an
                    // empty value. The filter cell is editable only while the
                    // UserCommitContainFilters setting is on.
                    ColumnGenerator = () => new NameColumn(
                        x => (((x as Views.VariableBrowser.VariableView))?.Name, (x as Views.VariableBrowser.VariableView) is { }),
                        isReadOnly: () => !SettingsService.Current.Settings.UserCommitContainFilters,
                        nameGenerator: watchVariableView => (watchVariableView.Name)),

                    ColumnRuleType = ColumnRuleType.VariableName,
                    RuleName = ColumnRuleType.VariableName.GetLocalized(),
                    Private = true,
                },

                new SimpleDataGridColumnRules()
                {
                    ColumnGenerator = () => new StringColumn(
                        x => (((x as Views.VariableBrowser.VariableView))?.Namespace , (x as Views.VariableBrowser.VariableView) is { }),
                        isReadOnly: () => !SettingsService.Current.Settings.UserCommitContainFilters,
                        nameGenerator: watchVariableView => watchVariableView.Namespace),

                    ColumnRuleType = ColumnRuleType.Namespace,
                    RuleName = ColumnRuleType.Namespace.GetLocalized(),
                },

                new SimpleDataGridColumnRules()
                {
                    ColumnGenerator = () => new StringColumn(
                        x => (((x as Views.VariableBrowser.VariableView))?.Module , (x as Views.VariableBrowser.VariableView) is { }),
                        isReadOnly: () => !SettingsService.Current.Settings.UserCommitContainFilters,
                        nameGenerator: watchVariableView => watchVariableView.Module),

                    ColumnRuleType = ColumnRuleType.Module,
                    RuleName = ColumnRuleType.Module.GetLocalized(),
                },

                new SimpleDataGridColumnRules()
                {
                    ColumnGenerator = () => new StringColumn(
                        x => (((x as Views.VariableBrowser.VariableView))?.Typename , (x as Views.VariableBrowser.VariableView) is { }),
                        isReadOnly: () => !SettingsService.Current.Settings.UserCommitContainFilters,
                        nameGenerator: watchVariableView => watchVariableView.Typename),

                    ColumnRuleType = ColumnRuleType.Typename,
                    RuleName = ColumnRuleType.Typename.GetLocalized(),
                },

                new SimpleDataGridColumnRules()
                {
                    ColumnGenerator = () => new EnumColumn(
                        x => (x is RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView ? ((x as RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView)!.FieldType, true) : (null, false)),
                        nameGenerator: k => k.GetLocalized() ,
                        isReadOnly: () => true,
                        nameGeneratorFromRow: watchVariableView => watchVariableView.FieldType
                    ),

                    ColumnRuleType = ColumnRuleType.FieldType,
                    RuleName = ColumnRuleType.FieldType.GetLocalized(),
                },

                new SimpleDataGridColumnRules()
                {
                    ColumnGenerator = () => new StringColumn(
                        x => (GetWatchVariableView(x)?.TargetPLCName , x is RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView),
                        isReadOnly: () => !SettingsService.Current.Settings.UserCommitContainFilters,
                        nameGenerator: variableView => GetTargetPlc(variableView)?.GetName()
                    ),
                    ColumnRuleType = Definitions.ProjectTree.ColumnRuleType.TargetPLC,
                    RuleName = Definitions.ProjectTree.ColumnRuleType.TargetPLC.GetLocalized(),
                },

                new SimpleDataGridColumnRules()
                {
                    ColumnGenerator = () => new ValueColumn(
                        (_, rowview) => new Views.ValueViewClr<string>(GetWatchVariableView(rowview), nameof(Views.WatchVariableView.TargetPLCName))),
                        ColumnRuleType = ColumnRuleType.Value,
                        RuleName = ColumnRuleType.Value.GetLocalized()
                },

                new SimpleDataGridColumnRules()
                {
                    ColumnGenerator = () =>
                    {
                        // Each row's communication error state is taken against the controller of
                        // its owning watch entry. Rows that are not VariableViews report (false,
                        // false).
                        return new CommErrorColumn(
                            x => (x as RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView is not null) ? ((x as RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView)!.GetCommErrorState(GetTargetPlc(x)), true) : (false, false),
                            variableView => variableView.GetCommErrorState(GetTargetPlc(variableView))
                        );
                    },

                    ColumnRuleType = Definitions.ProjectTree.ColumnRuleType.CommError,
                    RuleName = Definitions.ProjectTree.ColumnRuleType.CommError.GetLocalized(),
                }

            }
        };

    }
}
