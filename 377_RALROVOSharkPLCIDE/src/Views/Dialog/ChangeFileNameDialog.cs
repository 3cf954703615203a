/*
 * Dialog logic for choosing the OPC export file. It combines a file-name child and a location
 * child, each validated as non-empty and as a file or path name, with a replace flag and a Browse
 * command that picks the location in a folder browser. Child property changes and flag changes
 * rerun UpdateResult. That method walks the checks in order and either publishes Location joined
 * with Name as the result or sets the first error message. The location starts at the solution
 * document's definition stream directory.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.ExportImport.Opc.Resources;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ChangeFileNameDialog : CompoundDialogLogic<string>, ICommandable
    {
        private ValueDialog<string> m_FileNameDialog, m_LocationDialog;

        public ChangeFileNameDialog(string defaultFileName)
        {
            Caption = GT._("OPC Export file");

            m_FileNameDialog = ValueDialog<string>.Create(
                Strings.FileNameColon,
                SolutionRules.ValidateNameNotEmpty,
                SolutionRules.ValidateFileName);

            m_LocationDialog = ValueDialog<string>.Create(
                Strings.LocationColon,
                SolutionRules.ValidateNameNotEmpty,
                SolutionRules.ValidatePathName);

            // With no solution document in the lookup the location starts empty, so there is no
            // result until a location is given.
            var sln = GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<SolutionDocument>().FirstOrDefault();
            Location = sln == null ? string.Empty : ItemProperties.DefinitionStreamDirectoryProperty.Get(sln);

            // Browse opens the folder browser at the current location and writes the chosen folder
            // back into Location.
            CommandList.AddRange(new ICommand[] {
                new RoutedCommandModel<object>(BaseCommands.Browse, _ =>
                {
                    DialogLogicExtension.ShowCommonDialog(new FolderBrowserDialog {
                        Title = Caption + " " + GT._("location"), FolderPath = Location },
                        result => { Location = result.FolderPath; },
                        null);
                }, null)
            });

            // Sets HasResult and ErrorMessage once before the children are attached, so the dialog
            // starts from a defined state.
            UpdateResult();

            AttachToChild(m_FileNameDialog);
            AttachToChild(m_LocationDialog);

            ReplaceFile = false;
            Name = defaultFileName;
        }

        public string Caption
        {
            get;
            private set;
        }

        public string Name
        {
            get { return m_FileNameDialog.Value; }
            set
            {
                m_FileNameDialog.Value = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Location
        {
            get { return m_LocationDialog.Value; }
            set
            {
                m_LocationDialog.Value = value;
                RaisePropertyChanged("Location");
            }
        }

        private bool m_ReplaceFile;
        public bool ReplaceFile
        {
            get { return m_ReplaceFile; }
            set
            {
                // Toggling the flag reruns the checks, since it decides whether an existing file
                // blocks the result.
                DoPropertyChange(ref m_ReplaceFile, "ReplaceFile", value);
                UpdateResult();
            }
        }

        private string m_ErrorMessage;
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set
            {
                DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
                // Asks WPF to requery CanExecute on commands, so anything bound to the error state
                // is re-evaluated right away.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        protected override void OnChildPropertyChanged(IDialogLogic sender, PropertyChangedEventArgs e)
        {
            UpdateResult();
        }

        /// <summary>
        /// The file name and location children's results are checked before the path is combined.
        /// </summary>
        protected virtual void UpdateResult()
        {
            // HasResult is cleared first, so every early return leaves the dialog without a
            // result.
            HasResult = false;

            if (!m_FileNameDialog.HasResult)
            {
                ErrorMessage = m_FileNameDialog.ErrorMessage;
                return;
            }

            if (!m_LocationDialog.HasResult)
            {
                ErrorMessage = m_LocationDialog.ErrorMessage;
                return;
            }

            // Result is written before the existence check, so a blocked overwrite still holds the
            // combined path while HasResult is false. For example, name a.xml in C:\Exports, with
            // that file present and ReplaceFile false, yields C:\Exports\a.xml and the exists
            // message.
            Result = Path.Combine(Location, Name);

            if (File.Exists(Result) && !ReplaceFile)
            {
                ErrorMessage = GT._("A file with the given name already exists.");
                return;
            }

            ErrorMessage = null;
            HasResult = true;
        }
    }
}
