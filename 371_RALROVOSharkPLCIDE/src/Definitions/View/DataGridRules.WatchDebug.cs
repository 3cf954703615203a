/*
 * Adds last-communication and manual-mode columns to the Watch grid. Unlike the variable browser,
 * which creates a pair per controller, this is one fixed pair whose controller is resolved per row
 * through GetTargetPlc. Their comparison keys are therefore plain strings.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using RALROVO.SharkPLC.IDE.Views;
using System;
using System.Collections.Generic;
using CM = RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    using CodeModel;
    using static DataGridRulesWatch;

    static class DataGridRulesWatchDebug
    {
        [ItemDefinition]
        [Definition(typeof(Watch))]
        static SimpleDataGridRulesGenerator m_WatchDebugColumnRules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = (Func<object, IEnumerable<SimpleDataGridColumnRules>>)(target =>
            {
                // The target argument is not read, so the same two column rules are returned for
                // any target.
                return new[]
                {
                    new ResourceColumnDataGridRules("Watch_LastComm")
                    {
                        Priority = 790,
                        ComparisonKey = "Watch_LastComm",
                        CellViewGenerator = (rowModel, rowView) =>
                        {
                            // Rows for which GetTargetPlc yields no Item get no cell.
                            if (!(GetTargetPlc(rowView) is Item plc))
                                return null;

                            // This column sets no UseCellViewCache, unlike the manual-mode column,
                            // and passes the row model straight to a new StampsView.
                            return new StampsView(plc, (CM.VariableModel)rowModel);
                        },
                    },

                    new ResourceColumnDataGridRules("Watch_ManualMode")
                    {
                        Priority = 700,
                        ComparisonKey = "Watch_ManualMode",
                        Filter = EqualFilter.Create(
                            x => (x is VariableView vv) ? (vv.GetManualModeState(GetTargetPlc(x)), true) : (false, false),
                            new EnumeratedFilterValue<bool> { Options = new[] { true, false } }),
                        Sort = Sort.Create<VariableView, bool>(
                                variableView => variableView.GetManualModeState(GetTargetPlc(variableView))),
                        UseCellViewCache = true,
                        CellViewGenerator = (rowModel, rowView) =>
                        {
                            // Cells are cached, and the PLC resolved for this row is passed to
                            // ManualModeView together with the row's model and view.
                            if (!(GetTargetPlc(rowView) is Item plc))
                                return null;

                            return new ManualModeView((CM.VariableModel)rowModel, plc, (VariableView)rowView);
                        },
                    }
                };
            }),
        };
    }
}
