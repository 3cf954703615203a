/*
 * Backs a new-project dialog by combining a name sub-dialog and a location sub-dialog, and yields
 * a ProjectCreationInfo only when both are valid and the resolved project file path is free. The
 * constructor seeds the location, registers a Browse command, runs a first validation and then
 * attaches both children. After that, any child property change, or a change to CreateDirectory or
 * DefaultImplementationLanguage, reruns UpdateResult. Each run clears the previous result and
 * rebuilds the error, warning and hint messages from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Input;
using RALROVO.Controls.Wpf;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.ComponentModel;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class NewProjectDialog : CompoundDialogLogic<ProjectCreationInfo>, ICommandable
    {
        private readonly ValueDialog<string> m_NameDialog;
        private readonly ValueDialog<string> m_LocationDialog;
        private bool m_CreateDirectory;
        private string m_DefaultImplementationLanguage;
        private string m_HintMessage;
        private string m_WarningMessage;
        private string m_ErrorMessage;

        public static IEnumerable<string> Languages
        {
            get
            {
                return CodeUnitLanguageManager.Current.LanguageTypes;
            }
        }

        /// <summary>
        /// Each nameValid function returns a validity flag and the message to show when it fails;
        /// they all go to the name sub-dialog.
        /// </summary>
        private NewProjectDialog(params Func<string, Tuple<bool, string>>[] nameValid)
        {
            Caption = GT._("New project");
            m_NameDialog = ValueDialog<string>.Create("Name: ", nameValid);
            m_LocationDialog = ValueDialog<string>.Create("Location: ", SolutionRules.ValidateNameNotEmpty, SolutionRules.ValidatePathNameStrict);

            // An open solution is found as the first SolutionDocument in the global
            // "solution_items" lookup; without one, the last solution location saved in settings
            // is used.
            var solutionProject = GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<SolutionDocument>().FirstOrDefault();
            Location = (solutionProject != null) 
                ? ItemProperties.DefinitionStreamDirectoryProperty.Get(solutionProject) 
                : SettingsService.Current.Settings.Get(SolutionSettingsProperties.LastSolutionLocation);

            // Extension must be set before CreateDirectory, because the CreateDirectory setter
            // already runs UpdateResult, which builds the file name from Extension.
            Extension = "spr";
            CreateDirectory = true;

            // Assigning the chosen folder to Location writes it into the location sub-dialog, so
            // its validators run and, once attached, the child change triggers UpdateResult.
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(BaseCommands.Browse, p => 
                {
                    this.ShowCommonDialog(new FolderBrowserDialog
                    { 
                        Title = Caption + " " + GT._("location"), 
                        FolderPath = Location 
                    }, 
                    result =>
                    {
                        Location = result.FolderPath;
                    });
                })
            });
            UpdateResult();

            // Attach to child events...
            AttachToChild(m_NameDialog);
            AttachToChild(m_LocationDialog);
        }

        protected NewProjectDialog(string caption, params Func<string, Tuple<bool, string>>[] nameValid)
            : this (nameValid)
        {
            Caption = caption;
        }

        /// <summary>
        /// A null solutionScope makes the uniqueness check pass for every name. Otherwise the name
        /// must not match any "controller" item under the scope's first "deploy" child or any
        /// "project" item in the scope. The emptiness and file-name checks run in every case.
        /// </summary>
        public static NewProjectDialog Create(Item solutionScope)
        {
            return new NewProjectDialog
                (
                    name => Tuple.Create
                    (
                        solutionScope == null ||
                        SolutionRules.IsUnique(name, ItemProperties.NameProperty, "controller", (Item)solutionScope.Children.WhereIsItem("deploy").First()) &&
                        SolutionRules.IsUnique(name, ItemProperties.NameProperty, "project", solutionScope),
                        GT._("There already is a project or controller with the given name.")
                    ),
                    SolutionRules.ValidateNameNotEmpty,
                    SolutionRules.ValidateFileName
                );
        }

        public string Caption { get; private set; }

        public string Extension { get; set; }

        /// <summary>
        /// Name and Location keep their values in the sub-dialogs, so setting them applies those
        /// dialogs' validators.
        /// </summary>
        public string Name
        {
            get { return m_NameDialog.Value; }
            set 
            {
                m_NameDialog.Value = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public string Location
        {
            get { return m_LocationDialog.Value; }
            set 
            {
                m_LocationDialog.Value = value;
                RaisePropertyChanged(nameof(Location));
            }
        }

        public bool CreateDirectory
        {
            get { return m_CreateDirectory; }
            set 
            {
                DoPropertyChange(ref m_CreateDirectory, nameof(CreateDirectory), value);
                UpdateResult();
            }
        }

        public string DefaultImplementationLanguage
        {
            get { return m_DefaultImplementationLanguage; }
            set
            {
                DoPropertyChange(ref m_DefaultImplementationLanguage, nameof(DefaultImplementationLanguage), value);
                UpdateResult();
            }
        }

        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
        }

        public string WarningMessage
        {
            get { return m_WarningMessage; }
            set { ChangeProperty(ref m_WarningMessage, value); }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set 
            {
                DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
                // Prompts WPF to re-query CanExecute on commands, so controls that depend on the
                // error state refresh.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        protected override void OnChildPropertyChanged(IDialogLogic sender, PropertyChangedEventArgs e)
        {
            UpdateResult();
        }

        /// <summary>
        /// The order is location, then name, then path resolution, then an existing-file check.
        /// Only the first failure is reported, and each failure returns with HasResult still false.
        /// </summary>
        protected virtual void UpdateResult()
        {
            // Cleared first so an early return never leaves an earlier valid Result marked as
            // available.
            HasResult = false;
            WarningMessage = string.Empty;

            // Validate...
            if (!m_LocationDialog.HasResult)
            {
                ErrorMessage = m_LocationDialog.ErrorMessage;
                HintMessage = m_LocationDialog.Hint;
                return;
            }
            if (!m_NameDialog.HasResult)
            {
                ErrorMessage = m_NameDialog.ErrorMessage;
                HintMessage = m_NameDialog.Hint;
                return;
            }

            // Example: Location "C:\Work", Name "Pump" and Extension "spr" give
            // "C:\Work\Pump\Pump.spr" with CreateDirectory on, and "C:\Work\Pump.spr" with it off.
            var locationForFile = CreateDirectory
                ? Path.Combine(Location, Name, Name + "." + Extension)
                : Path.Combine(Location, Name + "." + Extension);
            var searchLocation = string.Empty;
            try
            {
                // GetFullPath throws on a malformed path. Any exception from it or from the helper
                // calls is reported as an invalid location.
                searchLocation = Path.GetFullPath(locationForFile);
                // create full file qualified path
                // remove the extended prefix from the path for the resulting path
                searchLocation = FilePathHelpers.WithoutExtendedPrefix(searchLocation);
                FilePathHelpers.FixPath(ref searchLocation);
            }
            catch (Exception)
            {
                ErrorMessage = SH.Format(GT._("Location {0} is invalid."), locationForFile);
                HintMessage = string.Empty;
                return;
            }
                
            // Only an existing file blocks creation. An existing folder at the project directory
            // path is accepted.
            if (File.Exists(searchLocation))
            {
                ErrorMessage = SH.Format(GT._("Location {0} is already used."), searchLocation);
                HintMessage = null;
                return;
            }

            ErrorMessage = null;
            // A resolved path of 260 characters or more only produces a warning. The result is
            // still built and HasResult still becomes true.
            if (searchLocation.Length > 259)
            {
                WarningMessage = GT._("Consider reducing the length of the path, paths over 260 characters may not work well with the system");
            }

            // When no implementation language has been chosen, "ST" is used. ProjectKind is always
            // Executable.
            Result = new ProjectCreationInfo
            {
                Name = Name,                
                Path = searchLocation,
                ProjectKind = ProjectKind.Executable,
                DefaultImplementationLanguage = DefaultImplementationLanguage ?? "ST"
            };
            // On success, the hint shows the caption followed by the full resolved path.
            HintMessage = string.Concat(Caption, " ", GT._("location:"), " ", searchLocation);
            HasResult = true;
        }

        /// <summary>
        /// Opens the same folder browser as the Browse command, starting at the current Location,
        /// and stores the selected folder back into Location.
        /// </summary>
        private void BrowseLocation(object p)
        {
            this.ShowCommonDialog(new FolderBrowserDialog
            { 
                Title = Caption + " " + GT._("location"), 
                FolderPath = Location 
            }, 
            result =>
            {
                Location = result.FolderPath;
            });
        }
    }
}
