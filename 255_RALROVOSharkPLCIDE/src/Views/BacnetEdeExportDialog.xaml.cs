/*
 * Collects a name and an existing folder for a Bacnet EDE export and packages them as a
 * BacnetEdeExportInfo result. The constructor subscribes UpdateResult to changes of Name and
 * FolderPath, registers a Browse command, then validates once so the empty start state already
 * shows an error. Browse fills FolderPath from a folder picker, and that assignment re-runs
 * validation through the subscription. HasResult becomes true only when both inputs pass, and
 * disposal releases the subscription.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using CommandManager = System.Windows.Input.CommandManager;
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View.Dialog;
    using RALROVO.Controls.Wpf;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.Utility;
    using RALROVO.SharkPLC.IDE.Definitions;

    /// <summary>
    /// Plain value holding the validated export choices, handed out as the dialog's Result.
    /// </summary>
    public struct BacnetEdeExportInfo
    {
        public string Name { get; set; }
        public string FolderPath { get; set; }
    }


    public class BacnetEdeExportDialog : DialogLogicBase<BacnetEdeExportInfo>, ICommandable, IDisposable
    {
        private string m_Name;
        private string m_FolderPath;

        protected string m_HintMessage;
        protected string m_WarningMessage;
        protected string m_ErrorMessage;

        public string Name
        {
            get => m_Name;
            set => DoPropertyChange(ref m_Name, nameof(Name), value);
        }

        public string FolderPath
        {
            get => m_FolderPath;
            set => DoPropertyChange(ref m_FolderPath, nameof(FolderPath), value);
        }

        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value);
        }

        public string WarningMessage
        {
            get => m_WarningMessage;
            set => DoPropertyChange(ref m_WarningMessage, nameof(WarningMessage), value);
        }

        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set
            {
                DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
                CommandManager.InvalidateRequerySuggested(); // to cause the Ok button to re-evaluate the CanExecute
            }
        }

        /// <summary>
        /// Holds the property-changed subscription so OnDisposed can release it; it is set to null
        /// afterwards so a second dispose skips it.
        /// </summary>
        protected CompoundDisposable<IDisposable> m_Subscriptions = new CompoundDisposable<IDisposable>();

        public BacnetEdeExportDialog()
        {
            // Changing of any of the User Interface elements uppdates the result/message
            m_Subscriptions.Add(this.AddPropertyChangedHandler(x => UpdateResult(), nameof(Name), nameof(FolderPath)));
            InitializeCommands();

            // Called explicitly because the handler only reacts to later changes; with Name still
            // null this sets the "Name is empty." error.
            UpdateResult();
        }

        private void InitializeCommands()
        {
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Browse,
                    parameter =>
                    {
                        // Takes the first SolutionDocument among the global "solution_items"
                        // lookup; when there is none, the picker starts with an empty path.
                        SolutionDocument solutionitem = GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<SolutionDocument>().FirstOrDefault();
                        string initialPath = solutionitem != null ? ItemProperties.DefinitionStreamDirectoryProperty.Get(solutionitem) : string.Empty;
                        this.ShowCommonDialog(new FolderBrowserDialog()
                        {
                            Title = GT._("Select folder for Bacnet EDE export"),
                            FolderPath = initialPath
                        }, result =>
                        {
                            // The picked path goes through FilePathHelpers.WithoutExtendedPrefix
                            // before it is stored, and the assignment triggers UpdateResult via
                            // the constructor's subscription.
                            FolderPath = FilePathHelpers.WithoutExtendedPrefix(result.FolderPath);
                        }, () => { });
                    },
                    parameter => true),
            });
        }

        /// <summary>
        /// Validates Name before FolderPath and returns at the first failure, so only one error
        /// shows; for example, a blank Name together with a missing folder reports only the name
        /// error.
        /// </summary>
        private void UpdateResult()
        {
            // Cleared along with all messages before any check, so an early return leaves no stale
            // result or message from an earlier pass.
            HasResult = false;

            ErrorMessage = null;
            WarningMessage = null;
            HintMessage = null;

            if (string.IsNullOrWhiteSpace(Name))
            {
                ErrorMessage = GT._("Name is empty.");
                return;
            }

            // Whitespace-only paths fail the first test; otherwise the directory must exist at the
            // moment of this check, which runs only when Name or FolderPath changes.
            if (string.IsNullOrWhiteSpace(FolderPath) || !Directory.Exists(FolderPath))
            {
                ErrorMessage = GT._("Folder Path is not selected or does not exist.");
                return;
            }

            // Rebuilt from the current values each time both checks pass.
            Result = new BacnetEdeExportInfo()
            {
                Name = Name,
                FolderPath = FolderPath,
            };

            HasResult = true;
        }

        protected override void OnDisposed()
        {
            base.OnDisposed();

            if (m_Subscriptions != null)
            {
                m_Subscriptions.Dispose();
                m_Subscriptions = null;
            }
        }
    }
}
