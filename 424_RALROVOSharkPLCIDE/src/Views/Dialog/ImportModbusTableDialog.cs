using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Modbus.TableImportExport;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Describes result of dialog for importing CSV tables
    /// </summary>
    public class ImportModbusTableDialogResult
    {
        /// <summary>Input file path</summary>
        public string InputPath { get; set; }

        /// <summary>CSV separator character</summary>
        public char Separator { get; set; }

        /// <summary>Import target (target module for registers, slave address for device I/O) </summary>
        public TableTarget Target { get; set; } = TableTarget.Registers;

        /// <summary>Default module name, if not specified in register definitions</summary>
        public string DefaultModuleName { get; set; }

        /// <summary>Import mode</summary>
        public DeviceImportMode ImportMode { get; set; }
    }

    /// <summary>
    /// Dialog for selecting a file and settings for importing CSV data into a Modbus device
    /// </summary>
    public class ImportModbusTableDialog : DialogLogicBase<ImportModbusTableDialogResult>, ILocallyCommandable
    {
        /// <summary>Last selected module name</summary>
        private static string s_LastModuleName;

        /// <summary>Last selected import mode</summary>
        private static DeviceImportMode s_LastImportMode;

        /// <summary>Dialog result</summary>
        private readonly ImportModbusTableDialogResult m_Result;

        /// <summary>Module names</summary>
        private readonly DummyObservable<string> m_ModuleNames;

        /// <summary>Import modes</summary>
        private readonly DummyObservable<DeviceImportMode> m_ImportModes;

        /// <summary>Error message (e.g. for invalid input path) </summary>
        private string m_ErrorMessage;
        /// <summary>Additional hints concerning import settings</summary>

        private string m_HintMessage;

        /// <summary>
        /// Available import targets
        /// </summary>
        public Array AvailableTargets { get; }

        /// <summary> Selected import target </summary>
        public TableTarget SelectedTarget {
            get => m_Result.Target;
            set {
                m_Result.Target = value;
                RaisePropertyChanged(nameof(SelectedTarget));
            }
        }

        /// <summary> 
        /// Selected input path
        /// </summary>
        public string InputPath
        {
            get => m_Result.InputPath;
            set
            {
                m_Result.InputPath = value;
                RaisePropertyChanged(nameof(InputPath));
            }
        }

        /// <summary>
        /// Selected default module
        /// </summary>
        public string DefaultModuleName
        {
            get => m_Result.DefaultModuleName;
            set
            {
                m_Result.DefaultModuleName = value;
                // Remembered in a static field so the next dialog instance preselects the same
                // module, matched case-insensitively against the new module list.
                s_LastModuleName = value;
                RaisePropertyChanged(nameof(DefaultModuleName));
            }
        }

        /// <summary>
        /// Import into existing module (add register and aliases) or create new module
        /// </summary>
        public DeviceImportMode ImportMode
        {
            get => m_Result.ImportMode;
            set
            {
                m_Result.ImportMode = value;
                // No change notification is raised here, unlike the other setters; the value is
                // also remembered statically for the next dialog instance.
                s_LastImportMode = value;
            }
        }

        /// <summary>
        /// Possible module names
        /// </summary>
        public DummyObservable<string> ModuleNames => m_ModuleNames;

        /// <summary>
        /// Available import modes
        /// </summary>
        public DummyObservable<DeviceImportMode> ImportModes => m_ImportModes;

        /// <summary>
        /// Error message (e.g. for invalid input path)
        /// </summary>
        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
        }

        /// <summary>
        /// Additional hints concerning import settings
        /// </summary>
        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="defaultPath">Default path for import</param>
        /// <param name="moduleNames">Possible module names</param>
        public ImportModbusTableDialog(string defaultPath, string[] moduleNames)
        {
            AvailableTargets = Enum.GetValues(typeof(TableTarget)).Cast<TableTarget>().ToArray();

            m_ModuleNames = DummyObservable<string>.Create(moduleNames);
            m_ImportModes = DummyObservable<DeviceImportMode>.Create(Enum.GetValues(typeof(DeviceImportMode)).Cast<DeviceImportMode>().ToArray());

            // The module falls back from the remembered name to the first listed name to an empty
            // string, so a null or empty module list still yields a non-null name.
            m_Result = new ImportModbusTableDialogResult
            {
                InputPath = defaultPath,
                DefaultModuleName = Array.Find(moduleNames, name => String.Equals(name, s_LastModuleName, StringComparison.InvariantCultureIgnoreCase))
                                     ?? moduleNames?.FirstOrDefault() ?? String.Empty,
                ImportMode = ImportModes.Contains(s_LastImportMode) ? s_LastImportMode : ImportModes.FirstOrDefault()
            };
          
            // Validates the default path up front so a bad or empty default path shows an error
            // before the user touches anything.
            UpdateResult();

            // Commands
            CommandList.AddRange(new System.Windows.Input.ICommand[]
            {
                new RoutedCommandModel<DeviceImportMode?>(BaseCommands.Ok, (modeObj) =>
                {
                    // The OK command may carry a mode parameter; without one the currently
                    // selected mode is kept.
                    if (modeObj != null)
                        ImportMode = modeObj.Value;
                }, _ => true),
                new RoutedCommandModel<object>(ImportModbusTableDialogCommands.SelectPath, async _ =>
                {
                    var dialog = new OpenFileDialog
                    {
                        Title = GT._("Import device"),
                        DefaultExt = "csv",
                        Filter = GT._("Comma separated values file|*.csv|All Files|*.*"),
                    };

                    // Only a path that parses as a file seeds the picker's folder and name;
                    // otherwise the picker opens with its own defaults.
                    if (ExportItemDialog.TryGetFileInfo(InputPath, out var fileInfo))
                    {
                        dialog.InitialDirectory = fileInfo.DirectoryName.WithoutExtendedPrefix();
                        dialog.FileName = fileInfo.Name;
                    }

                    var result = await dialog.ShowAsync();
                    // A cancelled picker leaves the previous path untouched.
                    if (result.HasValue)
                        InputPath = result.Value.FileName;      
                }, _ => true)
            });
        }

        /// <summary>
        /// Handle property changes
        /// </summary>
        /// <param name="propertyName">Property name</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                // Only a path change revalidates; target, module and mode edit the shared result
                // object directly, so they need no revalidation.
                case nameof(InputPath):
                    UpdateResult();
                    break;
            }
        }
        
        /// <summary>
        /// Update dialog result
        /// </summary>
        private void UpdateResult()
        {
            // Clears the result first so that a failed check leaves the dialog without a result
            // and OK cannot return a stale one.
            HasResult = false;
            Result = null;
            HintMessage = null;
            ErrorMessage = null;

            if (!ExportItemDialog.TryGetFileInfo(InputPath, out var fileInfo))
            {
                ErrorMessage = SH.Format(GT._("Invalid path '{0}' for input file"), InputPath);
                return;
            }

            // The result is the same instance the properties write into, so later edits to module
            // or mode still reach the caller.
            Result = m_Result;
            HasResult = true;
        }
    }
}
