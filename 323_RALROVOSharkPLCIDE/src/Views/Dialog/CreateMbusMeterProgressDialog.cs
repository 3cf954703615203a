/*
 * Runs the meter-reading task for the address entered earlier and turns its outcome into the
 * shared CreateMbusMeterResult. The constructor builds the task request from the result, invokes
 * ProcessMeterTask.Bundle and attaches a continuation through ContinueInContextPost. On success
 * the continuation copies the meter's identification data and variables into the result; on
 * failure it sets an error text. HasResult stays false while the task runs and becomes true when
 * the continuation finishes.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class CreateMbusMeterProgressDialog : DialogLogicBase<DriverCommandCommissioningResult>
    {
        private string m_ErrorMessage;

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); }
        }

        public TaskBundle<TaskBundleParameters,int> DetectionTask { get; private set; }

        public CreateMbusMeterProgressDialog(CreateMbusMeterResult result)
        {
            {
                Result = result;
                HasResult = false;
                // Address widens from byte to int here; for primary addressing the task sends only
                // its low byte.
                var processParams = new ProcessMeterResult
                                        {
                                            Channel     = result.ItemChannel,
                                            AddressType = result.AddressType,
                                            Address     = result.Address,
                                            IdentNr     = result.IdentNr
                                        };
                ProcessMeterTask.Bundle.Invoke(CommandContext.CurrentToken, processParams)
                                   .AsActivity()
                                   .ContinueInContextPost(tb =>
                                                              {
                                                                  // An operation result other than Success or Failed
                                                                  // matches neither case, leaving CommandFailed and
                                                                  // the meter fields untouched, while HasResult still
                                                                  // becomes true below.
                                                                  switch (tb.TaskBundle.OperationResult)
                                                                  {
                                                                      case TaskOperationResult.Success:
                                                                          Result.CommandFailed = false;

                                                                          var mbusResult = Result as CreateMbusMeterResult;
                                                                          // Values are read back from processParams, the
                                                                          // request object handed to the task, which
                                                                          // ProcessMeter fills in. IdentNr is refreshed
                                                                          // because the task overwrites it with the number the
                                                                          // meter reports.
                                                                          mbusResult.IdentNr = processParams.IdentNr;
                                                                          mbusResult.Manufacturer = processParams.Manufacturer;
                                                                          mbusResult.Medium = processParams.Medium;
                                                                          mbusResult.Version = processParams.Version;
                                                                          mbusResult.AvailableVariables = processParams.Variables;
                                                                          break;
                                                                      case TaskOperationResult.Failed:
                                                                          Result.CommandFailed = true;
                                                                          // The task's ErrorCodes value is turned into a
                                                                          // message for the failed command.
                                                                          Result.ErrorStatusText = CommandImplCommon.GetErrorMessageDriverCommand(tb.TaskBundle.Result);
                                                                          break;
                                                                  }

                                                                  HasResult = true;
                                                              });
            }
        }
    }
}
