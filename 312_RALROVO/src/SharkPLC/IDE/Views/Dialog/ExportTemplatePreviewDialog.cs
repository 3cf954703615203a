/*
 * Dialog logic that collects a file name and a folder for exporting a template preview. Two child
 * ValueDialog<string> validators check the name and the location, and UpdateResult adds a check
 * for an existing .txt file unless ReplaceFile is set. The constructor fills Location from the
 * solution's definition stream directory and adds a Browse command. Child property changes and
 * ReplaceFile changes both rerun UpdateResult, which publishes an ExportTemplatePreviewResult only
 * when every check passes.
 */
using System;
using System.ComponentModel;
using RALROVO.ApplicationModel;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using Resources = RALROVO.SharkPLC.IDE.Hmi.Base.Resources.Strings;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ExportTemplatePreviewDialog
        : CompoundDialogLogic<ExportTemplatePreviewResult>, ICommandable
    {
        public string Caption { get; set; }
        /// <summary>
        /// This property reads and writes the file-name child's value; Location does the same for
        /// the location child.
        /// </summary>
        public String Name
        {
            get => m_FileNameDialog.Value;
            set
            {
                m_FileNameDialog.Value = value;
                this.RaisePropertyChanged(nameof(Name));
            }
        }
        public String Location
        {
            get => m_LocationDialog.Value;
            set
            {
                m_LocationDialog.Value = value;
                this.RaisePropertyChanged(nameof(Location));
            }
        }
        /// <summary>
        /// Set by UpdateResult to the message of the first failing check, or to null when the input
        /// is valid.
        /// </summary>
        public String ErrorMessage
        {
            get => m_ErrorMessage;
            set
            {
                m_ErrorMessage = value;
                this.RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Toggling this flag revalidates the dialog, because an existing file blocks the result
        /// only while it is false.
        /// </summary>
        public bool ReplaceFile
        {
            get => m_ReplaceFile;
            set
            {
                this.DoPropertyChange(ref m_ReplaceFile, nameof(ReplaceFile), value);
                UpdateResult();
            }
        }

        private ValueDialog<string> m_FileNameDialog;
        private ValueDialog<string> m_LocationDialog;
        private String m_ErrorMessage;
        private Boolean m_ReplaceFile;

        public ExportTemplatePreviewDialog(string defaultFileName)
        {
            Caption = GT._("Template preview export");

            m_FileNameDialog = ValueDialog<string>.Create(IDE.Hmi.Base.Resources.Strings.FileName,
                SolutionRules.ValidateNameNotEmpty, SolutionRules.ValidateFileName);

            m_LocationDialog = ValueDialog<string>.Create(IDE.Hmi.Base.Resources.Strings.LocationColon,
                SolutionRules.ValidateNameNotEmpty, SolutionRules.ValidatePathName);

            // If no SolutionDocument appears under "solution_items", Location starts as an empty
            // string.
            SolutionDocument solution = GlobalContext.LookupManager.GlobalLookup["solution_items"]
                .OfType<SolutionDocument>().FirstOrDefault();
            Location = solution != null 
                ? ItemProperties.DefinitionStreamDirectoryProperty.Get(solution)
                : String.Empty;

            // Browse shows a folder picker that starts at Location and writes the selection back
            // into Location.
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<Object>(BaseCommands.Browse, p =>
                {
                    var dialog = new FolderBrowserDialog
                    {
                        Title = Caption + " " + GT._("location"), FolderPath = Location
                    };
                    this.ShowCommonDialog(dialog,
                        result =>
                        {
                            Location = result.FolderPath;
                        },
                        null);
                })
            });
            // This early UpdateResult runs before the children are attached. Setting ReplaceFile
            // afterwards runs UpdateResult again with the children wired up.
            UpdateResult();
            AttachToChild(m_FileNameDialog);
            AttachToChild(m_LocationDialog);

            ReplaceFile = false;
            // The default name is applied last, after both children are attached.
            Name = defaultFileName;
        }

        protected override void OnChildPropertyChanged(IDialogLogic sender, PropertyChangedEventArgs e)
        {
            UpdateResult();
        }

        /// <summary>
        /// HasResult is cleared at entry, so any failed check leaves the dialog without a result.
        /// Checks run in order: name, then location, then file existence.
        /// </summary>
        protected virtual void UpdateResult()
        {
            HasResult = false;

            // The file name's validity is checked first, then the location's own validation.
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

            // Only a .txt file counts here. For example, with Name "preview" and Location
            // "D:\out", the export is blocked while D:\out\preview.txt exists and ReplaceFile is
            // false.
            if (System.IO.File.Exists(System.IO.Path.Combine(Location, Name + ".txt")) && !ReplaceFile)
            {
                ErrorMessage = GT._("A file with the given name already exists.");
                return;
            }

            // The result captures the current name, folder and overwrite flag, and HasResult is
            // set only after ErrorMessage is cleared.
            Result = new ExportTemplatePreviewResult(Name, Location, ReplaceFile);
            ErrorMessage = null;
            HasResult = true;
        }

        /// <summary>
        /// Opens the same folder picker as the Browse command and stores the selected folder in
        /// Location.
        /// </summary>
        private void OnChangeLocation(object p)
        {
            var dialog = new FolderBrowserDialog
            {
                Title = Caption + " " + GT._("location"),
                FolderPath = Location
            };
            this.ShowCommonDialog(dialog,
                result =>
                {
                    Location = result.FolderPath;
                });
        }
    }

    /// <summary>
    /// Holds the accepted file name without extension, the target folder and the overwrite flag.
    /// </summary>
    public class ExportTemplatePreviewResult
    {
        public String FileName { get; set; }
        public String Path { get; set; }
        public Boolean Overwrite { get; set; }

        public ExportTemplatePreviewResult(String fileName, String path, bool overwrite)
        {
            FileName = fileName;
            Path = path;
            Overwrite = overwrite;
        }
    }
}
