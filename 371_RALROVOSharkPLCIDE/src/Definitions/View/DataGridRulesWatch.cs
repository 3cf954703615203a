/*
 * Adds a last-communication column to watch grids. Each row view is traced to its watch entry,
 * either directly or through its first watch-entry ancestor. The entry's controller and the row's
 * variable then build a StampsView for the cell. Rows with no watch entry get no cell.
 * GetTargetPlc reuses the same lookup for other columns.
 */
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Definitions.View {
    internal static class DataGridRulesWatch {

        /// <summary>
        /// A nested variable row is not a watch entry itself, so its ancestors are searched for
        /// one. Any other row type yields null.
        /// </summary>
        static WatchVariableView TryGetWatchVariableView(object rowView) {
            WatchVariableView watchVariableView = rowView as WatchVariableView;

            if (watchVariableView == null) {
                VariableView variableView = rowView as VariableView;

                if (variableView != null) {
                    watchVariableView = variableView.Parents().OfType<WatchVariableView>().FirstOrDefault();
                }
            }

            return watchVariableView;
        }

        /// <summary>
        /// (the watch's debug columns): the controller of the row's watch entry, null without one.
        /// </summary>
        internal static Item GetTargetPlc(object rowView) {
            // The null-conditional returns null when no watch entry is found, before TargetPlc is
            // read.
            return TryGetWatchVariableView(rowView)?.TargetPlc.GetElementSafe();
        }

        /// <summary>
        /// Registered against the Watch definition, so only watch grids gain this column.
        /// </summary>
        [ItemDefinition, Definition(typeof(Watch))]
        static SimpleDataGridRulesGenerator m_WatchDebugColumnRules = new EnumeratedSimpleDataGridRulesGenerator {
            Rules = target => new[] {
				new ResourceColumnDataGridRules("Watch_LastComm") {
                    Priority = 790,
                    ComparisonKey = "Watch_LastComm",
                    CellViewGenerator = (rowModel, rowView) => {
                        WatchVariableView watchVariableView = TryGetWatchVariableView(rowView);

                        // A row outside any watch entry leaves the cell empty.
                        if (watchVariableView == null) {
                            return null;
                        }

                        // A row model that is not a VariableModel reaches StampsView as null.
                        return new StampsView(watchVariableView.TargetPlc.GetElementSafe(), rowModel as VariableModel);
                    }
                },
            }
        };

    }
}
