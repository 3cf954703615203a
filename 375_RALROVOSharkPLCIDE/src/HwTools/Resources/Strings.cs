/*
 * Supplies the user-facing text for dialogs and messages as read-only static properties. Each
 * property passes a fixed English literal to GT._ and returns whatever that call returns. Nothing
 * is cached: every read makes a fresh call, so two reads can differ if what GT._ returns changes
 * between them. The class holds no state, and callers can read any property at any time in any
 * order.
 */
namespace RALROVO.SharkPLC.IDE.HwTools.Resources
{
    using RALROVO.Core.Gettext;

    /// <summary>
    /// Every member follows one pattern, an expression-bodied getter over a single literal. Adding
    /// a string means adding one more such property. Rewording a literal changes the exact argument
    /// GT._ receives, not just how the text looks.
    /// </summary>
    public static class Strings
    {
        public static string Start => GT._("Start");

        public static string End => GT._("End");

        public static string Offset => GT._("Offset");

        public static string ProfileColon => GT._("Profile:");

        public static string Apply => GT._("Apply");

        /// <summary>
        /// The wording tells the user the operation stops here, so it fits a point where the caller
        /// aborts rather than a warning that lets work go on.
        /// </summary>
        public static string UnknownPlatform => GT._("The controller platform is unknown. The process cannot continue.");

        /// <summary>
        /// The runtime messages below form a scale: obsolete only recommends an update, old
        /// requires one, and unsupported sends the user to support. The unknown case means the
        /// version could not be compared at all.
        /// </summary>
        public static string RuntimeObsolete => GT._("Target controller is running obsolete runtime, update recommended");

        public static string RuntimeOld => GT._("Target controller is running old runtime, update is required");

        public static string RuntimeUnsupported => GT._("Target controller is running unsupported runtime, please contact technical support.");

        public static string RuntimeUnknown => GT._("Cannot check if runtime version running on target is up to date");

        /// <summary>
        /// These firmware messages are worded like the runtime ones, with old requiring an update
        /// and obsolete only recommending one.
        /// </summary>
        public static string FirmwareOld => GT._("Target controller is running old firmware or system image, update is required");

        public static string FirmwareObsolete => GT._("Target controller is running obsolete firmware or system image, update recommended");

        public static string UnsupportedVersionHwCaps => GT._("Current version of IDE is not compatible with controller. Please update your IDE version.");

        public static string NotAttachedController => GT._("Controller is not correctly attached. Please attach controller before build.");

        /// <summary>
        /// This message differs from the one above: here some attachment exists but is not a real
        /// controller, while the previous one covers an attachment that is not correct.
        /// </summary>
        public static string PartialAttachController => GT._("The controller is only partially attached. Please attach a real controller.");

        /// <summary>
        /// The two ".NET drivers" messages separate where the drivers are off: disabled in the
        /// hardware configuration, or disabled on the PLC because the configuration has not been
        /// uploaded.
        /// </summary>
        public static string DotNetHwDisabled => GT._(".NET drivers used but drivers are disabled in HW configuration. Please enable the drivers.");

        public static string DotNetPlcDisabled => GT._(".NET drivers used but drivers are disabled in the PLC. Please upload the configuration to the PLC.");

        public static string DotNetValidationFailed => GT._(".NET driver configuration validation failed.");

        /// <summary>
        /// The literal carries a {0} placeholder, so the result is meant as a composite format
        /// string with one argument, e.g. string.Format(Strings.FeatureNotLicenced, "X") yields
        /// "Feature 'X' is not licenced on the PLC." if the placeholder survives GT._. Formatting
        /// it with no arguments throws FormatException.
        /// </summary>
        public static string FeatureNotLicenced => GT._("Feature '{0}' is not licenced on the PLC.");

        /// <summary>
        /// This also has one {0} placeholder and needs one format argument, in the same way as
        /// FeatureNotLicenced.
        /// </summary>
        public static string PlcNotLicenced => GT._("The controller doesn't have a valid licence ({0}). Runtime may be limited.");

