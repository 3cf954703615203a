/*
 * Dialog logic that collects the settings for setting or resetting autogen: an enable flag,
 * include-attributes and retain flags, and a target project chosen from the executable-project
 * selector. Four child dialogs are attached, and changes in them lead to UpdateResult.
 * UpdateResult builds a SetAutogenInfo only when both the enable flag and the project selector
 * have a result. The last chosen project is kept in a static field shared by all instances and
 * cleared whenever a solution is loaded, so a new dialog preselects the previous project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.SimpleMode.Resources;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Dialog for setting or resetting autogen.
    /// </summary>
    public class SetAutogenDialog : CompoundDialogLogic<SetAutogenInfo>
    {
        /// <summary>
        /// Pairs of enable flag and caption for the operation choice: true means set autogen, false
        /// means reset.
        /// </summary>
        public IEnumerable<Tuple<bool, string>> AutogenOperations { get; private set; }
        public IDialogLogic<bool> EnableAutogenDialog { get; private set; }
        public IDialogLogic<bool> IncludeAttributesDialog { get; private set; }
        public IDialogLogic<bool> RetainDialog { get; private set; }
        public ISelectorView<ItemView> ProjectSelector => ProjectSelectorDialog.Selector;
        public SelectorDialog<ItemView> ProjectSelectorDialog { get; private set; }

        /// <summary>
        /// Shared by all instances. UpdateResult writes it on every call, and the constructor reads
        /// it to choose the preselected project.
        /// </summary>
        private static ItemReference m_LastSelectedProject;

        /// <summary>
        /// Clears the remembered project on solution load, so the next dialog starts from the first
        /// listed project.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_SolutionLoaded =
            SolutionEvents.SolutionLoadedEvent.Subscribe((item) =>
                m_LastSelectedProject = null, ThreadOption.UIThread);

        private string m_ErrorMessage;

        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
        }

        private SetAutogenDialog()
        {
            AutogenOperations = new[]
            {
                Tuple.Create(true, Strings.SetAutogenOperation),
                Tuple.Create(false, Strings.ResetAutogenOperation)
            };

            // Wraps the executable-project selector so its entries are ItemView objects built from
            // each item's reference.
            ProjectSelectorDialog = SelectorDialogFactory.Create(ViewHelpers.Wrap<ItemView, ApplicationModel.Infrastructure.Document.Item>(SelectorViewFactory.ExecutableProjectSelector, x => x.WrappedItem.Element, x => new ItemView(x.GetRef())));
            ItemView lastproject = null;
            if(m_LastSelectedProject != null)
            {
                // The cast to object makes this an identity comparison, so the project is found
                // again only if the same reference instance is wrapped.
                lastproject = ((IEnumerable<ItemView>)ProjectSelector.FilteredItems).Where(itemView => (object)itemView.WrappedItem == m_LastSelectedProject).FirstOrDefault();
            }

            // Falls back to the first listed project; the selection stays null if the filter lists
            // none.
            if (lastproject == null)
            {
                lastproject = ((IEnumerable<ItemView>)ProjectSelector.FilteredItems).FirstOrDefault();
            }

            ProjectSelectorDialog.SelectedValue = lastproject;
            // These three flag dialogs accept any value, because their validators always return
            // success.
            EnableAutogenDialog = ValueDialog<bool>.Create(string.Empty, val => Tuple.Create(true, string.Empty));
            IncludeAttributesDialog = ValueDialog<bool>.Create(string.Empty, val => Tuple.Create(true, string.Empty));
            RetainDialog = ValueDialog<bool>.Create(string.Empty, val => Tuple.Create(true, string.Empty));

            // The overrides below handle changes from these children. The enable flag is set to
            // true only after all four are attached, which makes set autogen the default
            // operation.
            AttachToChild(IncludeAttributesDialog);
            AttachToChild(EnableAutogenDialog);
            AttachToChild(RetainDialog);
            AttachToChild(ProjectSelectorDialog);


            ((ValueDialog<bool>)EnableAutogenDialog).Value = true;
        }

        public static SetAutogenDialog Create()
        {
            return new SetAutogenDialog();
        }

        protected override void OnChildHasResultChanged(IDialogLogic child, bool currentval)
        {
            UpdateResult();
        }

        /// <summary>
        /// Of the child property changes, only the selector's "Result" triggers UpdateResult; every
        /// change is still passed on to the base handler.
        /// </summary>
        protected override void OnChildPropertyChanged(IDialogLogic sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender == ProjectSelectorDialog && e.PropertyName == "Result")
            {
                UpdateResult();
            }
            base.OnChildPropertyChanged(sender, e);
        }

        private void UpdateResult()
        {
            // Only the enable flag and the project gate the result; retain and include-attributes
            // are taken as they stand.
            if (EnableAutogenDialog.HasResult && ProjectSelectorDialog.HasResult)
            {

                Result = new SetAutogenInfo()
                {
                    AutogenEnabled = EnableAutogenDialog.Result,
                    Retain = RetainDialog.Result,
                    TargetProject = ProjectSelectorDialog.Result.WrappedItem,
                    IncludeAttributes = IncludeAttributesDialog.Result
                };
                HasResult = true;
            }
            else
            {
                Result = null;
                HasResult = false;
            }
            // Runs whether or not a result exists, so even an incomplete choice is remembered for
            // the next dialog.
            m_LastSelectedProject = ProjectSelectorDialog.SelectedValue == null ? null : ProjectSelectorDialog.SelectedValue.WrappedItem;
            // Example: with no project result and set autogen chosen, the error appears. With
            // reset chosen there is no error, yet HasResult stays false.
            ErrorMessage = !ProjectSelectorDialog.HasResult && EnableAutogenDialog.Result ? GT._("Target project must be specified") : null;
        }
    }
}
