/*
 * Drives a three-step licensing dialog for a single controller item: download the hardware
 * description from the controller, activate a license with a web backend, then upload the
 * activated license back to the controller. Progress is kept in the controller's configuration
 * properties (hardware info, activation, license number, email), so reopening the dialog resumes
 * from what was stored. Each step is a DelegateCommand whose can-execute depends on the previous
 * step's flag. Property-changed handlers re-raise those checks and write edited fields back. The
 * constructor loads state before attaching the handlers, and OnDisposed releases them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.RegularExpressions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using GTSharp = RALROVO.Core.Gettext.SH;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using Microsoft.Practices.Composite.Presentation.Commands;
using RALROVO.SharkPLC.Licenses.RemoteAccess;
using RALROVO.SharkPLC.Licenses;

namespace RALROVO.SharkPLC.IDE.View.Dialog
{
    /// <summary>
    /// Implmenetation of <see cref="IDialogLogic{T}"/> interface
    /// for Licensing dialog.
    /// </summary>
    public class LicensingDialog : DialogLogicBase<object>, ICommandable
    {
        #region Private variables
        /// <summary>
        /// Base address of the licensing backend; GetLicenseActivationUrl appends /api/Licences/
        /// and the license number to it.
        /// </summary>
        private const string BackendUrl = "https://licensing.example";

        /// <summary>
        /// Backing field for the step 1 status; it and the other step flags drive the commands'
        /// can-execute checks.
        /// </summary>
        private bool m_HwDescriptionDownloaded = false;

        /// <summary>
        /// Volatile because it is written around an awaited backend call and read by
        /// ActivateLicenseCommand's can-execute check. True disables the command while a request is
        /// in flight.
        /// </summary>
        private volatile bool m_IsActivatingLicense = false;
        private string m_HwDescriptionDownloadErrorMessage;
        private string m_HwDescriptionDownloadConfirmationMessage;
        private string m_HwDescriptionDownloadInfoMessage;

        private DelegateCommand<object> m_DownloadHwDescriptionsCommand;

        private bool m_LicenseActivated = false;
        private string m_LicenseActivatedErrorMessage;
        private string m_LicenseActivatedConfirmationMessage;

        private DelegateCommand<object> m_ActivateLicenseCommand;

        /// <summary>
        /// Never loaded from the controller: Initialize resets it, so every opening starts with the
        /// upload marked not done.
        /// </summary>
        private bool m_ActivatedLicenseUploaded = false;
        private string m_ActivatedLicenseUploadErrorMessage;
        private string m_ActivatedLicenseUploadConfirmationMessage;
        private string m_ActivatedLicenseUploadWarningMessage;

        private DelegateCommand<object> m_UploadActivatedLicenseCommand;

        private string m_LicenseNumber;
        private string m_Email;
        /// <summary>
        /// Starts true so step 2 is not blocked before any email edit has triggered ValidateEmail.
        /// </summary>
        private bool m_EmailValidationResult = true;

        private Item m_Controller;
        /// <summary>
        /// Holds the four property-changed handlers attached in InitializeCommands; OnDisposed
        /// releases it.
        /// </summary>
        private IDisposable m_Subscription;
        #endregion

        #region Public properties
        /// <summary>
        /// Indicator that HW description already zipped and downloaded in solution.
        /// </summary>
        public bool HwDescriptionDownloaded
        {
            get { return m_HwDescriptionDownloaded; }
            set
            {
                // Change notifications for this property re-raise ActivateLicenseCommand's
                // can-execute through the handler attached in InitializeCommands.
                this.DoPropertyChange(ref m_HwDescriptionDownloaded, nameof(HwDescriptionDownloaded), value);
            }
        }

        /// <summary>
        /// Contains error message for HW description download.
        /// </summary>
        public string HwDescriptionDownloadErrorMessage
        {
            get { return m_HwDescriptionDownloadErrorMessage; }
            set
            {
                DoPropertyChange(ref m_HwDescriptionDownloadErrorMessage,
                    nameof(HwDescriptionDownloadErrorMessage), value);
            }
        }

        /// <summary>
        /// Contains message that description was downloaded successfully.
        /// </summary>
        public string HwDescriptionDownloadConfirmationMessage
        {
            get { return m_HwDescriptionDownloadConfirmationMessage; }
            set
            {
                DoPropertyChange(ref m_HwDescriptionDownloadConfirmationMessage,
                    nameof(HwDescriptionDownloadConfirmationMessage), value);
            }
        }

        /// <summary>
        /// Contains warrning that controller will rebooted after download.
        /// </summary>
        public string HwDescriptionDownloadInfoMessage
        {
            get { return m_HwDescriptionDownloadInfoMessage; }
            set
            {
                DoPropertyChange(ref m_HwDescriptionDownloadInfoMessage,
                    nameof(HwDescriptionDownloadInfoMessage), value);
            }
        }

        /// <summary>
        /// Download command for HW description.
        /// </summary>
        public DelegateCommand<object> DownloadHwDescriptionsCommand
        {
            get { return m_DownloadHwDescriptionsCommand; }
            set
            {
                this.DoPropertyChange(ref m_DownloadHwDescriptionsCommand, nameof(DownloadHwDescriptionsCommand), value);
            }
        }

        /// <summary>
        /// Provide current license number.
        /// </summary>
        public string LicenseNumber
        {
            get { return m_LicenseNumber; }
            set
            {
                // Changes are also written to the controller's LicenseActivationLicenseNumber by a
                // handler attached in InitializeCommands.
                DoPropertyChange(ref m_LicenseNumber, nameof(LicenseNumber), value);
            }
        }

        /// <summary>
        /// Indicates whether the UI shows the Email input box.
        /// </summary>
        public bool ShowEmail
        {
            // Returns the static m_ShowEmail, which is declared false and readonly, so the value
            // never changes at runtime.
            get { return m_ShowEmail; }
        }

        /// <summary>
        /// Provide user email.
        /// </summary>
        public string Email
        {
            get { return m_Email; }
            set
            {
                // Changes also persist the email to the controller and rerun ValidateEmail through
                // a handler attached in InitializeCommands.
                DoPropertyChange(ref m_Email, nameof(Email), value);
            }
        }

        /// <summary>
        /// Indicator that license already activated for this controller.
        /// </summary>
        public bool LicenseActivated
        {
            get { return m_LicenseActivated; }
            set
            {
                // Change notifications re-raise UploadActivatedLicenseCommand's can-execute, since
                // upload is enabled only while this is true.
                DoPropertyChange(ref m_LicenseActivated, nameof(LicenseActivated), value);
            }
        }

        /// <summary>
        /// Contains error/warning message for license activation.
        /// </summary>
        public string LicenseActivatedErrorMessage
        {
            get { return m_LicenseActivatedErrorMessage; }
            set
            {
                DoPropertyChange(ref m_LicenseActivatedErrorMessage,
                    nameof(LicenseActivatedErrorMessage), value);
            }
        }

        public string LicenseActivatedConfirmationMessage
        {
            get { return m_LicenseActivatedConfirmationMessage; }
            set
            {
                DoPropertyChange(ref m_LicenseActivatedConfirmationMessage,
                    nameof(LicenseActivatedConfirmationMessage), value);
            }
        }

        /// <summary>
        /// Command for license activation.
        /// </summary>
        public DelegateCommand<object> ActivateLicenseCommand
        {
            get { return m_ActivateLicenseCommand; }
            set
            {
                this.DoPropertyChange(ref m_ActivateLicenseCommand, nameof(ActivateLicenseCommand), value);
            }
        }

        /// <summary>
        /// Indicator that license is already uploaded.
        /// </summary>
        public bool ActivatedLicenseUploaded
        {
            get { return m_ActivatedLicenseUploaded; }
            set
            {
                DoPropertyChange(ref m_ActivatedLicenseUploaded, nameof(ActivatedLicenseUploaded), value);
            }
        }

        /// <summary>
        /// Contains message with error for upload activated license.
        /// </summary>
        public string ActivatedLicenseUploadErrorMessage
        {
            get { return m_ActivatedLicenseUploadErrorMessage; }
            set
            {
                DoPropertyChange(ref m_ActivatedLicenseUploadErrorMessage,
                    nameof(ActivatedLicenseUploadErrorMessage), value);
            }
        }

        /// <summary>
        /// Contains message with confirmation for upload activated license.
        /// </summary>
        public string ActivatedLicenseUploadConfirmationMessage
        {
            get { return m_ActivatedLicenseUploadConfirmationMessage; }
            set
            {
                DoPropertyChange(ref m_ActivatedLicenseUploadConfirmationMessage,
                    nameof(ActivatedLicenseUploadConfirmationMessage), value);
            }
        }

        /// <summary>
        /// Contains warning message with info that controller will restart.
        /// </summary>
        public string ActivatedLicenseUploadWarningMessage
        {
            get { return m_ActivatedLicenseUploadWarningMessage; }
            set
            {
                DoPropertyChange(ref m_ActivatedLicenseUploadWarningMessage,
                    nameof(ActivatedLicenseUploadWarningMessage), value);
            }
        }

        /// <summary>
        /// Command for upload activated license.
        /// </summary>
        public DelegateCommand<object> UploadActivatedLicenseCommand
        {
            get { return m_UploadActivatedLicenseCommand; }
            set
            {
                this.DoPropertyChange(ref m_UploadActivatedLicenseCommand, nameof(UploadActivatedLicenseCommand), value);
            }
        }

        /// <summary>
        /// This constant value controll if UI should show Email input box.
        /// </summary>
        private static readonly bool m_ShowEmail = false;

        /// <summary>
        /// Correspondences of localized messages to license activation codes.
        /// </summary>
        private static readonly Dictionary<int, string> m_LicenseActivationCodeMessageDictionary =
            new Dictionary<int, string>()
            {
                { 0, GT._("Success.") },
                { 10, GT._("Invalid data format.") },
                { 20, GT._("Invalid license number.") },
                { 30, GT._("License cannot be activated.") },
                { 50, GT._("E-mail sending failed.") },
                { 60, GT._("E-mail address confirmation required. Check your inbox.") },
                { 80, GT._("License service call failed.") },
                { 100, GT._("Bad credentials.") },
                { 1000, GT._("Exception: ") },
                { 1001, GT._("Platform ID or platform template are invalid.") },
                { 1002, GT._("Platform ID does not match the platform template.") },
                { 1003, GT._("Instance ID does not match the licensed ID.") },
            };
        #endregion

        #region Constructors
        /// <summary>
        /// Implmenetation of <see cref="IDialogLogic{T}"/> interface
        /// for Licensing dialog.
        /// </summary>
        public LicensingDialog(Item controller)
        {
            // Only controller items are accepted; anything else fails before any state or handler
            // is set up.
            if (!(controller.IsItem("controller")))
            {
                throw new ArgumentException("Item is not Controller");
            }

            m_Controller = controller;

            // Must run before InitializeCommands. The handlers are attached there, so loading
            // Email and LicenseNumber here neither writes them back to the controller nor
            // validates them, and no command is touched while it is still null.
            Initialize();

            InitializeCommands();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Initializing variables based activities on solution.
        /// </summary>
        private void Initialize()
        {
            // A step counts as done when its stored string is non-blank; for example, a null,
            // empty or whitespace-only LicenseHwInfo gives false.
            HwDescriptionDownloaded = !String.IsNullOrWhiteSpace(ControllerProperties_Configuration
                .LicenseHwInfo.Get(this.m_Controller));

            LicenseActivated = !String.IsNullOrWhiteSpace(ControllerProperties_Configuration
                .LicenseActivation.Get(this.m_Controller));
            // The upload status is not stored on the controller, so it always restarts as not
            // done.
            ActivatedLicenseUploaded = false;

            // Prefilled from the controller, where the handlers attached in InitializeCommands
            // save every edit.
            LicenseNumber = ControllerProperties_Configuration.LicenseActivationLicenseNumber.Get(this.m_Controller);
            Email = ControllerProperties_Configuration.LicenseActivationEmail.Get(this.m_Controller);

            HwDescriptionDownloadInfoMessage = null;

            // With LicenseHwInfo already stored, step 1 shows a confirmation instead of starting
            // blank.
            HwDescriptionDownloadConfirmationMessage = HwDescriptionDownloaded ?
                GT._("Hardware Description already downloaded.") : null;

            // Chained assignment clears all five remaining status messages at once.
            HwDescriptionDownloadErrorMessage =
            LicenseActivatedConfirmationMessage = LicenseActivatedErrorMessage =
            ActivatedLicenseUploadConfirmationMessage = ActivatedLicenseUploadErrorMessage = null;

            // The restart warning is set on every initialization, because
            // UploadActivatedLicenseCommand reboots the controller after sending.
            ActivatedLicenseUploadWarningMessage = GT._("Controller will be restarted after upload.");
        }

        /// <summary>
        /// Initializing commands executions and state getters.
        /// </summary>
        private void InitializeCommands()
        {
            // Step 1: the lambda is not async, so connection, login and transfer all run inside
            // the command's execute call.
            DownloadHwDescriptionsCommand = new DelegateCommand<object>(
                (x) =>
                {
                    // Clears earlier results first, so a failure below never shows next to an old
                    // confirmation.
                    HwDescriptionDownloaded = false;
                    HwDescriptionDownloadConfirmationMessage = null;
                    HwDescriptionDownloadErrorMessage = null;

                    // Reset all licensing info in solution
                    ControllerProperties_Configuration.LicenseHwInfo.Set(this.m_Controller, string.Empty);
                    // Clearing LicenseActivation as well means Initialize then reads both values
                    // as blank. That turns LicenseActivated off and so disables upload until a new
                    // activation.
                    ControllerProperties_Configuration.LicenseActivation.Set(this.m_Controller, string.Empty);

                    // Reloads every flag and message from the now-cleared properties, so the
                    // dialog shows steps 2 and 3 as not done.
                    Initialize();   // reinitialize after all

                    var tokenSource = new CancellationTokenSource();
                    bool transferStatus = false;
                    // Stays empty unless the receive completes; it is stored only when
                    // transferStatus is true.
                    string encodedLicenseHwInfo = string.Empty;


                    // Any exception from login, the timeout change or the transfer is swallowed,
                    // leaving transferStatus false so the error branch below reports it.
                    try
                    {
                        byte httpPort = 0;
                        bool fastCommunicationRequired = false;
                        var result = ConnectionParametersGroup.CreateClientAndLogin(this.m_Controller,
                             out httpPort, out fastCommunicationRequired);
                        // Longer limits when the connection needs fast communication: 30 s and 15
                        // s instead of 15 s and 5 s for the two timeout values.
                        result.ChangeTimeouts(
                            fastCommunicationRequired ? TimeSpan.FromSeconds(30) : TimeSpan.FromSeconds(15),
                            fastCommunicationRequired ? TimeSpan.FromSeconds(15) : TimeSpan.FromSeconds(5));

                        using (var stream = new MemoryStream())
                        {
                            // ReceiveData's boolean result, not the stream length, decides whether
                            // the download counts as successful.
                            transferStatus = result.ReceiveData(httpPort, "/sys/hwinfo", stream, tokenSource.Token);

                            // Stored as Base64 text because the configuration property holds a
                            // string; for example, 3 received bytes become 4 characters. The
                            // upload step decodes the activated license the same way.
                            encodedLicenseHwInfo = Convert.ToBase64String(stream.ToArray());
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Only a reported success stores the description and marks step 1 done; the
                    // stored value outlives the dialog.
                    if (transferStatus)
                    {
                        // Save data to solution immediatelly

                        ControllerProperties_Configuration.LicenseHwInfo.Set(this.m_Controller, encodedLicenseHwInfo);
                        HwDescriptionDownloaded = true;
                        HwDescriptionDownloadConfirmationMessage = GT._("Hardware Description downloaded.");
                    }
                    else
                    {
                        HwDescriptionDownloadErrorMessage = GT._("Hardware Description download failed.");
                    }
                },
                (x) =>
                {
                    // Step 1 is always enabled, so the user can re-download at any time, which
                    // also resets steps 2 and 3.
                    return true;
                });

            // Step 2 uses an async void handler. The flag brackets the await, so a second click
            // cannot start a parallel activation.
            ActivateLicenseCommand = new DelegateCommand<object>(
                async (x) =>
                {
                    m_IsActivatingLicense = true;

                    try
                    {
                        await this.ActivateLicense();
                    }
                    finally
                    {
                        // In finally so the command is re-enabled even if ActivateLicense throws;
                        // RaiseCanExecuteChanged makes the UI re-query the check below.
                        m_IsActivatingLicense = false;
                        ActivateLicenseCommand.RaiseCanExecuteChanged();
                    }
                },
                (x) =>
                {
                    // Enabled only when step 1 is done, the email check passed and no activation
                    // is running; for example, true, true and false enables it.
                    return (HwDescriptionDownloaded && m_EmailValidationResult && !m_IsActivatingLicense);
                });

            // Step 3: sends the stored activated license to the controller, then reboots the
            // controller.
            UploadActivatedLicenseCommand = new DelegateCommand<object>(
                (x) =>
                {
                    ActivatedLicenseUploaded = false;
                    ActivatedLicenseUploadConfirmationMessage = null;
                    ActivatedLicenseUploadErrorMessage = null;

                    // Set only from SendData's result; an exception before the send leaves it
                    // false.
                    bool transferStatus = false;
                    var tokenSource = new CancellationTokenSource();

                    try
                    {
                        byte httpPort;
                        var result = ConnectionParametersGroup.CreateClientAndLogin(this.m_Controller, out httpPort);

                        // Decodes the Base64 license saved by step 2. Text that is not valid
                        // Base64 makes FromBase64String throw, and the catch turns that into an
                        // upload error.
                        using (var stream = new MemoryStream(
                            Convert.FromBase64String(ControllerProperties_Configuration.
                            LicenseActivation.Get(this.m_Controller))))
                        {
                            transferStatus = result.SendData(httpPort, stream, "/sys/licinfo",
                                (uint)stream.Length,
                                DateTime.UtcNow,
                                tokenSource.Token);
                        }

                        // The reboot follows whenever no exception occurred, even if SendData
                        // returned false. If the reboot itself throws after a successful send,
                        // transferStatus stays true.
                        result.RebootPlc(httpPort);
                    }
                    catch (Exception)
                    {
                    }

                    if (transferStatus)
                    {
                        ActivatedLicenseUploaded = true;
                        ActivatedLicenseUploadConfirmationMessage = GT._("Activated License uploaded.");
                    }
                    else
                    {
                        ActivatedLicenseUploaded = false;
                        ActivatedLicenseUploadErrorMessage = GT._("Activated License upload error.");
                    }
                },
                (x) =>
                {
                    // Enabled only while LicenseActivated is true; the LicenseActivated handler
                    // below re-raises this check.
                    return (LicenseActivated);
                });

            // Bundles the four property-changed handlers into one disposable, so OnDisposed can
            // detach them together.
            m_Subscription = new CompoundDisposable<IDisposable>(
                WeakExtensions.AddPropertyChangedHandler(this, (s, e) =>
                {
                    ActivateLicenseCommand.RaiseCanExecuteChanged();
                }, nameof(HwDescriptionDownloaded)),

                WeakExtensions.AddPropertyChangedHandler(this, (s, e) =>
                {
                    UploadActivatedLicenseCommand.RaiseCanExecuteChanged();
                }, nameof(LicenseActivated)),

                WeakExtensions.AddPropertyChangedHandler(this, (s, e) =>
                {
                    // Each edit saves the email to the controller before validating it, so even an
                    // invalid address is stored.
                    ControllerProperties_Configuration.LicenseActivationEmail.Set(this.m_Controller, Email);
                    ValidateEmail();
                }, nameof(Email)),

                WeakExtensions.AddPropertyChangedHandler(this, (s, e) =>
                {
                    // Each edit of the license number is saved to the controller without
                    // validation.
                    ControllerProperties_Configuration.LicenseActivationLicenseNumber.Set(
                        this.m_Controller, LicenseNumber);
                }, nameof(LicenseNumber)));
        }

        /// <summary>
        /// Licencing process.
        /// </summary>
        private async Task ActivateLicense()
        {
            // The request is built from the current license number and email. The URL uses the
            // license number, so number ABC-1 gives BackendUrl followed by /api/Licences/ABC-1.
            var message = new ActivateLicenseInputMessage(LicenseNumber, Email);

            ActivateLicenseOutputMessage result = null;

            // A -1 ms span equals Timeout.InfiniteTimeSpan in .NET; the client is disposed as soon
            // as the response arrives.
            using (var client = new BackendClient(GetLicenseActivationUrl(message), TimeSpan.FromMilliseconds(-1)))
            {
                result = await client.ActivateLicense(message);
            }

            // Both messages are cleared after the response, so only this attempt's outcome shows.
            LicenseActivatedErrorMessage = LicenseActivatedConfirmationMessage = null;

            // Status code 0 means success; any other code, including unlisted ones, becomes an
            // error message.
            switch (result.Status.Code)
            {
                case 0:
                    LicenseActivated = true;

                    // Persists the encoded license so step 3 and later openings can use it;
                    // setting LicenseActivated above enables upload.
                    ControllerProperties_Configuration.LicenseActivation.Set(
                        m_Controller, result.EncodedLicense);

                    LicenseActivatedConfirmationMessage = GT._("Activated.");
                    break;

                default:
                    LicenseActivatedErrorMessage = GetLicenseActivationLocalizedMessage(result.Status);
                    break;
            }
        }

        /// <summary>
        /// Generates URL for licence activation
        /// </summary>
        private String GetLicenseActivationUrl(ActivateLicenseInputMessage message)
            => $"{BackendUrl}/api/Licences/{message.LicenseNumber}";

        /// <summary>
        /// Validate email when value changed.
        /// </summary>
        private void ValidateEmail()
        {
            // Clearing here also removes any activation error whenever the email changes.
            LicenseActivatedErrorMessage = null;

            // ShowEmail is false, so the result is true without calling the regex check, and no
            // email format error is raised.
            m_EmailValidationResult = (ShowEmail ?
                StandardRegularExpressions.CheckMailAddress_ThreadSafe(Email) : true);

            if (m_EmailValidationResult==false)
            {
                LicenseActivatedErrorMessage = GT._("Invalid Email format.");
            }

            // Re-queries step 2's enablement, which reads m_EmailValidationResult.
            ActivateLicenseCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns localized message based on licensing ws responce code.
        /// </summary>
        /// <param name="responseStatus"></param>
        /// <returns></returns>
        private string GetLicenseActivationLocalizedMessage(ResponseStatus responseStatus)
        {
            // Known codes map to fixed text. For example, 20 gives "Invalid license number.", and
            // 1000 gives "Exception: " followed by the service's message passed through GT._. An
            // unlisted code such as 40 gives only the translated service message.
            if (m_LicenseActivationCodeMessageDictionary.TryGetValue(responseStatus.Code, out var message))
            {
                // fill exception message from WS
                if (responseStatus.Code == 1000)
                {
                    message += GT._(responseStatus.Message);
                }

                return message;
            }
            else
            {
                // Some other unknown error code
                return GT._(responseStatus.Message);
            }
        }

        /// <summary>
        /// Dispose property changed subscription if dialog is closed.
        /// </summary>
        protected override void OnDisposed()
        {
            // Base cleanup runs first; the null assignment makes a second call a no-op for the
            // handlers.
            base.OnDisposed();

            if (m_Subscription!=null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }
        }
        #endregion
    }
}
