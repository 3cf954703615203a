/*
 * Runs the SmaNet device search in the background for the options chosen earlier and, on success,
 * puts the detected devices into the shared DetectSmaNetDeviceResult. The constructor copies
 * channel, detection type, expected count and readdress flag into a separate parameter object,
 * then starts SearchForDevicesTask with it and the naming generator, and attaches a handler for
 * when the task ends. The handler either maps a fault code to a translated ErrorMessage or copies
 * the device array back and sets HasResult, which stays false until then.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DetectSmaNetDeviceProgressDialog : DialogLogicBase<DetectSmaNetDeviceResult>
    {
        public TaskBundle<TaskBundleParameters, ErrorCodes> DetectionTask { get; private set; }

        private string m_ErrorMessage = null;
        public string ErrorMessage { get { return m_ErrorMessage; } set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); } }

        /// <summary>
        /// deviceNamingGenerator is handed to the search task unchanged; the dialog itself does not
        /// use it.
        /// </summary>
        public DetectSmaNetDeviceProgressDialog(DetectSmaNetDeviceResult result, IDeviceNamingGenerator deviceNamingGenerator) :
            base()
        {
            Result = result;
            HasResult = false;

            // The task writes its findings into this copy, so Result.Devices changes only when the
            // search succeeds.
            DetectSmaNetDeviceResult detectParams = new DetectSmaNetDeviceResult()
            {
                Channel = result.Channel,
                DetectionType = result.DetectionType,
                ExpectedDeviceCount = result.ExpectedDeviceCount,
                Readdress = result.Readdress,   
            };

            DetectionTask = SearchForDevicesTask.Bundle.Invoke(CommandContext.CurrentToken, detectParams, deviceNamingGenerator);
            DetectionTask.AsActivity().ContinueInContextPost(tb =>
            {               
                switch (tb.TaskBundle.OperationResult)
                {
                    // A canceled search sets neither a message nor a result.
                    case TaskOperationResult.Canceled:
                        break;
                    case TaskOperationResult.Faulted:
                        // Each known code gets its own translated message; anything else falls to
                        // the default branch, which includes the enum member name.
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
                                ErrorMessage = SH.Format(GT._("Unknown error occurred ({0})."), tb.TaskBundle.Result.ToString());
                                break;
                        }
                        break;
                    case TaskOperationResult.Success:
                        // Only the device array is taken from the copy; the options in Result stay
                        // as entered. HasResult is raised last, so the array is in place by the
                        // time it turns true.
                        Result.Devices = detectParams.Devices;
                        HasResult = true;
                        break;
                }
            });
        }
    }
}
