/*
 * Holds the deploy dialog's choices: run mode, warm or cold start, boot project area, flash and
 * OEM clearing, and the optional upload of a saved variable collection. The constructor seeds
 * these choices from static Remembered* fields. The dialog's Result carries only the run mode, and
 * UpdateResult refreshes it after each radio-style setter, so callers read the other choices from
 * properties. When a controller is passed in, a selector lists that controller's saved variable
 * collections. A change of selection, or toggling the upload, runs an async validation whose
 * messages land in ValidationResultText. OnDisposing releases the subscription and both selectors.
 * The main window flashes while the dialog is shown.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Threading.Tasks;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.Tasks;
    using RALROVO.SharkPLC.IDE.Views.SolutionModel;
    using RALROVO.Drivers.SscpParser;
    using RALROVO.Core.Gettext;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.View.Dialog;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Utility;
    using RALROVO.SharkPLC.Compiler.Utilities;

    public class DeployRunMode : DialogLogicBase<RunMode>
    {
        #region Static

        /// <summary>
        /// These statics are shared by every instance; the constructor copies several of them into
        /// its own fields.
        /// </summary>
        public static bool RememberLastUsedState = false;
        public static bool RememberedColdStart = false;
        public static RunMode RememberedRunMode = RunMode.FullRun;
        public static bool RememberedClearOemParameters = false;
        public static BootProjectType RememberedBootProject = BootProjectType.Area1And2;
        public static bool RememberedClearFlashVars = false;
        public static bool RememberedUploadVariableCollection = false;
        public static Item RememberedVarsCollection = null;

        #endregion Static

        #region Private fields

        private bool m_RememberLastUsed;
        private bool m_BootProjectAvailable;

        private bool m_ColdStart;
        private RunMode m_RequestedRunMode;
        private bool m_ClearOemParameters;
        private bool m_OemParametersAvailable;
        private BootProjectType m_BootProject;

        private Visibility m_CollectionVisible;
        /// <summary>
        /// The inner selector filters raw items, and the outer one is a view wrapper built over it
        /// in the constructor. Both exist only when a controller is given, and OnDisposing disposes
        /// both.
        /// </summary>
        private ISelectorView<ItemView> m_SavedVarsCollectionSelector;
        private ISelectorView<Item> m_InnerSavedVarsCollectionSelector;
        private bool m_UploadVarsCollection;
        private string m_ValidationResultText;
        private bool m_ValidationIgnoreErrors;

        /// <summary>
        /// Subscription to the outer selector's SelectedItem changes, released in OnDisposing.
        /// </summary>
        private IDisposable m_Subscription;
        /// <summary>
        /// Set only when the constructor gets a controller. UploadVariableCollection uses it to
        /// rerun validation.
        /// </summary>
        private Item m_SingleController;

        #endregion Private fields

        #region Properties

        public RunMode RequestedRunMode => m_RequestedRunMode;
        public BootProjectType BootProject => m_BootProject;

        #region Inner save variable collection upload group

        /// <summary>
        /// True only when the upload is ticked and either validation left no text or the user chose
        /// to ignore errors. For example, with the upload on, the text "Variable 'x' is missing"
        /// and ignore off, the result is false.
        /// </summary>
        public bool UploadCollectionCanExecute => m_UploadVarsCollection &&
                                                  (m_ValidationResultText == "" || m_ValidationIgnoreErrors);

        #endregion Inner save variable collection upload group

        #region Run mode group

        /// <summary>
        /// Radio-style pair member. Setting true selects this mode; setting false leaves the field
        /// alone, because the newly chosen button's setter picks the mode. Either way, change is
        /// raised only for this property and UpdateResult copies the mode into Result.
        /// </summary>
        public bool FullRun
        {
            get { return m_RequestedRunMode == RunMode.FullRun; }
            set
            {
                if (value)
                {
                    m_RequestedRunMode = RunMode.FullRun;
                }

                RaisePropertyChanged(nameof(FullRun));
                UpdateResult();
            }
        }

        public bool EvaluationOnly
        {
            get { return m_RequestedRunMode == RunMode.EvaluationOnly; }
            set
            {
                if (value)
                {
                    m_RequestedRunMode = RunMode.EvaluationOnly;
                }

                RaisePropertyChanged(nameof(EvaluationOnly));
                UpdateResult();
            }
        }

        public bool CommunicationOnly
        {
            get { return m_RequestedRunMode == RunMode.CommunicationOnly; }
            set
            {
                if (value)
                {
                    m_RequestedRunMode = RunMode.CommunicationOnly;
                }

                RaisePropertyChanged(nameof(CommunicationOnly));
                UpdateResult();
            }
        }

        public bool Commissioning
        {
            get { return m_RequestedRunMode == RunMode.Commissioning; }
            set
            {
                if (value)
                {
                    m_RequestedRunMode = RunMode.Commissioning;
                }

                RaisePropertyChanged(nameof(Commissioning));
                UpdateResult();
            }
        }

        #endregion Run mode group

        #region Warm/cold start group

        /// <summary>
        /// ColdStart and WarmStart share one flag, with WarmStart as its negation. Each setter acts
        /// only on true, in the same radio pattern as the run modes.
        /// </summary>
        public bool ColdStart
        {
            get { return m_ColdStart; }
            set
            {
                if (value)
                {
                    m_ColdStart = true;
                }

                RaisePropertyChanged(nameof(ColdStart));
                UpdateResult();
            }
        }

        public bool WarmStart
        {
            get { return !m_ColdStart; }
            set
            {
                if (value)
                {
                    m_ColdStart = false;
                }

                RaisePropertyChanged(nameof(WarmStart));
                UpdateResult();
            }
        }

        #endregion Warm/cold start group

        /// <summary>
        /// Visible exactly when the selector exists, that is, when the constructor got a
        /// controller.
        /// </summary>
        public Visibility CollectionVisible
        {
            get
            {
                if (m_SavedVarsCollectionSelector == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public bool UploadVariableCollection
        {
            get => m_UploadVarsCollection;
            set
            {
                // Toggling starts validation again without awaiting it, so the text updates later.
                // Turning the upload off clears the text through SelectedItemChanged's first
                // branch. Without a controller, the text is left as it was.
                DoPropertyChange(ref m_UploadVarsCollection, nameof(UploadVariableCollection), value);
                if (m_SingleController != null) SelectedItemChanged(m_SingleController);
            }
        }

        public ISelectorView<ItemView> SavedVarsCollectionSelector
        {
            get => m_SavedVarsCollectionSelector;
            private set
            {
                DoPropertyChange(ref m_SavedVarsCollectionSelector, nameof(SavedVarsCollectionSelector), value);
                // CollectionVisible depends on this selector, so it is raised too.
                RaisePropertyChanged(nameof(CollectionVisible));
            }
        }

        public string ValidationResultText
        {
            get => m_ValidationResultText;
            set
            {
                DoPropertyChange(ref m_ValidationResultText, nameof(ValidationResultText), value);
                RaisePropertyChanged(nameof(ValidationVisible));
            }
        }

        /// <summary>
        /// An empty string means no validation errors; any text shows the error area.
        /// </summary>
        public Visibility ValidationVisible =>
            m_ValidationResultText != "" ? Visibility.Visible : Visibility.Collapsed;

        public bool ValidationIgnoreErrors
        {
            get => m_ValidationIgnoreErrors;
            set => DoPropertyChange(ref m_ValidationIgnoreErrors, nameof(ValidationIgnoreErrors), value);
        }

        #region Remember last used settings group

        public bool RememberLastUsed
        {
            get { return m_RememberLastUsed; }
            // A plain field with no change notification; the constructor always starts it at
            // false.
            set { m_RememberLastUsed = value; }
        }

        #endregion Remember last used settings group

        #region Boot project group

        public bool BootProjectAvailable => m_BootProjectAvailable;

        /// <summary>
        /// The boot project group shows only when the constructor reports a boot project is
        /// available.
        /// </summary>
        public Visibility BootProjectVisible => m_BootProjectAvailable ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// The four boot areas use the same radio pattern as the run modes: only a true value
        /// changes the field.
        /// </summary>
        public bool BootProjectNone
        {
            get { return m_BootProject == BootProjectType.DontSave; }
            set
            {
                if (value)
                {
                    m_BootProject = BootProjectType.DontSave;
                }

                RaisePropertyChanged(nameof(BootProjectNone));
                UpdateResult();
            }
        }

        public bool BootProject1
        {
            get { return m_BootProject == BootProjectType.Area1; }
            set
            {
                if (value)
                {
                    m_BootProject = BootProjectType.Area1;
                }

                RaisePropertyChanged(nameof(BootProject1));
                UpdateResult();
            }
        }

        public bool BootProject2
        {
            get { return m_BootProject == BootProjectType.Area2; }
            set
            {
                if (value)
                {
                    m_BootProject = BootProjectType.Area2;
                }

                RaisePropertyChanged(nameof(BootProject2));
                UpdateResult();
            }
        }

        public bool BootProject12
        {
            get { return m_BootProject == BootProjectType.Area1And2; }
            set
            {
                if (value)
                {
                    m_BootProject = BootProjectType.Area1And2;
                }

                RaisePropertyChanged(nameof(BootProject12));
                UpdateResult();
            }
        }

        #endregion Boot project group

        #region Flash variable group

        /// <summary>
        /// Seeded from RememberedClearFlashVars and raises no change notification.
        /// </summary>
        public bool ClearFlashVariables { get; set; }

        #endregion Flash variable group

        #region OEM parameters group

        public bool ClearOemParameters
        {
            get { return m_ClearOemParameters; }
            set { DoPropertyChange(ref m_ClearOemParameters, nameof(ClearOemParameters), value); }
        }

        public bool OemParametersAvailable
        {
            get { return m_OemParametersAvailable; }
            set { DoPropertyChange(ref m_OemParametersAvailable, nameof(OemParametersAvailable), value); }
        }

        #endregion OEM parameters group

        #endregion Properties

        /// <summary>
        /// Validates the selected saved collection against the controller and writes one message
        /// line per error. The upload being off clears the text. No selection, or a selection with
        /// no element behind it, leaves the text unchanged. The returned true carries no
        /// information.
        /// </summary>
        private async Task<bool> SelectedItemChanged(Item singleController)
        {
            // Any exception from validation is swallowed and leaves the previous text in place.
            try
            {
                if (!m_UploadVarsCollection)
                {
                    ValidationResultText = "";
                    return true;
                }

                // This is reached only after the constructor built the selector, since both
                // callers require a controller.
                if (!(SavedVarsCollectionSelector.SelectedItem is ItemView savedVarsCollectionView)) return true;
                var savedVarsCollection = savedVarsCollectionView.WrappedItem?.GetElementSafe();
                if (savedVarsCollection == null) return true;

                var context = await ValidateVariableCollectionTask.Bundle.InvokeAsync(
                    CommandContext.CurrentToken,
                    singleController,
                    savedVarsCollection).ConfigureAwait().Post();
                // When the result is not an error, ValidationResultText is cleared, so earlier
                // error text does not stay.
                var result = context.TaskBundle.Result;
                if (result.IsError)
                {
                    var res = new StringBuilder();
                    // Each entry pairs an identifier with an error kind, and the message quotes
                    // the identifier's Value. For example, two Missing errors for a and b give
                    // "Variable 'a' is missing" and "Variable 'b' is missing", each followed by a
                    // newline. Kinds not listed here give empty text and are skipped.
                    foreach (KeyValuePair<IIdentifier, ValidationError> error in result)
                    {
                        var text = string.Empty;
                        switch (error.Value)
                        {
                            case ValidationError.Missing:
                                text = SH.Format(GT._("Variable '{0}' is missing"), error.Key.Value);
                                break;
                            case ValidationError.MissingField:
                                text = SH.Format(GT._("Field '{0}' is missing"), error.Key.Value);
                                break;
                            case ValidationError.IncompatibleType:
                                text = SH.Format(GT._("Variable or field '{0}' has incompatible type"), error.Key.Value);
                                break;
                            case ValidationError.SizeTooLarge:
                                text = SH.Format(GT._("Variable or field '{0}' is larger than current definition"),
                                    error.Key.Value);
                                break;
                            case ValidationError.SizeTooSmall:
                                text = SH.Format(GT._("Variable or field '{0}' is smaller than current definition"),
                                    error.Key.Value);
                                break;
                            case ValidationError.Changed:
                                text = SH.Format(
                                    GT._("Cannot find definition for '{0}', please run the build command"),
                                    error.Key.Value);
                                break;
                        }

                        if (!string.IsNullOrEmpty(text))
                        {
                            res.Append(text);
                            res.Append(Environment.NewLine);
                        }
                    }

                    ValidationResultText = res.ToString();
                }
                else
                {
                    ValidationResultText = "";
                }
            }
            catch
            {
                // ignored
            }

            return true;
        }

        #region Constructors

        public DeployRunMode(bool bootProjectAvailable, bool oemParametersAvailable, Item singleController)
        {
            // The main window flashes as soon as the dialog logic is created, and again in
            // OnShown.
            FlashingWindow.FlashWindow(Application.Current.MainWindow, 10);

            m_ColdStart = RememberedColdStart;
            m_RequestedRunMode = RememberedRunMode;
            m_ClearOemParameters = RememberedClearOemParameters;
            m_BootProject = RememberedBootProject;
            ClearFlashVariables = RememberedClearFlashVars;

            // Unlike the other choices, this always starts unticked regardless of the static
            // fields.
            m_RememberLastUsed = false;
            m_BootProjectAvailable = bootProjectAvailable;
            m_OemParametersAvailable = oemParametersAvailable;

            if (singleController != null)
            {
                m_SingleController = singleController;
                // Keeps only saved variable collection items whose nearest controller ancestor
                // equals the given controller.
                m_InnerSavedVarsCollectionSelector = SelectorViewFactory.CreateItemSelector(element =>
                        element.IsItem("savedvarscollection") &&
                        element.Parents("controller").FirstOrDefault().Equals(singleController)
                    )
                    .Value;
                SavedVarsCollectionSelector = SelectorViewExtensions.ToViewSelector(m_InnerSavedVarsCollectionSelector)
                    .Value;
                // When nothing is selected, the first listed collection is picked. This happens
                // before the handler below is attached, so this pick triggers no validation;
                // validation first runs on a later selection change or on an upload toggle.
                if (SavedVarsCollectionSelector.SelectedItem == null)
                {
                    var itemView = SavedVarsCollectionSelector.FilteredItems.FirstOrDefault();
                    if (itemView != null)
                    {
                        SavedVarsCollectionSelector.SelectedItem = itemView;
                    }
                }

                // Each later change of SelectedItem revalidates against the same controller.
                m_Subscription = CompoundDisposable.Create(
                    SavedVarsCollectionSelector.AddPropertyChangedHandler(
                        async selector => { await SelectedItemChanged(singleController).ConfigureAwait(true); },
                        nameof(SavedVarsCollectionSelector.SelectedItem)
                    ));
            }
            else
            {
                // The field is set directly, without notification; CollectionVisible then reads
                // Collapsed.
                m_SavedVarsCollectionSelector = null;
            }

            // Starting at "" rather than null matters. With null, ValidationVisible would read
            // Visible and UploadCollectionCanExecute would read false.
            m_ValidationResultText = "";
            RaisePropertyChanged(nameof(ValidationVisible));
            // Gives the dialog a result straight away, namely the remembered run mode.
            UpdateResult();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Only the run mode goes into Result; HasResult is always true, so the dialog can be
        /// confirmed with its starting choices.
        /// </summary>
        private void UpdateResult()
        {
            HasResult = true;
            Result = m_RequestedRunMode;
        }

        #endregion Methods

        protected override void OnShown()
        {
            base.OnShown();
            FlashingWindow.FlashWindow(Application.Current.MainWindow, 10);
        }

        protected override void OnHidden()
        {
            // Stops the flashing started in the constructor and in OnShown.
            FlashingWindow.StopFlashingWindow(Application.Current.MainWindow);
        }

        protected override void OnDisposing()
        {
            base.OnDisposing();

            // The subscription is disposed before the selectors, so the handler stops firing
            // before its selector goes away.
            if (m_Subscription != null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }

            if (m_SavedVarsCollectionSelector is IDisposable vsd) vsd.Dispose();
            if (m_InnerSavedVarsCollectionSelector is IDisposable visd) visd.Dispose();
        }
    }
}
