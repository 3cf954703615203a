/*
 * Runs the device query for a new SmaNet device in the background and fills the shared
 * CreateSmaNetDeviceResult only when it succeeds. The constructor copies the entered channel,
 * address, serial number and type into a separate parameter object, starts ProcessDeviceTask with
 * it, and attaches a handler that runs when the task ends. That handler either turns a fault code
 * into a translated ErrorMessage or copies the values the task wrote back into Result and sets
 * HasResult. Until then HasResult stays false.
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
    public class CreateSmaNetDeviceProgressDialog : DialogLogicBase<CreateSmaNetDeviceResult>
    {
        /// <summary>
        /// Assigned once in the constructor and public, so the running bundle can be reached from
        /// outside the dialog.
        /// </summary>
        public TaskBundle<TaskBundleParameters, ErrorCodes> ProcessTask { get; private set; }

        private string m_ErrorMessage = null;
        public string ErrorMessage { get { return m_ErrorMessage; } set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); } }

        public CreateSmaNetDeviceProgressDialog(CreateSmaNetDeviceResult result) :
            base()
        {
            Result = result;
            HasResult = false;
            // The task works on this copy rather than on Result, so a failed or canceled run
            // leaves the values in Result as they were entered.
            CreateSmaNetDeviceResult processParams = new CreateSmaNetDeviceResult()
            {
                ItemChannel = result.ItemChannel,
                Address = result.Address,
                SerialNumber = result.SerialNumber,
                DeviceType = result.DeviceType
            };

            ProcessTask = ProcessDeviceTask.Bundle.Invoke(CommandContext.CurrentToken, processParams);
            ProcessTask.AsActivity().ContinueInContextPost(tb =>
            {    
                // Canceled leaves both ErrorMessage and HasResult untouched, so the dialog ends
                // with neither a result nor a message.
                switch (tb.TaskBundle.OperationResult)
                {
                    case TaskOperationResult.Canceled:
                        break;
                    case TaskOperationResult.Faulted:
                        // Each known error code gets its own translated message; any other code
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
                                // Codes without their own case are shown with their enum member
                                // name inside the translated text.
                                ErrorMessage = SH.Format(GT._("Unknown error occurred ({0})."), tb.TaskBundle.Result.ToString());
                                break;
                        }
                        break;
                    case TaskOperationResult.Success:
                        // Reads back the fields the task filled in on the copy, including the
                        // variable list, before HasResult is raised, so anything reacting to it
                        // sees complete values.
                        Result.Address = processParams.Address;
                        Result.SerialNumber = processParams.SerialNumber;
                        Result.DeviceType = processParams.DeviceType;
                        Result.AvailableVariables = processParams.AvailableVariables;
                        HasResult = true;
                        break;
                }
            });
        }
    }
}
