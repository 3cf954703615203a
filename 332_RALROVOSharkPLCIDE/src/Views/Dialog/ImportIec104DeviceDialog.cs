/*
 * Collects the settings for importing an IEC 104 device from a file: input path, default module
 * and import mode. The last chosen module name and import mode are kept in static fields, so a new
 * dialog preselects them when they are still offered. Every change of InputPath reruns
 * UpdateResult. UpdateResult offers a result only when the file opens and ImportIec104DeviceTask
 * detects a column separator in it; otherwise it sets an error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using Microsoft.Win32;


namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// The dialog edits a single instance of this directly through its properties.
    /// </summary>
    public class ImportIec104DeviceDialogResult
    {
        public string                   InputPath         { get; set; }
        public string                   DefaultModuleName { get; set; }
        public Iec104DeviceImportMode   ImportMode        { get; set; }
    }


    public class ImportIec104DeviceDialog : DialogLogicBase<ImportIec104DeviceDialogResult>, ILocallyCommandable
    {
        /// <summary>
        /// Static, so these survive across dialog instances and seed the next dialog's defaults.
        /// </summary>
        private static string                   m_LastModuleName;
        private static Iec104DeviceImportMode   m_LastImportMode;

        /// <summary>
        /// This same instance is published as Result when valid, so later edits to module or mode
        /// also change the published result.
        /// </summary>
        private               ImportIec104DeviceDialogResult    m_Result;
        private               DummyObservable<string>           m_ModuleNames;
        private               DummyObservable<Iec104DeviceImportMode>    m_ImportModes;
        private               string                            m_ErrorMessage;
        private               string                            m_HintMessage;

        public string InputPath
        {
            get { return m_Result.InputPath; }
            set
            {
                m_Result.InputPath = value;
                RaisePropertyChanged(nameof(InputPath));
            }
        }

        public string DefaultModuleName
        {
            get { return m_Result.DefaultModuleName; }
            set
            {
                m_Result.DefaultModuleName = value;
                m_LastModuleName = value;
                RaisePropertyChanged(nameof(DefaultModuleName));
            }
        }

        public Iec104DeviceImportMode ImportMode
        {
            get { return m_Result.ImportMode; }
            // Unlike the other setters, this raises no property change.
            set
            {
                m_Result.ImportMode = value;
                m_LastImportMode = value;
            }
        }

        public DummyObservable<string>  ModuleNames     => m_ModuleNames;
        public DummyObservable<Iec104DeviceImportMode>   ImportModes    => m_ImportModes;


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


        public ImportIec104DeviceDialog(string defaultPath, string[] moduleNames)
        {
            m_ModuleNames           = DummyObservable<string>.Create(moduleNames);
            m_ImportModes = DummyObservable<Iec104DeviceImportMode>.Create(Enum.GetValues(typeof(Iec104DeviceImportMode)).Cast<Iec104DeviceImportMode>().ToArray());

            var result              = new ImportIec104DeviceDialogResult();
            result.InputPath        = defaultPath;
            // The remembered module is matched case-insensitively. For example, names ["Main",
            // "Io"] with remembered "main" give "Main"; no match gives the first name; an empty
            // array gives an empty string.
            result.DefaultModuleName = moduleNames.FirstOrDefault(name => string.Equals(name, m_LastModuleName, StringComparison.InvariantCultureIgnoreCase)) ??
                                       moduleNames.FirstOrDefault() ??
                                       string.Empty;
            // Falls back to the first offered mode when the remembered value is not one of the
            // enum's defined values.
            result.ImportMode = ImportModes.Contains(m_LastImportMode)
                ? m_LastImportMode
                : ImportModes.FirstOrDefault();

            m_Result = result;
            // The constructor fills the result directly rather than through the property setters,
            // so no property change fires; validation is run explicitly instead.
            UpdateResult();

            CommandList.AddRange(
                new RoutedCommandModel<object>(BaseCommands.Ok, param =>
                {
                    // An Ok parameter of the mode type overrides the mode. It writes the field
                    // directly, so m_LastImportMode is left unchanged.
                    if (param is Iec104DeviceImportMode s)
                    {
                        m_Result.ImportMode = s;
                    }
                }, p => { return true; }),

                new RoutedCommandModel<object>(Iec104DeviceImportDialogCommands.SelectPath, async param =>
                {
                    OpenFileDialog OpenFileDialog = new OpenFileDialog()
                    {
                        Title           = GT._("Import device"),
                        DefaultExt      = "csv",
                        Filter          = GT._("Comma separated values file|*.csv|All Files|*.*")
                    };
                    // Starts the file picker at the current path only when that path yields valid
                    // file info.
                    if (ExportItemDialog.TryGetFileInfo(InputPath, out FileInfo fileInfo))
                    {
                        OpenFileDialog.InitialDirectory = fileInfo.DirectoryName.GetUserFriendlyPath();
                        OpenFileDialog.FileName = fileInfo.Name;
                    }

                    var modalResult = await OpenFileDialog.ShowAsync();
                    if (modalResult.HasValue)
                    {
                        // Setting InputPath raises its change, which reruns UpdateResult through
                        // OnPropertyChanged.
                        InputPath = modalResult.Value.FileName;
                    }
                }, p => { return true; }));
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(InputPath))
            {
                UpdateResult();
            }
        }

        private void UpdateResult()
        {
            // Everything is cleared first, so a failed check never leaves a stale result or
            // message from a previous path.
            HasResult = false;
            Result = null;
            HintMessage = null;
            ErrorMessage = null;

            if (!ExportItemDialog.TryGetFileInfo(InputPath, out FileInfo fileInfo))
            {
                ErrorMessage = GT._("Invalid path '{0}' for input file").Format(InputPath);
                return;
            }

            bool hintMessageSet = false;
            // Any exception while opening or reading the file is swallowed and ends in the generic
            // error message below.
            try
            {
                using (FileStream sourceStream = fileInfo.OpenRead())
                using (StreamReader reader = new StreamReader(sourceStream))
                {
                    var elements = new List<string>();
                    char columnSeparator;
                    // Only success matters here; the detected separator and the collected elements
                    // are discarded. hintMessageSet merely records that success, and HintMessage
                    // stays null.
                    if (ImportIec104DeviceTask.TryDetermineColumnSeparator(reader, elements, out columnSeparator))
                    {
                        hintMessageSet = true;
                    }
                }
            }
            catch
            {
                // ignored
            }

            if (hintMessageSet)
            {
                Result = m_Result;
                HasResult = true;
                return;
            }

            ErrorMessage = GT._("Unable to import from '{0}'")
                .Format(fileInfo.GetUserFriendlyPath());
        }
    }
}
