/*
 * Shows the outcome of a finished device query held in a CreateSmaNetDeviceResult. The address,
 * type, serial number and variable list are read straight from that object, and the dialog counts
 * as having a result as soon as it is built.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System.Collections.ObjectModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class CreateSmaNetDeviceFoundDialog : DialogLogicBase<CreateSmaNetDeviceResult>, ICommandable
    {
        private string m_Hint = null;
        public string Hint { get { return m_Hint; } set { DoPropertyChange(ref m_Hint, "Hint", value); } }
        private string m_ErrorMessage = null;
        public string ErrorMessage { get { return m_ErrorMessage; } set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); } }
        
        /// <summary>
        /// Widens the ushort address stored in Result to uint.
        /// </summary>
        public uint Address { get { return Result.Address; } } 
        public string DeviceType { get { return Result.DeviceType; } }
        public uint SerialNumber { get { return Result.SerialNumber; } }

        private ObservableCollection<SmaNetVariableModel> m_AvailableVariables;
        /// <summary>
        /// Copies Result.AvailableVariables into an observable collection on the first read and
        /// keeps that copy, so a later replacement of the list in Result is not seen; the list must
        /// be set before the first read.
        /// </summary>
        public ObservableCollection<SmaNetVariableModel> AvailableVariables { get { if (m_AvailableVariables == null) { m_AvailableVariables = new ObservableCollection<SmaNetVariableModel>(Result.AvailableVariables); }; return m_AvailableVariables; } }

        public CreateSmaNetDeviceFoundDialog(CreateSmaNetDeviceResult result) :
            base()
        {
            Result = result;
            UpdateResult();
        }

        private void UpdateResult()
        {
            HasResult = true;
        }
    }
}
