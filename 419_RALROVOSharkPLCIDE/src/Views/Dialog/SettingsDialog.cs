/*
 * Holds editable copies of application settings for a dialog and keeps Result as a Settings object
 * built from them. Create fills the option lists, three fixed culture names and the theme names
 * from ThemeManager, and sets the restart hint. Set then copies values in from an existing
 * Settings. Each setting's setter rebuilds Result through UpdateResult, and the OnPropertyChanged
 * override does the same for UserCommitContainFilters, so Result follows every edit. HasResult is
 * set true on each rebuild, so once any value has been assigned the dialog can always be
 * confirmed.
 */
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Settings dialog
    /// </summary>
    public class SettingsDialog : DialogLogicBase<Definitions.SettingsModel.Settings>
    {
        #region Fields

        /// <summary>
        /// Its setter does not call UpdateResult itself; the OnPropertyChanged override rebuilds
        /// the result when this property's change notification is raised.
        /// </summary>
        private bool m_UserCommitContainFilters;

        private string m_SelectedCulture;
        private bool m_EnableFilteringInSolutionExplorer;
        private bool m_SaveLayoutOnExit;
        private bool m_ShowDebugValuesInStEditor;
        private string m_SelectedColorTheme;

        private string m_HintMessage;
        private string m_ErrorMessage;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Translations options
        /// </summary>
        public IEnumerable<string> CultureOptions { get; private set; }

        /// <summary>
        /// Selected culture to use for translations
        /// </summary>
        public string SelectedCulture
        {
            get { return m_SelectedCulture; }

            set
            {
                // The new value is stored and announced first, so the Settings built by
                // UpdateResult holds it.
                DoPropertyChange(ref m_SelectedCulture, nameof(SelectedCulture), value);

                UpdateResult();
            }
        }

        /// <summary>
        /// Flag mark solution explorer containing filter
        /// </summary>
        public bool EnableFilteringInSolutionExplorer
        {
            get { return m_EnableFilteringInSolutionExplorer; }

            set
            {
                DoPropertyChange(ref m_EnableFilteringInSolutionExplorer, nameof(EnableFilteringInSolutionExplorer), value);

                UpdateResult();
            }
        }

        /// <summary>
        /// Save layout on Exit
        /// </summary>
        public bool SaveLayoutOnExit
        {
            get { return m_SaveLayoutOnExit; }

            set
            {
                DoPropertyChange(ref m_SaveLayoutOnExit, nameof(SaveLayoutOnExit), value);

                UpdateResult();
            }
        }

        /// <summary>
        /// Overlay each Structured text instance with values from actual debug state
        /// </summary>
        public bool ShowDebugValuesInStEditor
        {
            get { return m_ShowDebugValuesInStEditor; }

            set
            {
                DoPropertyChange(ref m_ShowDebugValuesInStEditor, nameof(ShowDebugValuesInStEditor), value);

                UpdateResult();
            }
        }

        /// <summary>
        /// Theme options
        /// </summary>
        public IEnumerable<string> ColorThemeOptions { get; private set; }

        /// <summary>
        /// Selected theme to use for application appearance
        /// </summary>
        public string SelectedColorTheme
        {
            get { return m_SelectedColorTheme; }

            set
            {
                DoPropertyChange(ref m_SelectedColorTheme, nameof(SelectedColorTheme), value);

                UpdateResult();
            }
        }

        /// <summary>
        /// Flag mark symbol table filter is saved to project
        /// </summary>
        public bool UserCommitContainFilters
        {
            get { return m_UserCommitContainFilters; }

            set
            {
                // No UpdateResult call here; the rebuild happens in OnPropertyChanged.
                DoPropertyChange(ref m_UserCommitContainFilters, nameof(UserCommitContainFilters), value);
            }
        }

        /// <summary>
        /// Mark more that one theme available
        /// </summary>
        public bool ColorThemeVisible { get { return ThemeManager.Current.GetThemeNames().Count() > 1; } }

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
                // Asks WPF to re-query CanExecute on commands, so buttons whose enabled state
                // depends on the error refresh.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion Properties

        #region Constructors
        
        /// <summary>
        /// Create options dialog
        /// </summary>
        /// <returns>Options dialog</returns>
        public static SettingsDialog Create()
        {
            var dialog = new SettingsDialog();

            // Create builds no Result; the first one is built when Set or one of the setters runs.
            dialog.HintMessage = GT._("Restart is needed to activate the language settings changes.");
            // Fixed list of offered cultures; the hint above says a change here takes effect only
            // after a restart.
            dialog.CultureOptions = new string[] { "cs-CZ", "en-US", "tr-TR" };
            // The same theme list drives ColorThemeVisible, which shows the theme choice only when
            // more than one name exists.
            dialog.ColorThemeOptions = ThemeManager.Current.GetThemeNames();

            return dialog;
        }

        /// <summary>
        /// Command result callback, update settings
        /// </summary>
        /// <param name="settings">Settings to update</param>
        public void Set(Settings settings)
        {
            // Each assignment rebuilds Result, so during Set it is rebuilt several times and holds
            // only part of the new values until the last assignment.
            SelectedCulture = settings.CultureName;
            EnableFilteringInSolutionExplorer = settings.EnableFilteringInSolutionExplorer;
            SaveLayoutOnExit = settings.SaveLayoutOnExit;
            ShowDebugValuesInStEditor = settings.ShowDebugValuesInStEditor;
            // The theme comes from the ThemeManager's current theme, not from the passed settings.
            SelectedColorTheme = ThemeManager.Current.CurrentThemeName;
            UserCommitContainFilters = settings.UserCommitContainFilters;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Update the command result from views settings properties
        /// </summary>
        protected virtual void UpdateResult()
        {
            // A new Settings object is built each time, so a Result handed out earlier does not
            // change with later edits.
            Result = new Definitions.SettingsModel.Settings()
            {
                CultureName = SelectedCulture,
                EnableFilteringInSolutionExplorer = EnableFilteringInSolutionExplorer,
                SaveLayoutOnExit = SaveLayoutOnExit,
                ShowDebugValuesInStEditor = ShowDebugValuesInStEditor,
                ColorThemeName = SelectedColorTheme,
                UserCommitContainFilters = UserCommitContainFilters
            };

            // Always true: no combination of settings is rejected here.
            HasResult = true;
        }

        #endregion Methods

        #region DialogLogicBase override

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Only this property needs the hook, because its setter, unlike the other settings
            // setters, does not call UpdateResult.
            if (string.Equals(propertyName, nameof(UserCommitContainFilters)))
                UpdateResult();
        }

        #endregion DialogLogicBase override
    }
}
