/*
 * Builds and checks the state of a dialog that picks variables, a target PLC and a chart tool for
 * adding variables to a chart. Create wraps each variable in a selectable view and fills the PLC
 * and chart selectors. For each selector it falls back to the choice remembered from an earlier
 * dialog, then to the first listed item. It then subscribes UpdateResult to every selection
 * change. UpdateResult recomputes Result, HasResult, ErrorMessage and HintMessage from the current
 * selections, and OnDisposing releases the subscriptions. The last chosen PLC and chart names are
 * static, so all instances in the process share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Messages.Commands;
using RALROVO.ApplicationModel.View.Services.SclSupport;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.Compiler.OutputModel;
using RALROVO.SharkPLC.Compiler.CompilerModel;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Exceptions;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.RangeModel;
using System.IO;
using RALROVO.SharkPLC.IDE.Views.CodeModel.ParsingModel.VariableParsing;
using System.Xml.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableParserModel;
using RALROVO.SharkPLC.IDE.Definitions.ChartSourceModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.NetCore.JalmeDor.SCADA.Runtime.Drivers;
using RALROVO.SharkPLC.IDE.Definitions.ValueModel;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.Core.Debugging;
using RALROVO.Core.Drivers.PLC.SSCP;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Nt.Threading;
using RALROVO.Core.Utility;
using RALROVO.Core.Gettext;




namespace RALROVO.SharkPLC.IDE.View.Dialog
{
    public class AddVariableToChartDialog : DialogLogicBase<AddVariableToChartDialogResult>
    {
        #region Fields

        /// <summary>
        /// A single result object reused across updates; UpdateResult overwrites its properties and
        /// hands this same instance to Result when the selection is valid.
        /// </summary>
        private readonly AddVariableToChartDialogResult m_Result = new AddVariableToChartDialogResult();

        /// <summary>
        /// Compound of the property-changed subscriptions made in Create, released in OnDisposing.
        /// </summary>
        private IDisposable m_Subscription;

        private ISelectorView<ItemView> m_PlcSelector;
        private ISelectorView<string> m_ChartToolSelector;

        /// <summary>
        /// Static, so the PLC name from the last valid result carries over to the next dialog
        /// created in the same process, where Create matches it against item names.
        /// </summary>
        private static string m_LastSelectedPlc;
        /// <summary>
        /// Like m_LastSelectedPlc, but holds the chart tool name, which Create compares with the
        /// ToString of the chart selector's items.
        /// </summary>
        private static string m_LastSelectedChartTool;

        private string m_HintMessage;
        private string m_ErrorMessage;

        /// <summary>
        /// Set while UpdateResult runs so that change notifications raised by its own property
        /// assignments do not start a nested update.
        /// </summary>
        private volatile bool m_SkipUpdateResult;

        #endregion

        #region Properties

        public IEnumerable<VariableModelView> Variables { get; set; }
        /// <summary>
        /// True only when more than one variable was passed to Create.
        /// </summary>
        public bool ShowVariables { get; set; }
        public ISelectorView<ItemView> PlcSelector
        {
            get { return m_PlcSelector; }
            private set { m_PlcSelector = value; }
        }
        public Item SelectedPlc
        {
            get
            {
                // Null when nothing is selected or the selection is not an ItemView; otherwise the
                // element of the wrapped item is returned.
                var plcView = PlcSelector.SelectedItem as ItemView;
                if (plcView != null)
                    return plcView.WrappedItem.Element;

                return null;
            }
        }
        public ISelectorView<string> ChartToolSelector
        {
            get { return m_ChartToolSelector; }
            private set { m_ChartToolSelector = value; }
        }
        public ChartToolBase SelectedChartTool
        {
            get
            {
                var selectedChartToolName = ChartToolSelector.SelectedItem as string;
                // Each read searches the exported IToolView values again for a ChartToolBase whose
                // Name equals the selected string; the first match wins and no match yields null.
                if (selectedChartToolName != null)
                    return GlobalContext.Container.GetExportedValues<IToolView>().OfType<ChartToolBase>().Where(t => t.Name == selectedChartToolName).FirstOrDefault();

                return null;
            }
        }
        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, "HintMessage", value); }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set
            {
                DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
                // Makes WPF re-evaluate CanExecute of its commands, so any command whose state
                // depends on the error updates at once.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Private so that instances come only from Create, which sets up the selectors and
        /// subscriptions.
        /// </summary>
        private AddVariableToChartDialog()
        {
        }

        public static AddVariableToChartDialog Create(IEnumerable<VariableModel> variables, bool preSelectVariables = true)
        {
            var subscriptions = new List<IDisposable>();

            var addVariableToChartDialog = new AddVariableToChartDialog();
            // ToList runs the projection once here, so each variable gets one view and one
            // subscription; a lazy sequence would create new views on every enumeration.
            addVariableToChartDialog.Variables = variables.Select(v =>
            {
                var model = new VariableModelView(v);
                // A variable starts selected when preSelectVariables is true or when it is the
                // only one; with two variables and preSelectVariables false, both start
                // unselected.
                model.IsSelected = preSelectVariables || variables.Count() == 1;
                subscriptions.Add(model.AddPropertyChangedHandler(view =>
                {
                    addVariableToChartDialog.UpdateResult();
                }, "IsSelected"));
                return model;
            }).ToList();

            addVariableToChartDialog.ShowVariables = variables.Count() > 1;
            addVariableToChartDialog.PlcSelector = SelectorViewExtensions.ToViewSelector(SelectorViewFactory.ControllerSelector).Value;

            // Selecting PLC and Chart Tool
            if (addVariableToChartDialog.PlcSelector.SelectedItem == null)
            {
                ItemView plcView = null;
                // Prefers the remembered PLC, then the first filtered item; with an empty list
                // nothing is selected and UpdateResult reports the missing PLC.
                if (m_LastSelectedPlc != null)
                    plcView = addVariableToChartDialog.PlcSelector.FilteredItems.Where(i => i.Name == m_LastSelectedPlc).FirstOrDefault();

                if (plcView == null)
                    plcView = addVariableToChartDialog.PlcSelector.FilteredItems.FirstOrDefault();

                if (plcView != null)
                    addVariableToChartDialog.PlcSelector.SelectedItem = plcView;
            }

            addVariableToChartDialog.ChartToolSelector = new ChartToolSelectorView();
            if (addVariableToChartDialog.ChartToolSelector.SelectedItem == null)
            {
                string chartTool = null;
                if (m_LastSelectedChartTool != null)
                    chartTool = addVariableToChartDialog.ChartToolSelector.FilteredItems.Where(i => i.ToString() == m_LastSelectedChartTool).FirstOrDefault();

                if (chartTool == null)
                    chartTool = addVariableToChartDialog.ChartToolSelector.FilteredItems.FirstOrDefault();

                if (chartTool != null)
                    addVariableToChartDialog.ChartToolSelector.SelectedItem = chartTool;
            }

            // Subscribed only after the initial selections are made, so those assignments do not
            // trigger updates before the explicit call below.
            subscriptions.AddRange(new IDisposable[]
            {
                addVariableToChartDialog.PlcSelector.AddPropertyChangedHandler(selector => addVariableToChartDialog.UpdateResult(), "SelectedItem"),
                addVariableToChartDialog.ChartToolSelector.AddPropertyChangedHandler(selector => addVariableToChartDialog.UpdateResult(), "SelectedItem"),
            });

            addVariableToChartDialog.m_Subscription = CompoundDisposable.Create<IDisposable>(subscriptions);

            addVariableToChartDialog.UpdateResult();
            return addVariableToChartDialog;
        }

        #endregion

        #region Methods

        private void UpdateResult()
        {
            if (m_SkipUpdateResult)
                return;

            // Result and HasResult are cleared first, so any failing check below leaves the dialog
            // without a result.
            Result = null;

            m_SkipUpdateResult = true;
            HasResult = false;

            var variables = Variables.Where(v => v.IsSelected).Select(v => v.WrappedItem).ToArray();
            var selectedChartTool = SelectedChartTool;
            // Counts selected variables that have no HistoryLogSeries in the chosen chart whose
            // probe has the same target PLC and variable, i.e. those that would be added; without
            // a chart tool every selected variable counts. Example: three selected, one already
            // charted for this PLC, gives 2.
            var variablesInTheChart = selectedChartTool == null ? variables.Length : variables.Where(v => selectedChartTool.Chart.SeriesCollection.OfType<HistoryLogSeries>().Where(sm
                                                        => sm.Probe.TargetPlc == SelectedPlc && sm.Probe.Variable == v).Count() == 0).Count();

            // Only the first failing check sets the error; with 2 of 3 new variables and both
            // selectors set, the else branch produces a result.
            if (variables.Length == 0)
                ErrorMessage = GT._("There are no variables selected.");
            else if (variablesInTheChart == 0)
                ErrorMessage = GT._("All selected variables are already in the chart.");
            else if (PlcSelector.SelectedItem == null)
                ErrorMessage = GT._("Target PLC is not selected.");
            else if (ChartToolSelector.SelectedItem == null)
                ErrorMessage = GT._("Target Chart is not selected.");
            else
            {
                m_Result.SelectedPlc = SelectedPlc;
                m_Result.SelectedChartTool = SelectedChartTool;
                m_Result.SelectedVariables = variables;

                // Remembered only on success, so an invalid selection never replaces the names the
                // next dialog starts with.
                m_LastSelectedPlc = SelectedPlc.GetName();
                m_LastSelectedChartTool = SelectedChartTool.Name;

                Result = m_Result;
                HasResult = true;
                ErrorMessage = null;
            }
            HintMessage = null;
            // The hint appears when some but not all selected variables are new: 2 of 3 shows it,
            // 3 of 3 does not, and 0 is already an error above.
            if(variablesInTheChart > 0 && variablesInTheChart != variables.Length)
            {
                HintMessage = GT._("Some of selected variables that are already in the chart will not be added.");
            }

            // Released so that the next selection change can recompute the result.
            m_SkipUpdateResult = false;
        }

        protected override void OnDisposing()
        {
            // Disposing the compound subscription detaches the handlers added in Create, so later
            // selection changes no longer reach this dialog.
            if (m_Subscription != null)
                m_Subscription.Dispose();

            base.OnDisposing();
        }

        #endregion
    }
}
