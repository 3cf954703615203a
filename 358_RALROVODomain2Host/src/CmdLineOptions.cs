using CommandLine;
using CommandLine.Text;

namespace RALROVO.Domain2.Host {
    #region Class - CmdLineOptions
    /// <summary>
    /// Command line options structure.
    /// </summary>
    internal class CmdLineOptions : CommandLineOptionsBase {
        #region Fields - Public
        /// <summary>
        /// A null short name means each switch exists only in its double-dash long form, for
        /// example --installService.
        /// </summary>
        [Option(null, "installService", HelpText = "Install as a service. Arguments  '--instanceName' and '--configFile' must be specified.")]
        public bool InstallService { get; set; }
        [Option(null, "uninstallService", HelpText = "Unistall service. Argument '--instanceName' must be specified.")]
        public bool UninstallService { get; set; }
        [Option(null, "instanceName", HelpText = "Service instance name.")]
        public string ServiceInstanceName { get; set; }
        [Option(null, "configFile", HelpText = "Location of the configuration file.")]
        public string ConfigFile { get; set; }
        #endregion

        #region Function - GetUsage
        [HelpOption(HelpText = "Dispaly this help screen.")]
        public string GetUsage() {
            var usagtext = new HelpText {
                AddDashesToOption = true,
                Copyright = new CopyrightInfo("RALROVO.Domain2", 2016),
                Heading = new HeadingInfo("RALROVO.Domain2 Server Host")
            };
            usagtext.AddOptions(this);
            if (base.LastPostParsingState.Errors.Count > 0) {
                // errors handling
                var errors = usagtext.RenderParsingErrorsText(this, 2);
                // The rendered error text can come back empty, and then no "Error(s):" header is
                // added; the 2 passed above is the indent for each error line.
                if (!string.IsNullOrEmpty(errors)) {
                    usagtext.AddPreOptionsLine(System.Environment.NewLine + "Error(s):");
                    usagtext.AddPreOptionsLine(errors);
                }
            }
            return usagtext.ToString();
        }
        #endregion
    }
    #endregion
}
