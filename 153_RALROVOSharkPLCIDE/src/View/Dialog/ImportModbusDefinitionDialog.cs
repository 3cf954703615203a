/*
 * Backs the Modbus import dialog, where the user picks a CSV file, delimiter, encoding, group size
 * and merge option, and keeps an ImportDeviceDefinitionParams result in step with those choices.
 * Each of the five settings raises a change notification from its setter. A PropertyChanged
 * listener then reruns UpdateResult, which checks the file and rebuilds the result from scratch.
 * HasResult is true only while the file path is non-blank and names an existing file. The result
 * leaves the channel and cancellation token empty for the caller to fill.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Modbus;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Microsoft.Win32;
namespace RALROVO.SharkPLC.IDE.View.Dialog
{
    public class ImportModbusDefinitionDialog : DialogLogicBase<ImportDeviceDefinitionParams>, ICommandable
    {
        private CsvDelimiter m_Delimiter;
        private string m_ImportFile = null;
        /// <summary>
        /// Defaults shown when the dialog opens: groups of up to 32 elements, merging enabled and
        /// ASCII encoding.
        /// </summary>
        private int m_MaxElementsInGroup = 32;
        private bool m_MergeOverEmptySpace = true;
        private string m_SelectedEncoding = "ASCII";

        public CsvDelimiter Delimiter
        {
            get { return m_Delimiter; }
            set { m_Delimiter = value; RaisePropertyChanged("Delimiter"); }
        }

        public string ImportFile
        {
            get { return m_ImportFile; }
            set { m_ImportFile = value; RaisePropertyChanged("ImportFile"); }
        }

        public int MaxElementsInGroup
        {
            get { return m_MaxElementsInGroup; }
            set { m_MaxElementsInGroup = value; RaisePropertyChanged("MaxElementsInGroup"); }
        }

        public bool MergeOverEmptySpace
        {
            get { return m_MergeOverEmptySpace; }
            set { m_MergeOverEmptySpace = value; RaisePropertyChanged("MergeOverEmptySpace"); }
        }

        /// <summary>
        /// These strings are the exact values UpdateResult compares against, so any new entry also
        /// needs a branch there.
        /// </summary>
        public string[] AvailableEncodings
        {
            get
            {
                return new string[] { "ASCII", "Win-1250", "UTF-8" };
            }
        }

        public string SelectedEncoding
        {
            get { return m_SelectedEncoding; }
            set { m_SelectedEncoding = value; RaisePropertyChanged("SelectedEncoding"); }
        }
        #region Messages

        private string m_HintMessage = null;
        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, "HintMessage", value); }
        }

        private string m_ErrorMessage = null;
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set
            {
                DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
                // Requerying after each error change makes commands bound to the dialog
                // re-evaluate their availability against the new error state.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion

        /// <summary>
        /// Private, so instances come from Create.
        /// </summary>
        private ImportModbusDefinitionDialog()
            : base()
        {
            this.CommandList.AddRange(new ICommand[] {
				new RoutedCommandModel<object>(BaseCommands.Browse,
					parameter=>
					{
						OpenFileDialog dialog=new OpenFileDialog() {
							Title=GT._("Select Import File"),
							Filter=GT._("CSV Files (*.csv)|*.csv|All Files (*.*)|*.*"),
							Multiselect=false};
						if(dialog.ShowDialog() == true)
							{
								// The file is kept only when the command parameter is
								// "importfile", compared without regard to case; any other
								// parameter opens the dialog but discards the choice.
								if(string.Equals(parameter.ToString(),"importfile",StringComparison.InvariantCultureIgnoreCase))
									ImportFile=dialog.FileName;
							}			
					},
					parameter=>true)
			});

            this.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ImportFile"
                    || e.PropertyName == "Delimiter"
                    || e.PropertyName == "MaxElementsInGroup"
                    || e.PropertyName == "MergeOverEmptySpace"
                    || e.PropertyName == "SelectedEncoding")
                {
                    this.UpdateResult();
                }
            };

            // Runs once at the start, so the dialog opens with an error and no result until a
            // valid file is chosen.
            this.UpdateResult();
        }

        public static ImportModbusDefinitionDialog Create()
        {
            return new ImportModbusDefinitionDialog();
        }

        private void UpdateResult()
        {
            // Clearing all four first means a failed check leaves Result null and HasResult false
            // rather than a stale value.
            this.HintMessage = null;
            this.ErrorMessage = null;
            this.Result = null;
            this.HasResult = false;

            if (string.IsNullOrWhiteSpace(m_ImportFile))
            {
                // ErrorMessage is null at this point, and appending to null yields just the
                // message text.
                this.ErrorMessage += GT._("Import file is not valid.");
            }
            else
            {
                if (!(File.Exists(this.ImportFile)))
                {
                    this.ErrorMessage += SH.Format(GT._("Import file '{0}' does not exist."), this.ImportFile);
                }
            }

            if (this.ErrorMessage != null)
            {
                return;
            }

            // Starts from a semicolon and ASCII, so a delimiter or encoding that matches no branch
            // below keeps these defaults.
            this.Result = new ImportDeviceDefinitionParams(CancellationToken.None, null, m_ImportFile, Encoding.ASCII, ';');
            switch (Delimiter)
            {
                case CsvDelimiter.Comma:
                    this.Result.Delimiter = ',';
                    break;
                case CsvDelimiter.Semicolon:
                    this.Result.Delimiter = ';';
                    break;
                case CsvDelimiter.Tabulator:
                    this.Result.Delimiter = '\t';
                    break;
            }

            // "Win-1250" is mapped to the code page name "Windows-1250" that Encoding.GetEncoding
            // expects.
            if (SelectedEncoding == "ASCII")
            {
                Result.FileEncoding = Encoding.ASCII;
            }
            else if (SelectedEncoding == "Win-1250")
            {
                Result.FileEncoding = Encoding.GetEncoding("Windows-1250");
            }
            else if (SelectedEncoding == "UTF-8")
            {
                Result.FileEncoding = Encoding.UTF8;
            }

            // The group size is copied as entered; for example, the default 32 becomes a
            // MaxElementCount of 32.
            this.Result.MaxElementCount = this.MaxElementsInGroup;
            this.Result.MergeOverEmptySpace = this.MergeOverEmptySpace;

            this.HasResult = true;
        }
    }
}
