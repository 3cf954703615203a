/*
 * Dialog for the Modbus address range to scan. The constructor loads StartAddress and EndAddress
 * from the detection result. Each later change to either value reruns UpdateResult, which checks
 * the pair and writes valid values back into the result.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using Gettext = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DetectModbusModulesRangeDialog : DialogLogicBase<DriverCommandCommissioningResult>, ICanClose
    {
        private byte m_StartAddress;
        private byte m_EndAddress;
        private string m_ErrorMessage;

        public byte StartAddress
        {
            get { return m_StartAddress; }
            set { DoPropertyChange(ref m_StartAddress, nameof(StartAddress), value); }
        }

        public byte EndAddress
        {
            get { return m_EndAddress; }
            set { DoPropertyChange(ref m_EndAddress, nameof(EndAddress), value); }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
        }

        public DetectModbusModulesRangeDialog(DetectModbusModulesResult result)
        {
            Result = result;

            StartAddress = result.StartAddress;
            EndAddress = result.EndAddress;
        }
        /// <summary>
        /// Only the two address properties trigger validation. Changes to ErrorMessage or HasResult
        /// do not.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(StartAddress) || propertyName == nameof(EndAddress))
            {
                UpdateResult();
            }
        }

        private void UpdateResult()
        {
            // The reset comes first, so a failed check leaves HasResult false and no stale message
            // survives a correction.
            HasResult = false;
            ErrorMessage = null;

            // An equal start and end passes and scans one address. For example, start 10 and end 5
            // shows the error, while 5 and 5 is accepted.
            if (StartAddress > EndAddress)
            {
                ErrorMessage = Gettext._("End Address value has to be grater than Start Address");
                return;
            }

            // The result object is updated only for a valid pair. After an invalid edit it keeps
            // the last valid range.
            HasResult = true;
            ((DetectModbusModulesResult)Result).StartAddress = StartAddress;
            ((DetectModbusModulesResult)Result).EndAddress = EndAddress;
        }
        public bool CanClose
        {
            get
            {
                return false;
            }
        }
    }
}
