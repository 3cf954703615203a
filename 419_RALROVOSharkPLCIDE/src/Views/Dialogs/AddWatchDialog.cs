/*
 * Lets the user pick a target PLC for a new watch and returns the picked Item as Result. Create
 * takes the controller selector view, attaches a handler that reruns UpdateResult when
 * SelectedItem changes, and selects the first filtered entry when nothing is selected.
 * UpdateResult clears the result, then either sets an error message when no PLC is picked or
 * stores the PLC's Item and sets HasResult true.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using System;
using System.Linq;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views.Dialogs
{
    /// <summary>
    /// Add watch dialog
    /// </summary>
    public class AddWatchDialog : DialogLogicBase<Item>
    {
        private IDisposable m_Subscription_PlcSelector;
        private ISelectorView<ItemView> m_PlcSelector;

        private string m_HintMessage;
        private string m_ErrorMessage;

        /// <summary>
        /// Set while UpdateResult runs, so a nested call made during the update returns at once.
        /// </summary>
        private volatile bool m_SkipUpdateResult;

        public ISelectorView<ItemView> PlcSelector
        {
            get { return m_PlcSelector; }
            private set { m_PlcSelector = value; }
        }

        public Item SelectedPlc
        {
            // Yields null when nothing is selected or when the selected object is not an ItemView.
            get { return (PlcSelector?.SelectedItem as ItemView)?.WrappedItem.Element; }
        }

        /// <summary>
        /// Hint message
        /// </summary>
        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
        }

        /// <summary>
        /// Error message
        /// </summary>
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set
            {
                DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private AddWatchDialog()
        { }
        
        public static AddWatchDialog Create()
        {
            var dialog = new AddWatchDialog();

            dialog.PlcSelector = SelectorViewFactory.ControllerSelector.ToViewSelector().Value;
            // The handler is attached before the default selection below, so that assignment
            // already reruns UpdateResult.
            dialog.m_Subscription_PlcSelector = dialog.PlcSelector.AddPropertyChangedHandler(selector => dialog.UpdateResult(), nameof(dialog.PlcSelector.SelectedItem));

            if (dialog.PlcSelector.SelectedItem == null)
            {
                var firstGroupView = dialog.PlcSelector.FilteredItems.FirstOrDefault();
                if (firstGroupView != null)
                    dialog.PlcSelector.SelectedItem = firstGroupView;
            }

            // Covers the cases where the selection did not change, such as an item already
            // selected or an empty list.
            dialog.UpdateResult();
            return dialog;
        }

        private void UpdateResult(bool fixSelection = false)
        {
            if (m_SkipUpdateResult)
                return;
            
            // Result and HasResult are reset first, so a stale PLC is not kept when the branch
            // below reports an error.
            Result = null;

            m_SkipUpdateResult = true;
            HasResult = false;

            if (PlcSelector != null && PlcSelector.SelectedItem == null)
            {
                ErrorMessage = GT._("Target PLC is not selected.");
            }
            else
            {
                Result = SelectedPlc;

                HasResult = true;
                ErrorMessage = null;
            }

            m_SkipUpdateResult = false;
        }

        protected override void OnDisposing()
        {
            if (m_Subscription_PlcSelector != null)
            {
                // Detaches the SelectedItem handler before the base cleanup runs.
                m_Subscription_PlcSelector.Dispose();
            }
            base.OnDisposing();
        }
    }
}
