/*
 * Export dialog that collects two CSV target paths (registers and coils), a column separator and
 * an overwrite flag. The constructor defaults both files into the controller's nearest definition
 * stream directory with a semicolon separator. It then registers SelectPath, which opens a
 * save-file dialog for the path named by the command parameter. Each change to a path, the
 * separator or the overwrite flag reruns UpdateResult. UpdateResult clears Result, maps the
 * separator name to its character, validates both paths, and publishes the object only when every
 * check passes.
 */
using Gettext = RALROVO.Core.Gettext.GT;
using SH = RALROVO.Core.Gettext.SH;
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.IO;
using Microsoft.Win32;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ExportModbusTableDialogResult
    {
        public string CoilsPath { get; set; }
        public string RegistersPath { get; set; }

        public char Separator { get; set; }
    }

    public class ExportModbusTableDialog : DialogLogicBase<ExportModbusTableDialogResult>, ILocallyCommandable, ICommandable
    {
        #region Private members

        private string m_ErrorMessage;
        private string m_HintMessage;
        private string m_ColumnSeparatorString;
        private bool m_OverwriteExisting;

        /// <summary>
        /// Single result instance edited in place. RegistersPath and CoilsPath have no fields of
        /// their own and write straight into it, even while Result is null.
        /// </summary>
        private ExportModbusTableDialogResult m_Result;

        #endregion Private members

        #region Public properties

        public string RegistersPath
        {
            get { return m_Result.RegistersPath; }
            // The path is written into m_Result first, then the change is raised by name so
            // OnPropertyChanged can revalidate.
            set { m_Result.RegistersPath = value; RaisePropertyChanged(nameof(RegistersPath)); }
        }

        public string CoilsPath
        {
            get { return m_Result.CoilsPath; }
            set { m_Result.CoilsPath = value; RaisePropertyChanged(nameof(CoilsPath)); }
        }

        /// <summary>
        /// Holds a separator name, not the character. UpdateResult maps "tabulator", "semicolon"
        /// and "comma", and throws on any other string.
        /// </summary>
        public string ColumnSeparator
        {
            get { return m_ColumnSeparatorString; }
            set { DoPropertyChange(ref m_ColumnSeparatorString, nameof(ColumnSeparator), value); }
        }

        public bool OverwriteExisting
        {
            get { return m_OverwriteExisting; }
            set { DoPropertyChange(ref m_OverwriteExisting, nameof(OverwriteExisting), value); }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
        }

        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
        }

        #endregion Public properties

        public ExportModbusTableDialog(Item device)
        {
            m_Result = new ExportModbusTableDialogResult();
            // File names are derived from the controller's name. A controller named PLC1 gives
            // PLC1_registers.csv and PLC1_coils.csv in the stream directory.
            var controller = device.ParentsFirstOrDefault("controller");
            var streamDirectory = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(controller);
            m_Result.RegistersPath = Path.Combine(streamDirectory, $"{controller.GetName()}_registers.csv");
            m_Result.CoilsPath = Path.Combine(streamDirectory, $"{controller.GetName()}_coils.csv");
            m_Result.Separator = ';';
            // This must be one of the names in UpdateResult's switch, because UpdateResult runs on
            // the next line and throws for any other value.
            m_ColumnSeparatorString = "semicolon";
            UpdateResult();
            CommandList.AddRange(new[]
            {
                new RoutedCommandModel<object>(ModbusServerCommands.SelectPath,
                    async param =>
                    {
                        if (param == null)
                            return;
                        // The window title is chosen by a case-insensitive match on the
                        // parameter's text. The path chosen below uses object.Equals, so any
                        // parameter other than the exact string "RegistersPath" edits CoilsPath.
                        var action = String.Equals(param.ToString(), nameof(RegistersPath), StringComparison.InvariantCultureIgnoreCase) ?
                            Gettext._("Export Registers") : Gettext._("Export Coils");

                        var saveFileDialog = new SaveFileDialog
                        {
                            Title = action,
                            DefaultExt = "csv",
                            Filter = Gettext._("Comma separated values file|*.csv|All Files|*.*")
                        };
                        var currentPath = object.Equals(param, nameof(RegistersPath)) ? RegistersPath : CoilsPath;
                        FileInfo fileInfo;
                        // When the current path parses, the dialog opens in that file's directory
                        // with its name preselected. Otherwise it uses the dialog's own defaults.
                        if (ExportItemDialog.TryGetFileInfo(currentPath, out fileInfo))
                        {
                            saveFileDialog.InitialDirectory = FilePathHelpers.WithoutExtendedPrefix(fileInfo.DirectoryName);
                            saveFileDialog.FileName = fileInfo.Name;
                        }
                        var selected = await saveFileDialog.ShowAsync();
                        // A cancelled dialog yields no value, so the path is left unchanged.
                        if (selected.HasValue)
                        {
                            if (object.Equals(param, nameof(RegistersPath)))
                            {
                                RegistersPath = selected.Value.FileName;
                            }
                            else
                            {
                                CoilsPath = selected.Value.FileName;
                            }
                        }
                    },
                    p => true)
            });
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(RegistersPath) || propertyName == nameof(CoilsPath) ||
                propertyName == nameof(ColumnSeparator) || propertyName == nameof(OverwriteExisting))
            {
                UpdateResult();
            }
        }

        private void UpdateResult()
        {
            // Everything is reset first, so any early return below leaves Result null, HasResult
            // false and only the newest message.
            HasResult = false;
            Result = null;
            HintMessage = null;
            ErrorMessage = null;
            switch (m_ColumnSeparatorString)
            {
                case "tabulator":
                    m_Result.Separator = '\t';
                    break;
                case "semicolon":
                    m_Result.Separator = ';';
                    break;
                case "comma":
                    m_Result.Separator = ',';
                    break;
                default:
                    // An unknown separator name is an exception, not a validation message shown to
                    // the user.
                    throw new Exception($"Unknown separator {m_ColumnSeparatorString}");
            }

            FileInfo registerFileInfo;
            // Path parsing is checked registers-first and stops at the first bad path, so only one
            // invalid-path message appears at a time.
            if (!ExportItemDialog.TryGetFileInfo(RegistersPath, out registerFileInfo))
            {
                ErrorMessage = SH.Format(Gettext._("Invalid path '{0}' for Registers file"), RegistersPath);
                return;
            }
            FileInfo coilsFileInfo;
            if (!ExportItemDialog.TryGetFileInfo(CoilsPath, out coilsFileInfo))
            {
                ErrorMessage = SH.Format(Gettext._("Invalid path '{0}' for Coils file"), CoilsPath);
                return;
            }
            // Rejects both exports aimed at the same full path, since one file would overwrite the
            // other.
            if (coilsFileInfo.FullName == registerFileInfo.FullName)
            {
                ErrorMessage = Gettext._("Save path for Coils shouldn't be same as for Registers");
                return;
            }

            // Existing files block the export unless OverwriteExisting is set. When both exist,
            // the coils message and the registers message are joined by a newline.
            if ((coilsFileInfo.Exists || registerFileInfo.Exists) && !OverwriteExisting)
            {
                if (coilsFileInfo.Exists)
                {
                    ErrorMessage = SH.Format(Gettext._("File is already present on path '{0}' for Coils"),
                        FilePathHelpers.GetUserFriendlyPath(coilsFileInfo));
                }
                if (registerFileInfo.Exists)
                {
                    if (ErrorMessage != null)
                    {
                        ErrorMessage += Environment.NewLine;
                    }
                    else
                    {
                        // The message starts as an empty string so the append below works when no
                        // coils message was set.
                        ErrorMessage = String.Empty;
                    }

                    ErrorMessage += SH.Format(Gettext._("File is already present on path '{0}' for Registers"),
                      FilePathHelpers.GetUserFriendlyPath(registerFileInfo));
                }
                return;
            }
            // Runs only after the existence check, so ErrorMessage is null on entry. Appending the
            // coils text to null simply yields that text.
            if (registerFileInfo.Directory == null || !registerFileInfo.Directory.Exists || coilsFileInfo.Directory == null || !coilsFileInfo.Directory.Exists)
            {
                if (coilsFileInfo.Directory == null || !coilsFileInfo.Directory.Exists)
                {
                    ErrorMessage += SH.Format(Gettext._("Invalid path '{0}' for Coils file"),
                        FilePathHelpers.GetUserFriendlyPath(coilsFileInfo));
                }
                if (registerFileInfo.Directory == null || !registerFileInfo.Directory.Exists)
                {
                    if (ErrorMessage != null)
                    {
                        ErrorMessage += Environment.NewLine;
                    }
                    else
                    {
                        ErrorMessage = String.Empty;
                    }
                    ErrorMessage += SH.Format(Gettext._("Invalid path '{0}' for Registers file"),
                        FilePathHelpers.GetUserFriendlyPath(registerFileInfo));
                }

                return;
            }
            // Publishes the same m_Result instance the path properties edit, not a copy.
            Result = m_Result;
            HasResult = true;
        }
    }
}
