/*
 * Writes config.js into a target folder, as a script that defines DomainClientConfig. The API
 * prefix is fixed; the version is read once, at construction.
 */
using System.IO;
using System.Text;

namespace WpfSetup.Controller
{
    /// <summary>
    /// Writes the user-policy web client's config.js: the prefix of the domainApi application the
    /// site is given and the installer's version.
    /// </summary>
    public class DomainServerWebClientConfigurationService : IProductConfigurationService
    {
        public string ConfigurationFileName { get; set; }

        public string Version { get; set; }

        public DomainServerWebClientConfigurationService(string configName)
        {
            ConfigurationFileName = configName;
            // The installer's version is read here, not on each write, so every file written by
            // this instance carries the same value.
            Version = new VersionController().GetInstallerVersion().ToString();
        }

        public bool CopyConfigurationToDirectory(string directoryPath)
        {
            try
            {
                var builder = new StringBuilder();
                builder.AppendLine("\"use strict\";");
                builder.AppendLine("var DomainClientConfig = {");
                builder.AppendLine("    ApiPrefix: \"domainApi\",");
                // Version is inserted without escaping, so it must not contain a double quote.
                builder.AppendLine("    AppVersion: \"" + Version + "\"");
                builder.AppendLine("};");
                // Overwrites any existing file. It is written as UTF-8 with a byte-order mark.
                File.WriteAllText(Path.Combine(directoryPath, ConfigurationFileName), builder.ToString(), new UTF8Encoding(true));
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
