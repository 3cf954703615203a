/*
 * Dialog logic for the running stage of an M-Bus meter search. The constructor starts
 * SearchForMetersTask at once, using the range and address type from the shared
 * DetectMbusMeterResult. A continuation posted back to the context then turns the outcome into
 * either a list of ExploreMbusMeterResult meters or an error text, both stored on that same
 * result. HasResult stays false until the continuation runs.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.ViewModelWizard;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.DialogViewModel;
using RALROVO.SharkPLC.IDE.Views.Status;
using System;
using RALROVO.SharkPLC.IDE.Rpc.MbusTasks;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DetectMbusMeterProgressDialog :
        DialogLogicBase<DriverCommandCommissioningResult>, RALROVO.ApplicationModel.ICanClose
    {
        private String m_ErrorMessage;
        private TaskProgressViewHelper m_TaskView;

        public String ErrorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
            set
            {
                this.DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
            }
        }
        public TaskProgressViewHelper TaskView
        {
            get
            {
                return this.m_TaskView;
            }
        }
        public TaskBundle<TaskBundleParameters, RALROVO.Drivers.SscpParser.ErrorCodes> DetectionTask { get; private set; }

        public DetectMbusMeterProgressDialog(DetectMbusMeterResult result)
        {
            m_TaskView = new TaskProgressViewHelper(100);
            this.Result = result;
            this.HasResult = false;

            // RetrieveMeterInfo is false. The search task writes the meters it finds into this
            // parameter object, which the continuation then reads.
            DetectMeterResult detectParams = new DetectMeterResult()
            {
                Endpoint = result.Endpoint,
                AddressType = result.AddressType,
                StartAddress = result.StartAddress,
                EndAddress = result.EndAddress,
                RetrieveMeterInfo = false,
            };

            DetectionTask = SearchForMetersTask.Bundle.Invoke(CommandContext.CurrentToken, detectParams);
            DetectionTask.AsActivity().ContinueInContextPost(tb =>
            {
                switch (tb.TaskBundle.OperationResult)
                {
                    // Each meter first takes over data from the shared result through Update, then
                    // gets its own addressing and identification fields from the detected entry.
                    case TaskOperationResult.Succeeded:
                        this.Result.CommandFailed = false;
                        (this.Result as DetectMbusMeterResult).Meters = detectParams.Meters
                            .Select(x =>
                            {
                                var meter = new ExploreMbusMeterResult();
                                meter.Update(this.Result);
                                meter.AddressType = result.AddressType;
                                meter.Address = x.Address;
                                meter.IdentNr = x.IdentNr;
                                meter.Manufacturer = x.Manufacturer;
                                meter.Version = x.Version;
                                meter.Medium = x.Medium;
                                return meter;
                            }).ToArray();
                        break;
                    // Failure marks the command as failed and turns the driver error code into a
                    // message text.
                    case TaskOperationResult.Failed:
                        this.Result.CommandFailed = true;
                        this.Result.ErrorStatusText = RALROVO.SharkPLC.IDE.Definitions.CommandImplCommon.GetErrorMessageDriverCommand(tb.TaskBundle.Result);
                        break;
                }
                // Set after any outcome, including outcomes that neither case handles.
                this.HasResult = true;
            });
        }

        /// <summary>
        /// Always false, reported through ICanClose.
        /// </summary>
        public bool CanClose
        {
            get
            {
                return false;
            }
        }
    }
}