        public static string BootProjectLocation => GT._("Boot project location:");

        public static string MemoryArea1 => GT._("Memory Area 1");

        public static string MemoryArea2 => GT._("Memory Area 2");

        /// <summary>
        /// "1+2" here names the choice that covers both memory areas together, next to the two
        /// single-area entries above.
        /// </summary>
        public static string MemoryArea12 => GT._("Memory Area 1+2");

        public static string DownloadConfiguration => GT._("Download Configuration");

        public static string DownloadingHwCapsProgress => GT._("Downloading HW capabilities");

        public static string HwCapabilitiesProgress => GT._("Downloading HW description");

        public static string ContinueWithLimitedFunc => GT._("Continue with limited functionality");

        public static string RebootPLC => GT._("Reboot PLC:");

        /// <summary>
        /// These long restart texts spell out where values come from. RunAsWarmStart and
        /// RunAsColdStart further down carry only the short labels.
        /// </summary>
        public static string ColdRestart => GT._("Cold Restart (Use initial values from project definition)");

        public static string WarmRestart => GT._("Warm Restart (Use recently saved variable values)");

        public static string UsernameWithColon => GT._("Username:");

        public static string PasswordWithColon => GT._("Password:");

        public static string FoundPLCs => GT._("Found PLCs:");

        public static string Address => GT._("Address");

        public static string SlaveAddress => GT._("Slave");

        public static string SerialNumber => GT._("Serial Number");

        public static string Name => GT._("Name");

        public static string License => GT._("License");

        public static string RuntimeVersion => GT._("Runtime Version");

        public static string Platform => GT._("Platform");

        public static string HostName => GT._("Host Name");

        public static string SelectProbingMethod => GT._("Select Probing Method:");

        public static string SelectDetectionRange => GT._("Slave Address Range:");

        public static string Broadcast => GT._("Broadcast");

        public static string Range => GT._("Range");

        public static string RebootPlcAfterFinish => GT._("Reboot PLC at finish");

        public static string ManualSettings => GT._("Specify parameters");

        public static string Host => GT._("Host:");

        public static string Port => GT._("Port:");

        public static string Device => GT._("Device:");

        public static string SerialNumberColon => GT._("Serial Number:");

        public static string ComputerTime => GT._("Computer Time");

        public static string CustomTime => GT._("Custom Time");

        /// <summary>
        /// The text tells the user that times picked on the PC are converted to UTC using the PC
        /// time zone before they reach the PLC. Any change to that conversion should keep this text
        /// accurate.
        /// </summary>
        public static string UtcVsLocalWarning => GT._("Computer Time or Custom Time will be converted to UTC according to the PC time zone, and then set in the PLC as UTC time. Check if the UTC Offset setting in the PLCs Date/Time setting fits the time zone where the PLC is installed.");

        public static string SelectRunMode => GT._("Select run mode");

        public static string ModeFullRun => GT._("Full run");

        public static string ModeCommissioning => GT._("Commissioning mode");

        public static string CommunicationOnly => GT._("Communication only");

        public static string EvaluationOnly => GT._("Evaluation only");

        public static string RememberLastUsed => GT._("Remember the last used");

        public static string BootProjectNone => GT._("None");

        public static string ClearFlashVariables => GT._("Clear flash variables");

        public static string ClearOemParameters => GT._("Clear OEM parameters");

        /// <summary>
        /// This label goes before RunAsWarmStart or RunAsColdStart, so the three read together as
        /// one phrase such as "Run PLC as after Warm restart".
        /// </summary>
        public static string SelectStartMode => GT._("Run PLC as after");

        public static string RunAsWarmStart => GT._("Warm restart");

        public static string RunAsColdStart => GT._("Cold restart");

        public static string UploadVariableCollection => GT._("Upload variable collection");

        public static string IgnoreErrors => GT._("Ignore errors");

