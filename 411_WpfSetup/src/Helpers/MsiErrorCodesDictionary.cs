/*
 * Maps Windows Installer exit codes to readable texts. Codes without an entry get a generic text
 * built from the number.
 */
using System.Collections.Generic;

namespace WpfSetup.Helpers
{
    /// <summary>Texts of the Windows Installer error codes a package run can end with.</summary>
    public static class MsiErrorCodesDictionary
    {
        private static readonly Dictionary<int, string> _Messages = new Dictionary<int, string>
        {
            { 1602, "The user cancelled installation." },
            { 1603, "A fatal error occurred during installation." },
            { 1605, "This action is only valid for products that are currently installed." },
            { 1618, "Another installation is already in progress." },
            { 1619, "The installation package could not be opened." },
            { 1620, "The installation package could not be opened; it is not a valid package." },
            { 1625, "This installation is forbidden by system policy." },
            { 1638, "Another version of this product is already installed." },
            { 3010, "A restart is required to complete the install." },
        };

        /// <summary>
        /// Any code not in the table returns a generic text; for example, 1601 gives "Windows
        /// Installer error 1601.".
        /// </summary>
        public static string GetByErrorCode(int errorCode) =>
            _Messages.TryGetValue(errorCode, out string message) ? message : "Windows Installer error " + errorCode + ".";
    }
}
