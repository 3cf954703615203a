/*
 * Runs the address change for a SmaNet device in the background and reports the outcome. The
 * constructor copies channel, address and serial number into a separate parameter object, starts
 * SetDeviceAddressTask with it, and attaches a handler that runs when the task ends. On a fault
 * the handler sets a translated ErrorMessage from the error code. On success it copies address and
 * serial number back into the shared Result, sets Hint and sets HasResult, which stays false until
 * then.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.ExecutableImage.SmaNet;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw.SmaNet;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class SetSmaNetDeviceAddressProgressDialog : DialogLogicBase<SetSmaNetDeviceAddressResult>
    {
        /// <summary>
        /// Assigned once in the constructor and public, so the running bundle can be reached from
        /// outside the dialog.
        /// </summary>
        public TaskBundle<TaskBundleParameters, ErrorCodes> SetAddressTask { get; private set; }

        private string m_ErrorMessage = null;
        public string ErrorMessage { get { return m_ErrorMessage; } set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); } }

        private string m_Hint = null;
        public string Hint { get { return m_Hint; } set { DoPropertyChange(ref m_Hint, "Hint", value); } }

        public SetSmaNetDeviceAddressProgressDialog(SetSmaNetDeviceAddressResult result) :
            base()
        {
            Result = result;
            HasResult = false;

            // The task works on this copy, so Result keeps the entered values unless the change
            // succeeds.
            SetSmaNetDeviceAddressResult processParams = new SetSmaNetDeviceAddressResult()
            {
                Channel = result.Channel,
                Address = result.Address,
                SerialNumber = result.SerialNumber,
            };

            SetAddressTask = SetDeviceAddressTask.Bundle.Invoke(CommandContext.CurrentToken, processParams);
            SetAddressTask.AsActivity().ContinueInContextPost(tb =>
            {
                switch (tb.TaskBundle.OperationResult)
                {
                    // Canceling sets no message, no hint and no result.
                    case TaskOperationResult.Canceled:
                        break;
                    case TaskOperationResult.Faulted:
                        // Each known error code gets its own translated message; anything else
                        // falls to the default branch.
                        switch (tb.TaskBundle.Result)
                        {
                            case ErrorCodes.FailedToConnect:
                                ErrorMessage = GT._("Failed to connect to PLC. Probably incorrect IP settings.");
                                break;
                            case ErrorCodes.NotRegistered:
                                ErrorMessage = GT._("PLC is not registered on Proxy server.");
                                break;
                            case ErrorCodes.NotCommissioningMode:
                                ErrorMessage = GT._("PLC must be in Commissioning mode");
                                break;
                            case ErrorCodes.UnknownChannel:
                                ErrorMessage = GT._("Selected channel does not exist in the PLC");
                                break;
                            case ErrorCodes.UnknownDriverCommand:
                                ErrorMessage = GT._("Selected command not available for selected PLC");
                                break;
                            case ErrorCodes.DriverCommandTimeout:
                                ErrorMessage = GT._("Timeout while communication with meter");
                                break;

                            default:
                                // Codes without their own case are shown with the enum member name
                                // in the message.
                                ErrorMessage = SH.Format(GT._("Unknown error occurred ({0})."), tb.TaskBundle.Result.ToString());
                                break;
                        }
                        break;
                    case TaskOperationResult.Success:
                        // Takes the address and serial number from the copy, then sets Hint before
                        // HasResult, so both are in place when the result becomes available.
                        Result.Address = processParams.Address;
                        Result.SerialNumber = processParams.SerialNumber;
                        Hint = "Address changed";
                        HasResult = true;
                        break;
                }
            });
        }

    }
}
