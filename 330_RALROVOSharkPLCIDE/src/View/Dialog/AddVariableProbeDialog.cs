/*
 * Dialog logic for choosing a target PLC, which is optional, and a history log item, and returning
 * both as the dialog result. Create builds both selectors, preselects the first filtered item when
 * nothing is selected, and subscribes to SelectedItem changes so that every change runs
 * UpdateResult again. UpdateResult sets an error message for the first missing choice, or fills
 * the result and sets HasResult. OnDisposing releases the two subscriptions.
 */
using System;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.DisposeForget;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.View.Dialog
{
    public class AddVariableProbeDialogResult
    {
        public Item SelectedPlc
        { get; set; }

        public Item SelectedHistoryLog
        { get; set; }
    }

    public class AddVariableProbeDialog : DialogLogicBase<AddVariableProbeDialogResult>
    {
        #region Create method

        private AddVariableProbeDialog()
        {}

        /// <summary>
        /// Passing false leaves PlcSelector null. UpdateResult then skips the PLC check, and
        /// SelectedPlc returns null.
        /// </summary>
        public static AddVariableProbeDialog Create(bool plcSelector = true)
        {
            var result = new AddVariableProbeDialog();

            if (plcSelector)
            {
                result.PlcSelector = SelectorViewFactory.ControllerSelector.ToViewSelector().Value;
                if (result.PlcSelector.SelectedItem == null)
                {
                    // A default is chosen only when the selector has no selection. An empty
                    // filtered list leaves it null, so UpdateResult reports the missing choice.
                    var first = result.PlcSelector.FilteredItems.FirstOrDefault();
                    if (first != null) {
                        result.PlcSelector.SelectedItem = first;
                    }
                }

                // The subscription is kept so that OnDisposing can release it.
                result.m_Subscription_PlcSelector = result.PlcSelector.AddPropertyChangedHandler((selector) => { result.UpdateResult(); },
                    "SelectedItem"
                );
            }


            // Unlike the PLC selector, this one is always created, from the static lazy
            // history-log selector.
            result.HistoryLogSelector = HistoryLogItemSelector.ToViewSelector().Value;
            if (result.HistoryLogSelector.SelectedItem == null)
            {
                var first = result.HistoryLogSelector.FilteredItems.FirstOrDefault();

                if (first != null)
                {
                    result.HistoryLogSelector.SelectedItem = first;
                }
            }
            result.m_Subscription_HistoryLogSelector = result.HistoryLogSelector.AddPropertyChangedHandler((selector) => { result.UpdateResult(); },
                "SelectedItem"
            );

            // Validates once so that HasResult, Result and ErrorMessage match the preselected
            // items before Create returns.
            result.UpdateResult();
            return result;
        }

        #endregion

        #region Private

        /// <summary>
        /// Static, so all dialog instances share it. The filter keeps only elements for which
        /// IsItem("historylog") is true.
        /// </summary>
        private static Lazy<ISelectorView<Item>> HistoryLogItemSelector = SelectorViewFactory.CreateItem((Item element) => element.IsItem("historylog"));
        private IDisposable m_Subscription_PlcSelector;
        private IDisposable m_Subscription_HistoryLogSelector;

        /// <summary>
        /// The same object is reused on every successful validation. Its two fields are
        /// overwritten, so a caller holding an earlier Result sees the later values.
        /// </summary>
        AddVariableProbeDialogResult m_Result = new AddVariableProbeDialogResult();

        #endregion

        #region UpdateResult

        /// <summary>
        /// The m_SkipUpdateResult guard makes a nested call during the property changes below
        /// return at once.
        /// </summary>
        private void UpdateResult(bool fixSelection = false)
        {
            if (m_SkipUpdateResult)
                return;

            // Cleared first, so Result stays null whenever validation fails.
            this.Result = null;

            this.m_SkipUpdateResult = true;
            this.HasResult = false;

            // The PLC is checked before the history log. With both unselected, only the PLC
            // message is shown.
            if (this.PlcSelector != null && PlcSelector.SelectedItem == null)
                this.ErrorMessage = GT._("Target PLC is not selected.");
            else if (this.HistoryLogSelector.SelectedItem == null)
                    this.ErrorMessage = GT._("History Log is not selected.");
            else
            {
                m_Result.SelectedPlc = this.SelectedPlc;
                m_Result.SelectedHistoryLog = this.SelectedHistoryLog;

                this.Result = m_Result;
                this.HasResult = true;

                this.ErrorMessage = null;
            }
                

            this.m_SkipUpdateResult = false;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Either subscription may be null. The PLC one is never created when the dialog is built
        /// without a PLC selector.
        /// </summary>
        protected override void OnDisposing()
        {
            if (m_Subscription_PlcSelector != null)
                m_Subscription_PlcSelector.Dispose();

            if (m_Subscription_HistoryLogSelector != null)
                m_Subscription_HistoryLogSelector.Dispose();

            base.OnDisposing();
        }

        #endregion

        #region Public properties

        ISelectorView<ItemView> m_PlcSelector;
        public ISelectorView<ItemView> PlcSelector
        {
            get
            {
                return m_PlcSelector;
            }
            private set
            {
                m_PlcSelector = value;
            }
        }

        ISelectorView<ItemView> m_HistoryLogSelector;
        public ISelectorView<ItemView> HistoryLogSelector
        {
            get { return m_HistoryLogSelector; }
            private set { m_HistoryLogSelector = value; }
        }

        public Item SelectedPlc
        {
            get
            {
                // The null-conditional covers a dialog created without a PLC selector. The result
                // is the element wrapped by the selected ItemView, or null.
                var selectedItem = this.PlcSelector?.SelectedItem as ItemView;
                if (selectedItem != null)
                    return selectedItem.WrappedItem.Element;
                
                return null;
            }
        }

        public Item SelectedHistoryLog
        {
            get
            {
                // No null check on the selector, because Create always sets HistoryLogSelector.
                var selectedItem = this.HistoryLogSelector.SelectedItem as ItemView;
                if (selectedItem != null)
                    return selectedItem.WrappedItem.Element;

                return null;
            }
        }

        string m_HintMessage;
        public string HintMessage
        {
            get { return m_HintMessage; }
            set { this.DoPropertyChange(ref m_HintMessage, "HintMessage", value); }
        }

        string m_ErrorMessage;
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set
            {
                // Asks WPF to re-evaluate command CanExecute, so commands that depend on the error
                // state refresh.
                this.DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        volatile bool m_SkipUpdateResult = false;

        #endregion
    }
}