        public static string AvailablePlatforms => GT._("Available platforms");

        public static string DefaultCAColon =>  GT._("Default CA:");

        public static string UserCAColon => GT._("User CA:");

        public static string ServerPrivateKeyColon =>  GT._("Server Private Key:");

        public static string ServerCertColon => GT._("Server Certificate:");

        public static string WebServerCertificateColon =>  GT._("Web Server Certificate:");

        public static string WebServerCertificateKeyColon =>  GT._("Web Server Certificate Key:");

        /// <summary>
        /// Unlike the other "...Colon" labels, this literal ends with a space. That space is part
        /// of the argument passed to GT._, so any text matched against it must include the space
        /// too.
        /// </summary>
        public static string MinimalLogLevelColon => GT._("Minimal log level: ");

        public static string ContentColon => GT._("Content:");

        public static string SaveToFile => GT._("Save To File");

        public static string DownSaveForTechSupport => GT._("Download and Save For Technical Support");

        public static string TimeStamp => GT._("TimeStamp");

        public static string Identification => GT._("Identification");

        public static string State => GT._("State");

        public static string ClientIdentification => GT._("ClientIdentification");

        public static string Note => GT._("Note");

        public static string Refresh => GT._("Refresh");

        /// <summary>
        /// The column headers are short abbreviations. Each one is paired with a tooltip property
        /// below that gives the full wording, marking O as original and N as new.
        /// </summary>
        public static string Column_CommUidOriginal => GT._("CUID (O)");

        public static string Column_CommUidNew => GT._("CUID (N)");

        public static string Column_CommUidOriginal_Tooltip => GT._("Original Communication UID");

        public static string Column_CommUidNew_Tooltip => GT._("New Communication UID");

        /// <summary>
        /// This passes the same literal "Name" as the Name property, so both make identical GT._
        /// calls and return the same text.
        /// </summary>
        public static string Column_Name => GT._("Name");

		/// <summary>
		/// The two hints below are headings that sit above a list of variable names: the first for
		/// variables that are reinitialized, the second for variables that were removed.
		/// </summary>
		public static string VariablesResetHint => GT._("Values of following variables will be reinitialized due to declaration changes:");
		
		public static string VariablesRemovedHint => GT._("Following variables have been removed:");

        public static string Management =>GT._("Management");

        public static string DownloadCertificateFromServer => GT._("Download from server");

        /// <summary>
        /// This differs from DownloadConfiguration only in letter case. They are two separate
        /// literals and are not interchangeable where exact text matters.
        /// </summary>
        public static string DownloadCertificateConfiguration => GT._("Download configuration");

        /// <summary>
        /// This literal also ends with a trailing space, which is part of the argument passed to
        /// GT._.
        /// </summary>
        public static string CertificateDownloadUrl => GT._("Certificate download URL: ");

        public static string CertificateDetails => GT._("Certificate Details");

        public static string CertificateHierarchy => GT._("Certificate Hierarchy");

        public static string CertificateFields => GT._("Certificate Fields");

        public static string CertificateFieldValue => GT._("Field Value");

        public static string LocalDownload => GT._("Download certificate locally");

        public static string UploadToController => GT._("Upload certificate directly to controller");

        public static string GeneralTab => GT._("General");

        public static string DetailsTab => GT._("Details");

        public static string Cancel => GT._("Cancel");

        /// <summary>
        /// This is the upload counterpart of DownloadCertificateConfiguration and uses the same
        /// lower-case wording.
        /// </summary>
        public static string UploadCertificateConfiguration => GT._("Upload configuration");

        public static string DeleteHint => GT._("Delete file from controller.");

        public static string Inspect => GT._("Inspect");

        public static string Remove => GT._("Remove");

        public static string Browse => GT._("Browse");

        public static string SkipSafetyDelay => GT._("Skip safety delay");

        public static string Option => GT._("Option");

        public static string Original => GT._("Original");

        public static string Updated => GT._("Updated");
    }
}
