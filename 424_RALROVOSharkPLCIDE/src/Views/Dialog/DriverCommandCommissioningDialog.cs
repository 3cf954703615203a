using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;


namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// The result for DriverCommandCommissioningDialog
    /// </summary>
    public class DriverCommandCommissioningResult
    {
        private Item m_ItemController;
        /// <summary>
        /// Gets the item that the driver command will be called on
        /// </summary>
        public Item ItemController { get { return m_ItemController; } }

        private Item m_ItemChannel;
        /// <summary>
        /// Gets the item that the driver command will be called on
        /// </summary>
        public Item ItemChannel { get { return m_ItemChannel; } }

        private Item m_Endpoint;
        /// <summary>
        /// Gets or sets the item to set the endpoint on
        /// </summary>
        public Item Endpoint
        {
            get { return m_Endpoint; }
            // The channel is the parent of a device endpoint or the endpoint itself. The
            // controller is always the channel's parent. A null value throws. If the endpoint is
            // neither a device nor a channel, the previous channel and controller are kept.
            set
            {
                m_Endpoint = value;
                if (m_Endpoint.IsItem("device")) m_ItemChannel = m_Endpoint.Parent as Item;
                else if (m_Endpoint.IsItem("channel")) m_ItemChannel = m_Endpoint;
                if (ItemChannel != null) m_ItemController = ItemChannel.Parent as Item;
            }
        }

        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// If IsInCommissioningMode is false and CanBeSwitchedToCommissioningMode false
        /// then commissioning mode is not possible and will fail.
        /// </summary>
        public bool IsInCommissioningMode;

        /// <summary>
        /// If IsInCommissioningMode is false and CanBeSwitchedToCommissioningMode false
        /// then commissioning mode is not possible and will fail.
        /// </summary>
        public bool CanBeSwitchedToCommissioningMode;

        /// <summary>
        /// If the mode should be set back to current controller state when command is executed. See SSCeP specification for
        /// current state machine.
        /// </summary>
        public bool RestoreSavedState = false;

        /// <summary>
        /// The state with No data write since powerup was active when dialog was opened. See SSCeP specification for
        /// current state machine.
        /// </summary>
        public EvaluatorState SavedEvalState;

        /// <summary>
        /// The state Halt or Run was active when dialog was opened. See SSCeP specification for
        /// current state machine.
        /// </summary>
        public RunMode SavedRunMode;

        /// <summary>
        /// For driver commands [Commissioning mode] and [Return from commissioning mode]:
        /// If the command failed this will be set true
        /// </summary>
        public bool CommandFailed = false;

        /// <summary>
        /// The task that was entered as the Task result for Commissioning mode dialog.
        /// The task was added to the CommandMethodLocator system when Commissioning mode was clicked.
        /// A task in C# can be called on many places by awaiting it.
        /// </summary>
        public Func<DriverCommandCommissioningResult, Task> SimpleTask;

        /// <summary>
        /// For driver command [Return from commissioning mode]:
        /// The already existing connected SharkClient for range of network address.
        /// </summary>
        public SharkClient<byte> ClientInstance;

        /// <summary>
        /// Copies only the token, endpoint and client. Endpoint goes through its setter, so the
        /// channel and controller are derived again. Mode flags and saved states are not copied.
        /// </summary>
        public void Update(DriverCommandCommissioningResult source)
        {
            CancellationToken = source.CancellationToken;
            Endpoint = source.Endpoint;
            ClientInstance = source.ClientInstance;
        }

        public string ErrorStatusText = "";
    }

    /// <summary>
    /// Dialog used by [Controller] > [Commissioning mode]> Commissioning modeand [Return from commissioning mode]
    /// </summary>
    public class DriverCommandCommissioningDialog : DialogLogicBase<DriverCommandCommissioningResult>, ICanClose
    {
        public bool CanClose => m_CanClose;
        private bool m_CanClose;

        private string m_ErrorMessage;
        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
        }

        private bool m_CheckingState;
        public bool CheckingState
        {
            get => m_CheckingState;
            set => DoPropertyChange(ref m_CheckingState, nameof(CheckingState), value);
        }

        private string m_ControllerStatus;
        public string ControllerStatus
        {
            get => m_ControllerStatus;
            set => DoPropertyChange(ref m_ControllerStatus, nameof(ControllerStatus), value);
        }

        private ImageSource m_ControllerStatusImage;
        public ImageSource ControllerStatusImage
        {
            get => m_ControllerStatusImage;
            set => DoPropertyChange(ref m_ControllerStatusImage, nameof(ControllerStatusImage), value);
        }

        private bool m_EnableReturnToCurrentState;
        public bool EnableReturnToCurrentState
        {
            get => m_EnableReturnToCurrentState;
            set => DoPropertyChange(ref m_EnableReturnToCurrentState, nameof(EnableReturnToCurrentState), value);
        }

        /// <summary>
        /// The setter also writes RestoreSavedState into Result, so the checkbox and the outcome
        /// stay in step.
        /// </summary>
        private bool m_ReturnToCurrentState;
        public bool ReturnToCurrentState
        {
            set
            {
                Result.RestoreSavedState = value;
                DoPropertyChange(ref m_ReturnToCurrentState, nameof(ReturnToCurrentState), value);
            }
            get => m_ReturnToCurrentState;
        }

        /// <summary>
        /// The constructor starts the controller check in the background right away. The dialog
        /// cannot be closed until the check finishes; CanClose reports false until then.
        /// </summary>
        public DriverCommandCommissioningDialog(DriverCommandCommissioningResult result)
        {
            Result = result;
            ControllerStatus = GT._("Waiting");
            ReturnToCurrentState = false;
            EnableReturnToCurrentState = false;
            // If the token is already cancelled when the task is queued, the check never runs and
            // CanClose stays false.
            Task.Run(() =>
            {
                CheckingState = true;
                var resourcePath = "";
                try
                {
                    // Any exception during login or the query is reported as "Failed to connect".
                    // If the query returns false, no state is changed and no image is set, but the
                    // dialog can still be closed.
                    var client = ConnectionParametersGroup.CreateClientAndLogin(result.ItemController,out var networkAddress);
                    if (client.GetPlcStatistics(networkAddress, out var statistics))
                    {
                        // The states are saved before the switch, so they are always the states
                        // found when the dialog opened and can be restored later.
                        Result.SavedEvalState = statistics.EvalState;
                        Result.SavedRunMode = statistics.RunMode;
                        switch (statistics.EvalState)
                        {
                            // The controller is already in commissioning mode, so there is nothing
                            // to switch and no return option is offered.
                            case EvaluatorState.Commissioning:
                                Result.IsInCommissioningMode = true;
                                Result.CanBeSwitchedToCommissioningMode = false;
                                ControllerStatus = GT._("Commissioning mode.");
                                resourcePath = "RALROVO.SharkPLC.IDE.Resources.Images.commissioningStateOk.png";
                                HasResult = true;
                                break;
                            // These states allow a switch to commissioning mode. By default the
                            // previous state is restored afterwards, and the user may turn this
                            // off.
                            case EvaluatorState.OnlineChange:
                            case EvaluatorState.NoWriteSincePowerUp:
                            case EvaluatorState.ApplicationAndConfigurationValid:
                            case EvaluatorState.InternalError:
                            case EvaluatorState.BootLoaderActive:
                                Result.IsInCommissioningMode = false;
                                Result.CanBeSwitchedToCommissioningMode = true;
                                ReturnToCurrentState = true;
                                EnableReturnToCurrentState = true;
                                resourcePath = "RALROVO.SharkPLC.IDE.Resources.Images.commissioningStateChange.png";
                                ControllerStatus = GT._("Switch to commissioning mode needed.");
                                HasResult = true;
                                break;
                            // For any other state HasResult is not set, so the dialog gives no
                            // usable result.
                            default:
                                Result.IsInCommissioningMode = false;
                                Result.CanBeSwitchedToCommissioningMode = false;
                                resourcePath = "RALROVO.SharkPLC.IDE.Resources.Images.commissioningStateFailed.png";
                                ControllerStatus = GT._("Commissioning not possible.");
                                break;
                        }
                        // The logout is only reached after a successful query. If an exception is
                        // thrown, the session is not logged out here.
                        client.Logout(networkAddress);
                    }
                }
                catch (Exception)
                {
                    ControllerStatus = GT._("Failed to connect");
                    resourcePath = "RALROVO.SharkPLC.IDE.Resources.Images.commissioningStateFailed.png";
                }

                // An empty path means no status was determined, so the previous image is kept.
                if (resourcePath != "")
                {
                    var imageSource = new BitmapImage();
                    imageSource.BeginInit();
                    imageSource.StreamSource = Assembly.GetAssembly(typeof(DriverCommandCommissioningDialog)).GetManifestResourceStream(resourcePath);
                    imageSource.EndInit();
                    // The image is built on a worker thread. Freezing it lets the UI thread use
                    // it.
                    imageSource.Freeze();
                    ControllerStatusImage = imageSource;
                }
                // Closing is allowed only after every result field has been written.
                m_CanClose = true;
                CheckingState = false;
            },result.CancellationToken);
        }
    }
}
