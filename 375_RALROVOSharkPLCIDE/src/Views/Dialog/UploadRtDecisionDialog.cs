/*
 * Decides in its constructor whether a runtime update may go ahead, using the PlcInfo and
 * CheckErrorCode that the controller check wrote into the shared result. When the check succeeded,
 * it runs several tests against the selected platform. Each failure is appended to ErrorMessage on
 * its own line, separated by "\r\n". HasResult is set only when all blocking tests pass, and
 * night-build differences only produce a WarningMessage. When the check failed, the error code
 * name becomes the message and HasResult is false.
 */
using RALROVO.Drivers.SscpParser;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using G = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Decision dialog shown after controller check to determine, whether runtime update should be started.
    /// </summary>
    public class UploadRtDecisionDialog : DialogLogicBase<ControllerOperationResultBase>
    {
        private string m_ErrorMessage;

        /// <summary>
        /// Error message, showing why runtime update was not able to proceed
        /// </summary>      
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange (ref m_ErrorMessage, "ErrorMessage", value); }
        }

        private string m_Hint;

        /// <summary>
        /// Hints regarding possible runtime update failure or other problems (shown as warning).
        /// </summary>
        public string Hint
        {
            get { return m_Hint; }
            set { DoPropertyChange (ref m_Hint, "Hint", value); }
        }

        private string m_WarningMessage;

        /// <summary>
        /// Warning message display.
        /// </summary>
        public string WarningMessage
        {
            get { return m_WarningMessage; }
            set { DoPropertyChange(ref m_WarningMessage, "WarningMessage", value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadRtDecisionDialog"/> class.
        /// </summary>
        /// <param name="result">The <see cref="UploadRtDecisionDialog"/> result.</param>
        public UploadRtDecisionDialog(UploadRtDialogResult result)
        {
            Result = result;
            // Any code other than NoError, including the initial StatusInit left by an unfinished
            // or empty check, goes to the error branch.
            if (result.CheckErrorCode == ErrorCodes.NoError)
            {
                //Runtime image found?
                result.RuntimeImageOk = result.SelectedPlatform != null && result.SelectedPlatform.DefaultRuntimeImageFile != null;
                if (!result.RuntimeImageOk)
                {
                    // With no platform, the shared unknown-platform text is used; with a platform
                    // that lacks a default runtime image file, the message names that platform.
                    ErrorMessage = result.SelectedPlatform != null
                                       ? SH.Format (G._("Runtime update for assigned platform ({0}) is not supported"), result.SelectedPlatform.Name)
                                       : HwTools.Resources.Strings.UnknownPlatform;
                }

                // Stops early because every later check dereferences SelectedPlatform;
                // ErrorMessage keeps the text set just above.
                if (result.SelectedPlatform == null)
                {
                    HasResult = false;
                    return;
                }

                //Version compatibility check
                string unused;
                // The validator's message comes back through the out variable and is appended
                // below.
                var runtimeversionOk = UploadRtTask.ValidateRuntimeVersion (result.PlcInfo, result.SelectedPlatform, out unused);
                if (!runtimeversionOk)
                {
                    //Show first for visual, but later needed in UploadRuntimeTask
                    if (!string.IsNullOrEmpty(ErrorMessage))
                        ErrorMessage += "\r\n";
                    // Forcing this to true means a version mismatch is only reported in
                    // ErrorMessage, behind a "###" prefix, and does not by itself make HasResult
                    // false.
                    runtimeversionOk = true;
                    ErrorMessage += "###"+unused;
                }

                //Plarform match check
                var platformMatch = result.SelectedPlatform.Match (result.PlcInfo);
                // Match compares the selected platform against the info read from the controller,
                // and a mismatch blocks the update.
                if (!platformMatch)
                {
                    if (!string.IsNullOrEmpty (ErrorMessage))
                        ErrorMessage += "\r\n";
                    ErrorMessage += G._("Destination platform not consistent with project");
                }

                // The two night-build conditions exclude each other, so at most one warning is
                // set: either the controller runs a night build and the platform default is a
                // release, or the reverse.
                if (result.PlcInfo.RuntimeVersion.IsNightBuild && !result.SelectedPlatform.DefaultRuntimeVersion.Version.IsNightBuild)
                {
                    WarningMessage = SH.Format(G._("Current runtime version ({0}) is NIGHT BUILD. Are you sure you want to update to version ({1})?"),
                                                 result.PlcInfo.RuntimeVersion.ToString(), result.SelectedPlatform.DefaultRuntimeVersion.Version.ToString());
                }

                if (!result.PlcInfo.RuntimeVersion.IsNightBuild && result.SelectedPlatform.DefaultRuntimeVersion.Version.IsNightBuild)
                {
                    WarningMessage = SH.Format(G._("Are you sure you want to update current version ({0}) with NIGHT BUILD ({1})?"),
                                                 result.PlcInfo.RuntimeVersion.ToString(), result.SelectedPlatform.DefaultRuntimeVersion.Version.ToString());
                }

                //Version against tools version check
                var versionAgainstToolsOk = result.PlcInfo.RuntimeVersion.Compare (result.SelectedPlatform.DefaultRuntimeVersion.Version) > 0;
                // versionAgainstToolsOk is true when the controller's runtime version compares
                // greater than the platform's default version. For example, a controller ahead of
                // the IDE's image gives a positive Compare result, which adds this message and
                // blocks the update.
                if (versionAgainstToolsOk)
                {
                    if (!string.IsNullOrEmpty (ErrorMessage))
                        ErrorMessage += "\r\n";
                    ErrorMessage += G._("Destination runtime version is newer than IDE version");
                }

                // Combines the blocking checks. For example, an image present, a matching platform
                // and an equal or older controller runtime give true, even when a night-build
                // warning was set.
                HasResult = result.RuntimeImageOk && runtimeversionOk && platformMatch && !versionAgainstToolsOk;
            }
            else //Erorr
            {
                // Shows the raw enum name, for example NoResponse, because this dialog has no
                // translated text for check errors.
                ErrorMessage = result.CheckErrorCode.ToString ();
                HasResult = false;
            }
        }
    }
}
