/*
 * Adds a column to the variable browser grid showing whether each variable is used in a history
 * log, with a filter, sorting and a custom cell view. All three read the computed UsedInHistoryLog
 * property from the variable the row wraps.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.View.VariableBrowser;
using RALROVO.SharkPLC.IDE.Views.Solution;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	#region DataGridRules

	public static class DataGridRules
	{
		#region VariableBrowserDataGridRules

		[ItemDefinition]
		[Definition(typeof(VariableBrowser))]
		static SimpleDataGridRulesGenerator m_VariableBrowserRules_UsedInHistoryLog =
			new EnumeratedSimpleDataGridRulesGenerator
			{
				Rules = target => new[]
				{
					new ResourceColumnDataGridRules("VariableBrowser_UsedInHistoryLog")
					{
						// A row that is not a VariableView yields (false, false), so no value is
						// offered for comparison. A variable row yields its computed flag paired
						// with true, and the filter lets the user choose true or false. The cell
						// view casts the row model to VariableModel.
						Priority = 1,
						ComparisonKey = "VariableBrowser_UsedInHistoryLog",
						Filter = EqualFilter.Create<bool>
							(x => x is VariableView ? (HistoryTemporaryProperties.UsedInHistoryLog.Get((x as VariableView).WrappedItem), true) : (false, false),
							new EnumeratedFilterValue<bool> { Options = new[] { true, false } }),
						Sort = Sort.Create<VariableView, bool>(x => HistoryTemporaryProperties.UsedInHistoryLog.Get(x.WrappedItem)),
						CellViewGenerator = (rowmodel, rowview) =>
							new HistoryLogValuesView((VariableModel)rowmodel)
					}
				}
			};

		#endregion VariableBrowserDataGridRules
	}

	#endregion DataGridRules
}
