/*
 * Runs the exploration of one MBUS meter and reports progress while it runs. The constructor
 * starts the explore task with the address data from the given ExploreMbusMeterResult and keeps
 * HasResult false. A continuation posted back to the calling context copies the task's output or
 * error into that same result and then sets HasResult true. CanClose always returns false.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Status;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ExploreMbusMeterProgressDialog : DialogLogicBase<DriverCommandCommissioningResult>, ApplicationModel.ICanClose
    {
        /// <summary>
        /// Dialog handling the MBUS meter exploring.
        /// Contains the logic required to output the exploring progress.
        /// </summary>
        /// <param name="result">Result of the MBUS meter exploring.</param>
        public ExploreMbusMeterProgressDialog(ExploreMbusMeterResult result, bool ignoreError)
        {
            m_TaskView = new TaskProgressViewHelper(100);

            this.Result = result;
            // HasResult stays false until the continuation runs, whether the outcome is success,
            // error or anything else.
            HasResult = false;

            //--> Create the exploring task
            var processParams = new ExploreMeterResult { Endpoint = result.Endpoint, AddressType = result.AddressType, Address = result.Address, IdentNr = result.IdentNr, };
            // processParams is both the task's input and the object read back on success, so the
            // continuation closes over that same instance.
            DetectionTask = ExploreMeterTask.Bundle.Invoke(CommandContext.CurrentToken, processParams);
            DetectionTask.AsActivity().ContinueInContextPost(tb =>
                {
                    var tbb = tb.TaskBundle;
                    // A null OperationResult, or any value other than Success and Error, leaves
                    // Result untouched apart from HasResult.
                    if (tbb.OperationResult != null)
                    {
                        switch ((TaskOperationResult) tbb.OperationResult)
                        {
                            case TaskOperationResult.Success:
                                {
                                    // On success, CommandFailed is cleared and the identification
                                    // fields and variable list are copied from processParams into
                                    // the dialog's result.
                                    Result.CommandFailed = false;
                                    var res = Result as ExploreMbusMeterResult;
                                    res.IdentNr = processParams.IdentNr;
                                    res.Manufacturer = processParams.Manufacturer;
                                    res.Medium = processParams.Medium;
                                    res.Version = processParams.Version;
                                    res.AvailableVariables = processParams.Variables;
                                    res.ManufacturerString = processParams.ManufacturerString;
                                    res.ModelString = processParams.ModelString;
                                    res.VersionString = processParams.VersionString;
                                }
                                break;
                            case TaskOperationResult.Error:
                                {
                                    // With ignoreError the command is not marked as failed, but
                                    // the error status text is still filled in.
                                    if (!ignoreError) { Result.CommandFailed = true; }

                                    Result.ErrorStatusText = CommandImplCommon.GetErrorMessageDriverCommand(tbb.Result);
                                }
                                break;
                        }
                    }

                    HasResult = true;
                });//<-- Create the exploring task
        }
        #region Internal State
        string m_ErrorMessage;

        #endregion

        #region Outputs

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { this.DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); }
        }

        #endregion

        #region ICanClose interface

        public Boolean CanClose
        {
            get { return false; }
        }

        #endregion

        public TaskProgressViewHelper TaskView
        {
            get { return m_TaskView; }
        }

        /// <summary>
        /// Exposes the running task bundle, which is assigned once in the constructor.
        /// </summary>
        public TaskBundle<TaskBundleParameters, ErrorCodes> DetectionTask { get; private set; }
        readonly TaskProgressViewHelper m_TaskView;
    }
}
