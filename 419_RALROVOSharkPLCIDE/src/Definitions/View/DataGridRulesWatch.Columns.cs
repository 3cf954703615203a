using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    // The watch list's column set and its value cell, moved here from DataGridRulesWatch.cs and left out of the build
    // (419's csproj, README): it is written for a later data-grid API that no part holds
    public static partial class DataGridRulesWatch
    {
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
