/*
 * Supplies localized labels for the three licensing steps. Each property calls GT._ on every read
 * rather than caching, so the text reflects the translation active at that moment.
 */
namespace RALROVO.SharkPLC.IDE.Licensing.Resources
{
    /// <summary>
    /// Localized strings.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Ordered by step: each step title is followed by its button or field labels.
        /// </summary>
        public static string DownloadHardwareDescription => RALROVO.Core.Gettext.GT._("Step 1: Download Hardware Description");
        public static string Download => RALROVO.Core.Gettext.GT._("Download");
        public static string LicenseNumberColon => RALROVO.Core.Gettext.GT._("License number:");
        public static string EmailColon => RALROVO.Core.Gettext.GT._("Email:");
        public static string ActivateLicense => RALROVO.Core.Gettext.GT._("Step 2: Activate License");
        public static string Activate => RALROVO.Core.Gettext.GT._("Activate");
        public static string UploadActivatedLicense => RALROVO.Core.Gettext.GT._("Step 3: Upload Activated License");
        public static string Upload => RALROVO.Core.Gettext.GT._("Upload");
    }
}
