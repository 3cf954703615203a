/*
 * Lets the user pick controllers to import variables from and choose whether to overwrite.
 * Selection is handed to an embedded SelectSolutionItemsDialog limited to "controller" items. This
 * dialog exposes that child's commands and reruns UpdateResult when the child's Result or its own
 * Overwrite changes. UpdateResult publishes an ImportVariablesDialogResult only when at least one
 * controller is selected. The last Overwrite choice is kept in a static field for the next dialog
 * and is reset when a solution is loaded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Result handed back to the caller: the chosen controller references and the overwrite flag in
    /// force when it was built.
    /// </summary>
    public class ImportVariablesDialogResult
    {
        public ItemReference[] SelectedControllers { get; set; }
        public bool Overwrite { get; set; }
    }

    public class ImportVariablesDialog : DialogLogicBase<ImportVariablesDialogResult>, ILocallyCommandable, ICommandable
    {
        private IDisposable m_ControllerDialogSubscription;
        /// <summary>
        /// Reentrancy guard: while UpdateResult runs, nested calls, such as those from change
        /// notifications raised by its own assignments, return at once.
        /// </summary>
        private volatile bool m_SkipUpdateResult;
        
        /// <summary>
        /// True when the caller supplied preselected controllers; only then does choosing Overwrite
        /// show the overwrite hint.
        /// </summary>
        private bool m_OverwriteWarning;
        private bool m_Overwrite;
        /// <summary>
        /// Shared by all instances: it seeds Overwrite in the constructor, is stored whenever a
        /// result is built, and is reset to false when a solution loads.
        /// </summary>
        private static bool m_LastOverwrite;
        
        #region Variable Declaration

        private SelectSolutionItemsDialog m_ControllerSelectionDialog;

        #endregion Variable Declaration

        #region Properties

        public bool Overwrite
        {
            get => m_Overwrite;
            set => DoPropertyChange(ref m_Overwrite, "Overwrite", value);
        }

        public SelectSolutionItemsDialog ControllerSelectionDialog
        {
            get => m_ControllerSelectionDialog;
        }

        public IEnumerable<ItemView> Items
        {
            get
            {
                // Yields nothing when the selection dialog is gone, as it is after disposal.
                var items = m_ControllerSelectionDialog?.Items;
                if (items == null)
                {
                    yield break;
                }

                // Copies the items first, so the iteration does not break if the underlying
                // collection changes while callers enumerate.
                foreach (var item in items.ToList())
                {
                    yield return item;
                }
            }
        }

        private string m_HintMessage;

        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, "HintMessage", value);
        }

        private string m_ErrorMessage;

        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
        }

        #endregion Properties


        #region Private Constructors

        private ImportVariablesDialog(IEnumerable<ItemReference> preselected, bool overwriteWarning)
        {
            m_Overwrite = m_LastOverwrite;
            m_OverwriteWarning = overwriteWarning;
            
            m_ControllerSelectionDialog = new SelectSolutionItemsDialog(GT._("Import"),
                GT._("Controller"), preselected, new string[]{"controller"});
            
            // Exposes the selection dialog's commands through this dialog's command list.
            CommandList.AddRange(m_ControllerSelectionDialog.CommandList);

            // Only changes to the child's "Result" property trigger a rebuild; the returned
            // subscription is kept so OnDisposing can detach it.
            m_ControllerDialogSubscription = m_ControllerSelectionDialog.AddPropertyChangedHandler(_ =>
                {
                    UpdateResult();

                }, "Result");

            
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Overwrite is the only property of this dialog that feeds the result; changes to the
            // messages and to Result are ignored here.
            if (propertyName.Equals("Overwrite"))
            {
                UpdateResult();
            }
        }

        #endregion Private Constructors


        #region Methods

        public static ImportVariablesDialog Create(
            Func<IEnumerable<ItemReference>> getPreSelectedControllers)
        {
            // The delegate runs once here; a null or empty result turns the overwrite hint off.
            var preSelected = getPreSelectedControllers();

            var result =
                new ImportVariablesDialog(preSelected, preSelected != null && preSelected.Count() > 0);

            // Computes the initial result and messages explicitly, because no change notification
            // has run yet.
            result.UpdateResult();
            return result;

        }


        private void UpdateResult()
        {
            if (m_SkipUpdateResult)
            {
                return;
            }
            m_SkipUpdateResult = true;
            ErrorMessage = null;
            HintMessage = null;
            Result = null;
            HasResult = false;

            // Takes the wrapped objects of the selected items and drops any that are not
            // ItemReference values. Example: three items, two of them selected controller
            // references, give an array of length two.
            var selectedControllers =
                (from item in (Items).Where(i => i.IsSelected) select item.WrappedItem).OfType<ItemReference>()
                .ToArray();

            if (selectedControllers.Length > 0)
            {
                if (Overwrite && m_OverwriteWarning)
                {
                    HintMessage = GT._("Existing items will be overwriten.");
                }
                // The choice is remembered only when a result is produced, so a dialog left
                // without a selection does not change the stored value.
                m_LastOverwrite = Overwrite;
                Result = new ImportVariablesDialogResult()
                         {
                             Overwrite = Overwrite,
                             SelectedControllers = selectedControllers,
                         };

                HasResult = true;
            }
            else
            {
                // no controller selected
                ErrorMessage = GT._("Select controllers from which you wish to import variables.");
            }

            m_SkipUpdateResult = false;
        }

        /// <summary>
        /// Detaches the Result subscription before disposing the selection dialog so the handler
        /// cannot run during that disposal; nulling both makes Items empty and lets a repeated call
        /// skip them.
        /// </summary>
        protected override void OnDisposing()
        {
            if (m_ControllerDialogSubscription != null)
            {
                m_ControllerDialogSubscription.Dispose();
                m_ControllerDialogSubscription = null;
            }

            if (m_ControllerSelectionDialog != null)
            {
                ((IDisposable)m_ControllerSelectionDialog).Dispose();
                m_ControllerSelectionDialog = null;
            }

            base.OnDisposing();
        }

        /// <summary>
        /// Static subscription, made once for the type and delivered on the UI thread, that clears
        /// the remembered Overwrite choice whenever a solution is loaded.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_SolutionLoaded = SolutionEvents.SolutionLoadedEvent
            .Subscribe((SolutionDocument item) =>
            {
                m_LastOverwrite = false;
            }, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);
        
        #endregion Methods
    }
}
