/*
 * Registers a compound command that adds variables to a chart tool. It runs three contract stages
 * in order, passing state between them through static AddToChartCommandContract fields. The first
 * stage computes the targets: supported variables, plus the supported members of function block
 * instances, including inherited members. The second stage shows a dialog where the user picks the
 * PLC, the chart tool and the final variables. The third stage makes sure a default chart history
 * log exists, probes the chosen variables that are not yet charted, and activates the chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.ChartSourceModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.View.Dialog;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior {
	static class ChartToolCommandImpl {
		[CommandImplementation]
		static ICommand m_AddToChartCommandImplementation2 = CommandFactory.CreateCompound<VariableModel, object>(
			"IContext",
			ChartToolCommands.AddToChart,

			new ContractCommandPartColl<VariableModel, object> {
				AddToChartCommandContract.TargetsComputed,
				(vmodels, par) => {
					var filteredModels = vmodels
						.Where(x => HistoryLogSeries.IsSupportedType(x.Type.GetTypeBaseType()));

					AddToChartCommandContract.TargetsSet.AddRange(filteredModels);

					Func<VariableModel, FunctionBlockType, IEnumerable<VariableModel>> addVariables = null;
					// Recursive: gathers the block's own supported members and then walks the
					// SuperBlock chain, so inherited members are included too. Member references
					// that resolve to a null Element are dropped.
					addVariables = (vm, fbType) => {
						var tmp = new List<VariableModel>();
						if (fbType.Children.Count > 0) {
							tmp.AddRange(fbType.Children
								.Select(v => VariableModelReference.Create(vm.GetRef(), "." + v.NameIdentifier.EscapedValue).Element)
								.Where(v => v != null && HistoryLogSeries.IsSupportedType(v.Type.GetTypeBaseType())));
						}

						if (fbType.SuperBlock != null) {
							tmp.AddRange(addVariables(vm, fbType.SuperBlock));
						}

						return tmp;
					};

					var filteredFbTypeModels = vmodels
						.Where(x => x.Type is FunctionBlockType)
						.SelectMany(x => addVariables(x, x.Type as FunctionBlockType));

					AddToChartCommandContract.TargetsSet.AddRange(filteredFbTypeModels);
				},
				RC.When(AddToChartCommandContract.TargetsComputed),
				AddToChartCommandContract.ParametersEstimated,
				async (vmodels, par) => {
					// The dialog's connection option depends on whether a VariableBrowser or Watch
					// view is present in the "IContext" lookup.
					var showOrWriteConnection = Enumerable.Any<object>(GlobalContext.LookupManager.GlobalLookup["IContext"], x => x is VariableBrowser || x is Views.Watch);
					var dialogResult = await AddVariableToChartDialog.Create(AddToChartCommandContract.TargetsSet, showOrWriteConnection).ShowAsync(GT._("Add to Chart")).OnResult();

					AddToChartCommandContract.Plc = dialogResult.SelectedPlc;
					AddToChartCommandContract.ChartTool = dialogResult.SelectedChartTool;
					// The computed targets are replaced by the user's selection, so the final
					// stage probes only what was chosen.
					AddToChartCommandContract.TargetsSet.Clear();
					AddToChartCommandContract.TargetsSet.AddRange(dialogResult.SelectedVariables);
				},
				RC.When(AddToChartCommandContract.ParametersEstimated),
				AddToChartCommandContract.AddedToChart,
				(vmodels, par) => {
					// A cancelled command returns before touching the history log or the chart.
					if (CommandContext.Current.CancelationSource.IsCancellationRequested) {
						return;
					}

					var history = GlobalContext.LookupManager.GlobalLookup["solution_items"]
						.OfType<Item>()
						.Where(i => i.IsItem("history"))
						.FirstOrDefault();

					var defaultLog = GlobalContext.LookupManager.GlobalLookup["solution_items"]
						.OfType<Item>()
						.Where(i => i.IsItem("historylog") && HistoryLogProperties.IsDefaultChartLog.Get(i))
						.FirstOrDefault();

					// The default log is created only when none is marked, and it is flagged right
					// away so later runs reuse it instead of adding another.
					if (defaultLog == null) {
						defaultLog = (Item)Factory.Current.Create("historylog",
							ItemProperties.NameProperty, "[Default Chart Log]"
						);

						HistoryLogProperties.IsDefaultChartLog.Set(defaultLog, true);

						history.Children.Add(defaultLog);
					}

					var oldProbes = HistoryLogProperties.Probes.Get(defaultLog);
					// A variable is skipped when the chart already has a HistoryLogSeries probing
					// that same variable on the same PLC.
					var newProbes = AddToChartCommandContract.TargetsSet
						.Where(v => AddToChartCommandContract.ChartTool.Chart.SeriesCollection.OfType<HistoryLogSeries>().Where(sm => sm.Probe.TargetPlc == AddToChartCommandContract.Plc && sm.Probe.Variable == v).Count() == 0)
						.Select(v => VariableProbe.Create(v, AddToChartCommandContract.Plc))
						.ToArray();

					// New probes come first, followed by the old ones; Union drops entries that
					// compare equal.
					HistoryLogProperties.Probes.Set(defaultLog, newProbes.Union(oldProbes).ToArray());

					// Only newly created probes are added to the chart, so existing series are not
					// duplicated.
					foreach(var probe in newProbes) {
						AddToChartCommandContract.ChartTool.AddProbe(defaultLog.GetDocument() as HistoryLogDocument, probe);
					}

					AddToChartCommandContract.ChartTool.IsActive = true;
				},
			},

			(vmodels, par) => {
				var src = vmodels;

				// Can-execute check: enabled when at least one variable is a function block
				// instance or has a supported base type.
				return src.Any(x => {
					var realType = x.Type.GetTypeBaseType();

					return x.Type is FunctionBlockType || HistoryLogSeries.IsSupportedType(realType);
				});
			}
		);
	}
}
