/*
 * Checks the controller on a background task as soon as the dialog is built. It logs in over SSCP
 * with the user and password stored on the controller and reads basic PLC information. It writes
 * the outcome into the shared UploadRtDialogResult: on success it fills PlcInfo, sets
 * CheckErrorCode to NoError and sets HasResult; on an SSCP error it records the code and a
 * message. UploadRtDecisionDialog later reads CheckErrorCode and PlcInfo from the same result
 * object, so it sees a successful check only once this task has finished.
 */
using System.Threading.Tasks;
using RALROVO.Drivers.SscpParser;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Drivers = RALROVO.Drivers;
using G = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Dialog check controller for SSCP Connection.
    /// </summary>
    public class UploadRtCheckControllerDialog :
        DialogLogicBase<ControllerOperationResultBase>,
        ApplicationModel.ICanClose
    {
        /// <summary>
        /// Becomes true only at the very end of the background task, whatever the outcome; it is a
        /// plain field without change notification, so bindings are not told when it flips.
        /// </summary>
        private bool m_CanClose = false;

        /// <summary>
        /// Return true if dialog can close.
        /// </summary>
        public bool CanClose
        {
            get { return m_CanClose; }
        }

        private bool m_CheckingState;

        /// <summary>
        /// Check controller state.
        /// </summary>
        public bool CheckingState
        {
            get { return m_CheckingState; }
            // Goes through DoPropertyChange so bindings see it turn true when the task starts and
            // false when it ends.
            set { DoPropertyChange (ref m_CheckingState, "CheckingState", value); }
        }

        private string m_ControllerStatus;

        /// <summary>
        /// Check controller status.
        /// </summary>
        public string ControllerStatus
        {
            get { return m_ControllerStatus; }
            set { DoPropertyChange (ref m_ControllerStatus, "ControllerStatus", value); }
        }

        private string m_ErrorMessage;

        /// <summary>
        /// Check controller error message.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange (ref m_ErrorMessage, "ErrorMessage", value); }
        }

        private string m_Hint;

        /// <summary>
        /// Check controller hint.
        /// </summary>
        public string Hint
        {
            get { return m_Hint; }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="UploadRtCheckControllerDialog"/> class.
        /// </summary>
        /// <param name="result">The <see cref="UploadRtCheckControllerDialog"/> dialog result.</param>
        public UploadRtCheckControllerDialog(UploadRtDialogResult result)
        {
            Result = result;
            // Set before the task starts and stays "Waiting" unless basic info is actually read
            // from the controller.
            ControllerStatus = G._("Waiting");

            // The token given to Task.Run only prevents the work from starting if it is already
            // cancelled; once running, the body never checks it.
            Task.Run(() =>
            {
                CheckingState = true;
                try
                {
                    var connectionGroup = ControllerProperties.ConnectionParamsGroup.Get(result.Controller);
                    
                    var user = ConnectionParametersGroup.User.Get(connectionGroup);
                    var password = ConnectionParametersGroup.Password.Get(connectionGroup);

                    byte sscpId;
                    // Logs in and returns the SSCP id through sscpId; the same id is needed for
                    // the info request and for the Logout below.
                    var conn = ConnectionParametersGroup.CreateClientAndLogin(result.Controller, out sscpId);
                    var basicInfo = conn.GetBasicInfoSimple(sscpId, -1, user, password);
                    // If no info comes back, CheckErrorCode keeps the StatusInit value set by
                    // UploadRtDialogResult and HasResult is not set.
                    if (basicInfo != null)
                    {
                        result.PlcInfo = basicInfo;
                        ControllerStatus = G._("Ok");
                        result.CheckErrorCode = ErrorCodes.NoError;
                        HasResult = true;
                    }

                    // Logout is reached only when nothing above threw.
                    conn.Logout(sscpId);
                }
                catch (SscpErrorException e)
                {
                    // Stored before choosing the message so the decision dialog can report the
                    // code even for errors without their own text.
                    result.CheckErrorCode = e.ErrorCode;
                    switch (e.ErrorCode)
                    {
                        // Only NoResponse gets a translated message; every other code is shown by
                        // its enum name.
                        case ErrorCodes.NoResponse:
                            ErrorMessage = G._("Failed to connect");
                            break;

                        default:
                            ErrorMessage = e.ErrorCode.ToString();
                            break;
                    }
                }
                catch
                {
                }
                // Runs after either catch, so the dialog always leaves the checking state and
                // becomes closable.
                CheckingState = false;
                m_CanClose = true;
            } , result.CancellationToken);
        }
    }
}
