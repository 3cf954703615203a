/*
 * Collects a CSV file, a text encoding and a maximum group size for a Bacnet EDE import and
 * packages them as a BacnetEdeImportInfo result. The constructor defaults the encoding to ASCII,
 * subscribes UpdateResult to changes of FileName, MaxGroupSize and SelectedEncoding, registers a
 * Browse command and validates once. Browse sets FileName from an open-file dialog, which
 * re-triggers validation through the subscription. UpdateResult turns the encoding label into an
 * Encoding through GetEncoding only after the file and group size checks pass, and disposal
 * releases the subscription.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
    using System;
    using System.IO;
    using System.Text;
    using System.Windows.Input;
    using CommandManager = System.Windows.Input.CommandManager;
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.View.Dialog;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.Utility;
    using Microsoft.Win32;

    /// <summary>
    /// Validated import choices; FileEncoding carries the resolved Encoding object, not the label
    /// shown in the dialog.
    /// </summary>
    public struct BacnetEdeImportInfo
    {
        public string FileName { get; set; }
        public Encoding FileEncoding { get; set; }
        public uint MaxGroupSize { get; set; }
    }


    public class BacnetEdeImportDialog : DialogLogicBase<BacnetEdeImportInfo>, ICommandable, IDisposable
    {
        /// <summary>
        /// Display labels offered by AvailableEncodings; GetEncoding matches on these exact
        /// strings.
        /// </summary>
        public const string ENCODING_ASCII = "ASCII";
        public const string ENCODING_Win1250 = "Win-1250";
        public const string ENCODING_UTF8 = "UTF-8";

        private string m_FileName;
        /// <summary>
        /// Starts at 0, which fails the &gt;= 1 check until a value is entered.
        /// </summary>
        private uint m_MaxGroupSize;
        private string m_SelectedEncoding;

        protected string m_HintMessage;
        protected string m_WarningMessage;
        protected string m_ErrorMessage;

        public string FileName
        {
            get => m_FileName;
            set => DoPropertyChange(ref m_FileName, nameof(FileName), value);
        }

        public uint MaxGroupSize
        {
            get => m_MaxGroupSize;
            set => DoPropertyChange(ref m_MaxGroupSize, nameof(MaxGroupSize), value);
        }

        /// <summary>
        /// A new array is built on every read.
        /// </summary>
        public string[] AvailableEncodings => new[] { ENCODING_ASCII, ENCODING_Win1250, ENCODING_UTF8 };

        public string SelectedEncoding
        {
            get => m_SelectedEncoding;
            set
            {
                // RaisePropertyChanged is called on every assignment, including one that repeats
                // the current label.
                m_SelectedEncoding = value;
                RaisePropertyChanged(nameof(SelectedEncoding));
            }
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

        protected CompoundDisposable<IDisposable> m_Subscriptions = new CompoundDisposable<IDisposable>();

        public BacnetEdeImportDialog()
        {
            // Set before the subscription is added, so this default does not run UpdateResult by
            // itself; the explicit call below does the first validation.
            SelectedEncoding = ENCODING_ASCII;
            // Changing of any of the User Interface elements uppdates the result/message
            m_Subscriptions.Add(this.AddPropertyChangedHandler(x => UpdateResult(), nameof(FileName), nameof(MaxGroupSize), nameof(SelectedEncoding)));
            InitializeCommands();

            UpdateResult();
        }

        private void InitializeCommands()
        {
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Browse,
                    parameter => 
                    {
                        // The Filter string alternates description and pattern separated by "|",
                        // giving a CSV entry and an all-files entry; the callback stores the
                        // chosen path, which fires UpdateResult.
                        this.ShowDialog(new OpenFileDialog()
                        {
                            Title = GT._("Open Bacnet EDE File"),
                            Filter = GT._("Bacnet EDE CSV Files (*.csv)|*.csv|All Files (*.*)|*.*"),
                        }, result =>
                        {
                            FileName = result.FileName;
                        });
                    },
                    parameter => true ),
            });
        }

        /// <summary>
        /// Checks the file before the group size and returns at the first failure, so only one
        /// error is shown; for example, an existing file with MaxGroupSize 0 yields the group size
        /// error.
        /// </summary>
        private void UpdateResult()
        {
            // Reset before any check so an early return leaves HasResult false and no stale
            // messages.
            HasResult = false;

            ErrorMessage = null;
            WarningMessage = null;
            HintMessage = null;

            // File.Exists is evaluated only when a watched property changes, so a file deleted
            // afterwards is not noticed here.
            if (string.IsNullOrWhiteSpace(FileName) || !File.Exists(FileName))
            {
                ErrorMessage = GT._("File is not selected or does not exist.");
                return;
            }

            // MaxGroupSize is unsigned, so this test only catches 0.
            if (MaxGroupSize < 1)
            {
                ErrorMessage = GT._("Max. Group Size must be >= 1.");
                return;
            }

            Result = new BacnetEdeImportInfo()
            {
                FileName = FileName,
                FileEncoding = GetEncoding(),
                MaxGroupSize = MaxGroupSize,
            };

            HasResult = true;
        }

        /// <summary>
        /// Any label not matched below, including null and ENCODING_ASCII, falls back to ASCII.
        /// </summary>
        private Encoding GetEncoding()
        {
            switch(SelectedEncoding)
            {
                case ENCODING_Win1250:
                    // The label "Win-1250" differs from the code-page name "Windows-1250" that is
                    // passed to Encoding.GetEncoding.
                    return Encoding.GetEncoding("Windows-1250");
                case ENCODING_UTF8:
                    return Encoding.UTF8;
                default:
                    return Encoding.ASCII;
            }
        }

        protected override void OnDisposed()
        {
            base.OnDisposed();

            // The null check and reset mean a repeated OnDisposed call does not dispose the
            // subscriptions twice.
            if (m_Subscriptions != null)
            {
                m_Subscriptions.Dispose();
                m_Subscriptions = null;
            }
        }
    }
}
